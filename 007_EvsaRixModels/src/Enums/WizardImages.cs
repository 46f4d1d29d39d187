using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Maps setup wizard images to file names through Description attributes.
    /// </summary>
    public enum WizardImages
    {
        /// <summary>
        /// The stave and harmony images run as a plain, then 2, 3, 4 series; code that picks one by
        /// count must keep this order.
        /// </summary>
        [Description("hh_stave_questions.png")]
        Staff,
        [Description("hh_stave_questions_2.png")]
        TwoStaff,
        [Description("hh_stave_questions_3.png")]
        ThreeStaff,
        [Description("hh_stave_questions_4.png")]
        FourStaff,
        [Description("hh_harmony_questions.png")]
        Harmonies,
        [Description("hh_harmony_questions_2.png")]
        TwoHarmonies,
        [Description("hh_harmony_questions_3.png")]
        ThreeHarmonies,
        [Description("hh_harmony_questions_4.png")]
        FourHarmonies,
        [Description("hh_create_vocal_part_icon.png")]
        WizardWelcomeIcon
    }
}
