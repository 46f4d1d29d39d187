/*
 * Builds a page that lists the playable parts of a song's MIDI file and passes the chosen part on
 * to practice. The constructor prepares the shared sound mixer, records the song as recently
 * practiced, gets the MIDI file (downloading it when the server answers), loads it into the mixer
 * with a clave sound, and turns each visual track into an entry in parts. ConstructNavBar and
 * ConstructFooter then build the layout in code, and CreatePartList draws one tappable frame per
 * part. Tapping a frame runs selectPart, which highlights it and stores the track index. The
 * footer button runs SelectPartContinue, which fills screenDTO and pushes the next page, while
 * isNavigating keeps overlapping taps from starting a second navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models;
using EvsaRix.App.ViewModels;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using EvsaRix.Platform.Interfaces.Sound;
using EvsaRix.App.Enigne;
using System.IO;
using Microsoft.AppCenter.Crashes;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Models.Enums;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.CustomControls;
using EvsaRix.Models.SongLibrary;
using EvsaRix.LocalDB;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Session;
using ObsaVia.DTO.Device;
using Track = ObsaVia.DTO.Device.Track;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPartPage : ContentPage
    {
        /// <summary>
        /// Carries the song, its loaded tracks and the chosen part to the next page. LoadMidi
        /// replaces this instance in the constructor, and SelectPartContinue fills in the remaining
        /// fields just before navigating.
        /// </summary>
        private SongScreenDTO screenDTO = new SongScreenDTO();
        private Song selectedSong;
        /// <summary>
        /// Sum of note lengths computed in SelectPartContinue and stored as screenDTO.bars.
        /// </summary>
        private double length_count;
        /// <summary>
        /// Chooses between the two row styles in CreatePartList and selectPart: an editable text
        /// box with a black border when true, a plain label when false.
        /// </summary>
        private bool tapped = false;
        /// <summary>
        /// Index into screenDTO.VisualTracks of the part picked in selectPart. SelectPartContinue
        /// uses it to name the part and passes it on as screenDTO.index.
        /// </summary>
        private int selectedTrackIndex;
        /// <summary>
        /// Local MIDI file location, built from the app data folder, the cleaned title and the
        /// media name. It is replaced by MidiHelper's result for songs with part-specific MIDIs.
        /// </summary>
        private string path = string.Empty;

        private StackLayout mainStack;
        public StackLayout PartListStack;
        private Frame SelectPartFrame;
        private StackLayout SelectPartStack;
        private Frame innerFrame;
        private StackLayout innerWrapper;
        private Grid footerGrid;
        private CustomLabelMedium SelectPartLabel;
        private CustomLabelMedium lblHeading;
        /// <summary>
        /// One entry per visual track, in track order. selectPart maps a tapped row's image number
        /// back to an entry here to get its VisualTracksIndex.
        /// </summary>
        public ObservableCollection<SelectPartsViewModel> parts { get; set; }
        /// <summary>
        /// Despite its name, this holds the frame that is currently selected. selectPart restores
        /// it before highlighting a new one, and SelectPartContinue does nothing while it is null.
        /// </summary>
        public Frame unSelectedFrame { get; set; }
        /// <summary>
        /// Original image of the selected row, saved before selectPart swaps in the note image, so
        /// UnselectPart can put it back.
        /// </summary>
        public ImageSource imageSource { get; set; }
        private IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Part-name overrides for this song, defaulting to an empty dictionary when none are
        /// stored. They are copied into screenDTO both after loading and again before navigating.
        /// </summary>
        private Dictionary<string, string> jsonOverrides = new Dictionary<string, string>();
        /// <summary>
        /// Set when the loaded song has a single track or the MIDI data asks to skip part
        /// selection. Nothing in this page reads it.
        /// </summary>
        public bool skipSelectPartPage = false;
        /// <summary>
        /// Guard shared by BackTapped, OnBackButtonPressed and OnContinueTapped, so a second tap
        /// cannot start a second navigation while one is running.
        /// </summary>
        private bool isNavigating = false;

        public SelectPartPage(Song song)
        {
            InitializeComponent();



            // The analytics service is resolved first because the page-view event below and the
            // part-selected event in SelectPartContinue both use it.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Select_Part_Page.DescriptionAttribute());

            RecorderInterface recorder = DependencyService.Get<RecorderInterface>();

            // With record permission the recorder is always rebooted. Without it, an existing
            // mixer is reused and a new one is made only when none exists, so SoundMixer is set
            // before prePlay and ClearAllParts run.
            if (recorder.HasRecordPermission())
            {
                Manager.RebootSoundRecorder(DependencyService.Get<RecorderInterface>(), 0);
            }
            else if (Manager.SoundMixer == null)
            {
                Manager.RebootSoundRecorder(DependencyService.Get<RecorderInterface>(), 0);
            }

            Manager.SoundMixer.prePlay();
            // Clears parts left in the shared mixer by an earlier song before the clave and this
            // song's MIDI are added.
            Manager.SoundMixer.ClearAllParts();

            NavigationPage.SetHasNavigationBar(this, false);

            selectedSong = song;
            parts = new ObservableCollection<SelectPartsViewModel>();

            SongList songList = new SongList();

            //Add to recently Practiced.
            SongViewModel songVM = new SongViewModel()
            {
                // A PraiseCharts song has no library id; its file name keys the record instead.
                ID = song.ID ?? song.SongMediaName,
                SongMediaName = song.SongMediaName,
                Title = song.Title,
                Downloaded = song.Downloaded,
                DatePlayed = DateTime.Now,
                UserId = SessionHandler.Use<SessionUser>().UserId,
                IsSongbookOwner = song.IsSongbookOwner,
                SongbookOwnerID = song.SongbookOwnerID
            };

            // The song is recorded as recently practiced before any download, so it is logged even
            // when loading fails or the page closes for lack of a connection.
            songList.AddRecentlyPracticed(songVM);

            SongList songs = new SongList();

            try
            {
                string title = ValidationHelper.RemoveSpecialCharacters(selectedSong.Title);
                path = System.IO.Path.Combine(DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId), title, selectedSong.SongMediaName);
                // Folder into which a freshly downloaded file is written, as userId/title under
                // the app data path. The later existence check looks at both this path and path.
                string tempPath = DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId + "/" + title);

                // A song with part-specific MIDIs (a PraiseCharts part and key) is fetched through
                // MidiHelper, which keeps its own copy.
                if (selectedSong.HasPartSpecificMidis)
                {
                    // Songs with part-specific MIDIs never take the download branches below, and
                    // they load from whatever path MidiHelper returns.
                    path = MidiHelper.DownloadMidi(selectedSong.ID, selectedSong.Title, null, false, selectedSong.PraisechartsDownloadUrl);
                }
                else if (Manager.CommsManager.PingServer())
                {
                    try
                    {
                        // The download arrives as a Base64 string and is decoded to raw bytes
                        // before writing. A failed download or write is only reported, and loading
                        // then goes on with any file already on disk.
                        byte[] _data = Convert.FromBase64String(songs.GetSongDownloadInfo(selectedSong.ID, title).FileString);
                        File.WriteAllBytes(System.IO.Path.Combine(tempPath, selectedSong.SongMediaName), _data);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                else if (!Manager.CommsManager.PingServer() && !File.Exists(tempPath) && !File.Exists(path))
                {
                    Manager.CommsManager.TriggerInternetIssuePopup();
                    App.CurrentEvsaRix.RemovePageSafe(this);
                    return;
                }

                // The overrides are looked up by song.ID, while the recently practiced record
                // above falls back to the media name when the ID is null.
                jsonOverrides = songs.GetPartNameOverrides(song.ID)?.JsonOverrides ?? new Dictionary<string, string>();
                screenDTO.partNameOverides = jsonOverrides;

                // add clave
                Manager.SoundMixer.AddPartAndPrepare(
                   "clave", System.IO.File.OpenRead(DependencyService.Get<IFileHandler>().GetCommonAssetPath("clave.wav", false)),
                      0.0f, false, false, true);

                screenDTO.SongId = selectedSong.ID;
                screenDTO.SongMediaTitle = selectedSong.SongMediaName;

                try
                {
                    string soundPath = DependencyService.Get<IFileHandler>().GetCommonAssetPath("roland.sf2", false);
                    // The file is read through the local database's encrypted file store and
                    // rendered with the roland.sf2 sound font. LoadMidi returns the DTO that the
                    // rest of the page uses, including VisualTracks.
                    screenDTO = Manager.SoundMixer.LoadMidi(LocalDB.Database.Instance.GetEncryptedFile(path), screenDTO, soundPath);
                }
                catch (Exception e)
                {
                    throw e;
                }

                // Builds one view model per visual track. Row images cycle through eight pictures,
                // so track 0 gets hh_Select_Part_1.png, track 7 gets _8, and track 9 gets (9 % 8)
                // + 1 = _2.
                for (int trackIndex = 0; trackIndex < screenDTO.VisualTracks.Count; trackIndex++)
                {
                    var track = screenDTO.VisualTracks[trackIndex];

                    parts.Add(new SelectPartsViewModel()
                    {
                        NoteImage = "hh_Select_Part_" + ((trackIndex % 8) + 1) + ".png",
                        Title = track.Name,
                        VisualTracksIndex = trackIndex
                    });
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any failure while loading leaves an empty part list instead of a partially
                // filled one, so the page still builds and shows the no-parts label.
                parts = new ObservableCollection<SelectPartsViewModel>();
            }

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    MainContainer.Margin = new Thickness(0, 50, 0, 0);
                    break;
                case Device.Android:
                    MainContainer.Margin = new Thickness(0, 20, 0, 0);
                    break;
            }

            // A song with one part or a MIDI flag asking to skip selection marks the page as
            // skippable. The page is still built either way.
            if (screenDTO.skipPartSelection || screenDTO.VisualTracks.Count == 1)
            {
                skipSelectPartPage = true;
            }

            ConstructNavBar();
            ConstructFooter();

            // This check has to follow ConstructNavBar, which creates PartListStack, or the label
            // would have no container to join.
            if (screenDTO.VisualTracks.Count == 0) // if we ended up with zero parts to show then show a label
            {
                PartListStack.Children.Add(
                    new CustomLabelMedium()
                    {
                        Text = "No selectable parts, please re-map your part."
                    });
            }
        }

        private void ConstructNavBar()
        {
            // The grid has seven rows: padding, the back arrow and icon row, the heading row, a
            // back-button row, padding, the part list (auto height) and bottom padding. Its three
            // columns split the width 1:8:1, keeping content in the middle 80%.
            var navGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0, 
                Margin =  new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180)});
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180)});
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90)}); // Back Button
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) }); // padding
            navGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });

            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var backBoxView = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(140),
                Margin = new Thickness(0, -20, -50, 0),
                BackgroundColor = Color.Transparent,
            };

            // A single recognizer is shared by the small arrow image and the larger invisible box,
            // so both trigger BackTapped.
            var backTapGestRegn = new TapGestureRecognizer();
            backTapGestRegn.Tapped += (s, e) => { BackTapped(s, e); };
            backBoxView.GestureRecognizers.Add(backTapGestRegn);

            var backImage = new Image
            {
                Source = UniversalImages.SingleArrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent
            };

            backImage.GestureRecognizers.Add(backTapGestRegn);

            navGrid.Children.Add(backImage, 0, 0);
            // The transparent box covers column 0 across rows 0 and 1, which gives a tap target
            // much larger than the 30-unit arrow.
            navGrid.Children.Add(backBoxView, 0, 1, 0, 2);

            var mainIcon = new Image()
            {
                Source = EvsaRix.Models.Enums.Extensions.DescriptionAttribute(HarmonySelectPart.SelectPartIcon),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            navGrid.Children.Add(mainIcon, 1, 1);

           

            lblHeading = new CustomLabelMedium()
            {
                FontSize = UIHelper.FontSizeScaleConverter(15),
                TextColor = Color.FromHex(HarmonyStandards.ColorThree.DescriptionAttribute()),
                Text = "Which part do you want to practice?",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            navGrid.Children.Add(lblHeading, 1, 2);

            StackLayout layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The list is built from a snapshot of parts taken at construction time. Later changes
            // to the collection do not redraw these rows.
            PartListStack = CreatePartList(parts.ToList());
            layout.Children.Add(PartListStack);
            navGrid.Children.Add(layout, 1, 5);
            MainContainer.Children.Add(navGrid);

            

        }

        /// <summary>
        /// Returns a vertical stack with one frame per part: a numbered note image plus the part
        /// title. Each frame carries its own tap recognizer, so the sender handed to selectPart is
        /// that Frame. An empty list, or an error partway through, returns the stack as far as it
        /// was built.
        /// </summary>
        public StackLayout CreatePartList(List<SelectPartsViewModel> partsList)
        {       
            mainStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            
            try
            {
                if (partsList.Count == 0)
                {
                    return mainStack;
                }

                for (int i = 0; i < partsList.Count; i++)
                {
                    var recognizer = new TapGestureRecognizer();

                    // Row images are numbered from 1, so the first part shows
                    // hh_Select_Part_1.png. selectPart reads this number back from the image name
                    // to find the part.
                    int uriBuilder = i + 1;

                    var NoteTapped = new Image()
                    {
                        HeightRequest = 45,
                        WidthRequest = 45,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = 10,
                        Source = "hh_Select_Part_" + uriBuilder + ".png"
                    };

                    if (tapped == true)
                    {
                        innerFrame = new Frame
                        {
                            HasShadow = false,
                            Padding = 0,
                            CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                            HeightRequest = 45,
                            BackgroundColor = Color.Transparent,
                            BorderColor = Color.Black
                        };
                    }
                    else
                    {
                        innerFrame = new Frame
                        {
                            HasShadow = false,
                            Padding = 0,
                            CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                            HeightRequest = 45,
                            BackgroundColor = Color.Transparent
                        };
                    }


                    innerFrame.Margin = new Thickness(0, 0, 0, 0);

                    // The recognizer is attached to the frame and not the wrapper, so tap events
                    // report the Frame whose content selectPart then inspects.
                    innerFrame.GestureRecognizers.Add(recognizer);

                    innerWrapper = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 45,
                        Spacing = 20,
                        Padding = 0,
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    recognizer.Tapped += (s, e) =>
                    {
                        onPartTapped(s, e);
                    };

                    // The image must stay the first child and the title the second. selectPart and
                    // UnselectPart look them up by position.
                    innerWrapper.Children.Add(NoteTapped);

                    if (tapped == true)
                    {
                        var partEntry = new CustomTextBox
                        {
                            Placeholder = partsList[i].Title,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = UIHelper.FontSizeScaleConverter(15),
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        innerWrapper.Children.Add(partEntry);
                    }
                    else
                    {
                        var partText = new CustomLabelMedium
                        {
                            Text = partsList[i].Title,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = UIHelper.FontSizeScaleConverter(15)
                        };

                        innerWrapper.Children.Add(partText);
                    }

                    innerFrame.Content = innerWrapper;

                    mainStack.Children.Add(innerFrame);
                }

                return mainStack;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return mainStack;
            }

        }

        void ConstructFooter()
        {
            footerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 10
            };

            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });

            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            SelectPartFrame = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Grayscale.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                HasShadow = true
            };

            SelectPartStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            SelectPartLabel = new CustomLabelMedium()
            {
                Text = "Select Part",
                TextColor = Color.FromHex(HarmonyStandards.ColorOne.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };

            var ContinueTapGestRegn = new TapGestureRecognizer();
            ContinueTapGestRegn.Tapped += (s, e) => { OnContinueTapped(s, e); };
            SelectPartFrame.GestureRecognizers.Add(ContinueTapGestRegn);

            SelectPartFrame.IsVisible = true;

            SelectPartStack.Children.Add(SelectPartLabel);

            SelectPartFrame.Content = SelectPartStack;

            footerGrid.Children.Add(SelectPartFrame, 1, 1);

            MainContainer.Children.Add(footerGrid);

        }

        private void onPartTapped(object sender, EventArgs e)
        {
            selectPart(sender);
        }

        /// <summary>
        /// Restores the previously selected row, switches the footer button to its active colors,
        /// and marks the tapped frame as selected. Any error, such as a bad cast or an index out of
        /// range, is only reported.
        /// </summary>
        public void selectPart(object sender)
        {
            try
            {
                if (unSelectedFrame != null)
                {
                    UnselectPart(unSelectedFrame);
                }


                Frame frame = (Frame)sender;


                if (frame != null)
                {
                    SelectPartFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorFive.DescriptionAttribute());
                    SelectPartLabel.TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute());

                    var stackLayout = (StackLayout)frame.Content;
                    var children = stackLayout.Children;
                    ImageSource curr_image_source = ((Image)children[0]).Source;

                    imageSource = curr_image_source;

                    // Gets the part position from the row image name by taking the fourth
                    // underscore-separated piece and dropping the extension: hh_Select_Part_3.png
                    // gives 3, then 3 - 1 = 2. The name must follow that pattern, or parsing
                    // throws and the selection is skipped.
                    int index = int.Parse(curr_image_source.ToString().Split('_')[3].Split('.')[0]) - 1;

                    selectedTrackIndex = parts[index].VisualTracksIndex;

                    // Stored only after the index has been parsed, so a failed parse leaves the
                    // earlier selection unset (it was already restored above).
                    unSelectedFrame = frame;


                    if (tapped == false)
                    {
                        // In label mode the row is filled and its image swapped for the note
                        // picture. The original image was saved to imageSource above, so
                        // UnselectPart can restore it, and re-tapping the same row restores it
                        // before parsing again.
                        frame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorTwo.DescriptionAttribute());
                        ((CustomLabelMedium)children[1]).TextColor = Color.White;
                        ((Image)children[0]).Source = "hh_Select_Part_note.png";
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }


        }

        /// <summary>
        /// Returns a selected row to its idle look. The second child may be a label or a text box
        /// depending on which style CreatePartList used. The image is reset from imageSource, which
        /// holds the image of the last selected row.
        /// </summary>
        public void UnselectPart(Frame frame)
        {
            var stackLayout = (StackLayout)frame.Content;
            var children = stackLayout.Children;
            frame.BackgroundColor = Color.Transparent;

            if (children[1].GetType() == typeof(CustomLabelMedium))
            {
                ((CustomLabelMedium)children[1]).TextColor = Color.Black;
            }
            else
            {
                ((CustomTextBox)children[1]).TextColor = Color.Black;
            }

            ((Image)children[0]).Source = imageSource;
        }

        private async void BackTapped(object sender, EventArgs e)
        {
            if (isNavigating)
            {
                return;
            }
            isNavigating = true;

            // The footer button is reset to its inactive gray before the page is removed.
            SelectPartFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Grayscale.DescriptionAttribute());
            SelectPartLabel.TextColor = Color.FromHex(HarmonyStandards.ColorOne.DescriptionAttribute());

            try
            {
                App.CurrentEvsaRix.RemovePageSafe(this);
            }
            catch (Exception ex)
            {
                // The flag is cleared only when removal fails, so the user can try again. After a
                // successful removal it stays set.
                isNavigating = false;
                Crashes.TrackError(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // While a navigation is already running, true is returned without removing the page a
            // second time.
            if (isNavigating)
            {
                return true;
            }
            isNavigating = true;

            SelectPartFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Grayscale.DescriptionAttribute());
            SelectPartLabel.TextColor = Color.FromHex(HarmonyStandards.ColorOne.DescriptionAttribute());
            App.CurrentEvsaRix.RemovePageSafe(this);

            // Returning true stops the platform's default back handling. The page is removed
            // through RemovePageSafe instead.
            return true;
        }

        public async void OnContinueTapped(object sender, EventArgs e)
        {


            if (isNavigating)
            {
                return;
            }

            isNavigating = true;

            SelectPartContinue();
            // The flag is cleared right after SelectPartContinue returns, since that method runs
            // without awaiting, so the guard only blocks taps that arrive during the call.
            isNavigating = false;
        }

        /// <summary>
        /// Finishes the selection: computes screenDTO.bars from the busiest track, copies the song
        /// and part details into screenDTO, logs the chosen part and pushes either the help overlay
        /// or the song page. It does nothing until a row has been selected.
        /// </summary>
        public void SelectPartContinue()
        {
            if (unSelectedFrame == null)
            {
                return;
            }

            try
            {
                if (screenDTO.VisualTracks != null)
                {
                    int trackIndex = 0;
                    int noteCount = 0;
                    length_count = 0;

                    // Picks the track with the most note groups. A strict greater-than keeps the
                    // earliest track on ties, so counts 4, 6, 6 choose track 1.
                    for (int i = 0; i < screenDTO.VisualTracks.Count; i++)
                    {
                        if (screenDTO.VisualTracks[i].Notes.Count > noteCount)
                        {
                            trackIndex = i;
                            noteCount = screenDTO.VisualTracks[i].Notes.Count;
                        }
                    }

                    Track track = screenDTO.VisualTracks[trackIndex];
                    double duration = 0;
                    int noteIndex = 0;

                    // Adds one length per note group of that track, taken from the note at
                    // noteIndex. noteIndex changes only when a note is shorter than duration,
                    // which starts at 0. For groups [1.0, 0.5] and [2.0], the total is 1.0 + 2.0 =
                    // 3.0.
                    for (int i = 0; i < track.Notes.Count; i++)
                    {
                        List<Note> notes = track.Notes[i];

                        for (int j = 0; j < notes.Count; j++)
                        {
                            if (duration > notes[j].Length)
                            {
                                duration = notes[j].Length;
                                noteIndex = j;
                            }
                        }

                        length_count += notes[noteIndex].Length;
                    }
                }

                screenDTO.bars = length_count;
                
                // The mixer delay is taken from the stored record delay before the practice page
                // is opened.
                Manager.SoundMixer.SetDelay(Manager.CommsManager.GetRecordDelay());
                screenDTO.SongTitle = selectedSong.Title;
                screenDTO.index = selectedTrackIndex;
                screenDTO.partNameOverides = jsonOverrides;
                screenDTO.SongBookID = selectedSong.SongBookID;
                screenDTO.IsDefault = selectedSong.IsDefault;
                screenDTO.IsSongbookOwner = selectedSong.IsSongbookOwner;
                screenDTO.SongbookOwnerID = selectedSong.SongbookOwnerID;
                screenDTO.SongBookName = selectedSong.SongBookName;
                screenDTO.SongMediaTitle = selectedSong.SongMediaName;

                var selectedPartTitle = screenDTO.VisualTracks[selectedTrackIndex].Name;
                // Spaces become underscores so the title can form an event name, for example Lead
                // Vocal becomes Lead_Vocal_Selected.
                selectedPartTitle = selectedPartTitle.Replace(" ", "_");


                fireAnalyticalEvents.LogEvent(selectedPartTitle + "_Selected");

                // Until the overlay has been seen, the help page is shown first. Otherwise the
                // song page opens directly. Both pages are built with the same screenDTO.
                if (!Manager.CommsManager.GetOverlaySeen())
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Practice_Help.DescriptionAttribute());
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<PracticeHelp, SongScreenDTO>(screenDTO);
                }
                else
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Practice_Help.DescriptionAttribute());
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SongPage, SongScreenDTO>(screenDTO);
                }


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message.ToString());
                Crashes.TrackError(ex);
            }


        }

         
    }
}
