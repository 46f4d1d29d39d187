/*
 * Builds a review screen in code under a XAML-defined MainContainer, stacking three sections in
 * the order they are added: a custom navigation bar, a blank white content area and a footer with
 * two icons. The constructor must call the three builders in this sequence, because each one only
 * appends to MainContainer and the order of the calls is the on-screen order from top to bottom.
 * Tapping the back arrow (or its larger transparent box) pops this page. Tapping the footer's
 * confirm tick pushes UploadProcessingPage through the app-wide navigation helper.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.CustomControls;
using EvsaRix.Models.Enums;
using EvsaRix.App.CustomControls.UIHelper;
using static EvsaRix.App.CustomControls.UIHelper.UIHelper;

namespace EvsaRix.App.AddSong.UploadPDF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadReviewPageSelectedPage : ContentPage
    {
        public UploadReviewPageSelectedPage()
        {
            // Must come first, because MainContainer is only created here from the XAML and every
            // Construct method below would otherwise meet a null container.
            InitializeComponent();

            ConstructNavbar();

            ConstructContentView();

            ConstructFooter();

            // Hides the platform's own bar so the grid from ConstructNavbar is the only header
            // shown.
            NavigationPage.SetHasNavigationBar(this, false);

            // Zero spacing lets the navbar, content area and footer sit flush with no gaps between
            // them.
            MainContainer.Spacing = 0;
        }

        /// <summary>
        /// Create the NavBar Content
        /// </summary>
        private void ConstructNavbar()
        {
            Grid mainGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConvertPxToDip(165)
            };

            /// Initialize rows and columns
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = ConvertPxToDip(161) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = ConvertPxToDip(65) });

            // The star widths add up to 100, so they act as percentages: on a 400-unit wide screen
            // the columns come out at 50.8, 298.4 and 50.8, with the back control on the left, the
            // title in the middle and help on the right.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12.7, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74.6, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12.7, GridUnitType.Star) });

            CustomLabelMedium nameLabel = new CustomLabelMedium()
            {
                Text = "Review Page 1",
                TextColor = Color.White,
                FontSize = FontSizeScaleConverter(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Column 1, row 0 puts the title in the wide middle column.
            mainGrid.Children.Add(nameLabel, 1, 0); /// Layout for label

            // A transparent box that shares backTap with the arrow image, giving a tap area beyond
            // the 40-unit image.
            BoxView backOverLayOut = new BoxView
            {
                HeightRequest = ConvertPxToDip(60),
                WidthRequest = ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };

            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => BtnBackTapped(s, e);

            backOverLayOut.GestureRecognizers.Add(backTap);

            Image backButtonImage = new Image
            {
                Source = UniversalImages.BackButton.DescriptionAttribute(),
                HeightRequest = ConvertPxToDip(40),
                WidthRequest = ConvertPxToDip(40),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 0),
            };
            // The same recognizer instance is attached to both the box and the image, so tapping
            // either one runs BtnBackTapped.
            backButtonImage.GestureRecognizers.Add(backTap);

            mainGrid.Children.Add(backOverLayOut, 0, 0);

            // Added after the box, so the image is drawn over it in the same cell.
            mainGrid.Children.Add(backButtonImage, 0, 0);

            Image infoImage = new Image
            {
                Source = "hh_help_icon.png",
                HeightRequest = ConvertPxToDip(55),
                WidthRequest = ConvertPxToDip(55),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 15, 0)
            };

            BoxView helpOverLayOut = new BoxView
            {
                HeightRequest = ConvertPxToDip(40),
                WidthRequest = ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent
            };

            // On iOS every navbar item is moved down by 20. This replaces the margins set above,
            // so the back image's left margin becomes 10 and the help image's right margin becomes
            // 0.
            if (Device.RuntimePlatform == "iOS")
            {
                backButtonImage.Margin = new Thickness(10, 20, 0, 0);
                nameLabel.Margin = new Thickness(0, 20, 0, 0);
                backOverLayOut.Margin = new Thickness(0, 20, 0, 0);
                infoImage.Margin = new Thickness(0, 20, 0, 0);
                helpOverLayOut.Margin = new Thickness(0, 20, 0, 0);
            }

            // The help box and icon share the right-hand column, and the icon is added last so it
            // draws on top.
            mainGrid.Children.Add(helpOverLayOut, 2, 0);
            mainGrid.Children.Add(infoImage, 2, 0);

            MainContainer.Children.Add(mainGrid);
        }

        private void ConstructContentView()
        {
            // An empty white block with a fixed height, inset by 10 on each side, filling the
            // space between header and footer.
            ContentView mainContentView = new ContentView()
            {
                HeightRequest = ConvertPxToDip(2000),
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.White
            };

            MainContainer.Children.Add(mainContentView);
        }

        private void ConstructFooter()
        {
            Grid mainGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConvertPxToDip(165)
            };

            /// Initialize rows and columns
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = ConvertPxToDip(165) });


            // These five star weights add up to 103.98, so the outer columns each take about 5.5%
            // of the width and the three inner ones about 29.7% each.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.7, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30.86, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30.86, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30.86, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.7, GridUnitType.Star) });


            var tap = new TapGestureRecognizer();

            // Despite its name, this image shows the delete graphic and has no gesture attached.
            Image tickIcon = new Image
            {
                Source = "hh_Add_song_delete.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = ConvertPxToDip(80),
                WidthRequest = ConvertPxToDip(80)
            };

            // Despite its name, this image shows the confirm tick and is the only footer element
            // wired to the tap, through OnConfirmPhoto.
            Image cancelIcon = new Image
            {
                Source = "hh_Add_song_confirm_tick.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = ConvertPxToDip(120),
                WidthRequest = ConvertPxToDip(120),
                BackgroundColor = Color.Transparent
            };

            tap.Tapped += (s, e) => OnConfirmPhoto(s, e);

            cancelIcon.GestureRecognizers.Add(tap);

            StackLayout cancelStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            cancelStack.Orientation = StackOrientation.Horizontal;

            // Column 1 is left empty, so the confirm tick goes in column 2 and the delete image in
            // column 3.
            mainGrid.Children.Add(cancelIcon, 2, 0);
            mainGrid.Children.Add(tickIcon, 3, 0);


            MainContainer.Children.Add(mainGrid);
        }

        private void BtnBackTapped(object sender, EventArgs e)
        {
            // Returns to the previous page on the navigation stack. The returned task is not
            // awaited.
            Navigation.PopAsync();
        }

        private async void OnConfirmPhoto(object sender, EventArgs e)
        {
            // Moves forward to UploadProcessingPage through the helper on the current app
            // instance, passing null as its argument.
            App.CurrentEvsaRix.PushToNavigationSafe<UploadProcessingPage>(null);
        }
    }
}
