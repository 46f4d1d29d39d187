/*
 * Builds an intro screen that offers either creating an account or linking an existing
 * PraiseCharts account, depending on the session's GetStarted flag. The constructor appends three
 * sections to MainContainer in order: a navbar grid with a back arrow and two logos, a body grid
 * with text and the chosen button, and a footer image. The connect button opens an OAuth URL in
 * the system browser, marks the session and sets a flag. When the page reappears, OnAppearing sees
 * that flag and, under a loading popup, pushes the songbook page and removes this one. Back
 * navigation is guarded by isNavigating, which is reset on every appearance.
 */
using System;
using System.Threading.Tasks;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvsaRix.App
{


    public partial class PraisechartsIntroPage : ContentPage
    {
        const Boolean NIGHTMODE = true;
		/// <summary>
		/// Blocks repeated back taps. It is set before PopAsync and cleared only on a synchronous
		/// failure or in OnAppearing.
		/// </summary>
		private bool isNavigating;
        /// <summary>
        /// Set only by the connect tap. OnAppearing reads it to detect the return from the browser
        /// flow.
        /// </summary>
        private bool isConnectingInBrowser;
        private void lblBackTapped(object sender, EventArgs e)
        {
            if (isNavigating)
                return;

            try
            {
                isNavigating = true;
                // PopAsync is not awaited, so the catch below only sees exceptions thrown before
                // the returned task starts.
                Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception e1)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e1);
                isNavigating = false;
            }
        }



        public PraisechartsIntroPage()
        {
            InitializeComponent();
			// The system bar is hidden, so the arrow built in ConstructNavbar is the only
			// on-screen way back.
			NavigationPage.SetHasNavigationBar(this, false);
			// Padding is applied first. The three Construct calls then stack their sections in
			// MainContainer in call order: navbar on top, then body, then footer.
			DevicePaddingCheck();
			ConstructNavbar();
            ConstructBody();
            ConstructFooter();
        }

		public void DevicePaddingCheck()
		{
			// iOS gets 50 top and 10 bottom, Android gets 20 top, and any other platform keeps the
			// padding from XAML.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					MainContainer.Padding = new Thickness(0, 50, 0, 10);
					break;
				case Device.Android:
					MainContainer.Padding = new Thickness(0, 20, 0, 0);
					break;
				default:
					break;
			}
		}

        void ConstructNavbar()
        {

			// Row 0 (30px) holds the back arrow and rows 1 and 2 (150px each) hold the logos. The
			// 10/80/10 star columns give the middle column 80% of the width.
			Grid grid = new Grid()
            {
				RowDefinitions = { new RowDefinition() { Height = UIHelper.ConvertPxToDip(30) }, new RowDefinition() { Height = UIHelper.ConvertPxToDip(150) }, new RowDefinition() { Height = UIHelper.ConvertPxToDip(150) } },
                ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) } },
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

			//Back Button
			var tap5 = new TapGestureRecognizer();
			tap5.Tapped += lblBackTapped;

			// This invisible 60x60 box uses negative margins to widen the tap area around the
			// arrow in cell (0,0). It shares tap5 with the arrow, so tapping either one goes back.
			BoxView back = new BoxView
			{
				HeightRequest = UIHelper.ConvertPxToDip(60),
				WidthRequest = UIHelper.ConvertPxToDip(60),
				Margin = new Thickness(0, -40, -40, -40),
				BackgroundColor = Color.Transparent,
				GestureRecognizers = { tap5 }
			};

			grid.Children.Add(back, 0, 0);

			Image arrowBack = new Image()
            {
				Source = UniversalImages.BackArrow.DescriptionAttribute<UniversalImages>(),
				HeightRequest = UIHelper.ConvertPxToDip(30),
				WidthRequest = UIHelper.ConvertPxToDip(30),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				GestureRecognizers = { tap5 }
			};

			grid.Children.Add(arrowBack, 0, 0);



			Image pcLabel = new Image()
			{
				Source = PraisechartsPageImages.Logo.DescriptionAttribute<PraisechartsPageImages>(),
				WidthRequest = UIHelper.ConvertPxToDip(400),
				HorizontalOptions = LayoutOptions.Center,
			};
			// The Add(view, left, right, top, bottom) overload spans columns 0 to 2 in row 1. The
			// next logo uses row 2 the same way.
			grid.Children.Add(pcLabel, 0, 3, 1, 2);

			Image hhLabel = new Image()
			{
				Source = PraisechartsPageImages.HHLogo.DescriptionAttribute<PraisechartsPageImages>(),
				WidthRequest = UIHelper.ConvertPxToDip(500),
                HorizontalOptions = LayoutOptions.Center
			};
			grid.Children.Add(hhLabel, 0, 3, 2, 3);

			MainContainer.Children.Add(grid);
        }

        void ConstructBody()
        {

            Grid grid = new Grid()
            {
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = Color.Transparent,
				RowDefinitions = { new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) } },
                ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) } },
            };

            MainContainer.Children.Add(grid);

			// GetStarted picks which of the two buttons is shown and whether the log-in row is
			// shown. Both buttons are built either way, but only one is added.
			Boolean getStarted = SessionHandler.Use<SessionUser>().GetStarted;
            var button = Widgets.HHButton("Create a EvsaRix Account", null, 13);

            var tapGestureRecognizer1 = new TapGestureRecognizer();
            tapGestureRecognizer1.Tapped += (s, e) =>
            {
                // Registration opens with SkipSubscriptionPage set to true.
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<Registration, RegisterViewModel>(new RegisterViewModel
                {
                    SkipSubscriptionPage = true
                });
            };
            button.GestureRecognizers.Add(tapGestureRecognizer1);


            var button2 = Widgets.HHButton("Connect your PraiseCharts account", null, 13);

            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += (s, e) =>
            {
                var accountBLL = new Account();
                // ConnectPraisecharts runs synchronously inside the tap handler, and its Oauth_Url
                // is the address opened below.
                var result = accountBLL.ConnectPraisecharts();

                // OpenAsync is not awaited, so the session marker and flag are set while the
                // browser is still opening.
                Browser.OpenAsync(result.Oauth_Url, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show
                });

                // Stores the literal marker "isConnecting" in the session's
                // PraisechartsOauthToken.
                SessionHandler.Use<SessionUser>().PraisechartsOauthToken = "isConnecting";


                isConnectingInBrowser = true;
            };
            button2.GestureRecognizers.Add(tapGestureRecognizer2);


			// The same recognizer is attached to the LOG IN label and to the whole accountLink
			// row, so a tap anywhere on the row opens LogInPage.
			TapGestureRecognizer tapLogIn = new TapGestureRecognizer();
			tapLogIn.Tapped += (s, e) =>
			{
				App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>();
			};
			StackLayout logInSp = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 0, 0, 0),
				Children = { new CustomLabelMedium
					{
						FormattedText = new FormattedString {
							Spans = {
								new Span {
									Text = "LOG IN", FontFamily = HarmonyFontStandards.WigglyText.DescriptionAttribute<HarmonyFontStandards>(),
									TextDecorations = TextDecorations.Underline,
									FontAttributes = FontAttributes.Bold,
									TextColor = Color.White,
									FontSize = UIHelper.FontSizeScaleConverter(Int32.Parse(HarmonyFontStandards.PrimarySize.DescriptionAttribute())),
								}
							}},
						HorizontalOptions = LayoutOptions.EndAndExpand,
						Margin = new Thickness(0, 0, 0, 0),
						VerticalOptions = LayoutOptions.EndAndExpand,
                        GestureRecognizers = { tapLogIn }
                    }
				}
			};

			StackLayout alreadyHaveAccountSp = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
			};

            alreadyHaveAccountSp.Children.Add(new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.White,
                Text = "Already have an account?",
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(Int32.Parse(HarmonyFontStandards.PrimarySize.DescriptionAttribute()))
            });


            StackLayout accountLink = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { alreadyHaveAccountSp, logInSp },
				GestureRecognizers = { tapLogIn }
            };

			// When GetStarted is false, the row is swapped for an empty StackLayout, so the add
			// below still has a child but nothing is shown.
			if (!getStarted)
				accountLink = new StackLayout();


			StackLayout buttonSp = new StackLayout();
            buttonSp.Children.Add(new CustomLabelMedium
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "EvsaRix has partnered with PraiseCharts to create a digital rehearsal experience for their extensive catalog of sheet music and multitracks.",
                Padding = new Thickness(0, 10, 0, 20)
            });

            buttonSp.Children.Add(getStarted ? button : button2);

			buttonSp.Children.Add(accountLink);



            buttonSp.Children.Add(new CustomLabelMedium
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                FontSize = UIHelper.FontSizeScaleConverter(11),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Add compatible EvsaRix files to your current Praisecharts song collection, and let's get singing!",
                Padding = new Thickness(0, 15, 0, 5)
            });

            // Placed in column 1, row 0, which is the middle 80% column.
            grid.Children.Add(buttonSp, 1, 0);

        }

       
        void ConstructFooter()
        {
            StackLayout footer = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = 0,
				Padding = 0,
				Children = {new Image
					{
						// The footer image is referenced by file name, unlike the other images,
						// which come from enum description attributes.
						Source = "PC_phone.png",
						VerticalOptions = LayoutOptions.End,
						HorizontalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent
					}
				}
			};

			MainContainer.Children.Add(footer);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the back-tap guard so the arrow works again after the user returns to this
            // page.
            isNavigating = false;

            if (isConnectingInBrowser)
            {
                var loading = new TempoLoader(true, "Checking with PraiseCharts");

                // The flag is cleared inside the job. If the navigation calls throw first, the
                // flag stays true and the next appearance runs this block again.
                ExecuteWhileTempoLoader(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafe<PraisechartsSongbook>();
                    App.CurrentEvsaRix.RemovePageSafe(this);
                    isConnectingInBrowser = false;
                }, loading);

            }
        }

        /// <summary>
        /// Returning true consumes the Android hardware back press, so only the on-screen arrow
        /// leaves this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }




        /// <summary>
        /// Shows the popup on the main thread, runs the job on a thread-pool task, then removes the
        /// popup on the main thread once that task ends. The method returns right after scheduling
        /// and does not wait for the job to finish.
        /// </summary>
        public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage);
                });

                // ContinueWith without options runs whether the job completes or faults. A fault
                // from the job stays in the task e, which is not inspected here.
                Task.Run(job).ContinueWith(e =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The removal is not awaited, so the catch only records exceptions
                            // thrown synchronously.
                            Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
                        }
                        catch (Exception err)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
                        }

                    });
                });
            }
            catch (Exception e)
            {
                // Only failures raised while scheduling the popup or the task reach this catch.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
    }
}
