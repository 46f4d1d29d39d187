using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    /// <summary>
    /// Label in the medium-weight font; a platform renderer applies the font, so the control
    /// itself adds nothing to Label.
    /// </summary>
    public class CustomLabelMedium : Label
    {
    }
}
