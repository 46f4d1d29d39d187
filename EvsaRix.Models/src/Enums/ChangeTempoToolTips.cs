/*
 * Maps the tempo tooltip to an image file name read through DescriptionAttribute.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    public enum ChangeTempoToolTips
    {
        [Description("hh_tempo_tooltip.png")]
        BodyCopy,
    }
}
