/*
 * Runs a two-step sign-up for a child account: step one takes a username and password, step two a
 * parent's email, and the final request creates the account with a remote account service and then
 * with the app's own server. Nearly the whole page is built in code and added to MainContainer: a
 * header grid with back button and progress dots, a body grid of labels and framed text boxes, and
 * a footer with the action button. RegistrationProgressSetup then restyles these shared controls
 * for the step held in registrationTracker. HandleTap, wired to the footer button, checks the
 * current step and either marks the bad boxes red or moves on; OnBackTapped steps back or leaves
 * the page. The network work runs on a thread pool task started by OnSendRequestTapped, which
 * fills the session with the new user's details; each failure branch sends its UI changes back to
 * the main thread.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ObsaVia.DTO.Device;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.Subscriptions;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Common;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using Microsoft.AppCenter.Crashes;
using Plugin.FirebasePushNotification;
using XLabs.Ioc;
using Device = Xamarin.Forms.Device;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using DevicePlatform = Xamarin.Essentials.DevicePlatform;
using ExtensionEnums = EvsaRix.Models.Enums.Extensions;
using LogInRequest = ObsaVia.DTO.Device.LogInRequest;
using LogInResponse = ObsaVia.DTO.Device.LogInResponse;
using SessionUser = EvsaRix.Models.Session.SessionUser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KidsRegistration : ContentPage
	{
        /// <summary>
        /// The view model is optional; when it is null, viewDirectorSubscriptionOptions stays false
        /// and dob1 keeps the default DateTime value, which is then what DoRestCallOnNewThread
        /// sends as the child's birth date.
        /// </summary>
        public KidsRegistration (RegisterViewModel rvm)
		{
            if (rvm != null)
            {
                viewDirectorSubscriptionOptions = rvm.ViewDirectorsSubscriptionOptions;
                dob1 = rvm.DateOfBirth;
            }

            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // saveGesture is created by its field initializer before this body runs;
            // ConstructContentFooter later attaches it to btnFrame, so a tap on the footer button
            // runs HandleTap.
            saveGesture.Tapped += HandleTap;

            // On iOS the page gets 30 units of top padding and the step marker a 20-unit top
            // margin, the same margin ConstructNavbar gives the four dots on iOS, so the marker
            // lines up with them.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
                // trackerDot uses the first-dot image while the four dots built in ConstructNavbar
                // use the second-dot image, so wherever RegistrationProgressSetup places it, it
                // shows a different image over that dot's column.
                trackerDot = new Image { Margin = new Thickness(0, 20, 0, 0), Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosFirstDot),VerticalOptions = LayoutOptions.Start, HeightRequest=UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
                trackerDot = new Image { Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosFirstDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
            }

            // The order of these calls matters: ConstructNavbar creates BodyGrid and the text
            // boxes, ConstructContentFooter creates btnFrame and btnText, and
            // RegistrationProgressSetup writes to all of them, so it must come after both;
            // ConstructFooter is appended last and becomes the lowest child of MainContainer.
            MainContainer.Spacing = 0;
            ConstructNavbar();
            ConstructContentFooter();
            RegistrationProgressSetup();
            ConstructFooter();
        }
        /// <summary>
        /// The current step: 1 for username and password, 2 for the parent's email. HandleTap moves
        /// it forward, OnBackTapped moves it back, and RegistrationProgressSetup, the focus
        /// handlers and HandleTap all branch on it.
        /// </summary>
        int registrationTracker = 1;
        /// <summary>
        /// Offset for the marker column: the first screen puts trackerDot at count + 2 = 3 and the
        /// second at (count + 2) + 2 = 5, the columns of trackBirthdate and trackEmail.
        /// </summary>
        int count =  1;
        
        /// <summary>
        /// Builds the top grid: back button and progress dots in row 0, with the body grid spanning
        /// all ten columns in row 2.
        /// </summary>
        private void ConstructNavbar()
        {
            navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.Transparent,
            };        
            // Row 0 (80 px) holds the back button and the dots, row 1 is an empty 60 px gap, and
            // row 2 takes the remaining height for the body grid.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Ten columns: star columns 0 and 9 split the side space equally, and the eight fixed
            // 11.42 px columns 1 to 8 alternate dot and gap, so the four dots sit in columns 1, 3,
            // 5 and 7.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            // This transparent 60 px box enlarges the back button's touch area; its negative top,
            // right and bottom margins let it reach past its cell, and it calls the same
            // OnBackTapped as the visible image.
            var backButtonContainer = new BoxView { HeightRequest = UIHelper.ConvertPxToDip(60), WidthRequest = UIHelper.ConvertPxToDip(60), Margin = new Thickness(0, -40, -40, -40), BackgroundColor = Color.Transparent,   GestureRecognizers=
            {
                new TapGestureRecognizer
                    {
                        Command = new Command(() => OnBackTapped(this, new EventArgs()))
                    }
            }
            };
            var backButton = new Image
            {
                Source = ExtensionEnums.DescriptionAttribute(UniversalImages.BackButtonWhite),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };

            // Each dot is its own Image so it can occupy its own column; on iOS the dots share the
            // 20-unit top margin that the constructor gives trackerDot.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                trackFirstName = new Image { Margin = new Thickness(0, 20, 0, 0), Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
                trackBirthdate = new Image { Margin = new Thickness(0, 20, 0, 0), Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
                trackEmail = new Image { Margin = new Thickness(0, 20, 0, 0), Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
                trackDisplayName = new Image { Margin = new Thickness(0, 20, 0, 0), Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
            }
            else
            {
                trackFirstName = new Image { Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
                trackBirthdate = new Image { Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
                trackEmail = new Image { Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
                trackDisplayName = new Image { Source = ExtensionEnums.DescriptionAttribute(TrackerImages.IosSecondDot), VerticalOptions = LayoutOptions.Start, HeightRequest = UIHelper.ConvertPxToDip(20), WidthRequest = UIHelper.ConvertPxToDip(20) };
            }

            navBarGrid.Children.Add(trackFirstName, 1, 0);
            navBarGrid.Children.Add(trackBirthdate, 3, 0);
            navBarGrid.Children.Add(trackEmail, 5, 0);
            navBarGrid.Children.Add(trackDisplayName, 7, 0);
            // On iOS both back controls move down 20 units to line up with the dots; the new
            // Thickness replaces the container's negative margins entirely.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                backButton.Margin = new Thickness(10, 20, 0, 0);
                backButtonContainer.Margin = new Thickness(0, 20, 0, 0);
            }
            backButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnBackTapped(this, new EventArgs()))
            });
            // The container is added before the image in the same cell, so the image is drawn
            // above it while both carry the back tap.
            navBarGrid.Children.Add(backButtonContainer, 0, 0);
            navBarGrid.Children.Add(backButton, 0, 0);
            // ConstructContentView creates BodyGrid and every label, frame and text box that the
            // render methods, the focus handlers and HandleTap later use.
            var contentView = ConstructContentView();
            // Spans columns 0 to 9 (span 10) and row 2 only, so the body takes the star-height row
            // under the dots.
            navBarGrid.Children.Add(contentView, 0, 10, 2, 3);
            MainContainer.Children.Add(navBarGrid);
        }
        /// <summary>
        /// tempUsername holds the raw text and username the trimmed copy; username is what gets
        /// sent, and what OnBackTapped and RenderFirstKidsRegistrationScreen put back into Entry.
        /// </summary>
        string tempUsername;
        string username;
        /// <summary>
        /// parentsEmail is the trimmed address sent to the account service; tempParentsEmail keeps
        /// the raw text so the second screen can show it again.
        /// </summary>
        string parentsEmail;
        string tempParentsEmail;
        /// <summary>
        /// Copied from the incoming view model and handed back unchanged when the page returns to
        /// Registration.
        /// </summary>
        bool viewDirectorSubscriptionOptions;
        /// <summary>
        /// The child's birth date from the previous page; DoRestCallOnNewThread sends it in two
        /// different string formats.
        /// </summary>
        DateTime dob1;

        /// <summary>
        /// Shared by the constructor, which subscribes HandleTap, and ConstructContentFooter, which
        /// places it on btnFrame.
        /// </summary>
        TapGestureRecognizer saveGesture = new TapGestureRecognizer();

        private Grid ConstructContentView()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
            };

            // Fresh collections replace whatever definitions the grid started with before the rows
            // and columns are added.
            BodyGrid.RowDefinitions = new RowDefinitionCollection();
            BodyGrid.ColumnDefinitions = new ColumnDefinitionCollection();
            // Fourteen rows; the fixed ones are row 1 at 180 px, row 4 at 160, row 5 at 60, row 6
            // at 90, row 7 at 65, row 8 at 90 and row 9 at 90, the rest equal stars. The columns
            // split 10:80:10, so the labels and frames go in the middle column 1.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(160) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(65) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // slContentViewInner receives lblSubscript2 here and the password frame in
            // OnBackTapped; its 85 px side padding is its only layout setting.
            slContentViewInner = new StackLayout
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(85), 0, UIHelper.ConvertPxToDip(85), 0)
            };

            imgAccount = new Image
            {
                Source = ExtensionEnums.DescriptionAttribute(UserAccountImages.LogoEvsaRixGold),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // Add(view, left, right, top, bottom) takes exclusive ends, so the logo spans columns
            // 0 to 2 and rows 0 to 2, covering the 180 px row 1 and the star rows on either side.
            BodyGrid.Children.Add(imgAccount, 0, 3, 0, 3);

            lblHeading = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Create an account",
                TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.LightGold)),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent
            };
            // Body rows are written as n + 3: the heading goes in row 4 (160 px), the username
            // label in 5, its frame in 6, the password label in 7, its frame in 8 and lblSubscript
            // in 9.
            BodyGrid.Children.Add(lblHeading, 1, 1 + 3);

            var entryContainer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            entryContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The text box and its icon share the frame width 64.33 : 10.33, so the box gets about
            // 86 % and the icon about 14 %.
            entryContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            entryContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

            slEntryLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            lblUsername = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.LightGold)),
                Text = "Username",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            lblPassword = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.LightGold)),
                Text = "Password",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };


            // lblSubscript is the hint line under the boxes; each render method sets its text,
            // colour and alignment for its step.
            lblSubscript = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblSubscript2 = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Please wait while we communicate with the KWS server...",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The frame's 90 px height matches row 6, where it is placed on the first screen.
            entryFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Entry is reused on both steps: it holds the username on step 1 and the parent's
            // email on step 2, and the render methods change its label, icon and masking.
            Entry = new CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "",
                PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold)),
                TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(14)
            };
            // The two flags tell the shared handlers which box raised the event: (true, false) for
            // the username box, (false, true) for the password box.
            Entry.Focused += (s, e) => EntryFocused(s, e, true, false);//add event handlers to control the various behaviours
            Entry.Unfocused += (s, e) => EntryUnfocused(s, e, true, false);

            entryIcon = new Image { Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputPersonOutlineGoldPx32), WidthRequest = UIHelper.ConvertPxToDip(50), HeightRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };
            entryContainer.Children.Add(Entry, 0, 0);
            entryContainer.Children.Add(entryIcon, 1, 0);
            entryFrame.Content = entryContainer;

            var entryContainer2 = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            entryContainer2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            entryContainer2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            entryContainer2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

            entryFramePassword = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // EntryPassword is read only on step 1; the step-1 branch of HandleTap hides it when
            // the page moves to step 2.
            EntryPassword = new CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "",
                PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold)),
                TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(14)
            };
            EntryPassword.Focused += (s, e) => EntryFocused(s, e, false, true);
            EntryPassword.Unfocused += (s, e) => EntryUnfocused(s, e, false, true);

            // This starting image is replaced with the lock icon when
            // RenderFirstKidsRegistrationScreen runs from the constructor.
            entryIconPassword = new Image { Source = "hh_profile_1.png", HeightRequest = UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };
            entryContainer2.Children.Add(EntryPassword, 0, 0);
            entryContainer2.Children.Add(entryIconPassword, 1, 0);
            entryFramePassword.Content = entryContainer2;




            slEntryLayoutPassword = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            slContentViewInner.Children.Add(lblSubscript2);
            BodyGrid.Children.Add(lblUsername, 1, 2 + 3);
            BodyGrid.Children.Add(entryFrame, 1, 3 + 3);
            BodyGrid.Children.Add(lblPassword, 1, 4 + 3);
            BodyGrid.Children.Add(entryFramePassword, 1, 5 + 3);
            BodyGrid.Children.Add(lblSubscript, 1, 6 + 3);
            return BodyGrid;
        }
        StackLayout slContentViewInner;
        CustomLabelMedium lblHeading;
        Frame entryFrame;
        CustomTextBox Entry;
        Image entryIcon;
        Frame entryFramePassword;
        CustomTextBox EntryPassword;
        Image entryIconPassword;
        StackLayout slEntryLayout;
        StackLayout slEntryLayoutPassword;
        Frame btnFrame;
        CustomLabelMedium btnText;
        string tempPassword = string.Empty;
        CustomLabelMedium lblUsername;
        CustomLabelMedium lblPassword;
        Grid navBarGrid;
        Grid BodyGrid;
        Image trackerDot;
        Image trackFirstName;
        Image trackBirthdate;
        Image trackEmail;
        Image trackDisplayName;
        CustomLabelMedium lblSubscript;
        CustomLabelMedium lblSubscript2;
        Image imgAccount;
        public void ConstructContentFooter()
        {
            // Appended to MainContainer after navBarGrid; EndAndExpand pushes it toward the bottom
            // of the page.
            Grid footergrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            // Row 0 (90 px) holds the action button, rows 1 and 2 are 20 px gaps, row 3 (80 px)
            // holds the login prompt, and the 3.15 star row takes what is left; the columns split
            // 10:80:10 like BodyGrid.
            footergrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footergrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            footergrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            footergrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.15, GridUnitType.Star) });
            footergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90-10, GridUnitType.Star) });
            footergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // btnFrame is the page's action button; the render methods, HandleTap, ReadyForServer
            // and RestoreSendRequestButton set its IsEnabled, and its background switches between
            // ButtonGold and HoneyCrayola to show the waiting state.
            btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.ButtonGold)),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = true,
            };
            btnFrame.GestureRecognizers.Add(saveGesture);

            StackLayout stkBtnLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // btnText changes per state: Continue on step 1, Create Account on step 2, Please
            // wait... while a request starts and SEND REQUEST after a failure.
            btnText = new CustomLabelMedium
            {
                Text = "Continue",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            stkBtnLayout.Children.Add(btnText);

            btnFrame.Content = stkBtnLayout;
            StackLayout slFooter = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(150),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            StackLayout stkForgotPassword = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 5)
            };

            StackLayout stkAccountExist = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 5)
            };



            // int.Parse needs the description of HarmonyFontStandards.Quicksand to be a whole
            // number; any other text throws a FormatException here, and the page constructor fails
            // with it.
            CustomLabelMedium lblRegister = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.LightGold)),
                Text = "Already have an account?",
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(ExtensionEnums.DescriptionAttribute(HarmonyFontStandards.Quicksand)))
            };

            FormattedString formattedStringLogin = new FormattedString();
            formattedStringLogin.Spans.Add(new Span { Text = "LOG IN", FontFamily = ExtensionEnums.DescriptionAttribute(HarmonyFontStandards.QuicksandSemibold), TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.LightGold)), FontSize = UIHelper.FontSizeScaleConverter(int.Parse(ExtensionEnums.DescriptionAttribute(HarmonyFontStandards.Quicksand))) });
            CustomLabelMedium lblLogin = new CustomLabelMedium
            {
                FormattedText = formattedStringLogin,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            lblLogin.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnLoginTapped(this, new EventArgs()))
            });
            // The whole footer strip, not only the underlined LOG IN text, opens the login page.
            slFooter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnLoginTapped(this, new EventArgs()))
            });
            stkForgotPassword.Children.Add(lblRegister);
            stkAccountExist.Children.Add(lblLogin);
            slFooter.Children.Add(stkForgotPassword);
            slFooter.Children.Add(stkAccountExist);

            // slFooter spans all three columns of row 3, while the button sits alone in the middle
            // column of row 0.
            footergrid.Children.Add(slFooter, 0, 3, 3, 4);
            footergrid.Children.Add(btnFrame, 1, 0);
            MainContainer.Children.Add(footergrid);
        }
        private void ConstructFooter()
        {
            // Adds a 10 px strip at the bottom of MainContainer; its columns 12.7 : 74.6 : 12.7
            // add up to 100 and receive no children here.
            Grid FooterHolder = new Grid
            {
                HeightRequest = UIHelper.ConvertPxToDip(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            FooterHolder.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            FooterHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12.7, GridUnitType.Star) });
            FooterHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74.6, GridUnitType.Star) });
            FooterHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12.7, GridUnitType.Star) });
            MainContainer.Children.Add(FooterHolder);
        }

        private void RegistrationProgressSetup()
        {
            // Only steps 1 and 2 have a render method; any other value leaves the screen as it is.
            switch (registrationTracker)
            {
                case 1:
                    RenderFirstKidsRegistrationScreen();
                    break;

                case 2:
                    RenderSecondKidsRegistrationScreen();
                    break;
            }
        }

        private void RenderSecondKidsRegistrationScreen()
        {
            #region content

            // Switches the shared controls to the parent-email step: the username box is reused
            // for the email, and the password label and frame are hidden rather than removed, so
            // OnBackTapped can show them again.
            lblHeading.Text = "We need your parent's permission before you can subscribe";
            lblHeading.FontSize = UIHelper.FontSizeScaleConverter(14);
            btnFrame.IsEnabled = true;
            // Refills any address typed before a trip back to step 1; tempParentsEmail is the
            // untrimmed text that HandleTap stored.
            Entry.Text = string.IsNullOrEmpty(tempParentsEmail) ? "" : tempParentsEmail;
            Entry.Text.Trim();
            Entry.IsPassword = false;
            // The label and frame are given rows 6 and 7 (3 + 3, 4 + 3), one row lower than the
            // rows 5 and 6 used on the first screen.
            BodyGrid.Children.Add(lblUsername, 1, 3 + 3);
            BodyGrid.Children.Add(entryFrame, 1, 4 + 3);
            lblUsername.Text = "Parent's Email Address";
            lblPassword.IsVisible = false;
            entryFramePassword.IsVisible = false;
            // The person icon becomes a mail icon and the logo becomes the parent icon, so the
            // same controls now stand for the parent.
            entryIcon.Source = ExtensionEnums.DescriptionAttribute(UniversalImages.InputMailOutlineGold);
            imgAccount.Source = ExtensionEnums.DescriptionAttribute(UserAccountImages.IconParentGold);
            Entry.VerticalOptions = LayoutOptions.CenterAndExpand;
            entryFrame.HasShadow = false;

            #endregion content

            btnText.Text = "Create Account";
            // With count = 1 the marker goes to column (1 + 2) + 2 = 5, the third dot.
            navBarGrid.Children.Add(trackerDot, (count + 2) + 2, 0);
            lblSubscript.TextColor = Color.Black;
            lblSubscript2.IsVisible = false;
            lblSubscript.Text = "";
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            lblSubscript.HorizontalOptions = LayoutOptions.CenterAndExpand;
        }

        private void RenderFirstKidsRegistrationScreen()
        {
            // This method runs from the constructor and on every return from step 2, so the button
            // is re-enabled here whatever state the last step left it in.
            btnFrame.IsEnabled = true;
            #region content

            lblHeading.Text = "Create Account";
            lblHeading.FontSize = UIHelper.FontSizeScaleConverter(18);
            // username keeps the last trimmed value HandleTap accepted, so the box is refilled
            // after a trip back; the password box is cleared below instead, while tempPassword
            // keeps its value until HandleTap accepts a new one.
            Entry.Text = !string.IsNullOrEmpty(username) ? username : "";
            Entry.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
            Entry.FontSize = UIHelper.FontSizeScaleConverter(15);
            Entry.VerticalOptions = LayoutOptions.CenterAndExpand;
            Entry.IsPassword = false;

            #endregion content

            btnText.Text = "Continue";
            // With count = 1 the marker goes to column 1 + 2 = 3, the second dot.
            navBarGrid.Children.Add(trackerDot, count + 2, 0);
            lblSubscript2.IsVisible = false;
            lblSubscript.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            lblSubscript.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // The hint is fixed text; the actual check on the password is
            // ValidationHelper.ValidatePasswordIntegrity in HandleTap.
            lblSubscript.Text = "Must include at least 5 characters";
            imgAccount.Source = ExtensionEnums.DescriptionAttribute(UserAccountImages.LogoEvsaRixGold);
            EntryPassword.Text = "";
            // The password box starts masked, so the first tap on its icon unmasks it through
            // OnShowPasswordTapped.
            EntryPassword.IsPassword = true;
            EntryPassword.FontSize = UIHelper.FontSizeScaleConverter(15);
            EntryPassword.VerticalOptions = LayoutOptions.CenterAndExpand;
            entryIconPassword.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputLockOutlineGoldPx32);
            // These are the first-screen rows: username label 5, its frame 6, password label 7,
            // its frame 8, which undo the rows the second screen gave the label and frame.
            BodyGrid.Children.Add(lblUsername, 1, 2 + 3);
            BodyGrid.Children.Add(entryFrame, 1, 3 + 3);
            BodyGrid.Children.Add(lblPassword, 1, 4 + 3);
            BodyGrid.Children.Add(entryFramePassword, 1, 5 + 3);
            // Tapping the password icon toggles masking through OnShowPasswordTapped.
            entryIconPassword.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnShowPasswordTapped(this, new EventArgs()))
            });
        }

        /// <summary>
        /// Checks the visible step when the footer button is tapped, then either marks the bad
        /// boxes or moves on.
        /// </summary>
        void HandleTap(object sender, EventArgs e)
        {
            // isValid becomes true when the username box is empty and isValidId when the password
            // is empty or fails ValidatePasswordIntegrity; the step passes only when both stay
            // false.
            bool isValid = false;
            bool isValidId = false;

            if (registrationTracker == 1)
            {
                // An empty box leaves the earlier username untouched; non-empty text is stored
                // trimmed, so ' abc ' is saved as 'abc'.
                if (!String.IsNullOrEmpty(Entry.Text))
                {
                    tempUsername = Entry.Text;
                    username = tempUsername.Trim();
                }
                else
                {
                    isValid = true;
                }

                // The password is stored exactly as typed, with no trimming, and is sent to both
                // servers in that form.
                if(!String.IsNullOrEmpty(EntryPassword.Text) && Enigne.Helpers.ValidationHelper.ValidatePasswordIntegrity(EntryPassword.Text))
                {
                    tempPassword = EntryPassword.Text;
                    EntryPassword.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    EntryPassword.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                }
                else
                {
                    isValidId = true;
                }

                if (isValid && isValidId)
                {
                    // Both boxes failed: both are marked red and the step stays at 1.
                    registrationTracker = 1;
                    PasswordErrorConstruct();
                    ErrorConstruct();
                }
                else if (isValid)
                {
                    // Only the username is missing: the password box goes back to gold with the
                    // show-password image while the username box is marked red.
                    entryIconPassword.Source = "hh_Show_password_2.png";
                    EntryPassword.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    EntryPassword.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    registrationTracker = 1;
                    ErrorConstruct();
                }
                else if (isValidId)
                {
                    // Only the password failed: the username icon is reset to the profile image,
                    // clearing any earlier error icon, and the password box is marked red.
                    entryIcon.Source = "hh_profile_1.png";
                    registrationTracker = 1;
                    PasswordErrorConstruct();
                }
                else
                {
                    // Both passed. The button is disabled first, but
                    // RenderSecondKidsRegistrationScreen sets IsEnabled back to true inside
                    // RegistrationProgressSetup, so the button ends up enabled.
                    btnFrame.IsEnabled = false;
                    registrationTracker++;
                    RegistrationProgressSetup();
                    // The password frame and box are hidden after the render; OnBackTapped makes
                    // both visible again.
                    entryFramePassword.IsVisible = false;
                    EntryPassword.IsVisible = false;
                    EntryPassword.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    EntryPassword.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                }
            }
            else if (registrationTracker == 2)
            {
                // Step 2: the address is checked after trimming; a valid one is stored both raw
                // and trimmed before the request starts.
                if (!String.IsNullOrEmpty(Entry.Text) && Enigne.Helpers.ValidationHelper.IsValidEmail(Entry.Text.Trim()))
                {
                    btnFrame.IsEnabled = false;
                    tempParentsEmail = Entry.Text;
                    parentsEmail = tempParentsEmail.Trim();
                    // OnSendRequestTapped is async void, so HandleTap goes on once it awaits the
                    // background task; RegistrationProgressSetup then runs the step-2 render
                    // again, which sets the button text to Create Account and IsEnabled to true
                    // after the Please wait... and the disable just applied.
                    OnSendRequestTapped();
                    RegistrationProgressSetup();
                }
                else
                {
                    // An empty or malformed address only marks the box red; nothing is sent.
                    ErrorConstruct();
                }
            }
        }

        private async void OnBackTapped(object sender, EventArgs e)
        {
            // On step 1 the page goes back to Registration with a new view model that carries only
            // the subscription flag, not dob1.
            if (registrationTracker == 1)
            {
                // The push runs inside ExecuteWhileLoadingScreen; a failure there is reported to
                // App Center Crashes and not rethrown.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    try
                    {
                        var rvm = new RegisterViewModel { ViewDirectorsSubscriptionOptions = viewDirectorSubscriptionOptions };
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<Registration, RegisterViewModel>(rvm);
                    }
                    catch (System.Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                });
                
            }
            else if (registrationTracker == 2)
            {
                // Step 2 back to step 1: the username and password controls are restored, then
                // RegistrationProgressSetup renders step 1, which writes username into Entry again
                // and clears the password box.
                entryIcon.Source = "hh_profile_1.png";
                entryIconPassword.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => OnShowPasswordTapped(this, new EventArgs()))
                });
                lblUsername.Text = "Username";
                Entry.Text = username;
                lblPassword.IsVisible = true;
                entryFrame.Margin = new Thickness(0, 0, 0, 0);
                entryFramePassword.IsVisible = true;
                EntryPassword.IsVisible = true;
                slContentViewInner.Children.Add(entryFramePassword);
                // Steps 2, 3 and 4 each move back by exactly one and re-render through
                // RegistrationProgressSetup.
                registrationTracker = registrationTracker - 1;
                RegistrationProgressSetup();
            }

            else if (registrationTracker == 3)
            {
                registrationTracker = registrationTracker - 1;
                RegistrationProgressSetup();
            }
            else if (registrationTracker == 4)
            {
                registrationTracker = registrationTracker - 1;
                RegistrationProgressSetup();
            }
        }

        public void OnShowPasswordTapped(object sender, EventArgs e)
        {
            // The conditional assigns the opposite of the current value, so each tap flips
            // masking: false becomes true and true becomes false. A masked box then shows
            // hh_Show_password_2.png and an unmasked one hh_Hide_password_2.png, until a focus
            // change swaps in a lock icon.
            EntryPassword.IsPassword = !EntryPassword.IsPassword ? EntryPassword.IsPassword = true : EntryPassword.IsPassword = false;
            if (EntryPassword.IsPassword == true)
            {
                entryIconPassword.Source = "hh_Show_password_2.png";
            }
            else
            {
                entryIconPassword.Source = "hh_Hide_password_2.png";
            }
        }

        /// <summary>
        /// Shows the waiting state on the button, then runs the account calls on a background task
        /// so the UI stays responsive; errors raised inside that task are logged and the button is
        /// restored.
        /// </summary>
        public async void OnSendRequestTapped()
        {
            try
            {
                // These changes run synchronously on the calling thread, before the background
                // work is queued.
                btnText.Text = "Please wait...";
                btnText.HorizontalTextAlignment = TextAlignment.Center;
                btnText.FontSize = UIHelper.FontSizeScaleConverter(18);

                // ReadyForServer is posted to the main thread instead of being called directly, so
                // its colour change and disable run when the main thread picks it up.
                Device.BeginInvokeOnMainThread(ReadyForServer);

                // Task.Run queues the work on the thread pool; awaiting it lets this method
                // observe its exceptions.
                await Task.Run(DoRestCallOnNewThread);
            }
            catch (Exception ex)
            {
                // Any exception thrown inside DoRestCallOnNewThread, including an
                // AggregateException from its Wait on subscription validation, is rethrown by the
                // await and caught here.
                Crashes.TrackError(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    RestoreSendRequestButton();
                    DisplayAlert("Error", "Something went wrong. Please try again.", "Okay");
                });
            }
        }


        /// <summary>
        /// Marks the shared Entry box red with the required icon; used for an empty username on
        /// step 1 and a bad email on step 2. Focusing the box again returns it to gold through
        /// EntryFocused.
        /// </summary>
        private void ErrorConstruct()
        {
            Entry.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.RedCrayola));
            Entry.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.RedCrayola));
            entryIcon.Source = "hh_input_required.png";
        }

        /// <summary>
        /// The same red marking for the password box; EntryFocused or EntryUnfocused on step 1
        /// return it to gold.
        /// </summary>
        private void PasswordErrorConstruct()
        {
            EntryPassword.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.RedCrayola));
            EntryPassword.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.RedCrayola));
            entryIconPassword.Source = "hh_input_required.png";
        }

        /// <summary>
        /// Focusing a box clears any red error styling and shows its active icon; the flags come
        /// from the lambdas in ConstructContentView. On step 2 only the username flag is checked,
        /// because that box holds the email.
        /// </summary>
        public void EntryFocused(object sender, EventArgs e, bool usernameFocused = false, bool passwordFocused = false)
        {
            if (registrationTracker == 1)
            {
                if (usernameFocused)
                {
                    Entry.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    Entry.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    entryIcon.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputPersonLightGreyPx32);
                }
                

                if (passwordFocused)
                {
                    EntryPassword.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    EntryPassword.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));

                    // The lock icon follows the masking state: closed while masked, open while the
                    // text is shown.
                    if (EntryPassword.IsPassword == true)
                    {
                        entryIconPassword.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputLockOutlineGoldPx32);
                    }
                    else
                    {
                        entryIconPassword.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputLockOpenOutlineGoldPx32);
                    }
                }
                
            }
            else if (registrationTracker == 2)
            {
                if (usernameFocused)
                {
                    Entry.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    Entry.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    // Same gold reset as step 1, but with the grey mail icon, since Entry holds
                    // the parent's email on this step.
                    entryIcon.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputMailOutlineLightGreyPx32);
                }
                
            }
        }

        /// <summary>
        /// Mirrors EntryFocused but restores the resting gold icons, so a box that was marked red
        /// by an error also returns to gold when it loses focus.
        /// </summary>
        public void EntryUnfocused(object sender, EventArgs e, bool usernameUnfocused = false, bool passwordUnfocused = false)
        {
            if (registrationTracker == 1)
            {
                if (usernameUnfocused)
                {

                    Entry.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    Entry.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    entryIcon.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputPersonOutlineGoldPx32);
                }
                

                if (passwordUnfocused)
                {
                    EntryPassword.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    EntryPassword.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));

                    if (EntryPassword.IsPassword == true)
                    {
                        entryIconPassword.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputLockOutlineGoldPx32);
                    }
                    else
                    {
                        entryIconPassword.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputLockOpenOutlineGoldPx32);
                    }
                }
            }
            else if (registrationTracker == 2)
            {
                {
                    // On step 2 neither flag is checked, so any box losing focus restores the gold
                    // mail icon on Entry.
                    Entry.TextColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    Entry.PlaceholderColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.Gold));
                    entryIcon.Source = ExtensionEnums.DescriptionAttribute(TextBoxIcons.InputMailOutlineGoldPx32);
                }
            }
        }

        /// <summary>
        /// Created on the background thread in DoRestCallOnNewThread and reused there for the
        /// account, login and profile calls.
        /// </summary>
        KwsApiManager KWSAuthBll;
        /// <summary>
        /// Declared async but contains no await, so it runs synchronously and just pushes the login
        /// page.
        /// </summary>
        private async void OnLoginTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>();
        }

        /// <summary>
        /// Posted to the main thread by OnSendRequestTapped; the HoneyCrayola background and
        /// disabled frame mark that a request is under way.
        /// </summary>
        void ReadyForServer()
        {
            btnFrame.BackgroundColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.HoneyCrayola));
            btnFrame.IsEnabled = false;
        }
        /// <summary>
        /// Runs on the main thread after a failed request, so the child can send it again.
        /// </summary>
        void RestoreSendRequestButton()
        {
            btnFrame.BackgroundColor = Color.FromHex(ExtensionEnums.DescriptionAttribute(HarmonyStandards.ButtonGold));
            btnFrame.IsEnabled = true;
            btnText.Text = "SEND REQUEST";
        }
        /// <summary>
        /// Runs on the thread pool through Task.Run. It creates the minor's account with the
        /// account service, registers the user with the app's backend, signs in to fill the
        /// session, and finally logs in to the app's own server; its failure branches wrap their
        /// control changes in Device.BeginInvokeOnMainThread.
        /// </summary>
        void DoRestCallOnNewThread()
        {
            // rm starts as an empty view model and is replaced by the result of RegisterNewUser
            // only when the account service call succeeds.
            var bw = new BLL.Account.Register();
            var rm = new RegisterViewModel();

            // Both values come from HandleTap; if either is empty no request is made, and the
            // button is reset by hand in the last branch below.
            if (!string.IsNullOrEmpty(parentsEmail) && !string.IsNullOrEmpty(username))
            {
                // A failed ping raises the connection popup but does not return; the account call
                // below still runs.
                if (!CommsManager.PingServer())
                {
                    CommsManager.TriggerInternetIssuePopup();
                }

                KWSAuthBll = new KwsApiManager();
                // The birth date goes in as four-digit year, month and day separated by hyphens,
                // and the password is tempPassword as stored in step 1.
                CreateMinorsAccountViewModel minorAccount = KWSAuthBll.CreateMinorsAccount(username, tempPassword, dob1.ToString("yyyy-MM-dd"), parentsEmail.Trim());
                if (minorAccount.Success)
                {
                    // Registration with the app's backend reuses the display name, user id and
                    // push setting returned by the account service, and sends the birth date in
                    // the round-trip 'O' format, which also carries the time of day.
                    rm = bw.RegisterNewUser(username, tempPassword, CrossFirebasePushNotification.Current.Token, minorAccount.DisplayName, null, dob1.ToString("O"), minorAccount.userId, true, minorAccount.PushNotificatoinsEnabled);

                    if (rm.Success)
                    {
                        // The DisplayName page is pushed first; the session fields below are
                        // written after that call returns.
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<DisplayName, CreateMinorsAccountViewModel>(minorAccount);
                        SessionHandler.Use<SessionUser>().GetStarted = false;
                        SessionHandler.Use<SessionUser>().FirstName = minorAccount.DisplayName;
                        // The session's Email holds the username, and the Login call and the
                        // backend LogInRequest below also use the username in that role.
                        SessionHandler.Use<SessionUser>().Email = username;
                        // A second sign-in to the account service supplies the user id, token,
                        // permissions and parent email; the profile call with that id and token
                        // supplies the display name and birth date.
                        var myKULoginVM = KWSAuthBll.Login(username, tempPassword);
                        var myKUserProfileVM = KWSAuthBll.GetUserProfile(myKULoginVM.userId, myKULoginVM.access_token);
                        // KidUserId holds the account service's id, while UserId, set below, holds
                        // the id returned by the app's own server.
                        SessionHandler.Use<SessionUser>().KidUserId = myKULoginVM.userId.ToString();
                        SessionHandler.Use<SessionUser>().Permissions = myKULoginVM.permissions;
                        SessionHandler.Use<SessionUser>().DisplayName = myKUserProfileVM.username;
                        SessionHandler.Use<SessionUser>().Adult = false;
                        SessionHandler.Use<SessionUser>().DOB = Convert.ToDateTime(myKUserProfileVM.dateOfBirth);
                        SessionHandler.Use<SessionUser>().Access_Token = myKULoginVM.access_token;
                        SessionHandler.Use<SessionUser>().EmailConfirmed = true;
                        SessionHandler.Use<SessionUser>().ParentEmail = myKULoginVM.parentEmail;


                        // The same username and password fill both the Email/Password pair and the
                        // Auth pair of the request.
                        var lr = new LogInRequest
                        {
                            Email = username,
                            Password = tempPassword,
                            Auth_Username = username,
                            Auth_Password = tempPassword
                        };

                        var res = CommsManager.SendAndReceive<LogInResponse, LogInRequest>(lr,240);
                        // res is used without a null check, so a missing response makes this line
                        // throw, and the exception reaches the catch in OnSendRequestTapped.
                        SessionHandler.Use<SessionUser>().UserId = res.UserId.ToString();
                        // Validation runs when the session is not marked migrated, or on iOS when
                        // SpecialIsActive is false; Wait blocks this pool thread until it ends and
                        // wraps any failure in an AggregateException.
                        if (!SessionHandler.SubscriptionSessionHelper.IsMigrated() || (DeviceInfo.Platform == DevicePlatform.iOS 
                            && !SessionHandler.SubscriptionSessionHelper.SpecialIsActive()))
                        {
                            SubscriptionHandler.ValidateSubscription(Helper.GetPaymentMethod(DeviceInfo.Platform)).Wait();
                        }
                    }
                    else
                    {
                        // Like the other failure branches, this popup is built on the main thread
                        // and the button is restored.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The button is restored before the popup, so the child can send the
                            // request again after closing it.
                            RestoreSendRequestButton();
                            // The backend's error message becomes the popup heading; the popup
                            // uses the same MessagingCenterMethod value as the other failure
                            // popup.
                            UniversalPopUpConstructor universalPopUpConstructor = new UniversalPopUpConstructor()
                            {
                                Heading = rm.ErrorMessage.ToString(),
                                Image = ExtensionEnums.DescriptionAttribute(CalibrationPopup.LogoIcon),
                                ButtonOneText = "OK",
                                MessagingCenterMethod = ExtensionEnums.DescriptionAttribute(PopupMessagingEnums.AccountMessagingCenterFunction)
                            };
                            App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(universalPopUpConstructor);
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RestoreSendRequestButton();
                        KWSAuthBll = new KwsApiManager();
                        // All error messages from the account service are joined with commas, so
                        // two messages A and B give the heading A,B.
                        var list = string.Join(",", minorAccount.ErrorMessage.ToArray());
                        UniversalPopUpConstructor universalPopUpConstructor = new UniversalPopUpConstructor()
                        {
                            Heading = list.ToString(),
                            Image = ExtensionEnums.DescriptionAttribute(UserAccountImages.SignInIcon),
                            ButtonOneText = "OK",
                            MessagingCenterMethod = ExtensionEnums.DescriptionAttribute(PopupMessagingEnums.AccountMessagingCenterFunction)
                        };
                        App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(universalPopUpConstructor);
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs only when username or parentsEmail is empty; the button is reset with a
                    // literal hex colour rather than through RestoreSendRequestButton, then an
                    // alert is shown.
                    btnFrame.BackgroundColor = Color.FromHex("#FDA739");
                    btnFrame.IsEnabled = true;
                    btnText.Text = "SEND REQUEST";

                    DisplayAlert("Error", "Username/Email is incorrect.", "Okay");
                });
            }
        }
    }
}
