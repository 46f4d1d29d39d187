/*
 * Measures audio output latency, runs a two-pass calibration recording, and then opens the
 * calibration result page. The three constructors differ only in which context they keep for the
 * result page: none, a SongScreenDTO, or a Song. OnAppearing waits 250 ms and runs the audio work
 * on a worker task, which stores the latency and success flag in fields. It then navigates to
 * CalibrationResultPage on the main thread and removes this page. The hardware back press is
 * swallowed, so only the back tap handler can leave the page early.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Models;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Common;
using ObsaVia.DTO.Device;
using Plugin.FirebasePushNotification;
using System.Threading;
using EvsaRix.Platform.Interfaces.Sound;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationProgressPage : ContentPage
    {
        /// <summary>
        /// Latency returned by TestPing and forwarded to the result page. It stays 0 if the ping
        /// test is skipped or returns NaN.
        /// </summary>
        private float __latency;
        /// <summary>
        /// Becomes true only when both recording passes finish without throwing. Otherwise it is
        /// false, or left at its prior value when an asset path is empty.
        /// </summary>
        private bool __success;

        SongScreenDTO properDTO;

        IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// Chooses which CalibrationResultPage overload is used. hasSong is checked before
        /// hasProperDTO.
        /// </summary>
        bool hasSong = false;
        bool hasProperDTO = false;
        Song dto;


        public CalibrationProgressPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Calibration.DescriptionAttribute());

            DevicePaddingCheck();
        }

        public CalibrationProgressPage(SongScreenDTO songDTO)
        {
            hasProperDTO = true;
            properDTO = songDTO;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Calibration.DescriptionAttribute());
            DevicePaddingCheck();
          }

        public CalibrationProgressPage(Song song)
        {
            
            hasSong = true;
            dto = song;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Calibration.DescriptionAttribute());
            DevicePaddingCheck();
        }

        /// <summary>
        /// iOS gets 20 units of top padding. Android and every other platform get none.
        /// </summary>
        public void DevicePaddingCheck()
        {
             switch (Device.RuntimePlatform)
        {
            case Device.iOS:
                     ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                    break;

            case Device.Android:
                     ContentWrapper.Padding = new Thickness(0, 0, 0, 0);
                     break; 
            default:
                    break;
        }
    }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

           

           // Navigation below runs only after this completes. WaitAndExecute catches any
           // exception, so navigation happens even when the calibration throws.
           await WaitAndExecute(250, () => {
               
                string clickPath = DependencyService.Get<IFileHandler>().GetCommonAssetPath("Sine5512.wav", false);

                string songPath = DependencyService.Get<IFileHandler>().GetCommonAssetPath("Arpeggio.wav", false);

                // If either asset is not found, nothing is recorded and the result page is shown
                // with the current field values.
                if (!string.IsNullOrEmpty(clickPath) && !string.IsNullOrEmpty(songPath)) {
                    SoundMixer.prePlay();
                    SoundMixer.ClearAllParts();

                    // A NaN result marks the ping test as failed, which skips recording and leaves
                    // __success false.
                    float latency = SoundMixer.TestPing(clickPath, 500);
                    __success = false;
                    if (!float.IsNaN(latency))
                    {
                        try
                        {
                            __latency = latency;
                            var mixer = SoundMixer;

                            // The mixer keeps this delay, and ApplyDelayOnRecording uses it after
                            // the first pass.
                            mixer.SetDelay(latency);

                            // The GUID suffix gives each run a unique recording file name.
                            string filenameInput = "Arpeggio" + Guid.NewGuid();

                            mixer.ClearAllParts();
                            mixer.AddPartAndPrepare("ArpeggioRecording", File.OpenRead(songPath), 1f, false, false, false);
                            // First pass: plays the arpeggio while recording for about 3 s.
                            // Thread.Sleep blocks the worker thread, not the UI thread.
                            mixer.PrepareRecord(filenameInput);
                            mixer.Play();

                            mixer.StartRecord();
                            Thread.Sleep(3000);
                            mixer.Stop();
                            // Shifts the fresh recording by the measured latency before it is
                            // mixed back in.
                            mixer.ApplyDelayOnRecording();
                            mixer.ClearAllParts();

                            mixer.AddPartAndPrepare("Arpeggio", File.OpenRead(songPath), 1f, false, false, false);
                            // Reopens the first-pass recording by its generated name from the
                            // personal documents folder, layered over the original.
                            mixer.AddPartAndPrepare("ArpeggioRecording", File.OpenRead(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filenameInput)), 1f, false, false, false);


                            string filenameOutput = "CalibrationOutput" + Guid.NewGuid();
                            // Second pass: records the original and the shifted recording playing
                            // together into a separate output file.
                            mixer.PrepareRecord(filenameOutput);
                            mixer.Play();

                            mixer.StartRecord();
                            Thread.Sleep(3000);
                            mixer.Stop();

                            mixer.ClearAllParts();


                            __success = true;
                        } catch(Exception ex) {
                            Crashes.TrackError(ex);
                            __success = false;
                        }
                    }
                       
                    }
                return;
            });

            // Pushing the result page before removing this one keeps the navigation stack from
            // becoming empty.
            Device.BeginInvokeOnMainThread(async () => {
                if (hasSong == true)
                {
                    await Navigation.PushAsync(new CalibrationResultPage(__success, __latency, dto));
                }
                else if (hasProperDTO == true)
                {
                    await Navigation.PushAsync(new CalibrationResultPage(__success, __latency, properDTO));
                }
                else
                {
                    await Navigation.PushAsync(new CalibrationResultPage(__success, __latency));
                }

                // Removing this page means going back from the result page skips the calibration
                // screen.
                Navigation.RemovePage(this);
                return;
            });
        }

        /// <summary>
        /// Delays, then runs the action alongside a second task and awaits both. The second task
        /// completes as soon as it posts its loop to the main thread, so WhenAll effectively waits
        /// on the action alone.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action action)
        {
            try
            {
                await Task.Delay(milisec);

                var tasks = new List<Task> {
                    new Task(action)

                };

                tasks.Add(new Task((Action)(() =>
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                                // On Android this posts 15000 awaited 1 ms delays to the main
                                // thread, lasting at least about 15 s. Other platforms do nothing.
                                for (int i = 0; i < 15000; i++)
                                {
                                    await Task.Delay(1);
                                }
                                break;
                        }
                    });
                })));

                // Tasks built with new Task are cold, so each one must be started explicitly here.
                Parallel.ForEach(tasks, task =>
                {
                    task.Start();
                });

                // Exceptions thrown by the action resurface here and are reported to Crashes.
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            } 
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page stays open during
        /// calibration.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// The on-screen back tap is the only exit, and it pops this page.
        /// </summary>
        private async void lblBackTapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
