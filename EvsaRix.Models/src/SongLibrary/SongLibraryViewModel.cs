/*
 * Carries song library entries as full DTOs and as a separate list of names; nothing here keeps
 * the two lists aligned.
 */
using System.Collections.Generic;
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.Models.SongLibrary
{
    public class SongLibraryViewModel
    {
        public List<string> ErrorMessage { get; set; }
        public List<string> SongNames { get; set; }
        public List<SongLibraryDTO> SongList { get; set; }
    }
}
