/*
 * Shows a page of PraiseCharts songs for the signed-in user, or for another account when a sharing
 * email is given. The constructor loads the song lists, then builds a header grid with the song
 * list and an optional footer into ContentWrapper. Later appearances reload on a background task
 * behind a TempoLoader popup and rebuild the whole layout on the main thread. GetPraisechartsSongs
 * has to run before ConstructNavBar and ConstructFooter, because those read IsConnected,
 * publicItems, ownedItems and sharedFromEmail. The isRunning and isNavigating flags block repeated
 * taps until a reload clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Account;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Platform.Interfaces.Analytics;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Praisecharts;
using Humanizer;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PraisechartsSongbook : ContentPage {
		/// <summary>
		/// Holds the headers and song cells. Each ConstructNavBar call replaces it with a new
		/// layout.
		/// </summary>
		StackLayout mainStack;

		/// <summary>
		/// Blocks reentry into OnProfileTapped and LoginTapped. It is cleared when the popup push
		/// finishes, when LoginTapped fails, and by the reload path.
		/// </summary>
		bool                  isRunning;
		/// <summary>
		/// Set once back navigation starts. It stays set until a failure or until DoOnAppearing
		/// clears it.
		/// </summary>
		bool                  isNavigating;
		/// <summary>
		/// The constructor has already loaded and built the page, so the first OnAppearing skips
		/// the reload.
		/// </summary>
		private bool          firstLoad     = true;
		/// <summary>
		/// When this has a value, ConstructNavBar overlays an offline notice showing how old the
		/// data is in humanized form.
		/// </summary>
		private DateTime?     OfflineUpdatedAt = null;
		/// <summary>
		/// Copied from the view model. When false, the page shows either a connect button or, for a
		/// shared account, a disconnected message.
		/// </summary>
		private bool          IsConnected = false;
		/// <summary>
		/// GetPraisechartsSongs replaces both lists and turns a null from the view model into an
		/// empty list, so the builders can enumerate them without null checks.
		/// </summary>
		List<PraisechartsItem> publicItems = new List<PraisechartsItem>();
		List<PraisechartsItem> ownedItems  = new List<PraisechartsItem>();

		IFireAnalyticalEvents fireAnalyticalEvents;

		StackLayout stacklayoutBurgerMenu = null;
		BoxView     tapBox                = null;

		/// <summary>
		/// Null means the user's own account. Non-null means a shared account, which changes the
		/// disconnected message, hides the footer and is passed on to the song page.
		/// </summary>
		string sharedFromEmail = null;

		/// <summary>
		/// Opens the page for the user's own account.
		/// </summary>
		public PraisechartsSongbook() : this(null) { }

		/// <summary>
		/// InitializeComponent must run before the builders because it creates ContentWrapper. If
		/// any step throws, the error is tracked and the page is left as far as it got.
		/// </summary>
		public PraisechartsSongbook(string email) {
			sharedFromEmail     = email;
			fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

			try {
				DevicePaddingCheck();
				GetPraisechartsSongs();
				ConstructNavBar();
				ConstructFooter();
			} catch (Exception e) {
				Crashes.TrackError(e);
			}
		}

		/// <summary>
		/// Builds a grid of 4 rows and 3 columns. The rows are 90, 180 and 30 px converted to dip,
		/// then all remaining space; the columns are 10/80/10 star. The title goes in row 0 and the
		/// logo in row 1 of the middle column. The song scroll view spans all three columns in row
		/// 3.
		/// </summary>
		void ConstructNavBar() {
			Grid navbar = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				RowSpacing      = 0,
				Margin          = new Thickness(0, 0,  0, 0),
				BackgroundColor = Color.Transparent,
				RowDefinitions     = { new RowDefinition { Height   = UIHelper.ConvertPxToDip(90)  },
				                       new RowDefinition { Height   = UIHelper.ConvertPxToDip(180) },
				                       new RowDefinition { Height   = UIHelper.ConvertPxToDip(30)  },
				                       new RowDefinition { Height   = new GridLength(1, GridUnitType.Star) }},
				ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) },
				                      new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) },
				                      new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) } }
			};

			var pageTitle = new CustomLabelMedium {
				TextColor = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
				VerticalOptions       = LayoutOptions.Start,
				HorizontalOptions     = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize              = UIHelper.FontSizeScaleConverter(14),
				Text                  = "PraiseCharts Songbook",
				LineBreakMode         = LineBreakMode.TailTruncation,
				Margin                = new Thickness(15, 0, 15, 0),
			};
			navbar.Children.Add(pageTitle, 1, 0);

			// Invisible 160 px hit target at the right end of the top row, widening the area that
			// opens the profile popup.
			tapBox = new BoxView() { HeightRequest = UIHelper.ConvertPxToDip(160),
				WidthRequest     = UIHelper.ConvertPxToDip(160),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions   = LayoutOptions.End,
				BackgroundColor   = Color.Transparent,
				Margin            = new Thickness(0, 0,  0, 0) };
			// One recognizer is shared by tapBox, the burger stack and the bar-graph image, so a
			// tap on any of them opens the same popup.
			var profileTapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			profileTapGestureRecognizer.Tapped += (s, e) => { OnProfileTapped(s, e); };
			tapBox.GestureRecognizers.Add(profileTapGestureRecognizer);

			stacklayoutBurgerMenu = new StackLayout {
				VerticalOptions   = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
				Margin            = new Thickness(0,             0, 10, 0),
				InputTransparent  = false
			};
			stacklayoutBurgerMenu.GestureRecognizers.Add(profileTapGestureRecognizer);

			var imageBarGraph = new Image {
				Source            = SongbookImages.BarGraph.DescriptionAttribute<SongbookImages>(),
				HeightRequest     = 30,
				WidthRequest      = 30,
				VerticalOptions   = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
				Margin            = new Thickness(0, 0,  0, 0),
				InputTransparent  = false
			};
			imageBarGraph.GestureRecognizers.Add(profileTapGestureRecognizer);

			stacklayoutBurgerMenu.Children.Add(imageBarGraph);

			// Invisible box whose negative margins push it up and to the right, widening the
			// back-tap area around the caret in column 0.
			var barThreeDots = new BoxView() { HeightRequest = UIHelper.ConvertPxToDip(60),
				WidthRequest     = UIHelper.ConvertPxToDip(60),
				Margin           = new Thickness(0,             -60, -40, -20),
				BackgroundColor  = Color.Transparent };
			// The box and the caret share this recognizer, so both call OnBackTapped.
			var backTapGestureRecognizer = new TapGestureRecognizer();
			backTapGestureRecognizer.Tapped += (s, e) => { OnBackTapped(s, e); };
			barThreeDots.GestureRecognizers.Add(backTapGestureRecognizer);

			var CaretDown = new Image {
				Source            = UniversalImages.CaretDownWhite.DescriptionAttribute<UniversalImages>(),
				HeightRequest     = UIHelper.ConvertPxToDip(30),
				WidthRequest      = UIHelper.ConvertPxToDip(30),
				VerticalOptions   = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor   = Color.Transparent,
				Margin            = new Thickness(15, 4, 0, 0)
			};
			CaretDown.GestureRecognizers.Add(backTapGestureRecognizer);

			navbar.Children.Add(barThreeDots, 0, 0);
			navbar.Children.Add(CaretDown,    0, 0);

			var pageImage = new Image { HeightRequest = UIHelper.ConvertPxToDip(100),
				Source        = PraisechartsPageImages.Logo.DescriptionAttribute<PraisechartsPageImages>() };

			navbar.Children.Add(pageImage, 1, 1);
			// Placed in the same cell as the logo, so the notice is drawn over it.
			if (OfflineUpdatedAt.HasValue) {
				Frame offlineFrame = new Frame() { CornerRadius = 5, BorderColor = Color.Red,
					 Content = new CustomLabelMedium() { TextColor = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
							VerticalOptions       = LayoutOptions.Center, FontSize = UIHelper.FontSizeScaleConverter(13),
							Text       = "Offline Mode.\nLast updated "+OfflineUpdatedAt.Humanize()+"."}};
				navbar.Children.Add(offlineFrame, 1, 1);
			}

			mainStack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions   = LayoutOptions.StartAndExpand,
				Padding           = new Thickness(UIHelper.ConvertPxToDip(15), 10, UIHelper.ConvertPxToDip(15), 0)
			};

			CustomScrollView stackScrollView = new CustomScrollView {
				HorizontalOptions  = LayoutOptions.FillAndExpand,
				VerticalOptions    = LayoutOptions.FillAndExpand,
				Margin             = 0,
			};

			// A shared account whose owner is disconnected shows only this message. The return
			// skips the connect button and every song section.
			if (!IsConnected && sharedFromEmail != null) {
				mainStack.Children.Add(new CustomLabelMedium {
					TextColor = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
					FontSize = UIHelper.FontSizeScaleConverter(14),
					Text = $"The owner of this PraiseCharts account ({sharedFromEmail}) is disconnected from PraiseCharts.\n\nThey must login to the EvsaRix App and reconnect their account.",
					Margin = new Thickness (15)
				});

				stackScrollView.Content = mainStack;

				// Add(view, left, right, top, bottom) with 0, 3, 3, 4 puts the view in columns 0–2
				// of row 3.
				navbar.Children.Add(stackScrollView, 0, 3, 3, 4);
				// The menu and tapBox are added after the scroll view so they sit above it. They
				// cover columns 1–2 of row 0.
				navbar.Children.Add(stacklayoutBurgerMenu, 1, 3, 0, 1);
				navbar.Children.Add(tapBox, 1, 3, 0, 1);
				ContentWrapper.Children.Add(navbar);
				return;
			}

			// present a button to connect to praisecharts if not already connected
			if (!IsConnected) {
				var frame = Widgets.HHButton("Connect your Praisecharts Account");
				var tapGestureRecognizer = new TapGestureRecognizer();
				frame.Margin = new Thickness(20, 0);
				tapGestureRecognizer.Tapped += (s, e) => { ConnectPraisecharts(); };
				frame.GestureRecognizers.Add(tapGestureRecognizer);
				mainStack.Children.Add(frame);
			}

			// present the ready to practice header if any owned song can be downloaded
			if (ownedItems.Any(song => song.products.Exists(product => product.permissions.can_download))) {
				mainStack.Children.Add(new Frame { BorderColor = Color.Black,
					Margin = new Thickness(5, 10, 5, 10),
					Content = new CustomLabelMedium() { TextColor = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
						FontSize = UIHelper.FontSizeScaleConverter(15), Text = "Ready to Practice" }});
			}
			// add all songs owned first that can_download is true
			var alreadyOwned = new List<int>();
			foreach (var song in ownedItems) {
				if (song.products.Exists(product => product.permissions.can_download)) {
					alreadyOwned.Add(song.id);
					mainStack.Children.Add(SongStack(song));
				}
			}

			// present the compatible songs header if there are any public songs
			if (publicItems.Count > 0) {
				mainStack.Children.Add(new Frame {
					BorderColor = Color.Black,
					Margin = new Thickness(5, 10, 5, 10),
					Content = new CustomLabelMedium() { TextColor = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
						FontSize = UIHelper.FontSizeScaleConverter(15), Text = "Compatible Songs on PraiseCharts" }});
			}
			// add all the remaining songs
			foreach (var song in publicItems) {
				if (!alreadyOwned.Contains(song.id)) {
					mainStack.Children.Add(SongStack(song));
				}
			}

			// Same placement as in the disconnected branch, here with the full song list.
			stackScrollView.Content = mainStack;

			navbar.Children.Add(stackScrollView, 0, 3, 3, 4);
			navbar.Children.Add(stacklayoutBurgerMenu, 1, 3, 0, 1);
			navbar.Children.Add(tapBox, 1, 3, 0, 1);
			ContentWrapper.Children.Add(navbar);
		}

		/// <summary>
		/// Builds one bordered cell with album art, title and artist names. readyToPractice only
		/// changes the opacity, and every caller here uses the default. A tap opens the song page
		/// if any product can be downloaded, and otherwise starts a purchase.
		/// </summary>
		StackLayout SongStack(PraisechartsItem song, bool readyToPractice = true) {
			var songTitle = new CustomLabelMedium {
				TextColor = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
				VerticalOptions   = LayoutOptions.CenterAndExpand,
				LineBreakMode     = LineBreakMode.TailTruncation,
				FontSize          = UIHelper.FontSizeScaleConverter(14),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text              = song.details.title
			};

			var songArtists = new CustomLabelMedium {
				TextColor = Color.Gray,
				VerticalOptions   = LayoutOptions.CenterAndExpand,
				LineBreakMode     = LineBreakMode.TailTruncation,
				FontSize          = UIHelper.FontSizeScaleConverter(12),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text              = song.details.artists.names
			};

			var leftStack = new StackLayout {
				Spacing = 1,
				Orientation = StackOrientation.Vertical,
				Children = { songTitle, songArtists }
			};

			var StackAlbumLeft = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0,
				Padding           = 0,
				VerticalOptions   = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Opacity           = (readyToPractice ? 1 : 0.5),
				Children          = {
					new Image {
						HorizontalOptions = LayoutOptions.Start,
						Margin        = new Thickness(7, 0, 5, 0),
						Source        = song.details?.album?.images?.md?.url?.Replace("s://","://") ?? SongListImages.ImageNotFound.DescriptionAttribute<SongListImages>()
					},
					leftStack
				}};

			// A zero-size spacer on the right end of the row.
			var StackChevronRight = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0,
				HeightRequest     = UIHelper.ConvertPxToDip(0),
				WidthRequest      = UIHelper.ConvertPxToDip(0),
				Padding           = 0,
				VerticalOptions   = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.End, };

			// Uses the same downloadable test as the section split in ConstructNavBar, so every
			// cell in the first section opens the song page.
			if (song.products.Exists(product => product.permissions.can_download)) {
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += (s, e) => { gotoPraisechartsSongPage(s, e, song); };
				StackAlbumLeft.GestureRecognizers.Add(tapGestureRecognizer);
			} else {
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += (s, e) => { purchaseSong(s, e, song); };
				StackAlbumLeft.GestureRecognizers.Add(tapGestureRecognizer);
			}
			var mediaSongStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 0, 0),
				Children = {
					StackAlbumLeft,
					StackChevronRight
				}};

			var songCellBackgroundStack = new StackLayout { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 0, 0),
				Children = {
					mediaSongStack,
				}};

			// The frame's border color comes from the description of SongStateColors.Opened.
			var SongCellBorderFrame = new Frame {
				HasShadow = false,
				Padding = new Thickness(0, 5, 0, 5),
				Margin = new Thickness(5, 0, 5, 5),
				WidthRequest      = UIHelper.ConvertPxToDip(560),
				CornerRadius      = (float)(UIHelper.ConvertPxToDip(10)),
				BorderColor       = Color.FromHex(SongStateColors.Opened.DescriptionAttribute<SongStateColors>()),
				VerticalOptions   = LayoutOptions.Start,
				Content = songCellBackgroundStack
			};

			return new StackLayout {
				Children = { SongCellBorderFrame }
			};
		}

		/// <summary>
		/// Adds the share footer below the header grid in ContentWrapper. It is added only for the
		/// user's own account and only when at least one owned item exists.
		/// </summary>
		void ConstructFooter() {
			if (ownedItems == null || ownedItems.Count == 0) {
				return;
			}
			if (sharedFromEmail != null) {
				return;
			}
			// Uses a smaller label font on Android.
			int fontSize = Device.RuntimePlatform == Device.Android ? 13 : 15;

			var shareStack = new StackLayout {
				Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = {
					new Image { Source = SongListImages.MidiFileIconPrimaryWhite.DescriptionAttribute<SongListImages>(),
						            HeightRequest     = UIHelper.ConvertPxToDip(40),
						            WidthRequest      = UIHelper.ConvertPxToDip(40),
						            HorizontalOptions = LayoutOptions.CenterAndExpand },
					new CustomLabelMedium
					{
						Text                = "Share your PraiseCharts Songs",
						TextColor           = Color.White,
						FontSize            = UIHelper.FontSizeScaleConverter(fontSize),
						VerticalOptions     = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions   = LayoutOptions.Start, }}
			};
			// The tap runs a command that opens the web address through the system launcher.
			shareStack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => {
				await Launcher.OpenAsync("https://my.evsarix.com/");
			})});

			var footerStack = new Grid {
				VerticalOptions   = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			    RowSpacing        = 0,
			    Margin     = new Thickness(0),
			    Padding           = new Thickness(0, 0, 0, (Device.RuntimePlatform == Device.iOS ? 10 : 0)),
			    BackgroundColor   = Color.FromHex(HarmonyStandards.PrimaryWhite.DescriptionAttribute<HarmonyStandards>()),
				RowDefinitions    = {
				    new RowDefinition { Height   = UIHelper.ConvertPxToDip(20)  },
				    new RowDefinition { Height   = UIHelper.ConvertPxToDip(100) },
				    new RowDefinition { Height   = UIHelper.ConvertPxToDip(20)  },
				},
				ColumnDefinitions = {
				        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
				        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) },
				        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) }
				}
			};

			footerStack.Children.Add(shareStack, 1, 1);

			ContentWrapper.Children.Add(footerStack);
		}

		/// <summary>
		/// The popup push is awaited, so the flag stays set while the push runs and further taps
		/// are ignored during that time.
		/// </summary>
		private async void OnProfileTapped(object sender, EventArgs e) {
			if (isRunning) {
				return;
			}
			isRunning = true;

			var navigationPage = new HomePagePopup();
			await Navigation.PushPopupAsync(navigationPage);
			isRunning = false;
		}

		/// <summary>
		/// On success isRunning stays set until a later DoOnAppearing clears it, so repeated taps
		/// cannot push the login page twice.
		/// </summary>
		private void LoginTapped(object sender, EventArgs e) {
			if (isRunning) {
				return;
			}
			isRunning = true;
			try {
				App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>();
			} catch (Exception ex) {
				Crashes.TrackError(ex);
				isRunning = false;
			}
		}

		/// <summary>
		/// PopAsync is not awaited, so the catch only sees exceptions thrown while the call starts.
		/// Otherwise isNavigating stays set until the next reload.
		/// </summary>
		public void OnBackTapped(object sender, EventArgs e) {
			if (isNavigating) {
				return;
			}
			try {
				isNavigating = true;
				Application.Current.MainPage.Navigation.PopAsync();
			} catch (Exception ex) {
				isNavigating = false;
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Returning true consumes the hardware back button, so the page is left only through
		/// OnBackTapped.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			return true;
		}

		/// <summary>
		/// Passes the song and the sharing email in a DTO to the song page's constructor.
		/// </summary>
		void gotoPraisechartsSongPage(object sender, EventArgs e, PraisechartsItem item) {
			App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<PraisechartsSongPage, PraisechartsSongDTO>(
				new PraisechartsSongDTO {
					Item = item,
					SharedFromEmail = sharedFromEmail
				});
		}

		/// <summary>
		/// Builds the buy URL with a form-encoded query: sku comes from the first product, and
		/// return_url depends on the platform. For sku "ABC" the query starts with
		/// "sku=ABC&amp;return_url=" followed by the encoded address. An item with no products
		/// throws on products[0]. .Result blocks until the encoded string is read.
		/// </summary>
		async void purchaseSong(object sender, EventArgs e, PraisechartsItem item) {
			string Url = new UriBuilder("https://www.praisecharts.com/buynow") {
				Query = new FormUrlEncodedContent(new Dictionary<string, string>() {
					{ "sku", item.products[0].sku },
					{ "return_url", Device.RuntimePlatform == Device.Android? "https://evsarixapp.page.link/DefaultPage": "https://my.evsarix.com//Praisecharts/PurchaseSuccess" },
				}).ReadAsStringAsync().Result,
			}.ToString();

			await Browser.OpenAsync(Url, new BrowserLaunchOptions {
				LaunchMode = BrowserLaunchMode.SystemPreferred,
				TitleMode  = BrowserTitleMode.Show,
			});
		}

		/// <summary>
		/// Runs synchronously. The constructor calls it on the UI thread; DoOnAppearing calls it on
		/// a thread-pool task.
		/// </summary>
		public void GetPraisechartsSongs() {
			PraisechartsSongsViewModel viewModel = new SongList().GetPraisechartsSongs(sharedFromEmail);
			IsConnected         = viewModel.IsConnected;
			publicItems         = viewModel.PraisechartsPublicItems ?? new List<PraisechartsItem>();
			ownedItems          = viewModel.PraisechartsOwnedItems  ?? new List<PraisechartsItem>();
		}

		/// <summary>
		/// Starts opening the OAuth address in the system browser without awaiting it. It then sets
		/// the session user's PraisechartsOauthToken to the marker string "isConnecting".
		/// </summary>
		public void ConnectPraisecharts() {
			AccountModel model = new Account().ConnectPraisecharts();
			Browser.OpenAsync(model.Oauth_Url, new BrowserLaunchOptions {
				LaunchMode = BrowserLaunchMode.SystemPreferred,
				TitleMode = BrowserTitleMode.Show,
			});

			SessionUser user = SessionHandler.Use<SessionUser>();
			user.PraisechartsOauthToken = "isConnecting";
		}

		/// <summary>
		/// Adds top padding per platform. Other platforms keep the padding set in XAML.
		/// </summary>
		public void DevicePaddingCheck() {
			switch (Device.RuntimePlatform) {
			// Padding for the iPhone
			case Device.iOS:
				ContentWrapper.Padding = new Thickness(0, 60, 0, 0);
				break;
			// Padding for the Android
			case Device.Android:
				ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
				break;
			}
		}

		/// <summary>
		/// Every appearance after the first rebuilds the page, for example after returning from the
		/// browser or the song page.
		/// </summary>
		protected override void OnAppearing() {
			base.OnAppearing();
			if (firstLoad) {
				firstLoad = false;
				return;
			}
			DoOnAppearing();
		}

		/// <summary>
		/// Fetches the data off the UI thread and posts the rebuild to the main thread. Clear
		/// removes the old grid and footer; without it they would stack. The flags are cleared
		/// right after posting, which can be before the rebuild runs.
		/// </summary>
		public void DoOnAppearing() {
			TempoLoader loadPage = new TempoLoader(true, "Checking with PraiseCharts");
			ExecuteWhileTempoLoader(() =>
			{
				GetPraisechartsSongs();
				Device.BeginInvokeOnMainThread(() => {
					// Also removes the previous footer, because ConstructFooter adds it to the
					// same container.
					ContentWrapper.Children.Clear();
					ConstructNavBar();
					ConstructFooter();
				});
				isRunning   = false;
				isNavigating = false;
			}, loadPage);
		}

		/// <summary>
		/// Posts the loader popup to the main thread, then runs the job on the thread pool.
		/// ContinueWith runs whether or not the job faults: it removes the popup and clears
		/// isRunning on the main thread. Exceptions thrown inside the job are not rethrown here,
		/// and the outer catch only covers scheduling.
		/// </summary>
		public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage) {
			try {
				Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage); });

				Task.Run(job).ContinueWith(e => {
					Device.BeginInvokeOnMainThread(() => {
						try {
							isRunning = false;
							// Removal runs after the push posted earlier, because both go through
							// the main-thread queue in order.
							Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
						} catch (Exception ex) {
							Crashes.TrackError(ex);
						}
					});
				});
			} catch (Exception e) {
				Crashes.TrackError(e);
			}
		}
	}
}
