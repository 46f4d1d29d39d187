/*
 * Describes one media file for a song library entry: original and current file names, a file
 * string, the ids and any errors.
 */
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class SongLibraryMediaViewModel
    {
        public string OriginalFileName { get; set; }
        public string FileName { get; set; }
        public string FileString { get; set; }
        public int SongLibraryId { get; set; }
        public string SongLibraryMediaID { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
