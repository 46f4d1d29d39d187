/*
 * Builds a code-constructed onboarding page: a stack of six captioned images and a bottom bar with
 * a "Get Started" button and a log-in link, both appended to ContentWrapper. When the page appears
 * with a stored session, a "Welcome Back" loader runs a local login check on a background task,
 * may validate the subscription, and moves on to SongBookPage. Get Started first needs a
 * successful server ping; otherwise a popup is shown and the button is re-enabled only by a
 * MessagingCenter reply. The enabled state of btnFrame and the isRunning flag are shared between
 * the tap handlers and OnAppearing, which resets them.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.Interfaces;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.Subscriptions;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Platform.Interfaces.Kochava;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Walkthrough : ContentPage
    {
        Grid ImageGrid;
        Grid BtnGrid;
        /// <summary>
        /// Holds the Get Started button; its IsEnabled is turned off by OnGetStartedTapped and
        /// turned back on by the popup reply or by the welcome-back flow in OnAppearing.
        /// </summary>
        Frame btnFrame;
        /// <summary>
        /// Guards OnLogInTapped against re-entry; it is cleared in OnLogInTapped's catch block and
        /// in OnAppearing, so returning to the page allows another log-in attempt.
        /// </summary>
        bool isRunning;
        /// <summary>
        /// Attached to btnFrame in ConstructButtonGrid and routed to OnGetStartedTapped by the
        /// constructor.
        /// </summary>
        private TapGestureRecognizer saveGesture = new TapGestureRecognizer();
        IFireAnalyticalEvents fireAnalyticalEvents;
        public Walkthrough()
        {
            DependencyService.Get<IOrientationHandler>().ForcePortrait();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            // DevicePaddingCheck and the two Construct methods write to ContentWrapper, so they
            // run after InitializeComponent; ImageGrid is built first so it sits above the button
            // bar in ContentWrapper.
            InitializeComponent();
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.WalkThroughPageOpened.DescriptionAttribute<FireBaseAnalyticEvents>());
            saveGesture.Tapped += (s, e) =>
            {
                OnGetStartedTapped(s, e);
            };
            NavigationPage.SetHasNavigationBar(this, false);
            DevicePaddingCheck();
            //Need to clear test session
            SessionHandler.Use<SessionUser>().FirstName = null;
            SessionHandler.Use<SessionUser>().LastName = null;
            SessionHandler.Use<SessionUser>().DOB = DateTime.MinValue;
            ConstructImageGrid();
            ConstructButtonGrid();
            
        }

        protected override void OnAppearing()
        {
            if (Manager.CommsManager != null)
            {
                // The welcome-back flow only starts when a session is already set; with no
                // CommsManager or no session the page simply stays on the walkthrough.
                if (Manager.CommsManager.GetSessionSet())
                {
                    ExecuteWhileWelcomeBackLoader(() =>
                    {
                        try
                        {
                        var response = new Login().CheckLocalLogin();
                        if (response != null && response.Success)
                        {
                            // && binds tighter than ||, so validation runs when (the ping succeeds
                            // and the account is not migrated) or (the device is iOS and the
                            // special subscription is inactive). For example, an offline iOS
                            // device whose special subscription is inactive still reaches
                            // ValidateSubscription.
                            if ((Manager.CommsManager.PingServer()) &&
                                        (!SessionHandler.SubscriptionSessionHelper.IsMigrated()) ||
                                        ((DeviceInfo.Platform == DevicePlatform.iOS) && (!SessionHandler.SubscriptionSessionHelper.SpecialIsActive())))
                            {
                                // Blocking with Wait is done on the background task started by
                                // ExecuteWhileWelcomeBackLoader, not on the UI thread.
                                SubscriptionHandler.ValidateSubscription(Helper.GetPaymentMethod(DeviceInfo.Platform)).Wait();
                            }
                            App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>();
                        }
                        }
                        finally
                        {
                            // The job runs off the UI thread, so re-enabling the button is
                            // marshalled to the main thread; finally makes this happen whether the
                            // login check failed, threw or navigated away.
                            Device.BeginInvokeOnMainThread(() => btnFrame.IsEnabled = true);
                        }
                    });

                }
            }


            // ExecuteWhileWelcomeBackLoader returns before its job finishes, so these lines run
            // while the login check may still be in progress.
            base.OnAppearing();
            DeviceDisplay.KeepScreenOn = false;
            isRunning = false;
        }

        /// <summary>
        /// Builds a bold, centred caption 500 wide with the base color; fontSize goes through
        /// FontSizeScaleConverter and topMargin pushes the text down from the top of its grid cell
        /// (80 by default).
        /// </summary>
        CustomLabelMedium CardText(string Text, int fontSize = 15, int topMargin = 80)
        {
            return new CustomLabelMedium
            {
                WidthRequest = 500,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.BaseColor.DescriptionAttribute<HarmonyStandards>()),
                Text = Text,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, topMargin, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(fontSize),
                BackgroundColor = Color.Transparent 
            };
        }

        void ConstructImageGrid()
        {
            Image CardImage(string Source)
            {
                // On tablets the height request is -1, which leaves the image unsized; on phones
                // every walkthrough image is asked for 600 units of height.
                bool isTablet = Device.Idiom == TargetIdiom.Tablet;
                var x = new Image
                {
                    Source = Source,
                    HeightRequest = isTablet ? -1 : 600
                };


                return x;
            }
            ImageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0
            };

            // Six equal star rows, one per walkthrough image and caption.
            ImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Columns split 1:8:1, so captions placed in column 1 take the middle 80% of the width
            // while images span all three.
            ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The logo shares row 0 with the welcome text; its 60 top margin plus 200px size is
            // why the "Welcome" caption uses a 180 top margin instead of the default 80.
            Image Logo = new Image
            {
                Source = UniversalImages.LogoSolo.DescriptionAttribute<UniversalImages>(),
                HeightRequest = UIHelper.ConvertPxToDip(200),
                WidthRequest = UIHelper.ConvertPxToDip(200),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 60, 0, 0)

            };
            StackLayout TextWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Children =
                {
                    CardText("Welcome", 18,180),
                    CardText("Master vocal harmonies anytime, anywhere",15,10),
                }
            };
            // The four-number overload is (left, right, top, bottom), so (0, 3, 0, 1) spans
            // columns 0 to 2 in row 0; captions added afterwards to the same row are drawn on top
            // of the image.
            ImageGrid.Children.Add(CardImage("hh_new_walkthrough_01.png"), 0, 3, 0, 1);//image 1

            ImageGrid.Children.Add(Logo, 1, 0);
            ImageGrid.Children.Add(TextWrapper, 1, 0);

            ImageGrid.Children.Add(CardImage("hh_new_walkthrough_02.png"), 0, 3, 1, 2);//image 2
            ImageGrid.Children.Add(CardText("Practice any song by adding your sheet music"), 1, 1);

            ImageGrid.Children.Add(CardImage("hh_new_walkthrough_03.png"), 0, 3, 2, 3);//image 3
            ImageGrid.Children.Add(CardText("Use volume controls to isolate vocal parts"), 1, 2);

            ImageGrid.Children.Add(CardImage("hh_new_walkthrough_04.png"), 0, 3, 3, 4);//image 4
            ImageGrid.Children.Add(CardText("Learn how to approach your practice outside of rehearsals"), 1, 3);

            ImageGrid.Children.Add(CardImage("hh_new_walkthrough_05.png"), 0, 3, 4, 5);//image 5
            ImageGrid.Children.Add(CardText("Get real-time feedback on your pitch and rhythm"), 1, 4);

            ImageGrid.Children.Add(CardImage("hh_new_walkthrough_06.png"), 0, 3, 5, 6);//image 6
            ImageGrid.Children.Add(CardText("Walk onto the stage confident and prepared"), 1, 5);

            ContentWrapper.Children.Add(ImageGrid);
        }

        /// <summary>
        /// Lays out a two-row bar at the bottom of ContentWrapper: the Get Started frame in row 0
        /// and the "Already have an account? LOG IN" line in row 1, both in the middle 8-star
        /// column.
        /// </summary>
        public void ConstructButtonGrid()
        {
            //UI INITIALIZE
            BtnGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            BtnGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BtnGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btnFrame = Widgets.HHButton("Get Started", null, 16);
            btnFrame.GestureRecognizers.Add(saveGesture);

            StackLayout RegWrapper = new StackLayout
            {
                Margin = new Thickness(0, 10),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            StackLayout LeftWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            StackLayout RightWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };
            // The small font size is stored as the enum's description text and parsed with
            // int.Parse, so that description must be a plain integer or this throws during
            // construction.
            CustomLabelMedium regMedium = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex(HarmonyStandards.BaseColor.DescriptionAttribute<HarmonyStandards>()),
                Text = "Already have an account?",
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.FontSizeSmall.DescriptionAttribute<HarmonyFontStandards>()))
            };



            // LOG IN is a single underlined bold span so it can use a different font family from
            // the prompt text beside it.
            FormattedString logInText = new FormattedString();
            logInText.Spans.Add(new Span 
            {
                Text = "LOG IN", 
                FontFamily = HarmonyFontStandards.FontFamilyBold.DescriptionAttribute<HarmonyFontStandards>(),
                TextDecorations = TextDecorations.Underline,
                TextColor = Color.FromHex(HarmonyStandards.BaseColor.DescriptionAttribute<HarmonyStandards>()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.FontSizeSmall.DescriptionAttribute<HarmonyFontStandards>()))
            });

            CustomLabelMedium logInMedium = new CustomLabelMedium
            {
                FormattedText = logInText,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            TapGestureRecognizer logInTgr = new TapGestureRecognizer();
            logInTgr.Tapped += (s, e) =>
            {
                OnLogInTapped(s, e);
            };
            logInMedium.GestureRecognizers.Add(logInTgr);
            // The same recognizer is added to the label and to its whole wrapper, so a tap
            // anywhere on the "Already have an account?" row starts the log-in flow.
            RegWrapper.GestureRecognizers.Add(logInTgr);

            LeftWrapper.Children.Add(regMedium);
            RightWrapper.Children.Add(logInMedium);
            RegWrapper.Children.Add(LeftWrapper);
            RegWrapper.Children.Add(RightWrapper);

   
            BtnGrid.Children.Add(btnFrame, 1, 0);
            BtnGrid.Children.Add(RegWrapper, 1, 1);
            ContentWrapper.Children.Add(BtnGrid);
        }

        /// <summary>
        /// Disables the button first so repeated taps cannot start two flows. When the server is
        /// reachable it marks the session as a temporary Get Started user (UserId "temp") and opens
        /// SongBookPage under the loading screen; that path does not re-enable the button.
        /// </summary>
        async void OnGetStartedTapped(object sender, EventArgs e)
        {
            btnFrame.IsEnabled = false;
            if (Manager.CommsManager != null && Manager.CommsManager.PingServer())
            {
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.WalkThroughPageGetStartedTapped.DescriptionAttribute<FireBaseAnalyticEvents>());
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    try
                    {
                        SessionHandler.Use<SessionUser>().GetStarted = true;
                        SessionHandler.Use<SessionUser>().UserId = "temp";

                        App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>();
                    }
                    catch (Exception exx)
                    {
                        Crashes.TrackError(exx);
                    }

                });
            }
            else
            {
                // Offline path: shows a popup whose MessagingCenterMethod key matches the
                // subscription below, so the popup's reply reaches NoInternetPopupCall.
                UniversalPopUpConstructor popup = new UniversalPopUpConstructor
                {
                    Heading = "Internet connection required.",
                    Body = "An internet connection is required the first time you open EvsaRix. Please connect to the Internet via wifi or cellular data.",
                    Image = UserAccountImages.CloseBlack.DescriptionAttribute<UserAccountImages>(),
                    ButtonOneText = "OK",
                    MessagingCenterMethod = PopupMessagingEnums.MessagingCenterMethod.DescriptionAttribute<PopupMessagingEnums>()
                };
                // The subscription is made before the popup is pushed so the reply cannot be
                // missed, and it removes itself after the first message so later offline taps do
                // not pile up handlers.
                MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.MessagingCenterMethod.DescriptionAttribute<PopupMessagingEnums>(), (_msgSender, value) =>
                {
                    NoInternetPopupCall(value);
                    MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.MessagingCenterMethod.DescriptionAttribute<PopupMessagingEnums>());
                });
                App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(popup);

            }
        }

        /// <summary>
        /// Only the "ButtonOne" and "ButtonClose" replies re-enable Get Started; any other value
        /// leaves the button disabled.
        /// </summary>
        public void NoInternetPopupCall(string value)
        {
            if (value == "ButtonOne" || value == "ButtonClose")
            {
                btnFrame.IsEnabled = true;
            }
        }

        async void OnRegisterTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PushToNavigationSafe<Registration>();
        }

        async void OnLogInTapped(object sender, EventArgs e)
        {
            // Both analytics events are logged before the isRunning check, so even ignored repeat
            // taps are recorded.
            fireAnalyticalEvents.LogEvent(Models.Enums.FireBaseAnalyticEvents.WalkThroughPageLogInTapped.DescriptionAttribute());
            fireAnalyticalEvents.LogEvent(Models.Enums.FireBaseAnalyticEvents.LogInPageOpened.DescriptionAttribute());
            if (isRunning)
            {
                return;
            }
            isRunning = true;
            try
            {
                // With a valid local login, the subscription may be revalidated, the push token
                // synced, and the user sent to SongBookPage; otherwise the user goes to LogInPage.
                // Only exceptions thrown by the ExecuteWhileLoadingScreen call itself reach the
                // catch below.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {

                    var response = new Login().CheckLocalLogin();
                    if (response != null && response.Success)
                    {
                        // Same precedence as in OnAppearing: (ping and not migrated) or (iOS and
                        // special inactive).
                        if ((Manager.CommsManager.PingServer()) &&
                                (!SessionHandler.SubscriptionSessionHelper.IsMigrated()) ||
                                ((DeviceInfo.Platform == DevicePlatform.iOS) && (!SessionHandler.SubscriptionSessionHelper.SpecialIsActive())))
                        {
                            SubscriptionHandler.ValidateSubscription(Helper.GetPaymentMethod(DeviceInfo.Platform)).Wait();
                        }
                        var session = SessionHandler.Use<SessionUser>();
                        // GetStarted is false here because this is a real account, unlike the
                        // temporary user set up by Get Started.
                        session.GetStarted = false;
                        // The token is resent when the stored one is empty or differs from the
                        // device's current Firebase token; for example, a reinstall that issued a
                        // new token triggers the update.
                        if (string.IsNullOrEmpty(response.FCMToken) || (response?.FCMToken!=CrossFirebasePushNotification.Current.Token))
                        {
                            //logic used to update device token, this only attempts if the device token doesn't present in the database OR device token differs
                            if (Manager.CommsManager.PingServer())
                            {
                                SessionHandler.Use<SessionUser>().FCMToken = CrossFirebasePushNotification.Current.Token;
                                // The Kochava token setter is dispatched to the main thread
                                // because this block runs inside the loading-screen job.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DependencyService.Get<IKochavaNotifications>().SetDeviceToken(CrossFirebasePushNotification.Current.Token);
                                });
                                // The server record is updated with the same token just written to
                                // the session, keyed by the user id from the local login response.
                                new BLL.Account.Account().UpdateFCM(response.UserId, 0, CrossFirebasePushNotification.Current.Token, false, session.Email, null);
                            }
                        }
                        App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>();
                    }
                    else
                    {
                        //IF USER IS GONNA GO HOME, WITH THIS FLAG THE LOADING WILL BE BEFORE CHECK
                        SessionHandler.Use<SessionUser>().GetStarted = true;
                        App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>();
                    }
                });

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                // isRunning is reset only on failure; after a successful navigation it stays set
                // until OnAppearing clears it.
                isRunning = false;
            }

        }

        /// <summary>
        /// Shows a "Welcome Back" TempoLoader popup, runs job on the thread pool, and removes the
        /// loader half a second after the job ends. Any UniversalPopup on top of the popup stack is
        /// dismissed first so the loader is not stacked over it; neither pop nor push is awaited.
        /// </summary>
        public void ExecuteWhileWelcomeBackLoader(Action job)
        {
            try
            {
                if (PopupNavigation.Instance.PopupStack.LastOrDefault() is UniversalPopup)
                {
                    Application.Current.MainPage.Navigation.PopPopupAsync(true);
                }

                bool hasSalute = true;
                string title = "Welcome Back";

                string img = UniversalImages.LogoSolo.DescriptionAttribute<UniversalImages>();
                var loadingPage = new TempoLoader(hasSalute, title, img);


                Device.BeginInvokeOnMainThread(() =>
                {
                    // Pushing popups touches the UI, so it is queued on the main thread; the job
                    // below may start before the loader is actually visible.
                    Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage, false);
                });


                // ContinueWith runs whether the job completed or threw, so the loader is removed
                // in either case; the task's exception is not inspected here.
                Task.Run(job).ContinueWith(e =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // A one-shot 0.5 second timer (returning false stops it) delays the
                            // pop, so a fast job still shows the loader briefly before it
                            // disappears.
                            Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
                            {
                                // Pops whatever popup is on top at that moment, which is expected
                                // to be the loader pushed above.
                                this.Navigation.PopPopupAsync(false);
                                return false;
                            });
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

        /// <summary>
        /// Sets ContentWrapper padding per platform: iOS gets 30 on top and 20 at the bottom, every
        /// other platform 20 on top only.
        /// </summary>
        public void DevicePaddingCheck()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                ContentWrapper.Padding = new Thickness(0, 30, 0, 20);
            }
            else
            {
                ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
            }
        }
    }
}
