/*
 * Maps each add-song tempo image to its file name through a Description attribute, so callers pick
 * an image by enum member and read the name from the attribute at run time. The using directive
 * brings in DescriptionAttribute.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Image file names for the add-song tempo screens. Read them with DescriptionAttribute().
    /// </summary>
    public enum AddSongProcess
    {
        /// <summary>
        /// Members take implicit int values in declaration order, so TempoTipScreenIcon is 0 and
        /// orLine is 18. Inserting or reordering members shifts every value after the change.
        /// </summary>
        [Description("HH_Add_Song_Tempo.png")]
        TempoTipScreenIcon,

        [Description("hh_tempo_lightbulb.png")]
        TempoLightbulb,

        [Description("hh_tempo_music_note.png")]
        TempoMusicNote,

        [Description("hh_tempo_music_note_white.png")]
        TempoMusicNoteWhite,

        [Description("hh_tempo_screen_icon.png")]
        TempoBpmScreenIcon,

        [Description("hh_processing_logo.png")]
        ProcessingLogo,
        [Description("hh_tempo_tips_icon.png")]
        TempoTipHelpIcon,

        [Description("hh_down_arrow.png")]
        DownArrow,

        [Description("hh_help_icon.png")]
        HelpIcon,

        [Description("hh_input_tempo_icon.png")]
        INPUT_TEMPO_ICON,

        [Description("hh_input_tip_icon.png")]
        INPUT_TIP_ICON,

        [Description("hh_letter_g_bubble.png")]
        LetterGBubble,

        [Description("hh_line_up.png")]
        Line_Up,

        [Description("hh_longsong.png")]
        Longsong,

        [Description("hh_question_mark.png")]
        QuestionMark,

        [Description("hh_slide.png")]
        Slide,

        [Description("hh_tempo_marking.png")]
        TempoMarking,

        [Description("hh_add.png")]
        add,

        [Description("hh_or_line.png")]
        orLine
    }
}
