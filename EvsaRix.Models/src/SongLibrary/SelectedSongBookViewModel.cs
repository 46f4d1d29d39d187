/*
 * Holds a single songbook DTO alongside an error message list.
 */
using ObsaVia.DTO.Songbook;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class SelectedSongBookViewModel
    {
        public SongbookDTO SongBook { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
