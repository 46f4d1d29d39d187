using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Image file names for the calibration popup, read with DescriptionAttribute().
    /// </summary>
    public enum CalibrationPopup
    {
         [DescriptionAttribute("hh_calibration.png")]
         LogoAlternate,
        [DescriptionAttribute("hh_calibration_popup_logo.png")]
        Logo,
        [DescriptionAttribute("hh_calibration_popup_1.png")]
        Text1,
        [DescriptionAttribute("hh_calibration_popup_2.png")]
        Text2,
        [DescriptionAttribute("hh_calibration_popup_3.png")]
        Text3
    }
}
