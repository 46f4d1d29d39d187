/*
 * Reply to AcceptDeclineSongBookRequest, carrying the songbooks as MySongbookDTO items.
 */
using System.Collections.Generic;
using ObsaVia.DTO.Songbook;

namespace ObsaVia.DTO.Device
{
    public class AcceptDeclineSongBookResponse : Message
    {
        public List<MySongbookDTO> SongBooks { get; set; }
    }
}
