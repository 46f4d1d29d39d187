using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Maps each shared screen image to its file name, held in the Description attribute; the names
    /// are not derived from the member names, so renaming a member leaves the file unchanged.
    /// </summary>
    public enum UniversalImages
    {
        [Description("hh_back_arrow.png")]
        BackArrow,
        [Description("hh_carousel_welcome_background.png")]
        BackgroundImage,
        [Description("hh_log_in_envelope.png")]
        Envelope,
        /// <summary>
        /// Pairs with Envelope as the focused state of the same icon; both file names must exist.
        /// </summary>
        [Description("hh_log_in_envelope_focused.png")]
        EnvelopeFocused,
        [Description("hh_popup_close_white.png")]
        CloseButton,
        [Description("hh_popup_exit.png")]
        CloseButtonGrey,
        [Description("hh_next_button.png")]
        NextButton,
        [Description("hh_walkthrough_welcome.png")]
        Logo,
        /// <summary>
        /// This file name is mixed case, unlike the others; on a case-sensitive file system it must
        /// match the asset exactly.
        /// </summary>
        [Description("HH_Add_Song_File_Name.png")]
        AddSongFileName,
        [Description("hh_new_back_arrow_white.png")]
        BackArrowWhite,
        [Description("hh_add_song_review_prev_arrow.png")]
        SongReviewPrevArrow,
        [Description("hh_add_song_review_next_arrow.png")]
        SongReviewNextArrow,
        [Description("hh_list_star.png")]
        ListStar,
        [Description("hh_list_star_purple.png")]
        PurpleListStar,
        [Description("hh_help_icon.png")]
        HelpIcon,
        [Description("hh_add_song_photo.png")]
        AddSongPhotoIcon,
        [Description("hh_orange_checkbox_checked.png")]
        OrangeCheckboxChecked,
        [Description("hh_orange_checkbox_unchecked.png")]
        OrangeCheckboxUnchecked
    }
}
