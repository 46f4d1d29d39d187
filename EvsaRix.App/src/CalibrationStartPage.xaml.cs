/*
 * Shows the screen that comes before audio calibration. Each constructor shows an instructions
 * popup, logs a calibration-started analytics event, hides the navigation bar and applies platform
 * padding. Tapping Start checks recording permission, restarts the sound recorder and then checks
 * for headphones. With no headphones it opens CalibrationProgressPage using whichever song context
 * the page was built with, then removes itself from the stack. With headphones connected it shows
 * a feedback popup instead. The back action depends on which constructor was used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using EvsaRix.Platform.Interfaces.Sound;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Enums;
using Rg.Plugins.Popup.Extensions;
using EvsaRix.App.Enigne;
using EvsaRix.Platform.Interfaces.Analytics;
using ObsaVia.DTO.Device;

namespace EvsaRix.App
{
    public partial class CalibrationStartPage : ContentPage
    {
        /// <summary>
        /// Rebuilt on every Start tap that finds headphones connected.
        /// </summary>
        private FeedbackConstructor feedbackConstructor;
        private SongScreenDTO properDTO;
        private IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// hasDto and hasProperDto record which constructor ran; each constructor sets at most one
        /// of them, and they decide where Start and Back go.
        /// </summary>
        private bool hasDto = false;
        private bool hasProperDto;
        private Song songDTO;
        /// <summary>
        /// Used when there is no song context: both flags stay false, so Start opens the progress
        /// page with null and Back reloads SongBookPage.
        /// </summary>
        public CalibrationStartPage()
        {
            // The instructions popup is pushed each time the page is constructed, before the page
            // is laid out.
            DisplayPopup();
            this.fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CALIBRATION_STARTED.DescriptionAttribute());
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            DevicePaddingCheck();
        }
        /// <summary>
        /// Keeps a SongScreenDTO; Start forwards it to CalibrationProgressPage and Back simply pops
        /// this page.
        /// </summary>
        public CalibrationStartPage(SongScreenDTO dto)
        {
            DisplayPopup();
            this.fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CALIBRATION_STARTED.DescriptionAttribute());
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            this.hasProperDto = true;
            this.properDTO = dto;
            DevicePaddingCheck();
        }
        /// <summary>
        /// Keeps a Song; Start forwards it to CalibrationProgressPage, and Back reloads
        /// SongBookPage because hasProperDto stays false.
        /// </summary>
        public CalibrationStartPage(Song song)
        {
            DisplayPopup();
            this.fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CALIBRATION_STARTED.DescriptionAttribute());
            this.songDTO = song;
            this.hasDto = true;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            DevicePaddingCheck();
        }

        private void DisplayPopup()
        {

            UniversalPopUpConstructor popup = new UniversalPopUpConstructor();
            popup.Heading = "Let's set up your rehearsal space";
            popup.Image = CalibrationPopup.CALIBRATION.DescriptionAttribute();
            popup.ButtonOneText = "OK";
            popup.MessagingCenterMethod = PopupMessagingEnums.CALIBRATIONSCREEN.DescriptionAttribute();
            popup.BodyGridStrings = new System.Collections.Generic.List<string> { "Unplug your headphones", "Find a quiet place", "Turn your volume up" };
            App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(popup);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Sizes are given in pixels and converted to device-independent units, and they are
            // applied again on every appearance.
            StartingRow.Height = UIHelper.ConvertPxToDip(80);
            lblDisconnect.FontSize = UIHelper.FontSizeScaleConverter(15);
            btnStart.FontSize = UIHelper.FontSizeScaleConverter(16);
            buttonRow.Height = UIHelper.ConvertPxToDip(100);
            btnFrame.HeightRequest = UIHelper.ConvertPxToDip(90);
            btnFrame.WidthRequest = UIHelper.ConvertPxToDip(560);
            btnFrame.CornerRadius = (int)UIHelper.ConvertPxToDip(10);
            spacingRow.Height = UIHelper.ConvertPxToDip(120);
            ImageRow.Height = UIHelper.ConvertPxToDip(180);
            ScreenIcon.HeightRequest = UIHelper.ConvertPxToDip(180);
            ScreenIcon.WidthRequest = UIHelper.ConvertPxToDip(180);
            backImage.HeightRequest = UIHelper.ConvertPxToDip(30);
            backImage.WidthRequest = UIHelper.ConvertPxToDip(30);
        }
        public void DevicePaddingCheck()
        {
            // Platforms other than iOS and Android keep the padding set in XAML.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    ContentWrapper.Padding = new Thickness(0, 50, 0, 10);
                    break;
                case Device.Android:
                    ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                    break;
            }
        }
        private void OnStartTapped(object sender, EventArgs e)
        {

            // Without record permission the tap returns quietly, with no message and no
            // navigation.
            if (!DependencyService.Get<RecorderInterface>().HasRecordPermission())
                return;

            // The recorder is restarted before the headphone check, so it is restarted even when
            // headphones turn out to be connected.
            Manager.RebootSoundRecorder(DependencyService.Get<RecorderInterface>());
            // The closure and the timer below both capture this local, so the timer sees the value
            // set on the main thread.
            bool isCalibrated = false;

            if (!DependencyService.Get<RecorderInterface>().AreHeadphonesConnected())
            {
                // Navigation and the analytics log run on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (this.hasDto)
                    {
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationProgressPage, Song>(this.songDTO);
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CALIBRATION_COMPLETE.DescriptionAttribute());
                        isCalibrated = true;
                    }
                    else if (this.hasProperDto)
                    {
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationProgressPage, SongScreenDTO>(this.properDTO);
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CALIBRATION_COMPLETE.DescriptionAttribute());
                        isCalibrated = true;
                    }
                    else
                    {
                        App.CurrentEvsaRix.PushToNavigationSafe<CalibrationProgressPage>(null);
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CALIBRATION_COMPLETE.DescriptionAttribute());
                        isCalibrated = true;
                    }
                    // Every branch above sets isCalibrated to true. On its first tick after 5
                    // seconds the timer removes this page from the stack and returns false, which
                    // stops the timer. This keeps Back on the progress page from coming back to
                    // this page.
                    Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                    {
                        if (isCalibrated)
                            Navigation.RemovePage(this);
                        return !isCalibrated;
                    });
                });
            }
            else
            {
                // When headphones are connected, the user is shown a CalibrationHeadset feedback
                // popup with response false, and the page stays where it is.
                feedbackConstructor = new FeedbackConstructor
                {
                    type = FeedbackType.CalibrationHeadset.ToString(),
                    response = false
                };
                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<FeedbackPopup, FeedbackConstructor>(feedbackConstructor);
            }
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Opens the headphone help popup on top of this page.
            await Navigation.PushPopupAsync(new CalibrationHeadPhonePopUp());
        }

        async void lblBackTapped(object sender, EventArgs e)
        {
            // When the page came from a SongScreenDTO, Back pops one page. Otherwise it returns to
            // SongBookPage and reloads it while the loading screen is shown.
            if (hasProperDto)
            {
                await Navigation.PopAsync();
            }
            else
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() => App.CurrentEvsaRix.PopBackToSafeAndReload<SongBookPage>());
        }
    }
}
