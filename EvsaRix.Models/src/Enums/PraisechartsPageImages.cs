/*
 * Lists the image assets for PraiseCharts pages. Each member's Description attribute holds its
 * image file name, which does not follow the member name; HHLogo, for example, maps to a mic-text
 * image.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    public enum PraisechartsPageImages
    {
        [Description("hh_praisecharts_logo.png")]
        Logo,
        [Description("hh_praisecharts_logo_white.png")]
        LogoWhite,
        [Description("hh_mic_text_dark.png")]
        HHLogo,
        [Description("hh_mic_text_light.png")]
        HHLogoWhite,
        [Description("hh_praise_charts_icon.png")]
        PraiseChartsIcon
    }
}
