/*
 * Carries photo strings for a practice upload along with any error messages.
 */
using System.Collections.Generic;

namespace EvsaRix.Models.Practice
{
    public class UploadPracticeViewModel
    {
        public List<string> ErrorMessage { get; set; }
        public List<string> PhotoStrings { get; set; }
    }
}
