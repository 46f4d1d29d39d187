/*
 * Builds, in code, the welcome screen for the vocal-part wizard: a navbar with back controls, a
 * content grid with a heading and description, and a footer button. The constructor reads the
 * session user, decides whether that user created the song's book, and then builds the navbar,
 * content and footer in that order; the content step depends on the two flags set first. Tapping
 * the footer fetches the song's automap questions behind a loading screen. When they reduce to one
 * staff with the single harmony 1, the page sends the answer itself and moves to calibration or
 * practice. Otherwise it stores the questions in a new wizard session on the song and opens the
 * question wizard; both paths then remove this page.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Sheetmusic;
using EvsaRix.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models;
using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using HarmonyChoice = EvsaRix.Models.SongLibrary.HarmonyChoice;

namespace EvsaRix.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WizardWelcomePage : ContentPage
	{
        CustomLabelMedium lblHeading;
        Frame btnFrame;
        CustomLabelMedium btnText;
        /// <summary>
        /// Both flags are filled in by the constructor and must be set before ConstructContentView
        /// runs, because together they decide whether the director note is added.
        /// </summary>
        private bool isDirector;
        private bool isSongBookOwner;
        /// <summary>
        /// A single recognizer shared for the page's lifetime: the constructor attaches HandleTap,
        /// and ConstructFooter attaches it to the whole footer grid, so a tap anywhere in that row
        /// starts the flow, not just a tap on the button frame.
        /// </summary>
        TapGestureRecognizer nextClicked = new TapGestureRecognizer();
		Song mySong;

		public WizardWelcomePage (Song selectedSong)
		{
			// The system navigation bar is hidden because ConstructNavbar draws the page's own
			// back controls.
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent ();
            // The handler is wired before ConstructFooter hands the recognizer to the footer grid,
            // so the button is live as soon as it appears.
            nextClicked.Tapped += HandleTap;
			mySong = selectedSong;
            MainContainer.Padding = new Thickness(0, 0, 0, 0);
            MainContainer.Margin = new Thickness(0, 0, 0, 0);
            isDirector = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;
            // The platform is compared as a plain string; iOS gets a 30-unit top margin on the
            // scroll container and every other platform gets 20.
            if (Device.RuntimePlatform == "iOS")
            {
                ContainerScroll.Margin = new Thickness(0, 30, 0, 0);
                ContainerScroll.Padding = new Thickness(0, 0, 0, -00);
            }
            else
            {
                ContainerScroll.Margin = new Thickness(0, 20, 0, 0);
                ContainerScroll.Padding = new Thickness(0, 0, 0, 0);
            }

            // The ownership lookup is guarded so that any exception, including one from a missing
            // song or song book, leaves isSongBookOwner false and is reported to App Center
            // Crashes instead of stopping the page.
            try
            {
                SelectedSongBookViewModel songBookViewModel = new SongBook().GetSongBookBySongBookID(mySong.SongBookID);
                // Ownership needs a non-null view model, a non-null SongBook, and a CreatedByID
                // equal to the session user's UserId; failing any of these leaves the flag at its
                // default of false.
                if (songBookViewModel != null &&
                    songBookViewModel.SongBook != null &&
                    songBookViewModel.SongBook.CreatedByID == SessionHandler.Use<SessionUser>().UserId
                )
                {
                    isSongBookOwner = true;
                }
            }
            catch (Exception e)
            {
                isSongBookOwner = false;
                Crashes.TrackError(e);
            }

			// Order matters: the navbar is added to MainContainer before the content grid, so it
			// sits above it, and the content step reads the flags computed above. The footer is
			// added to OuterContainer instead.
			ConstructNavbar ();
			ConstructContentView ();
			ConstructFooter ();
        }

        void ConstructNavbar()
        {
            var navbar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                Margin = new Thickness(0,0,0,0)
            };

            // Pixel sizes go through ConvertPxToDip, so the 80 and 30 px rows become
            // device-independent heights. Only row 0 holds controls; row 1 is empty space below
            // them.
            navbar.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(80) });
            navbar.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(30)});


            // The 1:8:1 star columns give the back controls a tenth of the width on the left.
            navbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            navbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            
            // A transparent 60 px box with negative margins reaches past its cell and gives a
            // larger target than the 30 px chevron. It carries the same back command as the image.
            var backTapSpot = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent,
            };
            backTapSpot.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnBackButtonPressed())
            });

            var back = new Image
            {
                Source = (UniversalImages.ChevronBack).DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            back.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnBackButtonPressed())
            });

            // The box is added before the chevron in the same cell, so the chevron is drawn on top
            // of it.
            navbar.Children.Add(backTapSpot, 0, 0);
            navbar.Children.Add(back, 0, 0);
            
            
            MainContainer.Children.Add(navbar);
        }

        void ConstructContentView()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,

            };
            grid.Padding = new Thickness(0, 0, 0, 0);
            // Only rows 0, 2, 4 and 6 get children. The auto-height rows 5 and 6 have no height of
            // their own, so when the director note is left out they collapse to nothing.
            grid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(180) }); //logo
            grid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(50)}); //spacer
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); //text
            grid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(25) }); //spacer
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); //content
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); //spacer
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); //text
            grid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(50) }); //spacer

            // The 10:80:10 star columns keep the logo, heading and cards in a centred band 80
            // percent wide.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            Image logo = new Image
            {
                Source = (WizardImages.CreateVocalPartImageOne).DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0,0,0,0)
            };


            lblHeading = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Create your vocal part",
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(17),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0)
            };
            var description = new StackLayout()
            {
                Children =
                {
                    new CustomLabelMedium
                    {
                        // The paired Environment.NewLine values put a blank line between the three
                        // sentences.
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "To isolate your vocal part and get feedback as you practice, we need to identify your vocal line. " + System.Environment.NewLine + System.Environment.NewLine + "We'll do so by asking questions about the music you added." + System.Environment.NewLine + System.Environment.NewLine + "Make sure your sheet music is in front of you, and let's get started!",
                        TextColor = Color.Black,
                        FontSize = UIHelper.FontSizeScaleConverter(14),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0)
                    }
                },
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            var explanationCard = new Frame()
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = description
            };

            grid.Children.Add(logo, 1, 0);
            grid.Children.Add(lblHeading, 1, 2);
            grid.Children.Add(explanationCard, 1, 4);

            // The note appears only for a director subscriber who also created the song's book.
            // Either condition alone leaves row 6 empty.
            if(isDirector && isSongBookOwner)
            {
                // The 50-unit top margin provides the gap above the card, because row 5 has auto
                // height and no content.
                var directorCard = new Frame()
                {
                    Margin = new Thickness(0,50,0,0),
                    BorderColor = Color.FromHex((HarmonyStandards.Blue).DescriptionAttribute()),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 5,
                    HasShadow = false
                };
                
                var directorCardContent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Image
                        {
                        Source = (AddSongProcess.LetterGBubble).DescriptionAttribute(),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(90),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.Transparent,
                        Margin = new Thickness(0,0,0,0)
                    },
                    new CustomLabelMedium
                    {
                        Text = "Note: As a Director, your vocal part is your own. If and when you decide to share your music, your members are required to create their own vocal part.",
                        TextColor = Color.FromHex((HarmonyStandards.White).DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(14),
                        HorizontalTextAlignment = TextAlignment.Center,
                    }
                    }
                };

                directorCard.Content = directorCardContent;

                grid.Children.Add(directorCard, 1, 6);
            }


            MainContainer.Children.Add(grid);
        }

		void ConstructFooter ()
		{
			// The footer row is 140 px tall on a white background. Its bottom margin of -1 pulls
			// it one unit past its container's bottom edge.
			var grid = new Grid
             {
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.End,
                 BackgroundColor = Color.FromHex((HarmonyStandards.White).DescriptionAttribute()),
                 Margin = new Thickness(0, 0, 0, -1),
             };
			grid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(140) });
			// The recognizer sits on the grid, not on btnFrame, so the whole 140 px row responds
			// to taps.
			grid.GestureRecognizers.Add(nextClicked);

			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			StackLayout btnContent = new StackLayout
            {
			    Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

			// The frame is a fixed 560 by 90 px white box centred vertically in the footer row. It
			// holds the label and chevron side by side.
			btnFrame = new Frame
			{
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex((HarmonyStandards.White).DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false
            };

			btnText = new CustomLabelMedium
            {
                Text = "Create my part",
                TextColor = Color.FromHex((HarmonyStandards.LightBlue).DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0)
            };

			// A 10-unit left margin separates the chevron from the label, and the -4 bottom margin
			// nudges it relative to the text.
			Image arrow = new Image
			{
				Source = (UniversalImages.ChevronForward).DescriptionAttribute(),
				HeightRequest = UIHelper.ConvertPxToDip(30),
				WidthRequest = UIHelper.ConvertPxToDip(30),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
				Margin = new Thickness(10, 0, 0, -4)
			};
			btnContent.Children.Add(btnText);
			btnContent.Children.Add(arrow);
			btnFrame.Content = btnContent;

			grid.Children.Add(btnFrame, 1, 0);
            OuterContainer.Children.Add(grid);
		}

		void HandleTap(object sender, EventArgs e)
		{
			// One SongList instance is used both to fetch questions and, on the shortcut path, to
			// send the answer.
			SongList bll = new SongList();

			// Starting with an empty list means the follow-up delegate never sees null. If the
			// list is still empty when it runs, the count check fails and the wizard path is
			// taken.
			List<AutomapQuestions> questions = new List<AutomapQuestions>();
			// The first delegate fills questions and the second reads it through the same captured
			// variable. This relies on ExecuteWhileLoadingThen running the second delegate only
			// after the first.
			App.CurrentEvsaRix.ExecuteWhileLoadingThen(() => {
				// Each question is rebuilt keeping only each staff's Harmonies; nothing else from
				// the fetched questions is carried over.
				questions = bll.GetAutoMapQuestions(mySong.ID).Questions.Select(q => new AutomapQuestions
				{
					Staves = q.Staves.Select(f => new Sheetmusic.Staff
					{
						Harmonies = f.Harmonies
					}).ToList()
				}).ToList();

			},() => {
				// Each && short-circuits, so every FirstOrDefault is dereferenced only after the
				// count before it proved an element exists. For example,
				// [{Staves=[{Harmonies=[1]}]}] takes the shortcut, while Harmonies=[2] or two
				// staves go to the wizard.
				if (questions.Count() == 1 &&
					questions.FirstOrDefault().Staves.Count() == 1 &&
					questions.FirstOrDefault().Staves.FirstOrDefault().Harmonies.Count() == 1 &&
					questions.FirstOrDefault().Staves.FirstOrDefault().Harmonies.FirstOrDefault() == 1
				)
				{
					// The answer the wizard would otherwise collect: staff 1 of 1, with harmony
					// choice 1 assigned to part 1.
					var answer = new AutoMapAnswer
					{
						Harmonies = new List<HarmonyChoice>{new HarmonyChoice{
							Choice = 1,
							Part = 1
						}},
						StaffChoice = 1,
						StaffCount = 1
					};

					bool IsIndeterminate = true;
					string message = "We're creating your vocal part now... " + System.Environment.NewLine + " " + System.Environment.NewLine + " Hang tight. This could take a few moments.";

					// The loader is built here so the job below can change its text.
					// ExecuteWhileTempoLoader shows it and removes it once the job ends.
					TempoLoader loadingPage = new TempoLoader(IsIndeterminate, message, null);
					ExecuteWhileTempoLoader(() => {
						// This job runs on a thread-pool thread, so the send, the record-delay
						// check and the navigation calls below all happen off the UI thread.
						bll.SendAutoMapAnswers(mySong.ID, new AutoMapAnswersDTO{Answers = new List<AutoMapAnswer>{answer}}, 0);
						// A record delay of 0 sends the user to calibration with the song first.
						// Any other value skips calibration and goes straight to practice.
						if(CommsManager.GetRecordDelay() == 0) 
						{
							App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(mySong);
							App.CurrentEvsaRix.RemovePageSafe(this);

						} else {
							// The text is changed while the popup is still showing, just before
							// the practice screen is pushed.
							loadingPage.UpdateText("We're setting up your rehearsal space... " + System.Environment.NewLine + " " + System.Environment.NewLine + " Hang tight. This could take a few moments.");
						    App.CurrentEvsaRix.PushToPracticeSafe(mySong);          
						    App.CurrentEvsaRix.RemovePageSafe(this);

						}
					}, loadingPage);

				}
				else
				{
					// The song carries the questions and an empty answers list into NewWizardPage,
					// which receives it through its constructor.
					App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() => {
					mySong.WizzardSession = new WizzardSession
					{
						AutomapQuestions = questions,
						AutomapAnswers = new List<AutomapAnswers>()
					};
					App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<NewWizardPage, Song>(mySong);
					App.CurrentEvsaRix.RemovePageSafe(this);
					});
				}
			});
		}
        /// <summary>
        /// The page removes itself and returns true, so the platform does not pop another page; the
        /// tap spots in the navbar call this method directly, so they follow the same path as the
        /// hardware back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            App.CurrentEvsaRix.RemovePageSafe(this);
            return true;
        }

        /// <summary>
        /// Shows the loader popup on the main thread, runs the job on the thread pool, and removes
        /// the popup on the main thread after the job finishes. The method returns at once and
        /// gives the caller no task to await. The outer try only catches exceptions thrown while
        /// scheduling this work.
        /// </summary>
        public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
        {
            try
            {
                Device.BeginInvokeOnMainThread(
                            () => Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage));
                // ContinueWith runs whether the job succeeded or faulted. So the popup is removed
                // in both cases, and a fault is reported to Crashes, not rethrown.
                Task.Run(job).ContinueWith((e) =>
                {
                    if (e.IsFaulted)
                    {
                        Crashes.TrackError(e.Exception);
                    }
                    Device.BeginInvokeOnMainThread(
                                () =>
                                {
                                    try
                                    {
                                        // RemovePopupPageAsync is not awaited, so this try only
                                        // catches an exception thrown before the call returns its
                                        // task.
                                        Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
                                    }
                                    catch (Exception exc)
                                    {
                                        Crashes.TrackError(exc);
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
}
