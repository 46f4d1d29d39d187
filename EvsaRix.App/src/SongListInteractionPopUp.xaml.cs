/*
 * Offers the actions for one song picked from a song list: practising, opening the vocal-part
 * wizard, changing tempo, downloading its media and deleting it. The Song given to the constructor
 * is kept for the page's life and read by every handler. A shared isRunning flag absorbs repeated
 * taps: OnPractice, OnWizard and OnDelete set it, while OnAppearing, DeleteSongPopupCall and those
 * handlers' catch blocks clear it. Deletion runs in two stages. OnDelete closes this pop-up,
 * subscribes to a MessagingCenter key and shows a confirmation pop-up; the reply comes back
 * through DeleteSongPopupCall, which may call DeleteSong.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Common;
using EvsaRix.LocalDB;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Platform.Interfaces.FileHandler;
using ObsaVia.DTO.SongLibrary;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.CustomControls;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;
using SongBookViewModel = EvsaRix.App.ViewModels.SongBookViewModel;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongListInteractionPopUp : PopupPage
    {
        #region properties

        /// <summary>
        /// Song chosen in the list. Only the Song constructor sets it, and OnAppearing and the
        /// action handlers all dereference it.
        /// </summary>
        private Song selectedSong;
        /// <summary>
        /// Tap guard shared by OnPractice, OnWizard and OnDelete: while it is true, each of them
        /// returns at once. It is cleared on every appearance, after any confirmation reply, and
        /// when one of those handlers throws.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Set when DeleteSong starts its work and reset only in its catch block, so a second
        /// confirmation on the same page instance returns without deleting again.
        /// </summary>
        private bool isDeleting;
        /// <summary>
        /// Analytics sink resolved from DependencyService in both constructors. OnDelete,
        /// DeleteSongPopupCall and DeleteSong log events through it.
        /// </summary>
        private IFireAnalyticalEvents fireAnalyticalEvents;
        private Loader loadingPage;

        #endregion properties

        #region constructors

        public SongListInteractionPopUp()
        {
            InitializeComponent();
            loadingPage = new Loader();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
        }

        /// <summary>
        /// Shows the song title and sizes the start button from pixel values passed through
        /// UIHelper.ConvertPxToDip. When the song's IsSongbookOwner is false, the button is
        /// disabled and recoloured grey.
        /// </summary>
        public SongListInteractionPopUp(Song song)
        {
            InitializeComponent();
            selectedSong = song;
            lblSongTitle.Text = song.Title;
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            btnStart.HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90);
            btnStart.WidthRequest = UIHelper.UIHelper.ConvertPxToDip(560);
            btnStart.CornerRadius = (int)UIHelper.UIHelper.ConvertPxToDip(10);


            if(song.IsSongbookOwner == false)
            {
                btnStart.IsEnabled = false;
                btnStart.BackgroundColor = Color.FromHex(HarmonyStandards.Grayscale.DescriptionAttribute());
            }
        }

        #endregion constructors

        #region overrides

        /// <summary>
        /// Resets the tap guard each time the pop-up is shown, then enables options by song state.
        /// Proccessing and WizardUploaded disable both options. QuestionsPending allows only creating a
        /// vocal part. Any other state allows practice and editing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isRunning = false;
            lblSongTitle.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(16);
            lblPractice.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            lblWizard.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);

            // Posted to the main thread so that the label, image and gesture changes below run on
            // the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (selectedSong.State == SongState.Proccessing ||
                    selectedSong.State == SongState.WizardUploaded)
                {
                    lblPractice.IsEnabled = false;
                    lblWizard.IsEnabled = false;
                    // The taps are attached to the stacks rather than the labels, so disabling a
                    // label does not stop its stack's tap. Removing PracticeTap and EditPartsTap
                    // is what blocks both actions.
                    PracticeStack.GestureRecognizers.Remove(PracticeTap);
                    EditStack.GestureRecognizers.Remove(EditPartsTap);
                    lblPractice.TextColor =
                        Color.FromHex(HarmonyStandards.Disabled.DescriptionAttribute());
                    lblWizard.TextColor =
                        Color.FromHex(HarmonyStandards.Disabled.DescriptionAttribute());
                    imgPractice.Source = HarmonySongPopup.Mic.DescriptionAttribute();
                    imgWizard.Source = HarmonySongPopup.WizardUploading.DescriptionAttribute();
                }
                else if (selectedSong.State == SongState.QuestionsPending)
                {
                    lblPractice.IsEnabled = false;
                    lblWizard.IsEnabled = true;
                    lblWizard.Text = "Create your vocal part";
                    PracticeStack.GestureRecognizers.Remove(PracticeTap);
                    lblPractice.TextColor =
                        Color.FromHex(HarmonyStandards.Disabled.DescriptionAttribute());
                    imgPractice.Source = HarmonySongPopup.Mic.DescriptionAttribute();
                }
                else
                {
                    lblPractice.IsEnabled = true;
                    // Adds PracticeTap back, since an earlier appearance that took one of the
                    // branches above may have removed it.
                    PracticeStack.GestureRecognizers.Add(PracticeTap);
                    lblWizard.IsEnabled = true;
                    lblWizard.Text = "Edit vocal part";
                    lblPractice.TextColor =
                        Color.FromHex(HarmonyStandards.Enabled.DescriptionAttribute());
                    lblWizard.TextColor =
                        Color.FromHex(HarmonyStandards.Enabled.DescriptionAttribute());
                    imgPractice.Source = HarmonySongPopup.MicActive.DescriptionAttribute();
                    imgWizard.Source = HarmonySongPopup.WizardActive.DescriptionAttribute();
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The two OnClose overloads pop the top pop-up with animation: this one is wired as an
        /// event handler, the other is called from code. Both are async void, so callers carry on
        /// before the pop finishes.
        /// </summary>
        private async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void OnClose()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        // ### Methods for supporting animations in your popup page ###

        // Invoked after an animation appearing
        protected override void OnAppearingAnimationEnd()
        {
            // Fades the content in once the appearing animation has ended.
            // OnDisappearingAnimationBegin fades it out again before the page leaves.
            Content.FadeTo(1);
        }

        // Invoked before an animation disappearing
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0);
        }

        // ### Overrided methods which can prevent closing a popup page ###

        // Invoked when a hardware back button is pressed
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Closes every pop-up on the stack, not just this one, and then lets the base class
            // handle the tap.
            CloseAllPopup();
            return base.OnBackgroundClicked();
        }

        #endregion overrides

        #region events

        protected void OnPractice(object sender, EventArgs e)
        {
            try
            {
                // A second tap returns here until isRunning is cleared.
                if (isRunning)
                { return; }
                isRunning = true;
                // Closes this pop-up first. The navigation below starts without waiting for the
                // pop to finish.
                OnClose();
                // When GetRecordDelay returns 0, the song goes to CalibrationStartPage. Any other
                // value goes straight to practice, with the tempo loader shown.
                if (CommsManager.GetRecordDelay() == 0)
                {
                    App.CurrentEvsaRix
                      .PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(selectedSong);
                }
                else
                {
                    var showLoader = true;
                    var loaderMessage = "We’re setting up your rehearsal space… " + Environment.NewLine + " " + Environment.NewLine + " Hang tight. This could take a few moments.";
                    // Carries the show flag and the rehearsal message that ExecuteWhileTempoLoader
                    // displays while practice is pushed.
                    TempoLoader tempoLoader = new TempoLoader(showLoader, loaderMessage);
                    ExecuteWhileTempoLoader(() =>
                    {
                        App.CurrentEvsaRix
                       .PushToPracticeSafe(selectedSong);

                    }, tempoLoader);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Follows the same guard-then-close pattern as OnPractice, then opens WizardWelcomePage
        /// for the song behind the app's loading screen.
        /// </summary>
        protected void OnWizard(object sender, EventArgs e)
        {
            try
            {
                if (isRunning)
                { return; }
                isRunning = true;
                OnClose();
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix
                  .PushToNavigationSafeWithConstructor<WizardWelcomePage, Song>(selectedSong);
                });

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Fetches the song's media from SongList as a base64 string and writes the decoded bytes
        /// through Database.WriteEncryptedFile. This handler neither reads nor sets isRunning, and
        /// errors go only to Crashes and the console.
        /// </summary>
        protected void OnDownload(object sender, EventArgs e)
        {
            var fileHandler = DependencyService.Get<IFileHandler>();
            var songPath = fileHandler.GetAppDataPath((SessionHandler.Use<SessionUser>()).UserId);
            try
            {
                SongLibraryMediaViewModel data =
                    new SongList().GetSongDownloadInfo(selectedSong.ID, selectedSong.Title);
                // A malformed base64 string makes FromBase64String throw a FormatException, which
                // the catch below reports.
                byte[] bytes = Convert.FromBase64String(data.FileString);
                if (!string.IsNullOrEmpty(data.FileString))
                {
                    //save to file path.
                    string newFilePath = fileHandler.GetAppDataPath((SessionHandler.Use<SessionUser>()).UserId + "/" + selectedSong.Title);
                    Database.Instance.WriteEncryptedFile(bytes, Path.Combine (newFilePath, selectedSong.SongMediaName));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("ERROR:" + ex.Message);
            }
        }

        /// <summary>
        /// Logs the delete tap, closes this pop-up and shows a confirmation pop-up built by
        /// UniversalPopUpConstructor. The actual deletion waits for the reply handled in
        /// DeleteSongPopupCall.
        /// </summary>
        protected async void OnDelete(object sender, EventArgs e)
        {
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PopupSelectedDelete.DescriptionAttribute());
            var fileHandler = DependencyService.Get<IFileHandler>();
            var songPath = fileHandler.GetAppDataPath((SessionHandler.Use<SessionUser>()).UserId)
                + "/" + selectedSong.Title + "/" + selectedSong.SongMediaName;
            var fileName = selectedSong.Title + "/" + selectedSong.SongMediaName;
            if (isRunning)
            { return; }
            isRunning = true;
            try
            {
                Navigation.PopPopupAsync(true);
                UniversalPopUpConstructor popup = new UniversalPopUpConstructor();
                // For a song not in Proccessing or WizardUploaded, the dialog offers two buttons:
                // "Edit my vocal part" first, then a red "Delete song". Otherwise the red delete
                // button is the only, first button. DeleteSongPopupCall repeats this state test so
                // ButtonOne maps to the matching action.
                if (selectedSong != null && selectedSong.State != SongState.Proccessing && selectedSong.State != SongState.WizardUploaded)
                {
                    popup.ButtonOneText = @"Edit my vocal part";
                    popup.ButtonTwoText = @"Delete song";
                    popup.CustomColorButtonTwo = HarmonyStandards.ErrorRed.DescriptionAttribute();
                }
                else
                {
                    popup.ButtonOneText = @"Delete song";
                    popup.CustomColorButtonOne = HarmonyStandards.ErrorRed.DescriptionAttribute();
                }
                popup.Heading = "Delete Song";
                popup.Body = @"We know what it’s like to never want to hear a song again, but are you sure you want to remove this one?" + Environment.NewLine + Environment.NewLine + @"Songs can’t be recovered once they’ve been deleted.";
                popup.Image = SongListImages.DeleteSongIcon.DescriptionAttribute();
                popup.MessagingCenterMethod = PopupMessagingEnums.DeleteSongPopup.DescriptionAttribute();

                // This page subscribes under the same key it hands the dialog as
                // MessagingCenterMethod. The handler unsubscribes after the first reply, so later
                // messages on that key no longer reach this page.
                MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.DeleteSongPopup.DescriptionAttribute(), (_msgSender, value) =>
                {
                    DeleteSongPopupCall(value);
                    MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.DeleteSongPopup.DescriptionAttribute());
                });

                // The subscription is made before this push, so the dialog's reply always has a
                // listener.
                App.CurrentEvsaRix
                         .PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popup);
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PopupEnteredDeletePopup.DescriptionAttribute());


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Handles the dialog's reply, expected to be "ButtonOne" or "ButtonTwo". Any other value
        /// only clears isRunning.
        /// </summary>
        public void DeleteSongPopupCall(string value)
        {

            if (value == @"ButtonOne")
            {
                try               
                {
                    // Repeats the state test from OnDelete. In the two-button layout ButtonOne
                    // means edit; in the one-button layout it means delete.
                    if (selectedSong != null && selectedSong.State != SongState.Proccessing && selectedSong.State != SongState.WizardUploaded)
                    {
                        Navigation.PopPopupAsync(true);
                        App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                        {
                            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PopupSelectedEditVocalPart.DescriptionAttribute());
                            App.CurrentEvsaRix
                            .PushToNavigationSafeWithConstructor<WizardWelcomePage, Song>(selectedSong);
                        });

                    }
                    else
                    {
                        Navigation.PopPopupAsync(true);
                        DeleteSong();
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            else if (value == @"ButtonTwo")
            {
                try
                {
                    Navigation.PopPopupAsync(true);
                    DeleteSong();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            // Cleared after every reply, whether or not an action ran, so the page's actions can
            // be tapped again.
            isRunning = false;
        }

        /// <summary>
        /// Behind the loading screen, removes the local media file if present, deletes the song
        /// from the songbook through SongList, and returns to SongListPage reloaded with a songbook
        /// model rebuilt from the song's fields.
        /// </summary>
        public void DeleteSong()
        {
            if (isDeleting)
            { return; }
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PopupSelectedDeleteConfirm.DescriptionAttribute());
            try
            {
                isDeleting = true;
                var fileHandler = DependencyService.Get<IFileHandler>();
                // The absolute path here is used only for the existence check. The delete call
                // passes the relative "<title>/<media>" name together with the user ID.
                var songPath = fileHandler.GetAppDataPath((SessionHandler.Use<SessionUser>()).UserId)
                + "/" + selectedSong.Title + "/" + selectedSong.SongMediaName;
                var fileName = selectedSong.Title + "/" + selectedSong.SongMediaName;

                // All three steps run in order inside one job, so the list is reloaded only after
                // both deletions have been attempted.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        if (File.Exists(songPath))
                        {
                            fileHandler.DeleteFile(fileName, (SessionHandler.Use<SessionUser>()).UserId);
                        }

                        new SongList().DeleteSongFromMySongbook(selectedSong.ID);

                        // Rebuilds the songbook from the song's own fields. ConvertedID is the
                        // numeric form of SongBookID, so "12" gives 12; int.Parse throws on a
                        // non-numeric ID.
                        SongBookViewModel newSongbook = new SongBookViewModel
                        {
                            SongbookID = selectedSong.SongBookID,
                            ConvertedID = int.Parse(selectedSong.SongBookID),
                            SongbookName = selectedSong.SongBookName,
                            CreatedByID = selectedSong.SongbookOwnerID,
                            IsDefault = false,
                            IsAccepted = true,
                        };

                        App.CurrentEvsaRix
                        .PopBackToSafeAndReloadWithConstructor<SongListPage, SongBookViewModel>(newSongbook);
                    });

            }
            catch (Exception ex)
            {
                isDeleting = false;
            }
        }

        private async void CloseAllPopup()
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Has no isRunning guard: it closes this pop-up and pushes TakeSetupBPMPage for the song
        /// on every tap.
        /// </summary>
        private void OnChangeTempo(object sender, EventArgs e)
        {
            OnClose();
            App.CurrentEvsaRix
                .PushToNavigationSafeWithConstructor<TakeSetupBPMPage,Song>(selectedSong);
        }

        /// <summary>
        /// Shows the given loader pop-up on the main thread, runs the job on the thread pool, then
        /// removes the loader on the main thread when the job ends.
        /// </summary>
        public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
        {
            try
            {
                // The push is queued to the main thread rather than run here, so the job may start
                // before the loader is visible.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage);
                });

                // ContinueWith runs whether the job completes, faults or is cancelled, so the
                // loader is removed even when the job throws.
                Task.Run(job).ContinueWith(e =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex);
                            }
                        });
                    });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }

    #endregion events
}
