/*
 * Maps each calibration popup image to its file name. The attribute is written out as
 * DescriptionAttribute, which C# treats the same as Description.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Image file names for the calibration popup, read with DescriptionAttribute().
    /// </summary>
    public enum CalibrationPopup
    {
         /// <summary>
         /// Implicit values follow declaration order, from LogoAlternate at 0 to unplugHeadphones
         /// at 13. Reordering changes any number that is stored or compared.
         /// </summary>
         [DescriptionAttribute("hh_calibration.png")]
         LogoAlternate,
        [DescriptionAttribute("hh_calibration_popup_logo.png")]
        Logo,
        [DescriptionAttribute("hh_calibration_popup_1.png")]
        Text1,
        [DescriptionAttribute("hh_calibration_popup_2.png")]
        Text2,
        [DescriptionAttribute("hh_calibration_popup_3.png")]
        Text3,
        [DescriptionAttribute("hh_calibration_icon.png")]
        CALIBRATION,
        [DescriptionAttribute("hh_error_icon.png")]
        ErrorIcon,
        [DescriptionAttribute("hh_headphone.png")]
        Headphone,
        [DescriptionAttribute("hh_image.png")]
        Image,
        [DescriptionAttribute("hh_logo_icon.png")]
        LogoIcon,
        [DescriptionAttribute("hh_find_quiet_place.png")]
        findQuietPlace,
        [DescriptionAttribute("hh_musician_media_player.png")]
        musicianMediaPlayer,
        [DescriptionAttribute("hh_turn_volume_up.png")]
        turnVolumeUp,
        [DescriptionAttribute("hh_unplug_headphones.png")]
        unplugHeadphones
    }
}
