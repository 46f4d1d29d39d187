/*
 * Reply to GenreRequest, listing the song library genres as GenreDTO items.
 */
using System.Collections.Generic;
using ObsaVia.DTO.SongLibrary;

namespace ObsaVia.DTO.Device
{
    public class GenreResponse : Message
    {
        public List<GenreDTO> GenreDTOs { get; set; }
    }
}
