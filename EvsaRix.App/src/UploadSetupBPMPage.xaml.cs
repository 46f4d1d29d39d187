/*
 * Lets the user choose a song's tempo in beats per minute and saves it on the shared
 * SongBookViewModel before moving to the next upload page. The constructor builds the whole screen
 * in code, in a fixed order: ConstructNavbar, then ConstructBody, then ConstructFooter. Each
 * section is added to the MainContainer layout from the XAML. The body holds a reference table of
 * tempo markings, a numeric text box and a 40–220 slider. The text box and slider are kept in step
 * through their event handlers, and both feed the bpm field. SaveTapped reads the typed value
 * first and falls back to bpm, while the back button pushes the setup page again and removes this
 * page after a delay.
 */
using System;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.App.ViewModels;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Windows.Input;
using Device = Xamarin.Forms.Device;
using EvsaRix.App.AddSong.UploadPDF;
using Plugin.Media.Abstractions;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadSetupBPMPage : ContentPage
    {
        /// <summary>
        /// Created in ConstructBody. Its handlers (focus, unfocus) and every method that reads it
        /// are wired up there too, so nothing touches it before it exists.
        /// </summary>
        private CustomTextBox BpmTextBox;
        /// <summary>
        /// Created in ConstructBody with Minimum 40, Maximum 220 and Value 125. OnBpmTextSet and
        /// ResetBpmTextBox set its Value, and its ValueChanged handler writes back into BpmTextBox
        /// and bpm.
        /// </summary>
        private CustomSlider BpmSlider;
        /// <summary>
        /// Holds the back-button row that ConstructNavbar adds to MainContainer first, so it sits
        /// at the top of the page.
        /// </summary>
        private Grid navBarGrid;
        /// <summary>
        /// Holds every body control, from the heading down to the slider. It is placed in
        /// MainContainer between the navbar and the footer.
        /// </summary>
        private Grid BodyGrid;
        /// <summary>
        /// The last accepted tempo. It starts at 125 to match the initial text box text and slider
        /// value. OnBpmTextSet writes it only for in-range typed values, and OnSliderValueChanged
        /// writes it on every slider change. SaveTapped stores it when the text box does not hold a
        /// valid value.
        /// </summary>
        private int bpm = 125;
        private string songName;
        /// <summary>
        /// Resolved once in the constructor and used for three events: page loaded, tempo saved and
        /// more-info tapped.
        /// </summary>
        private IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// The view model passed in by the caller. This page writes UploadSongBPM on it and hands
        /// the same instance to UploadSetupPage (back) or UploadFromStoragePage (save).
        /// </summary>
        private SongBookViewModel songbookModel;
        /// <summary>
        /// The argument must not be null: the constructor reads sbvm.SongNameForPhoto right away,
        /// which would throw a NullReferenceException on a null model.
        /// </summary>
        public UploadSetupBPMPage(SongBookViewModel sbvm)
        {
            // Loads the XAML that defines absLayout and MainContainer. Both are used a few lines
            // below, so this call has to come first.
            InitializeComponent();
            // The page-loaded event is logged on this service a few lines below with no null
            // check, so the platform must have an IFireAnalyticalEvents implementation registered.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();



            // The platform navigation bar is hidden because this page draws its own back button in
            // ConstructNavbar.
            NavigationPage.SetHasNavigationBar(this, false);
            songbookModel = sbvm;
            // The event name sent is the string that the DescriptionAttribute() extension returns
            // for the enum member, not the member name itself.
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.UploadSetupBPMPage_Loaded.DescriptionAttribute());
            songName = songbookModel.SongNameForPhoto;

            // The outer layout and the content container get the same body color, so no second
            // background shows around or behind the content.
            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.AppBodyBackgroundColor.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.AppBodyBackgroundColor.DescriptionAttribute());

            // The sections are added to MainContainer in this order (navbar, body, footer), and
            // that order sets their vertical order on screen.
            ConstructNavbar();
            // Besides adding the body grid, this call assigns the BpmTextBox and BpmSlider fields
            // that all the tempo handlers rely on.
            ConstructBody();
            ConstructFooter();

            // iOS gets a larger top inset than other platforms because the navigation bar is
            // hidden on this page.
            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS, 50 units of top padding and 20 of bottom padding. The other branch uses
                // 20 at the top and none at the bottom.
                MainContainer.Padding = new Thickness(0, 50, 0, 20);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 20, 0, 0);
            }
        }

        void ConstructNavbar()
        {
            // Zero margin, zero padding and a transparent background mean only the back icon is
            // visible in this row.
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The grid has two rows: 80 px for the back button and 30 px of spacing beneath it,
            // both converted to device-independent units.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            // Columns weighted 1:8:1 give 10%, 80% and 10% of the width. The body grid uses the
            // same split, so the back icon in column 0 lines up with the body's left gutter.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // This transparent box widens the tap area around the small back icon. Its negative
            // margins extend it beyond its cell, and it shares the back icon's recognizer.
            BoxView iconBackground = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };
            // One recognizer serves both the enlarged hit box and the icon, so a tap on either
            // runs BtnBackTapped exactly once.
            TapGestureRecognizer btnBackRecognizer = new TapGestureRecognizer();
            btnBackRecognizer.Tapped += (s, e) => { BtnBackTapped(s, e); };
            iconBackground.GestureRecognizers.Add(btnBackRecognizer);

            Image btnBack = new Image
            {
                Source = UniversalImages.Icon_Back.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The icon gets the same recognizer as the transparent box. Taps that land on the icon
            // itself, above the box, still navigate back.
            btnBack.GestureRecognizers.Add(btnBackRecognizer);

            // Both views share row 0, column 0. The box is added first, so the icon draws on top
            // of it.
            navBarGrid.Children.Add(iconBackground, 0, 0);
            navBarGrid.Children.Add(btnBack, 0, 0);

            // Added before ConstructBody and ConstructFooter run, so the navbar is the first child
            // of MainContainer.
            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Pushes a fresh UploadSetupPage with the same view model instead of popping. This page is
        /// then removed from the stack by a one-shot timer.
        /// </summary>
        private void BtnBackTapped(object sender, EventArgs e)
        {
            // Local flag captured by the timer callback. It decides whether the callback removes
            // the page and stops, or asks to run again.
            bool ispopped = false;
            // Moving back pushes the setup page anew instead of popping, and this page is then
            // taken off the stack by the timer below.
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadSetupPage, SongBookViewModel>(songbookModel);
            // Set immediately after the push, so the first timer tick, 5 seconds later, already
            // takes the removal branch.
            ispopped = true;

            // The timer fires once after 5 seconds. Returning false stops it after this page is
            // removed from the navigation stack.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (ispopped)
                {
                    // Navigation.RemovePage drops this page from the navigation stack. By then
                    // UploadSetupPage is on top, so the user does not return here by pressing back
                    // from it.
                    Navigation.RemovePage(this);
                    return false;
                }
                // Returning true would schedule the callback again for another 5 seconds. With the
                // flag set just above, this branch is not reached.
                return true;
            });



        }

        /// <summary>
        /// Builds the body grid in MainContainer. Content rows are separated by spacer rows, and
        /// everything sits in the middle (80%) column. It also creates BpmTextBox and BpmSlider and
        /// wires their focus, unfocus and value-changed handlers.
        /// </summary>
        void ConstructBody()
        {
            // VerticalOptions.Start keeps the body at its natural height, directly under the
            // navbar, rather than stretching it.
            BodyGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // The body rows alternate between content and 50 px separators. The row indices in
            // these comments are the ones used in the BodyGrid.Children.Add calls below.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //0 The label: How Fast or slow
                                                                                         //sep
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });       //1

            // A fixed 300 px row that holds the down-arrow image placed in row 2 further down.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(300) }); //2 Down arrow
                                                                                                      //sep
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });       //3


            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //4 The tempo markings
                                                                                         //sep
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });       //5


            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //6 Your song's tempo is 
                                                                                         //sep
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });       //7


            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });       //8 BPM frame
                                                                                                           //sep
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });       //9


            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });       //10 Slider
                                                                                                           //sep
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });       //11


            // No child is placed in row 12, so this row only adds 90 px of space below the slider.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });       //12
            // Same 1:8:1 column split as the navbar. Every body child is added to column 1.
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The grid joins MainContainer before its children are filled in. Children added later
            // still appear, because the grid is the same live object.
            MainContainer.Children.Add(BodyGrid);

            //Frame that denotes how fast or slow your song is 
            Frame HowFastOrSlow = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0)
            };

            // A vertical stack inside a borderless, shadowless frame, holding just the centered
            // heading label.
            StackLayout ContainHowFastOrSlow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The font size goes through UIHelper.FontSizeScaleConverter, like every font size in
            // this page, rather than being a raw size.
            ContainHowFastOrSlow.Children.Add(new CustomLabelMedium
            {
                Text = "How fast or slow is your song?",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            });
            HowFastOrSlow.Content = ContainHowFastOrSlow;
            // Heading in column 1 of row 0, the first content row.
            BodyGrid.Children.Add(HowFastOrSlow, 1, 0);

            //Down arrow 
            Image mmt = new Image
            {
                Source = AddSongProcess.DownArrow.DescriptionAttribute(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            // The arrow sits in row 2, the 300 px row, aligned to the top of that row.
            BodyGrid.Children.Add(mmt, 1, 2);

            //Frame that contains time markings 
            Frame TimeMarkings = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.PurpleGradientTop.DescriptionAttribute()),
                HasShadow = false,
                CornerRadius = (float)UIHelper.ConvertPxToDip(10)
            };

            // The tempo reference table. It sits inside a rounded, bordered frame with a 10-unit
            // inner margin on every side.
            Grid TempoSpeeding = new Grid
            {
                Margin = new Thickness(10, 10, 10, 10),
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            //row/col definitions
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row plan of the table: 0 title, 1 a 30 px gap, 2 the BPM note, 3 a 50 px gap, 4–9
            // the six tempo rows, 10 a 40 px gap, 11 the external link, and 12 a 30 px bottom gap.
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TempoSpeeding.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });

            // The column weights 4:3:3 give the description, the Italian marking and the BPM value
            // 40%, 30% and 30% of the width.
            TempoSpeeding.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            // Three columns, 4:3:3: plain-language description, italic marking, and BPM value.
            TempoSpeeding.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            TempoSpeeding.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            // Shading bar for a tempo row. The -5 left and right margins push it 5 units past the
            // table's edges into the 10-unit margin, so the shading reaches closer to the frame
            // border.
            BoxView line1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-5, 0, -5, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.LightPurpleBackground.DescriptionAttribute())
            };
            BoxView line2 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-5, 0, -5, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.LightPurpleBackground.DescriptionAttribute())
            };
            BoxView line3 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-5, 0, -5, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.LightPurpleBackground.DescriptionAttribute())
            };
            // Grid spans are (left, right, top, bottom) with exclusive ends. Each line covers
            // columns 0 to 2 of a single row (5, 7 and 9), shading every other tempo row.
            TempoSpeeding.Children.Add(line1, 0, 3, 5, 6);
            // Shades row 7 (Moderato). Together with rows 5 and 9, this gives alternating shading
            // across tempo rows 4 to 9.
            TempoSpeeding.Children.Add(line2, 0, 3, 7, 8);
            // Shades row 9 (Presto), the last tempo row. Row 10 is the 40 px gap before the link.
            TempoSpeeding.Children.Add(line3, 0, 3, 9, 10);

            // The title spans all three columns of row 0 and is centered across the full table
            // width.
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Common Tempo Markings",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)

            }, 0, 3, 0, 1);

            // The BPM explanation also spans all three columns, in row 2, below the 30 px gap.
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "BPM = beats per minute",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 3, 2, 3);


            // First tempo row (row 4). Each tempo row puts its description in column 0, the italic
            // marking in column 1 and the BPM value in column 2, and the descriptions ask for at
            // least 90 px of height.
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Very Slow",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 4);

            // A FormattedString with an italic Span is used so only the marking text is italic.
            // The Span carries its own font size because this label sets none.
            FormattedString largoText = new FormattedString();
            largoText.Spans.Add(new Span { Text = "Largo", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) });
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                FormattedText = largoText,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 1, 4);

            // The BPM values use the heavy label style, unlike the medium style of the other two
            // columns, and are centered in their column.
            TempoSpeeding.Children.Add(new CustomLabelHeavy
            {
                Text = "50 BPM",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 2, 4);

            //---------
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Slow and \"at ease\"",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 5);

            // Second tempo row (row 5), the first of the three shaded rows. It follows the same
            // three-column pattern as row 4.
            FormattedString adagioText = new FormattedString();
            adagioText.Spans.Add(new Span { Text = "Adagio", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) });

            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                FormattedText = adagioText,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 1, 5);

            TempoSpeeding.Children.Add(new CustomLabelHeavy
            {
                Text = "70 BPM",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 2, 5);

            //---------
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Walking speed",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 6);

            // Row 6, unshaded, built the same way as the rows above.
            FormattedString andanteText = new FormattedString();
            andanteText.Spans.Add(new Span { Text = "Andante", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) });

            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                FormattedText = andanteText,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 1, 6);

            TempoSpeeding.Children.Add(new CustomLabelHeavy
            {
                Text = "85 BPM",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 2, 6);

            //---------
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Moderate",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 7);

            // Row 7, shaded by line2.
            FormattedString moderatoText = new FormattedString();
            moderatoText.Spans.Add(new Span { Text = "Moderato", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) });

            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                FormattedText = moderatoText,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 1, 7);

            // The reference values are 50, 70, 85, 110, 140 and 180. All of them lie inside the
            // slider's 40–220 range, so any of them can be set on the slider.
            TempoSpeeding.Children.Add(new CustomLabelHeavy
            {
                Text = "110 BPM",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 2, 7);

            //---------
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Fast",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 8);
            // Row 8, unshaded.
            FormattedString vivaceText = new FormattedString();
            vivaceText.Spans.Add(new Span { Text = "Vivace", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) });

            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                FormattedText = vivaceText,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 1, 8);

            TempoSpeeding.Children.Add(new CustomLabelHeavy
            {
                Text = "140 BPM",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 2, 8);

            //---------
            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                Text = "Very fast",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(200),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 9);

            // Row 9, the last tempo row, shaded by line3. Its description label above asks for a
            // 200 px minimum height instead of the 90 px used by the other descriptions.
            FormattedString prestoText = new FormattedString();
            prestoText.Spans.Add(new Span { Text = "Presto", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.FontSizeScaleConverter(13) });

            TempoSpeeding.Children.Add(new CustomLabelMedium
            {
                FormattedText = prestoText,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 1, 9);

            // The last BPM value. Nothing in the table ties these numbers to the slider; they are
            // display text only.
            TempoSpeeding.Children.Add(new CustomLabelHeavy
            {
                Text = "180 BPM",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            }, 2, 9);

            //for more info about tempo markings
            FormattedString tempoMoreInfoText = new FormattedString();

            // The lead-in span uses the dark body text color.
            tempoMoreInfoText.Spans.Add(new Span { Text = "Still not sure? Try ", TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(13) });
            // The link text uses the primary-button color so it stands apart from the lead-in
            // text. The whole label is tappable, not just this span.
            tempoMoreInfoText.Spans.Add(new Span { Text = "SongBPM.com", TextColor = Color.FromHex(HarmonyStandards.PrimaryButtonBackgroundDarker.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(13) });

            // No label-level TextColor is set, because each span above supplies its own color.
            CustomLabelMedium tempoMoreInfo = new CustomLabelMedium
            {
                FormattedText = tempoMoreInfoText,

                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            // This transparent overlay enlarges the tap target for the "SongBPM.com" link. It is
            // added before the label, so the label draws on top, and both use the same recognizer.
            BoxView GoToExternalLink = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(100, -20, -10, -20),
                BackgroundColor = Color.Transparent
            };

            // One recognizer for both the label and the overlay box, so a tap on either runs
            // MoreInfoTapped once.
            TapGestureRecognizer tempoMoreInfoRecognizer = new TapGestureRecognizer();
            tempoMoreInfoRecognizer.Tapped += (s, e) => { MoreInfoTapped(s, e); };
            tempoMoreInfo.GestureRecognizers.Add(tempoMoreInfoRecognizer);
            GoToExternalLink.GestureRecognizers.Add(tempoMoreInfoRecognizer);

            // The overlay's margin starts it 100 units in from the left and extends it 20 units
            // above and below row 11 and 10 units past the right edge. Taps near the link's right
            // end therefore still count.
            TempoSpeeding.Children.Add(GoToExternalLink, 0, 3, 11, 12);
            TempoSpeeding.Children.Add(tempoMoreInfo, 0, 3, 11, 12);
            // The table grid becomes the bordered frame's only content.
            TimeMarkings.Content = TempoSpeeding;
            // The tempo table occupies body row 4, below the down arrow and a 50 px spacer.
            BodyGrid.Children.Add(TimeMarkings, 1, 4);


            //0ur song's tempo
            StackLayout TempoSlidingSection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            // A horizontal, centered stack places this caption and the question-mark icon side by
            // side in body row 6.
            TempoSlidingSection.Children.Add(new CustomLabelMedium
            {
                Text = "Your Song's Tempo",
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)

            });
            // The question-mark icon is the only tappable part of this row.
            var image = new Image
            {
                Source = AddSongProcess.QuestionMark.DescriptionAttribute(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // A tap pushes the TempoTips page through TempoTipsTapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => { TempoTipsTapped(s, e); };
            image.GestureRecognizers.Add(tapGestureRecognizer);
            TempoSlidingSection.Children.Add(image);
            // Caption and icon go in body row 6, above the tempo input row.
            BodyGrid.Children.Add(TempoSlidingSection, 1, 6);



            //beginning of empty space below the markings
            StackLayout SlidingStackLayoutHolder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // First item in the input row, followed by the "=" label and the text-box frame, in
            // that order from left to right.
            Image tempMarkImg = new Image { Source = AddSongProcess.TempoMarking.DescriptionAttribute(), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };

            var equalLabel = new CustomLabelMedium
            {
                Text = "=",
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute())
            };

            // A fixed 90 by 560 px frame with 36 px horizontal padding holds the typed tempo and
            // its "BPM" suffix.
            Frame bottomFrame = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.PaleGray.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10)
            };

            // The unit label is placed after the text box, so it sits at the right end of the
            // frame.
            var bpmLabel = new CustomLabelMedium
            {
                Text = "BPM",
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute())
            };

            //bpm container
            BpmTextBox = new CustomTextBox
            {
                Text = "125",
                PlaceholderColor = Color.FromHex(HarmonyStandards.PaleGray.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromHex(HarmonyStandards.PaleGray.DescriptionAttribute())
            };
            // Focus and unfocus are the only text-box events handled. Typed text reaches the
            // slider and bpm only when the box loses focus.
            BpmTextBox.Focused += (s, e) => { BpmInputFocus(s, e); };
            // The unfocus handler is the only path from typed text into the slider and bpm. Typing
            // alone changes nothing until the box loses focus.
            BpmTextBox.Unfocused += (object sender, FocusEventArgs e) => OnBpmTextSet(sender, e);

            // A horizontal stack so the text box and the unit label share one line inside the
            // frame.
            StackLayout bpmEntrySection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            // The text box starts at "125", which matches the bpm field and the slider's starting
            // Value. All three agree before any input.
            bpmEntrySection.Children.Add(BpmTextBox);
            bpmEntrySection.Children.Add(bpmLabel);
            bottomFrame.Content = bpmEntrySection;

            // The slider row, laid out left to right: "40" label, slider, "220" label.
            StackLayout SlidingContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            // Shows the slider's Minimum. OnBpmTextSet checks typed values against the same 40.
            var lowSpeed = new CustomLabelMedium
            {
                Text = "40",
                FontSize = UIHelper.FontSizeScaleConverter(10),
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center
            };


            // Added first, so it appears left of the slider.
            SlidingContainer.Children.Add(lowSpeed);

            //this is slider
            BpmSlider = new CustomSlider
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MaxColor = Color.FromHex(HarmonyStandards.PaleGray.DescriptionAttribute()),
                MinColor = Color.FromHex("#8236FF"),
                Maximum = 220,
                Minimum = 40,
                Value = 125,
                ThumbColor = Color.Black,
                ThumbImage = "HH_Add_Song_Slider_Icon.png",
            };

            // ValueChanged fires for drags and for the programmatic Value sets in OnBpmTextSet and
            // ResetBpmTextBox, whenever the value actually changes. Either way,
            // OnSliderValueChanged rewrites the text box and bpm.
            BpmSlider.ValueChanged += (object sender, ValueChangedEventArgs args) => OnSliderValueChanged(sender, args);
            // The slider expands to fill the space between the two range labels.
            SlidingContainer.Children.Add(BpmSlider);

            // Shows the slider's Maximum, the same 220 that OnBpmTextSet uses as the upper bound.
            var highSpeed = new CustomLabelMedium
            {
                Text = "220",
                FontSize = UIHelper.FontSizeScaleConverter(10),
                TextColor = Color.FromHex(HarmonyStandards.DarkPurpleText.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center
            };
            // Added last, so it appears right of the slider.
            SlidingContainer.Children.Add(highSpeed);

            //this is the tempo marking, the equal sign and the bpm frame
            StackLayout SlidingOutTempoHolder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,

            };

            // Left-to-right order of the input row: marking image, "=" sign, then the framed text
            // box.
            SlidingOutTempoHolder.Children.Add(tempMarkImg);
            SlidingOutTempoHolder.Children.Add(equalLabel);
            SlidingOutTempoHolder.Children.Add(bottomFrame);

            // The input row goes in body row 8 (90 px), and the slider in row 10 below it.
            BodyGrid.Children.Add(SlidingOutTempoHolder, 1, 8);
            BodyGrid.Children.Add(SlidingContainer, 1, 10);

        }

        /// <summary>
        /// Builds a footer grid holding the "Save tempo" button and adds it to MainContainer after
        /// the body, so it is the last section.
        /// </summary>
        void ConstructFooter()
        {
            // VerticalOptions.End places the footer at the bottom of the space it is given.
            Grid footerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };

            // Three fixed rows: 95 px of empty space, the 95 px button row, and an 80 px bottom
            // gap.
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            // Columns 10:80:10, so the button sits in the middle 80% of the width.
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //save button
            Frame saveButton = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.PrimaryButtonBackground.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            // The stack centers the caption both ways inside the button frame.
            StackLayout saveButtonContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // White text over the primary button background color.
            saveButtonContent.Children.Add(new CustomLabelMedium
            {
                Text = "Save tempo",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18)
            });
            // The label stack is the frame's content. Taps on it reach the frame's recognizer
            // added next.
            saveButton.Content = saveButtonContent;

            TapGestureRecognizer saveRecognizer = new TapGestureRecognizer();
            saveRecognizer.Tapped += (s, e) => { SaveTapped(s, e); };
            // Every tap runs SaveTapped. Nothing here stops repeated taps from running it more
            // than once.
            saveButton.GestureRecognizers.Add(saveRecognizer);

            // Column 1, row 1. Row 0 stays empty as spacing above the button.
            footerGrid.Children.Add(saveButton, 1, 1);
            // Added after the navbar and body, so the footer is the last child of MainContainer.
            MainContainer.Children.Add(footerGrid);
        }

        /// <summary>
        /// This handler runs when the text box loses focus. It validates the typed tempo and copies
        /// it into the slider and bpm, or resets both controls to 125.
        /// </summary>
        private void OnBpmTextSet(object sender, EventArgs e)
        {
            // Holds the parsed tempo. It is declared outside the try block, but it is only used
            // inside it.
            int bpmSet;
            try
            {
                // Focusing the box clears its text (see BpmInputFocus). Leaving it empty therefore
                // falls back to the 125 default here, not to the value shown before focus.
                if (BpmTextBox.Text == "")
                {
                    // An empty box is treated as the default. For example, focusing the box and
                    // tapping elsewhere without typing gives 125.
                    BpmTextBox.Text = "125";
                }

                // Convert.ToInt16 throws for text that is not a whole number or that falls outside
                // the Int16 range (for example "99999"). The catch below handles both cases by
                // resetting to 125.
                bpmSet = Convert.ToInt16(BpmTextBox.Text);
                // The accepted range, 40 to 220, matches the slider's Minimum and Maximum and the
                // "40" and "220" labels. Keep all four in step.
                if (bpmSet < 40 || bpmSet > 220)
                {
                    // For example, typing "30" or "250" resets both controls to 125. bpm then
                    // becomes 125 through the slider handler if the slider was not already at 125.
                    ResetBpmTextBox();
                }
                else
                {
                    // The slider update is queued on the main thread, and bpm is assigned below
                    // before it runs. For example, typing "90" sets bpm to 90 first, then the
                    // slider moves to 90 and its handler writes "90" and 90 again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Setting the slider raises OnSliderValueChanged, which rewrites the text
                        // box with the rounded value. The two controls therefore stay in step from
                        // either side.
                        BpmSlider.Value = bpmSet;
                    });

                    // bpm only changes here for an in-range value. An out-of-range or unparsable
                    // entry leaves it to the slider handler after the reset.
                    bpm = bpmSet;
                }
            }
            catch (Exception ex)
            {
                // Reached for text that is not a whole number or is out of Int16 range, such as
                // "12.5", "abc" or "99999". Both controls show 125 afterwards.
                ResetBpmTextBox();
                // Crashes.TrackError reports this handled exception to App Center. The page keeps
                // running.
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// The default is restored in both controls at once, so the text and the slider never show
        /// different values. bpm follows through OnSliderValueChanged whenever the slider value
        /// actually changes.
        /// </summary>
        private void ResetBpmTextBox()
        {
            // Setting the text here does not call OnBpmTextSet, because that handler only runs
            // when the box loses focus.
            BpmTextBox.Text = "125";
            // For example, with the slider at 140, this set raises ValueChanged, and bpm becomes
            // 125.
            BpmSlider.Value = 125;
        }


        /// <summary>
        /// Runs for every slider change, whether from a drag or set in code. It overwrites the text
        /// box and bpm with the rounded value.
        /// </summary>
        private void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            // Slider values are doubles, so they are rounded to whole beats. For example, 97.6
            // shows as "98" and stores 98.
            double bpmVal = Math.Round(args.NewValue);
            // Assigning Text here does not trigger OnBpmTextSet, so the slider and the text box do
            // not update each other in a loop.
            BpmTextBox.Text = bpmVal.ToString();
            // Resets the text color to pale gray each time, the same color the text box starts
            // with.
            BpmTextBox.TextColor = Color.FromHex(HarmonyStandards.PaleGray.DescriptionAttribute());
            // The cast cannot lose data: the value is already rounded to a whole number and lies
            // between 40 and 220.
            bpm = (int)bpmVal;
        }

        /// <summary>
        /// Saving stores the tempo on the shared view model, logs the analytics event, and then
        /// moves on to UploadFromStoragePage with the same model.
        /// </summary>
        async void SaveTapped(object sender, EventArgs e)
        {
            // The saved tempo is read from the text box when it holds a whole number within the
            // slider range (40 to 220); otherwise the bpm field is stored.
            songbookModel.UploadSongBPM = int.TryParse(BpmTextBox.Text, out int typedBpm) && typedBpm >= 40 && typedBpm <= 220 ? typedBpm : bpm;
            // For example, text "95" saves 95, while text "abc" or "300" saves the bpm field
            // instead. Exceptions from logging or navigation are caught below rather than
            // propagated.
            try
            {
                // The save event is logged before navigating, so it is recorded even if the push
                // then throws.
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.UploadBPMDone.DescriptionAttribute());
                // The next page receives the same view model instance, which now carries
                // UploadSongBPM.
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadFromStoragePage, SongBookViewModel>(songbookModel);
            }
            catch (Exception ex)
            {
            	// The error is reported to App Center and the user stays on this page.
            	Crashes.TrackError(ex);
            }



        }

        /// <summary>
        /// Opens the tempo tips page from the question-mark icon next to "Your Song's Tempo".
        /// </summary>
        private void TempoTipsTapped(object sender, EventArgs args)
        {
            // The tips page is pushed without a constructor argument.
            App.CurrentEvsaRix.PushToNavigationSafe<TempoTips>(null);         
        }


        /// <summary>
        /// Handles taps on the link label and its overlay box. It logs an analytics event, then
        /// hands the link to the system.
        /// </summary>
        private void MoreInfoTapped(object sender, EventArgs args)
        {
            // Logged before the launch, so the tap is recorded even if opening the link fails.
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.MoreInfoOnBPMTapped.DescriptionAttribute());
            // The link is opened outside the app through Xamarin.Essentials. The returned task is
            // not awaited.
            Launcher.OpenAsync("https://songbpm.com/");
        }

        /// <summary>
        /// Wired to the text box's Focused event. It empties the box, so OnBpmTextSet sees "" and
        /// falls back to 125 if the user leaves it empty.
        /// </summary>
        public void BpmInputFocus(object sender, EventArgs e)
        {
            // The box is emptied on focus so the user types a fresh number. OnBpmTextSet refills
            // it with 125 if the box is left empty.
            BpmTextBox.Text = "";
        }
    }
}
