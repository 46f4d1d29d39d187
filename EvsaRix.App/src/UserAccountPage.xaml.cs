/*
 * An account-editing page whose whole layout is built in code. The constructor first runs
 * DevicePaddingCheck, then ConstructNavBar, ConstructMainSection and ConstructFooter, which put a
 * top bar, a scrolling form grid and a footer into ContentWrapper. After that it fills the fields
 * from Account and the session user. The Adult flag, read once when the page is created, decides
 * which form rows exist and which fields can be edited. Focus handlers on the entries hide the
 * footer and enable the save button, and btnSaveTapped sends the field texts to Account.UpdateInfo
 * and marks failing fields in red. Popups report back through MessagingCenter subscriptions that
 * remove themselves after one reply.
 */
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Models.Session;
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using EvsaRix.App.CustomControls.UIHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using EvsaRix.LocalDB;
using Xamarin.Essentials;
using EvsaRix.BLL.Account;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAccountPage : ContentPage
    {
        /// <summary>
        /// Field controls built in ConstructMainSection; the constructor reads and restyles them
        /// only after that method has run.
        /// </summary>
        CustomControls.CustomTextBox edtUserName;
        /// <summary>
        /// The first-name entry. The constructor fills it from the account view model. For a minor
        /// it is then overwritten with a mask and disabled. OnTextChanged rejects any
        /// non-alphabetical input typed into it.
        /// </summary>
        CustomControls.CustomTextBox edtFirstName;
        CustomControls.CustomTextBox edtLastName;
        /// <summary>
        /// A CustomLabelMedium, not a CustomTextBox like the name fields. Its text changes only
        /// when the calendar popup closes (dateOfBirthTapped) or when the constructor trims the
        /// stored birthdate. btnSaveTapped sends whatever text it shows, both as the birthdate and
        /// to the minor check.
        /// </summary>
        CustomControls.CustomLabelMedium edtDateOfBirth;
        /// <summary>
        /// Also a CustomLabelMedium. Its Text is what btnSaveTapped sends as the email. For an
        /// adult it is taken from the account view model, and for a minor from the session user.
        /// </summary>
        CustomControls.CustomLabelMedium edtEmail;
        /// <summary>
        /// Starts out holding a star mask set in the constructor. PasswordEntryFocused clears that
        /// mask on the first focus only, and IndicateError turns the entry red when the update
        /// reports a password error.
        /// </summary>
        CustomControls.CustomTextBox edtPassword;
        /// <summary>
        /// lblSaveChanges sits inside btnFrame. It turns white when the button is enabled and black
        /// when it is disabled again. lblSubscription is recoloured black on grey for a minor who
        /// lacks the subscription permission.
        /// </summary>
        CustomControls.CustomLabelMedium lblSaveChanges, lblSubscription;
        /// <summary>
        /// slLabels holds the footer's Manage Subscriptions and Sign Out links, and slButton holds
        /// the save label. TextBoxFocused hides both, and TextBoxUnfocused shows them again.
        /// </summary>
        StackLayout signOutStack, slLabels, slButton;
        /// <summary>
        /// footerGrid is the whole footer, including the save button, and is hidden while any text
        /// field has focus. mainGrid is the form grid, whose row count depends on Adult.
        /// </summary>
        Grid footerGrid, mainGrid;
        CustomControls.CustomLabelMedium lblUsername, lblFirstname, lblLastname, lblDateOfBirth, lblEmail, lblPassword, lblTerms, lblConnector, lblPolicy;
        FeedbackConstructor feedbackConstructor = new FeedbackConstructor();
        Image imgEditAccount;
        /// <summary>
        /// The coloured frames around each field. A white background marks a field the user can
        /// edit, and the light grey background marks one that is locked.
        /// </summary>
        Frame FNameFrame, UNameFrame, LNameFrame, DobFrame, EmailFrame, PasswordFrame, SubscriptionFrame;
        /// <summary>
        /// img_account_profile is assigned twice in ConstructMainSection: first for the username
        /// row, then for the first-name row. Afterwards it refers to the first-name icon, which
        /// FirstNameInputFocus, FirstNameInputUnFocused and IndicateError change.
        /// img_account_profile_pic is the last-name icon.
        /// </summary>
        Image img_account_profile, img_account_profile_pic, img_dob_1, img_account_email, img_password;
        /// <summary>
        /// The save button. It is created disabled in ConstructFooter, and its tap runs
        /// btnSaveTapped.
        /// </summary>
        Frame btnFrame;
        CustomControls.CustomLabelMedium lblSignOut;
        /// <summary>
        /// Read once, when the page is created, before the constructor body runs. Every layout
        /// branch below keys off this value, so a change to the session user's age status shows
        /// only on a newly created page.
        /// </summary>
        bool Adult = SessionHandler.Use<SessionUser>().Adult;

        // Required for the on entry textbox method.
        int countEntry = 1;


        /// <summary>
        /// Builds the page in a fixed order. The nav bar first, then the main section, then the
        /// footer, so that ContentWrapper stacks them top to bottom. All three must run before the
        /// account data is loaded, because the code below writes to controls they create (btnFrame
        /// comes from ConstructFooter, EmailFrame from ConstructMainSection).
        /// </summary>
        public UserAccountPage()
        {
            // Creates the controls declared in XAML (ContentWrapper, GridWrapper, innerWrapper).
            // Every Construct method below uses them, so this call has to come first.
            InitializeComponent();

            // Sets ContentWrapper's top padding for the platform before any child is added.
            DevicePaddingCheck();
            ConstructNavBar();
            ConstructMainSection();
            ConstructFooter();


            // Without account data, or with no email, the page cannot be filled. The session is
            // cleared and the constructor stops here, so the rest of the setup never runs for that
            // instance.
            var accountViewModel = new Account().GetAccountInfo();

            if (accountViewModel == null || string.IsNullOrEmpty(accountViewModel.Email))
            {
                // LogOutAndClearSession schedules its pop to root on the main thread, so the pop
                // runs after this constructor has returned. The partly filled page is still
                // returned to whoever created it.
                LogOutAndClearSession();
                return;
            }

            // Names come from the account view model. For a minor the first name is replaced a few
            // lines down.
            edtFirstName.Text = accountViewModel.FirstName;
            edtLastName.Text = accountViewModel.LastName;
            // The username is always the session's DisplayName, never a value from the account
            // view model.
            edtUserName.Text = SessionHandler.Use<SessionUser>().DisplayName;
            // For a minor, every field but email is greyed and disabled. Email is editable, and
            // the save button is shown, only when the session holds the EditParentProfile
            // permission.
            if (!Adult)
            {
                // Each permission in the session is compared, as an exact string, with the
                // description text of EditParentProfile. Any single match is enough.
                if (SessionHandler.Use<SessionUser>().Permissions.Any(f => f == Permission.EditParentProfile.DescriptionAttribute()))
                {
                    // In both minor branches the email shown comes from the session user. In the
                    // adult branch it comes from the account view model.
                    edtEmail.Text = SessionHandler.Use<SessionUser>().Email;
                    // Turns the email label on and gives its frame the green editable colour. The
                    // frame itself keeps the IsEnabled = false it was given in
                    // ConstructMainSection.
                    edtEmail.IsEnabled = true;
                    EmailFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()); 
                    // Makes the save button visible in its dark green colour. Its IsEnabled, set
                    // false in ConstructFooter, is not changed here.
                    btnFrame.IsVisible = true;
                    btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreenDark.DescriptionAttribute());


                }
                else
                {
                    edtEmail.Text = SessionHandler.Use<SessionUser>().Email;
                    edtEmail.IsEnabled = false;
                    EmailFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
                    // Without the permission the save button is hidden entirely and left grey.
                    btnFrame.IsVisible = false;
                    btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
                }
                // Locks every personal field for a minor. The frames turn grey and the entries are
                // disabled, so focus handlers that would unlock the save button are not reached
                // through these fields.
                FNameFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
                edtFirstName.IsEnabled = false;
                edtFirstName.BackgroundColor = Color.Transparent;
                // The real first name of a minor is replaced by a mask and never displayed.
                edtFirstName.Text = "*******";
                edtFirstName.BackgroundColor = Color.Transparent;
                edtUserName.IsEnabled = false;
                edtUserName.BackgroundColor = Color.Transparent;
                UNameFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
                edtDateOfBirth.IsEnabled = false;
                DobFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());  
                // Both the password frame and the entry inside it are disabled. A disabled entry
                // does not take focus, so the star mask set below is not cleared for a minor.
                PasswordFrame.IsEnabled = false;
                PasswordFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
                edtPassword.IsEnabled = false;
                edtPassword.BackgroundColor = Color.Transparent;
                // Black text on the birthdate label. The label is still created and styled even
                // though no birthdate row is added for a minor.
                edtDateOfBirth.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());


            }
            else edtEmail.Text = accountViewModel.Email;
            // Placeholder stars only. PasswordEntryFocused clears them on first focus so they are
            // not sent as the new password.
            edtPassword.Text = "**********";
            try
            {
                // Keeps only the text before the first space, e.g. "5/14/2008 12:00:00 AM" becomes
                // "5/14/2008". With no space, IndexOf gives -1 and Remove throws, and a null value
                // throws too. Either way the error is logged and the label keeps its default "Date
                // of Birth" text.
                edtDateOfBirth.Text = accountViewModel.DateOfBirth.Remove(accountViewModel.DateOfBirth.IndexOf(" "),
                    accountViewModel.DateOfBirth.Length - accountViewModel.DateOfBirth.IndexOf(" "));
            }
            catch (Exception ex)
            {
                // Reports the exception to App Center Crashes as a handled error. The constructor
                // then carries on with the rest of the setup.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // Hooked up after the initial text is assigned, so loading the stored names does not
            // go through the alphabetical check.
            assignOnTextChangedMethods();

            // Hides the platform navigation bar, because ConstructNavBar draws the page's own top
            // bar with a back arrow.
            NavigationPage.SetHasNavigationBar(this, false);
            // Green page background, the same colour as the field highlight and the layered lines
            // in GridWrapper.
            this.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute());
        }

        /// <summary>
        /// Removes GridWrapper from the XAML tree so that the top bar can be added above it.
        /// ConstructMainSection re-adds GridWrapper after the bar, which keeps the order bar,
        /// content, footer.
        /// </summary>
        void ConstructNavBar()
        {

            ContentWrapper.Children.Remove(GridWrapper);

            // The top bar has one 200 px row and three star columns split 10:80:10. On a
            // 400-unit-wide screen that gives columns of 40, 320 and 40 units.
            var topGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, RowSpacing = 0, Margin = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Transparent };

            // ConvertPxToDip turns the design's pixel size into device-independent units, so the
            // 200 px row keeps its proportion across screen densities.
            topGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(200) });


            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });



            var lblHeading = new CustomControls.CustomLabelMedium()
            {
                Text = "Edit Account",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // A transparent box with negative margins widens the tap area around the small back
            // arrow. It shares one recognizer with the arrow image.
            BoxView invisibleBoxBack = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -20),
                BackgroundColor = Color.Transparent
            };
            TapGestureRecognizer backButtonTapGestureRecognizer = new TapGestureRecognizer();
            backButtonTapGestureRecognizer.Tapped +=  (s, e) => lblBackTapped(s, e);
            invisibleBoxBack.GestureRecognizers.Add(backButtonTapGestureRecognizer);

            // The enlarged hit box goes in column 0, the same cell as the arrow image added
            // further down.
            topGrid.Children.Add(invisibleBoxBack,0,0);

            // The back arrow is a 30 px square aligned to the top and to the right edge of column
            // 0. That places it next to the centre column.
            var imgBackButton = new Image { Source = UniversalImages.Back.DescriptionAttribute() };
            imgBackButton.HeightRequest = UIHelper.ConvertPxToDip(30);
            imgBackButton.WidthRequest = UIHelper.ConvertPxToDip(30);
            imgBackButton.VerticalOptions = LayoutOptions.Start;
            imgBackButton.HorizontalOptions = LayoutOptions.End;
            imgBackButton.Margin = new Thickness(0, 0, 0, 0);
            

            // The header image is 180 px square in the centre column. It is stored in a field,
            // unlike the arrow, which is a local.
            imgEditAccount = new Image { Source = UserAccountImages.EditAccount.DescriptionAttribute() };
            imgEditAccount.HeightRequest = UIHelper.ConvertPxToDip(180);
            imgEditAccount.WidthRequest = UIHelper.ConvertPxToDip(180);
            imgEditAccount.VerticalOptions = LayoutOptions.Start;
            imgEditAccount.Margin = new Thickness(0, 0, 0, 0);

            // The same recognizer is attached to both the hit box and the image, so a tap on
            // either one goes back.
            imgBackButton.GestureRecognizers.Add(backButtonTapGestureRecognizer);

            // Arrow and hit box share cell (0,0). The header image takes column 1 of the same row.
            topGrid.Children.Add(imgBackButton, 0, 0);
            topGrid.Children.Add(imgEditAccount, 1, 0);

            // With GridWrapper removed earlier, the top bar becomes ContentWrapper's first child.
            ContentWrapper.Children.Add(topGrid);


        }
        /// <summary>
        /// Re-adds GridWrapper, which ConstructNavBar removed, so that it sits under the top bar.
        /// </summary>
        void ConstructMainSection()
        {
            ContentWrapper.Children.Add(GridWrapper);

            // The form grid fills the scroll view. Every field is placed in its middle column.
            mainGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };


            // Each pass adds three rows: label (40 px), field (90 px), spacer (5 px). An adult
            // gets 5 passes, rows 0–14, for first name, last name, birthdate, email and password.
            // A minor gets 3 passes, rows 0–8, for username, email and password.
            int gridSpacing;
            if(Adult==false)
            {
                gridSpacing = 3;
            }
            else
            {
                gridSpacing = 5;
            }
            for (int i = 0; i < gridSpacing; i++)
            {
                // On pass i the rows are i*3 (label), i*3+1 (field) and i*3+2 (spacer). For
                // example, pass 2 gives rows 6, 7 and 8, which is why an adult's birthdate label
                // and frame go to rows 6 and 7.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(5) });
            }

            // Four more rows follow the repeated block. For an adult these are rows 15–18: the
            // subscription button at 16 and the terms links at 18. For a minor they are rows 9–12:
            // subscription at 10 and terms at 12. The hard-coded row indexes below depend on these
            // counts.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            // After the 90 px subscription row come a 35 px gap row and a 90 px row that holds the
            // terms and privacy links.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(35) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            // Same 10:80:10 star split as the top bar, so the form lines up under the header
            // image.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // All field labels share this look: grey, bold, left-aligned and scaled from 12.
            lblUsername = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = "Username",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,0,0,0)
            };

            // The username frame starts grey, because its entry is created disabled and no code
            // path enables it.
            UNameFrame = new Frame
                {HasShadow = false, Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                    BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute()),
                    HeightRequest = UIHelper.ConvertPxToDip(90), WidthRequest = UIHelper.ConvertPxToDip(560),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                    BorderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                    HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand
            };

            var innerGridUsername = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridUsername.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The inner grid splits 64.33:10.33, giving about 86% of the frame's width to the
            // entry and 14% to the icon.
            innerGridUsername.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            innerGridUsername.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

         
            // Disabled from creation for every user. For an adult the username row is never added
            // to the grid.
            edtUserName = new CustomControls.CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "Username",
                PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute()),
                IsEnabled = false
                
            };
            edtUserName.Focused += (s, e) => TextBoxFocused(s, e);
            edtUserName.Unfocused += (s, e) => TextBoxUnfocused(s, e);

            img_account_profile = new Image
            {
                Source = TextBoxIcons.Profile.DescriptionAttribute(),
                WidthRequest= UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };
            // The entry goes in the left column and the profile icon in the right column of the
            // frame's inner grid.
            innerGridUsername.Children.Add(edtUserName, 0, 0);
            innerGridUsername.Children.Add(img_account_profile, 1, 0);

            UNameFrame.Content = innerGridUsername;

            // Only minors see the username row. Adults see first and last name in its place.
            if(Adult==false)
            {
                //Hack for iOS. BackgroundColor = Transparent is not working on iOS.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    // On iOS a transparent background does not take effect, so the disabled entry
                    // is dimmed with opacity instead.
                    edtUserName.Opacity = .25;
                }
                mainGrid.Children.Add(lblUsername, 1, 0);
                mainGrid.Children.Add(UNameFrame, 1, 1);
            }

            lblFirstname = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = "First Name",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // A white frame marks the first name as editable for an adult. The constructor greys
            // it for a minor.
            FNameFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.White,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var innerGridFname = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridFname.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            innerGridFname.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            innerGridFname.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

         
            edtFirstName = new CustomControls.CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "First Name",
                PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            // Two handlers are attached to each event and run in the order they were added. First
            // the icon and text colour change, then TextBoxFocused or TextBoxUnfocused toggles the
            // footer.
            edtFirstName.Focused += (s, e) => FirstNameInputFocus(s, e);
            edtFirstName.Unfocused += (s, e) => FirstNameInputUnFocused(s, e);
            edtFirstName.Focused += (s, e) => TextBoxFocused(s, e);
            edtFirstName.Unfocused += (s, e) => TextBoxUnfocused(s, e);
            
            
               

            // Reassigns img_account_profile. From here on the field points to the first-name icon,
            // not the username icon.
            img_account_profile = new Image
            {
                Source = TextBoxIcons.Profile.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

           
            innerGridFname.Children.Add(edtFirstName, 0, 0);
            innerGridFname.Children.Add(img_account_profile, 1, 0);
            FNameFrame.Content = innerGridFname;
            // Rows 0/1 are shared with the minor-only username row; only one of the two is ever
            // added.
            if(Adult==true)
            {
                // An adult's first name uses rows 0/1, the first pass of the row block.
                mainGrid.Children.Add(lblFirstname, 1, 0);
                mainGrid.Children.Add(FNameFrame, 1, 1);
            }
          

            lblLastname = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = "Last Name",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            LNameFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.White,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var innerGridLname = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridLname.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            innerGridLname.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            innerGridLname.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

                     
            edtLastName = new CustomControls.CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "Last Name",
                PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            edtLastName.Focused += (s, e) => LastNameInputFocus(s, e);
            edtLastName.Unfocused += (s, e) => LastNameInputUnFocused(s, e);
            edtLastName.Focused += (s, e) => TextBoxFocused(s, e);
            edtLastName.Unfocused += (s, e) => TextBoxUnfocused(s, e);


            // The last name uses its own icon field, so its focus and error states can change
            // independently of the first name.
            img_account_profile_pic = new Image
            {
                Source = TextBoxIcons.Profile.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

            innerGridLname.Children.Add(edtLastName, 0, 0);
            innerGridLname.Children.Add(img_account_profile_pic, 1, 0);
            LNameFrame.Content = innerGridLname;
            if (Adult == true)
            {
                // Rows 3/4 come from the second pass of the row block.
                mainGrid.Children.Add(lblLastname, 1, 3);
                mainGrid.Children.Add(LNameFrame, 1, 4);
            }

            lblDateOfBirth = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = "Birthdate",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The birthdate frame starts disabled and grey, because the birthdate is chosen
            // through the calendar popup rather than typed.
            DobFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var innerGridDob = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridDob.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            innerGridDob.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            innerGridDob.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

         

            // The default text "Date of Birth" stays in place when the constructor cannot trim the
            // stored birthdate.
            edtDateOfBirth = new CustomControls.CustomLabelMedium()
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Text = "Date of Birth",
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            edtDateOfBirth.Focused += (s, e) => DobInputFocus(s, e);
            edtDateOfBirth.Unfocused += (s, e) => DobInputUnFocused(s, e);

            img_dob_1 = new Image
            {
                Source = TextBoxIcons.Calendar.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

            // Tapping the birthdate frame runs dateOfBirthTapped, which opens the calendar popup.
            TapGestureRecognizer dateOfBirthTap = new TapGestureRecognizer();
            dateOfBirthTap.Tapped += (s, e) =>dateOfBirthTapped(s, e);
            DobFrame.GestureRecognizers.Add(dateOfBirthTap);

            innerGridDob.Children.Add(edtDateOfBirth, 0, 0);
            innerGridDob.Children.Add(img_dob_1, 1, 0);
            DobFrame.Content = innerGridDob;
            if (Adult==true)
            {
                // Adult only. A minor has no birthdate row, although its controls are still
                // created and restyled in the constructor.
                mainGrid.Children.Add(lblDateOfBirth, 1, 6);
                mainGrid.Children.Add(DobFrame, 1, 7);
            }
           

            lblEmail = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = "Email Address",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The email frame starts disabled and grey. Only the constructor's EditParentProfile
            // branch turns it green.
            EmailFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsEnabled= false
            };

            var innerGridEmail = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridEmail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            innerGridEmail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            innerGridEmail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

         
            // TailTruncation cuts a long address with an ellipsis rather than wrapping it past the
            // 90 px frame.
            edtEmail = new CustomControls.CustomLabelMedium()
            {
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                IsEnabled = false,
                LineBreakMode = LineBreakMode.TailTruncation
                
            };
          
            img_account_email = new Image
            {
                Source = TextBoxIcons.Email.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

            innerGridEmail.Children.Add(edtEmail, 0, 0);
            innerGridEmail.Children.Add(img_account_email, 1, 0);
            EmailFrame.Content = innerGridEmail;

            if (Adult==false)
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    edtEmail.Opacity = .25;
                }
                // A minor's email takes the slot an adult uses for last name (rows 3/4). An
                // adult's takes rows 9/10.
                mainGrid.Children.Add(lblEmail, 1, 3);
                mainGrid.Children.Add(EmailFrame, 1, 4);
            }
            else
            {
                // An adult's email takes rows 9/10, the fourth pass (i = 3) of the row block.
                mainGrid.Children.Add(lblEmail, 1, 9);
                mainGrid.Children.Add(EmailFrame, 1, 10);
            }

            lblPassword = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = "Password",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The password frame is white, marking it as editable for an adult. For a minor the
            // constructor greys and disables it.
            PasswordFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                BackgroundColor = Color.White,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var innerGridPassword = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridPassword.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            innerGridPassword.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            innerGridPassword.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

         
            // IsPassword hides the characters. The "Change Password" placeholder shows only after
            // PasswordEntryFocused empties the mask text.
            edtPassword = new CustomControls.CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "Change Password",
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center,
                IsPassword = true,
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            edtPassword.Focused += (s, e) => PasswordEntryFocused(s, e);
            edtPassword.Unfocused += (s, e) => PasswordEntryUnfocused(s, e);
            edtPassword.Focused += (s, e) => TextBoxFocused(s, e);
            edtPassword.Unfocused += (s, e) => TextBoxUnfocused(s, e);
            // The eye icon starts with the Show image. PasswordEntryFocused and
            // PasswordEntryUnfocused both set it back to that same image.
            img_password = new Image
            {
                Source = UserAccountImages.Show.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

            innerGridPassword.Children.Add(edtPassword, 0, 0);
            innerGridPassword.Children.Add(img_password, 1, 0);
            PasswordFrame.Content = innerGridPassword;
            if (Adult==false)
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    edtPassword.Opacity = .25;
                }
                // Rows 6/7 for a minor, 12/13 for an adult. See the row arithmetic above.
                mainGrid.Children.Add(lblPassword, 1, 6);
                mainGrid.Children.Add(PasswordFrame, 1, 7);

            }
            else
            {
                // An adult's password takes rows 12/13, the fifth and last pass of the row block.
                mainGrid.Children.Add(lblPassword, 1, 12);
                mainGrid.Children.Add(PasswordFrame, 1, 13);
            }

            // The subscription frame is grey with white text by default. It becomes light grey
            // with black text when a minor lacks the permission.
            SubscriptionFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(UIHelper.ConvertPxToDip(48), 0, UIHelper.ConvertPxToDip(48), 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var innerGridSubscriptions = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            innerGridSubscriptions.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            innerGridSubscriptions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
           
            lblSubscription = new CustomControls.CustomLabelMedium()
            {
                Text = "Subscription",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };

            innerGridSubscriptions.Children.Add(lblSubscription);
            
            SubscriptionFrame.Content = innerGridSubscriptions;

            // The recognizer is attached before its Tapped handler. That is fine, because taps can
            // only come after construction has finished.
            TapGestureRecognizer subsTap = new TapGestureRecognizer();
            SubscriptionFrame.GestureRecognizers.Add(subsTap);


            // Decided once at build time and captured by the tap lambda. A permission granted
            // while the page is open does not unlock the button until the page is rebuilt.
            bool restrictAccess = false;
            // Reads the session again rather than the Adult field. Both read the same session user
            // during construction. An adult is never restricted.
            if(SessionHandler.Use<SessionUser>().Adult==false)
            {
                // An exact string check against the description of ManageSubscriptions. A minor
                // without that entry gets the greyed button and the reminder popup.
                if (!SessionHandler.Use<SessionUser>().Permissions.Contains(Permission.ManageSubscriptions.DescriptionAttribute()))
                {
                    SubscriptionFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
                    lblSubscription.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
                    restrictAccess = true;
                }
                
            }

            subsTap.Tapped += (s, e) => btnSubscriptionTapped(s, e, restrictAccess);

            if(Adult==false)
            {
                mainGrid.Children.Add(SubscriptionFrame, 1, 10);
            }
            else
            {
                mainGrid.Children.Add(SubscriptionFrame, 1, 16);
            }

            // The terms row is three stacks laid side by side: "Terms of Use", the word " and ",
            // then "Privacy Policy".
            var slKws = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Spacing = 0 };
            FormattedString formattedSting = new FormattedString();
            // The span's size comes from int.Parse on the Medium entry's description text. Text
            // that is not a plain integer would throw here and stop the page from being built.
            formattedSting.Spans.Add(new Span
            {
                Text = "Terms of Use",
                FontFamily = HarmonyFontStandards.RobotoBlack.DescriptionAttribute(),
                TextDecorations =  TextDecorations.Underline,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute()))
            });

            lblTerms = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                FormattedText = formattedSting,
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute())),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // A tap on the underlined "Terms of Use" text opens the terms page. The recognizer is
            // reused by one of the enlarged tap boxes below.
            TapGestureRecognizer lblTermsTapped = new TapGestureRecognizer();
            lblTermsTapped.Tapped += (s, e) => OnTermsLinkTapped(s, e);
            lblTerms.GestureRecognizers.Add(lblTermsTapped);

            slKws.Children.Add(lblTerms);
            var slConnector = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Spacing = 0 };
            lblConnector = new CustomControls.CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                Text = " and ",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center
               ,Margin = new Thickness(0, 0, 0, 0)
            };
            slConnector.Children.Add(lblConnector);

            var slPolicy = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Spacing = 0};
            FormattedString fs = new FormattedString();
            fs.Spans.Add(new Span
            {
                Text = "Privacy Policy",
                FontFamily = HarmonyFontStandards.RobotoBlack.DescriptionAttribute(),
                TextDecorations =  TextDecorations.Underline,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute()))
            });

            lblPolicy = new CustomControls.CustomLabelMedium()
            {

                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                FormattedText = fs,
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute())),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
                

               
            };
            TapGestureRecognizer lblPolicyTapped = new TapGestureRecognizer();
            lblPolicyTapped.Tapped += (s, e) => OnPrivacyLinkTapped(s, e);
            lblPolicy.GestureRecognizers.Add(lblPolicyTapped);
            slPolicy.Children.Add(lblPolicy);


            // One horizontal stack centred in the column holds both links and the connector, so
            // they read as a single line.
            var slTerms = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Spacing = 0 };

           
            

            // Transparent boxes shifted 200 units left and right of the centred links. They
            // enlarge the tap targets by reusing the same recognizers as the "Terms of Use" and
            // "Privacy Policy" labels.
            BoxView invisibleBoxPGP = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 100,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(-200, 0, 0, 0)
            };

            // The mirror of the left box: shifted 200 units to the right, and tied to the privacy
            // link.
            BoxView invisibleBoxPGM = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 100,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, -200, 0)
            };
            invisibleBoxPGP.GestureRecognizers.Add(lblTermsTapped);
            invisibleBoxPGM.GestureRecognizers.Add(lblPolicyTapped);


            slTerms.Children.Add(slKws);
            slTerms.Children.Add(slConnector);
            slTerms.Children.Add(slPolicy);
            if(Adult==false)
            {
                // The stack and both boxes share one cell. Later children are drawn on top, so the
                // boxes lie over the links, but they carry the same recognizers and a tap still
                // opens the right page.
                mainGrid.Children.Add(slTerms, 1, 12);
                mainGrid.Children.Add(invisibleBoxPGP, 1, 12);
                mainGrid.Children.Add(invisibleBoxPGM, 1, 12);
            }
            else
            {
                mainGrid.Children.Add(slTerms, 1, 18);
                mainGrid.Children.Add(invisibleBoxPGP, 1, 18);
                mainGrid.Children.Add(invisibleBoxPGM, 1, 18);
            }

            //========================================================================================================================================================
            //  INNER WRAPPER
            //========================================================================================================================================================

            var innerScrollView = new ScrollView();
            
            // Only the form grid scrolls. The top bar and the footer are separate children of
            // ContentWrapper, so they stay in place while the fields scroll.
            innerScrollView.Content = mainGrid;
            innerWrapper.Children.Add(innerScrollView);

        }
        /// <summary>
        /// Builds the save button and the footer links, then draws the layered shadow lines in
        /// GridWrapper.
        /// </summary>
        void ConstructFooter()
        {
           
            // The footer is pushed to the bottom by EndAndExpand. Its rows are 10, 95, 20, 80 and
            // 40 px: a spacer, the button, a gap, the links, and a bottom margin.
            footerGrid = new Grid { VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, BackgroundColor = Color.Transparent };
           

             footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
             footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
             footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
             footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
             footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });

            // Same 10:80:10 column split as the form, so the button lines up with the fields
            // above.
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            // Starts disabled and grey. TextBoxFocused enables it, and the constructor shows it
            // for minors who hold EditParentProfile.
            btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
                IsEnabled = false

            };

            // A tap on the save frame calls btnSaveTapped, which disables the button again before
            // sending the update.
            TapGestureRecognizer btnSaveCLick = new TapGestureRecognizer();
            btnSaveCLick.Tapped += (s, e) => btnSaveTapped(s, e);
            btnFrame.GestureRecognizers.Add(btnSaveCLick);


            BoxView bv = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(4),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv1 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(5),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv2 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(6),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv3 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(7),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv4 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(8),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv5 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(9),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv6 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            BoxView bv7 = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(11),
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            // The bottom set mirrors the top set: 4 to 11 px tall, bottom-aligned and lowered 2
            // units.
            BoxView bottomLineBlack = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(4),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackFifth = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(5),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackSixth = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(6),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackSeventh = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(7),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackEighth = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(8),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackNinth = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(9),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackTenth = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };
            BoxView bottomLineBlackEleventh = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(11),
                Margin = new Thickness(0, 0, 0, -2),
                VerticalOptions = LayoutOptions.End
            };

            
            // This stack only centres the "Save Changes" label inside the button frame.
            slButton = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            
            lblSaveChanges = new CustomControls.CustomLabelMedium()
            {
                Text = "Save Changes",
                TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };
            slButton.Children.Add(lblSaveChanges);
            btnFrame.Content = slButton;

            // A horizontal row: Manage Subscriptions on the left and Sign Out on the right.
            slLabels = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0)
                
            };

            // StartAndExpand makes this stack take the spare width, which pushes the sign-out
            // stack to the right end of the row.
            StackLayout subOpenStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };




            FormattedString manageSubs = new FormattedString();
            manageSubs.Spans.Add(new Span
            {
                Text = "Manage Subscriptions",
                FontFamily = HarmonyFontStandards.RobotoBlack.DescriptionAttribute(),
                TextDecorations = TextDecorations.Underline,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute()))
            });


            CustomControls.CustomLabelMedium lblAdsOpen = new CustomControls.CustomLabelMedium()
            {
                FormattedText = manageSubs,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute()))

            };


            signOutStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0,0,0,0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            FormattedString signOut = new FormattedString();
            signOut.Spans.Add(new Span
            {
                Text = "Sign Out",
                FontFamily = HarmonyFontStandards.RobotoBlack.DescriptionAttribute(),
                TextDecorations = TextDecorations.Underline,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),

                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute()))
            });
            lblSignOut = new CustomControls.CustomLabelMedium()
            {
                FormattedText = signOut,
                TextColor = Color.FromHex(HarmonyStandards.ColorGray.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Medium.DescriptionAttribute()))


            };

            // A separate local from the subsTap in ConstructMainSection. This one opens the
            // store's subscription page, not the in-app subscription screen.
            TapGestureRecognizer subsTap = new TapGestureRecognizer();
            subsTap.Tapped += (s, e) => OnSubsTapped(s, e);

            // One recognizer serves both the label and its stack, so a tap anywhere in the stack's
            // area opens the store page.
            lblAdsOpen.GestureRecognizers.Add(subsTap);
            subOpenStack.GestureRecognizers.Add(subsTap);

            subOpenStack.Children.Add(lblAdsOpen);


            TapGestureRecognizer signOutTap = new TapGestureRecognizer();
            signOutTap.Tapped += (s, e) => OnLogOutTapped(s, e);

            // The same pattern as Manage Subscriptions: the label and its stack share one sign-out
            // recognizer.
            lblSignOut.GestureRecognizers.Add(signOutTap);
            signOutStack.GestureRecognizers.Add(signOutTap);

            signOutStack.Children.Add(lblSignOut);

            slLabels.Children.Add(subOpenStack);
            slLabels.Children.Add(signOutStack);
            

            // Placed in column 1, row 3 (left 1, right 2, top 3, bottom 4), that is, in the 80 px
            // row under the button row.
            footerGrid.Children.Add(slLabels, 1, 2, 3, 4);
            // The save button goes in column 1, row 1, the 95 px row near the top of the footer.
            footerGrid.Children.Add(btnFrame, 1, 1);

            // The footer becomes ContentWrapper's last child, under GridWrapper.
            ContentWrapper.Children.Add(footerGrid);
          
            //Line Stacking================================================================================================================================
            GridWrapper.Children.Add(bv7, 0, 0);
            // Every line starts at column 0 and spans three columns. The tallest line, bv7, is
            // added first, so the shorter lines are drawn on top of it.
            Grid.SetColumnSpan(bv7, 3);
            GridWrapper.Children.Add(bv6, 0, 0);
            Grid.SetColumnSpan(bv6, 3);
            GridWrapper.Children.Add(bv5, 0, 0);
            Grid.SetColumnSpan(bv5, 3);
            GridWrapper.Children.Add(bv4, 0, 0);
            Grid.SetColumnSpan(bv4, 3);
            GridWrapper.Children.Add(bv3, 0, 0);
            Grid.SetColumnSpan(bv3, 3);
            GridWrapper.Children.Add(bv2, 0, 0);
            Grid.SetColumnSpan(bv2, 3);
            GridWrapper.Children.Add(bv1, 0, 0);
            Grid.SetColumnSpan(bv1, 3);
            GridWrapper.Children.Add(bv, 0, 0);
            Grid.SetColumnSpan(bv, 3);
            // The lines fade over 250 ms to opacities from 0.27 for the shortest down to 0.2 for
            // the tallest. In the top 4 px all eight translucent lines overlap, between 4 and 5 px
            // seven do, and so on, so the green thins out away from the edge. The FadeTo tasks are
            // not awaited, so all fades start together.
            bv.FadeTo(.27d, 250, Easing.SinOut);
            bv1.FadeTo(.26d, 250, Easing.SinOut);
            bv2.FadeTo(.25d, 250, Easing.SinOut);
            bv3.FadeTo(.24d, 250, Easing.SinOut);
            bv4.FadeTo(.23d, 250, Easing.SinOut);
            bv5.FadeTo(.22d, 250, Easing.SinOut);
            bv6.FadeTo(.21d, 250, Easing.SinOut);
            bv7.FadeTo(.2d, 250, Easing.SinOut);
            // The bottom lines are layered the same way, tallest first. The fades below mirror the
            // top ones, giving a gradient at the bottom edge.
            GridWrapper.Children.Add(bottomLineBlackEleventh, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackEleventh, 3);
            GridWrapper.Children.Add(bottomLineBlackTenth, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackTenth, 3);
            GridWrapper.Children.Add(bottomLineBlackNinth, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackNinth, 3);
            GridWrapper.Children.Add(bottomLineBlackEighth, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackEighth, 3);
            GridWrapper.Children.Add(bottomLineBlackSeventh, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackSeventh, 3);
            GridWrapper.Children.Add(bottomLineBlackSixth, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackSixth, 3);
            GridWrapper.Children.Add(bottomLineBlackFifth, 0, 0);
            Grid.SetColumnSpan(bottomLineBlackFifth, 3);
            GridWrapper.Children.Add(bottomLineBlack, 0, 0);
            Grid.SetColumnSpan(bottomLineBlack, 3);
            bottomLineBlack.FadeTo(.27d, 250, Easing.SinOut);
            bottomLineBlackFifth.FadeTo(.26d, 250, Easing.SinOut);
            bottomLineBlackSixth.FadeTo(.25d, 250, Easing.SinOut);
            bottomLineBlackSeventh.FadeTo(.24d, 250, Easing.SinOut);
            bottomLineBlackEighth.FadeTo(.23d, 250, Easing.SinOut);
            bottomLineBlackNinth.FadeTo(.22d, 250, Easing.SinOut);
            bottomLineBlackTenth.FadeTo(.21d, 250, Easing.SinOut);
            bottomLineBlackEleventh.FadeTo(.2d, 250, Easing.SinOut);


        }



        protected override void OnAppearing()
        {
             base.OnAppearing();
        }

        //Update some of the textbox colors when the textbox focused is focused
        public void TextBoxFocused(object sender, EventArgs e)
        {
            // Enables and colours the save button while hiding the whole footer, which contains
            // it. The button becomes usable once TextBoxUnfocused shows the footer again.
            btnFrame.IsEnabled = true;
            slLabels.IsVisible = false;
            slButton.IsVisible = false;
            footerGrid.IsVisible = false;
            // The form area goes transparent while editing. TextBoxUnfocused restores the green.
            innerWrapper.BackgroundColor = Color.Transparent;
            btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreenDark.DescriptionAttribute());
            lblSaveChanges.TextColor = Color.White;
        }

        //Update some of the textbox colors when the textbox focused is unfocused
        public void TextBoxUnfocused(object sender, EventArgs e)
        {
            // Shows the footer again. The save button keeps the enabled green state that
            // TextBoxFocused gave it.
            slLabels.IsVisible = true;
            slButton.IsVisible = true;
            footerGrid.IsVisible = true; 
            innerWrapper.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGreen.DescriptionAttribute());
        }


        public void PasswordEntryFocused(object sender, EventArgs e)
        {
            // Runs only on the first focus: the mask text is cleared once, and later edits are
            // kept.
            if (countEntry == 1)
            {
                edtPassword.Text = "";
                countEntry++;
            }
            // Resets the text and placeholder to black on every focus, which undoes any red set by
            // IndicateError.
            edtPassword.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
            edtPassword.PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
            img_password.Source = UserAccountImages.Show.DescriptionAttribute();
        }

        public void PasswordEntryUnfocused(object sender, EventArgs e)
        {


            img_password.Source = UserAccountImages.Show.DescriptionAttribute();
        }

        private void LoadSessionData()
        {
            edtFirstName.Text = SessionHandler.Use<SessionUser>().FirstName;
            edtLastName.Text = SessionHandler.Use<SessionUser>().LastName;
            edtEmail.Text = SessionHandler.Use<SessionUser>().Email;
        }

        private void assignOnTextChangedMethods()
        {
            // Only the first and last name are validated as alphabetical. The handlers are
            // attached after the constructor has filled the fields.
            edtFirstName.TextChanged += OnTextChanged;
            edtLastName.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// When restrictAccess is set, it shows a permission reminder popup instead of opening the
        /// subscription page.
        /// </summary>
        public void btnSubscriptionTapped(object sender, EventArgs e, bool restrictAccess)
        {
            if (restrictAccess)
            {
                // The reminder popup has a single "Resend Email" button. MessagingCenterMethod is
                // the message name the popup sends its reply under, and the same key is used in
                // the subscription below.
                UniversalPopUpConstructor constructor = new UniversalPopUpConstructor();
                constructor.Body = "You haven't received permission yet to subscribe to EvsaRix." + Environment.NewLine + Environment.NewLine + "Parents are super busy. A friendly reminder to check their email might do the trick.";
                constructor.Image = UserAccountImages.Adult.DescriptionAttribute();
                constructor.ButtonOneText = "Resend Email";
                constructor.MessagingCenterMethod = PopupMessagingEnums.PermissionMessageCall.DescriptionAttribute();

                // A one-shot subscription. It removes itself after the first reply, so repeated
                // taps do not stack handlers that each fire PermissionCall.
                MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.PermissionMessageCall.DescriptionAttribute(), (_msgSender, value) =>
                {
                    PermissionCall(value);
                    MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.PermissionMessageCall.DescriptionAttribute());
                });

                // The popup is pushed only after the subscription is in place, so a reply cannot
                // arrive before anyone is listening.
                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(constructor);
            }
            else
            {
                // LoadMarketing is set to false in the view model handed to SubscriptionPage. The
                // push runs inside the app's loading-screen wrapper.
                var viewModel = new RegisterViewModel
                {
                    LoadMarketing = false
                };
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(viewModel);
                });
            }
        }
        public void PermissionCall(string value)
        {
            // Acts only on the first button. Any other reply leaves the popup to close on its own.
            if (value == ButtonSelector.ButtonOne.ToString())
            {
                try
                {
                    var kws = new KwsApiManager();
                    var Id = SessionHandler.Use<SessionUser>().KidUserId;
                    // The session's access token is passed along as the hash for the permission
                    // request, together with the child id and the fixed permission name "addSong".
                    var Hash = SessionHandler.Use<SessionUser>().Access_Token;
                    var Permission = "addSong";

                    // The child-account id (KidUserId, from the child's login) is stored as a
                    // string. A non-numeric id makes Convert.ToInt32 throw, which the catch below
                    // logs, and the popup then stays open.
                    kws.RequestPermission(Convert.ToInt32(Id), Hash, Permission);


                    // The popup is closed only when RequestPermission returns without throwing.
                    // PopAsync is not awaited.
                    PopupNavigation.PopAsync(true);
                }
                catch (Exception exception)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                }
            }
        }

        private async void lblBackTapped(object sender, EventArgs e)
        {
            // Leaves the page by popping it from the current navigation stack.
            await Navigation.PopAsync();
        }

        public async void OnDeleteTapped(object sender, EventArgs e)
        {
            try
            {
                // Shows the delete confirmation through the app's loading-screen wrapper.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(ShowDeleteAccountPopup);
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }


        }



        private void ShowDeleteAccountPopup()
        {
            UniversalPopUpConstructor constructor = new UniversalPopUpConstructor();
            // A two-button confirmation: ButtonOne is "Delete" and ButtonTwo is "Cancel".
            // DeleteAccountPopupCall tells them apart by their names.
            constructor.Heading = "Delete your account?";
            constructor.Body = "You will no longer be able to use EvsaRix.";
            constructor.Image = UserAccountImages.Delete.DescriptionAttribute();
            constructor.ButtonOneText = "Delete";
            constructor.ButtonTwoText = "Cancel";
            constructor.MessagingCenterMethod = PopupMessagingEnums.DeleteAccountPopup.DescriptionAttribute();

            // One-shot, like the permission subscription: unsubscribed after the first button
            // reply.
            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.DeleteAccountPopup.DescriptionAttribute(), (_msgSender, value) =>
            {
                DeleteAccountPopupCall(value);
                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.DeleteAccountPopup.DescriptionAttribute());
            });

            // As with the permission popup, the subscription is made before the popup is pushed.
            App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(constructor);
        
    }

        public void DeleteAccountPopupCall(string value)
        {
            // Only "Delete" starts the removal. A reply that matches neither button does nothing,
            // and the popup stays open.
            if (value == ButtonSelector.ButtonOne.ToString())
            {

                // Local data and files are removed only after the server reports success. On
                // failure the device keeps everything.
                bool wasSuccess = new Delete().DeleteUserAccount(SessionHandler.Use<SessionUser>().Email).Success;
            if (wasSuccess)
            {
                    //clear out the db and then call the delete from device


                    Database db = new EvsaRix.LocalDB.Database();
                    // The local database is emptied first. The user's files are then removed
                    // through the platform's IFileHandler.
                    db.DeleteAll();
                    // The id is read before the page navigates away, while the session is still
                    // populated.
                    string id = SessionHandler.Use<SessionUser>().UserId;
                DependencyService.Get<IFileHandler>().DeleteAllFiles(id);


                // The AccountDelete flag is cleared on both the delete path and the cancel path.
                SessionHandler.Use<SessionUser>().AccountDelete = false;

                    // Goes to the login page, then closes the popup. The session is not cleared on
                    // this path.
                    App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>();
                    PopupNavigation.PopAsync(true);
                }
            else
            {
                // On server failure only a console line is written. The popup stays open and the
                // local data is left in place.
                Console.WriteLine("Error");
            }

        }
            else if (value == ButtonSelector.ButtonTwo.ToString())
            {

                // Cancel clears the flag and closes the popup, leaving the account as it is.
                SessionHandler.Use<SessionUser>().AccountDelete = false;
                PopupNavigation.PopAsync(true);


                return;
            }

        }

        private async void OnLogOutTapped(object sender, EventArgs e)
        {
            try
            {
                // Logs out, clears the session and returns to the root page. Any exception is only
                // reported to App Center.
                LogOutAndClearSession();
            }
            catch(Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }

        }

        private async void OnSubsTapped(object sender, EventArgs e)
        {            
            // Opens the store's subscription management page for the running platform, using the
            // iOS store on iOS and the Android store on every other platform. The OpenAsync call
            // is not awaited.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                Launcher.OpenAsync("https://apps.apple.com/account/subscriptions");
            }
            else
            {
                Launcher.OpenAsync("https://play.google.com/store/account/subscriptions");
            }
        }

        /// <summary>
        /// Static, so the constructor can call it before the page is fully set up. The session is
        /// cleared before navigation, and the pop to root is posted to the main thread because
        /// callers may not run there.
        /// </summary>
        private static void LogOutAndClearSession()
        {
            var loginBLL = new Login();
            // LogOut runs before ClearAll, so it still sees the signed-in user's session data.
            loginBLL.LogOut();
            SessionHandler.ClearAll();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Pops the app's main navigation stack back to its first page.
                App.CurrentEvsaRix.MainPage.Navigation.PopToRootAsync();
            });
        }

        public async void btnSaveTapped(object sender, EventArgs e)
        {
            // Disabled and greyed at once, so a second tap cannot send another update while this
            // one runs. Only a later field focus enables it again.
            btnFrame.IsEnabled = false;
            btnFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorGrayXXLight.DescriptionAttribute());
            lblSaveChanges.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
            try
            {
                // The disabled state lasts until a field gets focus again, because only
                // TextBoxFocused re-enables the button.
                var account = new Account();
                // The minor flag is worked out from the displayed birthdate text, so whatever the
                // label shows at save time is what gets checked.
                var ageGate = new KwsApiManager().IsMinor(edtDateOfBirth.Text);
                // Every save sends all five current texts. That includes the password entry, which
                // still holds the star mask unless it has been focused. For a minor the first name
                // sent is the mask set in the constructor.
                var updateResult = account.UpdateInfo(edtFirstName.Text, edtLastName.Text, edtDateOfBirth.Text, edtEmail.Text, edtPassword.Text, ageGate.isMinor);
                // On success a single-button popup confirms the update. No MessagingCenter reply
                // is subscribed for it here.
                if (updateResult.Success)
                {
                    UniversalPopUpConstructor constructor = new UniversalPopUpConstructor();
                    constructor.Heading = "Successfully updated.";
                    constructor.Body = "";
                    constructor.Image = UserAccountImages.SaveChanges.DescriptionAttribute();
                    constructor.ButtonOneText = "OK";
                    constructor.MessagingCenterMethod = PopupMessagingEnums.SaveChangesPopUp.DescriptionAttribute();

                    App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(constructor);
                    // Returning skips the error loop, so nothing is marked red after a successful
                    // update.
                    return;
                }

                // Each error string names a field ("firstname", "lastname", "email", "password")
                // that IndicateError marks in red.
                foreach (string error in updateResult.ErrorMessage)
                {
                    IndicateError(error.ToString());
                }
            }
            catch (Exception exception)
            {
                // Failures from IsMinor or UpdateInfo are only reported. The button stays grey and
                // disabled until a field is focused again.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        public async void dateOfBirthTapped(object sender, EventArgs e)
        {
            try
            {
                // The calendar popup is created fresh on every tap. Each instance gets its own
                // Disappearing handler.
                var popup = new CalenderPopUp();
                // The chosen date is read back from the session DOB when the popup closes, so the
                // popup must store its choice there before it disappears. Closing without a choice
                // redisplays whatever DOB the session already holds.
                popup.Disappearing += (s, a) =>
                {
                    edtDateOfBirth.Text = createDateString(SessionHandler.Use<SessionUser>().DOB);
                    // Plain black from a literal hex value, rather than the palette colour used
                    // elsewhere.
                    edtDateOfBirth.TextColor = Color.FromHex("#000000");
                    // Uses the platform's Large named size, so the label no longer matches the
                    // scaled 16 it was created with.
                    edtDateOfBirth.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(CustomControls.CustomLabelMedium));
                    // The age computed from the session DOB is stored back in the session as
                    // UserAge.
                    SessionHandler.Use<SessionUser>().UserAge = CalculateAge(SessionHandler.Use<SessionUser>().DOB);
                    // Moves focus to the email label after a date has been picked.
                    edtEmail.Focus();
                };

                // Shows the calendar with the Rg.Plugins.Popup navigation extension and waits
                // until it has been pushed.
                await Navigation.PushPopupAsync(popup);
            }
            catch(Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Starts from the plain year difference. It is adjusted only when that difference is
        /// exactly 13. Example: with a difference of 13 and a current month earlier than the birth
        /// month, the result is 12. Any other difference is returned unchanged.
        /// </summary>
        public int CalculateAge(DateTime dob)
        {
            int calculatedAge = DateTime.Now.Year - dob.Year;
            // The month and day differences can be negative, and they matter only for the age-13
            // adjustment. For example, if the birth year is 13 before the current one, the months
            // match, and the birth day is 10 later than today's day, then currentDay is -10 and
            // the method returns 12.
            int currentMonth = DateTime.Now.Month - dob.Month;
            int currentDay = DateTime.Now.Day - dob.Day;

            if (calculatedAge == 13 && currentMonth < 0)
            {
                calculatedAge = calculatedAge + (-1);
            }
            else if (calculatedAge == 13 && currentMonth == 0 && currentDay < 0)
            {
                calculatedAge = calculatedAge + (-1);
            }

            return calculatedAge;
        }

        /// <summary>
        /// Builds "Month d, yyyy" without a leading zero on the day. For example, the 5th of May
        /// 2010 gives "May 5, 2010". The month name follows the current culture.
        /// </summary>
        private String createDateString(DateTime DOB)
        {
            // "dd" always gives two digits, for example "05" on the fifth.
            string day = DOB.ToString("dd");

            // Drops the leading zero, so "05" becomes "5". Day "12" is left unchanged.
            if (day[0] == '0')
            {
                day = day[1].ToString();
            }

            // "MMMM" gives the full month name, and "yyyy" the four-digit year.
            string month = DOB.ToString("MMMM");
            string year = DOB.ToString("yyyy");
            string dateToReturn = month + " " + day + ", " + year;

            return dateToReturn;
        }


        /// <summary>
        /// Rejects input that fails the alphabetical check by restoring the previous text. Setting
        /// Text raises TextChanged again with that old value, which is expected to pass. An emptied
        /// field is always allowed so that the user can clear it.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only a value that fails ValidateAlphabeticalField is acted on. A valid value is
                // left as typed.
                if (!ValidationHelper.ValidateAlphabeticalField(e.NewTextValue))
                {
                    // An empty value is written back as-is. Any other rejected value is replaced
                    // by the text from before the edit.
                    if (e.NewTextValue == "")
                    {
                        (sender as Entry).Text = e.NewTextValue;
                    }
                    else
                    {
                        (sender as Entry).Text = e.OldTextValue;
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public void OnShowPasswordTapped(object sender, EventArgs e)
        {
            // Flips IsPassword: true becomes false and false becomes true.
            edtPassword.IsPassword = !edtPassword.IsPassword ? edtPassword.IsPassword = true : edtPassword.IsPassword = false;
            // The icon is set to the Show image whichever way the password visibility was toggled.
            img_password.Source = UserAccountImages.Show.DescriptionAttribute();
        }

        //lblTerms
        public async void OnTermsLinkTapped(object sender, EventArgs e)
        {
            try
            {
                // Opens the terms-of-use page through the Xamarin.Essentials Launcher. The call is
                // not awaited.
                Launcher.OpenAsync("https://www.product.example/terms-of-service/");
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        //lblPolicy
        public async void OnPrivacyLinkTapped(object sender, EventArgs e)
        {
            try
            {
                // Opens the privacy policy page in the same way as the terms link.
                Launcher.OpenAsync("https://www.product.example/privacy-policy/");
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }


        public void UserNameInputFocus(object sender, EventArgs e)
        {
            img_account_profile.Source = TextBoxIcons.ProfileInput.DescriptionAttribute();
        }

        public void UserNameInputUnFocused(object sender, EventArgs e)
        {
            img_account_profile.Source = TextBoxIcons.Profile.DescriptionAttribute();
        }

        public void FirstNameInputFocus(object sender, EventArgs e)
        {
            // Swaps the first-name icon to its input state and resets the colours to black, which
            // undoes any red error styling from IndicateError.
            img_account_profile.Source = TextBoxIcons.ProfileInput.DescriptionAttribute();
            edtFirstName.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
            edtFirstName.PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
        }

        public void FirstNameInputUnFocused(object sender, EventArgs e)
        {
            // Restores the plain profile icon when the first name loses focus. The text colour is
            // left as it is.
            img_account_profile.Source = TextBoxIcons.Profile.DescriptionAttribute();
        }

        public void LastNameInputFocus(object sender, EventArgs e)
        {
            // The same as the first-name handler, but for the last-name icon and entry.
            img_account_profile_pic.Source = TextBoxIcons.ProfileInput.DescriptionAttribute();
            edtLastName.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
            edtLastName.PlaceholderColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
        }

        public void LastNameInputUnFocused(object sender, EventArgs e)
        {
            img_account_profile_pic.Source = TextBoxIcons.Profile.DescriptionAttribute();
        }

        public void DobInputFocus(object sender, EventArgs e)
        {
            // Attached to the birthdate label's Focused event in ConstructMainSection. It switches
            // to the calendar icon's input state.
            img_dob_1.Source = TextBoxIcons.CalendarInput.DescriptionAttribute();
        }

        public void DobInputUnFocused(object sender, EventArgs e)
        {
            img_dob_1.Source = TextBoxIcons.Calendar.DescriptionAttribute();
        }

        public void EmailInputFocus(object sender, EventArgs e)
        {
            img_account_email.Source = TextBoxIcons.EmailInput.DescriptionAttribute();
            edtEmail.TextColor = Color.FromHex(HarmonyStandards.ColorBlack.DescriptionAttribute());
        }

        public void EmailInputUnFocused(object sender, EventArgs e)
        {
            img_account_email.Source = TextBoxIcons.Email.DescriptionAttribute();
        }

        public void SubscriptionInputFocus(object sender, EventArgs e)
        {
            img_account_profile.Source = "hh_subscription_2.png";
        }

        public void SubscriptionInputUnFocused(object sender, EventArgs e)
        {
            img_account_profile.Source = "hh_subscription_1.png";
        }

        void UserAccountTapped(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Top padding keeps the content clear of the status bar: 50 units on iOS, 20 on Android,
        /// none elsewhere.
        /// </summary>
        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    // On iOS the content gets 50 units of top padding and 10 units at the bottom.
                    ContentWrapper.Padding = new Thickness(0, 50, 0, 10);
                    break;
                case "Android":
                    ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                    break;
                // Any other platform keeps the padding it was given in XAML.
                default:
                    break;
            }
        }

        //Indicates which location has the error
        private void IndicateError(string errorLocation)
        {
            // Lowercased so that "FirstName" and "firstname" both match. A string matching none of
            // the four names changes nothing.
            errorLocation= errorLocation.ToLower();
            if (errorLocation == "firstname")
            {
                // Red text and placeholder, plus the error icon. They stay until
                // FirstNameInputFocus sets the colours back when the field next gets focus.
                edtFirstName.TextColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                edtFirstName.PlaceholderColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                img_account_profile.Source = TextBoxIcons.ProfileError.DescriptionAttribute();
                // HeightRequest and WidthRequest are unqualified here, so they set the page's own
                // size requests, not the icon's.
                HeightRequest = UIHelper.ConvertPxToDip(36.5);
                WidthRequest = UIHelper.ConvertPxToDip(36.5);
            }
            if (errorLocation == "lastname")
            {
                edtLastName.TextColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                edtLastName.PlaceholderColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                img_account_profile_pic.Source = TextBoxIcons.ProfileError.DescriptionAttribute();
                HeightRequest = UIHelper.ConvertPxToDip(36.5);
                WidthRequest = UIHelper.ConvertPxToDip(36.5);
            }
            if (errorLocation == "email")
            {
                // The email error turns only the text red and uses the same profile-error icon as
                // the other fields.
                edtEmail.TextColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                img_account_email.Source = TextBoxIcons.ProfileError.DescriptionAttribute();
                HeightRequest = UIHelper.ConvertPxToDip(36.5);
                WidthRequest = UIHelper.ConvertPxToDip(36.5);

            }
            if (errorLocation == "password")
            {
                // The password error marks the entry and its eye icon. PasswordEntryFocused turns
                // the text black again on the next focus and brings back the Show image.
                edtPassword.TextColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                edtPassword.PlaceholderColor = Color.FromHex(HarmonyStandards.ColorRed.DescriptionAttribute());
                img_password.Source = TextBoxIcons.ProfileError.DescriptionAttribute();
                HeightRequest = UIHelper.ConvertPxToDip(36.5);
                WidthRequest = UIHelper.ConvertPxToDip(36.5);
            }

        }
    }

}
