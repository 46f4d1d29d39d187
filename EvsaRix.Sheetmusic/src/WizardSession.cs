/*
 * Plain data classes for an automap wizard: a session holds a list of question sets and a list of
 * answer sets. Each question set lists staves, each holding integer harmony values, and each
 * answer records a staff count, a chosen staff and per-part harmony choices. A static helper
 * builds fixed sample question sets.
 */
using System.Collections.Generic;

namespace EvsaRix.Sheetmusic
{
    public class WizzardSession
    {
        /// <summary>
        /// Neither list has an initializer, so both are null until a caller assigns them.
        /// </summary>
        public List<AutomapQuestions> AutomapQuestions { get; set; }
        public List<AutomapAnswers> AutomapAnswers { get; set; }
    }

    public class AutomapQuestions
    {
        public List<Staff> Staves { get; set; }
    }

    public class Staff
    {
        public List<int> Harmonies { get; set; }
    }

    public class AutomapAnswers
    {
        public int StaffCount { get; set; } // number of options as staffs
        public int StaffChoice { get; set; }
        public List<HarmonyChoice> Harmonies { get; set; }
    }

    public class HarmonyChoice
    {
        public int Part { get; set; }
        public int Choice { get; set; }
    }

    public static class TestAutomapQuestions
    {
        /// <summary>
        /// Builds three question sets with one, two and three staves; being expression-bodied, each
        /// call returns fresh lists that callers may modify independently.
        /// </summary>
        public static List<AutomapQuestions> Get2PartSong() =>
            new List <AutomapQuestions>() {
                new AutomapQuestions {
                Staves = new List<Staff>
                        {
                            new Staff { Harmonies = new List<int>() { 2, 3 } },
                        }},
                new AutomapQuestions {
                Staves = new List<Staff>
                    {
                        new Staff { Harmonies = new List<int>() { 2 } },
                        new Staff { Harmonies = new List<int>() { 1, 2 } },
                    }},
                new AutomapQuestions { 
                Staves = new List<Staff>
                        {
                            new Staff { Harmonies = new List<int>() { 2 } },
                            new Staff { Harmonies = new List<int>() { 1, 2 } },
                            new Staff { Harmonies = new List<int>() { 5, 6 } },
                        }}
            };
    }
}
