using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CocosSharp;
using EvsaRix.App.Enigne;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using ObsaVia.DTO.Device;
using EvsaRix.App.Enigne.Helpers;
using System.Threading.Tasks;
using EvsaRix.Platform.Interfaces.Sound;
using EvsaRix.Models.Session;
using EvsaRix.App.ViewModels;
using System.Diagnostics;
using Plugin.Media.Abstractions;
using System.Text.RegularExpressions;
using System.ComponentModel;
using EvsaRix.App.CocosSharp_Elements;
using static EvsaRix.App.Enigne.Manager;
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using EvsaRix.Models.Session;
using Image = Xamarin.Forms.Image;
using Button = Xamarin.Forms.Button;
using Track = EvsaRix.Models.Enums.Track;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongPage : ContentPage
    {
        #pragma warning disable 0612, 618
        bool isPlaying = false;
        bool isRecording = false;
        GameScene gameScene;
        public List<SelectPartsViewModel> PartsVolumeList { get; set; }
        SongScreenDTO DTO;
        public int currentStep = 0;
        float accompanimentPreviousVolume;
        bool hasSeenGetStarted = false;
        bool preventSlide = false;
        bool recordTapped;
        bool backTapped;
        IFireAnalyticalEvents fireAnalyticalEvents;
        //Gets set to a value when the media player gets reloaded after the native side -
        //via Android media projection returning false. This doesn't impact on IOS but re-opening the page isn't subtle on that platform.
        //Need to resume where we left off.
        double resetScrollTo = 0;

        public SongPage(SongScreenDTO dto)
        {
            try
            {
                InitializeComponent();

                fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

                navBarContainer.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(90);

                PartsVolumeList = new List<SelectPartsViewModel>();

                DTO = dto;

                for (int i = 0; i < DTO.VisualTracks.Count; i++)
                {
                    var track = DTO.VisualTracks[i];

                    PartsVolumeList.Add(
                        new SelectPartsViewModel
                        {
                            Title = track.Name,
                            VisualTracksIndex = i,
                            isMyPart = (i == dto.index),
                            PreviousVolume = 100,
                            Volume = 100,
                            NoteImage = string.Empty
                        });
                }

                NavigationPage.SetHasNavigationBar(this, false);

                CreateScreen();

                //Log
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeScreenEntered.DescriptionAttribute());

                //set song track title
                lblSongTitle.Text = dto.SongTitle;
                lblSongTitle.LineBreakMode = LineBreakMode.TailTruncation;

                //init timer
                initialiseTimeTracker();

                //init slider
                songScrollController.WidthRequest = 20;
                songScrollController.HeightRequest = 20;
                songScrollController.ValueChanged += OnSliderValueChanged;

                var constant = songScrollController.Maximum;

                var val = dto.song_length;

                //Update any controls which depend on media playback state (none playing on entering the scren)
                updateControlsUi();
            }
            catch (Exception e)
            {
                e.Message.Insert(0, "Game Scene Error: ");
                Crashes.TrackError(e);
            }

            //Listen for the FiveSteps value being selected (won;t be set from here because user might Stop during the practice
            MessagingCenter.Subscribe<LearnHarmonies, int>(this, "TryFiveSteps", (_msgSender, stepValue) =>
            {
                currentStep = stepValue;

                float nonHeardNumber = 0;
                float otherHeardNumbers = 0;
                float myHeardNumber = 0;
                switch (stepValue)
                {
                    case 1:
                        //Baseline values
                        nonHeardNumber = 100;
                        otherHeardNumbers = 100;
                        myHeardNumber = 100;

                        //Log
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeStepOne.DescriptionAttribute());
                        break;
                    case 2:
                        nonHeardNumber = 0f;
                        otherHeardNumbers = 100f;
                        myHeardNumber = 100f;

                        //Log
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeStepTwo.DescriptionAttribute());
                        break;
                    case 3:
                        nonHeardNumber = 50f;
                        otherHeardNumbers = 100f;
                        myHeardNumber = 100f;

                        //Log
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeStepThree.DescriptionAttribute());
                        break;
                    case 4:
                        nonHeardNumber = 100f;
                        otherHeardNumbers = 100f;
                        myHeardNumber = 100f;

                        //Log
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeStepFour.DescriptionAttribute());
                        break;
                    case 5:
                        nonHeardNumber = 100f;
                        otherHeardNumbers = 00f;
                        myHeardNumber = 00f;

                        //Log
                        fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeStepFive.DescriptionAttribute());
                        break;
                }

                foreach (var part in PartsVolumeList)
                {
                if (part.isMyRecording)
                    {
                        SoundMixer.AdjustTrackVolume(part.Title, myHeardNumber / 100f);
                        part.Volume = myHeardNumber;
                    }
                    else if (part.isMyPart)
                    {
                        SoundMixer.AdjustTrackVolume(part.Title, otherHeardNumbers / 100f);
                        part.Volume = otherHeardNumbers;
                    }
                    else
                    {
                        SoundMixer.AdjustTrackVolume(part.Title, nonHeardNumber / 100f);
                        part.Volume = nonHeardNumber;
                    }

                    var t = DTO.VisualTracks.Where(f => f.Name == part.Title).FirstOrDefault();
                    if (t != null)
                    {
                        t.IsMuted = (part.Volume == 0);
                    }
                }

                //Step 6 Loops once more before resetting
                if (currentStep >= 6)
                {
                    currentStep = 0;
                }

                Stop();
                gameScene.ResetScreen();
                RenderSoloMuteAndTracks();
            });

            //Track part Settings - bottom sheet requested changing of track volume
            MessagingCenter.Subscribe<SongPartsPopup, SelectPartsViewModel>(this, "SetVolume", (_msgSender, partVolume) =>
            {
                var match = PartsVolumeList.Find(p => p.Title == partVolume.Title);

                if (match == null)
                {
                    throw new Exception("Tried to SetVolume for a part that isn't in PartsVolumeList");
                }

                match.Volume = partVolume.Volume;

                // Mute these tracks
                var dtoMatcher = DTO.VisualTracks.Find(f => f.Name == partVolume.Title);

                if (dtoMatcher != null)
                {
                    dtoMatcher.IsMuted = (partVolume.Volume == 0);
                }

                // Tell the sound mixer
                SoundMixer.AdjustTrackVolume(partVolume.Title, (float)(partVolume.Volume / 100));

                RenderSoloMuteAndTracks();
            });

            //Part was muted
            MessagingCenter.Subscribe<SongPartsPopup, SelectPartsViewModel>(this, "MutePart", (SongPartsPopup songPartsPopup, SelectPartsViewModel partVolume) =>
            {
                var match = PartsVolumeList.Find(p => p.Title == partVolume.Title);

                match.PreviousVolume = match.Volume;

                var slider = songPartsPopup.sliders.Find(s => s.PartName == partVolume.Title);

                if (slider == null)
                {
                    throw new Exception("Volume disaster");
                }

                slider.Value = 0;

                return;
            });

            MessagingCenter.Subscribe<SongPartsPopup, SelectPartsViewModel>(this, "UnmutePart", (SongPartsPopup songPartsPopup, SelectPartsViewModel partVolume) =>
            {
                var match = PartsVolumeList.Find(p => p.Title == partVolume.Title);

                //Set slider handle value
                var slider = songPartsPopup.sliders.Find(s => s.PartName == partVolume.Title);

                if (slider == null)
                {
                    throw new Exception("Volume disaster");
                }

                slider.Value = match.PreviousVolume > 0 ? match.PreviousVolume : 50f;

                return;
            });
        }
        #pragma warning restore 0612, 618

        public void RenderSoloMuteAndTracks()
        {
            updateControlsUi();
            gameScene.RenderTracks(DTO);
        }

        public void HeadsetPopupCall(string value)
        {
            if (value == PopupReponse.ButtonOne.ToString())
            {
                try
                {
                    // Kill popups - there's an "All" option
                    PopupNavigation.PopAsync();
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                }
            }
        }

        private async void ConstructNonVocalVolumeController(string trackName)
        {
            // Add downstairs controls depending upon the height of the upstairs buttons

            var nonvocalpopup = new NonVocalVolumeControlPopup(trackName, DTO);

            nonvocalpopup.bottom_padding = 
                slBottomMenu.Height 
                + songScrollControlWrapper.Height
                + 7; // 7px extra for margins and positioning

             nonvocalpopup.Disappearing += Nonvocalpopup_Disappearing;

            await Navigation.PushPopupAsync(nonvocalpopup);
        }

        private void initialiseTimeTracker()
        {
            songScrollController.Minimum = 0;
            songScrollController.Maximum = DTO.song_length * 1000;

            lblCurrentTime.Text = "00:00";
            lblCurrentTime.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(10);

            lblEndTime.Text = convertToTime(DTO.song_length);
            lblEndTime.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(10);
        }

        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    ContentWrapper.Padding = new Thickness(0, 30, 0, 20); //top bottom
                    absLayout.Padding = new Thickness(0, 10, 0, 0);
                    break;
                case "Android":
                    ContentWrapper.Padding = new Thickness(0, 0, 0, 20); //top bottom
                    break;
            }
        }

        void HandleViewCreated(object sender, EventArgs e)
        {
            var view = sender as CCGameView;
            if (view != null)
            {
                // cocos2d-x generated coordinates for use with CocosSharp drawing
                view.DesignResolution = new CCSizeI(1050, 1280);

                #if DEBUG                
                view.ShowFPS = true;
                #endif

                view.ResolutionPolicy = CCViewResolutionPolicy.ExactFit;

                #region scene navigation

                gameScene = new GameScene(ref songScrollController, DTO, view);

                view.RunWithScene(gameScene);

                #endregion

                #region reset game

                gameScene.ResetScreen();

                #endregion

                #region if hot reloaded restore current slider position

                if (resetScrollTo > 0)
                {
                    songScrollController.Value = resetScrollTo;

                    resetScrollTo = 0;
                }

                #endregion
            }
        }

        public void CreateScreen()
        {
            DevicePaddingCheck();
            mainContainer.Children.Clear();
            var cCGameView = new CocosSharpView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ViewCreated = HandleViewCreated
            };
            mainContainer.Children.Add(cCGameView);
        }

        void OnInfoTapped(object sender, EventArgs e)
        {
            var supportPopup = new SupportMenu(DTO);

            Navigation.PushPopupAsync(supportPopup);
        }

        public void lblBackTapped(object sender, EventArgs e)
        {
            if (backTapped)
            {
                return;
            }

            backTapped = true;

            //Leave - even if a popup is displayed by this method - subscribed to a MessagingCenter Event
            //so that the player will know of song choice changes as they arrive.
            MessagingCenter.Unsubscribe<SongPartsPopup, SelectPartsViewModel>(this, "SetVolume");
            MessagingCenter.Unsubscribe<SongPartsPopup, SelectPartsViewModel>(this, "MutePart");
            MessagingCenter.Unsubscribe<SongPartsPopup, SelectPartsViewModel>(this, "UnmutePart");

            Device.BeginInvokeOnMainThread(async () =>
            {
                //Navigate back to selectPart page
                var selectPart = Navigation.NavigationStack.LastOrDefault(p => p.GetType() == typeof(SelectPartPage)) as SelectPartPage;

                if (selectPart != null && selectPart.parts.Count(f => (!f.Title.StartsWith("_"))) > 1)
                {
                    //Reset playback position (back to start)
                    SoundMixer.SeekToTimeStamp(0, false);

                    //Reset tracks back to their default 50% volume
                    SoundMixer.ResetTrackVolumes();

                    DTO.VisualTracks.ForEach(t => t.IsMuted = false);

                    await Navigation.PopAsync().ConfigureAwait(false);
                    return;
                }

                //Reset playback position (back to start)
                SoundMixer.SeekToTimeStamp(0);

                //Reset tracks back to their default 50% volume
                SoundMixer.ResetTrackVolumes();
                await Navigation.PopAsync(); //Was not messing with moving along the stack for "Edit Part" changes?
            });
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Navigate back to selectPart page
                var selectPart = Navigation.NavigationStack.LastOrDefault(p => p.GetType() == typeof(SelectPartPage)) as SelectPartPage;

                if (selectPart != null && selectPart.parts.Count(f => (!f.Title.StartsWith("_"))) > 1)
                {
                    //Reset playback position (back to start)
                    SoundMixer.SeekToTimeStamp(0, false);

                    //Reset tracks back to their default 50% volume
                    SoundMixer.ResetTrackVolumes();

                    await Navigation.PopAsync();
                    return;
                }

                //Reset playback position (back to start)
                SoundMixer.SeekToTimeStamp(0);

                //Reset tracks back to their default 50% volume
                SoundMixer.ResetTrackVolumes();

                // NOTE: can't use "back.  This is an overriden event that allways returns true.  If you use back here there's an infinite loop
                await Navigation.PopAsync();
            });

            return true;
        }

        #region Lower Bar Buttons Methods

        public void OnPlayTapped(object sender, EventArgs e)
        {
            //Log event
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticePlay.DescriptionAttribute());

            if (isPlaying)
            {
                Stop();
            }
            else
            {
                SoundMixer.StartPreview(gameScene.counter);

                gameScene.Start(songScrollController, lblCurrentTime, true);

                isPlaying = true;
                updateControlsUi();
            }
        }

        private void StopPlayBack()
        {
            gameScene.Stop();

            SoundMixer.Stop();

            isPlaying = false;
            isRecording = false;

            updateControlsUi();
        }

        public void Stop()
        {
            if (isRecording)
            {
                StopRecording();
            }
            else if (isPlaying)
            {
                StopPlayBack();
            }
        }

        public void RerecordPopup(bool startAtBeginning = false)
        {

            //change rerecord popup to user choice
            if (SessionHandler.Use<SessionUser>().rerecordpopupDisplay)
            {
                SoundMixer.RemoveRecordings();
                gameScene.ClearFeedback();

                StartPracticeRecording();

                //Reset back to beginning
                if (startAtBeginning)
                {
                    songScrollController.Value = 0;
                    gameScene.ResetScreen();
                }

                return;
            }

            var universalPopupData = new UniversalPopUpConstructor
            {
                Heading = "",
                Body = "Do you want to erase your recording and try again?",
                ButtonOneText = "Try Again",
                ButtonTwoText = "Cancel",
                MessagingCenterMethod = PopupMessagingEnums.Record.DescriptionAttribute(),
                Image = UserAccountImages.Stop.DescriptionAttribute()
            };

            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.Record.DescriptionAttribute(), (UniversalPopup _msgSender, string value) =>
            {
                    if (value == PopupReponse.ButtonOne.DescriptionAttribute())
                {
                    SoundMixer.RemoveRecordings();
                    gameScene.ClearFeedback();

                    StartPracticeRecording();

                    // Start the play head back at the start if required
                    // Note this needs to be called after the start() call so it overrides any position set within it
                    if (startAtBeginning)
                    {
                        songScrollController.Value = 0;
                        gameScene.ResetScreen();
                    }
                }

                // Reset the play buttons
                updateControlsUi();

                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.Record.DescriptionAttribute());
            });

            App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(universalPopupData);
        }

        async void OnRepeatTapped(object sender, EventArgs e)
        {
            //Log event
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeRepeat.DescriptionAttribute());
            throttleSlider();

            Stop();
            songScrollController.Value = 0;
            gameScene.ResetScreen();

            //Update UI
            updateControlsUi();
        }

        async void OnRecordTapped(object sender, EventArgs e)
        {
            if (recordTapped)
            {
                return;
            }

            recordTapped = true;

            Task.Run(async () =>
            {
                await Task.Delay(500);

                recordTapped = false;
            });

            throttleSlider();

            if (isRecording)
            {
                StopRecording();
                return;
            }

            if (isPlaying)
            {
                StopPlayBack(); 
            }

            //Show popup if re-recording
            if (SoundMixer.HasRecording())
            {
                RerecordPopup();
                return;
            }

            StartPracticeRecording();
        }

        void StopRecording()
        {
            gameScene.Stop();

            SoundMixer.Stop();

            //Process the recorded tracks (Synthesized and recording)...
            //The Delay is required for Video Creation - it allows for any slow ssytem hand-off to media projection after
            //ffmpeg file analysis.
            SoundMixer.AddRecording(Device.RuntimePlatform == "iOS" ? 1.4 : 1);

            #if DEBUG
            SoundMixer.DisplayAudioFilesAsync();
            #endif

            SelectPartsViewModel recordPart = PartsVolumeList.FirstOrDefault((p) => p.Title == Track.MyRecording.ExtendedDescriptionAttribute());

            if (recordPart != null)
            {
                // Note we still have to set the track volume for playback via SetTimeStamp
                float volumeFraction = (float)recordPart.Volume / 100f;

                if (recordPart.Volume < 10)
                {
                    volumeFraction = 0;
                }

                SoundMixer.AdjustTrackVolume(recordPart.Title, volumeFraction);
            }

            isPlaying = false;
            isRecording = false;

            updateControlsUi();
        }
        public void StartPracticeRecording()
        { 
                //Log Event
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeRecord.DescriptionAttribute());

            if(!AudioReadyToRecordCheck())
            {
                return;
            }

                if (isPlaying == false)
            {
                SoundMixer.StartPractice(gameScene.counter);

                gameScene.Start(songScrollController, lblCurrentTime, false);

                isPlaying = true;
                isRecording = true;

                //Update UI
                updateControlsUi();
            }
        }

        async void OnPracticeStepsTapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => imgFivesteps.Source = btnSources.fivestepsBtnActive);
            //Clear any lingering feedback from previous rehearsals
            //(The lingering volumes get clear when the popup is constructed.)
            gameScene.ResetScreen();


            if (!hasSeenGetStarted)
            {
                hasSeenGetStarted = true;

                var learn = new LearnHarmoniesGetStarted();

                learn.Disappearing += (s, a) => imgFivesteps.Source = btnSources.fivestepsBtnInactive;

                //Log Event
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeFiveSteps.DescriptionAttribute());


                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(learn);
                });

            }
            else
            {
                var learn = new LearnHarmonies(currentStep);

                learn.Disappearing += (s, a) => imgFivesteps.Source = btnSources.fivestepsBtnInactive;

                //Log Event
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeFiveSteps.DescriptionAttribute());


                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(learn);
                });
            }
        }

        /// <summary>
        /// User tapping on screens widgets can cause audio blips.
        /// These are caused by:
        /// The track buffer may have a footprint while playing,
        /// so cut the stream for a few clock cycles after any user interactions.
        /// This method blocks progress-bar updates for 10ms to allow Media player to stop writing to the audio buffer.
        /// </summary>
        private void throttleSlider()
        {
            preventSlide = true;

            Task.Run(async () =>
            {
                await Task.Delay(10);

                preventSlide = false;
            });
        }

        public async void OnBPMTapped(object sender, EventArgs e)
        {
            //Log
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeTempo.DescriptionAttribute());
            throttleSlider();
            Device.BeginInvokeOnMainThread(() =>
            {
                imgTempo.Source = btnSources.tempoBtnActive;
            });

            ConstructNonVocalVolumeController("Metronome");
        }

        private void Nonvocalpopup_Disappearing(object sender, EventArgs e)
        {
            updateControlsUi();
        }
        public async void OnMIDITapped(object sender, EventArgs e)
        {
            throttleSlider();
            Device.BeginInvokeOnMainThread(() =>
            {
                imgAccomp.Source = btnSources.accompBtnActive;
            });
            ConstructNonVocalVolumeController(Track.Accompaniment.DescriptionAttribute());
        }

        async void OnPartsTapped(object sender, EventArgs e)
        {
            //Log event
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeParts.DescriptionAttribute());

            //future functionality picked out lines

            Device.BeginInvokeOnMainThread(() =>
            {
                imgParts.Source = btnSources.partsBtnActive;
            });

            var exportedLines = new List<string>();

            if (SoundMixer.HasRecording())
            {
                if (!PartsVolumeList.Any(x => x.Title == Track.MyRecording.ExtendedDescriptionAttribute()))
                {
                    PartsVolumeList.Insert(0, new SelectPartsViewModel
                    {
                        VisualTracksIndex = 0,
                        PreviousVolume = 100,
                        Volume = 100,
                        Title = Track.MyRecording.ExtendedDescriptionAttribute(),
                        isMyRecording = true                        
                        //Not allocaed to the DTO track, will default to MyPart/RecordingPart/Else HearOptions (GameScene.RenderChart)
                    }); 
                }
            }

            var popup = new SongPartsPopup(PartsVolumeList, DTO);

            popup.Disappearing += (s, a) => imgParts.Source = btnSources.partsBtnInactive;

            await Navigation.PushPopupAsync(popup);
        }
        #endregion

        bool AudioReadyToRecordCheck()
        {
            if(!DependencyService.Get<RecorderInterface>().HasRecordPermission())
            {
                //Do not present headphone popup if they haven't granted the app permission to microphone input
                return false;
            }

            var hasHeadphones = DependencyService.Get<RecorderInterface>().AreHeadphonesConnected();

            if (!hasHeadphones)
            {
                //Log event
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PracticeTryRecordingWithOutHeadphonesOrBluetooth.DescriptionAttribute());

                var universalPopupData = new UniversalPopUpConstructor
                {
                    Body = "Make sure your headphones are plugged in. We don’t support Bluetooth technology at this time.",

                    Image = CalibrationPopup.Headphone.DescriptionAttribute(),
                    ButtonOneText = "OK",
                    MessagingCenterMethod = PopupMessagingEnums.CalibrationMissing.DescriptionAttribute()
                };

                MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.CalibrationMissing.DescriptionAttribute(),
                        (UniversalPopup _msgSender, string value) =>
                        {
                            HeadsetPopupCall(value);
                            MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.CalibrationMissing.DescriptionAttribute());
                        });

                App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(universalPopupData);
            }

            if(hasHeadphones)
            {
                //Reboot the recorder (AudioRecorder) live - the recorder object is long lived on the Native mediaEngine will have an RTD of 250-700ms depending on the output. 
                Enigne.Manager.RebootSoundRecorder(DependencyService.Get<RecorderInterface>(), 0);
            }

            return hasHeadphones;
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == "Android")
            {                
                //Watch for removal of external storage devices (circular files, because cocos can only play locally)
                //and "Hot reload" this page when re-appearing, in case the track has been removed.
                if (gameScene != null)
                {                    
                    //Already setup, so must be being popped from true (not a pushed page forward scenario)
                    resetScrollTo = songScrollController.Value;

                    //Wipe visual assets
                    //
                    //Width translations or ContanerWidth translations can no longer be trusted once this event occurs, since the
                    //native player is recreated, and from here, it's media registration cannot be verified?
                    //It's vital the GL component doesn't hang onto any vestigal content providers, and I don't trust song widths beyond what
                    //has been explicitly returned from here, since the note shapes etc have changed if the native source song is changed.
                    //
                    //Full system reset, moving forward.
                    //
                    //Note: This function (CreateScreen) is called by the GameScene on the secondary thread...
                    //Just call it... it needs GL notifications on it's own thread...

                    CreateScreen();
                }
            }

            base.OnAppearing();

            DeviceDisplay.KeepScreenOn = true;

            #region Settings
            lblSongTitle.FontSize = CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(15);
            backTapped = false;

            #endregion

            #region MessagingCenter subscriptions

            MessagingCenter.Subscribe<GameScene>(this, "RestartTrack", (_msgSender) =>
            {
                Stop();
            });

            MessagingCenter.Subscribe<GameScene>(this, "RestartPreview", (_msgSender) =>
            {
                Stop();
            });

            #endregion
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.KeepScreenOn = false;
            Stop();

            #region MessagingCenter unsubscribe

            MessagingCenter.Unsubscribe<GameScene>(this, "RestartTrack");
            MessagingCenter.Unsubscribe<GameScene>(this, "RestartPreview");

            #endregion
        }

        void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            //Cocos scroll layer slider - prevents scroll while being dragged by user
            if (preventSlide)
            {
                return;
            }

            //Exit for slider while playing, as this can force the native mediaEngine thread to lag, causing an artefact in the final render
            if (isPlaying)
            {
                return;
            }

            //Rounds up and down depending on where the slider lands
            float totalOffSetNow = Convert.ToSingle(Math.Round( (e.NewValue / DTO.beat_width) ) );   
            float currentLocation = totalOffSetNow * DTO.beat_width;

            float timeStamp = 0f;
            //the number of beat that we want to go to
            float previousBeatmarkers = currentLocation / DTO.beat_width;
            //calculating where the marker is supposed to be in ticks
            float currentBeatmarkers = previousBeatmarkers * DTO.ppqn;


            //go through all of the bpm change if the list of bpm changes is larger than 0, otherwise just use the defualt bpm of 125
            if (DTO.bpmChanges != null && DTO.bpmChanges.Count > 0)
            {
                for (int i = 0; i < DTO.bpmChanges.Count; i++)
                {
                    var bpmchange = DTO.bpmChanges.ElementAt(i);
                    //if we have items in the bpm reading it in as a time value while making sure that the offsets are considered
                    if (bpmchange.Key < currentLocation)
                    {
                        //time in relation to the working area
                        float bpmChangeInTicks = bpmchange.Key / DTO.beat_width * DTO.ppqn;

                        float nextBpmChangeInTicks = 0;

                        //test for last bpm value and use the worldlength
                        if (i == DTO.bpmChanges.Count - 1)
                        {
                            //just perfomr it from the last bpm to the end
                            nextBpmChangeInTicks = DTO.worldLength * DTO.ppqn;
                        }
                        else
                        {
                            nextBpmChangeInTicks = DTO.bpmChanges.ElementAt(i + 1).Key / DTO.beat_width * DTO.ppqn;
                        }

                        //if we want the current bpm to be higher than the next bpmChange use the next bpmChange to calculate the current time stamp
                        if (currentBeatmarkers > nextBpmChangeInTicks)
                        {
                            //getting the timestamp in seconds
                            timeStamp += (nextBpmChangeInTicks - bpmChangeInTicks) * (60f / (bpmchange.Value * DTO.ppqn));
                        }
                        else
                        {
                            timeStamp += (currentBeatmarkers - bpmChangeInTicks) * (60f / (bpmchange.Value * DTO.ppqn));
                        }
                    }
                }
            }
            else //auto calculate timestamp from current scroll point
            {
                //Set playhead to this (done when the user moves the slider to allow them to see it)
                timeStamp = currentBeatmarkers * (60f / (125f * DTO.ppqn));
            }

            switch (Device.RuntimePlatform)
            {
                case "Android":
                {
                    //UPDATE for seeking -> Seeking with streamed backing track cause issues. Change to minimal delay

                    //Wait for last audio rendering (creates a better playback experience - this delay may be able to be shortened by implementing a SemaphoreSlim system - and delaying the 
                    //next asyncronous call until this update has escaped the thread)
                    Task.Delay(1);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //set timestamp to label
                        lblCurrentTime.Text = convertToTime(timeStamp);
                    });

                    break;
                }
                case "iOS":
                {
                    //Wait for last audio rendering (creates a better playback experience - this delay may be able to be shortened by implementing a SemaphoreSlim system - and delaying the 
                    //next asyncronous call until this update has escaped the thread)
                    Task.Delay(1);

                    //Auditions perfectly for iOS
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        songScrollController.Value = currentLocation;

                        lblCurrentTime.Text = convertToTime(timeStamp);
                    });

                    break;
                }
            }

            //Move the renderer
            gameScene.counter = Convert.ToSingle(currentLocation);
       
            gameScene.scrollLayer(gameScene.counter);

            //Move the cursors
            SoundMixer.SeekToTimeStamp(timeStamp);
        }

        void updateControlsUi()
        {
            //Custom Accompaniment music makes this button unavailable
            var accompEnabled = SoundMixer.audioTracks.Any(t => t.isAccompaniment);

            var preview_accomp_muted = SoundMixer.GetAccompanimentVolume() < 10;

            //Match and respond to MUTE/SOLO State, by darkening "parts" and "midi" icons
            var soloMuteActive = (DTO.VisualTracks.All(t => t.IsMuted || t == DTO.VisualTracks[DTO.index])) && preview_accomp_muted;

            Device.BeginInvokeOnMainThread(() =>
            {
                //Disable Accomp time controls if NOT available
                midiBtn.IsEnabled = accompEnabled;

                //in case lables are still on the screen
                //Change to SLIDER - cocos'scroll
                songScrollController.InputTransparent = isPlaying;

                //PLAY BUTTON     

                //Toggle button play icons
                imgPlay.Source = isPlaying ? btnSources.playBtnPlaying : btnSources.playBtnPaused;

                //REPEAT BUTTON
                imgRepeat.Source = btnSources.repeatBtnInactive;


                //RECORD BUTTON
                imgRecord.Source = isRecording ? btnSources.recordBtnRecording : btnSources.recordBtnReady;

                //TEMPO BUTTON
                imgTempo.Source = btnSources.tempoBtnInactive;

                //ACCOMP BUTTON
                imgAccomp.Source = accompEnabled ? btnSources.accompBtnInactive : btnSources.accompBtnDisabled;

                //PARTS BUTTON
                imgParts.Source = btnSources.partsBtnInactive;

                //SOLO MUTE BUTTON
                imgSolomute.Source = soloMuteActive ? btnSources.soloMuteActive : btnSources.soloMuteInactive;

                //5 STEPS
                imgFivesteps.Source = btnSources.fivestepsBtnInactive;
            });             
        }

        string convertToTime(double time)
        {
            var seconds = Convert.ToInt16(time % 60) != 60 ? Convert.ToInt16(time % 60) : 0; //if seconds is at the max of 60 change it to just 0

            var minutes = Convert.ToInt16((time - seconds) / 60);

            return minutes.ToString("D2") + ":" + seconds.ToString("D2"); //0 padding
        }


        /// <summary>
        /// Combined method for Mute Non-recording teacher tracks, and disabling Accompanimenst
        /// </summary>
        void OnSoloMuteTapped(object sender, EventArgs e)
        {
            var students_muted = DTO.VisualTracks.All(t => t.IsMuted || t == DTO.VisualTracks[DTO.index]);
            var preview_accomp_muted = SoundMixer.GetAccompanimentVolume() < 10;

            //unMute
            if(students_muted && preview_accomp_muted)
            { 
                SoundMixer.AdjustAccompanimentVolume(accompanimentPreviousVolume / 100f);
                
                foreach (var part in PartsVolumeList)
                {
                    part.Volume = part.PreviousVolume;

                    var t = DTO.VisualTracks.Find(f => f.Name == part.Title);

                    if (t != null)
                    {
                        t.IsMuted = (part.Volume == 0);
                    }

                    SoundMixer.AdjustTrackVolume(part.Title, (float)part.Volume / 100f);
                }
            }
            
            //Mute
            else
            { 
                accompanimentPreviousVolume = SoundMixer.GetAccompanimentVolume();
                SoundMixer.AdjustAccompanimentVolume(0f);

                foreach (var part in PartsVolumeList)
                {
                    part.PreviousVolume = part.Volume;

                    if (part.isMyPart || part.isMyRecording)
                    {
                        part.Volume = 100;
                    }
                    else
                    {
                        part.Volume = 0;
                    }

                    var t = DTO.VisualTracks.Find(f => f.Name == part.Title);

                    if (t != null)
                    {
                        t.IsMuted = (part.Volume == 0);
                    }

                    SoundMixer.AdjustTrackVolume(part.Title, (float)part.Volume / 100f);
                }
            }
            RenderSoloMuteAndTracks();
        }

        private static class btnSources
        {
            public const string playBtnPlaying = "HH_practice_pause.png";
            public const string playBtnPaused = "hh_practice_play.png";
            public const string repeatBtnActive = "hh_repeat_focused.png";
            public const string repeatBtnInactive = "hh_repeat.png";
            public const string recordBtnRecording = "hh_songpage_stop.png";
            public const string recordBtnReady = "hh_record.png";
            public const string tempoBtnActive = "hh_bpm_focused.png";
            public const string tempoBtnInactive = "hh_bpm.png";
            public const string accompBtnActive = "hh_midi_focused.png";
            public const string accompBtnInactive = "hh_midi.png";
            public const string accompBtnDisabled = "hh_midi_inactive.png";
            public const string partsBtnActive = "hh_parts_logo_focused.png";
            public const string partsBtnInactive = "hh_parts_logo.png";
            public const string soloMuteActive = "hh_solomute_active.png";
            public const string soloMuteInactive = "hh_solomute_inactive.png";
            public const string fivestepsBtnActive = "hh_practice_steps_focussed.png";
            public const string fivestepsBtnInactive = "hh_practice_steps.png";
        }
    }
}
