/*
 * Holds a list of songbook DTOs with an error message list.
 */
using ObsaVia.DTO.Songbook;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class SongbooksIndexViewModel
    {
        public List<SongbookDTO> Songbooks { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
