/*
 * Builds a popup of per-part volume sliders from a list of part view models and reports volume and
 * mute changes through MessagingCenter. The main constructor stores the screen DTO, sets platform
 * slider bounds, then calls CreateMainContainter. That method adds rows in order: the own part
 * first, the recording if one exists, then an "Adjust Octave" button and a divider, then every
 * other part. Each slider's ValueChanged snaps the raw value to a 25-step band with SliderStep,
 * writes it into the matching shared view model and sends "SetVolume". DragCompleted moves the
 * thumb onto that band. The string-only constructor assigns no parts list, DTO or slider list.
 */
namespace EvsaRix.App
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using EvsaRix.App.CustomControls;
    using EvsaRix.App.CustomControls.UIHelper;
    using EvsaRix.Models.Enums;
    using EvsaRix.Platform.Interfaces.Analytics;

    using ObsaVia.DTO.Device;

    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Track = EvsaRix.Models.Enums.Track;

    /// <summary>
    /// Song parts popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongPartsPopup
    {
        /// <summary>
        /// The minimum slider position, Android needed minimum adjustments.
        /// </summary>
        private int minSliderPos = 4;

        /// <summary>
        /// Max slider position, Android needed max adjustments.
        /// </summary>
        private int maxSliderPos = 95;

        /// <summary>
        /// The firase analytical events.
        /// </summary>
        private IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// The octave frame.
        /// </summary>
        private Frame octaveFrame;

        /// <summary>
        /// The octave text.
        /// </summary>
        private CustomLabelMedium octaveText;

        /// <summary>
        /// The octave gesture.
        /// </summary>
        private TapGestureRecognizer octaveGesture = new TapGestureRecognizer();

        /// <summary>
        /// The sliders.
        /// </summary>
        public List<CustomSlider> sliders;

        /// <summary>
        /// Gets or sets the bottom_padding.
        /// </summary>
        /// <value>The bottom_padding.</value>
        public double bottom_padding { get; set; }

        /// <summary>
        /// The song screen DTO.
        /// </summary>
        private SongScreenDTO songScreenDTO;

        /// <summary>
        /// The b view.
        /// </summary>
        private BoxView bView = new BoxView
        {
            BackgroundColor = Color.FromHex("#95989A"),
            HeightRequest = 1,
            Margin = new Thickness(0, -3, 5, 0),
        };

        /// <summary>
        /// Gets or sets the parts volume list.
        /// </summary>
        /// <value>The parts volume list.</value>
        public List<ViewModels.SelectPartsViewModel> partsVolumeList { get; set; }

        /// <summary>
        /// The MyRecording.
        /// </summary>
        private string MyRecording = Track.MyRecording.ExtendedDescriptionAttribute();

        /// <summary>
        /// The MyPart.
        /// </summary>
        private string MyPart = Track.MyPart.ExtendedDescriptionAttribute();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SongPartsPopup"/> class.
        /// </summary>
        /// <param name="PartsVolumeList">Parts volume list.</param>
        /// <param name="screenDTO">Screen DT.</param>
        public SongPartsPopup(List<ViewModels.SelectPartsViewModel> PartsVolumeList, SongScreenDTO screenDTO)
        {
            // Kept so OctaveAdjustmentTapped can pass it to the octave screen later.
            this.songScreenDTO = screenDTO;
            this.InitializeComponent();

            this.fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // Overrides the field initializers; on any other platform the defaults of 4 and 95
            // stay. These bounds only clamp a slider's starting position in createVolumeSlider,
            // not what the user can drag to.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    this.minSliderPos = 0;
                    this.maxSliderPos = 100;
                    break;
                case Device.Android:
                    this.minSliderPos = 4;
                    this.maxSliderPos = 95;
                    break;
            }

            // Must be assigned, and the sliders list created, before CreateMainContainter runs,
            // because it reads this list and createVolumeSlider adds each new slider to that list.
            this.partsVolumeList = PartsVolumeList;

            this.sliders = new List<CustomSlider>();
            var absLayout = this.CreateMainContainter();
            // OuterStackLayout comes from the XAML, so InitializeComponent has to have run first.
            this.OuterStackLayout.Children.Add(absLayout);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EvsaRix.App.SongPartsPopup"/> class.
        /// </summary>
        /// <param name="TrackName">Track name.</param>
        public SongPartsPopup(string TrackName)
        {
            // Builds no slider rows and leaves partsVolumeList, sliders and songScreenDTO
            // unassigned.
            this.InitializeComponent();

            this.fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
        }

        /// <summary>
        /// Raises the volume changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="valueChanged">Value changed.</param>
        private void OnVolumeChanged(object sender, ValueChangedEventArgs valueChanged)
        {
            // PartName holds the row's displayed text, which createVolumeSlider sets to MyPart,
            // MyRecording or the part's Title.
            var Track = ((CustomSlider)sender).PartName;

            if (Track == null)
            {
                return;
            }

            var part = new ViewModels.SelectPartsViewModel();

            // The own-part and recording rows show the Track descriptions rather than a Title, so
            // they are matched by flag. Every other row is matched by Title, and Find returns the
            // first part when two parts share a Title.
            if (Track == MyPart)
            {
                part = this.partsVolumeList.Find(p => p.isMyPart);
            }
            else if (Track == MyRecording)
            {
                part = this.partsVolumeList.Find(p => p.isMyRecording);
            }
            else
            {
                part = this.partsVolumeList.Find(f => f.Title == Track);
            }

            // A name with no matching part changes nothing and sends nothing.
            if (part == null)
            {
                return;
            }

            var volume = part.Volume;
            // Snapping here means a drag sends one message per band crossed. For example, moving
            // from 52 to 60 stays in the 50 band, equal to the stored Volume, so it returns early.
            // Moving on to 66 gives 75, which is sent.
            var newValue = this.SliderStep(valueChanged.NewValue);

            if (volume == newValue)
            {
                return;
            }

            // The shared view model object is updated before the message goes out, so receivers of
            // "SetVolume" see the new Volume on the part they get.
            part.Volume = newValue;
            MessagingCenter.Send(this, "SetVolume", part);
        }

        /// <summary>
        /// Raises the drag completed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        private void OnDragCompleted(object sender)
        {
            // Setting Value raises ValueChanged again, but with a snapped value that matches the
            // part's stored Volume, so OnVolumeChanged returns without sending. For example,
            // releasing at 42 has already stored 50, and then the thumb jumps to 50.
            var slider = (CustomSlider)sender;
            var newValue = this.SliderStep(slider.Value);
            slider.Value = newValue;
        }

        /// <summary>
        /// Sliders the step.
        /// </summary>
        /// <returns>The step.</returns>
        /// <param name="newvalue">Newvalue.</param>
        private double SliderStep(double newvalue)
        {
            // Bands: below 15 gives 0, 15 up to 35 gives 25, 35 up to 65 gives 50, 65 up to 85
            // gives 75, and 85 or more gives 100. Each lower bound is inclusive, so 15 maps to 25
            // and 85 maps to 100. Values below 0 give 0 and values above 100 give 100.
            if (newvalue < 15)
            {
                return 0;
            }
            else if (newvalue < 35)
            {
                return 25;
            }
            else if (newvalue < 65)
            {
                return 50;
            }
            else if (newvalue < 85)
            {
                return 75;
            }
            return 100;
        }

        /// <summary>
        /// Raises the exit tapped event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E arguments.</param>
        private void OnExitTapped(object sender, System.EventArgs e)
        {
            // Closes through the parameterless OnClose overload. Both overloads pop the topmost
            // popup with animation.
            this.OnClose();
        }

        /// <summary>
        /// Raises the close event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void OnClose(object sender, System.EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Raises the close event.
        /// </summary>
        private async void OnClose()
        {
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Raises the appearing animation end event.
        /// </summary>
        protected override void OnAppearingAnimationEnd()
        {
            // Fades the content to full opacity over 250 ms once the popup's appearing animation
            // finishes.
            this.Content.FadeTo(1, 250);
        }

        /// <summary>
        /// Raises the disappearing animation begin event.
        /// </summary>
        protected override void OnDisappearingAnimationBegin()
        {
            // Fades the content out over 250 ms as the popup's removal animation starts.
            this.Content.FadeTo(0, 250);
        }

        /// <summary>
        /// Creates the volume slider.
        /// </summary>
        /// <returns>The volume slider.</returns>
        /// <param name="partVolume">Part volume.</param>
        private StackLayout createVolumeSlider(ViewModels.SelectPartsViewModel partVolume)
        {
            // Image numbers cycle through 1 to 8. For example, index 0 gives 1, 7 gives 8, and 9
            // gives 2.
            var i = (partVolume.VisualTracksIndex % 8) + 1;

            // The own part and the recording share the "selected" mute and thumb images, whatever
            // their index.
            var img =
                partVolume.isMyPart ||
                partVolume.isMyRecording
                ? "hh_mute_selected_part.png"
                : $"hh_mute_part_{i}.png";
            var thumb =
                partVolume.isMyPart ||
                partVolume.isMyRecording
                ? "hh_volume_control_selected_part.png"
                : $"hh_volume_control_part_{i}.png";

            // Nine colours are indexed directly by VisualTracksIndex with no modulo, so an
            // ordinary part needs an index from 0 to 8. Index 9 would throw
            // IndexOutOfRangeException, unlike the image names, which wrap.
            string[] _visualTrackColors = new string[] {
                "#1774ff",
                "#13ffdf",
                "#A42AFF",
                "#FF7D7D",
                "#409DA8",
                "#FF9100",
                "#00E4FF",
                "#37EB56",
                "#FFFFFF"
                };

            // For the special rows the ternary never reads the array, so their index needs no
            // range.
            var mycolor =
                partVolume.isMyPart ||
                partVolume.isMyRecording
                 ? Color.Red
                 : Color.FromHex(_visualTrackColors[partVolume.VisualTracksIndex]);

            // If a part has both flags set, the own-part label wins.
            var displaypart =
                partVolume.isMyPart ?
                MyPart :
                partVolume.isMyRecording ?
                MyRecording :
                partVolume.Title;

            var label = new CustomLabelMedium
            {
                Text = displaypart,
                HeightRequest = 40,
                WidthRequest = 80,
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                Margin = new Thickness(0, 10, 0, 0),
            };

            var imgGesture = new TapGestureRecognizer();
            // Chooses the message from the part's current Volume: above 0 sends "MutePart", and 0
            // sends "UnmutePart". The handler itself does not change Volume or the slider.
            imgGesture.Tapped += (s, e) =>
            {
                if (partVolume.Volume > 0)
                {
                    MessagingCenter.Send(this, "MutePart", partVolume);
                }
                else
                {
                    MessagingCenter.Send(this, "UnmutePart", partVolume);
                }
            };

            var pictureButton = new Frame
            {
                Padding = 0,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Content = new Image
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    Source = img,
                },
            };

            pictureButton.GestureRecognizers.Add(imgGesture);

            // The range 0 to 100 matches the bands SliderStep produces.
            var slider = new CustomSlider
            {
                MinColor = mycolor,
                MaxColor = Color.White,
                Minimum = 0,
                Maximum = 100,
                WidthRequest = 186,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 0),
                ThumbImage = thumb,
                HorizontalOptions = LayoutOptions.End,
            };

            // PartName is the displayed name, so the own-part and recording rows carry MyPart or
            // MyRecording. OnVolumeChanged looks up a part by this name, so the special rows
            // resolve through their flags.
            slider.PartName = displaypart;

            // Collects every created slider in creation order.
            this.sliders.Add(slider);

            var sliderLayout = new StackLayout
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(30), 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    slider,
                },
            };

            var grid = this.createMarkerGrid();
            // Places the slider row in column 0, spanning all five equal star columns of row 0.
            grid.Children.Add(sliderLayout, 0, 5, 0, 1);

            var LocalPlayerVolume = partVolume.Volume;
            // Clamps the starting position to the platform bounds. On Android a Volume of 100
            // starts at 95 and 0 starts at 4; on iOS values from 0 to 100 pass unchanged.
            slider.Value = Math.Max(
                this.minSliderPos,
                Math.Min(LocalPlayerVolume, this.maxSliderPos));

            // Handlers are attached only after the initial Value is set, so building the row sends
            // nothing. If the order were reversed, a stored Volume of 30 would snap to 25 and send
            // a "SetVolume" message on open.
            slider.ValueChanged += (s, e) => this.OnVolumeChanged(s, e);

            slider.DragCompleted += (s, e) => this.OnDragCompleted(s);

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    label,
                    pictureButton,
                    grid,
                },
            };

            return stackLayout;
        }

        /// <summary>
        /// Creates the main container.
        /// </summary>
        /// <returns>The mainContainter.</returns>
        public StackLayout CreateMainContainter()
        {

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // An empty list gives an empty layout, with no octave button or divider.
            if (this.partsVolumeList.Count == 0)
            {
                return stackLayout;
            }

            // When the list is non-empty it must contain a part flagged isMyPart. Otherwise Find
            // returns null, and createVolumeSlider throws on its first property read.
            var myPart = this.createVolumeSlider(this.partsVolumeList.Find(p => p.isMyPart));

            stackLayout.Children.Add(myPart);

            StackLayout myRecording;

            // The recording row is optional and sits directly below the own part.
            if (this.partsVolumeList.Exists(p => p.isMyRecording))
            {
                myRecording = this.createVolumeSlider(this.partsVolumeList.Find(p => p.isMyRecording));

                stackLayout.Children.Add(myRecording);
            }

            this.octaveFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("#FDA739"),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(250),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HasShadow = false,
                Margin = new Thickness(0, 0, 10, 10),
            };
            // Only iOS and Android set a corner radius; other platforms keep the Frame default.
            var platform = Xamarin.Forms.Device.RuntimePlatform;
            switch (platform)
            {
                case Device.iOS:
                    this.octaveFrame.CornerRadius = 13;
                    break;
                case Device.Android:
                    this.octaveFrame.CornerRadius = 22;
                    break;
            }

            this.octaveText = new CustomLabelMedium
            {
                Text = "Adjust Octave",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            this.octaveFrame.Content = this.octaveText;

            // The tap handler goes on the field-held gesture, which lives as long as the popup.
            this.octaveGesture.Tapped += (s, e) => this.OctaveAdjustmentTapped(s, e);
            this.octaveFrame.GestureRecognizers.Add(this.octaveGesture);
            stackLayout.Children.Add(this.octaveFrame);
            stackLayout.Children.Add(this.bView);
            // Ordinary parts come after the octave button and divider, in list order.
            var nonspecialParts =
                this.partsVolumeList
                .Where(p => !p.isMyPart && !p.isMyRecording);

            foreach (var np in nonspecialParts)
            {
                StackLayout part = this.createVolumeSlider(np);
                stackLayout.Children.Add(part);
            }

            return stackLayout;
        }

        /// <summary>
        /// Createds the marker grid.
        /// </summary>
        /// <returns>The marker grid.</returns>
        private Grid createMarkerGrid()
        {
            // Five equal columns in one row, with the width converted from pixels to
            // device-independent units.
            var markerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Padding = new Thickness(0, 0, 15, 0),
            };

            markerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            markerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            markerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            markerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            markerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            markerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            return markerGrid;
        }

        /// <summary>
        /// Raises the octave adjustment tapped event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void OctaveAdjustmentTapped(object sender, System.EventArgs e)
        {
            // Logs the analytics event before any navigation happens.
            this.fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LaunchedOctaveAdjust.DescriptionAttribute());

            // Opens the octave screen with the DTO stored by the main constructor, then removes
            // this popup from the popup stack.
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<OctaveAdjustment, SongScreenDTO>(this.songScreenDTO);
            await PopupNavigation.PopAsync(true);
        }
    }
}
