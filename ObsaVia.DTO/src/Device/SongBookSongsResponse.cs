/*
 * Reply to SongBookSongsRequest, listing the songbook's songs as SongLibraryDTO items.
 */
using System.Collections.Generic;
using ObsaVia.DTO.SongLibrary;

namespace ObsaVia.DTO.Device
{
    public class SongBookSongsResponse : Message
    {
        public List<SongLibraryDTO> SongList { get; set; }
    }
}
