/*
 * Carries XML as one string, together with any error messages.
 */
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class XMLDownloadViewModel
    {
        public string XMLString { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
