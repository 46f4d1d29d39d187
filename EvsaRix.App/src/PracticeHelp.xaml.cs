/*
 * Shows a practice help page before a song: a scan image and two looping Lottie animations laid
 * out in a code-built grid, with a Next button below. The two constructors pick the page's mode.
 * The DTO constructor builds the body, and its Next marks the overlay seen, logs an analytics
 * event, pushes the song page and then calls RemovePageSafe on this page. The bool constructor
 * skips the body, and its Next only pops back. Both apply the same pixel-to-DIP sizing to the XAML
 * button rows.
 */
using System;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PracticeHelp 
    {
        /// <summary>
        /// Stays false for the DTO constructor and is set true only by the bool constructor;
        /// OnNextTapped branches on it.
        /// </summary>
        private bool preExist = false;
        private EvsaRix.Platform.Interfaces.Analytics.IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// The DTO constructor replaces this default; only the non-preExist branch of OnNextTapped
        /// reads it, passing it to SongPage.
        /// </summary>
        private ObsaVia.DTO.Device.SongScreenDTO ScreenDTO = new ObsaVia.DTO.Device.SongScreenDTO();
        public PracticeHelp(ObsaVia.DTO.Device.SongScreenDTO screenDTO)
        {
            
            // Must run first, because btnRowSpacing1, btnNextFrame, spacingRow and btnNext are
            // created by the XAML inside it.
            InitializeComponent();
            fireAnalyticalEvents = Xamarin.Forms.DependencyService.Get
               <EvsaRix.Platform.Interfaces.Analytics.IFireAnalyticalEvents>();
            btnRowSpacing1.Height = UIHelper.ConvertPxToDip(90);
            // The int cast truncates the converted value before it becomes a float, so 10.7 would
            // give 10.
            btnNextFrame.CornerRadius = (float)(int)UIHelper.ConvertPxToDip(10);
            spacingRow.Height = UIHelper.ConvertPxToDip(120);
            btnNext.FontSize = UIHelper.FontSizeScaleConverter(16);
            NavigationPage.SetHasNavigationBar(this, false);
            this.ScreenDTO = screenDTO;
            // Only this constructor fills bodyGrid; the bool constructor leaves it empty.
            ConstructBody();

        }

        private void ConstructBody()
        {
            // The seven rows alternate 20px spacers (rows 0, 2, 4, 6) with Auto rows (1, 3, 5)
            // that size to the content added at the end of this method.
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = UIHelper.ConvertPxToDip(20) });
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = Xamarin.Forms.GridLength.Auto });
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = UIHelper.ConvertPxToDip(20) });
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = Xamarin.Forms.GridLength.Auto });
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = UIHelper.ConvertPxToDip(20) });
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = Xamarin.Forms.GridLength.Auto });
            this.bodyGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = UIHelper.ConvertPxToDip(20) });

            // The 1:8:1 star widths give the middle column 80% of the grid width, and all content
            // goes into column 1.
            this.bodyGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition() { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            this.bodyGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition() { Width = new Xamarin.Forms.GridLength(8, Xamarin.Forms.GridUnitType.Star) });
            this.bodyGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition() { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });

            Xamarin.Forms.Image scanImage = new Xamarin.Forms.Image() { Source = EvsaRix.Models.Enums.ScanAndPlayImages.scanphone.DescriptionAttribute() };
            scanImage.HeightRequest =
                          UIHelper.ConvertPxToDip(180);
            scanImage.WidthRequest = UIHelper.ConvertPxToDip(180);
            scanImage.VerticalOptions = LayoutOptions.StartAndExpand;
            scanImage.HorizontalOptions = LayoutOptions.CenterAndExpand;

            Lottie.Forms.AnimationView mountLottieView = new Lottie.Forms.AnimationView()
            {
                Animation = Models.Enums.HarmonyAnimations.phone_prop.DescriptionAttribute()
                ,
                IsPlaying = true,
                Loop = true,
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            mountLottieView.HeightRequest = UIHelper.ConvertPxToDip(90);
            Lottie.Forms.AnimationView handLottieView = new Lottie.Forms.AnimationView()
            {
                Animation = Models.Enums.HarmonyAnimations.hand.DescriptionAttribute()
                ,
                IsPlaying = true,
                Loop = true,
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            handLottieView.HeightRequest = UIHelper.ConvertPxToDip(700);
            // Arguments are column then row, so each view lands in the middle column in an Auto
            // row.
            this.bodyGrid.Children.Add(scanImage, 1, 1);
            this.bodyGrid.Children.Add(mountLottieView, 1, 3);
            this.bodyGrid.Children.Add(handLottieView, 1, 5);
        }

        /// <summary>
        /// Either argument value sets preExist to true, so Next on this page pops instead of
        /// opening a song page.
        /// </summary>
        public PracticeHelp(bool postExist)
        {
            InitializeComponent();
            fireAnalyticalEvents = Xamarin.Forms.DependencyService.Get
               <EvsaRix.Platform.Interfaces.Analytics.IFireAnalyticalEvents>();
            btnRowSpacing1.Height = UIHelper.ConvertPxToDip(90);
            btnNextFrame.CornerRadius = (float)(int)UIHelper.ConvertPxToDip(10);
            spacingRow.Height = UIHelper.ConvertPxToDip(120);
            btnNext.FontSize = UIHelper.FontSizeScaleConverter(16);
            NavigationPage.SetHasNavigationBar(this, false);
            this.preExist = true;

        }

        /// <summary>
        /// The try/catch reports any failure on this path to App Center Crashes instead of letting
        /// it escape the async void handler.
        /// </summary>
        private async void OnNextTapped(object sender, EventArgs e)
        {
            try
            {
                
                if (!this.preExist)
                {
                    // The lambda is queued on the main thread and not awaited, so the handler
                    // returns before the push finishes.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Enigne.Manager.CommsManager.SetOverlaySeen();
                        fireAnalyticalEvents.LogEvent(EvsaRix.Models.Enums.FireBaseAnalyticEvents.Practice_Practice_Help_next.DescriptionAttribute());

                        // RemovePageSafe runs only after PushAsync completes, because it follows
                        // the await.
                        await this.Navigation.PushAsync(new SongPage(ScreenDTO)); App.CurrentEvsaRix.RemovePageSafe(this);

                    });
                }
               else  await this.Navigation.PopAsync();
            }
            catch (Exception er)
            { Microsoft.AppCenter.Crashes.Crashes.TrackError(er); }
        }
    }
}
