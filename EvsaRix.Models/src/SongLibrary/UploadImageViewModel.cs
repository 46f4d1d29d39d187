/*
 * Carries uploaded photo strings and an image name with any error messages.
 */
using System;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class UploadImageViewModel
    {
        public List<string> ErrorMessage { get; set; }
        public List<string> PhotoStrings { get; set; }
        public String ImageName { get; set; }
    }
}
