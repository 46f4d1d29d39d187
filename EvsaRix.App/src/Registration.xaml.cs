/*
 * A three-step sign-up page built entirely in code: birth date, then first and last name, then
 * email, password and terms. registrationTracker holds the current step. RegistrationProgressSetup
 * rebuilds the body grid for that step and sets visibility and captions, reusing the same entry
 * controls with a different meaning on each step. The footer button starts Success on a background
 * task through HandleTap. Success raises the counter, validates the step and writes to the session
 * user, then either queues the next layout, rolls the counter back and shows errors, or navigates
 * onward. Back lowers the counter or leaves for the subscription page, and the flags isSubmitting,
 * isNavigating and viewDateOfBirth block repeated taps.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.FirebasePushNotification;
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CheckBox = Plugin.InputKit.Shared.Controls.CheckBox;


namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Registration : ContentPage
    {
            /// <summary>
            /// Step counter. See RegistrationProgressSetup and Success for what each value means.
            /// </summary>
            private int registrationTracker = 0;
            /// <summary>
            /// Most control fields are reassigned each time ConstructContentView runs. After a step
            /// change they therefore refer to the controls of the body grid now on screen, and any
            /// handler that reads them acts on that grid rather than on a removed one.
            /// </summary>
            StackLayout slContentViewInner,  stackLayoutConfirmEmail, stackLayoutConfirmPassword;
            CustomLabelMedium lblHeading;
            Frame entryFrame;
            /// <summary>
            /// textboxEmail is the first-name entry on the name step and the email entry on the
            /// login step. EntryPassword and the confirmation entries are shown only on the login
            /// step.
            /// </summary>
            CustomTextBox textboxEmail,textBoxConfirmEmail, textBoxConfirmPassword;
            Image entryIcon, entryIconConfirmEmail, entryIconConfirmPassword, TopImage;
            StackLayout slEntryLayout, termsOuter, LinksOuter;
            Frame btnFrame;
            CustomLabelMedium btnText;
            Grid navBarGrid, contentGrid, BodyGrid;
            /// <summary>
            /// trackerDot is the highlighted marker that each step places over one of the three
            /// fixed dots, trackerDot1 to trackerDot3, which sit in navigation columns 1, 3 and 5.
            /// </summary>
            Image trackerDot , trackerDot1, trackerDot2, trackerDot3;
            CustomLabelMedium termsLink, privacyLink, eulaLink, firstWords;
            CustomLabelMedium lblSubscript;
            CustomLabelMedium lblLastname;
            CustomLabelMedium lblInfo, lblPassword, lblEmail, labelValidationEmail, labelValidationConfirmEmail, labelValidationPassword, labelValidationConfirmPassword;
            StackLayout slEntryLayoutPassword, slEntryLayoutLastname;
            Frame entryFramePassword, entryFrameLastname, entryFrameConfirmEmail, entryFrameConfirmPassword;
            CustomTextBox EntryPassword, EntryLastname;
            Image entryIconPassword, entryIconLastname;
            Frame DOBFrame;
            CustomLabelMedium lblDOB;
            CustomLabelMedium labelConfirmEmail,  labelConfirmPassword;
            Image DOBIcon;
            /// <summary>
            /// This is filled from CalculateAge when the calendar popup closes and is copied into
            /// the session user at the same moment.
            /// </summary>
            int UserAge;
            /// <summary>
            /// Each ConstructContentView call creates a new checkbox, so a ticked box is lost
            /// whenever the body grid is rebuilt, for example after going Back from the login step
            /// and then returning to it.
            /// </summary>
            CheckBox termsCheckbox;
            StackLayout slsubHeading;
            /// <summary>
            /// This flag chooses which row layout ConstructContentView builds. It stays false until
            /// RegistrationProgressSetup reaches the login step, so the first body built in
            /// ConstructNavbar uses the short layout.
            /// </summary>
            bool isLoginDeatilsScreen;
            BoxView bViewInfo;
            /// <summary>
            /// The Back, info and log-in taps set this flag so that repeats are ignored. It is
            /// cleared in OnAppearing, on a failed push, after a Back step change, or when the info
            /// popup's Learn More message arrives.
            /// </summary>
            bool isNavigating;
            /// <summary>
            /// HandleTap sets this while a Success run is in flight. The task continuation clears
            /// it on the main thread once Success has returned.
            /// </summary>
            bool isSubmitting;
            /// <summary>
            /// This is true while the calendar popup is open, so a second tap on the date frame
            /// does nothing.
            /// </summary>
            bool viewDateOfBirth;
            /// <summary>
            /// The value is copied from the incoming view model and passed on unchanged to the
            /// subscription page and to the child sign-up page.
            /// </summary>
            bool viewDirectorSubscriptionOptions;

            /// <summary>
            /// Base column for the moving progress dot. Steps place it at count, count+2 and
            /// count+4.
            /// </summary>
            int count = 1;
            

            /// <summary>
            /// This is resolved once in BaseRegistrationConstructor. It logs step page views and
            /// continue events, including from the background tasks started by HandleTap.
            /// </summary>
            IFireAnalyticalEvents fireAnalyticalEvents;
            /// <summary>
            /// One recognizer is created per page and subscribed once in
            /// BaseRegistrationConstructor. ConstructFooter attaches it to the button frame, so
            /// each tap runs HandleTap exactly once.
            /// </summary>
            TapGestureRecognizer saveGesture = new TapGestureRecognizer();

            /// <summary>
            /// This holds the password between validation and the register and login calls in
            /// OnSavePasswordTapped.
            /// </summary>
            string tempPassword = string.Empty;

            /// <summary>
            /// Both flags start true, so the Create Account button stays disabled until each pair
            /// has been checked at least once on unfocus.
            /// </summary>
            bool emailError = true;
            bool passwordError = true;

        /// <summary>
        /// This constructor leaves viewDirectorSubscriptionOptions at its default of false.
        /// </summary>
        public Registration()
        {
            BaseRegistrationConstructor();
        }

        /// <summary>
        /// The subscription-options flag must be set before construction, because the Back button
        /// and the sign-up results pass it on to the next page.
        /// </summary>
        public Registration(RegisterViewModel newRvm = null)
        {
            // A call with no arguments binds to the parameterless constructor rather than to this
            // one with its default. A null view model passed here also leaves the flag false.
            if(newRvm != null)
            {
                viewDirectorSubscriptionOptions = newRvm.ViewDirectorsSubscriptionOptions;
            }

            BaseRegistrationConstructor();
        }
        public void loadNext(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Abstracting the common heavy lifting between constructors
        /// </summary>
        void BaseRegistrationConstructor()
        {

            // The page draws its own back button in the nav grid, so the system navigation bar is
            // hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            // InitializeComponent creates the XAML-declared MainContainer and ContainerScroll, so
            // every step below that touches them must come after it.
            InitializeComponent();

            // This is resolved before RegistrationProgressSetup runs, because the birth-date step
            // logs its page view through it.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // The handler forwards each tap to HandleTap, which ignores the tap while an earlier
            // Success run is still in flight.
            saveGesture.Tapped += (s, e) =>
            {
                HandleTap(s, e);
            };

            // The moving dot uses the light not-selected image. The three fixed dots built in
            // ConstructNavbar use the plain not-selected image, so the moving dot stands out over
            // whichever one it covers.
            trackerDot = new Image { Source = (TrackerImages.NavWhiteNotSelectedLight.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };

           

            // On iOS the content is padded down and the dots and back image get a 20 top margin,
            // so they sit below the status bar.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 20);
                // The iOS version carries the same 20 top margin as the iOS fixed dots, so it
                // covers a fixed dot exactly when placed in the same grid cell.
                trackerDot = new Image { Margin = new Thickness(0, 20, 0, 0), Source = (TrackerImages.NavWhiteNotSelectedLight.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };
            
                ContainerScroll.Padding = new Thickness(0, 0, 0, 35);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
                trackerDot = new Image { Source = (TrackerImages.NavWhiteNotSelectedLight.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };

                ContainerScroll.Padding = new Thickness(0, 0, 0, 0);
            }
            // Zero spacing keeps the navigation grid, the footer and the bottom spacer flush
            // against one another in MainContainer.
            MainContainer.Spacing = 0;

            // The order of the children in MainContainer depends on this order: nav and body
            // first, then the footer, then the spacer.
            ConstructNavbar();
            ConstructFooter();
            ConstructFooterSpacing();

            // This builds the body for the current step. ConstructNavbar has already built a
            // default body, and this call replaces it.
            RegistrationProgressSetup();
           
            // The scroll view gets the HarmonyStandards Primary colour, which shows behind all
            // three sections because the grids themselves are transparent.
            ContainerScroll.BackgroundColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute());
            
        }

        void ConstructNavbar()
        {
            // Row 0 holds the back button and the dots, row 1 is a fixed 60px gap, and row 2,
            // sized by star, holds the step body grid.
            navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 10, 0, 0)
            };
            navBarGrid.BackgroundColor = Color.Transparent;

            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The two 10-star outer columns split the spare width equally, so the five 16px
            // columns between them stay centred. The dots go in columns 1, 3 and 5, with gap
            // columns 2 and 4 between them.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(16) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(16) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(16) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(16) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(16) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // On iOS each fixed dot gets a 20 top margin, matching the back image below, so the
            // dot row clears the status bar.
            if (Device.RuntimePlatform == Device.iOS)
            {
                trackerDot1 = new Image { Margin = new Thickness(0, 20, 0, 0), Source = (TrackerImages.NavWhiteNotSelected.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };
                trackerDot2 = new Image { Margin = new Thickness(0, 20, 0, 0), Source = (TrackerImages.NavWhiteNotSelected.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };
                trackerDot3 = new Image { Margin = new Thickness(0,20,0,0), Source = (TrackerImages.NavWhiteNotSelected.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };

            }
            else {

                trackerDot1 = new Image { Source = (TrackerImages.NavWhiteNotSelected.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };
                trackerDot2 = new Image { Source = (TrackerImages.NavWhiteNotSelected.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };
                trackerDot3 = new Image { Source = (TrackerImages.NavWhiteNotSelected.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20.685), WidthRequest = UIHelper.ConvertPxToDip(20.685) };


            }
            // These three dots mark all three steps. RegistrationProgressSetup later adds
            // trackerDot over the one for the current step.
            navBarGrid.Children.Add(trackerDot1, 1, 0);
            navBarGrid.Children.Add(trackerDot2, 3, 0);
            navBarGrid.Children.Add(trackerDot3, 5, 0);

            // The invisible BoxView enlarges the area that can be tapped for Back. Its negative
            // margins extend it beyond the cell.
            var boxView = new BoxView { HeightRequest = UIHelper.ConvertPxToDip(60), WidthRequest = UIHelper.ConvertPxToDip(60), Margin = new Thickness(0, -40, -20, -40), BackgroundColor = Color.Transparent };
            // One recognizer serves both the back image and the enlarged BoxView, so a tap on
            // either runs BtnBackTapped.
            var tapBack = new TapGestureRecognizer();
            tapBack.Tapped += (s, e) =>
            {
                BtnBackTapped(s, e);
            };
            boxView.GestureRecognizers.Add(tapBack);


            var imgBack = new Image { Source = (UniversalImages.BackBtn.DescriptionAttribute()), HeightRequest = UIHelper.ConvertPxToDip(30), WidthRequest = UIHelper.ConvertPxToDip(30), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(10, 0, 0, 0) };
            if (Device.RuntimePlatform == Device.iOS)
            {
 
                    imgBack.Margin = new Thickness(10, 20, 0, 0);                                              
            }
            imgBack.GestureRecognizers.Add(tapBack);

            navBarGrid.Children.Add(imgBack, 0, 0);
            // The BoxView is added after the image in the same cell, so it is placed above the
            // image, and its negative margins widen the tappable area around it.
            navBarGrid.Children.Add(boxView, 0, 0);

            // contentGrid is kept in a field so that each step can remove this exact grid from the
            // navigation grid before adding its replacement.
            contentGrid = ConstructContentView(isLoginDeatilsScreen);

            // The body spans all seven nav columns in row 2, below the dots and the spacer row.
            navBarGrid.Children.Add(contentGrid, 0, 7, 2, 3);

            // The navigation grid becomes the first child of MainContainer, and the footer and
            // spacer are added after it.
            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds a new body grid. The login step needs 22 rows. The other steps use 17 rows, and
        /// several controls share one cell, with visibility deciding which one shows.
        /// </summary>
        Grid ConstructContentView(bool isLoginDeatilsCurrentScreen)
        {
            // Every call builds a fresh grid and fresh controls. Nothing from the previous
            // BodyGrid is reused.
            if (isLoginDeatilsCurrentScreen)
            {
                BodyGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Row use in the login layout: rows 0 to 2 hold the top image, 4 the heading, 7
                // the email label, 8 the email entry and 9 its error. Rows 10 to 12 hold the
                // confirm-email label, entry and error, 13 to 15 the password group, 16 to 18 the
                // confirm-password group, 19 the terms and 20 the links. Rows 3, 5, 6 and 21 stay
                // empty as spacers.
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(120) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                // The columns split 10:80:10, so the form content in column 1 takes the middle 80
                // percent of the width.
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            }
            else
            {
                BodyGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Row use in the short layout: rows 0 to 2 hold the top image, 4 the heading, 7
                // the field label, and 8 the name entry or the date frame. Row 9 holds the info
                // link or the password or last-name label, row 10 the password or last-name frame,
                // 11 the terms and 12 the links. Rows 3, 5, 6 and 13 to 16 hold nothing.
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(70) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(120) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            }


            slContentViewInner = new StackLayout
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(85), 0, UIHelper.ConvertPxToDip(85), 0),

            };

            // The header image's 180px size matches the fixed 180px height of row 1 in both
            // layouts. Each step swaps the image source.
            TopImage = new Image { Source = (UserAccountImages.AgeHeaderBand.DescriptionAttribute()), VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = UIHelper.ConvertPxToDip(180), WidthRequest = UIHelper.ConvertPxToDip(180) };

            // The heading text here is only a default. Every step sets its own heading in
            // RegistrationProgressSetup.
            lblHeading = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "What's your name?",
                TextColor = Color.FromHex("#1C1B3A"),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var lblHeadingStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                    {
                        lblHeading
                    }

            };

            // The heading sits in a transparent, borderless frame over a stack layout. The four
            // validation labels use the same wrapping.
            var lblHeadingFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = lblHeadingStackLayout

            };

            // The name step turns this subtitle white. The login step empties its text and
            // restores the tertiary colour.
            lblSubscript = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "You'll use this to log in.",
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 15, 0, 0),

            };

            // The login step resets this caption to Password. The short layout places it in row 9,
            // in the same cell as the info link and the last-name label.
            lblPassword = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Text = "Password",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, -5),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            // The text is overwritten on each step: First Name on the name step and Email Address
            // on the login step. The birth-date step hides it.
            lblEmail = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Text = "Email",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            // The frame is hidden by default, and only the login step makes it visible.
            entryFramePassword = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = false
            };

            // The entry is created unmasked. The login step turns IsPassword on, and the eye icon
            // toggles it after that.
            EntryPassword = new CustomTextBox
            {
                Placeholder = "Password",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, -3, 0, -3),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            // Focus restores the normal text colour after an error and picks the eye icon that
            // matches the current masking.
            EntryPassword.Focused += PasswordInputFocus;

            // The eye icon calls OnShowPasswordTapped with false, which toggles this entry and not
            // the confirmation entry.
            entryIconPassword = new Image { Source = ("hh_profile_1.png"), HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };

            var imgShowPassTap2 = new TapGestureRecognizer();
            imgShowPassTap2.Tapped += (s, e) => OnShowPasswordTapped(s, e, false);

            entryIconPassword.GestureRecognizers.Add(imgShowPassTap2);

            slEntryLayoutPassword = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            // The label is hidden by default. The name step shows it in the same row as the
            // password label.
            lblLastname = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Text = "Last Name",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, -5),
                FontSize = UIHelper.FontSizeScaleConverter(12),
                IsVisible = false
            };

            entryFrameLastname = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = false
            };

            // The name step fills this entry from the session user's LastName each time the step
            // is shown.
            EntryLastname = new CustomTextBox
            {
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, -3, 0, -3),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            // The focus pair swaps the icon to its focused form and back. Focus also clears any
            // orange text set by ErrorConstruct.
            EntryLastname.Focused += EntryLastnameFocused;
            EntryLastname.Unfocused += EntryLastnameUnfocused;

            entryIconLastname = new Image { Source = TextBoxIcons.User.DescriptionAttribute(), HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };

            slEntryLayoutLastname = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            // One recognizer is shared by the info label and its underline, so tapping either
            // opens the age explanation popup.
            var lblInfoTap = new TapGestureRecognizer();
            lblInfoTap.Tapped += (tapSender, e) =>
            {
                InfoTapped(tapSender, e);
            };

            lblInfo = new CustomLabelMedium
            {
                Text = "Why do we ask for this?",
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            // This row is hidden by default, and only the birth-date step shows the info link
            // inside it.
            slsubHeading = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                IsVisible = false
            };

            StackLayout baselineSub = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(-5, 0, 0, 0)
            };

            // A 1-unit-high line with a -8 top margin sits just under the label text and acts as
            // its underline. The three link underlines below use the same values.
            bViewInfo = new BoxView { BackgroundColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()), HeightRequest = 1, Margin = new Thickness(0, -8, 0, 0) };

            lblInfo.GestureRecognizers.Add(lblInfoTap);
            bViewInfo.GestureRecognizers.Add(lblInfoTap);

            baselineSub.Children.Add(lblInfo);
            baselineSub.Children.Add(bViewInfo);

            slsubHeading.Children.Add(baselineSub);


            // The frame is visible by default. The birth-date step hides it in favour of the date
            // frame, which shares its cell.
            entryFrame = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0)

            };

            // The initial placeholder is replaced, because both the name step and the login step
            // clear it.
            textboxEmail = new CustomTextBox
            {
                Placeholder = "First Name",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, -3, 0, -3),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            // The focus and unfocus handlers only swap colours and icons. This entry is validated
            // in Success and, on the login step, also in EntryMissMatchCheck.
            textboxEmail.Focused += EntryFocused;
            textboxEmail.Unfocused += EntryUnfocused;

            entryIcon = new Image { Source = ("hh_profile_1.png"), HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };

            // The frame has a fixed width of 560px, the same as the footer button. A tap anywhere
            // on it opens the calendar popup through DOBTapped.
            DOBFrame = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = false
            };
            var dobTapped = new TapGestureRecognizer();
            dobTapped.Tapped += (s, e) =>
            {
                DOBTapped(s, e);
            };
            DOBFrame.GestureRecognizers.Add(dobTapped);

            // Success parses this label's text as the birth date, so the label itself carries the
            // chosen date into the submit.
            lblDOB = new CustomLabelMedium
            {
                Text = "MM/DD/YYYY",
                FontSize = UIHelper.FontSizeScaleConverter(15),
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UIHelper.ConvertPxToDip(450),
                Margin = new Thickness(0, 0, 0, 0)
            };

            DOBIcon = new Image { HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), Source = (TextBoxIcons.Calendar.DescriptionAttribute()), HorizontalOptions = LayoutOptions.EndAndExpand };

            // A negative side margin lets the terms row extend past the 85px inner padding so the
            // sentence fits on one line.
            termsOuter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(UIHelper.ConvertPxToDip(-75), 0, UIHelper.ConvertPxToDip(-75), 0),                
            };

            LinksOuter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(UIHelper.ConvertPxToDip(-75), 0, UIHelper.ConvertPxToDip(-75), 0),                
            };

            StackLayout termsOuterInner = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
            };

            StackLayout LinksInner = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                
            };

            StackLayout checkBoxTerms = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            StackLayout firstWordsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            StackLayout termsLinkLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
            };

            StackLayout privacyLinkLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            StackLayout eulaLinkLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
            };

            // Success reads IsChecked once at the start of each submit. ErrorTerms then colours
            // the sentence and the links to reflect its state.
            termsCheckbox = new CheckBox
            {
                Text = "",
                Margin = new Thickness(0, 0, 5, 0),
                Type = CheckBox.CheckType.Check,
                Color = Xamarin.Forms.Color.Black,
                BoxSizeRequest = UIHelper.ConvertPxToDip(35),
            };
            checkBoxTerms.Children.Add(termsCheckbox);

            // This holds a single orange asterisk span. It is the formatted text of ReadAgree and
            // is also concatenated onto the sentence text of firstWords.
            FormattedString starRequired = new FormattedString();
            starRequired.Spans.Add(new Span { Text = "*", TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(12) });

            firstWords = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "I have read and agree to the Terms of Use, Privacy Policy and EULA" + starRequired,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(12),
                Margin = new Thickness(5, 5, 0, 0)
            };

            CustomLabelMedium ReadAgree = new CustomLabelMedium
            {
                FormattedText = starRequired,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            
            // The three link labels share font and colour. ErrorTerms turns all three orange
            // together with the sentence.
            termsLink = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "Terms of Use",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(11),
                Margin = new Thickness(0, 10, 5, 0)
            };

            privacyLink = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "Privacy Policy",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(11),
                Margin = new Thickness(0, 10, 5, 0)
            };

            eulaLink = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                Text = "EULA",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(11),
                Margin = new Thickness(0, 10, 0, 0)


            };


            // Taps are attached to each link's stack layout, so both the text and its underline
            // open the linked page.
            var termsTap = new TapGestureRecognizer();
            termsTap.Tapped += (s, e) =>
            {
                OnTermsLinkTapped(s, e);
            };
            termsLinkLayout.GestureRecognizers.Add(termsTap);

            var privacyTap = new TapGestureRecognizer();
            privacyTap.Tapped += (s, e) =>
            {
                OnPrivacyLinkTapped(s, e);
            };
            privacyLinkLayout.GestureRecognizers.Add(privacyTap);

            var eulaTap = new TapGestureRecognizer();
            eulaTap.Tapped += (s, e) =>
            {
                OnEulaLinkTapped(s, e);
            };
            eulaLinkLayout.GestureRecognizers.Add(eulaTap);

            BoxView TermsUnderline = new BoxView { BackgroundColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()), HeightRequest = 1, Margin = new Thickness(0, -8, 0, 0) };
            BoxView PrivacyUnderline = new BoxView { BackgroundColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()), HeightRequest = 1, Margin = new Thickness(0, -8, 0, 0) };
            BoxView EULAUnderline = new BoxView { BackgroundColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()), HeightRequest = 1, Margin = new Thickness(0, -8, 0, 0) };

            firstWordsLayout.Children.Add(firstWords);
            termsLinkLayout.Children.Add(termsLink);
            termsLinkLayout.Children.Add(TermsUnderline);
            privacyLinkLayout.Children.Add(privacyLink);
            privacyLinkLayout.Children.Add(PrivacyUnderline);
            eulaLinkLayout.Children.Add(eulaLink);
            eulaLinkLayout.Children.Add(EULAUnderline);

            // The checkbox and the sentence sit side by side on one row, and the three links sit
            // on a second row built below.
            termsOuterInner.Children.Add(checkBoxTerms);
            termsOuterInner.Children.Add(firstWordsLayout);

            LinksInner.Children.Add(termsLinkLayout);
            LinksInner.Children.Add(privacyLinkLayout);
            LinksInner.Children.Add(eulaLinkLayout);

            termsOuter.Children.Add(termsOuterInner);

            LinksOuter.Children.Add(LinksInner);

            // Each horizontal row pairs an entry or label with its icon at the end. These rows
            // become the content of the matching frames further down.
            slEntryLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,                
            };
           
            StackLayout slEntryLayout2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,                
            };
                                  
            // Validation labels always keep their layout space. They are hidden by a transparent
            // text colour instead of IsVisible, so the rows do not shift when an error shows.
            labelValidationEmail = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Transparent,
                Text = "Invalid email address.",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var labelValidationEmailStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                    {
                        labelValidationEmail
                    }

            };

            var labelValidationEmailFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = labelValidationEmailStackLayout

            };

            labelValidationConfirmEmail = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Transparent,
                Text = "Your email addresses do not match.",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var labelValidationConfirmEmailStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                    {
                        labelValidationConfirmEmail
                    }

            };

            var labelValidationConfirmEmailFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = labelValidationConfirmEmailStackLayout

            };

            // The confirmation labels and frames are built on every step, but only the login
            // layout places them in the grid.
            labelConfirmEmail = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Text = "Confirm Email Address",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            entryFrameConfirmEmail = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = true
            };

            stackLayoutConfirmEmail = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            entryFrameConfirmPassword = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = true
            };

            // The toggle for the confirmation entry is on its whole frame, while the main
            // password's toggle is on its icon only.
            var imgShowPassTap = new TapGestureRecognizer();
            imgShowPassTap.Tapped += (s, e) => OnShowPasswordTapped(s, e, true);

            entryFrameConfirmPassword.GestureRecognizers.Add(imgShowPassTap);

            stackLayoutConfirmPassword = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            // The login step sets this entry to the email keyboard. EntryMissMatchCheck compares
            // its text to the email field after trimming both and lowercasing them.
            textBoxConfirmEmail = new CustomTextBox
            {
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, -3, 0, -3),
                Keyboard = Keyboard.Text,
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            // Focus on the confirmation entry only resets its text colour and icon.
            textBoxConfirmEmail.Focused += EntryConfirmEmailFocused;
            entryIconConfirmEmail = new Image { Source = (TextBoxIcons.Email.DescriptionAttribute()), HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };

            labelValidationPassword = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Transparent,
                Text = "Invalid password.",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var labelValidationPasswordStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                    {
                        labelValidationPassword
                    }

            };

            var labelValidationPasswordFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = labelValidationPasswordStackLayout

            };

            labelValidationConfirmPassword = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Transparent,
                Text = "Your passwords do not match.",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var labelValidationConfirmPasswordStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                    {
                        labelValidationConfirmPassword
                    }

            };

            var labelValidationConfirmPasswordFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = labelValidationConfirmPasswordStackLayout

            };

            

            labelConfirmPassword = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Text = "Confirm Password",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            // This entry is masked from the start, unlike EntryPassword, which the login step
            // masks. A tap on its frame flips the masking.
            textBoxConfirmPassword = new CustomTextBox
            {
                IsPassword = true,
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, -3, 0, -3),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };

            // The Shown icon is paired with a masked entry throughout this page, and the Hidden
            // icon with an unmasked one.
            entryIconConfirmPassword = new Image { Source = (TextBoxIcons.Shown.DescriptionAttribute()), HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };


            stackLayoutConfirmEmail.Children.Add(textBoxConfirmEmail);
            stackLayoutConfirmEmail.Children.Add(entryIconConfirmEmail);
            stackLayoutConfirmPassword.Children.Add(textBoxConfirmPassword);
            stackLayoutConfirmPassword.Children.Add(entryIconConfirmPassword);
            slEntryLayout.Children.Add(textboxEmail);
            slEntryLayout.Children.Add(entryIcon);
            slEntryLayoutPassword.Children.Add(EntryPassword);
            slEntryLayoutPassword.Children.Add(entryIconPassword);
            slEntryLayoutLastname.Children.Add(EntryLastname);
            slEntryLayoutLastname.Children.Add(entryIconLastname);
            slEntryLayout2.Children.Add(lblDOB);
            slEntryLayout2.Children.Add(DOBIcon);
            // The frames receive their row stacks as content only here, after all the rows have
            // been filled.
            entryFrameConfirmEmail.Content = stackLayoutConfirmEmail;
            entryFrameConfirmPassword.Content = stackLayoutConfirmPassword;
            entryFrame.Content = slEntryLayout;
            entryFramePassword.Content = slEntryLayoutPassword;
            entryFrameLastname.Content = slEntryLayoutLastname;
            DOBFrame.Content = slEntryLayout2;
            slContentViewInner.Children.Add(termsOuter);
            slContentViewInner.Children.Add(lblSubscript);
     
            
                // Unfocus checks are attached only when the login layout is built. The same
                // entries are rebuilt for every step, so these handlers never exist on the other
                // steps.
                if (isLoginDeatilsCurrentScreen)
                {
                    // Each of these four handlers re-checks its whole pair, so leaving either
                    // field updates both error labels of that pair. EntryUnfocused was subscribed
                    // earlier to textboxEmail, so it runs first, and the icon set by
                    // EntryMissMatchCheck is the one left showing.
                    textboxEmail.Unfocused += (s, e) => EntryMissMatchCheck(s, e, true);
                    textBoxConfirmEmail.Unfocused += (s, e) => EntryMissMatchCheck(s, e, true);
                    EntryPassword.Unfocused += (s, e) => EntryMissMatchCheck(s, e, false);
                    textBoxConfirmPassword.Unfocused += (s, e) => EntryMissMatchCheck(s, e, false);

                    // TopImage spans columns 0 to 2 and rows 0 to 2, which is the full width at
                    // the top of the body.
                    BodyGrid.Children.Add(TopImage, 0, 3, 0, 3);
                    // The row numbers here follow the row map given with this layout's row
                    // definitions.
                    BodyGrid.Children.Add(lblHeadingFrame, 1, 4);
                    BodyGrid.Children.Add(lblEmail, 1, 7);
                    BodyGrid.Children.Add(entryFrame, 1, 8);
                    BodyGrid.Children.Add(labelValidationEmailFrame, 1, 9);
                    BodyGrid.Children.Add(labelConfirmEmail, 1, 10);
                    BodyGrid.Children.Add(entryFrameConfirmEmail, 1, 11);
                    BodyGrid.Children.Add(labelValidationConfirmEmailFrame, 1, 12);
                    BodyGrid.Children.Add(lblPassword, 1, 13);
                    BodyGrid.Children.Add(entryFramePassword, 1, 14);
                    BodyGrid.Children.Add(labelValidationPasswordFrame, 1, 15);
                    BodyGrid.Children.Add(labelConfirmPassword, 1, 16);
                    BodyGrid.Children.Add(entryFrameConfirmPassword, 1, 17);
                    BodyGrid.Children.Add(labelValidationConfirmPasswordFrame, 1, 18);
                    BodyGrid.Children.Add(termsOuter, 1, 19);
                    BodyGrid.Children.Add(LinksOuter, 1, 20);
                }
                else
                {
                    // The first four placements are the same as in the login layout. Only the rows
                    // from 8 onward differ.
                    BodyGrid.Children.Add(TopImage, 0, 3, 0, 3);
                    BodyGrid.Children.Add(lblHeadingFrame, 1, 4);
                    BodyGrid.Children.Add(lblEmail, 1, 7);
                    BodyGrid.Children.Add(entryFrame, 1, 8);
                    // The date frame shares a cell with the name entry, and the password and
                    // last-name entries share the next row. RegistrationProgressSetup shows only
                    // one of each pair.
                    BodyGrid.Children.Add(DOBFrame, 1, 8);
                    BodyGrid.Children.Add(slsubHeading, 1, 9);
                    BodyGrid.Children.Add(lblPassword, 1, 9);
                    BodyGrid.Children.Add(lblLastname, 1, 9);
                    BodyGrid.Children.Add(entryFramePassword, 1, 10);
                    BodyGrid.Children.Add(entryFrameLastname, 1, 10);
                    BodyGrid.Children.Add(termsOuter, 1, 11);
                    BodyGrid.Children.Add(LinksOuter, 1, 12);
                }


            // The caller stores the returned grid in contentGrid and places it in row 2 of the
            // navigation grid.
            return BodyGrid;
        }

        void ConstructFooter()
        {
            // Row 0 holds the button, rows 1 and 2 are 20px gaps, row 3 holds the log-in link and
            // row 4 takes the rest of the height.
            Grid FooterGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
            };

            FooterGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            FooterGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            FooterGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            FooterGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            // The star row takes the remaining height below the footer's fixed rows.
            FooterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.15, GridUnitType.Star) });

            FooterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            FooterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            FooterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            // The button is a tappable frame. IsEnabled is switched together with its colours,
            // orange when it accepts taps and dark orange when it does not.
            btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
            };
            // The Continue / Create Account button is wired to saveGesture, which calls HandleTap
            // and then Success.
            btnFrame.GestureRecognizers.Add(saveGesture);

            var btnStacklayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The caption moves between Continue, Create Account, Creating Account and Account
            // Created as steps and submits change it.
            btnText = new CustomLabelMedium
            {
                Text = "Continue",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18),

            };

            btnStacklayout.Children.Add(btnText);

            btnFrame.Content = btnStacklayout;

            StackLayout bottomLink = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(150),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // The log-in recognizer is on both the LOG IN text and the whole row, so a tap
            // anywhere in the row opens the log-in page.
            var tapLogIn = new TapGestureRecognizer();
            tapLogIn.Tapped += (s, e) =>
            {
                LoginTapped(s, e);
            };

            StackLayout loginSl1 = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 0, 5)};
            StackLayout loginSl2 = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 0, 5)};

            // The body font size is parsed from an enum description with int.Parse. If that
            // description is not an integer, int.Parse throws FormatException while the page is
            // being constructed.
            CustomLabelMedium cOne = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Text = "Already have an account?",
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.BodyCopyMobile.DescriptionAttribute()))
            };

            FormattedString logInFormatted = new FormattedString();
            logInFormatted.Spans.Add(new Span { Text = "LOG IN", FontFamily = HarmonyFontStandards.Bold.DescriptionAttribute(), TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.BodyCopyMobile.DescriptionAttribute())) });

            CustomLabelMedium cTwo = new CustomLabelMedium { FormattedText = logInFormatted, HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.EndAndExpand };

            cTwo.GestureRecognizers.Add(tapLogIn);
            bottomLink.GestureRecognizers.Add(tapLogIn);

            loginSl1.Children.Add(cOne);
            loginSl2.Children.Add(cTwo);

            bottomLink.Children.Add(loginSl1);
            bottomLink.Children.Add(loginSl2);

            // bottomLink spans all three columns of footer row 3.
            FooterGrid.Children.Add(bottomLink, 0, 3, 3, 4);

            // The button sits in the middle column of row 0, so it lines up with the 80 percent
            // content width above.
            FooterGrid.Children.Add(btnFrame, 1, 0);

            // The footer is the second child of MainContainer, after the navigation grid.
            MainContainer.Children.Add(FooterGrid);

        }

        void ConstructFooterSpacing()
        {
            // This 10px grid is added last, below the footer.
            Grid FooterSpacingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.ConvertPxToDip(10)
            };

            FooterSpacingGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });

            FooterSpacingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            FooterSpacingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            FooterSpacingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            MainContainer.Children.Add(FooterSpacingGrid);
        }
        /// <summary>
        /// This rebuilds the body grid for the current step, then sets visibility, captions and
        /// button state. The two step layouts use different row sets, so the old grid is removed
        /// before the new one is added to the same cell.
        /// </summary>
        void RegistrationProgressSetup()
        {
        
            // The work is queued to the main thread because this method is also called from the
            // background task started in HandleTap.
            Device.BeginInvokeOnMainThread(() =>
            {
                // registrationTracker marks the current step: 0 is birth date, 1 is first and last
                // name, 2 is email, password and terms. Success() increments it before branching,
                // so here it always holds the step being shown.
                switch (registrationTracker)
                {
                    // The birth-date step shows the date frame and the info link and hides the
                    // name, email, password and terms controls.
                    case 0:
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.DobPageView.DescriptionAttribute());
                        isLoginDeatilsScreen = false;
                        navBarGrid.Children.Remove(contentGrid);
                        contentGrid = ConstructContentView(isLoginDeatilsScreen);
                        navBarGrid.Children.Add(contentGrid, 0, 7, 2, 3);
                        // The fresh grid resets every control to its construction defaults, so
                        // this step only sets the properties that differ from those defaults.
                        bViewInfo.IsVisible = true;
                        lblLastname.IsVisible = false;
                        entryFrameLastname.IsVisible = false;
                        lblHeading.Text = "What's your birthdate?";
                        // The button is enabled on this step even when no date has been picked.
                        // Success handles the placeholder case and shows the date error.
                        btnFrame.IsEnabled = true;
                        btnText.Text = "Continue";
                        btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute());
                        btnText.TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());
                        textboxEmail.Text = "";
                        lblPassword.IsVisible = false;
                        lblEmail.IsVisible = false;
                        entryFrame.IsVisible = false;
                        // DateTime.MinValue means no date has been picked yet. In that case the
                        // placeholder is shown instead of a formatted date.
                        lblDOB.Text = SessionHandler.Use<SessionUser>().DOB == DateTime.MinValue ? "MM/DD/YYYY" : createDateString(SessionHandler.Use<SessionUser>().DOB);
                        DOBIcon.Source = (TextBoxIcons.Calendar.DescriptionAttribute());
                        // The progress dot moves to grid column count, count+2 or count+4, which
                        // is 1, 3 or 5. Those are the columns of the three tracker dots, with 16px
                        // spacer columns between them.
                        navBarGrid.Children.Add(trackerDot, count, 0);
                        // The subtitle is hidden here. The login step shows it again but with
                        // empty text.
                        lblSubscript.IsVisible = false;
                        slsubHeading.IsVisible = true;
                        lblInfo.IsVisible = true;
                        DOBFrame.IsVisible = true;
                        termsOuter.IsVisible = false;
                        LinksOuter.IsVisible = false;
                        TopImage.Source = UserAccountImages.AgeHeaderBand.DescriptionAttribute();
                        break;
                    case 1:
                     
                        // On the name step both name entries are shown, each prefilled from the
                        // session user, and the date and password controls are hidden.
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.NamePageView.DescriptionAttribute());
                        isLoginDeatilsScreen = false;
                        navBarGrid.Children.Remove(contentGrid);
                        contentGrid = ConstructContentView(isLoginDeatilsScreen);
                        navBarGrid.Children.Add(contentGrid, 0, 7, 2, 3);
                        bViewInfo.IsVisible = false;
                        lblPassword.IsVisible = false;
                        entryFramePassword.IsVisible = false;
                        btnFrame.IsEnabled = true;
                        btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute());
                        btnText.TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());
                        btnText.Text = "Continue";
                        lblHeading.Text = "What's your name?";
                        // The placeholder is emptied, because the First Name caption now comes
                        // from lblEmail above the entry.
                        textboxEmail.Placeholder = "";
                        // textboxEmail is reused as the first-name entry on this step and as the
                        // email entry on step 2. Its text and placeholder are reset on each step.
                        textboxEmail.Text = SessionHandler.Use<SessionUser>().FirstName;
                        textboxEmail.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                        lblEmail.Text = "First Name";
                        lblEmail.Margin = new Thickness(0, 0, 0, 0);
                        lblEmail.IsVisible = true;
                        entryIcon.Source = ((TextBoxIcons.User.DescriptionAttribute()));
                        // count + 2 gives column 3, the middle dot.
                        navBarGrid.Children.Add(trackerDot, count + 2, 0);
                        lblSubscript.TextColor = Color.White;
                        entryFrame.IsVisible = true;
                        entryFramePassword.IsVisible = false;
                        termsOuter.IsVisible = false;
                        LinksOuter.IsVisible = false;
                        lblInfo.IsVisible = false;
                        DOBFrame.IsVisible = false;
                        TopImage.Source = UserAccountImages.NameHeaderBand.DescriptionAttribute();
                        // Both names come from the session user, which Success writes only when
                        // the name passes validation, so an earlier valid entry reappears after
                        // Back.
                        lblLastname.IsVisible = true;
                        entryFrameLastname.IsVisible = true;
                        EntryLastname.Text = SessionHandler.Use<SessionUser>().LastName;
                        EntryLastname.VerticalOptions = LayoutOptions.CenterAndExpand;
                        entryFrameLastname.Margin = new Thickness(0, 0, 0, 0);
                        entryIconLastname.Source = (TextBoxIcons.User.DescriptionAttribute());

                        break;
                    case 2:
                        // The login step builds the long layout, which is also the only layout
                        // that attaches the unfocus checks for the email and password pairs.
                        isLoginDeatilsScreen = true;
                        navBarGrid.Children.Remove(contentGrid);
                        contentGrid = ConstructContentView(isLoginDeatilsScreen);
                        navBarGrid.Children.Add(contentGrid, 0, 7, 2, 3);
                        // The Create Account button starts disabled. EntryMissMatchCheck only
                        // enables it once both the email group and the password group pass.
                        btnFrame.IsEnabled = false;
                        btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.DarkOrange.DescriptionAttribute());
                        btnText.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                        lblLastname.IsVisible = false;
                        entryFrameLastname.IsVisible = false;
                        btnText.Text = "Create Account";
                        termsOuter.IsVisible = true;
                        // A top margin of 10 on the terms and link rows replaces the negative side
                        // margins those rows were given at construction.
                        termsOuter.Margin = new Thickness(0, 10, 0, 0);
                        LinksOuter.IsVisible = true;
                        LinksOuter.Margin = new Thickness(0, 10, 0, 0);
                        lblPassword.IsVisible = true;
                        lblPassword.Text = "Password";
                        DOBFrame.IsVisible = false;
                        entryFrame.IsVisible = true;
                        textboxEmail.IsPassword = false;
                        lblEmail.Text = "Email Address";
                        lblEmail.Margin = new Thickness(0, 0, 0, 0);
                        lblHeading.Text = "Your Account Login";
                        // The field is cleared so that the first name does not carry over into the
                        // email field.
                        textboxEmail.Text = "";
                        textboxEmail.IsPassword = false;
                        textboxEmail.Placeholder = "";
                        // Both email entries switch to the email keyboard here. The confirmation
                        // entry was created with the plain text keyboard.
                        textboxEmail.Keyboard = Keyboard.Email;
                        textBoxConfirmEmail.Keyboard = Keyboard.Email;
                        // count + 4 gives column 5, the last dot.
                        navBarGrid.Children.Add(trackerDot, count + 4, 0);
                        entryIcon.Source = (TextBoxIcons.Email.DescriptionAttribute());
                        lblSubscript.IsVisible = true;
                        lblSubscript.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                        lblSubscript.Text = "";
                        lblInfo.IsVisible = false;
                        slsubHeading.IsVisible = false;
                        entryFramePassword.IsVisible = true;
                        // The password is cleared each time this step is shown, so going Back and
                        // returning needs it typed again. A failed submit does not rerun this
                        // method, so the typed text stays.
                        EntryPassword.Text = "";
                        EntryPassword.Placeholder = "";
                        EntryPassword.IsPassword = true;
                        EntryPassword.VerticalOptions = LayoutOptions.CenterAndExpand;
                        entryFramePassword.Margin = new Thickness(0, 0, 0, 0);
                        // The Shown icon matches the masking turned on just above.
                        entryIconPassword.Source = (TextBoxIcons.Shown.DescriptionAttribute());
                        TopImage.Source = UserAccountImages.LogInDetailsHeaderBand.DescriptionAttribute();
                        break;
                    // Values outside 0 to 2 change nothing on screen. This includes 3, the value
                    // held while a submit is in progress.
                    default:

                        break;
                }
            });
        }

        void HandleTap(object sender, EventArgs e)
        {
            try
            {
                // Success() runs on a thread-pool task, not the UI thread. That is why it sends
                // its control changes through Device.BeginInvokeOnMainThread.
                if (isSubmitting)
                {
                    return;
                }
                // OnSavePasswordTapped blocks until its registration work ends, so this flag stays
                // set through account creation as well as validation.
                isSubmitting = true;
                var taskSave = new Task(Success);
                // The flag is cleared on the main thread, after any step change that Success queued.
                taskSave.ContinueWith(t => Device.BeginInvokeOnMainThread(() => isSubmitting = false));
                // Start returns at once, so the tap handler does not wait for Success to finish.
                taskSave.Start();
            }
            catch (Exception ex)
            {
                // This catch only covers creating and starting the task. Exceptions thrown inside
                // Success() are caught and tracked there.
                isSubmitting = false;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// This is called from inside a main-thread dispatch, so it sets the controls directly.
        /// </summary>
        void DisableContinueButton()
        {            
            // Only the final-step branch of Success calls this, inside its main-thread block and
            // before the validation results are known.
            btnText.Text = "Creating Account";
            btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.DarkOrange.DescriptionAttribute());
            btnText.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            btnFrame.IsEnabled = false;            
        }

        /// <summary>
        /// iTracker 2 is the login step and re-enables "Create Account". Step 3 means a submit is
        /// in progress, so the button stays disabled and only its caption changes. Any other value
        /// re-enables "Continue".
        /// </summary>
        void EnableContinueButton(int iTracker)
        {
            // The changes are queued to the main thread so that Success and OnSavePasswordTapped
            // can call this from their background tasks.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (iTracker == 2)
                {
                    btnText.Text = "Create Account";
                    btnFrame.IsEnabled = true;
                    btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute());
                    btnText.TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());
                } 
                else if (iTracker == 3)
                {
                    btnText.Text = "Account Created";
                }
                else
                {
                    btnText.Text = "Continue";
                    btnFrame.IsEnabled = true;
                    btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute());
                    btnText.TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());

                }
            });
        }


        /// <summary>
        /// Each flag marks one entry in orange. Only the password flag also restores normal colours
        /// when it is false. The other two entries keep their error colours until their focus
        /// handlers reset them.
        /// </summary>
        void ErrorConstruct(
            bool EntryError = false,
            bool PasswordError = false,
            bool LastNameError = false)
        {
            // The changes are queued to the main thread because Success calls this from a
            // background task.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (EntryError)
                {
                    // The email entry's text, placeholder and icon turn orange. On the name step,
                    // this marks the first name.
                    textboxEmail.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    textboxEmail.PlaceholderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIcon.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());

                }
                if (PasswordError)
                {
                    EntryPassword.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    EntryPassword.PlaceholderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIconPassword.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                }
                else
                {
                    // Passing false resets the password entry's colours. Every name-step error
                    // call passes false, so it does this each time.
                    EntryPassword.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    EntryPassword.PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                }
                if (LastNameError)
                {
                    EntryLastname.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    EntryLastname.PlaceholderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIconLastname.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                }


            });
        }

        /// <summary>
        /// This runs when any of the four login-step entries loses focus. isEmailFields picks which
        /// pair to check. The result of the last check of each pair is kept in emailError or
        /// passwordError, and the button is enabled only when both are false.
        /// </summary>
        void EntryMissMatchCheck(object sender, EventArgs e, bool isEmailFields)
        {
            // tempConfirm stays empty when the confirmation is empty. The comparison below is then
            // skipped by its second condition.
            string tempEmail = "";
            string tempConfirm = "";
            if (isEmailFields)
            {
                // This runs on the main thread as an Unfocused handler, so it sets the controls
                // directly. The trimmed text is checked for emptiness and for email format.
                if (string.IsNullOrEmpty(textboxEmail.Text.Trim()) || !ValidationHelper.IsValidEmail(textboxEmail.Text.Trim()))
                {
                    entryFrame.BorderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIcon.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                    labelValidationEmail.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    emailError = true;
                   
                }
                else
                {
                    entryFrame.BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    entryIcon.Source = (TextBoxIcons.Email.DescriptionAttribute());
                    labelValidationEmail.TextColor = Color.Transparent;
                    
                }
                // An email typed with upper-case letters and a trailing space matches the same
                // address typed in lower case, because both sides are trimmed and lowercased
                // before they are compared.
                tempEmail = textboxEmail.Text.Trim();

                if(!string.IsNullOrEmpty(textBoxConfirmEmail.Text))
                {
                    // Lowercasing happens only when a confirmation exists. Otherwise tempEmail
                    // keeps its case, but it is not compared.
                    tempEmail = tempEmail.ToLower();

                    tempConfirm = textBoxConfirmEmail.Text.Trim();

                    tempConfirm = tempConfirm.ToLower();
                }
                
                if (tempEmail != tempConfirm && !string.IsNullOrEmpty(textBoxConfirmEmail.Text))
                {
                    entryFrameConfirmEmail.BorderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIconConfirmEmail.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                    labelValidationConfirmEmail.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    emailError = true;
                }
                else
                {
                    entryFrameConfirmEmail.BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    entryIconConfirmEmail.Source = (TextBoxIcons.Email.DescriptionAttribute());
                    labelValidationConfirmEmail.TextColor = Color.Transparent;
                    // When the pair matches or the confirmation is empty, emailError is recomputed
                    // from scratch. It is true if the main email is empty or badly formed, or if
                    // the confirmation is empty. An empty confirmation therefore shows no mismatch
                    // message but still keeps the button disabled.
                    emailError = string.IsNullOrEmpty(textboxEmail.Text.Trim()) || !ValidationHelper.IsValidEmail(textboxEmail.Text.Trim()) || string.IsNullOrEmpty(textBoxConfirmEmail.Text);
                }
                
            }
            else
            {
                // The password is checked untrimmed, both for emptiness and with
                // ValidatePasswordIntegrity.
                if (string.IsNullOrEmpty(EntryPassword.Text) || !ValidationHelper.ValidatePasswordIntegrity(EntryPassword.Text))
                {

                    entryFramePassword.BorderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIconPassword.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                    labelValidationPassword.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    passwordError = true;
                   

                }
                else
                {
                    entryFramePassword.BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    // On success the eye icon is restored to match the current masking instead of
                    // the error icon.
                    entryIconPassword.Source = (EntryPassword.IsPassword ? TextBoxIcons.Shown.DescriptionAttribute() : TextBoxIcons.Hidden.DescriptionAttribute());
                    labelValidationPassword.TextColor = Color.Transparent;
                }

                // Passwords are compared exactly, with no trimming and no case folding.
                if (textBoxConfirmPassword.Text != EntryPassword.Text)
                {
                    entryFrameConfirmPassword.BorderColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    entryIconConfirmPassword.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                    labelValidationConfirmPassword.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    passwordError = true;

                }
                else
                {
                    entryFrameConfirmPassword.BorderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    entryIconConfirmPassword.Source = (textBoxConfirmPassword.IsPassword ? TextBoxIcons.Shown.DescriptionAttribute() : TextBoxIcons.Hidden.DescriptionAttribute());
                    labelValidationConfirmPassword.TextColor = Color.Transparent;
                    // passwordError is assigned in both branches of this comparison, so the match
                    // test sets its final value for the pair.
                    passwordError = false;
                }

                
            }

            // The button state combines both flags. Leaving one pair cannot enable it while the
            // other pair's last result was an error.
            if (emailError || passwordError)
            {
                btnFrame.IsEnabled = false;
                btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.DarkOrange.DescriptionAttribute());
                btnText.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            }
            else
            {
                btnFrame.IsEnabled = true;
                btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute());
                btnText.TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());
            }
        }

        void ErrorTerms(bool termsAccepted)
        {
            // The change is queued to the main thread. true restores the tertiary colour, and
            // false paints the sentence and all three links orange.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (termsAccepted)
                {
                    termsLink.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    firstWords.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());                  
                    privacyLink.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());                    
                    eulaLink.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());                  
                }
                else
                {
                    firstWords.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    termsLink.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    privacyLink.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                    eulaLink.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                }
            });

        }

        void ErrorDOBConstruct()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The date text and icon turn orange. The button is enabled here and also by
                // EnableContinueButton, which Success calls right after this.
                lblDOB.TextColor = Color.FromHex(HarmonyStandards.PrimaryOrange.DescriptionAttribute());
                DOBIcon.Source = (TextBoxIcons.ErrorMessage.DescriptionAttribute());
                btnFrame.IsEnabled = true;
            });
        }

        /// <summary>
        /// The focused icon depends on the step, because the same entry serves as the first-name
        /// field and the email field.
        /// </summary>
        public void EntryFocused(object sender, EventArgs e)
        {
            // Focus clears the orange text and placeholder that ErrorConstruct may have set.
            textboxEmail.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            textboxEmail.PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            if (registrationTracker == 2)
            {
                entryIcon.Source = (TextBoxIcons.EmailFocused.DescriptionAttribute());
            }
            else
            {
                entryIcon.Source = (TextBoxIcons.UserFocused.DescriptionAttribute());
            }
        }

        public void EntryConfirmEmailFocused(object sender, EventArgs e)
        {
            textBoxConfirmEmail.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            entryIconConfirmEmail.Source = (TextBoxIcons.EmailFocused.DescriptionAttribute());
        }

        public void EntryLastnameFocused(object sender, EventArgs e)
        {
            EntryLastname.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            EntryLastname.PlaceholderColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            entryIconLastname.Source = (TextBoxIcons.UserFocused.DescriptionAttribute());
        }

        public void EntryUnfocused(object sender, EventArgs e)
        {
            if (registrationTracker == 2 )
            {
                entryIcon.Source = (TextBoxIcons.Email.DescriptionAttribute());
            }
            else
            {
                entryIcon.Source = (TextBoxIcons.User.DescriptionAttribute());
            }
        }

        public void EntryLastnameUnfocused(object sender, EventArgs e)
        {
            entryIconLastname.Source = (TextBoxIcons.User.DescriptionAttribute());
        }

        /// <summary>
        /// Focus clears the orange text colour set by ErrorConstruct. The placeholder colour is
        /// left as it is.
        /// </summary>
        public void PasswordInputFocus(object sender, EventArgs e)
        {
            EntryPassword.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
            entryIconPassword.Source = (EntryPassword.IsPassword ? TextBoxIcons.Shown.DescriptionAttribute() : TextBoxIcons.Hidden.DescriptionAttribute());
            
        }

        /// <summary>
        /// Back steps the counter down one step. At 0 it leaves this page for the subscription page
        /// instead. isNavigating blocks double taps until the navigation or step change finishes.
        /// </summary>
        async void BtnBackTapped(object sender, EventArgs e)
        {
            if (isNavigating)
            {
                return;
            }

            isNavigating = true;

            try
            {
                if (registrationTracker == 0)
                {
                    // Leaving the page runs under the app's loading screen. The push is wrapped so
                    // that a failure is tracked and the guard is released.
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        try
                        {
                            // LoadMarketing is set to true for the subscription page, and the
                            // subscription-options flag is passed back.
                            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(new RegisterViewModel { LoadMarketing = true, ViewDirectorsSubscriptionOptions = viewDirectorSubscriptionOptions});
                        }
                        catch (Exception argEx)
                        {
                            // The flag is reset only when navigation fails. After a successful
                            // navigation it is reset in OnAppearing.
                            isNavigating = false;
                            Crashes.TrackError(argEx);
                        }
                    });

                    return;
                }
                else if (registrationTracker == 4)
                {
                    // From 4 the counter drops two steps in total.
                    registrationTracker--;
                }
                // For example, on the login step 2 becomes 1, and the name step is rebuilt with
                // the names from the session user. During a submit the counter is 3, so Back moves
                // it to 2 and rebuilds the login step.
                registrationTracker--;
                RegistrationProgressSetup();
                // The flag is cleared right after the rebuild is queued, so the guard does not
                // wait for the queued rebuild to run.
                isNavigating = false;
            }
            catch (Exception ex)
            {
                isNavigating = false;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// isNavigating stays set until the "Learn More" message arrives, which blocks other
        /// guarded taps until then.
        /// </summary>
        async void InfoTapped(object tapSender, EventArgs e)
        {
            if (isNavigating)
                return;
            
            isNavigating = true;

            // The popup names the DobLearnMore message, which the subscription below waits for.
            var popVm = new UniversalPopUpConstructor()
            {
                 Heading = "Age Verification",
                 Body = "We're serious about protecting kids' privacy, and are COPPA and GDPR compliant. We ask for your age so that we can send children through our Kid-Safe Registration",
                 Image = UserAccountImages.MixedEmojis.DescriptionAttribute(),
                 ButtonOneText = "Learn More",
                 MessagingCenterMethod = PopupMessagingEnums.DobLearnMore.DescriptionAttribute()
            };

            // The subscription removes itself after the first message, so repeated taps do not
            // stack handlers.
            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.DobLearnMore.DescriptionAttribute(), (msgSender, value) =>
            {
                // OpenAsync is not awaited, so the guard is cleared as soon as the launch starts.
                Launcher.OpenAsync("https://www.ftc.gov/news-events/media-resources/protecting-consumer-privacy-security/kids-privacy-coppa");
                isNavigating = false;
                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.DobLearnMore.DescriptionAttribute());
            });

            // If the popup is closed without Learn More, isNavigating stays set until OnAppearing
            // runs.
            App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(popVm);
        }

        /// <summary>
        /// viewDateOfBirth blocks a second calendar popup while one is open. It is cleared when the
        /// popup disappears, or if pushing it fails.
        /// </summary>
        public void DOBTapped(object sender, EventArgs e)
        {
            if (viewDateOfBirth)
                return;
                
            viewDateOfBirth = true;

            try
            {
                var cp = new CalenderPopUp();

                // On close, the date is read back from the session user, the label and icon are
                // refreshed, and the age is recomputed and stored in the session.
                cp.Disappearing += (s, a) =>
                {
                    lblDOB.Text = SessionHandler.Use<SessionUser>().DOB == DateTime.MinValue ? "MM/DD/YYYY" : createDateString(SessionHandler.Use<SessionUser>().DOB);
                    lblDOB.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    // After a pick the label switches to the Medium named font size, replacing the
                    // scaled size it was given at construction.
                    lblDOB.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(CustomLabelMedium));
                    DOBIcon.Source = (TextBoxIcons.Calendar.DescriptionAttribute());
                    UserAge = CalculateAge(SessionHandler.Use<SessionUser>().DOB);
                    SessionHandler.Use<SessionUser>().UserAge = UserAge;
                    // DobPageContinue is logged here on every popup close and again when Success
                    // handles the date step.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.DobPageContinue.DescriptionAttribute());
                    viewDateOfBirth = false;
                };

                // The push task is not awaited, so the method returns while the popup is still
                // opening. The Disappearing handler clears the guard.
                Navigation.PushPopupAsync(cp);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                viewDateOfBirth = false;
            }
        }

        /// <summary>
        /// This clears the tap guards when the user returns to this page from a pushed page or
        /// popup.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Both guards are reset here, so a tap that started navigation away does not block
            // taps after the user comes back.
            isNavigating = false;
            viewDateOfBirth = false;
        }
        /// <summary>
        /// The age is the plain difference of the years. A month and day adjustment is only applied
        /// when that difference is exactly 13. For example, any birth year 20 years before the
        /// current one returns 20.
        /// </summary>
        public int CalculateAge(DateTime dob)
        {
            int age = 0;

            // For example, a year difference of 13 with birth month 10 and current month 3 gives
            // 12. The same months with a difference of 14 give 14, because no adjustment is made.
            age = DateTime.Now.Year - dob.Year;

            if (age == 13 && dob.Month - DateTime.Now.Month > 0)
            {
                age += -1;
            }
            else if (age == 13 && DateTime.Now.Month - dob.Month == 0 && dob.Day - DateTime.Now.Day > 0)
            {
                // The same month with a later birth day also gives 12 at a difference of 13. For
                // example, birth day 20 with current day 5 drops 13 to 12.
                age += -1;
            }

            return age;
        }

        /// <summary>
        /// Builds an en-US long date without a leading zero on the day. For example, 5 March 2001
        /// becomes "March 5, 2001". Success() parses this text back, so the format must stay
        /// parseable with en-US.
        /// </summary>
        string createDateString(DateTime DOB)
        {
            // "dd" always gives two digits, so indexes 0 and 1 stay in range. For example, "09"
            // becomes "9".
            string day = DOB.ToString("dd", CultureInfo.GetCultureInfo("en-US"));

            if (day[0] == '0')
            {
                day = day[1].ToString();
            }

            // The en-US culture gives English month names whatever the device language is, so
            // Success can parse the text with the same culture.
            string month = DOB.ToString("MMMM", CultureInfo.GetCultureInfo("en-US"));

            string year = DOB.ToString("yyyy", CultureInfo.GetCultureInfo("en-US"));

            // A char plus a string gives a string, so the result reads as the month name, a space,
            // the day, a comma and the year.
            string newDatestring = month + ' ' + day + ", " + year;

            return newDatestring;
        }

        /// <summary>
        /// Toggling visibility only works on the login step, because the password entries are only
        /// shown there.
        /// </summary>
        public void OnShowPasswordTapped(object sender, EventArgs e, bool isConfirmPassword)
        {
            if (registrationTracker == 2)
            {
                if (isConfirmPassword)
                {
                    textBoxConfirmPassword.IsPassword = !textBoxConfirmPassword.IsPassword;

                    // The icon follows the new masking state: Shown while masked and Hidden while
                    // the text is visible.
                    entryIconConfirmPassword.Source = (textBoxConfirmPassword.IsPassword ? TextBoxIcons.Shown.DescriptionAttribute() : TextBoxIcons.Hidden.DescriptionAttribute());
                }
                else
                {
                    EntryPassword.IsPassword = !EntryPassword.IsPassword;

                    entryIconPassword.Source = (EntryPassword.IsPassword ? TextBoxIcons.Shown.DescriptionAttribute() : TextBoxIcons.Hidden.DescriptionAttribute());
                }
            }
            
        }

        /// <summary>
        /// The method is declared async but awaits nothing, so the catch only sees exceptions
        /// raised before OpenAsync returns its task.
        /// </summary>
        public async void OnTermsLinkTapped(object sender, EventArgs e)
        {
           
            try
            {
                Launcher.OpenAsync("https://www.vendor.example/terms-of-service");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async void OnPrivacyLinkTapped(object sender, EventArgs e)
        {
            
            try
            {
                Launcher.OpenAsync("https://www.vendor.example/privacy-policy");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async void OnEulaLinkTapped(object sender, EventArgs e)
        {
           
            try
            {
                Launcher.OpenAsync("https://www.vendor.example/end-user-license-agreement/");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Although marked async, the method has no await and runs synchronously. The Wait on the
        /// task means Success continues only after registration and login have finished and the
        /// navigation has been queued.
        /// </summary>
        async void OnSavePasswordTapped()
        {
            // The registration call runs off the main thread, and the calling background task
            // waits for it. Only the navigation is queued to the main thread.
            Task.Run(() =>
            {
                try
                {
                    // RegCreateAccountStart is logged before the registration call on every
                    // attempt.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.RegCreateAccountStart.DescriptionAttribute());
                    Register createUser = new Register();
                    RegisterViewModel RVM = new RegisterViewModel();
                    // The birth date is sent as an en-US formatted string. The two literal
                    // arguments after it are passed unchanged on every registration.
                    RVM = createUser.RegisterNewUser(SessionHandler.Use<SessionUser>().Email.ToString(), tempPassword.ToString(), CrossFirebasePushNotification.Current.Token, SessionHandler.Use<SessionUser>().FirstName.ToString(), SessionHandler.Use<SessionUser>().LastName.ToString(), SessionHandler.Use<SessionUser>().DOB.ToString(CultureInfo.GetCultureInfo("en-US").DateTimeFormat), 0, false, true);

                    // There are three outcomes. Success logs the user in and opens the
                    // subscription page, an email-in-use message shows a popup, and anything else
                    // shows an alert.
                    if (RVM.Success)
                    {
                        // This page only registers users who passed the minor check, so a
                        // successful sign-up marks the session user as an adult.
                        SessionHandler.Use<SessionUser>().Adult = true;

                        // The view model passed to the subscription page carries only the email,
                        // the success flag and the subscription-options flag.
                        var LoginAccount = new RegisterViewModel
                        {
                            Email = SessionHandler.Use<SessionUser>().Email
                        };

                        var login = new Login();
                        // The user is logged in with the same password that was just registered,
                        // before the subscription page opens.
                        login.LogIn(SessionHandler.Use<SessionUser>().Email, tempPassword);


                        LoginAccount.Success = true;

                        LoginAccount.ViewDirectorsSubscriptionOptions = viewDirectorSubscriptionOptions;



                        // Navigation is queued to the main thread and runs under the loading
                        // screen. registrationTracker stays at 3 on this path.
                        Device.BeginInvokeOnMainThread(() => App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                       {
                           App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(LoginAccount);

                       }));


                    }
                    else if (RVM.ErrorMessage.Contains("Email already in use"))
                    {

                        var popVM = new UniversalPopUpConstructor()
                        {
                            Body = "The email you provided is already in use.",
                            Image = UserAccountImages.ShockedEyasFace.DescriptionAttribute(),
                            ButtonOneText = "OK",
                            MessagingCenterMethod = PopupMessagingEnums.LoginTransitionError.DescriptionAttribute()
                        };

                        Device.BeginInvokeOnMainThread(() => App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popVM));

                        // The counter goes back to the login step so that another email can be
                        // submitted, and the button is re-enabled for it.
                        registrationTracker = 2;

                        // Success calls EnableContinueButton again with the counter once this
                        // method returns. On this path it sees 2 again, so the button ends as
                        // Create Account and enabled.
                        EnableContinueButton(registrationTracker);
                       
                    }
                    else
                    {
                        // All other failures are shown to the user, the login step is re-enabled,
                        // and the joined message is passed to the catch below for tracking.
                        registrationTracker = 2;
                        EnableContinueButton(registrationTracker);
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", String.Join(" ", RVM.ErrorMessage), "OK"));
                        // The thrown exception is caught just below and tracked, so it does not
                        // reach Success.
                        throw new Exception(String.Join("|", RVM.ErrorMessage));
                    }

                }
                catch (Exception argEx)
                {
                    Crashes.TrackError(argEx);
                }
            }).Wait();
        }

        /// <summary>
        /// Sets isNavigating so that repeated taps do not push the login page twice. OnAppearing
        /// clears it on return.
        /// </summary>
        async void LoginTapped(object sender, EventArgs e)
        {
            if (isNavigating)
            {
                return;
            }
            isNavigating = true;

            // The push is not awaited, and the guard stays set until OnAppearing.
            App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>(null);
        }

        /// <summary>
        /// On button press, check boxes to validate data
        /// </summary>
        private void Success()
        {


            try
            {

                // The checkbox is read before the counter changes, and this value is reused by
                // both terms checks in the final-step branch.
                var termsChecked = termsCheckbox.IsChecked;
                // The counter is raised before validation. Each branch below checks the new value
                // (1, 2 or 3), which names the step just submitted. On failure the branch sets the
                // counter back to the step that is still on screen.
                registrationTracker++;
                if (registrationTracker == 1)
                {
                    // The event is logged on every attempt, before the date is parsed.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.DobPageContinue.DescriptionAttribute());
                    // lblDOB.Text holds either the "MM/DD/YYYY" placeholder or the text from
                    // createDateString, such as "March 5, 2001". The placeholder fails this parse,
                    // which sends the user to the error branch. Any change to createDateString
                    // must keep its output parseable with en-US.
                    if (DateTime.TryParse(lblDOB.Text, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out _))
                    {
                        // Convert.ToDateTime with the same culture parses the text that TryParse
                        // has just accepted.
                        SessionHandler.Use<SessionUser>().DOB = Convert.ToDateTime(lblDOB.Text, CultureInfo.GetCultureInfo("en-US"));

                        try
                        {
                            // The age check receives the label text, not a DateTime, so it gets
                            // the same en-US long-date string that was just parsed.
                            var ageGateVM = new EvsaRix.BLL.Account.KwsApiManager().IsMinor(lblDOB.Text);

                            // When the age check call fails, its first error message is shown and
                            // the user stays on the date step.
                            if (ageGateVM.Success)
                            {
                                // For an adult, the else branch runs RegistrationProgressSetup
                                // with the counter at 1, which shows the name step. For a minor,
                                // the counter is left at 1 and no step layout is queued.
                                if (ageGateVM.isMinor)
                                {
                                    // Before the flow moves to the child sign-up page, the first
                                    // name is cleared from the shared session user.
                                    SessionHandler.Use<SessionUser>().FirstName = string.Empty;

                                    //Declare and enter the data in the model
                                    var registerVM = new RegisterViewModel()
                                    {
                                        DateOfBirth = DateTime.Parse(lblDOB.Text, CultureInfo.GetCultureInfo("en-US")),
                                        ViewDirectorsSubscriptionOptions = viewDirectorSubscriptionOptions
                                    };
                                    
                                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<KidsRegistration, RegisterViewModel>(registerVM);
                                }
                                else { RegistrationProgressSetup(); }
                            }
                            else
                            {
                                registrationTracker = 0;
                                EnableContinueButton(registrationTracker);
                                DisplayAlert("Error", ageGateVM.ErrorMessage.FirstOrDefault()?.ToString(), "Cancel");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the age check or from the push also returns the
                            // user to the date step.
                            Crashes.TrackError(ex);
                            registrationTracker = 0;
                            EnableContinueButton(registrationTracker);
                        }
                    }
                    else
                    {
                        // Setting the counter back to 0 keeps the user on the date step. The next
                        // Continue then raises it to 1 again.
                        registrationTracker = 0;
                        ErrorDOBConstruct();
                        EnableContinueButton(registrationTracker);
                    }
                }
                else if (registrationTracker == 2)
                {
                    // The event is logged on every name submit, whether or not it is valid.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.NamePageContinue.DescriptionAttribute());

                    bool nameEntryError = false;

                    bool lastNameEntryError = false;


                    // The same entry holds the first name on this step and the email on the next,
                    // so it is checked by its field meaning, not by its name.
                    if (!string.IsNullOrEmpty(textboxEmail.Text) && ValidationHelper.ValidateAlphabeticalField(textboxEmail.Text))
                    {
                        // The session write is queued to the main thread. It may therefore run
                        // after RegistrationProgressSetup() is queued below, but it is still
                        // queued first.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SessionHandler.Use<SessionUser>().FirstName = textboxEmail.Text;
                            textboxEmail.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                            entryIcon.Source = (TextBoxIcons.User.DescriptionAttribute());
                        });
                    }
                    else
                    {
                        nameEntryError = true;
                    }

                    // The last name is checked the same way and independently, so both name errors
                    // can show at once.
                    if (!string.IsNullOrEmpty(EntryLastname.Text) && ValidationHelper.ValidateAlphabeticalField(EntryLastname.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SessionHandler.Use<SessionUser>().LastName = EntryLastname.Text;
                            EntryLastname.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                            entryIconLastname.Source = (TextBoxIcons.User.DescriptionAttribute());
                        });
                    }
                    else
                    {
                        lastNameEntryError = true;
                    }

                    // When both names are valid, the counter is 2 and RegistrationProgressSetup
                    // builds the login step.
                    if (!nameEntryError && !lastNameEntryError)
                    {
                        RegistrationProgressSetup();
                    }
                    else
                    {

                        // Going back to 1 keeps the name step on screen, and the re-enabled button
                        // resubmits it as step 2.
                        registrationTracker = 1;
                        // Only the failing name fields turn orange. Passing false for the password
                        // also resets the password entry's colours.
                        ErrorConstruct(nameEntryError, false, lastNameEntryError);
                        EnableContinueButton(registrationTracker);
                    }




                }
                else if (registrationTracker == 3)
                {
                    // This block is queued before ErrorTerms, so on the main thread the sentence
                    // and terms-link colours are reset first. An unticked box still ends orange.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisableContinueButton();
                        termsLink.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                        firstWords.TextColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute());
                    });

                    bool EmailEmptyError = false;
                    bool PasswordEmptyError = false;

                    // ErrorTerms colours the terms text orange when the box is unchecked. This
                    // applies whether or not the email and password pass.
                    ErrorTerms(termsChecked);

                    // Email and password are checked again here, independently of the unfocus
                    // checks in EntryMissMatchCheck. The confirm fields are not checked here.
                    if (string.IsNullOrEmpty(textboxEmail.Text.Trim()) || !ValidationHelper.IsValidEmail(textboxEmail.Text.Trim()))
                    {
                        EmailEmptyError = true;
                    }
                    if (string.IsNullOrEmpty(EntryPassword.Text) || !ValidationHelper.ValidatePasswordIntegrity(EntryPassword.Text))
                    {
                        PasswordEmptyError = true;
                    }
                    if (!PasswordEmptyError && !EmailEmptyError && termsChecked)
                    {
                        // The stored email is trimmed, so it matches the text that was validated.
                        SessionHandler.Use<SessionUser>().Email = textboxEmail.Text.Trim();
                        SessionHandler.Use<SessionUser>().TermsAccepted = true;

                        // The password is held in tempPassword because OnSavePasswordTapped uses
                        // it twice: once to register and once to log in.
                        tempPassword = EntryPassword.Text;

                        // This blocks until registration and login finish, because
                        // OnSavePasswordTapped waits on its task.
                        OnSavePasswordTapped();
                    }
                    else
                    {
                        // When validation fails, the counter goes back to 2 so the login step can
                        // be submitted again.
                        registrationTracker = 2;
                        // ErrorTerms has already shown the terms state above, so this call colours
                        // only the email and password entries.
                        ErrorConstruct(EmailEmptyError, PasswordEmptyError);
                    }
                    // This runs on both paths. After a successful submit the counter is 3, which
                    // only changes the caption to "Account Created" and leaves the button
                    // disabled.
                    EnableContinueButton(registrationTracker);
                }
                else if (registrationTracker == 5)
                {
                    // A value of 5 is handled by resetting to the login step.
                    registrationTracker = 2;
                    // Only the terms colours are refreshed on this path. The button is not
                    // re-enabled here.
                    ErrorTerms(termsChecked);
                }

            }
            catch (Exception ex)
            {
                // An exception that escapes the branches leaves registrationTracker at whatever
                // value it held when the exception was thrown.
                Crashes.TrackError(ex);
            }
        }
    }
}
