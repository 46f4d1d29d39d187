/*
 * Shows a popup dialog whose labels, logo, margins and buttons are rearranged in code for one of
 * several uses: asking the user to disconnect a headset during calibration, confirming an email,
 * asking a parent for permission, or confirming account deletion. The constructor resets shared
 * checkbox state, loads the XAML layout and applies platform padding. It then passes the feedback
 * type to ConstructPopup, which picks a Construct method; only the calibration type is routed
 * there. Each Construct method adds its own buttons to buttonStack and wires them to handlers that
 * act on the current SessionUser through account or permission services. Tapping outside the popup
 * clears the whole popup stack, while the buttons close only the top popup.
 */
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Common;
using EvsaRix.LocalDB;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPopup : PopupPage
    {
        /// <summary>
        /// Public copy of feedback.type, set in the constructor; the layout itself is chosen from
        /// the same value by ConstructPopup.
        /// </summary>
        public string PopUpType;

        public FeedbackPopup(FeedbackConstructor feedback)
        {
            // The CheckBoxViewModel is in place before InitializeComponent, so the XAML bindings
            // find it as soon as they are created.
            BindingContext = new CheckBoxViewModel();
            // checkedvalue is static, so this clears the checkbox state shared by every
            // FeedbackPopup each time a new one is built.
            checkedvalue = false;
            InitializeComponent();
            // These margins are set after InitializeComponent, because the named labels are only
            // assigned there. The pixel amounts go through ConvertPxToDip first, and Construct
            // methods may replace these margins later.
            lblResponse.Margin = new Thickness(0, CustomControls.UIHelper.UIHelper.ConvertPxToDip(31), 0, CustomControls.UIHelper.UIHelper.ConvertPxToDip(28));
            lblSecondaryResponse.Margin = new Thickness(0, 0, 0, CustomControls.UIHelper.UIHelper.ConvertPxToDip(42));

            // iOS gets 30 units of top padding and 10 of bottom padding; other platforms get 10 on
            // top and none below.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            }

            // SetEmail turns a null argument into an empty string, and the email field has not
            // been assigned yet at this point, so it ends up empty.
            if (string.IsNullOrEmpty(feedback.email))
            {
                SetEmail(email);                
            }

            PopUpType = feedback.type;

            // Runs last, so the type-specific settings replace the defaults applied above.
            ConstructPopup(feedback.type);
        }

        /// <summary>
        /// Static auto-property, so its value outlives each popup until the next constructor call
        /// resets it.
        /// </summary>
        public static bool checkedvalue { get; set; }

        string email { get; set; }

        /// <summary>
        /// Any other type, including null, falls through to default and leaves the XAML layout and
        /// the constructor's margins unchanged.
        /// </summary>
        public void ConstructPopup(string type)
        {
            switch (type)
            {
                case "CalibrationHeadset":
                    ConstructCalibrationHeadsetPopup();
                    break;
                default:
                    break;
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Pops only the topmost popup; the calibration OK button uses this.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        protected override void OnAppearingAnimationEnd()
        {
            // Fades the content to full opacity over 250 ms once the opening animation ends; the
            // disappearing override fades it back to 0 in the same time.
            Content.FadeTo(1, 250);
        }

        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Every popup is popped, not just this one. CloseAllPopup is async void, so the base
            // call runs without waiting for the pops to finish.
            CloseAllPopup();
            return base.OnBackgroundClicked();
        }

        async void CloseAllPopup()
        {
            await PopupNavigation.PopAllAsync();
        }

        /// <summary>
        /// Two buttons share one row: OK on the left with a 9-unit right margin and Resend Email on
        /// the right with a 9-unit left margin, giving an 18-unit gap between them.
        /// </summary>
        private void ConstructConfirmEmail()
        {
            lblResponse.Text = "Confirm Email";
            lblResponse.Margin = new Thickness(0, 0, 0, 10);
            lblSecondaryResponse.IsVisible = false;
            slTextArea.Spacing = 0;
            slTextArea.Margin = new Thickness(0, 10, 0, 0);
            buttonStack.Margin = new Thickness(0, 10, 0, 5);
            cbxRepeatPopup.IsVisible = false;

            var closeButton = new CustomControls.HomeScreenCustomButton
            {
                Text = "OK",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(280),
                CornerRadius = 22,
                BackgroundColor = Color.FromHex("#6999e1"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(0, 0, 9, 0)
            };

            // OK reuses the account-delete close handler, so it also clears the session's
            // AccountDelete flag before popping.
            closeButton.Clicked += (object s, EventArgs e) => { OnAccountDeleteClose(s, e); };

            var confirmEmailButton = new CustomControls.HomeScreenCustomButton
            {
                Text = "Resend Email",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(280),
                CornerRadius = 22,
                BackgroundColor = Color.FromHex("#FF9100"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(9, 0, 0, 0)
            };

            confirmEmailButton.Clicked += (object s, EventArgs e) => { OnConfirmEmailTapped(s, e); };

            buttonStack.Children.Add(closeButton);
            buttonStack.Children.Add(confirmEmailButton);

            // The negative bottom margin of 45 trims the space below MainStack.
            MainStack.Margin = new Thickness(0, 0, 0, -45);

        }

        private void ConstructKidsAccess()
        {
            lblResponse.Text = "You haven't received permission yet to subscribe to EvsaRix." + Environment.NewLine + Environment.NewLine + "Parents are super busy. A friendly reminder to check their email might do the trick.";
            lblResponse.TextColor = Color.White;
            lblResponse.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);
            lblResponse.Margin = new Thickness(0, 20, 0, 0);

            lblSecondaryResponse.IsVisible = false;
            // This second assignment replaces the one a few lines above, so the label ends up with
            // a top margin of 25.
            lblResponse.Margin = new Thickness(0, 25, 0, 0);

            // The image path comes from the description attribute on the KidsAccessScreen enum
            // value.
            popupLogo.Source = UserAccountImages.KidsAccessScreen.DescriptionAttribute();
            cbxRepeatPopup.IsVisible = false;
            lblResponse.HorizontalTextAlignment = TextAlignment.Center;

            var confirmEmailButton = new CustomControls.HomeScreenCustomButton
            {
                Text = "Resend Email",
                FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(18),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FF9100"),
                CornerRadius = 5,
                HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(560),
                Margin = new Thickness(0,0,0,0),
                TextColor = Color.FromHex("#FFFFFF"),

            };

            // The handler is called without the sender or event arguments, since
            // OnResendEmailTapped takes none.
            confirmEmailButton.Clicked += (object s, EventArgs e) => { OnResendEmailTapped(); };

            buttonStack.Children.Add(confirmEmailButton);

            // Negative top margins of 60 on the stack and 160 on the logo pull both upward.
            MainStack.Margin = new Thickness(0, -60, 0, -45);
            popupLogo.Margin = new Thickness(0, -160, 0, 0);
        }

        private void ConstructAccountDeletePopup()
        {
            lblResponse.Text = "Delete your account?";
            lblResponse.Margin = new Thickness(0, 0, 0, 10);
            lblSecondaryResponse.Text = "You will no longer be able to use EvsaRix.";
            lblSecondaryResponse.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            lblSecondaryResponse.HorizontalTextAlignment = TextAlignment.Center;
            lblSecondaryResponse.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblSecondaryResponse.Margin = new Thickness(0, 0, 0, 0);
            slTextArea.Spacing = 0;
            slTextArea.Margin = new Thickness(0, 10, 0, 0);
            buttonStack.Margin = new Thickness(0, 10, 0, 5);
            cbxRepeatPopup.IsVisible = false;

            var deleteButton = new CustomControls.HomeScreenCustomButton
            {
                Text = "DELETE",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 100,
                CornerRadius = 22,
                BackgroundColor = Color.FromHex("#6999e1"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(0, 0, 9, 0)
            };

            deleteButton.Clicked += (object s, EventArgs e) => { OnAccountDelete(); };

            var cancelButton = new CustomControls.HomeScreenCustomButton
            {
                Text = "CANCEL",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 90,
                CornerRadius = 22,
                BackgroundColor = Color.FromHex("#FDA739"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(9, 0, 0, 0)
            };

            // Cancel clears the session's AccountDelete flag and closes the popup without calling
            // the delete service.
            cancelButton.Clicked += (object s, EventArgs e) => { OnAccountDeleteClose(s, e); };

            buttonStack.Children.Add(deleteButton);
            buttonStack.Children.Add(cancelButton);
        }

        async void OnAccountDelete()
        {
            //Close popup and delete Account

            EvsaRix.Models.Account.DeleteViewModel accountResponse = new Delete().DeleteUserAccount(SessionHandler.Use<SessionUser>().Email);
            // On success, local data goes first: the database is cleared, then the platform file
            // handler removes the files for the session's user id. After that the AccountDelete
            // flag is cleared, the login page is pushed and the popup is popped last. On failure
            // only a console line is written and the popup stays open.
            if (accountResponse.Success == true)
            {
                //Delete Local DB
                new Database().DeleteAll();

                //Local Dir
                string AppUserID = SessionHandler.Use<SessionUser>().UserId;
                DependencyService.Get<Platform.Interfaces.FileHandler.IFileHandler>().DeleteAllFiles(AppUserID);

                SessionHandler.Use<SessionUser>().AccountDelete = false;
                App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>(null);
                await PopupNavigation.PopAsync();
            }
            else
            {
                //Failed
                Console.WriteLine("Error");
            }
        }

        /// <summary>
        /// Shared by the cancel button of the delete layout and the OK button of the confirm-email
        /// layout.
        /// </summary>
        async void OnAccountDeleteClose(object sender, EventArgs eventArgs)
        {
            SessionHandler.Use<SessionUser>().AccountDelete = false;
            await PopupNavigation.PopAsync();
        }

        private void OnResendEmailTapped()
        {
            try
            {
                KwsApiManager kwsApiManager = new KwsApiManager();
                string userId = SessionHandler.Use<SessionUser>().UserId;
                string accessToken = SessionHandler.Use<SessionUser>().Access_Token;
                string gameName = "addSong";

                // Convert.ToInt32 throws for a user id that is not a whole number in Int32 range.
                // The catch records the error, and the popup stays open because the pop is never
                // reached.
                kwsApiManager.RequestPermission(Convert.ToInt32(userId), accessToken, gameName);
                // PopAsync is not awaited, so a failure inside the returned task is not caught by
                // this try block.
                PopupNavigation.PopAsync();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return;
            }
        }

        private void OnConfirmEmailTapped(object sender, EventArgs e)
        {
            try
            {
                var account = new EvsaRix.BLL.Account.Account();
                // The address is read from the session, not from this popup's email field.
                string email = SessionHandler.Use<SessionUser>().Email;
                account.ResendEmail(email);
                // Like the permission handler, the pop is started without awaiting, and an
                // exception from ResendEmail skips it and is only recorded.
                PopupNavigation.PopAsync();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                return;
            }

        }

        /// <summary>
        /// A null argument becomes an empty string; any other value, including an empty one, is
        /// stored as given.
        /// </summary>
        public void SetEmail(string Email)
        {
            if (Email != null)
            {
                email = Email;
            }
            else
            {
                email = "";
            }
        }

        /// <summary>
        /// The main label gets text but is then hidden, so the message shows only in the secondary
        /// label, centered with 20-unit side margins and a 20-unit top margin.
        /// </summary>
        private void ConstructCalibrationHeadsetPopup()
        {
            lblResponse.Text = "Please ensure that your headset is disconnected during calibration";
            lblResponse.TextColor = Color.White;
            lblResponse.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(22);
          
            lblSecondaryResponse.Text = "Please ensure that your headset is disconnected during calibration";
            lblSecondaryResponse.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);
            lblSecondaryResponse.Margin = new Thickness(20, 20, 20, 0);
            lblSecondaryResponse.TextColor = Color.White;
            lblSecondaryResponse.HorizontalTextAlignment = TextAlignment.Center;
            lblResponse.IsVisible = false;

            // The icon path is read from the ErrorIcon enum value's description attribute, and the
            // logo is held at 100 units tall.
            popupLogo.Source = CalibrationPopup.ErrorIcon.DescriptionAttribute();
            popupLogo.HeightRequest = 100;

            cbxRepeatPopup.IsVisible = false;

            var okButton = new CustomControls.HomeScreenCustomButton
            {
                Text = "Ok",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#FF9100"),
                HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(560),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(18)
            };

            // OK closes only this popup, whereas tapping the background clears every popup.
            okButton.Clicked += (object s, EventArgs e) => { OnClose(s, e); };

            // Negative top margins of 40 on the stack and 160 on the logo pull them upward, and
            // the negative bottom margin of 45 trims the space below.
            MainStack.Margin = new Thickness(0, -40, 0, -45);
            popupLogo.Margin = new Thickness(0,-160, 0, 0);

            buttonStack.Children.Add(okButton);

        }
    }
}
