using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Image file names for the add-song tempo screens. Read them with DescriptionAttribute().
    /// </summary>
    public enum AddSongProcess
    {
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
        TempoTipHelpIcon

    }
}
