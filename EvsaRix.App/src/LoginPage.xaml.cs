/*
 * Builds the login screen in code inside the XAML-defined MainContainer and ContainerScroll, then
 * runs the sign-in flow. The constructor logs a page-view event, sets platform padding and clears
 * cached name and birth-date values on the session user. It then appends the top grid (back
 * control over a body with logo, tagline and the email and password fields) and the footer (log-in
 * button, Subscribe and Forgot Password links) to MainContainer. The subscribe, forgot-password
 * and login handlers share the isRunning flag so a second tap is ignored while one is in progress,
 * and OnAppearing clears the flag. OnLogin runs behind the loading screen, calls Login.LogIn,
 * checks subscription state and then opens the song book, the terms popup or an error popup.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.Subscriptions;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Essentials;
using UI = EvsaRix.App.CustomControls;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogInPage : ContentPage
    {
        /// <summary>
        /// Icon at the right edge of the email field. EmailInputFocus and EmailInputUnFocused swap
        /// it between the normal and selected images, and ErrorConstruct replaces it with the error
        /// image.
        /// </summary>
        private Image img_login_email;

        /// <summary>
        /// Password entry, created in ConstructContentView and read by OnLogin. Its IsPassword
        /// masking is toggled by OnShowPasswordTapped.
        /// </summary>
        private CustomTextBox edtPassword;

        /// <summary>
        /// Email or username entry. OnLogin trims its text before sending it to Login.LogIn and
        /// before passing it to the terms popup.
        /// </summary>
        private CustomTextBox edtEmail;

        /// <summary>
        /// Icon inside the password frame. Tapping it toggles masking, and its image tracks the
        /// masking state or shows an error.
        /// </summary>
        private Image img_login_password;

        /// <summary>
        /// Rounded, bordered white container that holds edtEmail and its icon in BodyGrid row 8.
        /// </summary>
        private Frame emailFrame;

        /// <summary>
        /// Same styling as emailFrame; it holds edtPassword and its icon in BodyGrid row 10.
        /// </summary>
        private Frame passwordFrame;

        /// <summary>
        /// Top-level grid added first to MainContainer. It holds BodyGrid across both of its rows,
        /// with the back arrow and its tap box layered on top.
        /// </summary>
        private Grid navBarGrid;

        /// <summary>
        /// Body layout built by ConstructContentView. Row indices used for placement are listed
        /// there.
        /// </summary>
        private Grid BodyGrid;

        /// <summary>
        /// Transparent hit area that enlarges the tap target of the back arrow. It uses the same
        /// recognizer as the arrow.
        /// </summary>
        private BoxView backTouchBox;

        /// <summary>
        /// Set true when a subscribe, forgot-password or login action starts. It is cleared on
        /// OnLogin's failure paths and in OnAppearing, so returning to this page re-enables the
        /// links and the button.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Resolved once in the constructor through DependencyService. It logs the page-view,
        /// forgotten-password and attempted-login events.
        /// </summary>
        private IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// InitializeComponent must run before DevicePaddingCheck and any MainContainer or
        /// ContainerScroll access, because those elements come from the XAML. ConstructNavbar runs
        /// before ConstructFooter because both append to MainContainer, and append order sets
        /// vertical order.
        /// </summary>
        public LogInPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Creates the XAML-named elements that every later step in this constructor uses.
            InitializeComponent();

            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // DescriptionAttribute turns the enum member into its description string, which is
            // used as the event name.
            fireAnalyticalEvents.LogEvent(EvsaRix.Models.Enums.Extensions.DescriptionAttribute(FireBaseAnalyticEvents.LogInPage));

            DevicePaddingCheck();
            // Resets first name, last name and DOB on the shared SessionUser to empty values
            // before any login is attempted on this page.
            SessionHandler.Use<SessionUser>().FirstName = null;
            SessionHandler.Use<SessionUser>().LastName = null;
            SessionHandler.Use<SessionUser>().DOB = DateTime.MinValue;

            // Zero spacing stacks the navbar grid and the footer grid with no gap between them.
            MainContainer.Spacing = 0;
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());

            ConstructNavbar();
            ContainerScroll.BackgroundColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());
            ConstructFooter();
        }
        /// <summary>
        /// Creates a grid with a fixed top row of 90 px converted to DIP and a star row below it.
        /// The three columns split 10:80:10, so a 360-wide grid gives columns of 36, 288 and 36.
        /// </summary>
        private void ConstructNavbar()
        {
            navBarGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, RowSpacing = 0, BackgroundColor = Color.Transparent };

            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(90) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The margins differ by platform. Elsewhere the box gets -20 right and -10 bottom
            // margins, so it reaches slightly past its cell. On iOS the margin starts at zero and
            // is later replaced with a 20 top offset to match the arrow.
            if (Device.RuntimePlatform == "iOS")
                backTouchBox = new BoxView { HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(40), WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(100), HorizontalOptions = LayoutOptions.StartAndExpand, Margin = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Transparent };
            else
                backTouchBox = new BoxView { HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(40), WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(100), HorizontalOptions = LayoutOptions.StartAndExpand, Margin = new Thickness(0, 0, -20, -10), BackgroundColor = Color.Transparent };

            // A single recognizer is attached to both the transparent box and the arrow image, so
            // tapping either one calls OnBackTapped.
            TapGestureRecognizer backTouchSendReference = new TapGestureRecognizer();

            backTouchSendReference.Tapped += (s, e) =>
            {
                OnBackTapped(s, e);
            };

            backTouchBox.GestureRecognizers.Add(backTouchSendReference);

            Image icon_back = new Image
            {
                Source = UniversalImages.BackArrow.DescriptionAttribute(),
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(30),
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };

            // On iOS both the arrow and its tap box move down 20 together, so the hit area stays
            // over the arrow.
            if (Device.RuntimePlatform == "iOS")
            {
                icon_back.Margin = new Thickness(10, 20, 0, 0);
                backTouchBox.Margin = new Thickness(0, 20, 0, 0);
            }

            icon_back.GestureRecognizers.Add(backTouchSendReference);

            // Grid.Children.Add(view, left, right, top, bottom) uses exclusive right and bottom
            // bounds, so the body spans columns 0–2 and rows 0–1. The arrow and box are added
            // afterwards, so they draw above the body in cell (0,0) and receive taps there.
            navBarGrid.Children.Add(ConstructContentView(), 0, 3, 0, 2);
            navBarGrid.Children.Add(icon_back, 0, 0);
            navBarGrid.Children.Add(backTouchBox, 0, 0);
            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds 16 rows, indexed from zero. The logo spans rows 0–2, the tagline sits in row 4,
        /// the email label and frame in rows 7 and 8, and the password label and frame in rows 9
        /// and 10. Star rows absorb the leftover height, and the 10:80:10 columns centre the
        /// content in column 1.
        /// </summary>
        private Grid ConstructContentView()
        {
            BodyGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent };

            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(70) });
            //Email Input
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(60) }); // Label
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(90) }); // Input
            //Email Input

            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(70) });
            //Password Input
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UI.UIHelper.UIHelper.ConvertPxToDip(90) });
            //Password Input

            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            Image LogoImage = new Image
            {
                Source = UniversalImages.LogoImage.DescriptionAttribute(),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(250),
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(250)
            };

            // Spans all three columns and rows 0 to 2 (exclusive bounds 3 and 3), so the logo is
            // centred across the full width.
            BodyGrid.Children.Add(LogoImage, 0, 3, 0, 3);
            CustomLabelMedium introText = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "A singer's best friend",
                TextColor = Color.FromHex(HarmonyStandards.HHYellow.DescriptionAttribute()),
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Add(view, column, row) places the tagline in column 1, row 4.
            BodyGrid.Children.Add(introText, 1, 4);
            CustomLabelMedium email_label = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.HHYellow.DescriptionAttribute()),
                Text = "Email Address or Username",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, -5),
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(12)
            };

            // Row 7 is the fixed 60 px row that sits directly above the email frame in row 8.
            BodyGrid.Children.Add(email_label, 1, 7);

            CustomLabelMedium password_label = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.HHYellow.DescriptionAttribute()),
                Text = "Password",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, -5),
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(12)
            };

            // Row 9 is a fixed 70 px row, and the password frame goes in row 10 just below it.
            BodyGrid.Children.Add(password_label, 1, 9);

            // Horizontal padding of 36 px converted to DIP on each side keeps the entry and icon
            // off the rounded border.
            emailFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UI.UIHelper.UIHelper.ConvertPxToDip(36), 0, UI.UIHelper.UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute()),
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UI.UIHelper.UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute())
            };

            // The 60:7 column split gives the icon roughly 7/67, about a tenth, of the frame's
            // inner width.
            Grid emailInputGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            emailInputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            emailInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
            emailInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            edtEmail = new CustomTextBox
            {
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(500),
                Margin = new Thickness(0, 0, 0, -3),
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(16),
                Keyboard = Keyboard.Email
            };
            // Focus and unfocus swap the email icon between its selected and normal images.
            edtEmail.Focused += (s, e) => EmailInputFocus(s, e);
            edtEmail.Unfocused += (s, e) => EmailInputUnFocused(s, e);
            // Starts with the unselected image, which matches the unfocused state the field begins
            // in.
            img_login_email = new Image
            {
                Source = UniversalImages.UserNameTextbox.DescriptionAttribute(),
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50),
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            emailInputGrid.Children.Add(edtEmail, 0, 0);
            emailInputGrid.Children.Add(img_login_email, 1, 0);
            // Each frame owns a two-column grid so that the entry and its icon share one bordered
            // box.
            emailFrame.Content = emailInputGrid;

            BodyGrid.Children.Add(emailFrame, 1, 8);
            passwordFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UI.UIHelper.UIHelper.ConvertPxToDip(36), 0, UI.UIHelper.UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute()),
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UI.UIHelper.UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute())
            };

            Grid passwordInputGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            passwordInputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            passwordInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
            passwordInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            // IsPassword starts true, so the password is masked when the page opens. This matches
            // the Hide icon set below.
            edtPassword = new CustomTextBox
            {
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsPassword = true,
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(16)
            };

            // Focusing the password field sets the icon back to the Hide image, which clears any
            // error icon left by ErrorConstruct.
            edtPassword.Focused += (s, e) => EntryFocused(s, e);

            img_login_password = new Image
            {
                Source = TextBoxIcons.Hide.DescriptionAttribute(),
                WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50),
                HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // Tapping the password icon calls OnShowPasswordTapped, which flips masking and the
            // icon together.
            TapGestureRecognizer showPassword = new TapGestureRecognizer();

            showPassword.Tapped += (s, e) =>
            {
                OnShowPasswordTapped(s, e);
            };

            img_login_password.GestureRecognizers.Add(showPassword);

            passwordInputGrid.Children.Add(edtPassword, 0, 0);
            passwordInputGrid.Children.Add(img_login_password, 1, 0);
            passwordFrame.Content = passwordInputGrid;

            BodyGrid.Children.Add(passwordFrame, 1, 10);
            return BodyGrid;
        }
        /// <summary>
        /// The footer has two star rows. The log-in button sits in row 0, column 1, and the links
        /// fill row 1 across all columns. Row 1 holds three overlapping layers added in order: the
        /// link stack, then registerBox, then forgotBox. Later children draw on top, so the
        /// transparent boxes catch taps at the left and right ends.
        /// </summary>
        private void ConstructFooter()
        {
            Grid ButtonGrid = new Grid { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, BackgroundColor = Color.Transparent };

            ButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Horizontal padding of 95 px converted to DIP insets both links from the screen
            // edges. The stack is horizontal, so the two link containers sit side by side.
            StackLayout MainButtonSender = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, Padding = new Thickness(UI.UIHelper.UIHelper.ConvertPxToDip(95), 0, UI.UIHelper.UIHelper.ConvertPxToDip(95), 0), Orientation = StackOrientation.Horizontal };

            StackLayout registerSendReference = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(0, 0, 0, 0) };

            StackLayout forgotSendReference = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(0, 0, 0, 0) };

            // The font size comes from int.Parse on HarmonyFontStandards.big's description. That
            // description must be an integer string, or construction throws a FormatException.
            CustomLabelMedium registerLabel = new CustomLabelMedium
            {
                Text = "Subscribe",
                TextColor = Color.FromHex(HarmonyStandards.HHYellow.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.big.DescriptionAttribute()))
            };

            // One recognizer is shared by the Subscribe label, its container stack and
            // registerBox, so any of the three opens the subscription flow.
            TapGestureRecognizer subscribeTap = new TapGestureRecognizer();

            subscribeTap.Tapped += (s, e) =>
            {
                OnRegisterTapped(s, e);
            };

            registerLabel.GestureRecognizers.Add(subscribeTap);

            registerSendReference.GestureRecognizers.Add(subscribeTap);

            CustomLabelMedium forgotPasswordLabel = new CustomLabelMedium
            {
                Text = "Forgot Password",
                TextColor = Color.FromHex(HarmonyStandards.HHYellow.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = UI.UIHelper.UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.big.DescriptionAttribute()))
            };


            // The box sizes are raw 60 by 200 units, with no ConvertPxToDip conversion, unlike
            // most sizes on this page.
            BoxView registerBox = new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 60, WidthRequest = 200, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, 0) };

            BoxView forgotBox = new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 60, WidthRequest = 200, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 0, 0) };

            // Shared by the Forgot Password label, its stack and forgotBox, in the same way as
            // subscribeTap.
            TapGestureRecognizer forgotPasswordTap = new TapGestureRecognizer();

            forgotPasswordTap.Tapped += (s, e) =>
            {
                ForgotPasswordTapped(s, e);
            };

            forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);

            forgotSendReference.GestureRecognizers.Add(forgotPasswordTap);

            registerBox.GestureRecognizers.Add(subscribeTap);

            forgotBox.GestureRecognizers.Add(forgotPasswordTap);

            registerSendReference.Children.Add(registerLabel);
            forgotSendReference.Children.Add(forgotPasswordLabel);
            MainButtonSender.Children.Add(registerSendReference);
            MainButtonSender.Children.Add(forgotSendReference);

            ButtonGrid.Children.Add(MainButtonSender, 0, 3, 1, 2);
            ButtonGrid.Children.Add(registerBox, 0, 3, 1, 2);
            ButtonGrid.Children.Add(forgotBox, 0, 3, 1, 2);

            // Widgets.HHButton returns a Frame, so the login action is attached as a tap
            // recognizer rather than a Clicked handler.
            Frame HarmonyButton = Widgets.HHButton("Log In", null);

            TapGestureRecognizer loginTap = new TapGestureRecognizer();
            loginTap.Tapped += (s, e) => OnLogin(s, e);
            HarmonyButton.GestureRecognizers.Add(loginTap);
            ButtonGrid.Children.Add(HarmonyButton, 1, 0);
            MainContainer.Children.Add(ButtonGrid);
        }
        /// <summary>
        /// Clears isRunning whenever the page shows again, for example after returning from
        /// SubscriptionPage or ForgotPasswordPage, so the links and button respond again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isRunning = false;
        }

        /// <summary>
        /// Shows the selected username image while the field has focus. The 50 px size is reapplied
        /// each time the source changes.
        /// </summary>
        public void EmailInputFocus(object sender, EventArgs e)
        {
            img_login_email.Source = UniversalImages.UserNameTextboxSelected.DescriptionAttribute();
            img_login_email.WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
            img_login_email.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
        }

        public void EmailInputUnFocused(object sender, EventArgs e)
        {
            img_login_email.Source = UniversalImages.UserNameTextbox.DescriptionAttribute();
            img_login_email.WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
            img_login_email.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
        }

        /// <summary>
        /// Picks the image from the current masking state. A masked field gets the show-password
        /// image, and an unmasked one gets the hide-password image.
        /// </summary>
        public void PasswordInputFocus(object sender, EventArgs e)
        {
            img_login_password.Source = edtPassword.IsPassword ? "hh_Show_password_2.png" : "hh_Hide_password_2.png";
            img_login_password.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
            img_login_password.WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
        }

        public void PasswordInputUnFocus(object sender, EventArgs e)
        {
            img_login_password.Source = edtPassword.IsPassword ? "hh_Show_password_2.png" : "hh_Hide_password_2.png";
            img_login_password.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
            img_login_password.WidthRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
        }

        /// <summary>
        /// Moves focus to the email entry and sets its placeholder colour to black.
        /// </summary>
        public void EmailTapped(object sender, EventArgs e)
        {
            edtEmail.Focus();
            edtEmail.PlaceholderColor = Color.FromHex("#000000");
        }

        /// <summary>
        /// Moves focus to the password entry and sets its placeholder colour to black.
        /// </summary>
        public void PasswordTapped(object sender, EventArgs e)
        {
            edtPassword.Focus();
            edtPassword.PlaceholderColor = Color.FromHex("#000000");
        }

        /// <summary>
        /// Ignored while another action is running. Otherwise it marks the page busy and pushes
        /// SubscriptionPage with a RegisterViewModel that has LoadMarketing set, behind the loading
        /// screen. isRunning stays true until OnAppearing clears it.
        /// </summary>
        async void OnRegisterTapped(object sender, EventArgs e)
        {
            if (isRunning) return;

            {
                isRunning = true;
                var viewModel = new RegisterViewModel
                {
                    LoadMarketing = true
                };
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(viewModel);
                });
            }
        }

        async void ForgotPasswordTapped(object sender, EventArgs e)
        {
            // The event is logged before the isRunning check, so every tap is recorded, including
            // taps that are then ignored.
            fireAnalyticalEvents.LogEvent(EvsaRix.Models.Enums.Extensions.DescriptionAttribute(FireBaseAnalyticEvents.ForgottenPasswordAttempt));

            if (isRunning) return;

            isRunning = true;
            App.CurrentEvsaRix.PushToNavigationSafe<ForgotPasswordPage>();
        }

        /// <summary>
        /// Needs both fields to be non-empty. The email is trimmed and the password is sent as
        /// typed. The whole flow runs inside ExecuteWhileLoadingScreen, and any exception is caught
        /// so the loading callback ends cleanly.
        /// </summary>
        async void OnLogin(object loginSender, EventArgs e)
        {
            if (isRunning) return;
            isRunning = true;
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                fireAnalyticalEvents.LogEvent(EvsaRix.Models.Enums.Extensions.DescriptionAttribute(FireBaseAnalyticEvents.AttemptedLogin));
                try
                {
                    if (!string.IsNullOrEmpty(edtEmail.Text) && !string.IsNullOrEmpty(edtPassword.Text))
                    {
                        // LogIn's result drives every branch below: Success, HasPurchaseToken,
                        // IsSubscribed and EndDate.
                        var response = new Login().LogIn(edtEmail.Text.Trim(), edtPassword.Text);
                      
                        // Sends App Center an event that pairs the session user's email with the
                        // token and subscription flags. The email is read after LogIn returns.
                        Analytics.TrackEvent("User Subscription",new System.Collections.Generic.Dictionary<string, string> {
                            { "Login - HasToken", "("+ SessionHandler.Use<SessionUser>().Email + ") " + response.HasPurchaseToken.ToString()},
                            { "Login - IsSubscribed" , "("+ SessionHandler.Use<SessionUser>().Email + ") " + response.IsSubscribed.ToString()}
                        });

                        if (response.Success)
                        {
                            var bugfender = DependencyService.Get<IBugfenderInstance>();
                            bugfender.Log("Login", SessionHandler.Use<SessionUser>().Email);
                            bugfender.Log("Login", String.Format("HasPurchaseToken: {0}", response.HasPurchaseToken));
                            bugfender.Log("Login", String.Format("IsSubscribed: {0}", response.IsSubscribed));
                            bugfender.SetDeviceString("Email", edtEmail.Text);

                            // Revalidates the subscription when the account is not migrated, or on
                            // iOS when the special flag is inactive. For example, a migrated
                            // Android account skips this call. Wait() blocks until validation
                            // finishes, so the IsExpired check below sees its result.
                            if (!SessionHandler.SubscriptionSessionHelper.IsMigrated() || (DeviceInfo.Platform == DevicePlatform.iOS && !SessionHandler.SubscriptionSessionHelper.SpecialIsActive()))
                            {
                                SubscriptionHandler.ValidateSubscription(Helper.GetPaymentMethod(DeviceInfo.Platform)).Wait();
                            }

                            // An expired subscription clears both subscription flags. The expiry
                            // popup appears only when the server answers a ping and the response
                            // has an EndDate. Execution then continues to the routing below either
                            // way.
                            if (SessionHandler.SubscriptionSessionHelper.IsExpired())
                            {
                                SessionHandler.Use<SessionUser>().IsSubscribed = false;
                                SessionHandler.Use<SessionUser>().IsDirectorSubscribed = false;
                                if (CommsManager.PingServer())
                                {
                                    if (response.EndDate != null)
                                    {
                                        var popUpConstructor = new UniversalPopUpConstructor
                                        {
                                            Heading = "Oops, something went wrong",
                                            Body = "Your subscription has expired.",
                                            Image = UserAccountImages.ExclamationMark.DescriptionAttribute(),
                                            ButtonOneText = "OK",
                                            MessagingCenterMethod = PopupMessagingEnums.InvalidEmailOrPasswordPopup.DescriptionAttribute()
                                        };

                                        App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popUpConstructor);
                                    }
                                }
                                isRunning = false;
                            }

                            // GetStarted is cleared on every successful login before routing.
                            SessionHandler.Use<SessionUser>().GetStarted = false;

                            // When terms are accepted, SongBookPage is pushed and then this page
                            // is removed, so going back from the song book does not land on the
                            // login screen. Otherwise the terms popup is opened with the trimmed
                            // email.
                            if (SessionHandler.Use<SessionUser>().TermsAccepted)
                            {
                                App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>();
                                App.CurrentEvsaRix.RemovePageSafe(this);
                            }
                            else
                            {
                                var viewModel = new AcceptTermsViewModel
                                {
                                    Email = edtEmail.Text.Trim()
                                };
                                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<TermsAndConditionsPopUp, AcceptTermsViewModel>(viewModel);
                            }
                        }
                        else
                        {
                            // A failed login shows the mismatch popup only when PingServer
                            // succeeds, so no message appears when the server is unreachable.
                            // isRunning is cleared in both cases so the user can retry.
                            if (CommsManager.PingServer())
                            {
                                UniversalPopUpConstructor popUpConstructor = new UniversalPopUpConstructor
                                {
                                    Heading = "Oops, something went wrong",
                                    Body = "Your email address and password do not match. If you are a child, please use your username to sign in.",
                                    Image = UserAccountImages.ExclamationMark.DescriptionAttribute(),
                                    ButtonOneText = "OK",
                                    MessagingCenterMethod = PopupMessagingEnums.InvalidEmailOrPasswordPopup.DescriptionAttribute()
                                };

                                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popUpConstructor);
                            }
                            isRunning = false;
                        }
                    }
                    else
                    {
                        // Clears the busy flag and marks only the empty field or fields with the
                        // error icon. For example, an empty password with a filled email changes
                        // only the password icon.
                        isRunning = false;
                        ErrorConstruct(string.IsNullOrEmpty(edtEmail.Text), string.IsNullOrEmpty(edtPassword.Text));
                    }
                }
                catch (Exception ex)
                {
                    // Records the exception in App Center Crashes and clears the busy flag so the
                    // login button works again.
                    Crashes.TrackError(ex);
                    isRunning = false;
                }
            });
        }

        /// <summary>
        /// Moves keyboard focus to the password entry.
        /// </summary>
        public void focusPassword(object sender, EventArgs e)
        {
            edtPassword.Focus();
        }

        /// <summary>
        /// The first statement's net effect is to invert IsPassword. A masked field becomes visible
        /// and gets the Show icon, and a visible field becomes masked and gets the Hide icon.
        /// </summary>
        public void OnShowPasswordTapped(object sender, EventArgs e)
        {
            edtPassword.IsPassword = !edtPassword.IsPassword ? edtPassword.IsPassword = true : edtPassword.IsPassword = false;

            if (edtPassword.IsPassword)
            {
                img_login_password.Source = TextBoxIcons.Hide.DescriptionAttribute();
                img_login_password.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
                img_login_password.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
            }
            else
            {
                img_login_password.Source = TextBoxIcons.Show.DescriptionAttribute();
                img_login_password.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
                img_login_password.HeightRequest = UI.UIHelper.UIHelper.ConvertPxToDip(50);
            }
        }

        /// <summary>
        /// Pushes Walkthrough and then removes this page from the stack. It is not gated by
        /// isRunning.
        /// </summary>
        public void OnBackTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PushToNavigationSafe<Walkthrough>();
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        /// <summary>
        /// Runs on the main thread because OnLogin calls it from inside the loading-screen
        /// callback. With the default false arguments it changes nothing. A true argument swaps
        /// that field's icon for the error image, which later focus handlers replace.
        /// </summary>
        private void ErrorConstruct(bool EmailError = false, bool PasswordError = false)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (EmailError)
                {
                    img_login_email.Source = TextBoxIcons.Error.DescriptionAttribute();
                }
                if (PasswordError)
                {
                    img_login_password.Source = TextBoxIcons.Error.DescriptionAttribute();
                }
            });
        }



        /// <summary>
        /// Shows the Hide image whenever the password field gains focus, which replaces any error
        /// icon.
        /// </summary>
        public void EntryFocused(object sender, EventArgs e)
        {
            img_login_password.Source = TextBoxIcons.Hide.DescriptionAttribute();
        }

        /// <summary>
        /// Must run after InitializeComponent. iOS gets 30 top and 20 bottom padding on
        /// MainContainer, and other platforms get 20 top only. ContainerScroll padding is zero on
        /// both.
        /// </summary>
        public void DevicePaddingCheck()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 20);
                ContainerScroll.Padding = new Thickness(0, 0, 0, 0);
            } else
            {
                MainContainer.Padding = new Thickness(0, 20, 0, 0);
                ContainerScroll.Padding = new Thickness(0, 0, 0, 0);
            }
        }
    }
}
