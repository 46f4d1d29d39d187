/*
 * Declares the fields that custom loader mode creates in code, beside the XAML-generated members.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Color = Xamarin.Forms.Color;

namespace EvsaRix.App
{
    public partial class TempoLoader : Rg.Plugins.Popup.Pages.PopupPage
    {
        private Xamarin.Forms.Image Logo;
        private CustomControls.CustomLabelMedium loaderTitle;
	}
}
