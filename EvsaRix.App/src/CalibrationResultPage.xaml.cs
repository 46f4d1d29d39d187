/*
 * Shows the outcome of a calibration run and sends the user on from there. Each constructor stores
 * the measured delay and the success flag. It may also store a Song or a SongScreenDTO, and the
 * handlers use that choice to pick their next page: a Song leads to practice, a SongScreenDTO
 * reloads the song page, and neither pops back. The success or error layout is chosen once, at
 * construction. The isNavigating flag makes each tap handler start at most one navigation, and
 * ExecuteWhileTempoLoader runs slow work behind a popup loader.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvsaRix.App.CustomControls;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.LocalDB;
using EvsaRix.Models.Session;
using ObsaVia.DTO.Device;
using Rg.Plugins.Popup.Extensions;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Platform.Interfaces.FileHandler;

namespace EvsaRix.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalibrationResultPage : ContentPage
	{
		/// <summary>
		/// Delay passed in by the caller; it is only saved, through CommsManager.SetRecordDelay,
		/// when the result is a success and Next is tapped.
		/// </summary>
		private float __latency;
		private bool __success;
		IFireAnalyticalEvents fireAnalyticalEvents;
		/// <summary>
		/// At most one of hasProperDTO and hasSong is set, because each constructor sets only its
		/// own flag; every handler tests hasSong first, then hasProperDTO, then falls back to the
		/// plain flow.
		/// </summary>
		private bool hasProperDTO = false;
		private SongScreenDTO properDTO;

		private bool hasSong = false;
		private Song dto;

		/// <summary>
		/// Set by the first tap in any handler and cleared only in their catch blocks, so further
		/// taps are ignored while a navigation is under way.
		/// </summary>
		private bool isNavigating;

		public CalibrationResultPage(bool success, float delay)
		{
			fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
			__latency = delay;
			__success = success;
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
			DevicePaddingCheck();

			if (success)
			{
				RenderSuccessButtons();
			}
			else
			{
				RenderErrorButtons();
			}
		}

		/// <summary>
		/// With a Song, a successful Next opens practice for that song, and the other buttons carry
		/// the song into the next calibration page.
		/// </summary>
		public CalibrationResultPage(bool success, float delay, Song song)
		{
			hasSong = true;
			dto = song;
			__latency = delay;
			__success = success;
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
			DevicePaddingCheck();

			if (success)
			{
				RenderSuccessButtons();
			}
			else
			{
				RenderErrorButtons();
			}
		}

		/// <summary>
		/// With a SongScreenDTO, a successful Next reloads the song's MIDI and returns to SongPage
		/// with the updated DTO.
		/// </summary>
		public CalibrationResultPage(bool success, float delay, SongScreenDTO songDTO)
		{
			hasProperDTO = true;
			properDTO = songDTO;
			__latency = delay;
			__success = success;
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			// back button was visible, we hide the back button
			backArrow.IsEnabled = false;
			backArrowImage.IsEnabled = false;
			backArrowImage.IsVisible = false;
			DevicePaddingCheck();
			fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
			if (success)
			{
				RenderSuccessButtons();
			}
			else
			{
				RenderErrorButtons();
			}
		}

		/// <summary>
		/// Runs on each appearance, so fonts and row sizes are worked out again each time; pixel
		/// sizes go through ConvertPxToDip, and the corner radii are cast to int, which drops any
		/// fraction.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			lblResult.FontSize =
				CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);
			btnNext.FontSize =
				CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);
			btnManual.FontSize =
				CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(16);

			StartingRow.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(80);
			ImageRow.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(250);
			btnRowSpacing1.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(100);
			btnRowSpacing2.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(100);
			spacingRow.Height = CustomControls.UIHelper.UIHelper.ConvertPxToDip(120);
			btnNextFrame.CornerRadius = (int) (CustomControls.UIHelper.UIHelper.ConvertPxToDip(10));
			btnManualFrame.CornerRadius = (int) (CustomControls.UIHelper.UIHelper.ConvertPxToDip(10));
			backArrowImage.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(30);
			backArrowImage.WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(30);
		}

		/// <summary>
		/// Both frames are removed, and only the Next frame is added back at column 1, row 2, so
		/// the manual-calibration button is absent after a success; removing first keeps the frame
		/// from being added twice.
		/// </summary>
		private void RenderSuccessButtons()
		{
			footerGrid.Children.Remove(btnNextFrame);
			footerGrid.Children.Remove(btnManualFrame);
			footerGrid.Children.Add(btnNextFrame, 1, 2);
			imgResult.Source = "hh_calibration_success.png";
			imgResult.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(300);
			imgResult.WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(300);
			lblResult.Text = "You're all set!";
			btnNext.Text = "Practice";
			backArrowImage.IsVisible = false;
		}

		/// <summary>
		/// Keeps the XAML footer as laid out, so both buttons stay visible and Next becomes a
		/// retry.
		/// </summary>
		private void RenderErrorButtons()
		{
			imgResult.Source = "hh_calibration_fail.png";
			imgResult.HeightRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(180);
			imgResult.WidthRequest = CustomControls.UIHelper.UIHelper.ConvertPxToDip(180);
			lblResult.Text = "Please make sure you're in a quiet space and try again.";
			btnNext.Text = "Try Again";
		}

		/// <summary>
		/// Only iOS and Android get padding here; any other platform keeps the padding set in XAML.
		/// </summary>
		public void DevicePaddingCheck()
		{
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					ContentWrapper.Padding = new Thickness(0, 50, 0, 10);
					btnManualFrame.Padding = new Thickness(0, 5, 0, 0);
					break;
				case Device.Android:
					ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
					break;
			}
		}

		/// <summary>
		/// Returning true marks the back press as handled, so the system does not pop the page; the
		/// queued lambda then pushes the start page and removes this one, which replaces it in the
		/// stack.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			try
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (hasSong)
					{
						await Navigation.PushAsync(new CalibrationStartPage(dto));
					}
					else if (hasProperDTO)
					{
						await Navigation.PushAsync(new CalibrationStartPage(properDTO));
					}
					else
					{
						await Navigation.PushAsync(new CalibrationStartPage());
					}
					Navigation.RemovePage(this);
				});
				return true;
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
				return false;
			}
		}

		private async void OnNextTapped(object sender, EventArgs e)
		{
			if (isNavigating) return;
			isNavigating = true;
			try
			{
				// A loader is built even when the success path with no song or DTO never shows it.
				bool success = true;
				string msg = "We’re setting up your rehearsal space… " + Environment.NewLine+
							 " "+ Environment.NewLine+ " Hang tight. This could take a few moments.";
				TempoLoader loadingPage = new TempoLoader(success, msg);
				if (__success)
				{
					// we are successful!
					/* Step 4: Save the successful result. */
					CommsManager.SetRecordDelay(__latency);
					if (hasSong)
					{
						ExecuteWhileTempoLoader(() =>
						{

							fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CalibrationSuccess.DescriptionAttribute());

							App.CurrentEvsaRix.PushToPracticeSafe(dto);
							App.CurrentEvsaRix.RemovePageSafe(this);
						}, loadingPage);
					}
					else if (hasProperDTO)
					{
						// On Android this page leaves the stack before the job starts; on other
						// platforms it is left for the pop-back-and-reload call at the end of the
						// job.
						if (Device.RuntimePlatform == Device.Android)
						{
							App.CurrentEvsaRix.RemovePageSafe(this);
						}
						ExecuteWhileTempoLoader(() =>
						{
							// LoadMidi returns a DTO that replaces properDTO, so the index is read
							// first and written back after the load.
							int originalIndex = properDTO.index;
							// The mixer is emptied and the clave part added before the song MIDI
							// is loaded from the encrypted file.
							SoundMixer.ClearAllParts();
							SoundMixer.AddPartAndPrepare("clave",
								File.OpenRead(DependencyService.Get<IFileHandler>().GetCommonAssetPath("clave.wav")),
								0f, false,false,true);
							string songTitle = ValidationHelper.RemoveSpecialCharacters(properDTO.SongTitle);
							// The path joins the current user's app data folder, the cleaned song
							// title and the song media title.
							string MidiPathString = Path.Combine(DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId), songTitle, properDTO.SongMediaTitle);
							properDTO = SoundMixer.LoadMidi(Database.Instance.GetEncryptedFile(MidiPathString), properDTO,
								DependencyService.Get<IFileHandler>().GetCommonAssetPath("roland.sf2"));
							properDTO.index = originalIndex;
							App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructorNoLoader<SongPage, SongScreenDTO>(properDTO);
						}, loadingPage);
					}
					else
					{
						// With no song context, success simply returns to the previous page.
						await Navigation.PopAsync();
						Navigation.RemovePage(this);
					}
				}
				else
				{
					// We want to retry the connection.
					Device.BeginInvokeOnMainThread(async () =>
					{
						// Failure is logged, and a new progress page with the same song context
						// takes this page's place.
						fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CalibrationFail.DescriptionAttribute());
						if (hasSong)
						{
							await Navigation.PushAsync(new CalibrationProgressPage(dto));
						}
						else if (hasProperDTO)
						{
							await Navigation.PushAsync(new CalibrationProgressPage(properDTO));
						}
						else
						{
							await Navigation.PushAsync(new CalibrationProgressPage());
						}
						Navigation.RemovePage(this); // so we can't back-track to this					
					});
				}
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
				isNavigating = false;
			}
		}

		/// <summary>
		/// Opens manual calibration with the same song context, then drops this page so back
		/// navigation skips it.
		/// </summary>
		private async void OnManualTapped(object sender, EventArgs e)
		{
			if (isNavigating) return;
			isNavigating = true;
			try
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					// we are not successful!
					/* Step 4: They can try again with the manual calibration. */
					if (hasSong)
					{
						await Navigation.PushAsync(new CalibrationManualPage(dto));
					}
					else if (hasProperDTO)
					{
						await Navigation.PushAsync(new CalibrationManualPage(properDTO));
					}
					else
					{
						await Navigation.PushAsync(new CalibrationManualPage());
					}
					Navigation.RemovePage(this); // so we can't back-track to this
				});
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
				isNavigating = false;
			}
		}

		/// <summary>
		/// Leads to the same start page as the hardware back button, but through the app's loading
		/// screen and its safe navigation helpers.
		/// </summary>
		private async void lblBackTapped(Object sender, EventArgs e)
		{
			if (isNavigating) return;
			isNavigating = true;
			try
			{
				App.CurrentEvsaRix
					.ExecuteWhileLoadingScreen(() =>
					{
						if (hasSong)
						{
							App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(dto);
						}
						else if (hasProperDTO)
						{
							App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, SongScreenDTO>(properDTO);
						}
						else
						{
							App.CurrentEvsaRix.PushToNavigationSafe<CalibrationStartPage>();
						}

						App.CurrentEvsaRix.RemovePageSafe(this);
					});
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
				isNavigating = false;
			}
		}

		/// <summary>
		/// The popup push is queued on the main thread and the job is started on the thread pool at
		/// the same moment, so the job may begin before the loader shows. ContinueWith with no
		/// options runs whether the job finished or threw, so the loader is removed in either case.
		/// </summary>
		public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Display the custom loading page
					Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage);
				});


				// Run the job asynchronously
				Task.Run(job)
					// After task done, remove loading screen
					.ContinueWith(e =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								// Hide the custom loading page
								Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
							}
							catch (Exception exception)
							{
								// A failure to remove the popup is only tracked, so it cannot
								// fault the continuation.
								Crashes.TrackError(exception);
							}
						});
					});
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
			}
		}
	}
}
