/*
 * Holds a list of MySongbookDTO entries with an error message list.
 */
using ObsaVia.DTO.Songbook;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class SongBookViewModel
    {
        public List<MySongbookDTO> SongBooks { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
