/*
 * Builds, in code, a page that asks the user to name a new song before uploading a PDF, then
 * forwards the shared SongBookViewModel to the next step. The constructor stacks three rows into
 * MainContainer: a navbar grid holding a back control and the body grid, then a footer with a
 * Continue button, then a thin spacer. The name entry and its status icon are kept in fields
 * because both the layout code and the focus, unfocus and save handlers use them. Continue stores
 * the typed name on the view model and moves on to the BPM page only when the name still has
 * content after special characters are stripped; otherwise it shows a warning icon.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.ViewModels;
using EvsaRix.App.CustomControls;
using Microsoft.AppCenter.Crashes;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Models.Session;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Enums;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;


namespace EvsaRix.App.AddSong.UploadPDF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadSetupPage : ContentPage
    {
        /// <summary>
        /// Created in ConstructHeader and read by the focus, unfocus and save handlers, so the
        /// constructor must build the header before any of those events can fire.
        /// </summary>
        CustomTextBox songNameTextBox;
        Grid navBarGrid;
        Grid BodyGrid;
        Frame entryFrame;
        Image entryIcon;
        /// <summary>
        /// Resolved once in the constructor through DependencyService and reused for every
        /// analytics event the page logs.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// The view model handed in by the caller; this page writes the song name into it and
        /// passes the same instance to whichever page comes next.
        /// </summary>
        SongBookViewModel songbookModel;

        /// <summary>
        ///Upload setup page to receive pdfs
        /// </summary>
        /// <param name="sbvm"></param>
        public UploadSetupPage(SongBookViewModel sbvm)
        {
            // InitializeComponent has to come first because MainContainer and AbsoluteContainer,
            // which are used below, are declared in the XAML and only exist after it runs.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            songbookModel = sbvm;
            // Logged on every construction, so each visit to the upload setup counts as one hit.
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PDFUploadHit.DescriptionAttribute());
            MainContainer.Spacing = 0;


            this.AbsoluteContainer.BackgroundColor = Color.FromHex(HarmonyStandards.BackgroundBaseColor.DescriptionAttribute());
            this.MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.BackgroundBaseColor.DescriptionAttribute());

            // Order matters: the navbar holds the body grid built by ConstructHeader, then the
            // footer and spacer follow, giving the vertical order navbar, footer, spacer.
            this.ConstructNavbar();
            this.ConstructFooter();
            this.ConstructFooterSpacing();
            // iOS gets 30 units of top padding and 10 at the bottom, while other platforms get
            // only 10 at the top, which keeps the content below the status area.
            if (Device.RuntimePlatform == Device.iOS)
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            else
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
        }

        private void ConstructNavbar()
        {
            // Three rows: the back control at 80px, then a 60px row and a star row that the body
            // grid spans together. The 10/80/10 star columns give the middle column 80% of the
            // width.
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            // Invisible back button
            var btnBack = new BoxView
            {
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => BtnBackTapped(s, e);
            btnBack.GestureRecognizers.Add(backTap);

            var backImage = new Image
            {
                Source = UniversalImages.BackButton.DescriptionAttribute(),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0),
            };
            // On iOS both margins are replaced outright rather than adjusted, which moves the
            // arrow and its tap area 20 units down; for the BoxView this also drops its negative
            // margins.
            if (Device.RuntimePlatform == Device.iOS)
            {
                backImage.Margin = new Thickness(10, 20, 0, 0);
                btnBack.Margin = new Thickness(0, 20, 0, 0);
            };
            backImage.GestureRecognizers.Add(backTap);

            // The BoxView and the image share cell (0,0). The image is added second, so it is
            // drawn on top.
            navBarGrid.Children.Add(btnBack, 0, 0);
            navBarGrid.Children.Add(backImage, 0, 0);

            var header = ConstructHeader();
            // Uses the left, right, top, bottom overload with exclusive ends, so the body spans
            // columns 0–2 and rows 1–2 of the navbar grid.
            navBarGrid.Children.Add(header, 0, 3, 1, 3);
            this.MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds the body grid, stores it in BodyGrid and returns it, and also sets the
        /// entryFrame, songNameTextBox and entryIcon fields as a side effect.
        /// </summary>
        private Grid ConstructHeader()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Eleven rows: 200px for the image, then the header in the 90px row at index 3, five
            // equal star rows as flexible space, then a 50px label row at index 9 and a 90px entry
            // row at index 10.
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(200) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(5) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(90) });

            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            var topImage = new Image { Source = "HH_Add_Song_Name.png", WidthRequest = UIHelper.UIHelper.ConvertPxToDip(180), HeightRequest = UIHelper.UIHelper.ConvertPxToDip(180), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand };
            // Spans all three columns of row 0 so the 180px image can centre across the full width
            // instead of only the 80% middle column.
            BodyGrid.Children.Add(topImage, 0, 3, 0, 1);

            var header = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Name your new song",
                TextColor = Color.FromHex(HarmonyStandards.SecondaryFontColor.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            BodyGrid.Children.Add(header, 1, 3);

            var songNameLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.SecondaryFontColor.DescriptionAttribute()),
                Text = "Song Name",
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Its 90px height matches row 10, which it sits in.
            this.entryFrame = new Frame
            {
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(560),
                HasShadow = false,
                BackgroundColor = Color.FromHex(HarmonyStandards.BackgroundBaseColor.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.FontColor.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.UIHelper.ConvertPxToDip(36), 0, UIHelper.UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0)
            };

            var userInputGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            userInputGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // The two star widths split the frame's content roughly 86% to the text box and 14% to
            // the icon, since 64.33 / (64.33 + 10.33) ≈ 0.86.
            userInputGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(64.33, GridUnitType.Star) });
            userInputGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10.33, GridUnitType.Star) });

            songNameTextBox = new CustomTextBox
            {
                Placeholder = "",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(450),
                Margin = new Thickness(0, -3, 0, -3),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14),
                TextColor = Color.FromHex(HarmonyStandards.FontColor.DescriptionAttribute()),
                Text = SessionHandler.Use<SessionUser>().FirstName + "'s Song",
            };
            songNameTextBox.Focused += (s, e) => SongNameInputFocus(s, e);
            songNameTextBox.Unfocused += (s, e) => SongNameInputUnFocused(s, e);

            // Starts with the check icon because the box begins non-empty; the handlers below swap
            // it for the person or warning icon.
            entryIcon = new Image { Source = TextBoxIcons.Check.DescriptionAttribute(), HeightRequest = UIHelper.UIHelper.ConvertPxToDip(50), WidthRequest = UIHelper.UIHelper.ConvertPxToDip(50), HorizontalOptions = LayoutOptions.End };
            userInputGrid.Children.Add(songNameTextBox, 0, 0);
            userInputGrid.Children.Add(entryIcon, 1, 0);
            this.entryFrame.Content = userInputGrid;

            this.BodyGrid.Children.Add(songNameLabel, 1, 9);
            this.BodyGrid.Children.Add(entryFrame, 1, 10);

            return BodyGrid;
        }
        /// <summary>
        /// The footer has three fixed rows of 95, 95 and 80px; the Continue button sits in the
        /// middle column of the second row, and its 90px height fits inside that 95px row.
        /// </summary>
        private void ConstructFooter()
        {
            var footerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(95) });
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(95) });
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(80) });

            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            // A Frame with a tap recognizer acts as the button, so it has no pressed or disabled
            // state of its own.
            var nextButton = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.FontHighlightColor.DescriptionAttribute()),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };
            var nextLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            var nextLabel = new CustomLabelMedium { Text = "Continue", TextColor = Color.White, FontSize = UIHelper.UIHelper.FontSizeScaleConverter(18) };
            nextLayout.Children.Add(nextLabel);
            nextButton.Content = nextLayout;
            var nextTap = new TapGestureRecognizer();
            nextTap.Tapped += (s, e) => SaveTapped(s, e);
            nextButton.GestureRecognizers.Add(nextTap);
            footerGrid.Children.Add(nextButton, 1, 1);
            MainContainer.Children.Add(footerGrid);
        }

        /// <summary>
        /// Adds a single 10px row under the footer as bottom spacing; its three columns hold no
        /// children.
        /// </summary>
        private void ConstructFooterSpacing()
        {
            var footerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(10)
            };
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.UIHelper.ConvertPxToDip(10) });

            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            this.MainContainer.Children.Add(footerGrid);
        }

        void BtnBackTapped(object sender, EventArgs e)
        {
            var ispopped = false;
            // Pushes a new AddSongPage with the same view model instead of popping, so this page
            // stays on the navigation stack until the timer below removes it.
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<AddSongPage, SongBookViewModel>(songbookModel);
            ispopped = true;
            Device.StartTimer(TimeSpan.FromSeconds(5), () => {
                if (ispopped)
                {
                    // RemovePage runs from a timer five seconds later; if the page has already
                    // left the stack by then some other way, it is skipped.
                    if (this.Navigation.NavigationStack.Contains(this))
                        this.Navigation.RemovePage(this);
                    return false; // False not to repeat the timer
                }

                return true;
            });



        }
        /// <summary>
        /// Any exception inside the try is reported to App Center Crashes and swallowed, so a
        /// failed tap leaves the user on this page with no message.
        /// </summary>
        async void SaveTapped(object sender, EventArgs e)
        {

            try
            {
                // Only the stripped copy decides whether the name is valid. The raw text is stored
                // on the view model before the check, so it is overwritten even when the check
                // fails.
                var strippedSongName = ValidationHelper.RemoveSpecialCharacters(songNameTextBox.Text);
                this.songbookModel.SongNameForPhoto = this.songNameTextBox.Text;
                if (!string.IsNullOrEmpty(strippedSongName))
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PDFSpecifyBPMPageHit.DescriptionAttribute());
                    // Passes the same view model on, so the BPM page reads the SongNameForPhoto
                    // set just above.
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadSetupBPMPage, SongBookViewModel>(songbookModel);
                }
                else
                {
                    // The size is set again with the icon swap so the warning image renders at the
                    // same 50px as the other icons.
                    entryIcon.Source = TextBoxIcons.Warning.DescriptionAttribute();
                    entryIcon.WidthRequest = UIHelper.UIHelper.ConvertPxToDip(50);
                    entryIcon.HeightRequest = UIHelper.UIHelper.ConvertPxToDip(50);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }
      
        /// <summary>
        /// Clears the box on every focus, including the prefilled default name, so the user always
        /// starts typing into an empty entry.
        /// </summary>
        public void SongNameInputFocus(object sender, EventArgs e)
        {
            this.songNameTextBox.Text = "";
            entryIcon.WidthRequest = UIHelper.UIHelper.ConvertPxToDip(50);
            entryIcon.HeightRequest = UIHelper.UIHelper.ConvertPxToDip(50);
            if (songNameTextBox.Text == "")
                entryIcon.Source = TextBoxIcons.Person.DescriptionAttribute();
            else
               entryIcon.Source = TextBoxIcons.Check.DescriptionAttribute();

        }
        /// <summary>
        /// After editing, an empty box shows the person icon and any other text shows the check.
        /// This only reflects emptiness; the special-character test is applied only when Continue
        /// is tapped.
        /// </summary>
        public void SongNameInputUnFocused(object sender, EventArgs e)
        {
            if (songNameTextBox.Text == "")
                entryIcon.Source = TextBoxIcons.Person.DescriptionAttribute();
            else
                entryIcon.Source = TextBoxIcons.Check.DescriptionAttribute();

            entryIcon.WidthRequest = UIHelper.UIHelper.ConvertPxToDip(50);
            entryIcon.HeightRequest = UIHelper.UIHelper.ConvertPxToDip(50);
        }
    }
}
