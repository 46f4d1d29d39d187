/*
 * Reply to SongBookRequest, listing the user's songbooks as MySongbookDTO items.
 */
using System.Collections.Generic;
using ObsaVia.DTO.Songbook;

namespace ObsaVia.DTO.Device
{
    public class SongBookResponse : Message
    {
        public List<MySongbookDTO> SongBooks { get; set; }
    }
}
