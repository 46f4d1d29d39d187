/*
 * Names the shared screen images as enum members, each tagged with its PNG file name through a
 * DescriptionAttribute from System.ComponentModel. Members take implicit integer values in
 * declaration order, so BackArrow is 0 and BackgroundImage is 1. Inserting a member anywhere but
 * the end renumbers every member after it, which matters wherever these values are stored or
 * compared as integers.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Maps each shared screen image to its file name, held in the Description attribute; the names
    /// are not derived from the member names, so renaming a member leaves the file unchanged.
    /// </summary>
    public enum UniversalImages
    {
        /// <summary>
        /// ToString on a member gives its name, so BackArrow.ToString() is "BackArrow"; getting
        /// hh_back_arrow.png means reading this attribute's Description through reflection.
        /// </summary>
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
        /// <summary>
        /// The grey close button maps to hh_popup_exit.png, while CloseButton and Close map to two
        /// other files, so choose by file name, not member name.
        /// </summary>
        [Description("hh_popup_exit.png")]
        CloseButtonGrey,
        [Description("hh_next_button.png")]
        NextButton,
        /// <summary>
        /// Logo resolves to the walkthrough welcome image, not to hh_logo_image.png, which belongs
        /// to LogoImage further down.
        /// </summary>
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
        OrangeCheckboxUnchecked,
        [Description("hh_add_song_warning.png")]
        AddSongWarning,
        [Description("hh_arrow.png")]
        Arrow,
        /// <summary>
        /// Back, BackBtn, BackButton, BackArrow and TappedBackButton each point at a separate file;
        /// no two members in this enum share a file name.
        /// </summary>
        [Description("hh_back.png")]
        Back,
        [Description("hh_back_black_image.png")]
        BackBlackImage,
        [Description("hh_back_btn.png")]
        BackBtn,
        [Description("hh_back_button.png")]
        BackButton,
        [Description("hh_back_button_white.png")]
        BackButtonWhite,
        [Description("hh_bullet_point_red.png")]
        BulletPointRed,
        [Description("hh_cancel.png")]
        Cancel,
        [Description("hh_caret_down_white.png")]
        CaretDownWhite,
        [Description("hh_chevron_back.png")]
        ChevronBack,
        [Description("hh_chevron_forward.png")]
        ChevronForward,
        [Description("hh_close.png")]
        Close,
        [Description("hh_emergency_back.png")]
        EmergencyBack,
        [Description("hh_evsarix_logo.png")]
        EvsaRixLogo,
        [Description("hh_garraria_app_logo.png")]
        GarrariaAppLogo,
        [Description("hh_grey_angle_left.png")]
        GreyAngleLeft,
        [Description("hh_harmony_no_text_no_back.png")]
        HarmonyNoTextNoBack,
        [Description("hh_headphone_popup.png")]
        HeadphonePopup,
        [Description("hh_home_icon.png")]
        HomeIcon,
        [Description("hh_icon_back.png")]
        Icon_Back,
        [Description("hh_input_mail_outline_gold.png")]
        InputMailOutlineGold,
        /// <summary>
        /// Enum.Parse and Enum.TryParse match names case-sensitively by default, so strings must
        /// spell LEFTBACK, Icon_Back, arrow_left and backChevron exactly as declared.
        /// </summary>
        [Description("hh_leftback.png")]
        LEFTBACK,
        [Description("hh_logo_image.png")]
        LogoImage,
        [Description("hh_logo_solo.png")]
        LogoSolo,
        [Description("hh_next_arrow.png")]
        NextArrow,
        [Description("hh_single_arrow.png")]
        SingleArrow,
        [Description("hh_star.png")]
        Star,
        [Description("hh_tapped_back_button.png")]
        TappedBackButton,
        /// <summary>
        /// Like Envelope and EnvelopeFocused, this textbox image and its selected variant form a
        /// pair for a plain and a selected state.
        /// </summary>
        [Description("hh_user_name_textbox.png")]
        UserNameTextbox,
        [Description("hh_user_name_textbox_selected.png")]
        UserNameTextboxSelected,
        [Description("hh_x.png")]
        X,
        [Description("hh_arrow_left.png")]
        arrow_left,
        /// <summary>
        /// Appending new members after this last one leaves every existing numeric value unchanged.
        /// </summary>
        [Description("hh_back_chevron.png")]
        backChevron
    }
}
