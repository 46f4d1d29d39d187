/*
 * A popup help page that builds most of its body grid in code when constructed. Pixel sizes are
 * converted to device-independent units, and a tappable close image is added. A centered
 * illustration, a red two-line caption and a looping Lottie animation are placed in the grid's
 * middle column. Both the close tap and the next handler dismiss the popup by popping the popup
 * navigation stack with animation.
 */
using System;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using PanCardView;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanAndPlayHelp : PopupPage
    {
        public ScanAndPlayHelp()
        {
            // InitializeComponent must run first because it creates the XAML-named elements
            // (btnRowSpacing1, btnNextFrame, BodyGrid and others) that the following lines
            // configure.
            InitializeComponent();
            btnRowSpacing1.Height = UIHelper.ConvertPxToDip(90);
            // The int cast truncates the converted value to a whole number before it becomes the
            // float CornerRadius.
            btnNextFrame.CornerRadius = (float)(int)UIHelper.ConvertPxToDip(10);
            spacingRow.Height = UIHelper.ConvertPxToDip(120);
            btnNext.FontSize = UIHelper.FontSizeScaleConverter(16);
            NavigationPage.SetHasNavigationBar(this, false);
            // Five rows are added: the image (180 px), a 20 px gap, the auto-height caption,
            // another 20 px gap and the auto-height animation. The children added later at rows 0,
            // 2 and 4 line up with these rows when BodyGrid starts with no rows.
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(180) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(20) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(20) });
            BodyGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // Star widths of 1:8:1 give the middle column 80% of the width. For example, 400 dip
            // splits into 40, 320 and 40, and all content goes into column 1.
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            var closeButton = new Image
            {
                Source = UniversalImages.CloseButton.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The lambda forwards sender and args, so tapping the image runs the same close path
            // as OnClose.
            tapGestureRecognizer.Tapped += (s, e) => OnClose(s, e);
            closeButton.GestureRecognizers.Add(tapGestureRecognizer);
            stackLayoutCloseButton.Children.Add(closeButton);

            var pageImage1 = new Image()
            {
                Source = ScanAndPlayImages.PlayAccompanimentOfMusic.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };


            var checkSheetLabel = new CustomLabelMedium
            {
                FontSize = UIHelper.FontSizeScaleConverter(17),
                TextColor = Color.FromHex(HarmonyStandards.HarmonyRed.DescriptionAttribute()),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Check Your Sheet" + Environment.NewLine + "Music Scan for Errors",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 10)
            };
         
            // The height is 900 px converted, and the animation sits in an Auto row, so that row
            // grows to fit it.
            var aiAnimations = new Lottie.Forms.AnimationView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(900),
                Animation = HarmonyAnimations.BackgroundAnimationHome.DescriptionAttribute(),
                IsPlaying = true,
                Loop = true,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            BodyGrid.Children.Add(pageImage1, 1, 0);
            BodyGrid.Children.Add(checkSheetLabel, 1, 2);
            BodyGrid.Children.Add(aiAnimations, 1, 4);

        }

        /// <summary>
        /// This closes the popup with animation, exactly as OnClose does.
        /// </summary>
        async void OnNextTapped(object sender, EventArgs e)
        {
             await PopupNavigation.PopAsync(true);
        }

        async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }
     }
}
