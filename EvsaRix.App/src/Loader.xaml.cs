/*
 * Shows a popup page over a translucent dark backdrop that the hardware back button cannot
 * dismiss.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace EvsaRix.App {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loader : PopupPage {
        public Loader() {
            InitializeComponent();

            BackgroundColor = Color.FromRgba(49, 49, 49, 180);
        }

        protected override bool OnBackButtonPressed() {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }
    }
}
