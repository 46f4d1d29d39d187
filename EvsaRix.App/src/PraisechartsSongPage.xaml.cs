/*
 * Builds a page that lists every version and key of one song item as tappable rows, inside a grid
 * with a title, back arrow, icon and menu button. The constructor stores the item and resolves the
 * analytics service, then builds the whole layout once in ConstructNavBar, which calls PartStack
 * for each key. A row either opens the song or opens a purchase page in the browser, depending on
 * the product's download permission. The isRunning flag is shared by the menu, login and
 * song-opening handlers so that only one runs at a time. TapSong, ExecuteWhileTempoLoader and
 * later OnAppearing calls clear it again.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Account;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using Humanizer;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PraisechartsSongPage : ContentPage
	{
		#region Fields

		/// <summary>
		/// Holds one row per key; filled in ConstructNavBar and then set as the scroll view's
		/// content.
		/// </summary>
		private StackLayout mainStack;
		/// <summary>
		/// Busy flag shared by OnProfileTapped, LoginTapped and TapSong; while true they return at
		/// once. Cleared by those handlers, by the loader's completion and by DoOnAppearing.
		/// </summary>
		private bool isRunning;
		/// <summary>
		/// Set before popping the page and cleared only if the pop throws, so after a successful
		/// pop this instance ignores further back taps.
		/// </summary>
		private bool isNavigating;
		/// <summary>
		/// Only read in ConstructNavBar; the offline frame is added only when this holds a value at
		/// build time.
		/// </summary>
		private DateTime? OfflineUpdatedAt;
		/// <summary>
		/// The song item whose products, parts and keys become the rows.
		/// </summary>
		private ObsaVia.DTO.Praisecharts.PraisechartsItem item;
        private IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// Menu icon container placed in the top row. It shares one tap recognizer with tapBox and
        /// the icon image.
        /// </summary>
        private StackLayout stacklayoutBurgerMenu;
        /// <summary>
        /// Transparent hit area drawn over the menu icon, so a tap near the icon also opens the
        /// popup.
        /// </summary>
        private BoxView tapBox;
        /// <summary>
        /// Lets OnAppearing skip its first call, which comes straight after construction.
        /// </summary>
        private bool firstLoad = true;

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run before DevicePaddingCheck and ConstructNavBar, because both
        /// use ContentWrapper from the XAML. Any exception while building is logged and not
        /// rethrown. The grid is attached as the last step of ConstructNavBar, so a failure
        /// part-way leaves the page without it.
        /// </summary>
        public PraisechartsSongPage(ObsaVia.DTO.Device.PraisechartsSongDTO dto)
		{
			item = dto.Item;
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
			try
			{
				DevicePaddingCheck();
                ConstructNavBar();
            }
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
        #endregion

        #region EventsHandlers@37

        /// <summary>
        /// The first appearance follows construction and is ignored. Each later appearance, such as
        /// returning from calibration or practice, goes to DoOnAppearing, which frees the busy
        /// flag.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (firstLoad)
            {
                firstLoad = false;
            }
            else
            {
                DoOnAppearing();
            }
        }

        /// <summary>
        /// Clears the busy flag so rows and the menu respond again after the user comes back to
        /// this page.
        /// </summary>
        public void DoOnAppearing()
        {
            isRunning = false;
        }

        /// <summary>
        /// Adds top padding to clear the status area: 60 on iOS, 20 on Android. Any other platform
        /// keeps the padding set in XAML.
        /// </summary>
        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    ContentWrapper.Padding = new Thickness(0, 60, 0, 0);
                    break;
                case Device.Android:
                    ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Here
        /// <summary>
        /// Lays out a 4-row by 3-column grid. The rows are 90, 180 and 30 px converted to dips,
        /// then the rest of the height. The columns split the width 10:80:10. Row 0 holds the back
        /// arrow, title and menu; row 1 holds the icon and optional offline notice; row 3 holds the
        /// scrolling list of rows. Row 2 is an empty spacer.
        /// </summary>
        private void ConstructNavBar()
        {
            Grid backgroundGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0)
            };
            backgroundGrid.BackgroundColor = Color.Transparent;
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            backgroundGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            backgroundGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            backgroundGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            CustomLabelMedium titleLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.FontStandardColor.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Text = "PraiseCharts Song",
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(15, 0, 15, 0)
        };

            // Middle column of the top row, so the title is centred between the back arrow and the
            // menu.
            backgroundGrid.Children.Add(titleLabel, 1, 0);


            #region Profile
            //button profile
            tapBox = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(160),
                WidthRequest = UIHelper.ConvertPxToDip(160),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The same recognizer is added to tapBox, the menu stack and the menu image, so a tap
            // on any of them calls OnProfileTapped.
            tapRecognizer.Tapped += (s, e) => OnProfileTapped(s, e);
            tapBox.GestureRecognizers.Add(tapRecognizer);

            stacklayoutBurgerMenu = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0),
                InputTransparent = false
            };

            stacklayoutBurgerMenu.GestureRecognizers.Add(tapRecognizer);
            var imageBurgerMenu = new Image
            {
                Source = SongbookImages.BlackBurgerMenu.DescriptionAttribute(),
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
                InputTransparent = false
            };
            imageBurgerMenu.GestureRecognizers.Add(tapRecognizer);
            stacklayoutBurgerMenu.Children.Add(imageBurgerMenu);
            #endregion


            // The negative margins stretch this invisible box beyond its cell, which enlarges the
            // touch area around the small back arrow.
            var backArrowTapBox = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -60, -40, -20),
                BackgroundColor = Color.Transparent,

            };

            var toolBarBackTapRecognizer = new TapGestureRecognizer();
            toolBarBackTapRecognizer.Tapped += (s, e) => OnBackTapped(s, e);
            backArrowTapBox.GestureRecognizers.Add(toolBarBackTapRecognizer);


            var backArrow = new Image
            {
                Source = UniversalImages.BackArrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 4, 0, 0)
            };

            // The arrow image and the invisible box both fire the same back handler, so a tap on
            // either one navigates back.
            backArrow.GestureRecognizers.Add(toolBarBackTapRecognizer);
            backgroundGrid.Children.Add(backArrowTapBox, 0, 0);
            backgroundGrid.Children.Add(backArrow, 0, 0);
            Image icon = new Image
            {
                HeightRequest = UIHelper.ConvertPxToDip(100),
                Source = PraisechartsPageImages.PraiseChartsIcon.DescriptionAttribute(),
            };

            backgroundGrid.Children.Add(icon, 1, 1);

            



            #region Offline Mode Message

            // Humanize turns the timestamp into relative text, such as "2 hours ago". The frame
            // shares cell (1,1) with the icon and is drawn above it, since it is added later.
            if (OfflineUpdatedAt != null)
            {
                Frame frame = new Frame
                {
                    CornerRadius = 5,
                    BorderColor = Color.Red,
                    Content = new CustomLabelMedium()
                    {
                        TextColor = Color.FromHex(HarmonyStandards.FontStandardColor.DescriptionAttribute()),
                        Text = "Offline Mode.\nLast updated " + OfflineUpdatedAt.Humanize() + ".",
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = UIHelper.FontSizeScaleConverter(13)
                    }
                };

                backgroundGrid.Children.Add(frame, 1, 1);
            }
            #endregion
            mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(UIHelper.ConvertPxToDip(15), 10, UIHelper.ConvertPxToDip(15), 0),
            };

            CustomScrollView scrollView = new CustomScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
            };
            mainStack.Children.Add(new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.FontStandardColor.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(15),
                Text = "Song Version and Key",
                Margin = new Thickness(5, 0, 5, 10)
            }) ;
            // item listview
            foreach (ObsaVia.DTO.Praisecharts.PraisechartsProduct product in item.products)
            {
                foreach (ObsaVia.DTO.Praisecharts.PraisechartsPart part in product.parts)
                {
                    foreach (ObsaVia.DTO.Praisecharts.PraisechartsKey key in part.keys)
                    {
                        mainStack.Children.Add(PartStack(item, product, part, key));
                    }
                }
            }

            scrollView.Content = mainStack;

            // Arguments are left, right, top, bottom. This makes the scroll view span columns 0 to
            // 2 in row 3 only, below the header rows.
            backgroundGrid.Children.Add(scrollView, 0, 3, 3, 4);

            //Icon
            backgroundGrid.Children.Add(stacklayoutBurgerMenu, 1, 3, 0, 1);
            // Added after the menu stack in the same cell, so the transparent box lies on top and
            // receives the taps.
            backgroundGrid.Children.Add(tapBox, 1, 3, 0, 1);




            // Attaching the grid is the last step, so the page shows nothing from this method
            // until every row has been built.
            ContentWrapper.Children.Add(backgroundGrid);



        }

        #endregion
        #region Part Stack
        /// <summary>
        /// Builds one bordered row showing a logo and a label such as "Lead Sheet in B♭". A part
        /// name "EvsaRix (Lead Sheet)" loses its prefix and every ")". Every 'b' in the key name
        /// becomes '♭' and every '#' becomes '♯', so "Bb" reads "B♭". The row is wrapped in a frame
        /// of 90 by 560 px converted to dips and returned inside its own stack.
        /// </summary>
        private StackLayout PartStack(ObsaVia.DTO.Praisecharts.PraisechartsItem item, ObsaVia.DTO.Praisecharts.PraisechartsProduct product, ObsaVia.DTO.Praisecharts.PraisechartsPart part, ObsaVia.DTO.Praisecharts.PraisechartsKey key)
        {
            CustomLabelMedium partLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.FontStandardColor.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = $"{part.name.Replace("EvsaRix (", "").Replace(")", "")} in {key.key_name.Replace('b', '♭').Replace('#', '♯')}"
            };

            StackLayout innerStackSecondHalf = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 1,
            };

            innerStackSecondHalf.Children.Add(partLabel);

            var frameStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Image
                    {
                        HeightRequest = 20,
                        WidthRequest = 20,
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10, 10, 25, 15),
                        Source = SongListImages.PraisechartsLogo.DescriptionAttribute(),
                    },
                    innerStackSecondHalf
                }
            };

            // Downloadable products open the song for the tapped key. Any other product sends the
            // user to purchase by the part's sku. Each row gets exactly one of these recognizers.
            if (product.permissions.can_download)
            {
                TapGestureRecognizer tapGestureRecognizerSong = new TapGestureRecognizer();
                tapGestureRecognizerSong.Tapped += (s, e) => TapSong(s, e, item, key);
                frameStack.GestureRecognizers.Add(tapGestureRecognizerSong);
            }
            else
            {
                TapGestureRecognizer tapGestureRecognizerPurchase = new TapGestureRecognizer();
                tapGestureRecognizerPurchase.Tapped += (s, e) => purchaseSong(s, e, part);
                frameStack.GestureRecognizers.Add(tapGestureRecognizerPurchase);
            }

            StackLayout innerStackProductPart = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            innerStackProductPart.Children.Add(frameStack);

            StackLayout outerStackInnerFrame = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            outerStackInnerFrame.Children.Add(innerStackProductPart);

            Frame songFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0, 5, 0, 5),
                Margin = new Thickness(5, 0, 5, 5),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(SongStateColors.Enabled.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Start,
                Content = outerStackInnerFrame
            };

            var mainStackPartStack = new StackLayout();

            mainStackPartStack.Children.Add(songFrame);

            return mainStackPartStack;
        }
        #endregion

        #region Events

       
        /// <summary>
        /// Shows the menu popup. The busy flag blocks a second popup from double taps until the
        /// push has completed.
        /// </summary>
        private async void OnProfileTapped(object sender, EventArgs e)
        {
            if (isRunning)
            { return; }
            isRunning = true;
            var popup = new HomePagePopup();
            await Navigation.PushPopupAsync(popup);
            isRunning = false;
        }


        /// <summary>
        /// Clears the busy flag only when navigation throws. On success it stays set until
        /// DoOnAppearing runs on a later appearance.
        /// </summary>
        private void LoginTapped(object sender, EventArgs e)
        {
            if (isRunning)
            { return; }
            isRunning = true;

            try
            {
                App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>(null);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }


        /// <summary>
        /// Pops the application's main navigation stack rather than this page's own, and does not
        /// await the pop.
        /// </summary>
        public void OnBackTapped(object sender, EventArgs e)
        {
            if (isNavigating)
            { return; }
            try
            {
                isNavigating = true;
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                isNavigating = false;
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Together with the back arrow, this leaves the arrow as the page's way back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to leave this page
            return true;
        }

        /// <summary>
        /// Opens an external checkout in the system browser with a query built from the sku and a
        /// return link. FormUrlEncodedContent form-encodes both pairs, so the return link's ':' and
        /// '/' characters become percent escapes.
        /// </summary>
        private async void purchaseSong(object sender, EventArgs e, ObsaVia.DTO.Praisecharts.PraisechartsPart part)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>
            {
                { "sku", part.sku },
                { "return_url", "https://app-links.example/DefaultPage" },
            };

            string url = new UriBuilder("https://www.praisecharts.com/buynow")
            {
                Query = new FormUrlEncodedContent(postData).ReadAsStringAsync().Result
            }.ToString();

            BrowserLaunchOptions brwOptions = new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            };

            await Browser.OpenAsync(url, brwOptions);
        }

        /// <summary>
        /// Builds a Song from the item's title and the chosen key's download link, and logs an
        /// analytics event named from the title with spaces turned into underscores, e.g.
        /// "Open_Praisecharts_Amazing_Grace". A record delay of exactly 0 sends the user to
        /// calibration first. Any other delay goes straight to practice behind a loading popup.
        /// </summary>
        private void TapSong(object sender, EventArgs e, ObsaVia.DTO.Praisecharts.PraisechartsItem item, ObsaVia.DTO.Praisecharts.PraisechartsKey key)
        {
            if (isRunning)
            { return; }
            try
            {
                // isRunning is set before the work starts and reset only on failure here; on the
                // calibration path it is cleared when this page appears again.
                isRunning = true;
                Song serverSong = new Song
                {
                    Title = item.details.title,
                    HasPartSpecificMidis = true,
                    PraisechartsDownloadUrl = key.links.download
                };
                //Firebase
                string trackSongEvent = "Open_Praisecharts_" + item.details.title;
                trackSongEvent = trackSongEvent.Replace(" ", "_");
                this.fireAnalyticalEvents.LogEvent(trackSongEvent);
                if (EvsaRix.App.Enigne.Manager.CommsManager.GetRecordDelay() == 0f)
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(serverSong);
                }
                else
                {
                    bool isIndeterminate = true;
                    string message = "We’re setting up your rehearsal space… " + Environment.NewLine + " " + Environment.NewLine + " Hang tight. This could take a few moments.";
                    TempoLoader practiceLoadingPage = new TempoLoader(isIndeterminate, message, null);
                    ExecuteWhileTempoLoader(() =>
                    {
                        App.CurrentEvsaRix.PushToPracticeSafe(serverSong);
                    }, practiceLoadingPage);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Gets an OAuth address from the account layer and opens it in the browser without
        /// awaiting. It then marks the session token with the literal "isConnecting", so the
        /// session shows a connection in progress before the browser flow finishes.
        /// </summary>
        public void ConnectPraisecharts()
        {
            ObsaVia.DTO.Account.PraiseChartsOauthDTO dto = new Account().ConnectPraisecharts();
            Browser.OpenAsync(dto.Oauth_Url, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });

            SessionHandler.Use<SessionUser>().PraisechartsOauthToken = "isConnecting";

            


        }

        /// <summary>
        /// Shows loadingPage, runs job on a thread-pool task, and when that task ends removes the
        /// popup and clears the busy flag. UI work is sent to the main thread with
        /// BeginInvokeOnMainThread.
        /// </summary>
        public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage);

                });
                // ContinueWith with no options runs whether the job completes or faults, so the
                // popup is removed and isRunning reset in both cases.
                Task.Run(job).ContinueWith(e =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            isRunning = false;


                            Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
                        }
                        catch (Exception ex)
                        {
                            // Only errors raised while clearing the flag or removing the popup are
                            // caught here. The outer catch covers only failures while scheduling,
                            // not errors inside the job.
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


        #endregion
    }

}
