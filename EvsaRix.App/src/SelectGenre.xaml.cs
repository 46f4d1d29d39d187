/*
 * Shows a genre picker with twelve image tiles in a two-column grid and a Continue button that
 * turns the chosen tiles into song library genre ids. The constructor loads the XAML and then
 * appends four sections to MainContainer: navbar, tile body, footer and spacer. Each tile's
 * transparent overlay forwards its tap to a toggle method that flips one bool field and swaps the
 * tile image. OnContinueTapped reads all twelve flags, logs analytics and matches fixed names
 * against a freshly fetched genre list. It then saves the ids for the session user and opens the
 * song book. The isNavigating flag, cleared by OnAppearing or on failure, stops repeated runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Account;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using ObsaVia.DTO.SongLibrary;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectGenre : ContentPage
    {
        /// <summary>
        /// Holds the header grid that ConstructHeader builds and ConstructNavbar places. Despite
        /// the name, it holds the two heading labels, not the tiles.
        /// </summary>
        private Grid BodyGrid;
        /// <summary>
        /// Holds the twelve tile images, their tap overlays and their captions. ConstructBody
        /// creates it and adds it to MainContainer as the second section.
        /// </summary>
        private Grid BodyContentGrid;
        /// <summary>
        /// The two heading labels are kept as fields but are only set during construction. Nothing
        /// later in this class changes their text.
        /// </summary>
        private CustomLabelMedium lblHeading;
        private CustomLabelMedium lblSubHeading;
        /// <summary>
        /// The toggle methods read the twelve Image fields again and replace Source on the same
        /// instance. Each field must therefore refer to the image that was actually added to
        /// BodyContentGrid, or a tap would change an image that is not on screen.
        /// </summary>
        private Image choralImg;
        private Image jazzImg;
        private Image musicalTheatreImg;
        private Image acapellaImg;
        private Image barbershopImg;
        private Image rockImg;
        private Image popImg;
        private Image bluegrassImg;
        private Image countryImg;
        private Image gospelImg;
        private Image folkImg;
        private Image otherImg;
        /// <summary>
        /// The Continue frame. Its tap gesture is the only view wired into OnContinueTapped on this
        /// page.
        /// </summary>
        private Frame btnFrameContinue;
        /// <summary>
        /// Starts false by default. It is true while a Continue run is in progress and stays true
        /// after a run that succeeds, and it is the only guard against re-entering
        /// OnContinueTapped.
        /// </summary>
        private bool isNavigating;
        /// <summary>
        /// Each of the twelve selection flags starts false, so every tile begins unselected with
        /// its plain image. A flag is true after an odd number of taps on its tile.
        /// OnContinueTapped reads only these flags and never the image sources.
        /// </summary>
        private bool rockTapped;
        private bool popTapped;
        private bool bluegrassTapped;
        private bool countryTapped;
        private bool gospelTapped;
        private bool folkTapped;
        private bool otherTapped;
        private bool choralTapped;
        private bool jazzTapped;
        private bool musicalTheatreTapped;
        private bool acapellaTapped;
        private bool barbershopTapped;
        /// <summary>
        /// Resolved once in the constructor and used only inside OnContinueTapped: once per
        /// selected tile to log an event and once to set the user property.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Rebuilt from the library response on every Continue run and read only within that run.
        /// Between runs it just holds the last fetched list.
        /// </summary>
        List<GenreDTO> genreIds;

        /// <summary>
        /// The analytics service is resolved before the UI is built. If no platform implementation
        /// is registered, this field is null and the first Continue tap ends in the catch block.
        /// </summary>
        public SelectGenre()
        {
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // The Construct methods below add children to MainContainer, so they must run after
            // InitializeComponent has loaded the page's XAML.
            InitializeComponent();

            // Hides the navigation bar, so the header grid built in ConstructNavbar is the first
            // thing shown inside the container padding.
            NavigationPage.SetHasNavigationBar(this, false);

            // With zero spacing the four sections sit directly against each other. The gaps on
            // screen then come only from each grid's own fixed rows and from the container
            // padding.
            MainContainer.Spacing = 0;

            // Navbar, body, footer and spacer are stacked in this order inside MainContainer.
            // Changing the call order changes what appears on screen from top to bottom.
            ConstructNavbar();
            ConstructBody();
            ConstructFooter();
            ConstructFooterSpacing();
            // Top padding depends on the platform: 50 on iOS and 20 elsewhere. iOS also gets a 10
            // bottom inset, which keeps content clear of the screen edges that each platform
            // reserves.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.MainContainer.Padding = new Thickness(0, 50, 0, 10);
            }
            else
            {
                this.MainContainer.Padding = new Thickness(0, 20, 0, 0);
            }
        }

        #region Construction

        /// <summary>
        /// Builds the top section from a fixed 60 row and a star row over 10/80/10 columns. The
        /// header is added across every row and column, so these definitions only set the area it
        /// fills, and the header grid's own columns do the centring.
        /// </summary>
        private void ConstructNavbar()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // Fixed sizes in this file are pixel numbers passed through UIHelper.ConvertPxToDip. A
            // view placed in a fixed row uses the same number as the row, as with the 210 tiles
            // and the 90 button.
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // ConstructHeader also stores its grid in BodyGrid and the two labels in their fields,
            // so this call assigns those fields as a side effect.
            var header = this.ConstructHeader();

            // The header spans all three columns, 0 to 3, and both rows, 0 to 2. It fills the
            // whole navbar grid rather than only the centre column.
            grid.Children.Add(header, 0, 3, 0, 2);

            // Added first, so it is the top child of MainContainer.
            MainContainer.Children.Add(grid);
        }

        /// <summary>
        /// Returns the header grid instead of adding it, which leaves placement to ConstructNavbar.
        /// Each call creates a new grid and overwrites BodyGrid and both label fields.
        /// </summary>
        private Grid ConstructHeader()
        {
            // Body Grid Info
            this.BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Rows 0 and 2 hold the heading and the subheading, and row 1 is a 10 px gap between
            // them. The two star rows add flexible space below.
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); //Spacing
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); //Spacing
            this.BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            this.BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            this.BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The heading uses a converted font size of 17 and the subheading 14. Both take their
            // colour from HarmonyGray through DescriptionAttribute, the same colour used for every
            // tile caption.
            this.lblHeading = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "What do you sing?",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(17),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            this.lblSubHeading = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Select one or more options",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Column 1 is the middle 80 of the 10/80/10 star widths. On a 400 wide header, for
            // example, each label has 320 of width to centre in.
            this.BodyGrid.Children.Add(lblHeading, 1, 0);
            this.BodyGrid.Children.Add(lblSubHeading, 1, 2);

            return BodyGrid;
        }

        /// <summary>
        /// Builds six rows of two tiles. In screen order they are Choral/Gospel, Jazz/Musical
        /// Theatre, Country/Pop, Folk/A Capella, Barbershop/Bluegrass and Rock/Other. Each tile
        /// repeats the same steps: image and overlay in one cell, the caption in the cell below,
        /// then a tap gesture on the overlay.
        /// </summary>
        private void ConstructBody()
        {
            // Body Grid Info
            this.BodyContentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The grid repeats a 210/75/10 pattern five times, giving 15 rows numbered 0 to 14.
            // Each pattern holds a tile image, its caption and a gap. Tiles are placed at rows 0,
            // 3, 6, 9 and 12, and at 15 for the last pair, with captions one row below each tile.
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(210) });
            // Caption rows are 75 high against 210 for image rows. With the 10 gap, each tile pair
            // therefore takes 210 + 75 + 10 = 295 before the next pair starts.
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(75) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(210) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(75) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(210) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(75) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(210) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(75) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(210) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(75) });
            this.BodyContentGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) }); 

            // Star widths are 10/37/6/37/10 and add up to 100. The two tile columns, 1 and 3, each
            // take 37% of the width, with a 6% gutter between them. For example, on a 400 dip wide
            // screen each tile column is 148 dip.
            this.BodyContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            this.BodyContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(37, GridUnitType.Star) });
            this.BodyContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            this.BodyContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(37, GridUnitType.Star) });
            this.BodyContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //Choral/Gospel
            this.choralImg = new Image
            {
                Source = HarmonySelectGenre.GenreChoral.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The caption text is for display only. OnContinueTapped matches genres with its own
            // string literals, so changing a caption here does not change which library genre the
            // tile saves.
            var choralTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Choral",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // This transparent BoxView is added after the image in the same cell, so it sits on
            // top of the image and receives the tap. When the image source is swapped, the gesture
            // is not touched. Each of the twelve tiles uses this same overlay pattern.
            var ChoralClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            this.BodyContentGrid.Children.Add(choralImg, 1, 0);
            this.BodyContentGrid.Children.Add(ChoralClickableView, 1, 0);
            // Captions go one row below their tile, in the 75 row of the same pattern.
            this.BodyContentGrid.Children.Add(choralTitleLabel, 1, 1);
            // The lambda passes the overlay BoxView as sender. The toggle methods ignore both
            // arguments and act only on their own image field and flag.
            var ChoralTapGesture = new TapGestureRecognizer();
            ChoralTapGesture.Tapped += (s, e) =>
            {
                ChoralTapped(s, e);
            };
            ChoralClickableView.GestureRecognizers.Add(ChoralTapGesture);

            // Gospel is the right-hand tile of the first pair. It shares row 0 with Choral and
            // sits in column 3.
            this.gospelImg = new Image
            {
                Source = HarmonySelectGenre.GenreGospel.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var gospelTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Gospel",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var GospelClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // Column 3 has the same 37 star width as column 1, so the two tiles of a pair line up
            // evenly on either side of the 6 star gutter.
            this.BodyContentGrid.Children.Add(gospelImg, 3, 0);
            this.BodyContentGrid.Children.Add(GospelClickableView, 3, 0);
            this.BodyContentGrid.Children.Add(gospelTitleLabel, 3, 1);
            var GospelTapGesture = new TapGestureRecognizer();
            GospelTapGesture.Tapped += (s, e) =>
            {
                GospelTapped(s, e);
            };
            GospelClickableView.GestureRecognizers.Add(GospelTapGesture);

            //Jazz/Musical Theatre
            this.jazzImg = new Image
            {
                Source = HarmonySelectGenre.GenreJazz.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The caption "Jazz" is the same text as the literal used for the Jazz lookup and user
            // property in OnContinueTapped.
            var jazzTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Jazz",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var JazzClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The second pair starts at row 3, the next 210 row after the first pair's caption row
            // and gap row.
            this.BodyContentGrid.Children.Add(jazzImg, 1, 3);
            this.BodyContentGrid.Children.Add(JazzClickableView, 1, 3);
            this.BodyContentGrid.Children.Add(jazzTitleLabel, 1, 4);
            var JazzTapGesture = new TapGestureRecognizer();
            JazzTapGesture.Tapped += (s, e) =>
            {
                JazzTapped(s, e);
            };
            JazzClickableView.GestureRecognizers.Add(JazzTapGesture);

            this.musicalTheatreImg = new Image
            {
                Source = HarmonySelectGenre.GenreMusicalTheatre.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The two-word caption "Musical Theatre" is the same text that OnContinueTapped sends
            // as the user property and compares with library names, including the space and the
            // capital T.
            var musicalTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Musical Theatre",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var MusicalClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            this.BodyContentGrid.Children.Add(musicalTheatreImg, 3, 3);
            this.BodyContentGrid.Children.Add(MusicalClickableView, 3, 3);
            this.BodyContentGrid.Children.Add(musicalTitleLabel, 3, 4);
            var MusicalTapGesture = new TapGestureRecognizer();
            MusicalTapGesture.Tapped += (s, e) =>
            {
                // The overlay variable is named Musical, but it routes to MusicalTheatreTapped,
                // which toggles musicalTheatreImg.
                MusicalTheatreTapped(s, e);
            };
            MusicalClickableView.GestureRecognizers.Add(MusicalTapGesture);

            /////Country/Pop

            this.countryImg = new Image
            {
                Source = HarmonySelectGenre.GenreCountry.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var countryTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Country",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var CountryClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The third pair starts at row 6, with Country on the left and Pop on the right.
            this.BodyContentGrid.Children.Add(countryImg, 1, 6);
            this.BodyContentGrid.Children.Add(CountryClickableView, 1, 6);
            this.BodyContentGrid.Children.Add(countryTitleLabel, 1, 7);
            var CountryTapGesture = new TapGestureRecognizer();
            CountryTapGesture.Tapped += (s, e) =>
            {
                CountryTapped(s, e);
            };
            CountryClickableView.GestureRecognizers.Add(CountryTapGesture);

            this.popImg = new Image
            {
                Source = HarmonySelectGenre.GenrePop.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var popTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Pop",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var popClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            this.BodyContentGrid.Children.Add(popImg, 3, 6);
            this.BodyContentGrid.Children.Add(popClickableView, 3, 6);
            this.BodyContentGrid.Children.Add(popTitleLabel, 3, 7);
            var popTapGesture = new TapGestureRecognizer();
            popTapGesture.Tapped += (s, e) =>
            {
                PopTapped(s, e);
            };
            popClickableView.GestureRecognizers.Add(popTapGesture);

            //Folk + A Capella
            this.folkImg = new Image
            {
                Source = HarmonySelectGenre.GenreFolk.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var folkTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Folk",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var folkClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // On screen Folk comes before A Capella, in row 9. Its flag, however, is checked after
            // Rock in OnContinueTapped, so the screen order and the order in which ids are saved
            // differ.
            this.BodyContentGrid.Children.Add(folkImg, 1, 9);
            this.BodyContentGrid.Children.Add(folkClickableView, 1, 9);
            this.BodyContentGrid.Children.Add(folkTitleLabel, 1, 10);
            var folkTapGesture = new TapGestureRecognizer();
            folkTapGesture.Tapped += (s, e) =>
            {
                FolkTapped(s, e);
            };
            folkClickableView.GestureRecognizers.Add(folkTapGesture);

            this.acapellaImg = new Image
            {
                Source = HarmonySelectGenre.GenreAcapella.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The caption spells "A Capella" with a space, while the acapella field and method
            // names have none. Only the spaced literal is used when matching library names.
            var acapellaTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "A Capella",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var acapellaClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // A Capella sits to the right of Folk at column 3, row 9.
            this.BodyContentGrid.Children.Add(acapellaImg, 3, 9);
            this.BodyContentGrid.Children.Add(acapellaClickableView, 3, 9);
            this.BodyContentGrid.Children.Add(acapellaTitleLabel, 3, 10);
            var acapellaTapGesture = new TapGestureRecognizer();
            acapellaTapGesture.Tapped += (s, e) =>
            {
                AcapellaTapped(s, e);
            };
            acapellaClickableView.GestureRecognizers.Add(acapellaTapGesture);

            //Barbershop/Bluegrass
            this.barbershopImg = new Image
            {
                Source = HarmonySelectGenre.GenreBarbershop.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var barberTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Barbershop",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var barberClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The fifth pair starts at row 12. It is the last pair whose image, caption and gap
            // rows are all defined with fixed heights.
            this.BodyContentGrid.Children.Add(barbershopImg, 1, 12);
            this.BodyContentGrid.Children.Add(barberClickableView, 1, 12);
            this.BodyContentGrid.Children.Add(barberTitleLabel, 1, 13);
            var barberTapGesture = new TapGestureRecognizer();
            barberTapGesture.Tapped += (s, e) =>
            {
                BarbershopTapped(s, e);
            };
            barberClickableView.GestureRecognizers.Add(barberTapGesture);

            this.bluegrassImg = new Image
            {
                Source = HarmonySelectGenre.GenreBluegrass.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var bluegrassTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Bluegrass",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var bluegrassClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            this.BodyContentGrid.Children.Add(bluegrassImg, 3, 12);
            this.BodyContentGrid.Children.Add(bluegrassClickableView, 3, 12);
            this.BodyContentGrid.Children.Add(bluegrassTitleLabel, 3, 13);
            var bluegrassTapGesture = new TapGestureRecognizer();
            bluegrassTapGesture.Tapped += (s, e) =>
            {
                BluegrassTapped(s, e);
            };
            bluegrassClickableView.GestureRecognizers.Add(bluegrassTapGesture);

            //Rock/Other
            this.rockImg = new Image
            {
                Source = HarmonySelectGenre.GenreRock.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var rockTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Rock",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var rockClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The grid defines rows 0 to 14, so rows 15 and 16 are beyond the last definition.
            // Grid then adds extra auto-sized rows for the Rock and Other tiles.
            this.BodyContentGrid.Children.Add(rockImg, 1, 15);
            // The Rock overlay goes into the same row 15 cell as rockImg and is added after it, so
            // it sits on top just as in the other cells.
            this.BodyContentGrid.Children.Add(rockClickableView, 1, 15);
            // Captions for the last pair go in row 16.
            this.BodyContentGrid.Children.Add(rockTitleLabel, 1, 16);
            var rockTapGesture = new TapGestureRecognizer();
            rockTapGesture.Tapped += (s, e) =>
            {
                RockTapped(s, e);
            };
            rockClickableView.GestureRecognizers.Add(rockTapGesture);

            this.otherImg = new Image
            {
                Source = HarmonySelectGenre.GenreOther.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var otherTitleLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Other",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var otherClickableView = new BoxView
            {
                WidthRequest = UIHelper.ConvertPxToDip(210),
                HeightRequest = UIHelper.ConvertPxToDip(210),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            // Other shares row 15 with Rock and sits in column 3. Its flag is the last one checked
            // in OnContinueTapped.
            this.BodyContentGrid.Children.Add(otherImg, 3, 15);
            this.BodyContentGrid.Children.Add(otherClickableView, 3, 15);
            this.BodyContentGrid.Children.Add(otherTitleLabel, 3, 16);
            var otherTapGesture = new TapGestureRecognizer();
            otherTapGesture.Tapped += (s, e) =>
            {
                OtherTapped(s, e);
            };
            otherClickableView.GestureRecognizers.Add(otherTapGesture);

            // Added after the navbar grid, which makes the tile grid the second section of
            // MainContainer.
            MainContainer.Children.Add(this.BodyContentGrid);
        }

        /// <summary>
        /// Builds the third section, which carries the Continue button. Its EndAndExpand vertical
        /// option lets it take spare height in MainContainer and settle toward the end of the
        /// stack.
        /// </summary>
        private void ConstructFooter()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0
            };
            // The 40 row sits above the button and separates the last tile captions from Continue.
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            // The 3.15 star row takes whatever height is left under the button. The button sits in
            // row 1, which is 90 px tall, the same as the frame's HeightRequest.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The frame asks for 560 by 90 through ConvertPxToDip, and the 90 matches the height
            // of the row it is placed in. It has no padding, so its content fills the whole frame.
            this.btnFrameContinue = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.HarmonyPurple.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            // Like the tile overlays, this lambda only forwards to OnContinueTapped, which returns
            // at once if a run is already marked as in progress.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnContinueTapped(s, e);
            };
            btnFrameContinue.GestureRecognizers.Add(tapGestureRecognizer);

            // The stack layout centres the label both ways inside the padding-free frame.
            var childStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var btnLabel = new CustomLabelMedium
            {
                Text = "Continue",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18),
            };
            childStackLayout.Children.Add(btnLabel);

            this.btnFrameContinue.Content = childStackLayout;
            // Column 1, row 1 places the button in the middle column's 90 row.
            grid.Children.Add(this.btnFrameContinue, 1, 1);

            // Added as the third section, after the tile grid.
            MainContainer.Children.Add(grid);
        }

        private void ConstructFooterSpacing()
        {
            // A fixed 10 px bottom strip adds space below the footer grid at the end of the page.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.ConvertPxToDip(10),
            };
            // The grid has no children, so its three columns only mirror the other sections. Its
            // single 10 row and its HeightRequest give the strip its height.
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Added last, so it is the bottom child of MainContainer.
            MainContainer.Children.Add(grid);
        }

        #endregion

        /// <summary>
        /// BtnBackTapped runs the same logic as Continue, so it saves the current selection and
        /// goes forward to the song book rather than back. No view in this page wires it up.
        /// </summary>
        public void BtnBackTapped(object sender, EventArgs e)
        {
            // Because it calls OnContinueTapped, it shares the isNavigating guard. Calling it
            // while a Continue run is marked in progress does nothing.
            this.OnContinueTapped(sender, e);
        }

        /// <summary>
        /// This is one of twelve identical toggles, one per tile. The bool records whether the tile
        /// is selected, and the image swaps between a plain source and a highlighted source. The
        /// plain source must match the one set in ConstructBody, or the first tap shows the wrong
        /// state.
        /// </summary>
        public void RockTapped(object sender, EventArgs e)
        {
            // Worked parity example: one tap selects Rock, a second tap clears it and a third
            // selects it again. Only the flag value at the moment Continue is tapped counts.
            if (this.rockTapped)
            {
                // Deselecting restores the plain GenreRock source, the same one set when the tile
                // was built.
                this.rockImg.Source = HarmonySelectGenre.GenreRock.DescriptionAttribute();
                this.rockTapped = false;
            }
            else
            {
                // The size is set again to the same 210 px value used in ConstructBody. When a
                // tile is deselected, the size is not set back.
                this.rockImg.Source = HarmonySelectGenre.GenreRockActive.DescriptionAttribute();
                rockImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                rockImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.rockTapped = true;
            }
        }

        /// <summary>
        /// The same toggle as RockTapped, for popImg at column 3, row 6. Its flag is the sixth one
        /// checked in OnContinueTapped.
        /// </summary>
        public void PopTapped(object sender, EventArgs e)
        {
            if (this.popTapped)
            {
                this.popImg.Source = HarmonySelectGenre.GenrePop.DescriptionAttribute();
                this.popTapped = false;
            }
            else
            {
                this.popImg.Source = HarmonySelectGenre.GenrePopActive.DescriptionAttribute();
                popImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                popImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.popTapped = true;
            }
        }

        /// <summary>
        /// Toggles bluegrassImg at column 3, row 12. Its flag is the ninth one checked in
        /// OnContinueTapped.
        /// </summary>
        public void BluegrassTapped(object sender, EventArgs e)
        {
            if (this.bluegrassTapped)
            {
                this.bluegrassImg.Source = HarmonySelectGenre.GenreBluegrass.DescriptionAttribute();
                this.bluegrassTapped = false;
            }
            else
            {
                this.bluegrassImg.Source = HarmonySelectGenre.GenreBluegrassActive.DescriptionAttribute();
                bluegrassImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                bluegrassImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.bluegrassTapped = true;
            }
        }

        /// <summary>
        /// Toggles countryImg at column 1, row 6. Its flag is checked fifth in OnContinueTapped.
        /// </summary>
        public void CountryTapped(object sender, EventArgs e)
        {
            if (this.countryTapped)
            {
                this.countryImg.Source = HarmonySelectGenre.GenreCountry.DescriptionAttribute();
                this.countryTapped = false;
            }
            else
            {
                this.countryImg.Source = HarmonySelectGenre.GenreCountryActive.DescriptionAttribute();
                countryImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                countryImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.countryTapped = true;
            }
        }

        /// <summary>
        /// Toggles gospelImg at column 3, row 0. Its flag is checked second, so any later selected
        /// genre replaces Gospel in the user property.
        /// </summary>
        public void GospelTapped(object sender, EventArgs e)
        {
            if (this.gospelTapped)
            {
                this.gospelImg.Source = HarmonySelectGenre.GenreGospel.DescriptionAttribute();
                this.gospelTapped = false;
            }
            else
            {
                this.gospelImg.Source = HarmonySelectGenre.GenreGospelActive.DescriptionAttribute();
                gospelImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                gospelImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.gospelTapped = true;
            }
        }

        /// <summary>
        /// Toggles folkImg at column 1, row 9. Folk appears before Rock on screen, but its flag is
        /// checked eleventh, after Rock.
        /// </summary>
        public void FolkTapped(object sender, EventArgs e)
        {
            if (this.folkTapped)
            {
                this.folkImg.Source = HarmonySelectGenre.GenreFolk.DescriptionAttribute();
                this.folkTapped = false;
            }
            else
            {
                this.folkImg.Source = HarmonySelectGenre.GenreFolkActive.DescriptionAttribute();
                folkImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                folkImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.folkTapped = true;
            }
        }

        /// <summary>
        /// Toggles choralImg at column 1, row 0. Its flag is checked first, so Choral is left as
        /// the Genre user property only when it is the sole selection.
        /// </summary>
        public void ChoralTapped(object sender, EventArgs e)
        {
            if (this.choralTapped)
            {
                this.choralImg.Source = HarmonySelectGenre.GenreChoral.DescriptionAttribute();
                choralTapped = false;
            }
            else
            {
                this.choralImg.Source = HarmonySelectGenre.GenreChoralActive.DescriptionAttribute();
                choralImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                choralImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.choralTapped = true;
            }
        }

        /// <summary>
        /// Toggles jazzImg at column 1, row 3. Its flag is checked third in OnContinueTapped.
        /// </summary>
        public void JazzTapped(object sender, EventArgs e)
        {
            if (this.jazzTapped)
            {
                this.jazzImg.Source = HarmonySelectGenre.GenreJazz.DescriptionAttribute();
                jazzTapped = false;
            }
            else
            {
                this.jazzImg.Source = HarmonySelectGenre.GenreJazzActive.DescriptionAttribute();
                jazzImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                jazzImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                jazzTapped = true;
            }
        }

        /// <summary>
        /// Toggles musicalTheatreImg at column 3, row 3. Its flag is checked fourth and matched
        /// with the spaced name Musical Theatre.
        /// </summary>
        public void MusicalTheatreTapped(object sender, EventArgs e)
        {
            if (this.musicalTheatreTapped)
            {
                this.musicalTheatreImg.Source = HarmonySelectGenre.GenreMusicalTheatre.DescriptionAttribute();
                musicalTheatreTapped = false;
            }
            else
            {
                this.musicalTheatreImg.Source = HarmonySelectGenre.GenreMusicalTheatreActive.DescriptionAttribute();
                musicalTheatreImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                musicalTheatreImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                musicalTheatreTapped = true;
            }
        }

        /// <summary>
        /// Toggles acapellaImg at column 3, row 9. Its flag is checked seventh and matched as A
        /// Capella.
        /// </summary>
        public void AcapellaTapped(object sender, EventArgs e)
        {
            if (this.acapellaTapped)
            {
                this.acapellaImg.Source = HarmonySelectGenre.GenreAcapella.DescriptionAttribute();
                acapellaTapped = false;
            }
            else
            {
                this.acapellaImg.Source = HarmonySelectGenre.GenreAcapellaActive.DescriptionAttribute();
                acapellaImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                acapellaImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                acapellaTapped = true;
            }
        }

        /// <summary>
        /// Toggles barbershopImg at column 1, row 12. Its flag is checked eighth in
        /// OnContinueTapped.
        /// </summary>
        public void BarbershopTapped(object sender, EventArgs e)
        {
            if (this.barbershopTapped)
            {
                this.barbershopImg.Source = HarmonySelectGenre.GenreBarbershop.DescriptionAttribute();
                barbershopTapped = false;
            }
            else
            {
                this.barbershopImg.Source = HarmonySelectGenre.GenreBarbershopActive.DescriptionAttribute();
                barbershopImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                barbershopImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                barbershopTapped = true;
            }
        }

        /// <summary>
        /// Toggles otherImg at column 3, row 15. Its flag is checked last, so whenever Other is
        /// selected it is the value left in the Genre user property.
        /// </summary>
        public void OtherTapped(object sender, EventArgs e)
        {
            if (this.otherTapped)
            {
                this.otherImg.Source = HarmonySelectGenre.GenreOther.DescriptionAttribute();
                this.otherTapped = false;
            }
            else
            {
                this.otherImg.Source = HarmonySelectGenre.GenreOtherActive.DescriptionAttribute();
                otherImg.HeightRequest = UIHelper.ConvertPxToDip(210);
                otherImg.WidthRequest = UIHelper.ConvertPxToDip(210);
                this.otherTapped = true;
            }
        }

        #region Event Handlers
        /// <summary>
        /// OnAppearing re-arms Continue whenever the page is shown again. base.OnAppearing is not
        /// called here.
        /// </summary>
        protected override void OnAppearing()
        {
            // This also runs on the first display, when the flag is already false by default. It
            // has an effect when the page is shown again while a run is still marked in progress.
            this.isNavigating = false;
        }

        /// <summary>
        /// Handles the Continue tap. It logs each selected genre, maps the selections to library
        /// genre ids, saves them for the current user, then opens the song book behind the loading
        /// screen. Failures are reported to App Center and leave the page usable for another try.
        /// </summary>
        private async void OnContinueTapped(object sender, EventArgs e)
        {
            // Guard against double taps. A second tap that arrives while the first is still
            // running returns here, so genres are not saved twice and two song book pages are not
            // pushed.
            if (this.isNavigating)
            {
                // Returning early leaves the current selections, flags and tile images untouched.
                return;
            }

            // The flag is set before any work starts and is cleared only in the catch block or by
            // OnAppearing. After a successful run it stays true, because this page is removed from
            // navigation.
            this.isNavigating = true;
            // An async void handler has no caller that receives its exceptions. The catch below is
            // therefore the only place a failure in this run is handled.
            try
            {
                // The session must already hold a SessionUser. If it does not, this line throws,
                // and the catch below resets the guard so the user can tap Continue again.
                var userId = SessionHandler.Use<SessionUser>().UserId;
                // The genre list is fetched again on every Continue tap. This keeps the name-to-id
                // mapping in step with the song library instead of relying on ids stored in the
                // app.
                var genreResponse = new SongList().GetGenres();
                // Only GenreId and Name are kept. The matching below compares Name against the
                // exact tile captions, so a library name that differs in case, spelling or
                // spacing, such as "Acapella" against "A Capella", adds no id for that tile.
                this.genreIds = genreResponse.Genres.Select(f =>
                    new GenreDTO()
                    {
                        GenreId = f.GenreId,
                        Name = f.Name,
                    }).ToList();
                // Ids are added in the fixed order of the checks below, not in the order the user
                // tapped the tiles. If the library lists a name more than once, every matching id
                // is added, so duplicates can reach the save call.
                List<int> userSelectedGenres = new List<int>();

                // Each selected tile does three things: it logs its own event, it overwrites the
                // single "Genre" user property, and it adds the ids whose name matches. Because
                // the property is set again by each later selected tile, it ends up holding only
                // the last selected genre in this order, with Other last. For example, picking
                // Choral and Rock leaves the property as "Rock".
                if (this.choralTapped)
                {
                    // The event name comes from the ChoralSelected enum value through
                    // DescriptionAttribute. One event is logged per selected tile, so choosing
                    // three tiles logs three separate events in one run.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.ChoralSelected.DescriptionAttribute());
                    // The user property is set before the id lookup. Analytics therefore records
                    // the genre even when no library genre matches the name.
                    fireAnalyticalEvents.SetUserProperty("Genre","Choral");
                    // The loop scans the whole genre list without stopping at the first match, so
                    // every entry named exactly Choral adds its id.
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Choral")
                        {
                            // Worked example: the library returns Choral with id 4 and Pop with id
                            // 9, and the user selected Pop and then Choral. The list becomes [4,
                            // 9], with Choral first because its check runs first.
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }
                if (this.gospelTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.GospelSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Gospel");
                    // Gospel ids always follow any Choral ids in the list, because the blocks run
                    // in this fixed order whatever the tap order was.
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Gospel")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }

                if (this.jazzTapped)
                {
                    // The analytics calls run before the lookup, so a selected tile is logged even
                    // when the library has no genre with its name.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.JazzSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Jazz");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Jazz")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }
                if (this.musicalTheatreTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.MusicalTheatreSelected.DescriptionAttribute());
                    // The property value uses the same spaced form as the caption and the match
                    // literal on the next lines.
                    fireAnalyticalEvents.SetUserProperty("Genre", "Musical Theatre");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Musical Theatre")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }

                // Country is the fifth check. The order of these blocks, not the screen layout,
                // decides the order of the ids passed to the save call.
                if (this.countryTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CountrySelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Country");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Country")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }
                if (this.popTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PopSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Pop");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Pop")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }

                if (this.acapellaTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.AcapellaSelected.DescriptionAttribute());
                    // The property value and the match literal both keep the space in A Capella.
                    fireAnalyticalEvents.SetUserProperty("Genre", "A Capella");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "A Capella")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }
                if (this.barbershopTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.BarbershopSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Barbershop");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Barbershop")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }
                if (this.bluegrassTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.BluegrassSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Bluegrass");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Bluegrass")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }

                // Rock is the tenth check. Picking Rock alone leaves the property as Rock, but
                // Rock together with Folk leaves it as Folk, because the Folk check comes next.
                if (this.rockTapped)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.RockSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Rock");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Rock")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }
                if (this.folkTapped)
                {
                    // Folk is checked out of its screen order, between Rock and Other. Its ids
                    // therefore come after Rock's in the saved list.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.FolkSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre","Folk");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Folk")
                        {
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }

                if (this.otherTapped)
                {
                    // Other is the last check, so whenever it is selected the Genre property ends
                    // as Other.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.OtherSelected.DescriptionAttribute());
                    fireAnalyticalEvents.SetUserProperty("Genre", "Other");
                    foreach (var genre in genreIds)
                    {
                        if (genre.Name == "Other")
                        {
                            // After this last check, userSelectedGenres holds ids in check order
                            // and may be empty. It is passed unchanged to the save call.
                            userSelectedGenres.Add(genre.GenreId);
                        }
                    }
                }

                // This runs even when nothing was selected or nothing matched. In that case the
                // list passed is empty and the app still moves on to the song book. Navigation
                // comes only after this call, so an exception thrown while saving keeps the user
                // on this page.
                new Register().AddUserSelectedGenre(userSelectedGenres, userId);

                // The page pushes the song book first and then removes itself. The user lands on
                // the song book, and the back button cannot return to genre selection.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    // PushToNavigationSafe opens the song book page by type. No selection data is
                    // handed over here, so the only record of the choice is the save call above.
                    App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>();
                    // Passing this removes exactly the page instance that ran the handler, after
                    // the song book has been pushed in the same delegate.
                    App.CurrentEvsaRix.RemovePageSafe(this);
                });

            }
            catch (Exception exception)
            {
                // The guard is reset so the user can tap Continue again after a failure. Any
                // selections and analytics events logged before the failure are not rolled back,
                // so a retry logs them again.
                this.isNavigating = false;
                // Crashes.TrackError reports the handled exception to App Center. Nothing is shown
                // to the user, so after a failure the page stays in place with its tiles still
                // selected.
                Crashes.TrackError(exception);
            }
        }
        #endregion
    }
}
