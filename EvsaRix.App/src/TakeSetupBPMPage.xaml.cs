/*
 * Lets the user choose a song's tempo in beats per minute, from 40 to 220, and then moves on to
 * the next setup step. After InitializeComponent, ConstructNavbar, ConstructBody and
 * ConstructFooter build the whole screen in code, appending a back bar, a tempo reference table
 * with the tempo controls, and a save button to MainContainer in that order. A slider and a
 * numeric text box edit the same value, and both write it into the bpm field. SaveTapped reads bpm
 * and branches on the constructor that was used. A Song-built page stores the tempo and opens
 * calibration or practice, while a songbook-built page passes the tempo into a new photo-scan view
 * model for the scan page.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.TakePhoto;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakeSetupBPMPage : ContentPage
    {
        /// <summary>
        /// Inclusive tempo range. It sets the slider's Minimum and Maximum and the labels at either
        /// end of the slider, and OnBpmTextSet rejects typed values outside it.
        /// </summary>
        const int bpmMin = 40, bpmMax = 220;

        /// <summary>
        /// Only navBarGrid and BodyGrid are kept as fields; the footer grid is a local in
        /// ConstructFooter.
        /// </summary>
        Grid navBarGrid, BodyGrid;
        /// <summary>
        /// Captured through Assign inside ConstructBody, so it stays null until that method has
        /// run. The focus handlers and the slider handler all depend on it.
        /// </summary>
        CustomControls.CustomTextBox BpmTextBox;
        /// <summary>
        /// Also captured through Assign in ConstructBody. OnBpmTextSet and ResetBpmTextBox move it
        /// to match the text box.
        /// </summary>
        CustomControls.CustomSlider BpmSlider;
        /// <summary>
        /// Created fresh on every save from the songbook path and handed to the scan page; nothing
        /// else reads it.
        /// </summary>
        ViewModels.PhotoScanViewModel PhotoScan;
        private IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Set only by the SongBookViewModel constructor, so it stays null when the page is built
        /// from a Song.
        /// </summary>
        ViewModels.SongBookViewModel songbookModel;
        /// <summary>
        /// Set only by the Song constructor. The main-menu save path uses its ID and passes it on
        /// to the next page.
        /// </summary>
        Song song;
        /// <summary>
        /// Current tempo and the single value SaveTapped saves. It starts at 125, which is also the
        /// fallback that OnBpmTextSet and ResetBpmTextBox write, and it changes only in
        /// OnBpmTextSet and OnSliderValueChanged.
        /// </summary>
        int bpm = 125;
        /// <summary>
        /// True only for the Song constructor. It makes SaveTapped update the stored song rather
        /// than start a photo scan.
        /// </summary>
        bool isFromMainMenu;

        /// <summary>
        /// Entry used from the songbook flow. It keeps the view model for the back button and the
        /// scan step, and it alone logs the BPM-screen analytics event.
        /// </summary>
        public TakeSetupBPMPage(ViewModels.SongBookViewModel sbvm)
        {
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            // The page draws its own back arrow in ConstructNavbar, so the platform navigation bar
            // is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            songbookModel = sbvm;

            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.SongBPMTapped.DescriptionAttribute());
            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.Standard_White.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.Standard_White.DescriptionAttribute());

            // Order matters: each Construct method appends to MainContainer, so the stack reads
            // nav bar, body, footer from top to bottom.
            ConstructNavbar();
            ConstructBody();
            ConstructFooter();

            // Zero spacing keeps the three sections flush; the gaps between them come only from
            // the fixed-height rows inside each grid.
            MainContainer.Spacing = 0;
            // On iOS the top padding is 50 with 20 at the bottom; on every other platform it is 20
            // at the top and nothing at the bottom.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 50, 0, 20);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 20, 0, 0);
            }
        }

        /// <summary>
        /// Entry used when a stored song needs its tempo. Both fields are set before the controls
        /// are built so that SaveTapped finds them. No analytics event is logged here and
        /// songbookModel is left unset.
        /// </summary>
        public TakeSetupBPMPage(Song Song)
        {

            isFromMainMenu = true;
            song = Song;
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            NavigationPage.SetHasNavigationBar(this, false);
            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.Standard_White.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.Standard_White.DescriptionAttribute());

            ConstructNavbar();
            ConstructBody();
            ConstructFooter();

            MainContainer.Spacing = 0;
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 50, 0, 20);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 20, 0, 0);
            }
        }


        /// <summary>
        /// Three rows (80 and 30 units) and three columns in 1:8:1 proportion. Only the first cell
        /// is used, and it holds the back arrow together with a larger invisible tap target.
        /// </summary>
        void ConstructNavbar()
        {
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Heights pass through UIHelper.ConvertPxToDip, like every fixed size on this page.
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(30) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }); // controls
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) }); // space
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });


            // Transparent box behind the arrow. Its negative margins stretch it past its cell, so
            // taps near the small arrow also trigger BtnBackTapped.
            BoxView btnBackCover = new BoxView { HeightRequest = UIHelper.ConvertPxToDip(60), WidthRequest = UIHelper.ConvertPxToDip(60), Margin = new Thickness(0, -40, -40, -40), BackgroundColor = Color.Transparent };
            // Both handlers pass null sender and args; BtnBackTapped uses neither.
            btnBackCover.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => BtnBackTapped(null, null)) });

            Image btnBack = new Image { Source = UniversalImages.BackArrow.DescriptionAttribute(), HeightRequest = UIHelper.ConvertPxToDip(30), WidthRequest = UIHelper.ConvertPxToDip(30), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(10, 0, 0, 0) };
            btnBack.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => BtnBackTapped(null, null)) });

            // Both views share cell (0,0). The cover goes in first so the arrow draws above it.
            navBarGrid.Children.Add(btnBackCover, 0, 0);
            navBarGrid.Children.Add(btnBack, 0, 0);


            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds a 13-row, three-column grid whose centre column (8 of 10 star units) holds every
        /// item. Even rows are content and odd rows are fixed spacers: heading at row 0, line image
        /// at row 2, tempo table at row 4, tempo caption at row 6, text box at row 8, slider at row
        /// 10. Row 12 stays empty.
        /// </summary>
        void ConstructBody()
        {
            BodyGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // Rows 0, 4 and 6 size to their content; the remaining rows have fixed heights of 50,
            // 90 or 300 units.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            // Row 2 is 300 units high and holds the line image added below.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(300) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });            
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
    
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // left side
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) }); // center
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // right side

            // Added to MainContainer before it is filled. The children added afterwards still
            // appear because the grid lays them out when they are added.
            MainContainer.Children.Add(BodyGrid);

            // Heading frame with transparent border and no shadow, so only its centred label
            // shows.
            Frame SwipeSection = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new CustomControls.CustomLabelMedium()
                        {
                            Text = "How fast or slow is your song?",
                            TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                            FontSize = UIHelper.FontSizeScaleConverter(18),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(0, 0, 0, 0)
                        }
                    }
                }
            };
            // Grid.Children.Add(view, left, top): column 1, row 0.
            BodyGrid.Children.Add(SwipeSection, 1, 0);

            Image StraightLine = new Image
            {
                Source = AddSongProcess.Line_Up.DescriptionAttribute(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
            };

            // Column 1, row 2, the 300-unit row; the image is centred and anchored to the row's
            // top.
            BodyGrid.Children.Add(StraightLine, 1, 2);




            // Create first grid
            Frame TemposSection = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Standard_Black2.DescriptionAttribute()),
                HasShadow = false,
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Content = new Grid
                {
                    Margin = new Thickness(10, 10, 10, 10),
                    Padding = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    RowDefinitions =
                    {
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=UIHelper.ConvertPxToDip(30) },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=UIHelper.ConvertPxToDip(50) },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=UIHelper.ConvertPxToDip(40) },
                        new RowDefinition { Height=GridLength.Auto },
                        new RowDefinition { Height=UIHelper.ConvertPxToDip(30) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }, //1
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }, //2
                    },

                    Children =
                    {
                        // Horizontal lines
                        {new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex(HarmonyStandards.Standard_Gray1.DescriptionAttribute()), Margin = new Thickness(-5, 0, -5, 0) }, 0, 3, 5, 6},
                        {new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex(HarmonyStandards.Standard_Gray1.DescriptionAttribute()), Margin = new Thickness(-5, 0, -5, 0) }, 0, 3, 7, 8},
                        {new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex(HarmonyStandards.Standard_Gray1.DescriptionAttribute()), Margin = new Thickness(-5, 0, -5, 0)}, 0, 3, 9, 10 },
                   
                        // Legend 
                        {new CustomControls.CustomLabelMedium
                            {
                        // The table grid inside TemposSection has 13 rows and columns weighted
                        // 4:3:3. Each tempo row puts a description in column 0, the Italian
                        // marking in column 1 and a bold BPM figure in column 2. The title and
                        // subtitle span all three columns through the (left, right, top, bottom)
                        // form, here columns 0–3 and row 0–1.
                        Text = "Common Tempo Markings",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(18),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 3, 0, 1},
                        {new CustomControls.CustomLabelMedium
                           
                            {
                        // Row 2 in the table; row 1 (30 units) separates it from the title, and
                        // row 3 (50 units) comes before the first tempo row.
                        Text = "BPM = beats per minute",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(14),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 3, 2, 3},

                        // Very Slow
                        { new CustomControls.CustomLabelMedium
                            {
                        // Tempo rows run from 4 to 9. The (column, row) form places this label at
                        // column 0, row 4, with no span.
                        Text = "Very Slow",
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 4},
                            {new CustomControls.CustomLabelMedium
                            {
                        // Marking text is built as a FormattedString so the single span can be
                        // italic. Its size is set on the span, not on the label.
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text = "Largo", FontAttributes=FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) },
                                }
                        },
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 1, 4},
                                 {new CustomControls.CustomLabelHeavy
                            {
                        // The BPM figures shown here are fixed text. They do not feed the slider
                        // and are not checked against bpmMin or bpmMax.
                        Text = "50 BPM",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 2, 4},
                            { new CustomControls.CustomLabelMedium
                            {
                        // Row 5 also holds one of the three gray BoxViews declared at the top of
                        // Children, spanning all columns. Those boxes were added before any label,
                        // so they draw underneath, shading rows 5, 7 and 9 as bands behind the
                        // text. Their margins of -5 on each side push the shading slightly past
                        // the text columns.
                        Text = "Slow and \"at ease\"",
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 5},
                            {new CustomControls.CustomLabelMedium
                            {
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text = "Adagio", FontAttributes=FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) },
                                }
                        },
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)}, 1, 5},
                                 {new CustomControls.CustomLabelHeavy
                            {
                        // Column 2 of row 5; the heavy label style sets the figures apart from the
                        // description and marking.
                        Text = "70 BPM",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 2, 5},

                    // walking speed
                        {new CustomControls.CustomLabelMedium
                            {
                        // Row 6 has no gray box, so it stays unshaded between the bands of rows 5
                        // and 7.
                        Text = "Walking speed",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 6},

                            {new CustomControls.CustomLabelMedium
                            {
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text = "Andante", FontAttributes=FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) },
                                }
                        },
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)}, 1, 6},

                                 {new CustomControls.CustomLabelHeavy
                            {
                        // Column 2 of row 6; the figure is centred while the two text columns are
                        // start-aligned.
                        Text = "85 BPM",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 2, 6},

                    // moderate           
                        {new CustomControls.CustomLabelMedium
                            {
                        // Row 7 is the second shaded band.
                        Text = "Moderate",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 7},

                            {new CustomControls.CustomLabelMedium
                            {
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text = "Moderato", FontAttributes=FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) },
                                }
                        },
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)}, 1, 7},

                                 {new CustomControls.CustomLabelHeavy
                            {
                        // Column 2 of row 7, the same centred figure style as the rows above.
                        Text = "110 BPM",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 2, 7},

                    // fast           
                           {new CustomControls.CustomLabelMedium
                            {
                        // Row 8, another unshaded row between two bands.
                        Text = "Fast",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 8},

                            {new CustomControls.CustomLabelMedium
                            {
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text = "Vivace", FontAttributes=FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) },
                                }
                        },
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)}, 1, 8},
                                 {new CustomControls.CustomLabelHeavy
                            {
                        // Column 2 of row 8.
                        Text = "140 BPM",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 2, 8},

                    // very fast
                    {new CustomControls.CustomLabelMedium
                            {
                        // Row 9 is the last shaded band. This label asks for a minimum height of
                        // 200 units, where the other description labels ask for 90.
                        Text = "Very fast",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                                MinimumHeightRequest = UIHelper.ConvertPxToDip(200),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                            }, 0, 9},

                            {new CustomControls.CustomLabelMedium
                            {
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text = "Presto", FontAttributes=FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) },
                                }
                        },
                                TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)}, 1, 9},
                                 {new CustomControls.CustomLabelHeavy
                            {
                        // Column 2 of row 9. Row 10 after it is a fixed 40-unit gap before the
                        // link row.
                        Text = "180 BPM",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            }, 2, 9},

            // covers the more info
                     {new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(100, -20, -10, -20), GestureRecognizers = { new TapGestureRecognizer() {Command = new Command(() => MoreInfoTapped(null, null))} } }, 0, 3, 11, 12},

                        // MORE INFO
                        {new CustomControls.CustomLabelMedium
                            {
                        // Row 11 holds two views with the same tap handler. The transparent box
                        // added just before this label has a left margin of 100 and negative top,
                        // right and bottom margins, extending the tap area beyond the row. Because
                        // the label is added after the box it draws on top, and its own recognizer
                        // covers taps on the text.
                        FormattedText = new FormattedString {
                            Spans =
                            {
                                new Span { Text="Still not sure? Try ", TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(13), },
                                new Span { Text = "SongBPM.com", TextColor = Color.FromHex(HarmonyStandards.Standard_Blue.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(13), },
                                }
                        },
                       HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0),
                        BackgroundColor= Color.Transparent,
                        GestureRecognizers = { new TapGestureRecognizer() {Command = new Command(() => MoreInfoTapped(null, null))} }
                            }, 0, 3, 11, 12}
                   
                    }
                }
            };

            // Column 1, row 4 of the body grid.
            BodyGrid.Children.Add(TemposSection, 1, 4);

            // Caption with a help icon beside it. Tapping the icon opens the tempo tips page, and
            // the pair is centred as a unit in row 6.
            StackLayout plusStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new CustomControls.CustomLabelMedium
                    {
                        Text="Your Song's Tempo",
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(14),
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment=TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 0)
                    },
                    new Image
                    {
                        Source = AddSongProcess.HelpIcon.DescriptionAttribute(),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        GestureRecognizers={ new TapGestureRecognizer() { Command=new Command(() => TempoTipsTapped(null,null))} }
                    },
                }
            };
            // Column 1, row 6.
            BodyGrid.Children.Add(plusStackLayout, 1, 6);

            // Horizontal row of the slide image, an equals sign and a bordered frame. The frame
            // holds the editable number with a trailing BPM label, so the text box reads as an
            // equivalent of the slider.
            StackLayout BPMstack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                   new Image{
                       Source = AddSongProcess.Slide.DescriptionAttribute(),
                       HorizontalOptions = LayoutOptions.Start,
                       VerticalOptions = LayoutOptions.Center,
                   },
                   new CustomControls.CustomLabelMedium
                    {
                        Text="=",
                        FontSize = UIHelper.FontSizeScaleConverter(12),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                    },
                    new Frame
                    {
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        BackgroundColor=Color.Transparent,
                        HasShadow=false,
                        VerticalOptions=LayoutOptions.EndAndExpand,
                        BorderColor = Color.FromHex(HarmonyStandards.Standard_Purple.DescriptionAttribute()),
                        Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        Content = new StackLayout
                        {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                                new CustomControls.CustomTextBox()
                                {
                                    // Starts from the bpm field (125 at construction time). The
                                    // numeric keyboard only narrows what is typed, so OnBpmTextSet
                                    // still validates on unfocus.
                                    Text = bpm.ToString(),
                                    PlaceholderColor = Color.FromHex(HarmonyStandards.Standard_Purple.DescriptionAttribute()),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontSize = UIHelper.FontSizeScaleConverter(14),
                                    Keyboard=Keyboard.Numeric,
                                    TextColor=Color.FromHex(HarmonyStandards.Standard_Purple.DescriptionAttribute()),
                                }.Assign( out BpmTextBox ),
                           
                                new CustomControls.CustomLabelMedium
                                {
                        Text = "BPM",
                        FontSize = UIHelper.FontSizeScaleConverter(12),
                       VerticalOptions = LayoutOptions.Center,
                       HorizontalOptions = LayoutOptions.End,
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                    },

                        },

                        }
                },

                }
            };

            // Handlers are attached only here, after Assign has filled BpmTextBox. Focus clears
            // the box and unfocus parses and validates it, so focusing and leaving without typing
            // resets the value to 125.
            BpmTextBox.Focused += (s, e) => BpmInputFocus(s, e);
            // Validation runs when editing ends, not on every keystroke, so partial entries such
            // as "2" while typing "200" are never rejected.
            BpmTextBox.Unfocused += (s,e) => OnBpmTextSet(s, e);

            // Slider framed by its own range labels. Its initializer sets Maximum before Minimum
            // and Value. Xamarin.Forms rejects a Minimum above the current Maximum, and the
            // default range of 0 to 1 would otherwise clamp the starting value of 125 down to 1.
            StackLayout sliderStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new CustomControls.CustomLabelMedium
                    {
                        // The end labels come from the same constants as the slider range, so
                        // changing bpmMin or bpmMax updates both.
                        Text = bpmMin.ToString(),
                        FontSize = UIHelper.FontSizeScaleConverter(10),
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Center,
                    },
                    new CustomControls.CustomSlider
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        MaxColor = Color.FromHex(HarmonyStandards.Standard_Purple.DescriptionAttribute()),
                        MinColor = Color.FromHex("#8236FF"),
                        Maximum = bpmMax,
                        Minimum = bpmMin,
                        Value = bpm,
                        ThumbColor = Color.Black,
                        ThumbImage = "HH_Add_Song_Slider_Icon.png",
                    }.Assign(out BpmSlider),
                    new CustomControls.CustomLabelMedium
                    {
                        Text = bpmMax.ToString(),
                        FontSize = UIHelper.FontSizeScaleConverter(10),
                        TextColor = Color.FromHex(HarmonyStandards.Standard_Black.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Center,
                        }
                    }
                };


            // Attached after construction, so the initial Value does not fire the handler; the
            // text box already shows the same number.
            BpmSlider.ValueChanged += OnSliderValueChanged;

            // Text box row at row 8 and slider at row 10, both in the centre column.
            BodyGrid.Children.Add(BPMstack, 1, 8);
            BodyGrid.Children.Add(sliderStackLayout,1, 10);

        }

        /// <summary>
        /// Footer grid pinned toward the bottom by EndAndExpand. It has three rows (95, 95, 80
        /// units) and 10:80:10 columns, and the save button sits at column 1, row 1, so the rows
        /// around it act as margins.
        /// </summary>
        void ConstructFooter()
        {
            // Add Tempo button
            Grid footerGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition { Height = UIHelper.ConvertPxToDip(95) },
                    new RowDefinition { Height = UIHelper.ConvertPxToDip(95) },
                    new RowDefinition { Height = UIHelper.ConvertPxToDip(80) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                },
                Children =
                {
                    // Save Tempo buttom
                    {new Frame
                        {
                            // The whole frame carries the tap recognizer, so the button surface
                            // responds, not just its label.
                            Padding = new Thickness(0, 0, 0, 0),
                            BackgroundColor = Color.FromHex(HarmonyStandards.Standard_Yellow.DescriptionAttribute()),
                            HeightRequest = UIHelper.ConvertPxToDip(90),
                            WidthRequest = UIHelper.ConvertPxToDip(560),
                            CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                            HasShadow=true,
                            Content = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Children =
                                {
                                    new CustomControls.CustomLabelMedium
                                    {
                                        // White text on the yellow frame.
                                        Text="Save tempo",
                                        TextColor=Color.White,
                                        FontSize = UIHelper.FontSizeScaleConverter(18),
                                    }
                                }
                            },
                            GestureRecognizers={ new TapGestureRecognizer() { Command=new Command(() => SaveTapped(null,null))} }
                        },1,1
                    },
                }
            };
            // Appended last, after the nav bar and body, so it sits at the bottom of
            // MainContainer.
            MainContainer.Children.Add(footerGrid);
        }



        /// <summary>
        /// Back is handled by pushing a new TakeSetupPage built from songbookModel and then
        /// removing this page, instead of popping. When the page came from the Song constructor,
        /// songbookModel is null at this point.
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            // Pushing before removing keeps a page on the navigation stack at every moment.
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeSetupPage, ViewModels.SongBookViewModel>(songbookModel);
            Navigation.RemovePage(this);
        }
        /// <summary>
        /// Saves the tempo held in bpm. The Song path writes it to the song library and picks the
        /// next page from the record delay. The songbook path carries it into a photo-scan view
        /// model instead.
        /// </summary>
        async void SaveTapped(object sender, EventArgs e)
        {
            if (isFromMainMenu)
            {
                // The storage update and the navigation run inside ExecuteWhileLoadingScreen, so a
                // loading screen covers the work.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    SongList _songList = new SongList();
                    // Stores bpm against the song's ID along with the note value "quarter".
                    _songList.UpdateTempo(song.ID, bpm, "quarter");

                    // A record delay of 0 sends the user to calibration with the song and removes
                    // this page. Any other value goes straight to practice, and on that branch
                    // this page is not removed and no save event is logged.
                    if (CommsManager.GetRecordDelay() == 0)
                    {
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.AddSongSaveTempo.DescriptionAttribute());
                        // The song object is passed to CalibrationStartPage's constructor.
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(song);
                        App.CurrentEvsaRix.RemovePageSafe(this);
                    }
                    else
                        App.CurrentEvsaRix.PushToPracticeSafe(song);
                });

            }
            else
            {
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.AddSongSaveTempo.DescriptionAttribute());
                // A new view model for every save: song name and songbook ID come from
                // songbookModel, the chosen bpm becomes InitialTempo, and ScansReady starts as an
                // empty dictionary.
                PhotoScan = new PhotoScanViewModel { SongName = songbookModel.SongNameForPhoto, InitialTempo = bpm, songbookID = songbookModel.SongbookID, ScansReady = new System.Collections.Generic.Dictionary<int, ScanAndPlayStatus>() };
                // This page stays on the stack under the scan page; only the Song path and the
                // back button remove it.
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeScanPage, ViewModels.PhotoScanViewModel>(PhotoScan);
            }     

        }

        /// <summary>
        /// Copies everything from the stream's current position to its end into a new byte array.
        /// Reading stops at the first Read call that returns 0, and an empty stream yields an empty
        /// array.
        /// </summary>
        public static byte[] ToByteArray(Stream input)
        {
            // 16 KiB chunk buffer reused for every read.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Writes only the bytes actually read, since a Read call can return fewer
                    // bytes than the buffer holds.
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Runs when the text box loses focus. An empty box becomes "125". The text is parsed as a
        /// 16-bit integer, and a value from 40 to 220 updates the slider and bpm. Anything else
        /// resets both controls to 125.
        /// </summary>
        void OnBpmTextSet(object sender, EventArgs e)
        {
            int bpmSet;
            try
            {
                // BpmInputFocus clears the box on focus, so this branch restores 125 when the user
                // leaves without typing. That value then goes through the normal parse and range
                // check.
                if (BpmTextBox.Text == "")
                {
                    BpmTextBox.Text = "125";
                }
                // Convert.ToInt16 throws on text such as "12.5" or "abc", and on values beyond the
                // 16-bit range such as "40000". The catch below handles all of these.
                bpmSet = Convert.ToInt16(BpmTextBox.Text);
                // Both ends are inclusive: "40" and "220" pass, "39" and "221" reset to 125.
                if (bpmSet < bpmMin || bpmSet > bpmMax)
                {
                    ResetBpmTextBox();
                    return;
                }

                // The slider update is queued on the main thread while bpm is set straight away.
                // When the queued move changes the slider, OnSliderValueChanged runs and writes
                // the same number back into the text box and bpm.
                Device.BeginInvokeOnMainThread(() =>
                {
                    BpmSlider.Value = bpmSet;
                });
                // Example: typing "90" makes bpm 90 here, and the slider reaches 90 once the
                // queued call runs.
                bpm = bpmSet;

            }
            catch (Exception ex)
            {
                // A parse failure falls back to 125 and is reported to App Center through
                // Crashes.TrackError instead of being rethrown.
                ResetBpmTextBox();
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Restores both controls to 125 directly, without checking the range. Moving the slider
        /// raises ValueChanged when its value actually changes, and that handler sets bpm to 125.
        /// </summary>
        void ResetBpmTextBox()
        {
            BpmTextBox.Text = "125";
            BpmSlider.Value = 125;
        }

        /// <summary>
        /// Keeps the text box and bpm in step with the slider. The value is rounded to a whole
        /// number first, for example 97.6 becomes 98.
        /// </summary>
        void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            // Math.Round uses banker's rounding by default, so 96.5 becomes 96 and 97.5 becomes
            // 98.
            double rounded = Math.Round(args.NewValue);
            // Writing Text here does not re-run OnBpmTextSet, which only listens for the text box
            // losing focus.
            BpmTextBox.Text = rounded.ToString();
            // The rounded value fits in an int because the slider range is 40 to 220.
            bpm = (int)rounded;
        }

        /// <summary>
        /// Opens the tempo tips page on top of this one; bpm and the controls keep their state
        /// underneath.
        /// </summary>
        private void TempoTipsTapped(object sender, EventArgs args)
        {
            App.CurrentEvsaRix.PushToNavigationSafe<TempoTips>();
        }

        /// <summary>
        /// Logs the more-info analytics event and then opens the external tempo lookup site in the
        /// device browser.
        /// </summary>
        private void MoreInfoTapped(object sender, EventArgs args)
        {
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.AddSongSeeMoreInfo.DescriptionAttribute());
            // The task returned by Launcher.OpenAsync is not awaited, so the handler returns
            // before the browser opens.
            Xamarin.Essentials.Launcher.OpenAsync("https://songbpm.com/");
        }

        /// <summary>
        /// Clears the box when it gains focus so a new number can be typed without deleting the old
        /// one; bpm and the slider keep their values until OnBpmTextSet runs.
        /// </summary>
        public void BpmInputFocus(object sender, EventArgs e)
        {
            BpmTextBox.Text = "";
        }

    }
}
