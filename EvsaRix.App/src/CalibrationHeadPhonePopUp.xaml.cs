/*
 * Shows a popup page whose label and OK button fonts are scaled each time it appears, with content
 * fading in after the opening animation and out before the closing one. The OK handler pops only
 * this popup, while a background tap clears the whole popup stack.
 */
using EvsaRix.App.CustomControls.UIHelper;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace EvsaRix.App
{
    public partial class CalibrationHeadPhonePopUp
    {
        public CalibrationHeadPhonePopUp()
        {
            InitializeComponent();
            this.CloseWhenBackgroundIsClicked = true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Base sizes 18 and 16 pass through the shared scale converter, so the scaling is
            // redone on every appearance.
            lblHeadset.FontSize = UIHelper.FontSizeScaleConverter(18);
            btnOK.FontSize = UIHelper.FontSizeScaleConverter(16);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        async void OnClose(object sender, EventArgs e)
        {
            // close
            await PopupNavigation.PopAsync(true);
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

            // Runs without being awaited, so the base result below is returned before every
            // stacked popup, not just this one, has been removed.
            CloseAllPopup();

            //Return false if you want to close this popup when background clicked.
            return base.OnBackgroundClicked();
        }

        async void CloseAllPopup()
        {
            await PopupNavigation.PopAllAsync(true);
        }
    }
}
