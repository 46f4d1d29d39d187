/*
 * Builds the add-song screen entirely in code and sends the user back to the song list or on to
 * one of two add-song flows. The constructor stores the songbook view model, resolves the
 * analytics service, then calls ConstructNavbar, which nests the grid from ConstructHeader, and
 * afterwards ConstructFooterSpacing, so the navbar sits above a fixed-height spacer in
 * MainContainer. The back control pops to SongListPage. The photo image and its label log a
 * ScanSheetMusic event and push TakeSetupPage. The file image and its label log an ImportPDF event
 * and push UploadSetupPage. Each of these three routes passes the same view model on.
 */
using System;

using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSongPage : ContentPage
    {
        /// <summary>
        /// Assigned inside ConstructHeader, so it is null until ConstructNavbar has run from the
        /// constructor.
        /// </summary>
        Grid BodyGrid;

        /// <summary>
        /// Resolved once in the constructor and used only by the two forward tap handlers, which
        /// log an event before navigating.
        /// </summary>
        Platform.Interfaces.Analytics.IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// The view model this page receives and hands unchanged to whichever page the back or
        /// forward handlers open.
        /// </summary>
        ViewModels.SongBookViewModel songbookModel;
        public AddSongPage(ViewModels.SongBookViewModel sbvm)
        {
            songbookModel = sbvm;

            // Must run before MainContainer is used below, because that container is declared in
            // the page's XAML and only exists after this call.
            InitializeComponent();

            fireAnalyticalEvents = DependencyService.Get<Platform.Interfaces.Analytics.IFireAnalyticalEvents>();

            // The system navigation bar is hidden because the page draws its own back chevron in
            // the navbar grid.
            NavigationPage.SetHasNavigationBar(this, false);
            MainContainer.Spacing = 0;

            // The call order sets stacking order: the navbar grid is added to MainContainer first
            // and the footer spacer second.
            ConstructNavbar();
            ConstructFooterSpacing();

            // iOS gets 30 units of top padding plus 10 at the bottom, while other platforms get
            // only 10 at the top.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            }
        }

        void ConstructNavbar()
        {
            var navBarGrid = new Grid()
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };


            // Row 0 holds the back control. The body grid from ConstructHeader is placed starting
            // at row 1.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });

            // A 10/80/10 star split, so a 400-unit-wide grid gives columns of 40, 320 and 40.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            // An invisible box that enlarges the back tap target. Its negative margins push it 40
            // units past its cell on the top, right and bottom.
            var backSpace = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };

            var tapBackImage = new TapGestureRecognizer();
            // One recognizer is shared by the box and the chevron, so tapping either one runs
            // OnBackTapped.
            tapBackImage.Tapped += (s, e) =>
            {
                OnBackTapped(s, e);
            };

            backSpace.GestureRecognizers.Add(tapBackImage);

            var downActionWhiteLight = new Image
            {
                Source = UniversalImages.backChevron.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 0)
            };

            // On iOS both the chevron and the tap box move down 20 units, and the chevron's left
            // inset shrinks from 15 to 10.
            if (Device.RuntimePlatform == Device.iOS)
            {
                downActionWhiteLight.Margin = new Thickness(10, 20, 0, 0);
                backSpace.Margin = new Thickness(0, 20, 0, 0);
            }
            downActionWhiteLight.GestureRecognizers.Add(tapBackImage);

            navBarGrid.Children.Add(backSpace, 0, 0);
            navBarGrid.Children.Add(downActionWhiteLight, 0, 0);

            var body = ConstructHeader();

            // This overload takes left, right, top, bottom with exclusive ends, so columns 0 to 3
            // make the body span all three columns, starting at row 1.
            navBarGrid.Children.Add(body, 0, 3, 1, 3);

            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds the body grid, stores it in BodyGrid and also returns it, so the caller and the
        /// field refer to the same instance.
        /// </summary>
        Grid ConstructHeader()
        {
            BodyGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, BackgroundColor = Color.Transparent };

            // Rows hold, in order: heading, gap, auto-height description, gap, photo image, photo
            // label, gap, file image, file label, and a final 50px row. Rows 3, 6 and 9 get no
            // child.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(120) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });

            // A 1/8/1 star split. Every child is placed in the middle column, index 1.
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //newSongHeader


            var newSongHeader = new CustomLabelMedium
            {
                Text = "Add your sheet music",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyWhite.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // This overload takes column first and then row, so this is column 1, row 0.
            BodyGrid.Children.Add(newSongHeader, 1, 0);

            var mainBodyText = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "For the best experience, we recommend uploading a clean PDF or a musicXML file.",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyWhite.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The description is wrapped in a stack and then in a borderless, shadowless frame. It
            // sits in the Auto row, so that row's height follows the wrapped text.
            var mainBodyContainer = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children = { mainBodyText }
            };

            var frame = new Frame()
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = mainBodyContainer
            };

            BodyGrid.Children.Add(frame, 1, 2);


            // Shared by the photo image and the "Take Photos" label, so both open the photo flow.
            var scanTap = new TapGestureRecognizer();
            scanTap.Tapped += (s, e) =>
            {
                TakePhotoTapped(s, e);
            };

            var scanImage = new Image
            {
                Source = "hh_add_song_photo.png",
                HeightRequest = UIHelper.ConvertPxToDip(250),
                WidthRequest = UIHelper.ConvertPxToDip(250),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            scanImage.GestureRecognizers.Add(scanTap);

            BodyGrid.Children.Add(scanImage, 1, 4);


            var takePhotoLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Take Photos",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyWhite.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -5, 0, 0)
            };

            takePhotoLabel.GestureRecognizers.Add(scanTap);


            // Created here but attached further down to the XML image and the upload label, which
            // both open the file-upload flow.
            var scanTap2 = new TapGestureRecognizer();
            scanTap2.Tapped += (s, e) =>
            {
                UploadPDFTapped(s, e);
            };

            // The label goes in row 5, directly under the 250px photo image in row 4. Its -5 top
            // margin pulls it slightly into that gap.
            BodyGrid.Children.Add(takePhotoLabel, 1, 5);


            var XMLImage = new Image
            {
                Source = "hh_add_song_xml.png",
                HeightRequest = UIHelper.ConvertPxToDip(250),
                WidthRequest = UIHelper.ConvertPxToDip(250),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            XMLImage.GestureRecognizers.Add(scanTap2);

            // Row 7 follows the empty 50px row 6, which separates the photo pair from the file
            // pair.
            BodyGrid.Children.Add(XMLImage, 1, 7);


            var uploadFileLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Upload a PDF or MusicXML file",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyWhite.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -5, 0, 0)
            };

            uploadFileLabel.GestureRecognizers.Add(scanTap2);

            BodyGrid.Children.Add(uploadFileLabel, 1, 8);

            return BodyGrid;
        }

        /// <summary>
        /// Adds a 100px-high grid with no children, aligned to the end of MainContainer, to reserve
        /// space at the bottom. It keeps the 10/80/10 column split of the navbar.
        /// </summary>
        void ConstructFooterSpacing()
        {
            var tempFooterNav = new Grid
            {
                HeightRequest = UIHelper.ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            tempFooterNav.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });

            tempFooterNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            tempFooterNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            tempFooterNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            MainContainer.Children.Add(tempFooterNav);
        }

        /// <summary>
        /// Returns to SongListPage, rebuilt with the stored view model, instead of relying on the
        /// navigation stack's previous page.
        /// </summary>
        private void OnBackTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructor<SongListPage, ViewModels.SongBookViewModel>(songbookModel);
        }
        /// <summary>
        /// The analytics event is logged before navigation, and the push hands the shared view
        /// model to TakeSetupPage's constructor.
        /// </summary>
        async void TakePhotoTapped(object sender, EventArgs e)
        {
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.ScanSheetMusic.DescriptionAttribute());
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakePhoto.TakeSetupPage, ViewModels.SongBookViewModel>(songbookModel);
        }

        /// <summary>
        /// Mirrors TakePhotoTapped but logs ImportPDF and opens UploadSetupPage with the same view
        /// model.
        /// </summary>
        async void UploadPDFTapped(object sender, EventArgs e)
        {
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.ImportPDF.DescriptionAttribute());
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<EvsaRix.App.AddSong.UploadPDF.UploadSetupPage, ViewModels.SongBookViewModel>(songbookModel);
        }

        async void OnUrlTapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync("https://my.sheetportal.example");
        }
    }
}
