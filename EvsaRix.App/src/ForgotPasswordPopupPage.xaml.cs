using System;
using System.CodeDom.Compiler;
using EvsaRix.App.CustomControls;
using EvsaRix.BLL.Account;
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ForgotPasswordPopupPage
	{
        private string email;
		/// <summary>
		/// One popup serves two cases: isError shows only the incorrect-address panel, otherwise
		/// only the sent-confirmation panel, whose resend uses the address given here.
		/// </summary>
		public ForgotPasswordPopupPage (bool isError = false, string Email = "")
		{
			InitializeComponent();
            CloseWhenBackgroundIsClicked = true;
            if (isError)
            {
                ErrorPopup.IsVisible = true;
                resentEmailPopup.IsVisible = false;
            }
            else
            {
                // The address is kept only in the confirmation case, since only that panel has a
                // resend button; in the error case it stays null.
                email = Email;
                ErrorPopup.IsVisible = false;
                resentEmailPopup.IsVisible = true;
            }              
        }

        //***METHODS
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            // The popup is popped before the sign-in page is pushed, so the sign-in page ends up
            // in front rather than under the popup.
            App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>(null);
        }

        // ### Overrided methods which can prevent closing a popup page ###

        /// <summary>
        /// Called when appearing animation for pagepopup is end 
        /// </summary>
        protected override void OnAppearingAnimationEnd()
        {
            // The content fades in only after the scale animation ends, and fades out as soon as
            // closing begins.
            Content.FadeTo(1);
        }

        /// <summary>
        /// Called when disappearing animation for pagepopup is begin
        /// </summary>
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0);
        }
        /// <summary>
        /// Called when someone want to close pagepopup with back button
        /// </summary>
        /// <returns> True if you don't want to close this popup </returns>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected void ResendEmail(object sender, EventArgs e)
        {
            ForgotPassword forgotPassword = new ForgotPassword();
            forgotPassword.ResetPassword(email);
        }

        /// <summary>
        /// Called when someone click outside the popup
        /// </summary>
        /// <returns> True if you don't want to close this popup </returns>
        protected override bool OnBackgroundClicked()
        {
            // Every popup on the stack is closed here, not just this one.
            CloseAllPopup();
            // The base result decides whether this popup also closes itself.
            return base.OnBackgroundClicked();
        }

        private async void CloseAllPopup()
        {
            await PopupNavigation.PopAllAsync(true);
        }
    }
}
