/*
 * Lets the user pick an octave shift of -1, 0 or +1 for a song and then reloads the song's MIDI
 * with that shift. The constructor seeds the shift from the incoming SongScreenDTO and then builds
 * the whole layout in code, appending the navbar, content area, Set button and bottom spacer to
 * MainContainer in that order. The plus and minus handlers change the count field within that
 * range and mirror it into the counter label. Tapping Set writes the count back into the DTO,
 * reloads the mixer with a clave part and the MIDI file while keeping the earlier track volumes,
 * and returns to the song page with the updated DTO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.LocalDB;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.FileHandler;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Models.Enums;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.Sound.Mixer;
using ObsaVia.DTO.Device;
using EvsaRix.App.CustomControls;
using Microsoft.AppCenter.Crashes;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OctaveAdjustment : ContentPage
    {
        private Frame btnFrame;
        /// <summary>
        /// Label inside btnFrame that shows the "Set" caption.
        /// </summary>
        private CustomLabelMedium btnText;
        /// <summary>
        /// Outer holder for slContentViewInner, given a fixed requested height so the heading,
        /// piano image and adjusters get room above the footer.
        /// </summary>
        private ContentView fncv;
        private StackLayout slContentViewInner;
        private CustomLabelMedium lblHeading;
        /// <summary>
        /// Shows the current shift value. It is created in ConstructContentAdjusters and updated by
        /// both tap handlers.
        /// </summary>
        private CustomLabelMedium counter;
        private IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// Pending octave shift. The tap handlers keep it between -1 and 1, and OnSetTapped copies
        /// it into songScreenDTO.shiftAmount.
        /// </summary>
        private int count;
        private Image minusImage;
        private Image plusImage;
        /// <summary>
        /// Carries shiftAmount in from the caller and back out to SongPage. OnSetTapped replaces it
        /// with the DTO returned by LoadMidi.
        /// </summary>
        private SongScreenDTO songScreenDTO;
        public OctaveAdjustment(SongScreenDTO screenDTO)
        {
            songScreenDTO = screenDTO;
            // Must run before ConstructContentView, because ConstructContentAdjusters reads count
            // to set the counter's starting text.
            count = songScreenDTO.shiftAmount;

            NavigationPage.SetHasNavigationBar(this, false);

            // Creates MainContainer and absLayout from the XAML, so it has to come before any code
            // below that touches them.
            InitializeComponent();

            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            MainContainer.Spacing = 0;
            if (Device.RuntimePlatform == "iOS")
            {
               // Top padding of 30 on iOS only, which pushes all content below the status bar
               // area.
               MainContainer.Padding = new Thickness(0, 30, 0, 0);
            }

            // Each builder appends to MainContainer, so the call order here sets the top-to-bottom
            // order on screen.
            ConstructNavbar();
            ConstructContentView();
            ConstructContentFooter();
            ConstructFooter();

            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.HHBlack.DescriptionAttribute());
        }

        ///  <summary>
        /// Constructs the navbar. Goes all the way to the top.
        ///  </summary>
        private void ConstructNavbar()
        {
            // Three absolute columns of 10, 80 and 10. Only cell (0,0) is used, for the back
            // arrow.
            Grid navFrame = new Grid
            {
                HeightRequest = UIHelper.ConvertPxToDip(238),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            navFrame.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(161),
            });

            navFrame.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(65),
            });

            navFrame.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(10, GridUnitType.Absolute)
            });
            navFrame.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(80, GridUnitType.Absolute)
            });
            navFrame.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(10, GridUnitType.Absolute)
            });

            // back button
            BoxView topBarLeftContentArea = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(20),
                WidthRequest = UIHelper.ConvertPxToDip(20),
                BackgroundColor = Color.Transparent
            };
            // One recognizer is shared by the transparent box and the arrow image, so a tap on
            // either one pops the page.
            TapGestureRecognizer backTghOnTopBarLeftContentArea = new TapGestureRecognizer();
            backTghOnTopBarLeftContentArea.Tapped += (s, e) =>
            {
                btnBackTapped(s, e);
            };
            topBarLeftContentArea.GestureRecognizers.Add(backTghOnTopBarLeftContentArea);

            Image topBarLeftContent = new Image
            {
                Source = UniversalImages.BackArrow.DescriptionAttribute(),
                WidthRequest = 22,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            // On iOS both back-button elements get a 20-unit top margin, on top of the container
            // padding set in the constructor.
            if (Device.RuntimePlatform == "iOS")
            {
                topBarLeftContent.Margin = new Thickness(10, 20, 0, 0);
                topBarLeftContentArea.Margin = new Thickness(0, 20, 0, 0);
            }
            topBarLeftContent.GestureRecognizers.Add(backTghOnTopBarLeftContentArea);

            // add components
            navFrame.Children.Add(topBarLeftContentArea, 0, 0);
            // Added after the box, so the arrow draws above the transparent hit area in the same
            // cell.
            navFrame.Children.Add(topBarLeftContent, 0, 0);

            MainContainer.Children.Add(navFrame);
        }

        ///  <summary>
        /// Constructs the content view.
        ///  </summary>
        private void ConstructContentView()
        {
            fncv = new ContentView
            {
                HeightRequest = UIHelper.ConvertPxToDip(1500),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            // Horizontal padding converted from 75 px on each side keeps the heading and adjusters
            // inset from the screen edges.
            slContentViewInner = new StackLayout()
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(75), 0, UIHelper.ConvertPxToDip(75),0)
            };

            lblHeading = new CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Let's adjust your octave",
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            slContentViewInner.Children.Add(lblHeading);

            Image pianoRange = new Image
            {
                Source = "hh_octave_piano.png",
                HeightRequest = 100,
                WidthRequest = 500,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            slContentViewInner.Children.Add(pianoRange);

            // The negative top margin of 50 pulls the adjuster grid up so it overlaps the bottom
            // of the piano image.
            var octaveContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, -50, 0, 0)
            };

            var octaveContainerInner = ConstructContentAdjusters();

            octaveContainer.Children.Add(octaveContainerInner);
            slContentViewInner.Children.Add(octaveContainer);

            fncv.BackgroundColor = Color.Transparent;
            fncv.Content = slContentViewInner;

            MainContainer.Children.Add(fncv);
        }


        /// <summary>
        /// Builds a 3-column by 2-row grid. The top row holds minus, the counter on its background
        /// and plus. The bottom row holds the "LOWER OCTAVE" and "HIGHER OCTAVE" captions under the
        /// minus and plus columns.
        /// </summary>
        public Grid ConstructContentAdjusters()
        {
            Grid btnGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(238),
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            btnGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(220),
            });
            btnGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(80),
            });
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(35, GridUnitType.Absolute)
            });
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(35, GridUnitType.Absolute)
            });
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(35, GridUnitType.Absolute)
            });

            TapGestureRecognizer plusTapper = new TapGestureRecognizer();
            // Transparent box placed in the plus cell. It shares plusTapper, so taps that land on
            // it also increment.
            BoxView plusTouchEffect = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(20),
                WidthRequest = UIHelper.ConvertPxToDip(20),
                BackgroundColor = Color.Transparent
            };
            BoxView minusTouchEffect = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(20),
                WidthRequest = UIHelper.ConvertPxToDip(20),
                BackgroundColor = Color.Transparent
            };
            TapGestureRecognizer minusTapper = new TapGestureRecognizer();

            // Counter background, placed in the middle cell before the counter so the number draws
            // on top of it.
            Image octaveBackground = new Image
            {
                Source = "hh_octave_counter.png",
                HeightRequest = 300,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            CustomLabelMedium higherOctaveLabel = new CustomLabelMedium()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -40, 10, 0),
                Text = "HIGHER OCTAVE",
                TextColor = Color.Gray,
                FontSize = UIHelper.FontSizeScaleConverter(11),
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            CustomLabelMedium lowerOctaveLabel = new CustomLabelMedium()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, -40, 0, 0),
                Text = "LOWER OCTAVE",
                TextColor = Color.Gray,
                FontSize = UIHelper.FontSizeScaleConverter(11),
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            counter = new CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = count.ToString(),
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            plusImage = new Image
            {
                Source = "hh_octave_plus.png",
                HeightRequest = 20,
                WidthRequest = 50,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            plusImage.GestureRecognizers.Add(plusTapper);
            // The handler is attached once here. The same recognizer instance is then added to
            // plusTouchEffect, so both views raise the same Tapped event.
            plusTapper.Tapped += OnIncrementTapped;
            plusTouchEffect.GestureRecognizers.Add(plusTapper);

            minusImage = new Image
            {
                Source = "hh_octave_minus.png",
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            minusImage.GestureRecognizers.Add(minusTapper);
            // Same pattern as plus: minusImage and minusTouchEffect share one recognizer wired to
            // OnDecrementTapped.
            minusTapper.Tapped += OnDecrementTapped;
            minusTouchEffect.GestureRecognizers.Add(minusTapper);

            // The touch boxes are added after their images, so they sit above them in z-order and
            // take taps in the area they cover.
            btnGrid.Children.Add(minusImage, 0, 0);
            btnGrid.Children.Add(minusTouchEffect, 0, 0);
            btnGrid.Children.Add(lowerOctaveLabel, 0, 1);
            btnGrid.Children.Add(octaveBackground, 1, 0);
            btnGrid.Children.Add(counter, 1, 0);
            btnGrid.Children.Add(plusImage, 2, 0);
            btnGrid.Children.Add(plusTouchEffect, 2, 0);
            btnGrid.Children.Add(higherOctaveLabel, 2, 1);

            return btnGrid;
        }

        /// <summary>
        /// Adds the Set button, a rounded Frame with a centered label, inside a padded StackLayout.
        /// Tapping the frame routes through OnSetTapped.
        /// </summary>
        public void ConstructContentFooter()
        {
            var innerFooter = new StackLayout()
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(95), 30, UIHelper.ConvertPxToDip(95), 0),
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, -0.50, 0, 0),
                MinimumHeightRequest = UIHelper.ConvertPxToDip(270)
            };

            TapGestureRecognizer btnTapper = new TapGestureRecognizer();
            btnFrame = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FDA739"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = false
            };
            btnFrame.GestureRecognizers.Add(btnTapper);
            btnTapper.Tapped += (s, e) =>
            {
                OnSetTapped(s, e);
            };
            btnText = new CustomLabelMedium
            {
                Text = "Set",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            btnFrame.Content = btnText;

            innerFooter.Children.Add(btnFrame);
            MainContainer.Children.Add(innerFooter);
        }

        /// <summary>
        /// Adds an empty grid with two rows and three absolute columns (8, 84, 8) at the bottom of
        /// MainContainer. Nothing is placed in it, so it only takes up space under the Set button.
        /// </summary>
        void ConstructFooter()
        {
            Grid footerContainer = new Grid
            {
                HeightRequest = UIHelper.ConvertPxToDip(165),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            footerContainer.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(65),
            });
            footerContainer.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(90),
            });
            footerContainer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(8, GridUnitType.Absolute)
            });
            footerContainer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(84, GridUnitType.Absolute)
            });
            footerContainer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(8, GridUnitType.Absolute)
            });

            MainContainer.Children.Add(footerContainer);
        }

        private void btnBackTapped(object sender, EventArgs e)
        {
            // The returned task is not awaited, so this handler returns before the pop finishes.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Applies the chosen shift. The mixer work and the navigation back to SongPage all run
        /// inside the lambda given to ExecuteWhileLoadingScreen.
        /// </summary>
        private void OnSetTapped(object sender, EventArgs e)
        {
            // Only on Android is this page removed through RemovePageSafe before the loading work
            // starts.
            if (Device.RuntimePlatform == "Android")
            {
                App.CurrentEvsaRix.RemovePageSafe(this);
            }

            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.OctaveAdjustment.DescriptionAttribute());

                // prePlay runs before the volumes are read, and the track list is read after it.
                SoundMixer.prePlay();

                // Volumes are recorded per track name before ClearAllParts, so they can be
                // reapplied once the MIDI is reloaded. Dictionary.Add throws if two tracks share a
                // name.
                Dictionary<string, float> originalVol = new Dictionary<string, float>();
                foreach (AudioTrack at in SoundMixer.audioTracks)
                {
                    originalVol.Add(at.name, SoundMixer.GetTrackVolume(at.name));
                }
                SoundMixer.ClearAllParts();
                // After clearing, a clave part from the common assets is the first part added, at
                // volume argument 1f. The three boolean flags are passed as they stand.
                SoundMixer.AddPartAndPrepare("clave", File.OpenRead(DependencyService.Get<IFileHandler>().GetCommonAssetPath("clave.wav")), 1f, false, false, true);

                // The shift is written into the DTO before LoadMidi receives it, so the reload
                // sees the new value.
                songScreenDTO.shiftAmount = count;
                var songFileName = ValidationHelper.RemoveSpecialCharacters(songScreenDTO.SongTitle);
                // The path is built from the current user's app-data folder, then the song title
                // with special characters removed, then SongMediaTitle. For example, user folder
                // U, title "A.B!" cleaned to some name N, and media M give U/N/M.
                var midFilePath = Path.Combine(DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId), songFileName, songScreenDTO.SongMediaTitle);
                // The file is read through Database.Instance.GetEncryptedFile rather than opened
                // directly. LoadMidi also takes the common "roland.sf2" asset path, and its
                // returned DTO replaces the field.
                songScreenDTO = SoundMixer.LoadMidi(Database.Instance.GetEncryptedFile(midFilePath), songScreenDTO, DependencyService.Get<IFileHandler>().GetCommonAssetPath("roland.sf2"));

                // Only names recorded before the reload are restored, so any track that LoadMidi
                // adds that was not present before keeps whatever volume the mixer gives it.
                foreach (KeyValuePair<string, float> kvp in originalVol)
                {
                    // The stored reading is divided by 100 before being passed back, so a track
                    // read at 80 is set with 0.8.
                    SoundMixer.AdjustTrackVolume(kvp.Key, kvp.Value / 100);
                }

                // Goes back to SongPage and rebuilds it with the updated DTO, so the song page
                // reflects the new shift.
                App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructorNoLoader<SongPage, SongScreenDTO>(songScreenDTO);
            });
        }

        /// <summary>
        /// Raises count by one and caps it at 1. From 0 it goes to 1, and a further tap gives 2,
        /// which is clamped back to 1. A starting shiftAmount above 1 also snaps to 1 on the first
        /// tap.
        /// </summary>
        void OnIncrementTapped(object sender, EventArgs e)
        {
            try
            {
                count++;
                if (count > 1)
                {
                    count = 1;
                }
                counter.Text = count.ToString();
            }
            catch (Exception ex)
            {
                // Any exception is reported to App Center Crashes and swallowed, so a failed tap
                // leaves the page open. If the failure happens before the label update, the label
                // may not match count.
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Lowers count by one and floors it at -1. From 0 it goes to -1, and a further tap gives
        /// -2, which is clamped to -1. The floor only catches values below -1, so a starting shift
        /// of 3 goes to 2.
        /// </summary>
        void OnDecrementTapped(object sender, EventArgs e)
        {
            try
            {
                count--;
                if (count < -1)
                {
                    count = -1;
                }
                counter.Text = count.ToString();
            }
            catch (Exception ex)
            {
                // Same reporting as the increment handler: the error is logged and the page stays
                // usable.
                Crashes.TrackError(ex);
            }
        }
    }
}
