/*
 * Builds a setup-instructions popup in code. The header grid has a close control and contains the
 * body content. A footer grid below it holds an OK button. Both grids are added to the
 * XAML-defined MainContainer, so InitializeComponent has to run before either builder. Tapping the
 * close icon or the OK frame pops the topmost popup, while tapping the background pops every popup
 * on the stack.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne;
using EvsaRix.Communications;
using EvsaRix.Common;
using EvsaRix.BLL;
using EvsaRix.LocalDB;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using Newtonsoft.Json;
using PanCardView;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace EvsaRix.App
{
    public partial class NewCalibrationPopup : PopupPage
    {
        /// <summary>
        /// Set by ConstructNavbar; it holds the close controls in its first row and the body grid
        /// in the rows below.
        /// </summary>
        private Grid navBarGrid;
        /// <summary>
        /// Set by ConstructContentView, which also returns it so ConstructNavbar can place it.
        /// </summary>
        private Grid BodyGrid;

        public NewCalibrationPopup()
        {
            // Must run first: ConstructNavbar and ConstructFooter both add children to
            // MainContainer, which only exists once the XAML is loaded.
            InitializeComponent();

            // Works together with the OnBackgroundClicked override below, which decides what a
            // background tap actually removes.
            CloseWhenBackgroundIsClicked = true;           

            // The header, with the body inside it, is added to MainContainer before the footer, so
            // it comes first among the container's children.
            ConstructNavbar();
            ConstructFooter();

            double iWidht = UIHelper.ConvertPxToDip(90);
            double iHeight = UIHelper.ConvertPxToDip(560);

        }

        /// <summary>
        /// Lays out a 3x3 grid: row 0 carries the close button in the right column, and rows 1 and
        /// 2 hold the body spanning all columns.
        /// </summary>
        private void ConstructNavbar()
        {
            //Add header grid

            navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
            };

            // Pixel sizes go through ConvertPxToDip so that rows 0 and 1 have fixed heights, while
            // row 2 takes whatever height is left.
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // A 3:4:3 star ratio gives the right column, where the close control sits, 30% of the
            // width.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });

           

            // A transparent box that widens the tap target around the 20x20 close icon.
            var closeButtonArea = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
            };

            // This single recognizer is attached to both the box and the image, so a tap on either
            // of them reaches OnClose.
            var closeButtonAreaTapGestureRec = new TapGestureRecognizer();
            closeButtonAreaTapGestureRec.Tapped += (s, e) => { OnClose(s, e); };
            closeButtonArea.GestureRecognizers.Add(closeButtonAreaTapGestureRec);

            var closeImage = new Image
            {
                Source = "hh_popup_close_white.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Device.RuntimePlatform is compared with the literal "iOS": iOS gets a 30-unit top
            // margin on MainContainer and every other platform gets 20.
            if(Device.RuntimePlatform == "iOS")
            {
                MainContainer.Margin = new Thickness(0, 30, 0, 0);

            }
            else
            {
                MainContainer.Margin = new Thickness(0, 20, 0, 0);
            }

            closeImage.GestureRecognizers.Add(closeButtonAreaTapGestureRec);

            // The box and the icon share cell (column 2, row 0); the image is added second, so it
            // is drawn on top of the box.
            navBarGrid.Children.Add(closeButtonArea, 2, 0);
            navBarGrid.Children.Add(closeImage, 2, 0);

            var campaignSelector = ConstructContentView();
            // Arguments are left, right, top, bottom: columns 0 up to 3 and rows 1 up to 3, so the
            // body spans all three columns across rows 1 and 2.
            navBarGrid.Children.Add(campaignSelector, 0, 3, 1, 3);

            this.MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds the body grid, stores it in BodyGrid and returns it; its only caller is
        /// ConstructNavbar.
        /// </summary>
        private Grid ConstructContentView()
        {
            //Add body grid

            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Ten rows mix star and fixed heights: row 1 is 250px, row 5 is 120px and row 8 is
            // 60px after conversion, and row 9's 10-star weight gives it most of the leftover
            // space.
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.2, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(120) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(60) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10, GridUnitType.Star) });



            // A 10:80:10 ratio leaves a centre column with 80% of the width, with margins on
            // either side.
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

           
                
            // The image source string comes from the DescriptionAttribute extension called on a
            // CalibrationPopup enum member; the icons below use the same pattern.
            var musiciansMedia = new Image
            {
                Source = CalibrationPopup.musicianMediaPlayer.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0)
            };
            
            // Spans columns 0 up to 3 and rows 0 up to 2, so the image covers the full width
            // across the first two rows.
            BodyGrid.Children.Add(musiciansMedia, 0, 3, 0, 2);


            var titleLabel = new CustomLabelMedium
            {
                Text = "Let's set up your rehearsal space",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(18),
                TextColor = Color.White,                
            };

            // The (column, row) overload places the title in the centre column, row 5, which is
            // the fixed 120px row.
            BodyGrid.Children.Add(titleLabel, 1, 5);

            // Uses the default vertical orientation, so the three horizontal icon-and-label rows
            // stack top to bottom.
            StackLayout mainBodyContainer = new StackLayout();

            // Each item stack is horizontal, so its icon sits to the left of its text.
            StackLayout unplugHeadphonesLayoutGrid = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
               
                
            };

            StackLayout quietPlaceLayoutGrid = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
               
            };

            // Despite its name, this stack receives the turn-volume-up icon and the "Turn your
            // volume up" label.
            StackLayout findQuietPlayLayoutStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                
            };

            Image unplugHeadphonesLayoutGridImage = new Image
            {
                Source = CalibrationPopup.unplugHeadphones.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                
            };
            
            // The icon is added before its label in each stack, which keeps the icon on the left.
            unplugHeadphonesLayoutGrid.Children.Add(unplugHeadphonesLayoutGridImage);

            Image quietPlaceLayoutGridImage = new Image
            {
                Source = CalibrationPopup.findQuietPlace.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(50),
               
            };

            quietPlaceLayoutGrid.Children.Add(quietPlaceLayoutGridImage);

            Image findQuietPlaceLayoutStackImage = new Image
            {
                Source = CalibrationPopup.turnVolumeUp.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                
            };

            findQuietPlayLayoutStack.Children.Add(findQuietPlaceLayoutStackImage);


            var unplugLabel = new CustomLabelMedium
            {
                Text = "Unplug your headphones",
                FontSize = UIHelper.FontSizeScaleConverter(15),
                TextColor = Color.White
            };

            unplugHeadphonesLayoutGrid.Children.Add(unplugLabel);

            var quietPlaceLabel = new CustomLabelMedium
            {
                Text = "Find a quiet place",
                FontSize = UIHelper.FontSizeScaleConverter(15),
                TextColor = Color.White
            };

            quietPlaceLayoutGrid.Children.Add(quietPlaceLabel);

            var findQuietPlaceLabel = new CustomLabelMedium
            {
                Text = "Turn your volume up",
                FontSize = UIHelper.FontSizeScaleConverter(15),
                TextColor = Color.White
            };

            findQuietPlayLayoutStack.Children.Add(findQuietPlaceLabel);

            // The order of these three adds sets the on-screen order: unplug, quiet place, volume.
            mainBodyContainer.Children.Add(unplugHeadphonesLayoutGrid);
            mainBodyContainer.Children.Add(quietPlaceLayoutGrid);
            mainBodyContainer.Children.Add(findQuietPlayLayoutStack);



            // Places the instruction list in the centre column, row 9, the 10-star row that
            // receives the largest share of the remaining height.
            BodyGrid.Children.Add(mainBodyContainer, 1, 9);

            return BodyGrid;
        }

        /// <summary>
        /// Builds a two-row footer whose first row holds a rounded frame that acts as the OK
        /// button, and adds the footer to MainContainer.
        /// </summary>
        private void ConstructFooter()
        {
            Grid footerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Row 0 (100px) holds the button; the second row is left empty as bottom spacing, 75px
            // on iOS and 120px elsewhere.
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });

            if (Device.RuntimePlatform == "iOS")
            {
                footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(75) });
            }
            else
            {
                footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(120) });
            }

            // Uses the same 10:80:10 column split as the body, so the button lines up with the
            // centre content.
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            // The background colour is a hex string taken from the HarmonyStandards member's
            // DescriptionAttribute and parsed by Color.FromHex.
            var displayArea = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.MainFooterBackgroundColor.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            var displayAreaTapGestRec = new TapGestureRecognizer();

            displayArea.GestureRecognizers.Add(displayAreaTapGestRec);

            var displayStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var footerLabel = new CustomLabelMedium
            {
                Text = "OK",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18)
            };

            
            // Tapping the OK frame closes the popup the same way the header close icon does,
            // through OnClose.
            var OKtapGestureRecognizer = new TapGestureRecognizer();
            OKtapGestureRecognizer.Tapped += (s, e) => { OnClose(s, e); };

            displayArea.GestureRecognizers.Add(OKtapGestureRecognizer);

            displayStack.Children.Add(footerLabel);

            displayArea.Content = displayStack;

            // Column 1, row 0 puts the button in the centre column of the first footer row.
            footerGrid.Children.Add(displayArea, 1, 0);

            this.MainContainer.Children.Add(footerGrid);

        }

        /// <summary>
        /// CloseAllPopup is async void and not awaited, so this override returns the base result
        /// before popping has finished.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            return base.OnBackgroundClicked();

        }

        //Method for closing all popups
        private async void CloseAllPopup()
        {
            // Removes every popup on the Rg.Plugins navigation stack with animation, not only this
            // page.
            await PopupNavigation.PopAllAsync(true);
        }

        /// <summary>
        /// Pops only the topmost popup, with animation.
        /// </summary>
        private async void OnOKClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);

        }

        /// <summary>
        /// The target of both the close-icon tap and the OK-frame tap; it pops only the topmost
        /// popup, with animation, unlike the background path, which pops all of them.
        /// </summary>
        private async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);

        }
    }
}
