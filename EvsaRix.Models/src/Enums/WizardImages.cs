/*
 * Ties each wizard image to a PNG file name stored in a System.ComponentModel Description
 * attribute; the file name is read from that attribute, not from the enum's own value.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// No values are given, so the members number from 0 in order (Staff is 0, StaffHarmony4 is
    /// 15), and reordering them changes those numbers.
    /// </summary>
    public enum WizardImages
    {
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
        WizardWelcomeIcon,
        [Description("hh_bell.png")]
        Bell,
        [Description("hh_create_vocal_part_image_one.png")]
        CreateVocalPartImageOne,
        /// <summary>
        /// OneStaff uses a different file from Staff.
        /// </summary>
        [Description("hh_one_staff.png")]
        OneStaff,
        /// <summary>
        /// Here the file suffix matches the member number, whereas TwoStaff maps to "_2".
        /// </summary>
        [Description("hh_staff_harmony_1.png")]
        StaffHarmony1,
        [Description("hh_staff_harmony_2.png")]
        StaffHarmony2,
        [Description("hh_staff_harmony_3.png")]
        StaffHarmony3,
        [Description("hh_staff_harmony_4.png")]
        StaffHarmony4
    }
}
