/*
 * Lets the user adjust a recording delay by hand, test it by ear, and then pass it on to a result
 * page. Each constructor reads the current delay from SoundMixer. The Song and SongScreenDTO
 * constructors also remember the object they were given, so it can be forwarded later. The
 * playback test runs on a background task with two passes. First it records while a bundled
 * arpeggio plays and applies the delay to that recording, then it plays the arpeggio and the
 * delayed recording together. Next, the hardware back button and the back label all push
 * CalibrationResultPage (true for Next, false otherwise) and then remove this page.
 */
using System;
using System.Threading.Tasks;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Common;
using EvsaRix.Models;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Sheetmusic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationManualPage : ContentPage
    {
        /// <summary>
        /// Working delay in milliseconds. It starts from the mixer's stored recording delay, only
        /// the plus and minus buttons change it, and it is handed to the mixer and the result page.
        /// </summary>
        float __delay;
        ObsaVia.DTO.Device.SongScreenDTO properDTO;
        /// <summary>
        /// Each of these flags is set by only one constructor, so at most one is true. Navigation
        /// checks hasSong first to pick the CalibrationResultPage overload.
        /// </summary>
        bool hasProperDTO = false;
        Song dto;
        bool hasSong = false;
        /// <summary>
        /// Set and cleared inside the test task, so a playback tap made while a test is in progress
        /// is ignored.
        /// </summary>
        bool testing = false;

        public CalibrationManualPage()
        {
            InitializeComponent();
            DevicePaddingCheck();

            NavigationPage.SetHasNavigationBar(this, false);

            __delay = SoundMixer.GetRecordingDelay();
            // Only the label is rounded to whole milliseconds (47.6 shows as "48"); __delay keeps
            // its fraction.
            lblMiliseconds.Text = Math.Round(__delay, 0).ToString();
        }

        public CalibrationManualPage(Song song)
        {
            hasSong = true;
            // The flag and the song are stored before InitializeComponent; the layout calls only
            // touch the UI.
            dto = song;

            InitializeComponent();
            DevicePaddingCheck();

            NavigationPage.SetHasNavigationBar(this, false);

            __delay = SoundMixer.GetRecordingDelay();
            lblMiliseconds.Text = Math.Round(__delay, 0).ToString();
        }

        public CalibrationManualPage(ObsaVia.DTO.Device.SongScreenDTO songDTO)
        {
            hasProperDTO = true;
            properDTO = songDTO;

            InitializeComponent();
            DevicePaddingCheck();

            NavigationPage.SetHasNavigationBar(this, false);

            __delay = SoundMixer.GetRecordingDelay();
            lblMiliseconds.Text = Math.Round(__delay, 0).ToString();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Sizes are written in pixels and converted to device-independent units, and font
            // sizes pass through the app's scale converter so the layout follows screen density.
            StartingRow.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(80);
            lblDelay.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);
            lblDecrease.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(12);
            lblIncrease.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(12);
            lblMillisecondsText.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(12);
            lblPlayback.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(15);

            playButton.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(60);
            playButton.WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(60);

            backImage.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(30);
            backImage.WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(30);

            // The playback label and the round play button both route taps to the same handler, so
            // either one starts the test.
            var playbackTap = new TapGestureRecognizer();
            playbackTap.Tapped += (s, e) => { btnPlayback_Clicked(s, e); };
            btnPlayback.GestureRecognizers.Add(playbackTap);
            var playButtonTap = new TapGestureRecognizer();
            playButtonTap.Tapped += (s, e) => { btnPlayback_Clicked(s, e); };
            playButton.GestureRecognizers.Add(playButtonTap);

            btnStart.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);
            buttonRow.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(100);
            btnFrame.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(90);
            btnFrame.WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(560);
            btnFrame.CornerRadius = (int)CustomControls.UIHelper.UIHelper.ConvertPxToDip(10);
            spacingRow.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(120);
        }

        async void OnNextTapped(object sender, EventArgs e)
        {
            try
            {
                // Navigation runs on the main thread. The page pushed gets true plus the working
                // delay, and the song or DTO this page was built with when there is one.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (hasSong)
                        await Navigation.PushAsync(new CalibrationResultPage(true, __delay, dto));
                    else if (hasProperDTO)
                        await Navigation.PushAsync(new CalibrationResultPage(true, __delay, properDTO));
                    else
                        await Navigation.PushAsync(new CalibrationResultPage(true, __delay));
                    // Removing this page after the push means going back from the result page does
                    // not return here.
                    Navigation.RemovePage(this);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returning true marks the press as handled, so the default pop does not happen and the
        /// user goes to the result page with false instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (hasSong)
                        await Navigation.PushAsync(new CalibrationResultPage(false, __delay, dto));
                    else if (hasProperDTO)
                        await Navigation.PushAsync(new CalibrationResultPage(false, __delay, properDTO));
                    else
                        await Navigation.PushAsync(new CalibrationResultPage(false, __delay));
                    Navigation.RemovePage(this);
                });

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Returning false lets the platform carry out its normal back behaviour.
                return false;
            }
        }

        void btnMinus_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each tap moves the delay by 5 ms and nothing clamps it, so 3 becomes -2.
                __delay -= 5;
                lblMiliseconds.Text = Math.Round(__delay, 0).ToString();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void btnPlus_Clicked(object sender, EventArgs e)
        {
            try
            {
                __delay += 5;
                lblMiliseconds.Text = Math.Round(__delay, 0).ToString();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void btnPlayback_Clicked(object sender, EventArgs e)
        {
            if (!testing)
            {
                try
                {
                    // The passes block with Thread.Sleep, so they run on a separate task and leave
                    // the UI thread free.
                    var testThread = new Task(() =>
                    {
                        testing = true;
                        var path = DependencyService.Get<IFileHandler>().GetCommonAssetPath("Arpeggio.wav", false);
                        // The mixer receives the working delay before the recording pass, so the
                        // test uses the value on screen rather than the saved one.
                        SoundMixer.SetDelay(__delay);
                        var mixer = SoundMixer;
                        mixer.ClearAllParts();
                        mixer.AddPartAndPrepare("Arpeggio", System.IO.File.OpenRead(path));
                        // A fresh name for each run. The second pass reopens this recording from
                        // the personal documents folder under the same name.
                        var recordingGuid = $"ArpeggioRecording{Guid.NewGuid().ToString()}";
                        mixer.PrepareRecord(recordingGuid);
                        mixer.Play();
                        mixer.StartRecord();
                        // Each pass lasts 2200 ms before the mixer is stopped.
                        System.Threading.Thread.Sleep(2200);
                        mixer.Stop();
                        // Shifts the captured recording by the delay set above, so the second pass
                        // shows whether the value lines up the two signals.
                        mixer.ApplyDelayOnRecording();
                        mixer.ClearAllParts();
                        // The second pass plays the original arpeggio and the delayed recording
                        // together so the user can hear any offset. It also records the mix under
                        // its own unique name.
                        mixer.AddPartAndPrepare("Arpeggio", System.IO.File.OpenRead(path));
                        mixer.AddPartAndPrepare("ArpeggioRecording", System.IO.File.OpenRead(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), recordingGuid)));
                        mixer.PrepareRecord($"CalibrationOutput{Guid.NewGuid().ToString()}");
                        mixer.Play();
                        mixer.StartRecord();
                        System.Threading.Thread.Sleep(2200);
                        mixer.Stop();
                        mixer.ClearAllParts();
                        testing = false;
                    });
                    testThread.Start();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Adds top padding for the status area: 50 top and 10 bottom on iOS, 20 top on Android,
        /// and no change on other platforms.
        /// </summary>
        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    ContentWrapper.Padding = new Thickness(0, 50, 0, 10);
                    break;
                case Device.Android:
                    ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Behaves like the hardware back button: the result page is pushed with false and this
        /// page is removed.
        /// </summary>
        async void lblBackTapped(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (hasSong)
                        await Navigation.PushAsync(new CalibrationResultPage(false, __delay, dto));
                    else if (hasProperDTO)
                        await Navigation.PushAsync(new CalibrationResultPage(false, __delay, properDTO));
                    else
                        await Navigation.PushAsync(new CalibrationResultPage(false, __delay));
                    Navigation.RemovePage(this);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops and clears the mixer when the page is left, so arpeggio parts from a test do
            // not carry over to the next screen.
            SoundMixer.Stop();
            SoundMixer.ClearAllParts();
        }
    }
}
