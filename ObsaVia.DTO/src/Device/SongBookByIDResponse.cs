/*
 * Reply to SongBookByIDRequest, holding the single songbook as a SongbookDTO.
 */
using ObsaVia.DTO.Songbook;

namespace ObsaVia.DTO.Device
{
    public class SongBookByIDResponse : Message
    {
        public SongbookDTO Songbook { get; set; }
    }
}
