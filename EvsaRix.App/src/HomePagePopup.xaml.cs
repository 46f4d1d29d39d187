/*
 * Shows a menu popup that lists the user's pending notifications and offers account, calibration,
 * support, feature-suggestion, terms and about actions. On appearing it reads the shared
 * CommsManager.notificationsList and builds one swipeable frame per notification into testGrid, or
 * a single placeholder frame when the list is null or empty. Dismissing a frame removes that
 * message from the shared list and marks it read in the background. Tapping a notification goes
 * through ReadyTapped, which sends unsubscribed users to the subscription page and otherwise looks
 * the song up through GetSongList and IsDownloaded. Several exits go through ClearNotifications,
 * which marks everything read, empties the shared store and pops all popups.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.FirebasePushNotification;
using System;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.StyleSheets;
using EvsaRix.App;
using EvsaRix.Models.Enums;
using EvsaRix.App.CustomControls;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;
using SongLibrary = EvsaRix.BLL.SongLibrary.SongList;
using EvsaRix.BLL.Notifications;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Platform.Interfaces.FileHandler;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Notifications;
using EvsaRix.Models.SongLibrary;
using EvsaRix.App.ViewModels;
using System.Threading.Tasks;
using EvsaRix.Models.Session;
using Notifications = EvsaRix.BLL.Notifications.Notifications;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePagePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Fields

        /// <summary>
        /// Filled by GetSongList, which replaces the whole list on each call.
        /// </summary>
        List<Song> songlist = new List<Song>();
        /// <summary>
        /// Reassigned for every notification row, so after OnAppearing it refers to the last
        /// divider built.
        /// </summary>
        private BoxView BoxViewDivider;
        /// <summary>
        /// Reassigned for every notification row in OnAppearing, so after the loop it holds the
        /// last row's entry; ReadyTapped disables whatever entry this field refers to at that
        /// moment.
        /// </summary>
        StackLayout slEntry = new StackLayout();


        /// <summary>
        /// Incremented once for each notification the user dismisses, whether by swipe or by
        /// tapping the close area.
        /// </summary>
        public int notificationsClearedCount;

        #endregion

        /// <summary>
        /// The HomePagePopup
        /// </summary>
        public HomePagePopup()
        {
            InitializeComponent();
            // Makes a tap outside the popup close it, which routes through OnBackgroundClicked and
            // so clears notifications.
            CloseWhenBackgroundIsClicked = true;
            // Must run after InitializeComponent, because it styles the named XAML elements that
            // only exist once the markup has been loaded.
            StyleScreenElements();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // One business-layer instance is created per appearance and captured by every row's
            // dismiss handlers below.
            Notifications bll = new Notifications();

            // A null or empty list falls through to the else branch, which shows a single
            // placeholder row instead of notification rows.
            if (CommsManager.notificationsList != null && CommsManager.notificationsList.Count > 0)
            {
                foreach (var item in CommsManager.notificationsList)
                {
                    // Copied into a local inside the loop so each row's handlers capture their own
                    // message ID rather than a shared variable.
                    var messageId = item.MessageID;

                    Frame partNameFrame = new Frame()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.Transparent,
                        CornerRadius = 5,
                        HasShadow = false,
                        HeightRequest = 60,
                        Padding = new Thickness(0, 10, 0, 20),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    // Only a rightward swipe dismisses a row, matching the rightward slide
                    // animation.
                    SwipeGestureRecognizer sg = new SwipeGestureRecognizer();
                    sg.Direction = SwipeDirection.Right;
                    // Dismiss handler: it awaits the slide-out before hiding the frame, so the
                    // animation is seen, then does the shared-list and server work off the UI
                    // thread.
                    async void onSwiped(object s, EventArgs e)
                    {
                        // Slides the frame 350 units to the right over 150 ms; the close-tap
                        // handler below uses the same distance over 100 ms.
                        await partNameFrame.TranslateTo(350, 0, 150);
                        notificationsClearedCount++;
                        partNameFrame.IsVisible = false;
                        App.CurrentEvsaRix.ExecuteInBackground(() =>
                        {
                            // Looks the message up by ID again instead of using the loop item, so
                            // a message already removed elsewhere yields null and Remove simply
                            // returns false.
                            CommsManager.notificationsList.Remove(CommsManager.notificationsList.FirstOrDefault(f => f.MessageID == messageId));
                            // Keeps the shared count in step with the list after the removal.
                            CommsManager.NotificationCount = CommsManager.notificationsList.Count();
                            // Convert.ToInt32 needs messageId to be a numeric string; otherwise it
                            // throws inside the background action.
                            bll.MarkAsRead(SessionHandler.Use<SessionUser>().Email, Convert.ToInt32(messageId));
                        });
                    };

                    sg.Swiped += onSwiped;
                    partNameFrame.GestureRecognizers.Add(sg);
                    // Each row gets a fresh entry layout, and the field is overwritten with it, so
                    // the field tracks only the newest row.
                    slEntry = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 10),
                    };
                    var label = new CustomLabelMedium
                    {
                        Text = item.LocalizedCreateDate.ToString(),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        TextColor = Color.FromHex("#FFFFFF"),
                        FontSize = UIHelper.UIHelper.FontSizeScaleConverter(8),
                        Margin = new Thickness(15, 8, 0, 10)
                    };
                    // The negative top margin pulls the small close icon up beside the date label.
                    var image = new Image
                    {
                        Source = "hh_popup_exit_white.png",
                        HeightRequest = 10,
                        WidthRequest = 10,
                        HorizontalOptions = LayoutOptions.End,
                        Margin = new Thickness(0, -35, 10, 0)
                    };

                    // Transparent 20 by 20 box placed over the 10 by 10 close icon as its tap
                    // area; the icon itself has no recognizer.
                    var imageOut = new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Margin = new Thickness(0, -20, 10, 0),
                        HorizontalOptions = LayoutOptions.End
                    };
                    // Same dismissal as the swipe handler, except the counter is bumped before the
                    // 100 ms slide instead of after it.
                    var exeition = new TapGestureRecognizer();
                    exeition.Tapped += async (s, e) =>
                    {
                        notificationsClearedCount++;
                        await partNameFrame.TranslateTo(350, 0, 100);
                        partNameFrame.IsVisible = false;
                        App.CurrentEvsaRix.ExecuteInBackground(() =>
                         {
                             CommsManager.notificationsList.Remove(CommsManager.notificationsList.FirstOrDefault(f => f.MessageID == messageId));
                             CommsManager.NotificationCount = CommsManager.notificationsList.Count();
                             bll.MarkAsRead(SessionHandler.Use<SessionUser>().Email, Convert.ToInt32(messageId));
                         });
                    };
                    imageOut.GestureRecognizers.Add(exeition);


                    // Shows the notification body under the date line.
                    var label2 = new CustomLabelMedium
                    {
                        Text = item.Message.ToString(),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        TextColor = Color.FromHex("#FFFFFF"),
                        FontSize = UIHelper.UIHelper.FontSizeScaleConverter(10),
                        Margin = new Thickness(15, 0, 0, 20)
                    };

                    // Thin line under each row; its colour comes from the description value of the
                    // divider enum member, so that value must be a hex colour string.
                    BoxViewDivider = new BoxView
                    {
                        BackgroundColor = Color.FromHex(HarmonyStandards.DividerColor.DescriptionAttribute()),
                        HeightRequest = 1,
                        Margin = new Thickness(0, -8, 0, 0)
                    };

                    StackLayout sl = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, 10)
                    };

                    slEntry.Children.Add(label);
                    slEntry.Children.Add(image);
                    slEntry.Children.Add(imageOut);
                    slEntry.Children.Add(label2);

                    sl.Children.Add(slEntry);
                    sl.Children.Add(BoxViewDivider);
                    partNameFrame.Content = sl;
                    // testGrid is declared in the XAML, and rows are appended to it in list order.
                    testGrid.Children.Add(partNameFrame);
                    // Captured as locals so the tap handler for this row passes its own message
                    // and library ID to ReadyTapped.
                    string songNotification = item.Message;
                    string songId = item.LibraryId;
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // The tap is attached to the entry layout, not the frame, so it covers the
                    // date, icon and message area.
                    tapGestureRecognizer.Tapped += (s, e) => ReadyTapped(s, e, songNotification, songId, messageId);
                    slEntry.GestureRecognizers.Add(tapGestureRecognizer);
                }
            }
            else
            {
                // Placeholder row used when there is nothing to list; it has no gesture handlers.
                Frame partNameFrame = new Frame()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 50,
                    HasShadow = false,
                    Padding = new Thickness(0, 15, 0, 15),
                    Margin = new Thickness(0, 0, 0, 0),
                };

                StackLayout sl = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var label = new CustomLabelMedium
                {
                    Text = "No New Notifications",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.LightGray,
                    FontAttributes = FontAttributes.Italic,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                };

                sl.Children.Add(label);
                partNameFrame.Content = sl;
                testGrid.Children.Add(partNameFrame);

            }



        }

        private void MoveNotifications(object previousSender)
        {
        }

        /// <summary>
        /// OnDisappearing
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        /// <summary>
        /// Runs when the user taps outside the popup; clearing happens first, then the base decides
        /// whether to close.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Marks all notifications read and empties the shared store, so dismissing by
            // background tap counts as having read them all.
            ClearNotifications();
            return base.OnBackgroundClicked();

        }

        #region
        /// <summary>
        /// ClearNotifications is async void and is not awaited, so its own PopAllPopupAsync and the
        /// pop here can overlap.
        /// </summary>
        private async void OnClose(object sender, EventArgs e)
        {
            ClearNotifications();
            await PopupNavigation.PopAllAsync();
        }
        private async void btnRecalibrateClicked(object sender, EventArgs e)
        {
            // Clears notifications, then pushes the calibration page without waiting for the
            // popups to close.
            ClearNotifications();
            App.CurrentEvsaRix.PushToNavigationSafe<CalibrationStartPage>(null);
        }

        private async void btnSuggestFeatureClicked(object sender, EventArgs e)
        {
            // Opens the feature-suggestion page in the system browser; the returned task is not
            // awaited, so the popup stays open.
            Launcher.OpenAsync("https://portal.productboard.com/singalong/1-product-portal");
        }

        private async void btnMyAccountClicked(object sender, EventArgs e)
        {
            ClearNotifications();
            // The account page is pushed while the loading screen is shown.
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                App.CurrentEvsaRix.PushToNavigationSafe<UserAccountPage>(null);
            });
        }

        private async void btnReferClicked(object sender, EventArgs e)
        {
        }


        private async void OnTermsClicked(object sender, EventArgs e)
        {
            // Opens the terms page externally without closing the popup or clearing notifications.
            Launcher.OpenAsync("https://singalong-app.example/terms-of-service/");
        }

        private async void OnSupportClicked(object clickSender, EventArgs e)
        {
            // Users who are not adults get an informational popup instead of the in-app support
            // page.
            if (!SessionHandler.Use<SessionUser>().Adult)
            {
                CustomLabelMedium labelOne = new CustomLabelMedium
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Please have your parent or legal guardian enter your support information online at" + Environment.NewLine,
                    TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute()),
                    FontSize = UIHelper.UIHelper.FontSizeScaleConverter(13),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // Groups the address label with the line drawn just beneath it.
                StackLayout slForEarDescription = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };


                CustomLabelMedium labelTwo = new CustomLabelMedium
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "www.singalong.example/support",
                    TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute()),
                    FontSize = UIHelper.UIHelper.FontSizeScaleConverter(13),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // One-pixel line pulled up 8 units under the address label so it reads as an
                // underline.
                var boxLineTwo = new BoxView
                {
                    BackgroundColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute()),
                    HeightRequest = 1,
                    Margin = new Thickness(0, -8, 0, 0)
                };
                slForEarDescription.Children.Add(labelTwo);
                slForEarDescription.Children.Add(boxLineTwo);

                // Vertical stack combining the explanation and the underlined address; it is
                // passed to the generic popup as its PrimaryLink content.
                StackLayout slForScroll = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent
                };
                slForScroll.Children.Add(labelOne);
                slForScroll.Children.Add(slForEarDescription);




                // Configures the shared UniversalPopup: heading, one button, image and the
                // MessagingCenter key it uses to send the chosen response back.
                var viewModel = new ViewModels.UniversalPopUpConstructor()
                {
                    CustomColorButtonOne = HarmonyStandards.ImperialRed.DescriptionAttribute(),
                    Heading = "Need help with something?",
                    PrimaryLink = slForScroll,
                    ButtonOneText = "Got it",
                    Image = UserAccountImages.Support.DescriptionAttribute(),
                    MessagingCenterMethod = PopupMessagingEnums.MinorSupport.DescriptionAttribute()
                };
                // Subscribes before the popup is pushed so the reply cannot arrive unheard; the
                // key must match MessagingCenterMethod above.
                MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.MinorSupport.DescriptionAttribute(),
                   (_msgSender, value) =>
                   {
                       MinorSupportCall(value);

                       // Unsubscribing after the first reply makes this a one-shot listener, so
                       // repeated support taps do not stack handlers.
                       MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.MinorSupport.DescriptionAttribute());
                   });

                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(viewModel);
            }
            else
            {
                // Not awaited, so the support page push below starts while the popups are still
                // closing.
                PopupNavigation.PopAllAsync();
                App.CurrentEvsaRix.PushToNavigationSafe<ZendeskSupportPage>(null);
            }
        }

        /// <summary>
        /// Static, so it works only with the navigation singletons and never touches this popup's
        /// state.
        /// </summary>
        private static async void OnAboutClicked(object sender, EventArgs e)
        {
            PopupNavigation.PopAllAsync();
            App.CurrentEvsaRix.PushToNavigationSafe<AboutHarmonyPage>(null);
        }

        private async void CloseAllPopup()
        {
            await PopupNavigation.PopAllAsync();
        }

        private void HandleTap(object sender, EventArgs e)
        {

        }
        private void onSwiped(object sender, EventArgs e)
        {

        }
        private async void VisibleElement(object sender, bool visible)
        {


        }
        #endregion

        /// <summary>
        /// Handles the button value sent back by the generic popup through MessagingCenter; a value
        /// matching none of the branches does nothing.
        /// </summary>
        private void MinorSupportCall(string value)
        {
            // Each response is compared with the description text of a PopupReponse member.
            if (value == PopupReponse.Return.DescriptionAttribute())
            {
                // Return closes only the topmost popup, leaving this menu popup underneath.
                base.Navigation.PopPopupAsync();
            }
            else if (value == PopupReponse.Testing.DescriptionAttribute())
            {
            }
            else if (value == PopupReponse.Support.DescriptionAttribute())
            {
                // Support opens the support site in the browser and then closes every popup.
                Launcher.OpenAsync("http://www.singalong.example/support");
                base.Navigation.PopAllPopupAsync();
            }
        }

     
        /// <summary>
        /// Handler for a tap on a notification row; the message, library ID and message ID come
        /// from the closure built in OnAppearing.
        /// </summary>
        public void ReadyTapped(object sender, EventArgs e, string notificationMessage, string songId, string messageId)
        {
            // Subscription is checked first; unsubscribed users never reach the song lookup.
            if (!SessionHandler.Use<SessionUser>().IsSubscribed)
            {
                // Closes the top popup without awaiting it, then pushes the subscription page
                // under the loading screen.
                base.Navigation.PopPopupAsync();
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafe<SubscriptionPage>(null);
                });
            }
            else
            {
                // Disables the entry held in the field, which is the last row built, not
                // necessarily the one tapped.
                slEntry.IsEnabled = false;
                // Rebuilds the full song list, with a file check per song, and matches by string
                // ID; songId must equal SongLibraryID.ToString() exactly to match.
                var song = GetSongList().Where(f => (f.ID == songId)).FirstOrDefault();

                // Navigation happens only when the text contains that phrase and the song exists
                // among non-default songs; in every other case nothing further happens and the
                // disabled entry stays disabled.
                if (notificationMessage.Contains("create your vocal part") && song != null)
                {
                    ClearNotifications();
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        // OnClose clears notifications again and pops all popups.
                        OnClose(sender, e);

                    });

                }
            }

        }

        /// <summary>
        /// Loads the library through the business layer, drops default songs and maps the rest to
        /// Song items, storing the result in songlist as well as returning it.
        /// </summary>
        public List<Song> GetSongList()
        {
            var bllSongLibrary = new SongLibrary();

            SongLibraryViewModel vm = bllSongLibrary.GetSongList();

            // For example, a library entry with ID 42 becomes a Song with ID "42" and SongBookID
            // "-1", and Downloaded is true only if its media file exists on disk.
            songlist = vm.SongList.Where(f => f.IsDefault == false).Select(f => new Song
            {
                ID = f.SongLibraryID.ToString(),
                Title = f.SongLibraryName,
                State = f.State,
                Description = f.SongLibraryDescription,
                SongMediaName = f.SongMediaName,
                Downloaded = IsDownloaded(f.SongLibraryName, f.SongMediaName),
                IsDefault = f.IsDefault,
                SongBookID = "-1"
            }).ToList();

            return songlist;
        }

        /// <summary>
        /// Checks for the media file at &lt;user app-data
        /// folder&gt;/&lt;Title&gt;/&lt;mediaName&gt;; for a title "Song" and media name "a.mp3" it
        /// looks for Song/a.mp3 under the user's folder.
        /// </summary>
        public bool IsDownloaded(string Title, string mediaName)
        {
            try
            {
                // The folder depends on the current session's user ID, so the result differs per
                // signed-in user.
                var userFolder = DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId);
                var directoryPath = System.IO.Path.Combine(userFolder, Title);
                bool isDownloaded = false;
                // Only the file's presence is checked; its size and contents are not.
                if (System.IO.File.Exists(System.IO.Path.Combine(directoryPath, mediaName)))
                {
                    isDownloaded = true;
                }
                return isDownloaded;
            }
            catch (Exception e)
            {
                // Any failure, such as a path or file-handler error, is reported to crash tracking
                // and treated as not downloaded.
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Public async void, so callers cannot await it and continue before the popups are closed.
        /// </summary>
        public async void ClearNotifications()
        {
            var bll = new Notifications();
            // The server is told to mark all as read only when there was something in the shared
            // list.
            if (CommsManager.notificationsList != null && CommsManager.notificationsList.Count > 0)
            {
                // The server call runs as a started task that is never awaited, so its completion
                // and errors are not observed here.
                var task = new Task(() =>
                {
                    bll.MarkAllAsRead(SessionHandler.Use<SessionUser>().Email);
                });
                task.Start();
            }

            // Empties the shared notification store regardless of whether the server call has
            // finished.
            CommsManager.ClearNotifications();
            // Animated close of every popup on the stack, including this one.
            await Navigation.PopAllPopupAsync(true);
        }

        #region  Style Screen
        /// <summary>
        /// Applies colours, texts, font sizes and paddings to the named XAML controls; each colour
        /// is the description text of a HarmonyStandards member parsed with Color.FromHex.
        /// </summary>
        private void StyleScreenElements()
        {
            FrameContainer.BackgroundColor = Color.FromHex(HarmonyStandards.ControlHighlight.DescriptionAttribute());

            btnMyAccount.BackgroundColor = Color.FromHex(HarmonyStandards.ControlHighlight.DescriptionAttribute());
            btnReCalibrate.BackgroundColor = Color.FromHex(HarmonyStandards.ControlHighlight.DescriptionAttribute());
            btnAbout.BackgroundColor = Color.FromHex(HarmonyStandards.ControlHighlight.DescriptionAttribute());
            btnSuggestFeature.BackgroundColor = Color.FromHex(HarmonyStandards.ControlHighlight.DescriptionAttribute());

            lblAccount.Text = "My Profile";
            lblAccount.TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute());

            // Font sizes go through the shared scale converter so the menu labels follow its
            // scaling of the base size 14.
            lblAccount.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            lblAccount.FontAttributes = FontAttributes.None;
            btnMyAccount.Padding = new Thickness(10, 0, 0, 0);

            lblRecalibate.Text = "Calibrate Microphone";
            lblRecalibate.TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute());

            lblRecalibate.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            // Sets lblAccount again; lblRecalibate's font attributes are left unchanged here.
            lblAccount.FontAttributes = FontAttributes.None;
            btnReCalibrate.Padding = new Thickness(10, 0, 0, 0);

            lblSupport.Text = "Support";
            lblSupport.TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute());

            lblSupport.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            lblSupport.FontAttributes = FontAttributes.None;
            btnSupport.Padding = new Thickness(10, 0, 0, 0);
            btnSupport.BackgroundColor = Color.FromHex(HarmonyStandards.ControlHighlight.DescriptionAttribute());

            lblSuggestFeature.Text = "Suggest Feature";
            lblSuggestFeature.TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute());
            lblSuggestFeature.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            lblSuggestFeature.FontAttributes = FontAttributes.None;
            btnSuggestFeature.Padding = new Thickness(10, 0, 0, 0);

            lblAbout.Text = "About EvsaRix";
            lblAbout.TextColor = Color.FromHex(HarmonyStandards.Controls.DescriptionAttribute());
            lblAbout.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            lblAbout.FontAttributes = FontAttributes.None;
            btnAbout.Padding = new Thickness(10, 0, 0, 0);

            // Only the size and text of the notifications heading are set; its colour comes from
            // the XAML.
            lblNotification.FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14);
            lblNotification.Text = "Notifications";



            // The about icon source comes from the description value of the menu image enum
            // member.
            aboutIcon.Source = MenuPopupImages.AboutHarmony.DescriptionAttribute();
            btnAbout.HasShadow = false;
            btnAbout.BorderColor = Color.Transparent;

        }
        #endregion
    }
}
