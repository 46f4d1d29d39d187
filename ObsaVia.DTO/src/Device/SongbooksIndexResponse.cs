/*
 * Reply to SongbooksIndexRequest, listing the songbooks as SongbookDTO rather than MySongbookDTO.
 */
using System.Collections.Generic;
using ObsaVia.DTO.Songbook;

namespace ObsaVia.DTO.Device
{
    public class SongbooksIndexResponse : Message
    {
        public List<SongbookDTO> Songbooks { get; set; }
    }
}
