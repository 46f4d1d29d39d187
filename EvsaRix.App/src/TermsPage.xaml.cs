/*
 * Shows the terms text fetched from TermsAndConditions and lets the user accept it once the agree
 * box is ticked. For an existing account, accepting records the acceptance under the session
 * email, sets the session's TermsAccepted and navigates to SongBookPage. Otherwise it only sets
 * TermsAccepted and pops back to the previous page. Any exception on that path is sent to App
 * Center Crashes and not rethrown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.BLL.Account;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Account;
using EvsaRix.Models.Session;

namespace EvsaRix.App
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsPage : ContentPage
    {
      
        /// <summary>
        /// Static, so these are shared by every TermsPage, and each constructor resets both to
        /// false.
        /// </summary>
        public static bool checkedemail { get; set; }
        public static bool checkedagree { get; set; }

        public bool AccountExists { get; set; }

        public TermsPage(bool accountExists = false)
        {
            this.BindingContext = new CheckBoxViewModel();
            var termsandconditions = new TermsAndConditions().GetTermsAndConditions();
            checkedemail = false;
            checkedagree = false;
            AccountExists = accountExists;

            // Must run before the named controls below are used, since it creates them from the
            // XAML.
            InitializeComponent();

            lblTermsText.Text = termsandconditions.TermsAndConditionText;

            // Keeps the button's enabled state in step with the box; unticking withdraws the
            // session's TermsAccepted.
            cbxAgree.CheckedChanged += (s, e) =>
            {
                btnAccept.IsEnabled = cbxAgree.Checked.Value;
                if (!cbxAgree.Checked.Value)
                    SessionHandler.Use<SessionUser>().TermsAccepted = false;
            };

            cbxAgree.Text = "I read and agree to the Terms of Use *" + System.Environment.NewLine + "and Privacy Policy";
            cbxAgree.HorizontalOptions = LayoutOptions.Start;

            btnAccept.FontSize = UIHelper.FontSizeScaleConverter(16);
            btnAccept.WidthRequest = UIHelper.ConvertPxToDip(560);
            btnAccept.HeightRequest = UIHelper.ConvertPxToDip(90);

        }

        async void OnAgreeTapped(object sender, EventArgs e)
        {
            try
            {
                if (AccountExists)
                {
                    // Acceptance is persisted before the session flag is set, so a throw here
                    // leaves TermsAccepted unchanged.
                    new TermsAndConditions().AcceptTerms(SessionHandler.Use<SessionUser>().Email);
                    SessionHandler.Use<SessionUser>().TermsAccepted = true;
                    App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                }
                else
                {

                    SessionHandler.Use<SessionUser>().TermsAccepted = true;
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so this catch is the only place such errors are seen.
                Crashes.TrackError(ex);
            }


        }

        async void OnCancelTapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public void DevicePaddingCheck()
        {
            // Platforms other than iOS and Android keep the padding they already have.
            switch (Device.RuntimePlatform)
            {

                case Device.iOS:
                    ContentWrapper.Padding = new Thickness(5, 30, 5, 10);
                    break;

                case Device.Android:
                    ContentWrapper.Padding = new Thickness(0, 0, 0, 25);
                    break;
            }
        }
    }
}
