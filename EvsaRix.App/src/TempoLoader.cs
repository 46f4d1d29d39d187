/*
 * Shows a popup loading screen that ignores the back button and can switch to a custom look, with
 * an optional icon in place of the animation and a new brand-colored title label. Callers may then
 * call UpdateText from any thread. The loaderTitle field is set only in custom mode; otherwise
 * updates go to the XAML label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;

using EvsaRix.Models.Enums;
using EvsaRix.Sheetmusic;
using EvsaRix.BLL;
using EvsaRix.App.CustomControls.UIHelper;
using Device = Xamarin.Forms.Device;
using Color = Xamarin.Forms.Color;
using EvsaRix.App.CustomControls;
using Rg.Plugins.Popup.Pages;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TempoLoader : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// With isCustomLoader false, loaderText and loaderIcon are ignored and the XAML layout is
        /// kept.
        /// </summary>
        public TempoLoader(bool isCustomLoader = false, string loaderText = "", string loaderIcon = null)
        {
            InitializeComponent();
            if (isCustomLoader)
            {
                // Without an icon the XAML animation stays; with one it is replaced by a 200 px
                // image, converted to device-independent units.
                if (loaderIcon != null)
                {
                    //removing loader-logo
                    this.topStack.Children.Remove(this.AnimationView);

                    //adding new logo
                    this.Logo = new Xamarin.Forms.Image
                    {
                        Source = loaderIcon,
                        HeightRequest = UIHelper.ConvertPxToDip(200),
                        WidthRequest = UIHelper.ConvertPxToDip(200),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                    };



                    this.topStack.Children.Add(Logo);
                }

                //removing loader-title
                this.topStack.Children.Remove(this.lblLoaderTitle);

                // The new title is added to topStack after any logo, so it follows it in the
                // layout.
                this.loaderTitle = new CustomLabelMedium
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = loaderText,
                    TextColor = Color.FromHex(HarmonyStandards.BrandDark.DescriptionAttribute()),
                    FontSize = UIHelper.FontSizeScaleConverter(18),
                    Margin = new Thickness(0, 20, 0, 0)
                };

                //populate loader page
                this.BackgroundColor = Color.FromHex(HarmonyStandards.BrandLight.DescriptionAttribute());
                this.lblLoaderTitle.Text = loaderText;
                this.lblLoaderTitle.FontSize = UIHelper.FontSizeScaleConverter(18);

                //adding new title
                this.topStack.Children.Add(loaderTitle);

            }
            else
            {
                this.BackgroundColor = Color.FromRgb(28, 27, 58);
            }
        }

        public void UpdateText(string newMessage)
        {
            // Queued onto the main thread so callers on worker threads can change the label
            // safely.
            Device.BeginInvokeOnMainThread(() =>
            {
                (this.loaderTitle ?? this.lblLoaderTitle).Text = newMessage;
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // close the loader.
            return true;
        }
    }
}
