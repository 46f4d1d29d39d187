/*
 * A popup page lists support actions for a song screen: recalibrating the device, viewing quick
 * tips, emailing support and sharing ideas. Every action handler switches its icon to an active
 * image and its label to a shared highlight color, starts closing the popup, and then either
 * pushes a page onto the app's navigation or opens an external link. The song data passed to the
 * constructor is used only to hand to the calibration page. The content fades in and out along
 * with the popup's own appearing and disappearing animations.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using ObsaVia.DTO.Device;
using Xamarin.Essentials;
using EvsaRix.App.CustomControls.UIHelper;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportMenu
    {
        /// <summary>
        /// Only the second constructor sets this. After the parameterless constructor it stays null
        /// and is still passed to the calibration page.
        /// </summary>
        private SongScreenDTO songDto;

        public SupportMenu()
        {
            InitializeComponent();
        }

        public SupportMenu(SongScreenDTO dto)
        {
            InitializeComponent();
            try
            {
                songDto = dto;
            }
            catch (Exception e)
            {
                songDto = new SongScreenDTO();
            }

        }

        #region --Override Events--

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Font sizes are rescaled on every appearance, and the song title is one point larger
            // than the four menu labels.
            this.lblEmailSupport.FontSize = UIHelper.FontSizeScaleConverter(14);
            this.lblQuickTips.FontSize = UIHelper.FontSizeScaleConverter(14);
            this.lblRecalibrate.FontSize = UIHelper.FontSizeScaleConverter(14);
            this.lblShare.FontSize = UIHelper.FontSizeScaleConverter(14);
            this.lblSongTitle.FontSize = UIHelper.FontSizeScaleConverter(15);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        private async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// This overload lets the action handlers close the popup without event arguments. Because
        /// it is async void and not awaited, the navigation that follows it may start before the
        /// pop finishes.
        /// </summary>
        private async void OnClose()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnAppearingAnimationEnd()
        {
            Content.FadeTo(1);
        }

        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // This pops every popup on the stack, not just this one, and still returns the base
            // result.
            this.CloseAllPopup();
            return base.OnBackgroundClicked();
        }

        private async void CloseAllPopup()
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        public void RecalibrateDevice(object sender, EventArgs e)
        {
            try
            {
                // The highlight is set before closing so the tap shows visible feedback while the
                // popup animates out.
                imgRecalibrate.Source = "hh_support_recalibrate_active.png";
                lblRecalibrate.TextColor = Color.FromHex("#fda739");
                this.OnClose();
                // The calibration page is built with the stored song data through the app-wide
                // navigation helper.
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, SongScreenDTO>(songDto);
            }
            catch (Exception exception)
            {
            }
        }

        public void ViewQuickTips(object sender, EventArgs e)
        {
            try
            {
                imgQuickTips.Source = "hh_support_quick_tips_active.png";
                lblQuickTips.TextColor = Color.FromHex("#fda739");
                this.OnClose();
                // The practice page's constructor receives true as its single argument.
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<OverlayPracticePage, bool>(true);
            }
            catch (Exception exception)
            {
            }
        }

        private void EmailSupport(object sender, EventArgs e)
        {
            try
            {
                imgEmail.Source = "hh_support_email_active.png";
                lblEmailSupport.TextColor = Color.FromHex("#fda739");
                this.OnClose();
                // The launch task is not awaited, so only exceptions thrown before it returns
                // reach the catch below. ShareIdeas awaits its launch instead.
                Launcher.OpenAsync("https://support.example/support");
            }
            catch (Exception exception)
            {
            }
        }


        private async void ShareIdeas(object sender, EventArgs e)
        {
            try
            {
                imgShare.Source = "hh_support_share_active.png";
                lblShare.TextColor = Color.FromHex("#fda739");
                this.OnClose();
                await Launcher.OpenAsync("https://ideas.example/1-product-portal");
            }
            catch (Exception exception)
            {
            }
        }
        #endregion
    }
}
