/*
 * Shows a popup where the user picks a new tempo for the current song, either by typing a BPM or
 * by dragging a slider limited to 40–220, and keeps the text box, the slider and the bpm field in
 * step. The constructor seeds bpm from the song DTO, then builds the close button and content
 * grid, then the footer, so MainContainer receives them in that order. Saving closes the popups
 * and shows a TempoLoader. On a worker thread it may write the tempo to the song library, reloads
 * the MIDI while keeping each track's volume, and reloads the song page with the updated DTO.
 * Background taps and the close icon dismiss the popup without saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Common;
using Plugin.InputKit.Shared.Controls;
using Device = Xamarin.Forms.Device;
using EvsaRix.LocalDB;
using EvsaRix.App.Enigne;
using CocosSharp;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.Enigne.Helpers;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models;
using EvsaRix.Platform.Interfaces.FileHandler;
using Xamarin.Forms.PlatformConfiguration;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using EvsaRix.Models.Session;
using Rg.Plugins.Popup.Pages;
using Microsoft.AppCenter.Analytics;
using ObsaVia.DTO.Device;
using EvsaRix.Models.Enums;
using EvsaRix.Sheetmusic;
using EvsaRix.App.CustomControls;
using EvsaRix.Communications;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using CheckBox = Plugin.InputKit.Shared.Controls.CheckBox;

namespace EvsaRix.App
{
    public partial class ChangeTempoScreen : PopupPage
    {
        Grid navBarGrid;
        Grid BodyGrid;
        CustomTextBox BpmTextBox;
        CustomSlider BpmSlider;
        /// <summary>
        /// Starting value only; the constructor replaces it from the DTO. After that it changes
        /// through the slider handler and valid text entries, and SaveTapped reads it.
        /// </summary>
        int bpm = 125; 
        /// <summary>
        /// Song being edited; SaveTapped writes BpmOverride into it and then replaces it with the
        /// DTO returned by LoadMidi.
        /// </summary>
        SongScreenDTO DTO;
        /// <summary>
        /// Shared by the checkbox command and onFrameTapped, which both recolor this frame's border
        /// from the checkbox state.
        /// </summary>
        Frame saveTempoFrame;
        CheckBox saveCheckbox;
       

        public ChangeTempoScreen(SongScreenDTO dto)
        {
            InitializeComponent();
            DTO = dto;
           // An override above zero wins over the song's own tempo, so a song with bpm 118 and
           // BpmOverride 132 opens at 132, and with override 0 it opens at 118. The value is not
           // range-checked here, so the text box shows it as it is.
           bpm = dto.BpmOverride > 0 ? dto.BpmOverride : (int)dto.bpm;
           
            // Lets a tap outside the popup dismiss it, which goes through OnBackgroundClicked.
            this.CloseWhenBackgroundIsClicked = true;
           
            // ConstructNavbar also builds and inserts the content grid, so it runs before
            // ConstructFooter for the footer to be added to MainContainer after it.
            ConstructNavbar();
            ConstructFooter();

            var dismissWidthTest = UIHelper.ConvertPxToDip(90);
            var dismissHeightTest = UIHelper.ConvertPxToDip(560);

        }

        void ConstructNavbar()
        {
            // Three rows: a strip for the close button, a gap, and a star row. The content grid is
            // placed to span the last two.
            navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            #region Row Definitions
            navBarGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(80)
            });
            navBarGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(60)
            });
            navBarGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            #endregion

            #region Column Definitions
            // The 3:4:3 star columns put the close icon in the right-hand column.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(3, GridUnitType.Star)
            });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(4, GridUnitType.Star)
            });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(3, GridUnitType.Star)
            });
            #endregion

            // Invisible box that widens the tap target around the small close icon; it shares the
            // icon's recognizer.
            var navMenuTapHolder = new BoxView
            {
                 HeightRequest = UIHelper.ConvertPxToDip(40),
                 WidthRequest = UIHelper.ConvertPxToDip(100),
                 HorizontalOptions = LayoutOptions.StartAndExpand,
                 BackgroundColor = Color.Transparent
            };
            
            var navMenuTap = new TapGestureRecognizer();
            navMenuTap.Tapped += (s, e) => { OnClose(s, e); };
            navMenuTapHolder.GestureRecognizers.Add(navMenuTap);
            
            var navMenu = new Image
            {
                Source = "hh_popup_close_white.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };
           
            // The margin is set on MainContainer, so it offsets the whole popup, including the
            // footer added later.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Margin = new Thickness(0, 30, 0, 0); //stagger from status bar
            }
            else
            {
                MainContainer.Margin = new Thickness(0, 20, 0, 0); //stagger from status bar
            }

            navMenu.GestureRecognizers.Add(navMenuTap);

            // Both sit in column 2, row 0, with the icon added last so it draws above the
            // transparent box.
            navBarGrid.Children.Add(navMenuTapHolder,2,0);
            navBarGrid.Children.Add(navMenu,2,0);

            var bodyGridWithTimer = ConstructContentView();
            // Arguments are left, right, top, bottom, which means columns 0–2 and rows 1–2, so the
            // content spans the full width below the close strip.
            navBarGrid.Children.Add(bodyGridWithTimer,0,3,1,3);
            
            MainContainer.Children.Add(navBarGrid);
        }

      

        Grid ConstructContentView()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Eleven rows alternate fixed pixel heights with star spacers. Content goes in rows
            // 0–1 (header image), 3 (title), 5 (BPM entry), 7 (slider) and 8 (save option), and
            // the rest is spacing.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) }); //5    
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(120) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) }); 
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) }); //spacer
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            // The 10:80:10 columns give side margins; every control except the header image goes
            // in the middle column.
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var HeadImageView = new Image
            {
                Source = EvsaRix.Models.Enums.AddSongProcess.add.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
            };


            // Spans all three columns and rows 0–1.
            BodyGrid.Children.Add(HeadImageView,0,3,0,2);

            var tempoHeader = new CustomLabelMedium
            {
                Text = "Change the Tempo",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(18),
                TextColor = Color.White
            };

            
            // The two-argument form is column, row: column 1, row 3.
            BodyGrid.Children.Add(tempoHeader,1,3);

            var BpmEnterContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            var orLineImage = new Image()
            {
                Source = EvsaRix.Models.Enums.AddSongProcess.orLine.DescriptionAttribute(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            
            var orText = new CustomLabelMedium()
            {
                Text = "=",
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };

            var bpmFrame = new Frame()
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                BackgroundColor = Color.White,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10)
            };

            var bpmLabel = new CustomLabelMedium()
            {
                Text = "BPM",
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.textPurple.DescriptionAttribute())
            };


            var absLayoutBpm = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // Starts with the current bpm. The numeric keyboard only shapes input, so OnBpmTextSet
            // still parses and range-checks the text.
            BpmTextBox = new CustomTextBox()
            {
                Text = bpm.ToString(),
                PlaceholderColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute())
            };

            // Focus clears the box and unfocus parses it. Together they mean that leaving the box
            // empty restores 125, not the previous value.
            BpmTextBox.Focused += (s, e) => { BpmInputFocus(s, e); };
            BpmTextBox.Unfocused += (s, e) => { OnBpmTextSet(s, e); };

            absLayoutBpm.Children.Add(BpmTextBox);
            absLayoutBpm.Children.Add(bpmLabel);
            bpmFrame.Content = absLayoutBpm;


            BpmEnterContainer.Children.Add(orLineImage);
            BpmEnterContainer.Children.Add(orText);
            BpmEnterContainer.Children.Add(bpmFrame);

            BodyGrid.Children.Add(BpmEnterContainer, 1,5);

            var bpmSliderContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // The end labels are fixed text that match the slider's Minimum and Maximum below, so
            // the two need to change together.
            var slowNotation = new CustomLabelMedium()
            {
                Text = "40",
                FontSize = UIHelper.FontSizeScaleConverter(10),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            var fastNotation = new CustomLabelMedium()
            {
                Text = "220",
                FontSize = UIHelper.FontSizeScaleConverter(10),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            bpmSliderContainer.Children.Add(slowNotation);

            // The range 40–220 matches the check in OnBpmTextSet.
            BpmSlider = new CustomSlider()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MaxColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute()),
                MinColor = Color.FromHex("#8236FF"),
                Maximum = 220.0,
                Minimum = 40,
                Value = bpm,
                ThumbColor = Color.Black,
                ThumbImage = "HH_Add_Song_Slider_Icon.png",
            };

            // Subscribed after Value is set in the initializer, so the starting value does not
            // echo back into the text box or bpm.
            BpmSlider.ValueChanged += (object sender, ValueChangedEventArgs args) => { OnSliderValueChanged(sender, args); };

            bpmSliderContainer.Children.Add(BpmSlider);
            bpmSliderContainer.Children.Add(fastNotation);

           
            BodyGrid.Children.Add(bpmSliderContainer, 1,7);


            //SAVE TEMPO
            
            saveTempoFrame = new Frame()
            {
                HeightRequest = UIHelper.ConvertPxToDip(400),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                BackgroundColor = Color.FromHex("#3A3953"),
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(30), 0, UIHelper.ConvertPxToDip(30), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10)
            };

            // Tapping anywhere on the frame toggles the checkbox, so the whole panel acts as its
            // hit area.
            var saveFrameTap = new TapGestureRecognizer();
            saveFrameTap.Tapped += (s, e) => { onFrameTapped(s, e); };
            saveTempoFrame.GestureRecognizers.Add(saveFrameTap);

            var saveTempoContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            var saveCheckContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            var saveCheckLabel = new CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Save this new tempo for future sessions?",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(11),
                Margin = new Thickness(0,0,0,0)   
            };
            
            FormattedString formattedTextHelper = new FormattedString();
            // The leading newline puts the helper sentence on its own line beneath the question.
            formattedTextHelper.Spans.Add(new Span{Text = $"{Environment.NewLine}It will take a few moments to finalize this change and reload your song.",FontAttributes = FontAttributes.Italic,FontSize = UIHelper.FontSizeScaleConverter(11)});

            var saveTempoTextHelperLabel = new CustomLabelMedium
            {
                FormattedText = formattedTextHelper,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Unchecked at start, so saving writes nothing to the library unless the user opts in.
            saveCheckbox = new CheckBox
            {
                Text = "",
                Type = CheckBox.CheckType.Check,
                Color = Color.White,
                BoxSizeRequest = UIHelper.ConvertPxToDip(35),
                BorderColor = Color.White,
                CheckChangedCommand = new Command(()=>
                {
                    // The border turns blue when checked and purple otherwise; onFrameTapped
                    // applies the same rule.
                    saveTempoFrame.BorderColor = saveCheckbox.IsChecked ? Color.FromHex("#689ADD") : Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute());
                })
            };

            
            
            saveCheckContainer.Children.Add(saveCheckbox);
            saveCheckContainer.Children.Add(saveCheckLabel);
            saveTempoContainer.Children.Add(saveCheckContainer);
            saveTempoContainer.Children.Add(saveTempoTextHelperLabel);
            
            saveTempoFrame.Content = saveTempoContainer;

            // The save option is shown only for non-default songs. SaveTapped checks IsDefault
            // again, so a default song never updates the library even though saveCheckbox exists.
            if (!DTO.IsDefault)
            {
                BodyGrid.Children.Add(saveTempoFrame, 1,8);
            }
            return BodyGrid;
        }

        void ConstructFooter()
        {
            var footerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Row 0 holds the save button, row 1 is a gap and row 2 holds the SongBPM link.
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            
            var playFrameHolder = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.ButtonGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            var buttonTap = new TapGestureRecognizer();

            playFrameHolder.GestureRecognizers.Add(buttonTap);

            var buttonStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var buttonText = new CustomLabelMedium()
            {
                Text = "Save Tempo",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18)
            };

            // Tapping the green frame runs SaveTapped.
            var saveTapped = new TapGestureRecognizer();
            saveTapped.Tapped += (s, e) => { SaveTapped(s, e); };

            playFrameHolder.GestureRecognizers.Add(saveTapped);
            
           
            
            // Only the second span is colored as a link, but the tap recognizer covers the whole
            // label.
            var slightlyNervousText = new FormattedString();
            slightlyNervousText.Spans.Add(new Span { Text = "Still not sure? Try ", TextColor = Color.White,FontSize = UIHelper.FontSizeScaleConverter(13)});
            slightlyNervousText.Spans.Add(new Span { Text = "SongBPM.com", TextColor = Color.FromHex("#689ADD"),FontSize = UIHelper.FontSizeScaleConverter(13)});

            var slightlyNervousLabel = new CustomLabelMedium
            {
                FormattedText = slightlyNervousText,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0,0,0,0),
                BackgroundColor = Color.Transparent
            };

            // Transparent tap area for the link. Its margins push it 20 above and below its cell
            // and 10 past the right edge, and it starts 100 in from the left. It is added before
            // the label, so the label draws over it; both share the same recognizer.
            var moreInfoTap = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(100, -20, -10, -20),
                BackgroundColor = Color.Transparent
            };

            var moreInfoOpen = new TapGestureRecognizer();
            moreInfoOpen.Tapped += (s, e) => { MoreInfoTapped(s, e); };

            slightlyNervousLabel.GestureRecognizers.Add(moreInfoOpen);
            moreInfoTap.GestureRecognizers.Add(moreInfoOpen);
            
            //SpacerGrid

            footerGrid.Children.Add(moreInfoTap, 0, 3, 2, 3);
            footerGrid.Children.Add(slightlyNervousLabel, 0, 3,2,3);
            
            //PlayGrid
            buttonStackLayout.Children.Add(buttonText);
            playFrameHolder.Content = buttonStackLayout;
            // Column 1, row 0: the middle column, so the button gets the same side margins as the
            // content.
            footerGrid.Children.Add(playFrameHolder, 1, 0);
            MainContainer.Children.Add(footerGrid);
        }

        /// <summary>
        /// Pops every popup, not just this one, and then hands off to the base class. CloseAllPopup
        /// is not awaited, so the base call runs before popping finishes.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            return base.OnBackgroundClicked();
        }

         /// <summary>
         /// Flips the checkbox and sets the border directly, so the frame matches the new state
         /// whether or not setting IsChecked in code raises CheckChangedCommand.
         /// </summary>
         private async void onFrameTapped(object sender, EventArgs e)
         {
             saveCheckbox.IsChecked = !saveCheckbox.IsChecked;
             saveTempoFrame.BorderColor = saveCheckbox.IsChecked ? Color.FromHex("#689ADD") : Color.FromHex(EvsaRix.Models.Enums.HarmonyStandards.borderPurple.DescriptionAttribute());
        }

         /// <summary>
         /// Declared async void, so callers cannot await it; the popping finishes after the caller
         /// has moved on.
         /// </summary>
         private async void CloseAllPopup()
         {
             await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
         }

         private void MoreInfoTapped(object sender, EventArgs args)
         {
             // The returned task is not awaited; the browser opens asynchronously.
             Launcher.OpenAsync("https://songbpm.com/");
         }
         
         /// <summary>
         /// Closes every popup first, then runs the reload behind a TempoLoader on a worker thread.
         /// </summary>
         private async void SaveTapped(object sender, EventArgs e)
         {
             CloseAllPopup();
            
             ExecuteWhileTempoLoader(() =>
             {
                  
                 // The library write needs both a non-default song and a ticked checkbox. The
                 // tempo is stored against SongId with the note value "quarter".
                 if (!DTO.IsDefault)
                 {
                     if (saveCheckbox.IsChecked)
                     {
                         var songList = new SongList();
                         songList.UpdateTempo(DTO.SongId, bpm ,"quarter"); //update the DB
                     }
                 }
                
                 var mixer = EvsaRix.App.Enigne.Manager.SoundMixer;

                 // Volumes are captured by track name before ClearAllParts so they can be
                 // reapplied to the reloaded tracks. Dictionary.Add throws if two tracks share a
                 // name.
                 Dictionary<string, float> trackVolumes = new Dictionary<string, float>();
                 foreach (var track in mixer.audioTracks)
                 {
                     trackVolumes.Add(track.name, mixer.GetTrackVolume(track.name));
                 }
                 
                 // Clears every part, then re-adds the clave part from common assets before the
                 // MIDI is loaded.
                 mixer.ClearAllParts();
                 mixer.AddPartAndPrepare("clave", File.OpenRead(DependencyService.Get<EvsaRix.Platform.Interfaces.FileHandler.IFileHandler>().GetCommonAssetPath("clave.wav")), 1.0f, false, false, true);
                 
                 // Written into the DTO before that DTO is passed to LoadMidi.
                 DTO.BpmOverride = bpm;
                 
                 var songtitleFormat = ValidationHelper.RemoveSpecialCharacters(DTO.SongTitle); 
                 // The path is the session user's app data folder, then the song title with
                 // special characters removed, then the media title.
                 var loaderpath = Path.Combine(DependencyService.Get<EvsaRix.Platform.Interfaces.FileHandler.IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId), songtitleFormat, DTO.SongMediaTitle);
                 // LoadMidi returns a DTO that replaces the field; that DTO is what gets passed to
                 // the song page below.
                 DTO = mixer.LoadMidi(Database.Instance.GetEncryptedFile(loaderpath), DTO, DependencyService.Get<EvsaRix.Platform.Interfaces.FileHandler.IFileHandler>().GetCommonAssetPath("roland.sf2"));
                 
                 foreach (var volume in trackVolumes)
                 {
                     // Saved volumes are divided by 100 on the way back, so a value of 80 read
                     // from GetTrackVolume is passed as 0.8.
                     mixer.AdjustTrackVolume(volume.Key, volume.Value/100);
                 }
                 
                 // Hands the updated DTO to the app-level reload for SongPage.
                 App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructorNoLoader<SongPage,SongScreenDTO>(DTO);
             });
         }

         /// <summary>
         /// Shows a TempoLoader while job runs on the thread pool, then schedules the loader's
         /// removal on the main thread.
         /// </summary>
         public void ExecuteWhileTempoLoader(Action job)
         {
             try
             {
                 // A UniversalPopup on top of the stack is popped first so the loader does not sit
                 // over it; this pop is not awaited.
                 if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is UniversalPopup)
                 {
                     Application.Current.MainPage.Navigation.PopPopupAsync();
                 }
                 var loadingPage = new TempoLoader(false, "");

                 // Pushing the loader is posted to the main thread while the job starts right
                 // away, so the job can begin before the loader is visible.
                 Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage); });
                 // ContinueWith runs whether job completes or throws, so removal of the loader is
                 // scheduled in either case.
                 Task.Run(job).ContinueWith((e) =>
                 {
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         try
                         {
                             // Errors raised by the removal are reported to App Center and do not
                             // escape the continuation.
                             Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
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
                 // Catches only failures raised while setting up; exceptions from job stay inside
                 // the task.
                 Crashes.TrackError(ex);
             }
         }

         void OnBpmTextSet(object sender, EventArgs e)
         {
             int bpmSet;
             try
             {
                 // Empty text, as left after focus cleared the box, becomes 125 before parsing.
                 if (BpmTextBox.Text == "")
                 {
                     BpmTextBox.Text = "125";
                 }
                 
                 // Convert.ToInt16 throws FormatException for non-numeric text such as "12a" and
                 // OverflowException beyond the short range, such as "40000". Both land in the
                 // catch and reset to 125.
                 bpmSet = Convert.ToInt16(BpmTextBox.Text);
                 // The valid range matches the slider: "30" or "250" reset to 125, while "130" is
                 // accepted.
                 if (bpmSet < 40 || bpmSet > 220)
                 {
                     ResetBpmTextBox();
                 }
                 else
                 {
                     // The slider update is posted to the main thread while bpm is set at once;
                     // the ValueChanged that follows writes the same value back.
                     Device.BeginInvokeOnMainThread((() => { BpmSlider.Value = bpmSet; }));
                     bpm = bpmSet;
                 }
             }
             catch (Exception ex)
             {
                 ResetBpmTextBox();
                 Crashes.TrackError(ex);
             }
         }
         /// <summary>
         /// Sets the text and the slider to 125 but not bpm. bpm follows only when the slider's
         /// value actually changes and raises ValueChanged.
         /// </summary>
         void ResetBpmTextBox()
         {
             BpmTextBox.Text = "125";
             BpmSlider.Value = 125;
         }
         
         void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
         {
             // Rounds to a whole BPM with Math.Round's default round-half-to-even rule: 120.6
             // becomes 121 and 120.5 becomes 120.
             var val = Math.Round(args.NewValue);
             BpmTextBox.Text = val.ToString();
             bpm = (int)val;
         }

         /// <summary>
         /// Pops only the topmost popup, unlike a background tap, which pops them all.
         /// </summary>
         private async void OnClose(object sender, EventArgs e)
         {
             await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
         }

         /// <summary>
         /// Clears the box on focus so typing replaces the old value instead of adding to it.
         /// </summary>
         public void BpmInputFocus(object sender, EventArgs e)
         {
             BpmTextBox.Text = "";
         }
    }
}
