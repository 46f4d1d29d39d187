/*
 * Builds its whole screen in code: a full-size background image with MainContainer above it,
 * filled top to bottom by the Construct methods. Its state is split in two. The page itself holds
 * pageIndex and the isRunning, isPlaying and timerRunning flags. The shared PhotoScanViewModel
 * holds the lists and dictionaries that TakeScanPage keeps filling: AlbumPaths, PhotoList,
 * ScansReady, BlobLocations and RotatedImages. A one-second UI timer keeps the preview label in
 * step with ScansReady. The actions that leave the page go through App's thread-safe navigation
 * helpers and are guarded by isRunning so a second tap does nothing.
 */
using System;
using System.Linq;
using System.Threading;
using EvsaRix.App.AddSong.TakePhoto;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace EvsaRix.App.TakePhoto
{
    /// <summary>
    /// Review of the scanned pages, pushed by TakeScanPage. One page is shown at a time with its
    /// scan-and-play preview; the user can retake it, add another page, or save the song, which
    /// sends the uploaded pages for mapping and moves on to TakeProcessingPage.
    /// </summary>
    public class TakeReviewSelectionPage : ContentPage
    {
        /// <summary>
        /// Shared with TakeScanPage. This page reads it and also writes ShowScanAndPlayHelp.
        /// </summary>
        private PhotoScanViewModel PhotoScan;
        /// <summary>
        /// Used only by OnSaveSong to send the uploaded pages for mapping.
        /// </summary>
        private UploadSongImages songBLL = new UploadSongImages();
        IFireAnalyticalEvents fireAnalyticalEvents;

        AbsoluteLayout absLayout;
        StackLayout MainContainer;
        Image pageImage;
        Image imgPrev;
        Image imgNext;
        Image imgPlay;
        Frame retakeBtn;
        CustomLabelMedium lblPageNumber;
        CustomLabelMedium lblPreviewStatus;
        CustomLabelMedium lblError;

        // Zero-based position of the page on screen; "RetakeImage" sends its number in PhotoList.
        int pageIndex;
        // The number TakeScanPage gave the page on screen: its file name and its key in
        // ScansReady, BlobLocations and the sound mixer.
        int PageNumber => PhotoScan.PhotoList[pageIndex];
        /// <summary>
        /// Set by retake, add page and save, so a second tap does nothing until it is cleared.
        /// OnAppearing clears it, and so does a failed save.
        /// </summary>
        bool isRunning = false;
        /// <summary>
        /// True from a successful Play until StopPreview; it decides whether the play button stops
        /// or starts.
        /// </summary>
        bool isPlaying = false;
        /// <summary>
        /// Serves both as the guard against starting a second timer and as the stop signal. The
        /// timer callback returns it, so the timer ends at the first tick after it turns false.
        /// </summary>
        bool timerRunning = false;

        public TakeReviewSelectionPage(PhotoScanViewModel photoScan)
        {
            PhotoScan = photoScan;
            // Analytics events are logged through the platform's implementation of this interface.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            NavigationPage.SetHasNavigationBar(this, false);

            // After a retake TakeScanPage sets returnToIdx to the page's number, so the review
            // opens on that page.
            pageIndex = Math.Max(0, PhotoScan.PhotoList.IndexOf(PhotoScan.returnToIdx));

            absLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };
            Image bckImg = new Image
            {
                Source = "hh_carousel_welcome_background.png",
                Aspect = Aspect.Fill,
            };
            MainContainer = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Both children take the whole layout (proportional rectangle 0,0,1,1). MainContainer
            // is added second, so it draws over the background.
            absLayout.Children.Add(bckImg, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absLayout.Children.Add(MainContainer, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Content = absLayout;

            if (Device.RuntimePlatform == Device.iOS)
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 0);
            }

            // Same top-to-bottom order as UploadReviewSelectionPage.
            ConstructNavbar();
            // Each Construct method appends to MainContainer, so this call order is the on-screen
            // order. ConstructContentView must run before ShowPage, because it creates the views
            // ShowPage sets.
            ConstructContentHeader();
            ConstructContentView();
            ConstructContentFooter();
            ConstructFooter();

            // pageIndex is already set; a returnToIdx missing from PhotoList gives IndexOf -1,
            // which the Math.Max above turns into the first page. Example: PhotoList 1,2,4 with
            // returnToIdx 4 opens index 2; with returnToIdx 3 it opens index 0.
            ShowPage();
            // Starts the timer here; the guard makes the later call from OnAppearing do nothing
            // while this timer is still alive.
            StartStatusTimer();

            // TakeScanPage asks for the help after an ordinary scan, not after a retake. The popup
            // is pushed on the UI thread after this page.
            if (PhotoScan.ShowScanAndPlayHelp)
            {
                // The flag lives on the shared view model, so clearing it first means a later
                // review page built from the same PhotoScan does not show the help again.
                PhotoScan.ShowScanAndPlayHelp = false;
                App.CurrentEvsaRix.PushPopupToNavigationSafe<ScanAndPlayHelp>();
            }
        }

        /// <summary>
        /// Runs again when this page returns to the top. It re-enables the guarded buttons and
        /// restarts the timer that OnDisappearing stopped.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isRunning = false;
            StartStatusTimer();
        }

        /// <summary>
        /// The previews are made in the background by TakeScanPage; the status follows ScansReady
        /// while the page is shown.
        /// </summary>
        void StartStatusTimer()
        {
            if (timerRunning)
                return;
            timerRunning = true;
            // Device.StartTimer runs the callback on the UI thread and repeats it while the
            // callback returns true.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The flag may have turned false since the last tick; no update is made once the
                // page has gone.
                if (timerRunning)
                    UpdatePreviewStatus();
                return timerRunning;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Ends the status timer at its next tick and silences any preview so the mixer does
            // not keep playing under another page.
            timerRunning = false;
            StopPreview();
        }

        private void ConstructNavbar()
        {
            // A height of 238 px of which the two rows take 161 + 65 = 226. The star columns 12.7
            // / 74.6 / 12.7 add up to 100, so the title column gets 74.6% of the width.
            Grid navbar = new Grid
            {
                HeightRequest = UIHelper.ConvertPxToDip(238),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };

            navbar.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(161),
            });
            navbar.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(65),
            });

            navbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(12.7, GridUnitType.Star),
            });
            navbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(74.6, GridUnitType.Star),
            });
            navbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(12.7, GridUnitType.Star),
            });

            CustomLabelMedium header = new CustomLabelMedium
            {
                Text = "Review Song",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            navbar.Children.Add(header, 1, 0);

            //Back Button
            BoxView bckBtnContainer = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent,
            };
            // One recognizer serves both the transparent box, whose negative margins widen the
            // tappable area, and the arrow image drawn in the same cell.
            TapGestureRecognizer backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) =>
            {
                // Back behaves exactly like "ADD A PAGE".
                BtnBackTapped(s, e);
            };
            bckBtnContainer.GestureRecognizers.Add(backTap);
            Image bckBtnImage = new Image
            {
                Source = UniversalImages.Back.DescriptionAttribute<UniversalImages>(),
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(40),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 0),
            };
            bckBtnImage.GestureRecognizers.Add(backTap);
            navbar.Children.Add(bckBtnContainer, 0, 0);
            navbar.Children.Add(bckBtnImage, 0, 0);

            //Help: the scan-and-play help of this page
            Image helpImage = new Image
            {
                Source = UniversalImages.HelpIcon.DescriptionAttribute<UniversalImages>(),
                HeightRequest = UIHelper.ConvertPxToDip(55),
                WidthRequest = UIHelper.ConvertPxToDip(55),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 15, 0),
            };
            TapGestureRecognizer helpTap = new TapGestureRecognizer();
            helpTap.Tapped += (s, e) =>
            {
                // Pushes the same popup the constructor may have shown; it can be opened any
                // number of times.
                App.CurrentEvsaRix.PushPopupToNavigationSafe<ScanAndPlayHelp>();
            };
            helpImage.GestureRecognizers.Add(helpTap);

            // On iOS these margins replace the ones set above, moving each navbar item 20 down.
            if (Device.RuntimePlatform == Device.iOS)
            {
                bckBtnImage.Margin = new Thickness(10, 20, 0, 0);
                header.Margin = new Thickness(0, 20, 0, 0);
                bckBtnContainer.Margin = new Thickness(0, 20, 0, 0);
                helpImage.Margin = new Thickness(0, 20, 0, 0);
            }

            navbar.Children.Add(helpImage, 2, 0);

            MainContainer.Children.Add(navbar);
        }

        private void ConstructContentHeader()
        {
            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(170),
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0,
            };

            CustomLabelMedium pagesLbl = new CustomLabelMedium
            {
                Text = "Check each page and play its preview",
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, -20, 0, 0),
            };

            // Three fixed-width columns of 45, 630 and 45 px; the instruction label sits in the
            // middle column of the first row.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(62.194),
            };
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(100),
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(65),
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = UIHelper.ConvertPxToDip(45),
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = UIHelper.ConvertPxToDip(630),
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = UIHelper.ConvertPxToDip(45),
            });
            grid.Children.Add(pagesLbl, 1, 0);
            layout.Children.Add(grid);
            MainContainer.Children.Add(layout);
        }

        /// <summary>
        /// The page on screen: previous / "Page N of M" / next, the photo, its preview button and
        /// status, and the retake button.
        /// </summary>
        private void ConstructContentView()
        {
            // 95 px of side padding, matching the footer buttons below.
            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(95), 0, UIHelper.ConvertPxToDip(95), 10),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            ScrollView scroll = new ScrollView();

            StackLayout content = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Star columns 15 / 70 / 15: the arrows sit at the sides and the "Page N of M" label
            // in the wide middle.
            Grid pageNav = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(80),
            };
            pageNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            pageNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
            pageNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });

            imgPrev = PageArrow(UniversalImages.SongReviewPrevArrow, LayoutOptions.Start, OnPrevTapped);

            lblPageNumber = new CustomLabelMedium
            {
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            imgNext = PageArrow(UniversalImages.SongReviewNextArrow, LayoutOptions.End, OnNextTapped);

            pageNav.Children.Add(imgPrev, 0, 0);
            pageNav.Children.Add(lblPageNumber, 1, 0);
            pageNav.Children.Add(imgNext, 2, 0);

            // TakeScanPage measured the tallest photo as shown there; the review uses that height.
            pageImage = new Image
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 10),
            };
            // When TakeScanPage measured no height (zero or less), no height is requested and the
            // image keeps its default size.
            if (PhotoScan.MaxImageHeight > 0)
            {
                pageImage.HeightRequest = PhotoScan.MaxImageHeight;
            }

            StackLayout previewStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
            };
            imgPlay = new Image
            {
                Source = PhotoReviewImages.ReviewPlay.DescriptionAttribute<PhotoReviewImages>(),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(90),
                VerticalOptions = LayoutOptions.Center,
            };
            TapGestureRecognizer playTap = new TapGestureRecognizer();
            playTap.Tapped += (s, e) => OnPlayTapped(s, e);
            imgPlay.GestureRecognizers.Add(playTap);
            lblPreviewStatus = new CustomLabelMedium
            {
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.Center,
            };
            previewStack.Children.Add(imgPlay);
            previewStack.Children.Add(lblPreviewStatus);

            TapGestureRecognizer retakeTap = new TapGestureRecognizer();
            retakeTap.Tapped += (s, e) => OnRetakeTapped(s, e);
            retakeBtn = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Highlight.DescriptionAttribute<HarmonyStandards>()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(45),
                HasShadow = false,
                Content = new CustomLabelMedium
                {
                    Text = "RETAKE PAGE",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
            };
            retakeBtn.GestureRecognizers.Add(retakeTap);

            // Hidden until a save returns error messages from the mapping call.
            lblError = new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.HarmonyRed.DescriptionAttribute<HarmonyStandards>()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = false,
            };

            content.Children.Add(pageNav);
            content.Children.Add(pageImage);
            content.Children.Add(previewStack);
            content.Children.Add(retakeBtn);
            content.Children.Add(lblError);

            // Only the page block scrolls; the footer buttons added next stay below the scroll
            // view.
            scroll.Content = content;
            layout.Children.Add(scroll);
            MainContainer.Children.Add(layout);
        }

        public void ConstructContentFooter()
        {
            StackLayout footer = new StackLayout()
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(95), 0, UIHelper.ConvertPxToDip(95), 0),
                BackgroundColor = Color.Transparent,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(270),
            };

            // Both buttons are built by PillButton.
            Frame saveBtn = PillButton("SAVE SONG", "#FDA739", OnSaveSong);
            Frame addPageBtn = PillButton("ADD A PAGE", "#6899E0", OnAddPage);

            footer.Children.Add(saveBtn);
            footer.Children.Add(addPageBtn);

            MainContainer.Children.Add(footer);
        }

        /// <summary>
        /// Builds a tappable arrow image placed at the given side of its cell.
        /// </summary>
        static Image PageArrow(UniversalImages arrow, LayoutOptions side, EventHandler tapped)
        {
            Image image = new Image
            {
                Source = arrow.DescriptionAttribute<UniversalImages>(),
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                HorizontalOptions = side,
                VerticalOptions = LayoutOptions.Center,
            };
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            image.GestureRecognizers.Add(tap);
            return image;
        }

        /// <summary>
        /// The corner radius of 45 px is half the 90 px height, which makes both ends fully round.
        /// </summary>
        static Frame PillButton(string text, string hexColor, EventHandler tapped)
        {
            Frame button = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(hexColor),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(45),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = false,
                Content = new CustomLabelMedium
                {
                    Text = text,
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
            };
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            button.GestureRecognizers.Add(tap);
            return button;
        }

        /// <summary>
        /// Empty space below the buttons, as on UploadReviewSelectionPage.
        /// </summary>
        void ConstructFooter()
        {
            // Two rows of 65 and 90 px inside a 165 px grid, with no children.
            Grid footer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.ConvertPxToDip(165),
            };

            footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(65) });
            footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(90) });

            MainContainer.Children.Add(footer);
        }

        /// <summary>
        /// Puts the page at pageIndex on screen. With no pages left (all deleted) only the
        /// "ADD A PAGE" way on remains.
        /// </summary>
        void ShowPage()
        {
            // The count comes from AlbumPaths, while PageNumber reads PhotoList at the same index,
            // so both lists must have an entry at pageIndex.
            int count = PhotoScan.AlbumPaths.Count;
            bool hasPages = count > 0;
            pageImage.IsVisible = hasPages;
            retakeBtn.IsVisible = hasPages;
            // Example: with 3 pages, index 0 hides "previous" and shows "next", and index 2 shows
            // "previous" and hides "next".
            imgPrev.IsVisible = hasPages && pageIndex > 0;
            imgNext.IsVisible = hasPages && pageIndex < count - 1;
            if (!hasPages)
            {
                lblPageNumber.Text = "No pages scanned";
                imgPlay.IsVisible = false;
                lblPreviewStatus.Text = "";
                return;
            }

            lblPageNumber.Text = "Page " + (pageIndex + 1).ToString() + " of " + count.ToString();
            // Example for the rotation below: page number 2 is turned 90 degrees when
            // RotatedImages holds 3.
            pageImage.Source = ImageSource.FromFile(PhotoScan.AlbumPaths[pageIndex]);
            // TakeScanPage records a landscape photo as its number plus one.
            pageImage.Rotation = PhotoScan.RotatedImages != null && PhotoScan.RotatedImages.Contains(PageNumber + 1) ? 90 : 0;
            UpdatePreviewStatus();
        }

        /// <summary>
        /// A null dictionary or a page with no entry yet counts as still generating, so the label
        /// waits instead of reporting a failure.
        /// </summary>
        ScanAndPlayStatus PreviewStatus()
        {
            ScanAndPlayStatus status;
            if (PhotoScan.ScansReady != null && PhotoScan.ScansReady.TryGetValue(PageNumber, out status))
            {
                return status;
            }
            return ScanAndPlayStatus.IsGenerating;
        }

        void UpdatePreviewStatus()
        {
            // With no pages, PageNumber would index an empty PhotoList; ShowPage has already set
            // the empty-state texts.
            if (PhotoScan.AlbumPaths.Count == 0)
                return;
            ScanAndPlayStatus status = PreviewStatus();
            // The play control appears only for Success. Any other stored status, such as Fail,
            // falls to "No preview for this page".
            imgPlay.IsVisible = status == ScanAndPlayStatus.Success;
            if (status == ScanAndPlayStatus.Success)
            {
                // The text depends on isPlaying, so OnPlayTapped and StopPreview call this after
                // they change the flag.
                lblPreviewStatus.Text = isPlaying ? "Playing preview" : "Play preview";
            }
            else if (status == ScanAndPlayStatus.IsGenerating)
            {
                lblPreviewStatus.Text = "Preparing preview...";
            }
            else
            {
                lblPreviewStatus.Text = "No preview for this page";
            }
        }

        void OnPrevTapped(object sender, EventArgs e)
        {
            // On the first page nothing happens, and no event is logged.
            if (pageIndex <= 0)
                return;
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.NavigationPrevTapped.DescriptionAttribute());
            // Stops before moving, because the track that is playing belongs to the page being
            // left.
            StopPreview();
            pageIndex--;
            ShowPage();
        }

        void OnNextTapped(object sender, EventArgs e)
        {
            // Also covers an empty list: a count of 0 gives a limit of -1, and index 0 is at or
            // above it.
            if (pageIndex >= PhotoScan.AlbumPaths.Count - 1)
                return;
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.navigationNextTapped.DescriptionAttribute());
            StopPreview();
            pageIndex++;
            ShowPage();
        }

        /// <summary>
        /// TakeScanPage adds each page's preview to the sound mixer as a track named by the page's
        /// number; only this page's track is heard.
        /// </summary>
        void OnPlayTapped(object sender, EventArgs e)
        {
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.PlayPreviewTapped.DescriptionAttribute());
            // The same control toggles: a tap while playing only stops.
            if (isPlaying)
            {
                StopPreview();
                return;
            }
            // The status may have changed since the last tick; the label is refreshed and nothing
            // plays.
            if (PreviewStatus() != ScanAndPlayStatus.Success)
            {
                UpdatePreviewStatus();
                return;
            }
            try
            {
                // Iterates over a copy of the keys. Example: keys 1, 2, 3 with PageNumber 2 set
                // the volumes 0, 1, 0, so only page 2 is heard.
                foreach (int page in PhotoScan.ScansReady.Keys.ToList())
                {
                    Manager.SoundMixer.AdjustTrackVolume(page.ToString(), page == PageNumber ? 1f : 0f);
                }
                // Each play starts from the beginning of the mix.
                Manager.SoundMixer.SeekToTimeStamp(0, false);
                Manager.SoundMixer.Play();
                isPlaying = true;
                imgPlay.Source = PhotoReviewImages.ReviewStop.DescriptionAttribute<PhotoReviewImages>();
                UpdatePreviewStatus();
            }
            catch (Exception ex)
            {
                // A mixer failure is reported and leaves isPlaying false, so the next tap tries to
                // play again.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns at once when nothing plays, so it can be called freely before navigating or
        /// disappearing. It calls ResetTrackVolumes after the per-track volumes that OnPlayTapped
        /// set.
        /// </summary>
        void StopPreview()
        {
            if (!isPlaying)
                return;
            isPlaying = false;
            Manager.SoundMixer.Stop();
            Manager.SoundMixer.ResetTrackVolumes();
            imgPlay.Source = PhotoReviewImages.ReviewPlay.DescriptionAttribute<PhotoReviewImages>();
            UpdatePreviewStatus();
        }

        /// <summary>
        /// TakeScanPage (below this page) shows the photo with Retake / Confirm / Delete; it
        /// pushes a new review page when done, so this one leaves the stack.
        /// </summary>
        void OnRetakeTapped(object sender, EventArgs e)
        {
            // Retake needs a page on screen and no leaving action already under way.
            if (isRunning || PhotoScan.AlbumPaths.Count == 0)
                return;
            isRunning = true;
            StopPreview();
            // The message goes out before this page is removed, so TakeScanPage receives the page
            // number while this page is still on the stack.
            MessagingCenter.Send<TakeReviewSelectionPage, string>(this, "RetakeImage", PageNumber.ToString());
            // Removed only if it is still on the navigation stack, on the UI thread.
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        /// <summary>
        /// Back to the camera page; a new photo there is added as the next page.
        /// </summary>
        void OnAddPage(object sender, EventArgs e)
        {
            if (isRunning)
                return;
            isRunning = true;
            StopPreview();
            // Removing this page uncovers the page below it without pushing anything.
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        void BtnBackTapped(object sender, EventArgs e)
        {
            OnAddPage(sender, e);
        }

        private void OnSaveSong(object sender, EventArgs e)
        {
            // Saving needs at least one page and no leaving action already under way.
            if (isRunning || PhotoScan.AlbumPaths.Count == 0)
                return;
            isRunning = true;
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.DoneReviewTapped.DescriptionAttribute());
            StopPreview();
            lblError.IsVisible = false;

            // The job runs off the UI thread behind the loader, so the label updates below are
            // sent to the main thread. The loader is removed whether the job succeeds, fails or
            // returns early.
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                try
                {
                    // A page's blob name is stored once its upload ends (before its preview is
                    // made); a page whose upload failed is marked Fail. Wait for the uploads still
                    // running so every page is sent.
                    while (PhotoScan.BlobLocations.Count < PhotoScan.AlbumPaths.Count
                        && PhotoScan.ScansReady.Values.ToList().Contains(ScanAndPlayStatus.IsGenerating))
                    {
                        // Polls every half second until every page has a blob or no page is still
                        // generating. Example: 3 paths, 2 blobs and one page still IsGenerating
                        // keeps waiting; once that page turns Fail, the loop ends and 2 blobs are
                        // sent.
                        Thread.Sleep(500);
                    }

                    // Sends the song's name, tempo, collected blob locations and songbook id; any
                    // error messages in the result stop the flow here.
                    var result = songBLL.ConfirmPhotosForMap_Blob(PhotoScan.SongName, PhotoScan.InitialTempo, PhotoScan.BlobLocations, PhotoScan.songbookID);
                    if (result.ErrorMessage != null && result.ErrorMessage.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblError.Text = string.Join(Environment.NewLine, result.ErrorMessage);
                            lblError.IsVisible = true;
                        });
                        // Cleared from the background job so the user can correct the problem and
                        // tap save again.
                        isRunning = false;
                        return;
                    }

                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.FinishSongAddTapped.DescriptionAttribute());
                    // Pushed on the UI thread by the App helper; this review page stays on the
                    // stack beneath TakeProcessingPage.
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeProcessingPage, PhotoScanViewModel>(PhotoScan);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // The exception is reported and the guard is cleared so saving can be retried.
                    isRunning = false;
                }
            });
        }
    }
}
