/*
 * Shows an error screen when a chosen song file is rejected, asking the user for a PDF or MusicXML
 * file. The whole layout is built in code: the constructor copies the song name, tempo and
 * songbook ID from the view model, then appends a navigation bar with the message body, a Try
 * Again button and a thin spacing strip to the XAML-defined MainContainer, in that order. The
 * close button pops only this page. Try Again asks the app to go back to the upload-from-storage
 * page.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.ViewModels;
using EvsaRix.Common;
using EvsaRix.Models.Enums;
using System;
using Plugin.InAppBilling;
using Xamarin.Forms;
using EvsaRix.Models;
using System.ComponentModel;
using EvsaRix.BLL;
using Plugin.InputKit.Shared.Controls;
using Color = Xamarin.Forms.Color;
using Xamarin.Essentials;

using Exception = System.Exception;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;

namespace EvsaRix.App.AddSong.UploadPDF
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class UploadErrorPage : ContentPage
    {
        ContentView fncv = new ContentView();
        ContentView fncvError = new ContentView();

        string SongName;
        int initialTempo;
        Grid navBarGrid, BodyGrid;
        string songbookID;
        /// <summary>
        /// View model passed in by the caller. The constructor reads the song name, tempo and
        /// songbook ID from it once into the fields above, so later changes on the view model are
        /// not seen through them.
        /// </summary>
        SongBookViewModel SongbookModel;
        public UploadErrorPage(SongBookViewModel sbvm)
        {
            SongbookModel = sbvm;
            // MainContainer is declared in the XAML, so it only exists after InitializeComponent.
            // All of the Construct methods below append to it and must run after this call.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            SongName = SongbookModel.SongNameForPhoto;
            initialTempo = SongbookModel.UploadSongBPM;
            songbookID = SongbookModel.SongbookID;
            MainContainer.Spacing = 0;
            // Each Construct method appends one grid to MainContainer. Calling them in this order
            // stacks the navbar (with the body), then the Try Again button, then the spacing strip
            // from top to bottom.
            ConstructNavbar();
            ConstructFooter();
           
            ConstructFooterSpacing();
            if (Device.RuntimePlatform == "iOS")
                MainContainer.Padding = new Thickness(0,30,0,10);
            else
            MainContainer.Padding = new Thickness(0, 10, 0, 0);

        }


        void ConstructNavbar()
        {
            // Rows are 80 px for the close button and 60 px as a gap. The remaining height is
            // split 3:1 between the body and the space below it. Columns are 10/80/10 star, so
            // content in the middle column gets 80% of the width.
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            //Close BTN
            BoxView closeBTNClickableBox = new BoxView
            {
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };
            // One recognizer is shared by the transparent box and the close image, so a tap on
            // either goes back. The box's negative margins stretch its hit area past its 60 px
            // size.
            TapGestureRecognizer CloseBTNTGR = new TapGestureRecognizer();
            CloseBTNTGR.Tapped += (s, e) =>
            {
                BtnBackTapped(s, e);
            };
            closeBTNClickableBox.GestureRecognizers.Add(CloseBTNTGR);

            Image closeBTN = new Image
            {
                Source = UniversalImages.CloseButton.DescriptionAttribute(),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // On iOS both close elements are pushed 20 down. Setting the box's margin here also
            // replaces its negative margins, so the enlarged hit area applies only on other
            // platforms.
            if (Device.RuntimePlatform == "iOS")
            {
                closeBTN.Margin = new Thickness(10, 20, 0, 0);
                closeBTNClickableBox.Margin = new Thickness(0, 20, 0, 0);
            }
            closeBTN.GestureRecognizers.Add(CloseBTNTGR);
            // Both views share cell (0,0). The box is added first, so the image is drawn above it.
            navBarGrid.Children.Add(closeBTNClickableBox, 0, 0);
            navBarGrid.Children.Add(closeBTN, 0, 0);

            Grid header = ConstructHeader();
            // Spans columns 0 to 2 (all three) and rows 1 to 2. The body therefore starts below
            // the close button row and takes the 60 px gap row plus the 3-star row.
            navBarGrid.Children.Add(header, 0, 3, 1, 3);

            MainContainer.Children.Add(navBarGrid);
        }
        /// <summary>
        /// Builds the body with the error image and the file-type message.
        /// </summary>
        Grid ConstructHeader()
        {
            // The five fixed rows add up to 250+150+200+90+80 = 770 px, converted to device units.
            // Their total height does not depend on the space the navbar row offers.
            BodyGrid = new Grid
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(150) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(200) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(80) });

            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            Image ErrorImage = new Image
            {
                Source = "HH_Add_Song_ErrorPage.png",
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The image spans all three columns of row 0 and is centred horizontally within that
            // full width.
            BodyGrid.Children.Add(ErrorImage, 0, 3, 0, 1);

            

            CustomLabelMedium PleaseTryAgain = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Please make sure your file is a PDF or MusicXML file.",
                TextColor = Color.FromHex(HarmonyStandards.WhiteMain.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0,0,0,0)

            };

            // Placed in column 1, row 2, so the 150 px row 1 stays empty as space between the
            // image and the message. Rows 3 and 4 also stay empty below it.
            BodyGrid.Children.Add(PleaseTryAgain, 1, 2);

            return BodyGrid;
        }
        void ConstructFooter()
        {
            Grid ButtonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            // Row 0 is left empty as a 95 px gap above the button, and row 2 leaves 80 px below
            // it.
            ButtonGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(95) });
            ButtonGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(95) });
            ButtonGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(80) });
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The 560 px width request is converted to device units. It sits inside the 80% middle
            // column.
            Frame TryAgainButtonFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.UIHelper.ConvertPxToDip(10),
                BackgroundColor = Color.FromHex(HarmonyStandards.RedDanger.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = true,
            };
            TapGestureRecognizer TryAgainTGR = new TapGestureRecognizer();
            TryAgainTGR.Tapped += (s, e) =>
            {
                TryAgainTapped(s, e);
            };
            // The tap is attached to the frame, not to the label inside it. A tap on the label
            // text is expected to reach the frame's recognizer.
            TryAgainButtonFrame.GestureRecognizers.Add(TryAgainTGR);

            CustomLabelMedium TryAgainLabel = new CustomLabelMedium()
            {
                Text = "Try Again",
                TextColor = Color.White,
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(16),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            TryAgainButtonFrame.Content = TryAgainLabel;

            // Column 1, row 1: the middle column, under the empty 95 px row 0.
            ButtonGrid.Children.Add(TryAgainButtonFrame, 1, 1);
            MainContainer.Children.Add(ButtonGrid);
        }


        void ConstructFooterSpacing()
        {
            // A 10 px strip appended last, after the button grid. It uses the same 10/80/10 column
            // split as the other grids.
            Grid SpacingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(10)
            };
            SpacingGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(10) });
            SpacingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            SpacingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            SpacingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            MainContainer.Children.Add(SpacingGrid);
        }
        void BtnBackTapped(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop animation
            // finishes.
            Navigation.PopAsync();
        }

        void TryAgainTapped(object sender, EventArgs e)
        {
            // Unlike the close button, which pops only this page, Try Again calls the app's
            // PopBackToSafe with UploadFromStoragePage as the target page type.
            App.CurrentEvsaRix.PopBackToSafe<UploadFromStoragePage>();
        }
    }
}
