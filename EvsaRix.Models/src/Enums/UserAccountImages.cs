/*
 * Names a second set of images as enum members, each carrying its PNG file name in a
 * DescriptionAttribute. Values start at 0 and follow declaration order, the same range
 * UniversalImages uses, so an integer alone does not identify an image without its enum type.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Maps account sign-in and registration images to file names through Description attributes.
    /// </summary>
    public enum UserAccountImages
    {
        /// <summary>
        /// PasswordLock maps to hh_password.png; the lock in the member name has no counterpart in
        /// the file name.
        /// </summary>
        [Description("hh_password.png")]
        PasswordLock,
        /// <summary>
        /// AgeGate, Calendar, Email and Profile share the hh_register_ prefix in their file names,
        /// although their member names do not carry it.
        /// </summary>
        [Description("hh_register_age_gate.png")]
        AgeGate,
        [Description("hh_register_calendar.png")]
        Calendar,
        [Description("hh_register_email.png")]
        Email,
        [Description("hh_register_profile.png")]
        Profile,
        /// <summary>
        /// EmailAlternate and MailIcon further down map to files separate from Email's.
        /// </summary>
        [Description("hh_email_alternate.png")]
        EmailAlternate,
        [Description("hh_reset_password.png")]
        ResetPassword,
        /// <summary>
        /// The file name differs from the member name, so search by file name when replacing
        /// assets.
        /// </summary>
        [Description("hh_new_error_icon.png")]
        ErrorIcon,
        [Description("hh_popup_success_icon.png")]
        SuccessIcon,
        [Description("hh_adult.png")]
        Adult,
        [Description("hh_age_header_band.png")]
        AgeHeaderBand,
        [Description("hh_close_black.png")]
        CloseBlack,
        [Description("hh_delete.png")]
        Delete,
        [Description("hh_edit_account.png")]
        EditAccount,
        [Description("hh_exclamation_mark.png")]
        ExclamationMark,
        [Description("hh_fail_point.png")]
        FailPoint,
        [Description("hh_harmony_default_user_image.png")]
        HarmonyDefaultUserImage,
        /// <summary>
        /// Underscored names such as Harmony_Collect_Thumbnail and Popup_Email_Icon_Encircled must
        /// be written exactly so in code and in any string passed to Enum.Parse.
        /// </summary>
        [Description("hh_harmony_collect_thumbnail.png")]
        Harmony_Collect_Thumbnail,
        [Description("hh_icon_parent_gold.png")]
        IconParentGold,
        [Description("hh_kids_access_screen.png")]
        KidsAccessScreen,
        [Description("hh_log_in_details_header_band.png")]
        LogInDetailsHeaderBand,
        /// <summary>
        /// This gold logo is a different file from hh_evsarix_logo.png, which UniversalImages holds
        /// as EvsaRixLogo.
        /// </summary>
        [Description("hh_logo_evsarix_gold.png")]
        LogoEvsaRixGold,
        [Description("hh_mail_icon.png")]
        MailIcon,
        [Description("hh_mixed_emojis.png")]
        MixedEmojis,
        [Description("hh_music_note_blue_bg.png")]
        MusicNoteBlueBG,
        [Description("hh_music_note_green_bg.png")]
        MusicNoteGreenBG,
        [Description("hh_name_header_band.png")]
        NameHeaderBand,
        [Description("hh_no_permission.png")]
        NoPermission,
        [Description("hh_parent_permission_icon.png")]
        ParentPermissionIcon,
        [Description("hh_person.png")]
        Person,
        [Description("hh_popup_email_icon_encircled.png")]
        Popup_Email_Icon_Encircled,
        [Description("hh_question_mark.png")]
        QuestionMark,
        [Description("hh_save_changes.png")]
        SaveChanges,
        [Description("hh_shocked_eyas_face.png")]
        ShockedEyasFace,
        [Description("hh_show.png")]
        Show,
        [Description("hh_sign_in_icon.png")]
        SignInIcon,
        [Description("hh_stop.png")]
        Stop,
        [Description("hh_support.png")]
        Support,
        /// <summary>
        /// This is the last member, so adding new ones after it leaves all earlier values as they
        /// are.
        /// </summary>
        [Description("hh_user_email_icon_prohibited.png")]
        User_Email_Icon_Prohibited
    }
}
