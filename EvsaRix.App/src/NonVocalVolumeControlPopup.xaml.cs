/*
 * A popup page that builds its own layout in code so the user can set the volume of either the
 * accompaniment track or the metronome. The constructor accepts only those two track names, stores
 * the screen DTO, picks platform-specific slider end positions, builds the frame, then seeds the
 * slider from the sound mixer. Each slider change is snapped to a quarter step by SliderStep,
 * mapped to a 0–1 volume and sent to the mixer. For the metronome an extra button logs an
 * analytics event, pushes the change-tempo popup with the stored DTO and pops the popup stack.
 */
using Rg.Plugins.Popup.Pages;

using System;

using Xamarin.Forms;

using EvsaRix.App.CustomControls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using EvsaRix.Common;
using EvsaRix.BLL;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;

using ObsaVia.DTO.Device;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Xaml;
using Track = EvsaRix.Models.Enums.Track;

namespace EvsaRix.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NonVocalVolumeControlPopup : PopupPage
	{
		/// <summary>
		/// Resolved in the constructor and used only to log the change-tempo tap.
		/// </summary>
		IFireAnalyticalEvents fireAnalyticalEvents;
		/// <summary>
		/// Created in ConstructFrame, so InitialiseVolume and every handler that reads it depend on
		/// ConstructFrame having run first.
		/// </summary>
		CustomSlider VolumeControl;
		/// <summary>
		/// Blocks the change-tempo command from re-entering while its push and awaited pop are in
		/// progress.
		/// </summary>
		bool isRunning = false;
		/// <summary>
		/// Handed unchanged to ChangeTempoScreen when the tempo button is tapped.
		/// </summary>
		SongScreenDTO dto;

		/// <summary>
		/// Applied as bottom padding in PositionControl when the page appears, so it must be set
		/// before the popup is shown.
		/// </summary>
		public double bottom_padding { get; set; }

		string track_name { get; set; }

		/// <summary>
		/// Outer grid has rows of 0.5, 0.5, 1.2 and 2 stars and columns of 1, 5 and 3 stars; the
		/// background spans all of it, the exit icon sits at column 0 row 1, the title at column 1
		/// row 2, the slider grid across columns 1–2 of row 3, and the tempo button at column 2 row
		/// 2.
		/// </summary>
		public void ConstructFrame()
		{
			var desiredPopupFrame = new Frame
			{
				HeightRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(229),
				WidthRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(545),
				HasShadow = false,
				Padding = new Thickness(0, 0, 0, 0),
				BackgroundColor = Color.Transparent,

			};
			MainWrapper.Children.Add(desiredPopupFrame);

			var wrapper = new StackLayout()
			{
				IsClippedToBounds = true,
				Padding = new Thickness(0, 0, 0, 0),
				Spacing = 0,

			};

			var frameWrapper = new Grid()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0, 0, 0, 0),
			};
			frameWrapper.RowDefinitions.Add(
			new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
			frameWrapper.RowDefinitions.Add(
			new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
			frameWrapper.RowDefinitions.Add(
			new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) });
			frameWrapper.RowDefinitions.Add(
			new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			frameWrapper.ColumnDefinitions.Add(
			new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			frameWrapper.ColumnDefinitions.Add(
			new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			frameWrapper.ColumnDefinitions.Add(
			new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

			wrapper.Children.Add(frameWrapper);


			var imgBackground = new Image()
			{

				Source = ImageSource.FromFile("hh_non_vocal_volume_popup_bg.png"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Aspect = Aspect.Fill
			};

			var imgExit = new Image()
			{

				Source = ImageSource.FromFile("hh_volume_control_exit.png"),
				HeightRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(22),
				WidthRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(22),
				Margin = new Thickness(10, 0, 0, 0)


			};
			var exitTapped = new TapGestureRecognizer();
			exitTapped.Tapped += (s, e) =>
			{
				OnExitTapped(s, e);
			};
			imgExit.GestureRecognizers.Add(exitTapped);

			var head = new CustomLabelMedium()
			{
				TextColor = Color.White,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				Text = track_name,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0, -8, 0, 0)
			};




			var wrapperVolumeControl = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0, 0, 5, 0),
				Spacing = 0,
			};

			var imgMinButton = new Image()
			{

				Source = ImageSource.FromFile("hh_mute_selected_part.png"),
				HeightRequest = 5,
				WidthRequest = 5
			};
			var muteBtnTapped = new TapGestureRecognizer();
			muteBtnTapped.Tapped += (s, e) =>
			{
				OnMuteTapped(s, e);
			};
			imgMinButton.GestureRecognizers.Add(muteBtnTapped);





			// One 27-unit row with a 27-unit column for the mute icon, followed by star columns
			// that hold the slider.
			var grid = new Grid()
			{
				
						HorizontalOptions = LayoutOptions.FillAndExpand,
						WidthRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(400),
						Padding = new Thickness(0, 0, 15, 0)
					};
			grid.RowDefinitions.Add(new RowDefinition { Height = 27 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 27 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });




			VolumeControl = new CustomSlider
			{
				ThumbImage = "hh_volume_control_selected_part.png",
				Maximum = 100,
				Minimum = 0,
				MaxColor = Color.White,
				MinColor = Color.Red,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 5

			};
			VolumeControl.ValueChanged += (s, e) =>
			{
				OnVolumeChanged(s, e);

			};
			wrapperVolumeControl.Children.Add(VolumeControl);
			grid.Children.Add(wrapperVolumeControl, 1, 7, 0, 1);
			grid.Children.Add(imgMinButton, 0, 0);

			frameWrapper.Children.Add(imgBackground, 0, 3, 0, 4);
			frameWrapper.Children.Add(imgExit, 0, 1);
			frameWrapper.Children.Add(head, 1, 2);
			frameWrapper.Children.Add(grid, 1, 3, 3, 4);

			// Only the metronome popup gets the tempo button; the accompaniment popup shows just
			// the slider.
			if(track_name == "Metronome")
            {
				var tapTempo = new Frame()
				{
					Padding = new Thickness(0, 0, 0, 0),
					BackgroundColor = Color.Transparent,
					BorderColor = Color.FromHex("#FDA739"),
					HeightRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(80),
					WidthRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(500),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.Start,
					HasShadow = false,
					Margin = new Thickness(0, 0,10,0),
					Content = new CustomLabelMedium()
					{
						Text ="Change Tempo",
						TextColor =   Color.White,
						FontSize = EvsaRix.App.CustomControls.UIHelper.UIHelper.FontSizeScaleConverter(11),
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.CenterAndExpand
					}
				};
				// Other platforms keep the frame's default corner radius.
				switch (Device.RuntimePlatform)
				{
					case Device.iOS:
						tapTempo.CornerRadius = 13f;
						break;
					case Device.Android:
						tapTempo.CornerRadius = 22f;
						break;
				}

				var tapTempoTapped = new TapGestureRecognizer()
				{
					Command = new Command(async () =>
					{
						// A tap arriving while the previous one is still awaiting the pop is
						// ignored.
						if (isRunning) return;
						try
						{
							isRunning = true;
							fireAnalyticalEvents.LogEvent(EvsaRix.Models.Enums.FireBaseAnalyticEvents.TAP_CHANGE_TEMPO_POPUP.DescriptionAttribute());
							App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<ChangeTempoScreen, SongScreenDTO>(dto);
							await PopupNavigation.PopAsync(true);
							isRunning = false;
						}
						catch (Exception af)
						{
							
							// The error goes to App Center and the flag is cleared so the button
							// responds again.
							Crashes.TrackError(af);
							isRunning = false;
						}
					}),
				};
				tapTempo.GestureRecognizers.Add(tapTempoTapped);

				frameWrapper.Children.Add(tapTempo, 2, 2);
			}
			
			desiredPopupFrame.Content = wrapper;
		}
		/// <summary>
		/// Defaults match the Android values; the constructor overwrites both per platform (iOS 0
		/// and 100), and SliderStep returns them for the two ends of the range.
		/// </summary>
		int minSliderPos = 4;
		int maxSliderPos = 95;
		public NonVocalVolumeControlPopup(string TrackName,SongScreenDTO screenDto)
		{
			// Any name other than the accompaniment description or "Metronome" throws before
			// anything is built.
			if (TrackName != Track.Accompaniment.DescriptionAttribute() && TrackName != "Metronome")
			{
				throw new Exception("Bad Idea in NonVocalVolumeControlPopup");
			}
			dto = screenDto;
			// Must precede ConstructFrame, which adds into MainWrapper from the XAML.
			InitializeComponent();
			fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					minSliderPos = 0;
					maxSliderPos = 100;
					break;
				case Device.Android:
					minSliderPos = 4;
					maxSliderPos = 95;
					break;
			}
			// Set before ConstructFrame because the title text and the metronome branch both read
			// it.
			track_name = TrackName;
			ConstructFrame();

			InitialiseVolume();
		}

		void PositionControl()
		{
			// Stretches the wrapper to the main page width and lifts it by bottom_padding.
			MainWrapper.WidthRequest = App.Current.MainPage.Width;
			MainWrapper.Padding = new Thickness(0, 0, 0, bottom_padding);
		}
		void InitialiseVolume()
		{
			// The metronome volume is multiplied by 100 to reach the slider's 0–100 range, while
			// the accompaniment volume is passed in unscaled.
			if(track_name == Track.Accompaniment.DescriptionAttribute())
            {
				VolumeControl.Value = SliderStep(EvsaRix.App.Enigne.Manager.SoundMixer.GetAccompanimentVolume());
			}
            else
            {
				VolumeControl.Value = SliderStep(EvsaRix.App.Enigne.Manager.SoundMixer.GetCurrentMetronomeVolume()*100);
			}
		}

		void OnVolumeChanged(object sender, ValueChangedEventArgs valueChanged)
		{
			// Snapped values map to themselves (Android 4 → 0 → 4, 95 → 100 → 95), so writing the
			// snapped value back settles on a fixed position.
			VolumeControl.Value = SliderStep(valueChanged.NewValue);
			var value = VolumeControl.Value;

			// The under-10 and over-90 cut-offs turn the nudged end positions into exact 0 and
			// 100; e.g. a drag to 60 snaps to 50 and sends 0.5, and a drag to 90 snaps to 95 on
			// Android and sends 1.0.
			var vol = value < 10 ? 0 : value > 90 ? 100 : (float)(VolumeControl.Value);
			if (track_name == Track.Accompaniment.DescriptionAttribute())
			{
				EvsaRix.App.Enigne.Manager.SoundMixer.AdjustAccompanimentVolume(vol/100);
            }
            else
            {
				EvsaRix.App.Enigne.Manager.SoundMixer.AdjustMetronomeVolume(vol / 100);

			}

		}

		double SliderStep(double newvalue)
		{
			// Math.Round defaults to round-half-to-even, so 12.5 becomes 0 and 37.5 becomes 50; 60
			// gives 2.4 → 2 → 50.
			var close = Math.Round(newvalue / 25);
			// The ends are replaced by the platform positions rather than 0 and 100.
			if (close * 25 == 100)
			{
				return maxSliderPos;
			}
			else if (close * 25 == 0)
			{
				return minSliderPos;
			}
			else
			{
				return close * 25;
			}
		}

		void OnExitTapped(object sender, EventArgs e)
		{
			OnClose();
		}

		void OnMuteTapped(object sender, EventArgs e)
		{
			// Below 10 counts as muted, so the icon toggles between full volume and the minimum
			// position.
			if(VolumeControl.Value< 10)
            {
				VolumeControl.Value = SliderStep(100);
			}
			else
            {
				VolumeControl.Value = SliderStep(0);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			PositionControl();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Both overloads pop the top of the popup stack with animation; this one has an
		/// event-handler signature.
		/// </summary>
		private async void OnClose(object sender, EventArgs e)
		{
			await PopupNavigation.PopAsync(true);
		}

		private async void OnClose()
		{
			await PopupNavigation.PopAsync(true);
		}

		protected override void OnAppearingAnimationEnd()
		{
			// Fades the content in after the appearing animation; the fade is not awaited.
			Content.FadeTo(1);
		}

		protected override void OnDisappearingAnimationBegin()
		{
			// Fades the content out as the disappearing animation starts, again without awaiting.
			Content.FadeTo(0);
		}

		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}

		protected override bool OnBackgroundClicked()
		{
			return base.OnBackgroundClicked();
		}
	}
}
