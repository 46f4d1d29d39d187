/*
 * Builds a page in code that shows a display name taken from a CreateMinorsAccountViewModel and
 * offers a Continue button. The constructor appends three sections to MainContainer in order: a
 * nav bar that holds the back control, four step-tracker images and the body grid, then a footer
 * with the Continue button, then a thin bottom grid. The display name is copied into the session
 * user and shown only as the placeholder of a disabled text box. Back and Continue share the
 * isNavigating flag, so one tap starts at most one navigation, and OnAppearing clears it and
 * resets the button colour. Continue clears the session's GetStarted flag and pushes SelectGenre.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.CustomControls;
using EnumExtensions = EvsaRix.Models.Enums.Extensions;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayName : ContentPage
    {
        /// <summary>
        /// The controls are built in code and kept as fields so later handlers can reach them:
        /// EntryFocused uses Entry, and HandleTap and OnAppearing use btnFrame.
        /// </summary>
        CustomControls.CustomLabelMedium lblHeading;
        Frame entryFrame;
        CustomControls.CustomLabelMedium lblDisplayName;
        CustomTextBox Entry;
        Image entryIcon;
        /// <summary>
        /// Step-tracker images, one per step; ConstructNavbar creates them and places them in
        /// alternate columns of the nav bar.
        /// </summary>
        Image trackFirstName;
        Image trackBirthdate;
        Image trackEmail;
        Image trackDisplayName;
        Frame btnFrame;
        CustomControls.CustomLabelMedium btnText;
        Grid BodyGrid;
        CustomControls.CustomLabelMedium lblSubscript;
        /// <summary>
        /// View model passed to the constructor; its DisplayName feeds both the session user and
        /// the text box placeholder.
        /// </summary>
        CreateMinorsAccountViewModel minorsAccount;
        Grid navBarGrid;
        /// <summary>
        /// Set by the first Back or Continue tap and cleared only in OnAppearing; both handlers
        /// return at once while it is true.
        /// </summary>
        bool isNavigating;

        /// <summary>
        /// Created with the page and subscribed to HandleTap in the constructor, then attached to
        /// btnFrame in ConstructContentFooter, so a tap on the Continue frame reaches HandleTap.
        /// </summary>
        TapGestureRecognizer saveGesture = new TapGestureRecognizer();
        public DisplayName(CreateMinorsAccountViewModel minorAccount)
        {
            // Must be stored before ConstructNavbar runs, because ConstructContentView reads
            // minorsAccount.DisplayName for the placeholder.
            minorsAccount = minorAccount;
            // Copies the display name into the session user before any of the UI is built.
            SessionHandler.Use<SessionUser>().DisplayName = minorsAccount.DisplayName;
            NavigationPage.SetHasNavigationBar(this, false);
            // MainContainer, used below, is only available once InitializeComponent has loaded the
            // XAML.
            InitializeComponent();
            saveGesture.Tapped += HandleTap;


            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            }
            // Zero spacing lets the three sections appended below sit flush against each other.
            MainContainer.Spacing = 0;
            // Order matters: each method appends to MainContainer, so the nav bar with the body,
            // then the Continue footer, then the bottom strip stack from top to bottom.
            ConstructNavbar();
            ConstructContentFooter();
            ConstructFooter();
        }

        /// <summary>
        /// Builds a nine-column grid in which star columns 0 and 8 take the spare width and columns
        /// 1 to 7 are fixed 11.42-pixel slots. Row 0 (80 px) holds the back control and the tracker
        /// images, and the body from ConstructContentView goes below the defined rows.
        /// </summary>
        void ConstructNavbar()
        {
            var navBar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                Margin = new Thickness(0, 10, 0, 0),
            };
            navBarGrid = navBar;

            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });

            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(11.42) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Transparent box, wider than the 30-pixel icon, that gives the back control a
            // 100-by-40-pixel tap area; it shares cell (0,0) with backImage.
            var btnNavBarBack = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
            };
            // One recognizer is added to both the box and the image, so a tap on either calls
            // BtnBackTapped.
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) =>
            {
                this.BtnBackTapped(s, e);
            };
            btnNavBarBack.GestureRecognizers.Add(backTap);

            var backImage = new Image()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 0),
                Source = EnumExtensions.DescriptionAttribute<UniversalImages>(UniversalImages.HomeIcon),
            };
            backImage.HeightRequest = UIHelper.ConvertPxToDip(30);
            backImage.WidthRequest = UIHelper.ConvertPxToDip(30);
            // Both branches build the same four images at 20 by 20 pixels; iOS only adds a 20-unit
            // top margin to each. The last image uses SingleTip, while the first three use
            // DotEmpty.
            if (Device.RuntimePlatform == "iOS")
            {
                trackFirstName = new Image
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.DotEmpty),
                };
                trackFirstName.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackFirstName.WidthRequest = UIHelper.ConvertPxToDip(20);
                trackBirthdate = new Image
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.DotEmpty),

                };
                trackBirthdate.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackBirthdate.WidthRequest = UIHelper.ConvertPxToDip(20);
                trackEmail = new Image
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.DotEmpty),
                };
                trackEmail.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackEmail.WidthRequest = UIHelper.ConvertPxToDip(20);
                trackDisplayName = new Image
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.SingleTip),
                };
                trackDisplayName.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackDisplayName.WidthRequest = UIHelper.ConvertPxToDip(20);
            }
            else
            {
                trackFirstName = new Image
                {
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.DotEmpty),
                };
                trackFirstName.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackFirstName.WidthRequest = UIHelper.ConvertPxToDip(20);
                trackBirthdate = new Image
                {

                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.DotEmpty),

                };
                trackBirthdate.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackBirthdate.WidthRequest = UIHelper.ConvertPxToDip(20);
                trackEmail = new Image
                {
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.DotEmpty),
                };
                trackEmail.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackEmail.WidthRequest = UIHelper.ConvertPxToDip(20);
                trackDisplayName = new Image
                {
                    Source = EnumExtensions.DescriptionAttribute<TrackerImages>(TrackerImages.SingleTip),
                };
                trackDisplayName.HeightRequest = UIHelper.ConvertPxToDip(20);
                trackDisplayName.WidthRequest = UIHelper.ConvertPxToDip(20);
            }

            // Only odd columns are used; even columns 2, 4 and 6 stay empty and act as gaps
            // between the images.
            navBarGrid.Children.Add(trackFirstName, 1, 0);
            navBarGrid.Children.Add(trackBirthdate, 3, 0);
            navBarGrid.Children.Add(trackEmail, 5, 0);
            navBarGrid.Children.Add(trackDisplayName, 7, 0);


            // On iOS the back image's left margin of 15 becomes 10, and both back elements get the
            // same 20-unit top margin as the tracker images so the row stays aligned.
            if (Device.RuntimePlatform == "iOS")
            {
                backImage.Margin = new Thickness(10, 20, 0, 0);
                btnNavBarBack.Margin = new Thickness(0, 20, 0, 0);
            }
            backImage.GestureRecognizers.Add(backTap);

            // The box is added before the image, so the image draws on top; both carry backTap, so
            // either layer handles the tap.
            navBarGrid.Children.Add(btnNavBarBack, 0, 0);
            navBarGrid.Children.Add(backImage, 0, 0);

            var view = ConstructContentView();

            // Spans columns 0 to 8 (the right index 9 is exclusive) in row 2, below the two
            // defined rows of 80 and 60 pixels.
            navBarGrid.Children.Add(view, 0, 9, 2, 3);
            MainContainer.Children.Add(navBarGrid);

        }
        /// <summary>
        /// Builds the body in a 15-row, three-column grid and returns it for the caller to place.
        /// The 10/80/10 star columns keep content in the middle 80% of the width. The six one-star
        /// rows share the leftover height equally, while pixel rows fix the heading (row 5), the
        /// label (row 8) and the framed entry (row 9).
        /// </summary>
        Grid ConstructContentView()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                
            };
            //Rows
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });//0
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });//1
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });//2
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });//3
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });  //4
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });  //5
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  //6
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });  //7
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });  //8
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });  //9
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });  //10
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });  //11
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });  //12
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  //13
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  //14

            //Cols
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            var IconPhoto = new Image()
            {
                Source = EnumExtensions.DescriptionAttribute<UserAccountImages>(UserAccountImages.Harmony_Collect_Thumbnail),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions =LayoutOptions.StartAndExpand,
            };
            // Covers columns 0 to 2 and rows 0 to 2, the block around the 180-pixel row 1, so the
            // image sits above the heading in row 5.
            BodyGrid.Children.Add(IconPhoto, 0, 3, 0, 3);
            lblHeading = new CustomControls.CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Your display name",
                TextColor = Color.FromHex("#1C1B3A"),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
            };
            BodyGrid.Children.Add(lblHeading, 1, 5);

            lblSubscript = new CustomControls.CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "",
                TextColor = Color.FromHex("#95989A"),
                FontSize = UIHelper.FontSizeScaleConverter(15),              
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
            };


            lblDisplayName = new CustomControls.CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#1C1B3A"),
                Text = "Display Name",
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
            };
            // The two star columns of 64.33 and 10.33 split the frame's inner width about 86% to
            // 14%: 64.33 / 74.66 ≈ 0.86 goes to the text box and the rest to the icon.
            var entryInnerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            entryInnerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            entryInnerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            entryInnerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

            // The frame is 90 pixels high, the same as row 9 that holds it, with 36 pixels of
            // padding on each side.
            entryFrame = new Frame()
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                BackgroundColor = Color.FromHex("#e5e3e0"),
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex("#95989A"),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
            };
            // The name appears only as placeholder text and the box is disabled, so it cannot be
            // edited here. DisplayName must be non-null, since ToString is called on it.
            Entry = new CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = minorsAccount.DisplayName.ToString(),
                PlaceholderColor = Color.FromHex("#95989A"),
                TextColor = Color.FromHex(EnumExtensions.DescriptionAttribute<HarmonyStandards>(HarmonyStandards.Gray)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                IsEnabled = false,
            };
            // Replaces the TextColor set in the initializer just above, so this value stays in
            // effect until EntryFocused changes it.
            Entry.TextColor = Color.FromHex("#1C1B3A");
            Entry.Focused += (s, e) =>
            {
                EntryFocused(s, e);
            };
            // Icon loaded by file name at 50 by 50 pixels and pushed to the right end of its
            // 10.33-star column.
            entryIcon = new Image()
            {
                Source = "hh_profile_1.png",
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            entryInnerGrid.Children.Add(Entry, 0, 0);
            entryInnerGrid.Children.Add(entryIcon, 1, 0);
            entryFrame.Content = entryInnerGrid;
            // Label in row 8, directly above the framed entry in row 9, both in the middle column.
            BodyGrid.Children.Add(lblDisplayName, 1, 8);
            BodyGrid.Children.Add(entryFrame, 1, 9);
            return BodyGrid;
        }
        /// <summary>
        /// Insert a button to continue
        /// </summary>
        public void ConstructContentFooter()
        {
            // Five rows: the 90-pixel button row 0, two 20-pixel gaps, an 80-pixel row for a
            // transparent horizontal stack, and a 3.15-star row that takes the remaining height.
            // The button sits in column 1 of a 10/80/10 star split, the same width band the entry
            // uses above.
            var inner = new Grid { VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, BackgroundColor = Color.Transparent };
            inner.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            inner.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            inner.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            inner.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.15, GridUnitType.Star) });

            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Continue button. HandleTap changes its background on tap and OnAppearing sets it
            // back, so the colour value here must match the one in OnAppearing.
            btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FF9100"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = true,
            };
            // saveGesture was already wired to HandleTap in the constructor, so no further handler
            // is added here.
            btnFrame.GestureRecognizers.Add(saveGesture);
            var stackBtn = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            btnText = new CustomControls.CustomLabelMedium
            {
                Text = "Continue",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            stackBtn.Children.Add(btnText);
            btnFrame.Content = stackBtn;
            var textGrid = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 10), BackgroundColor = Color.Transparent, HeightRequest = UIHelper.ConvertPxToDip(150), HorizontalOptions = LayoutOptions.FillAndExpand };
            // Spans columns 0 to 2 in row 3; the right and bottom indexes are exclusive, so 0, 3,
            // 3, 4 means three columns and one row.
            inner.Children.Add(textGrid, 0, 3, 3, 4);
            inner.Children.Add(btnFrame, 1, 0);
            MainContainer.Children.Add(inner);

        }
        /// <summary>
        /// Appends a 10-pixel-high, three-column grid with no children as the last item in
        /// MainContainer, leaving a small strip at the bottom of the page.
        /// </summary>
        void ConstructFooter()
        {

            var InnerGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, HeightRequest = UIHelper.ConvertPxToDip(10) };
            InnerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            InnerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            InnerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            InnerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            MainContainer.Children.Add(InnerGrid);
        }

        /// <summary>
        /// Sets the shared flag before asking the app to remove this page, so repeated taps during
        /// removal do nothing. Nothing in this method clears the flag; only OnAppearing does.
        /// </summary>
        async void BtnBackTapped(object sender, EventArgs e)
        {
        if (isNavigating)
        {
            return;
        }
        isNavigating = true;

        App.CurrentEvsaRix.RemovePageSafe(this);
    }

        /// <summary>
        /// Runs on the Focused event of Entry and replaces the text and placeholder colours set
        /// when the box was built.
        /// </summary>
        public void EntryFocused(object sender, EventArgs e)
        {
            this.Entry.TextColor = Color.Black;
            this.Entry.PlaceholderColor = Color.Gray;
        }
        /// <summary>
        /// Clears the navigation flag and restores the button colour each time the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isNavigating = false;
            // Uses the same colour as ConstructContentFooter, undoing the pressed colour HandleTap
            // set before pushing the next page; btnFrame already exists because the constructor
            // built it.
            btnFrame.BackgroundColor = Color.FromHex("#FF9100");
        }
        void HandleTap(object sender, EventArgs e)
        {
            // Back and Continue share one flag, so after either one starts, both are ignored until
            // the page appears again.
            if (isNavigating)
            {
                return;
            }
            isNavigating = true;

            // Shows that the press was taken; OnAppearing restores the colour when this page shows
            // again.
            btnFrame.BackgroundColor = Color.FromHex("#D97C00");
            // Clears GetStarted on the session user before SelectGenre is pushed with a null
            // argument.
            SessionHandler.Use<SessionUser>().GetStarted = false;
            App.CurrentEvsaRix.PushToNavigationSafe<SelectGenre>(null);
        }
    }
}
