/*
 * Builds, in code, a popup that shows the parent email stored in the session and lets the user
 * send a parent-permission request for it. The constructor reads the email from the session and
 * then calls ConstructBody, which adds three parts to the XAML-defined MainContainer: a close
 * control, the explanatory text with a read-only email entry, and a send button. Tapping the close
 * control opens SongBookPage behind a loading screen and closes every popup 2.5 seconds later.
 * Tapping the button runs SendPermissionRequest, which the isRunning flag keeps from running twice
 * at once. The entry's focus handlers recolor the text and swap the icon based on whether the
 * entry holds a valid email.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using EvsaRix.App.CustomControls;
using EvsaRix.BLL.Account;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.Enigne.Helpers;
using GridLength = Xamarin.Forms.GridLength;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;
using Enums = EvsaRix.Models.Enums;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParentEmailRequestPopup : PopupPage
    {

        /// <summary>
        /// Transparent box placed over the close icon to give it a larger tap area; both use the
        /// same tap recognizer.
        /// </summary>
        private BoxView backTouchBox;
        /// <summary>
        /// Kept as a field so the focus handlers can recolor it and read its text after
        /// construction.
        /// </summary>
        private CustomTextBox textBoxParentsEmail;
        private CustomLabelMedium customLabelMainButton;
        private Image imageEntryIcon;
        /// <summary>
        /// Read once from the session in the constructor and used only to fill the entry; it is not
        /// updated from later edits.
        /// </summary>
        private string parentsEmail;
        /// <summary>
        /// Guards SendPermissionRequest against re-entry. It is set on the first tap and reset only
        /// when an exception is caught, so after a successful send any further taps are ignored.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// InitializeComponent has to run first because ConstructBody adds to MainContainer, which
        /// comes from the XAML. parentsEmail is read before ConstructBody because the entry's Text
        /// is set from it.
        /// </summary>
        public ParentEmailRequestPopup()
        {
            InitializeComponent();
            MainContainer.BackgroundColor = Color.Transparent;
            parentsEmail = SessionHandler.Use<SessionUser>().ParentEmail;
            ConstructBody();
        }

        /// <summary>
        /// Builds the whole layout in code and appends a header grid, the permission content grid
        /// and the button grid to MainContainer.
        /// </summary>
        private void ConstructBody()
        {

            var mainContainer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0
            };

            // A single header row that is 90 px high after ConvertPxToDip.
            mainContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(90) });
            // The columns split the width 10:80:10, so the close icon in column 0 gets a tenth of
            // the width.
            mainContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            mainContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            mainContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The close box's margins differ by platform. Off iOS, the negative right and bottom
            // margins let the box extend past its cell, and on iOS the top margin is changed again
            // further down.
            if (Device.RuntimePlatform == "iOS")
            {
                backTouchBox = new BoxView
                {
                    HeightRequest = UIHelper.UIHelper.ConvertPxToDip(40),
                    WidthRequest = UIHelper.UIHelper.ConvertPxToDip(100),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                };
            }
            else
            {
                backTouchBox = new BoxView
                {
                    HeightRequest = UIHelper.UIHelper.ConvertPxToDip(40),
                    WidthRequest = UIHelper.UIHelper.ConvertPxToDip(100),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, -20, -10),
                    BackgroundColor = Color.Transparent,
                };
            }

            // A single recognizer is attached to both the touch box and the close image, so a tap
            // on either one calls OnBackTapped.
            var tapGestureRecognizerStackFirstOption = new TapGestureRecognizer();
            tapGestureRecognizerStackFirstOption.Tapped += (s, e) => {
                OnBackTapped(s, e);
            };

            backTouchBox.GestureRecognizers.Add(tapGestureRecognizerStackFirstOption);

            var cmdBack = new Image
            {
                Source = Enums.Extensions.DescriptionAttribute(UniversalImages.X),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };
            // On iOS the icon and the touch box are both moved down by 20, so the enlarged tap
            // area stays lined up with the icon.
            if (Device.RuntimePlatform == "iOS")
            {
                cmdBack.Margin = new Thickness(10, 20, 0, 0);
                backTouchBox.Margin = new Thickness(0, 20, 0, 0);
            }

            cmdBack.GestureRecognizers.Add(tapGestureRecognizerStackFirstOption);

            // The touch box is added after the icon and into the same cell (0,0), so it is layered
            // over the icon.
            mainContainer.Children.Add(cmdBack, 0, 0);
            mainContainer.Children.Add(backTouchBox, 0, 0);

            var parentPermissionGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 50),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0
            };

            // The five rows are, in order, the icon (270 px), the intro text (auto), the
            // permission text (auto), the email label (90 px) and the email frame (90 px). They
            // match the Children.Add calls below.
            parentPermissionGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(270) });
            parentPermissionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            parentPermissionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            parentPermissionGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(90) });
            parentPermissionGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(90) });

            // The 1:8:1 columns keep all the content in the middle 80% of the width.
            parentPermissionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            parentPermissionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            parentPermissionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var ParentPermissionIcon = new Image
            {
                Source = Enums.Extensions.DescriptionAttribute(UserAccountImages.ParentPermissionIcon),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };


            var ParentPermissionIntroContainer = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 40),
                BackgroundColor = Color.Transparent,


            };

            var parentPermissionIntroLabel = new CustomLabelMedium
            {
                Text = "Get access to songs shared by your director and give your best performance by harmonizing and practicing on your own.",
                TextColor = Color.FromHex(HarmonyStandards.ThemeLightGrey1.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(15),
                HorizontalTextAlignment = TextAlignment.Center,
            };
            ParentPermissionIntroContainer.Children.Add(parentPermissionIntroLabel);


            var parentPermissionContainer = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 40),
                BackgroundColor = Color.Transparent,
            };
            var parentPermissionLabel = new CustomLabelMedium
            {
                Text = "But first...  " + System.Environment.NewLine + System.Environment.NewLine + "We need your parent/guardian's permission",
                TextColor = Color.FromHex(HarmonyStandards.ThemeLightGrey1.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(15),
                HorizontalTextAlignment = TextAlignment.Center,
            };
            parentPermissionContainer.Children.Add(parentPermissionLabel);

            // Rounded frame that holds the email entry and its icon, with 36 px of horizontal
            // padding converted to device units.
            var parentEmailFrameContainer = new Frame
            {
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.FromHex(HarmonyStandards.ThemeLightGrey1.DescriptionAttribute()),
                HasShadow = false,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Purple.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.UIHelper.ConvertPxToDip(36), 0, UIHelper.UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0)
            };

            var parentEmailContainer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            parentEmailContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Width is split 60:7 between the entry and its icon.
            parentEmailContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
            parentEmailContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });


            // IsEnabled is false, so the user cannot edit the entry and it only shows the
            // session's email. The focus handlers below still control its colors.
            textBoxParentsEmail = new CustomTextBox
            {
                TextColor = Color.FromHex(HarmonyStandards.Purple.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(15),
                Text = parentsEmail,
                IsEnabled=false,
            };
            textBoxParentsEmail.Focused += (s, e) => {
                EntryFocused(s, e);
            };
            textBoxParentsEmail.Unfocused += (s, e) => {
                EntryUnfocused(s, e);
            };

            // Stored as a field because EntryFocused and EntryUnfocused change its Source.
            imageEntryIcon = new Image
            {
                Source = Enums.Extensions.DescriptionAttribute(TextBoxIcons.Email),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

            parentEmailContainer.Children.Add(textBoxParentsEmail, 0, 0);
            parentEmailContainer.Children.Add(imageEntryIcon, 1, 0);

            var parentEmailLabelContainer = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 5),
            };

            var parentEmailLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ThemeLightGrey1.DescriptionAttribute()),
                Text = "Parent's Email Address",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0)
            };
            parentEmailLabelContainer.Children.Add(parentEmailLabel);

            parentEmailFrameContainer.Content = (parentEmailContainer);

            // Every item goes in column 1 (the middle column), one per row from 0 to 4.
            parentPermissionGrid.Children.Add(ParentPermissionIcon, 1, 0);
            parentPermissionGrid.Children.Add(ParentPermissionIntroContainer, 1, 1);
            parentPermissionGrid.Children.Add(parentPermissionContainer, 1, 2);
            parentPermissionGrid.Children.Add(parentEmailLabelContainer, 1, 3);
            parentPermissionGrid.Children.Add(parentEmailFrameContainer, 1, 4);

            // Two rows are defined (100 px and 90 px, with 25 px spacing between them), but only
            // row 0 gets a child, the send button.
            var buttonsContainer = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = UIHelper.UIHelper.ConvertPxToDip(25)
            };


            buttonsContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(100) });
            buttonsContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(90) });

            buttonsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            buttonsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            #region frame layout

            var mainButtonContainer = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.ThemeDarkBlue.DescriptionAttribute()),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                HasShadow = true,
            };

            var buttonStackContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The button text is chosen once, from ParentPermissionEmailSent at construction time.
            // It does not change after a send from this popup.
            if (SessionHandler.Use<SessionUser>().ParentPermissionEmailSent)
            {
                customLabelMainButton = new CustomLabelMedium
                {
                    Text = "Resend Email",
                    TextColor = Color.FromHex(HarmonyStandards.ThemeLightGrey1.DescriptionAttribute()),
                    FontSize = UIHelper.UIHelper.FontSizeScaleConverter(17),
                };
            }
             else
            {
                customLabelMainButton = new CustomLabelMedium
                {
                    Text = "Send Email",
                    TextColor = Color.FromHex(HarmonyStandards.ThemeLightGrey1.DescriptionAttribute()),
                    FontSize = UIHelper.UIHelper.FontSizeScaleConverter(17),
                };
            }


            // The recognizer goes on the whole frame, not just the label, so a tap anywhere on the
            // button sends the request.
            var tapGestureRecognizerStackMainButton = new TapGestureRecognizer();
            tapGestureRecognizerStackMainButton.Tapped += (s, e) => {
                SendPermissionRequest(s, e);
            };

            buttonStackContainer.Children.Add(customLabelMainButton);

            mainButtonContainer.Content = (buttonStackContainer);
            mainButtonContainer.GestureRecognizers.Add(tapGestureRecognizerStackMainButton);

            buttonsContainer.Children.Add(mainButtonContainer, 1, 0);

            // The header, the permission content and the buttons are appended to MainContainer in
            // that order.
            MainContainer.Children.Add(mainContainer);
            MainContainer.Children.Add(parentPermissionGrid);
            MainContainer.Children.Add(buttonsContainer);

            #endregion
        }

        /// <summary>
        /// Runs the navigation to SongBookPage inside ExecuteWhileLoadingScreen. It then starts a
        /// one-shot timer that closes every popup after 2.5 seconds, so this popup stays open
        /// during that time.
        /// </summary>
        void OnBackTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() => {
                App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
            });
            Device.StartTimer(TimeSpan.FromSeconds(2.5), () =>
             {
                 // The returned task is not awaited. Returning false stops the timer after this
                 // single run.
                 Navigation.PopAllPopupAsync(true);

                 return false;
             });
        }
        /// <summary>
        /// Switches the icon to its focused version and sets the text to purple, with both changes
        /// posted to the main thread.
        /// </summary>
        public void EntryFocused(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                imageEntryIcon.Source = Enums.Extensions.DescriptionAttribute(TextBoxIcons.EmailFocused);
                textBoxParentsEmail.TextColor = Color.FromHex(HarmonyStandards.Purple.DescriptionAttribute());

            });

        }

        /// <summary>
        /// Checks the trimmed text when the entry loses focus. If it is empty or ValidationHelper
        /// rejects it, the text turns wine red, the error icon is shown and the method returns
        /// early. Otherwise the normal icon and purple text come back. For example, "  " trims to
        /// "" and gets the error state.
        /// </summary>
        public void EntryUnfocused(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxParentsEmail.Text.Trim()) || !ValidationHelper.IsValidEmail(textBoxParentsEmail.Text.Trim()))
            {
                // UI changes are posted to the main thread, the same way the other handler does
                // it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    textBoxParentsEmail.TextColor = Color.FromHex(HarmonyStandards.WineRed.DescriptionAttribute());
                    imageEntryIcon.Source = Enums.Extensions.DescriptionAttribute(TextBoxIcons.EmailError);
                });
                return;
            }

                Device.BeginInvokeOnMainThread(() =>
                {

                    textBoxParentsEmail.TextColor = Color.FromHex(HarmonyStandards.Purple.DescriptionAttribute());
                    imageEntryIcon.Source = Enums.Extensions.DescriptionAttribute(TextBoxIcons.Email);
            });


        }


        /// <summary>
        /// Reads the user ID, kid user ID and access token fresh from the session on every call. It
        /// first sends the parent email through Account for userId, then sends a permission request
        /// for the "addSong" stem with the kid ID converted to int, and finally closes the top
        /// popup.
        /// </summary>
        void SendPermissionRequest(object sender, EventArgs e)
        {
            // A second tap during or after a successful run returns here without doing anything.
            if (isRunning) { return; }
            isRunning = true;
            try {
                var kwsApiManager = new KwsApiManager();
                var kidUserID = SessionHandler.Use<SessionUser>().KidUserId;
                var userId = SessionHandler.Use<SessionUser>().UserId;
                var accessToken = SessionHandler.Use<SessionUser>().Access_Token;
                var permissionUrlStem = "addSong";

                // This runs before the permission request. If the conversion or RequestPermission
                // throws, the email has already been sent, and a retry sends it again.
                new Account().SendParentEmail(userId);

                kwsApiManager.RequestPermission(Convert.ToInt32(kidUserID), accessToken, permissionUrlStem);

                // The pop is started without awaiting it, and the task is discarded. isRunning
                // stays true.
                _ = (PopupNavigation.PopAsync(true));
            }
            catch (Exception exception)
            {
                // The exception goes to App Center as a handled error, and the flag is cleared so
                // the user can tap again. The popup stays open.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                isRunning = false;
            }
        }

    }
}
