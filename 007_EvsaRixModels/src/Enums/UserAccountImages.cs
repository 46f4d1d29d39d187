using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Maps account sign-in and registration images to file names through Description attributes.
    /// </summary>
    public enum UserAccountImages
    {
        [Description("hh_password.png")]
        PasswordLock,
        [Description("hh_register_age_gate.png")]
        AgeGate,
        [Description("hh_register_calendar.png")]
        Calendar,
        [Description("hh_register_email.png")]
        Email,
        [Description("hh_register_profile.png")]
        Profile,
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
        SuccessIcon
    }
}
