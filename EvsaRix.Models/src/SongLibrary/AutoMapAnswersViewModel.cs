/*
 * Holds per-staff answers, each with a chosen staff, a staff count and one harmony choice per
 * part, plus a result view model with an XML success flag.
 */
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class AutoMapAnswersViewModel
    {
        public bool XmlSuccess { get; set; }
        public List<string> ErrorMessage { get; set; }
    }

    public class AutoMapAnswer
    {
        public int StaffChoice { get; set; }
        public int StaffCount { get; set; }
        public List<HarmonyChoice> Harmonies { get; set; }
    }
    public class AutoMapAnswersDTO
    {
        public List<AutoMapAnswer> Answers { get; set; }
    }

    public class HarmonyChoice
    {
        public int Part { get; set; }
        public int Choice { get; set; }
    }
}
