/*
 * Groups question sets into staves, each listing harmony numbers as plain ints, alongside any
 * error messages.
 */
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class AutoMapQuestionsViewModel
    {
        public List<QuestionSet> Questions { get; set; }
        public List<string> ErrorMessage { get; set; }
    }

    public class QuestionSet
    {
        public List<Staff> Staves { get; set; }
    }
    public class Staff
    {
        public List<int> Harmonies { get; set; }
    }

}
