/*
 * Lets the user photograph song pages one at a time, save each under a per-user Images folder as
 * "<number>.jpg", and send each to a background task that uploads it and builds that page's audio
 * track. The constructor opens the camera at once. Each capture updates the shared
 * PhotoScanViewModel: AlbumPaths, PhotoList, ScansReady, BlobLocations, RotatedImages and
 * MaxImageHeight. Tapping Done measures the preview in WaitToExecute, then ReviewPhotos moves to
 * the review page. That page can send "RetakeImage" back, which turns the footer into Retake,
 * Confirm and Delete controls for one existing page. The flags isRunning, acceptLocked,
 * completedTapped, completedAuto and retakeButtonTapped keep taps and the automatic retake path
 * from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaRix.App.AddSong.TakePhoto;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Azure;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Common.Helpers;
using EvsaRix.Models.Enums;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Platform.Interfaces.Sound;
using EvsaRix.Sound.FluidSynth;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using SongBookViewModel = EvsaRix.App.ViewModels.SongBookViewModel;

namespace EvsaRix.App.TakePhoto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakeScanPage : ContentPage
    {
        /// <summary>
        /// Shared state passed between the scan, review and setup pages. This page reads it, adds
        /// to it and hands the same instance on when it navigates.
        /// </summary>
        private PhotoScanViewModel PhotoScan;

        Image imgFlash = new Image();
        Image imgTakePhoto = new Image();
        CustomLabelMedium lblDone = new CustomLabelMedium();
        Image imgDelete = new Image();
        Image imgConfirm = new Image();
        /// <summary>
        /// One-based number shown in the "Scan Page N" header for new photos. It goes up after
        /// every save, retakes included.
        /// </summary>
        int scanPageNumber = 1;
        /// <summary>
        /// Page number used for the next file name. After a save it holds that page's number plus
        /// one, which is the value stored in ImagesFlipped.
        /// </summary>
        int imageNumber;

        List<String> Photos = new List<String>();
        /// <summary>
        /// Folder where every page image is written as "&lt;number&gt;.jpg". AlbumPaths holds full
        /// paths in this folder, so the Contains checks depend on building paths exactly this way.
        /// </summary>
        private string filePath = DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<Models.Session.SessionUser>().UserId + @"/Images");
        Grid imageGrid = new Grid();
        ScrollView scroll = new ScrollView();
        Image rotatedImage = new Image();
        Image image;
        /// <summary>
        /// True while one existing page is being retaken. It changes how the header, the file
        /// index, the saving and the Done and back buttons behave. ReviewPhotos and BtnBackTapped
        /// reset it.
        /// </summary>
        bool IsRetakePhoto;
        /// <summary>
        /// Set while a capture, Done or delete is being processed. OnDone and OnDelete return early
        /// while it is set. OnAppearing clears it.
        /// </summary>
        bool isRunning = false;
        /// <summary>
        /// Set when the user taps Done during a retake, so that OnTakePhoto does not also move to
        /// the review page on its own.
        /// </summary>
        bool completedTapped = false;
        /// <summary>
        /// Set when OnTakePhoto moves to the review page on its own after a retake. OnDone then
        /// returns early.
        /// </summary>
        bool completedAuto = false;
        /// <summary>
        /// Set once a retake photo has actually been saved. OnDone measures the preview only in
        /// that case.
        /// </summary>
        bool retakeButtonTapped = false;
        /// <summary>
        /// True while a capture is in progress or unfinished. OnDone returns immediately while it
        /// is set, and the confirm icon shows its disabled image.
        /// </summary>
        private bool acceptLocked = false;

        /// <summary>
        /// Page numbers (plus one) whose preview was landscape and shown turned 90 degrees. It
        /// starts from RotatedImages and is written back there in ReviewPhotos.
        /// </summary>
        List<int> ImagesFlipped = new List<int>();
        StackLayout contentStack;
        StackLayout doneStack;
        private UploadSongImages songBLL = new UploadSongImages();
        IFireAnalyticalEvents fireAnalyticalEvents;
        Grid footerGrid;
        CustomLabelMedium lblPageHeader;
        private static object obj = new object();

        /// <summary>
        /// Takes an existing view model and fills in any null list or dictionary it uses, so the
        /// first capture can add to them.
        /// </summary>
        public TakeScanPage(PhotoScanViewModel photoScan)
        {
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            // The review page sends this message to retake a page. The handler shows that page's
            // current image, updates the header, and swaps the footer's take-photo and Done
            // controls for Retake, Confirm and Delete.
            MessagingCenter.Subscribe<TakeReviewSelectionPage, string>(this, "RetakeImage", (_msgSender, photoNumber) =>
            {
                // photoNumber is the page's number (its file name and its key in ScansReady and
                // BlobLocations) sent by the review page; the header shows its list position.
                this.imageNumber = Convert.ToInt32(photoNumber);
                PhotoScan.returnToIdx = imageNumber; 
                // here to update setup for retake, using the previous image
                IsRetakePhoto = true;
                // The retake shows the file already saved for that number until a new photo
                // replaces it.
                String fileName = this.imageNumber.ToString() + ".jpg";
                string PathForImage = System.IO.Path.Combine(filePath, fileName);
                 image.Source = ImageSource.FromFile(PathForImage);
                var retakeImageTap = new TapGestureRecognizer();
                var deleteImageTap = new TapGestureRecognizer();
                var takePhotoTap = new TapGestureRecognizer();
                Frame buttonFrame = new Frame
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 20, 0, 20),
                    BackgroundColor = Color.FromHex(HarmonyStandards.Highlight.DescriptionAttribute()),
                    HeightRequest = UIHelper.ConvertPxToDip(15),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                    HasShadow = false
                };
                CustomLabelMedium lblRetake = new CustomLabelMedium()
                {
                    Text = "Retake",
                    TextColor = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                // This replaces the field, so later ToggleAcceptButton calls change the icon that
                // is actually in the footer.
                imgConfirm = new Image
                {
                    Source = PhotoScanning.ConfirmPhoto.DescriptionAttribute(),
                    HeightRequest = UIHelper.ConvertPxToDip(120),
                    WidthRequest = UIHelper.ConvertPxToDip(120),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent
                };

                // This local copy hides the field of the same name. Only this copy is added to the
                // footer and tapped.
                Image imgDelete = new Image
                {
                    Source = PhotoScanning.DeletePhoto.DescriptionAttribute(),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = UIHelper.ConvertPxToDip(80),
                    WidthRequest = UIHelper.ConvertPxToDip(80)
                };
                if (IsRetakePhoto)
                {
                    int page = PhotoScan.PhotoList.IndexOf(imageNumber) + 1;
                    lblPageHeader.Text = "Scan Page " + page.ToString();
                }


                buttonFrame.Content = lblRetake;
                // The footer holds imgTakePhoto at index 0 and doneStack at index 1. Removing
                // index 1 first keeps index 0 pointing at the first child; removing 0 first would
                // shift the second child down to index 0.
                footerGrid.Children.RemoveAt(1);
                footerGrid.Children.RemoveAt(0);
                // Retake goes in column 1, Confirm in column 2 (where the take-photo icon was) and
                // Delete in column 3 (where Done was).
                footerGrid.Children.Add(buttonFrame, 1, 0);
                footerGrid.Children.Add(imgConfirm, 2, 0);
                footerGrid.Children.Add(imgDelete, 3, 0);
                

                deleteImageTap.Tapped += (s, e) =>
                {
                    OnDelete(s, e);
                };
                imgDelete.GestureRecognizers.Add(deleteImageTap);

                IsRetakePhoto = true;
                // Confirm runs the same OnDone path as Done. Retake opens the camera again for the
                // same imageNumber.
                retakeImageTap.Tapped += (s, e) =>
                {
                    OnDone(s, e);
                };
                imgConfirm.GestureRecognizers.Add(retakeImageTap);

                takePhotoTap.Tapped += (s, e) => OnTakePhoto();
                lblRetake.GestureRecognizers.Add(takePhotoTap);
            });
            // Any null collection is filled in before anything else here uses them, so old data is
            // kept and only missing parts are created.
            PhotoScan = photoScan;
            if (PhotoScan.AlbumPaths == null)
                PhotoScan.AlbumPaths = new List<String>();
            if (PhotoScan.PhotoList == null)
                PhotoScan.PhotoList = new List<int>();
            if (PhotoScan.BlobLocations == null)
                PhotoScan.BlobLocations = new Dictionary<int, string>();

            InitializeComponent();

            // Started but not awaited: the camera opens at once. The code after the capture uses
            // the header, preview and footer that the Construct calls below create.
            OnTakePhoto();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            MainContainer.Spacing = 0;
            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.Background.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.Background.DescriptionAttribute());
            ConstructNavbar();
            ConstructContentView();
            ConstructFooter();


            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            }

            // With pages already saved, the header counts on from them. For example, 2 saved paths
            // gives "Scan Page 3".
            if (PhotoScan.AlbumPaths.Count != 0)
            {
                int count = PhotoScan.AlbumPaths.Count;
                scanPageNumber = count;
                scanPageNumber++;
            }

            EvsaRix.App.Enigne.Manager.RebootSoundRecorder(DependencyService.Get<RecorderInterface>(), 0);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Returning to this page after navigating clears every guard flag, so Done, delete and
            // capture accept taps again.
            isRunning = false;
            completedTapped = false;
            completedAuto = false;
            retakeButtonTapped = false;

            // ImagesFlipped and RotatedImages store imageNumber after its post-save increment,
            // which is the page's number plus one. Retaking number 2 therefore looks up 3 to decide
            // whether the preview should be shown rotated by 90 degrees.
            if (IsRetakePhoto && PhotoScan.RotatedImages != null && PhotoScan.RotatedImages.IndexOf(imageNumber + 1) != -1)
            {
                image.RotateTo(90, 250);
            }
            else
            {
                image.RotateTo(0, 250);
            }
        }

        /// <summary>
        /// Builds the top bar with star columns of 10, 80 and 10. The back button sits in column 0,
        /// the "Scan Page" header in column 1 and the help icon in column 2. It is added to
        /// MainContainer before the content and footer, so it sits at the top.
        /// </summary>
        void ConstructNavbar()
        {
            // top navbar
            Grid TopRow = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Define rows - 80
            TopRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });

            // Define columns - 10 80 10
            TopRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            TopRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            TopRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // add page header label to grid
            this.lblPageHeader = new CustomLabelMedium
            {
                    Text = "Scan Page",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -5, 0, 0)
            };
            TopRow.Children.Add(lblPageHeader, 1, 0);

            // add interactable items
            BoxView back = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };
            // The same recognizer is attached to the transparent BoxView and to the back image.
            // Both share column 0, so the invisible box gives a larger area to tap.
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => BtnBackTapped(s, e);
            back.GestureRecognizers.Add(backTap);

            // add back button to grid
            Image backButton = new Image
            {
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Source = UniversalImages.Back.DescriptionAttribute(),
                Margin = new Thickness(10, 0, 0, 0)
            };

            // A transparent box laid over the help icon in column 2, which makes the tap target
            // bigger. Both open the scan tips popup.
            BoxView info = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            var infoTap = new TapGestureRecognizer();
            infoTap.Tapped += (s, e) => TakePhotoTips(s, e);
            info.GestureRecognizers.Add(infoTap);
            Image infoImage = new Image
            {
                HeightRequest = UIHelper.ConvertPxToDip(45),
                WidthRequest = UIHelper.ConvertPxToDip(45),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Source = UniversalImages.HelpIcon.DescriptionAttribute()
            };



            // reformatting for ios running under status bar
            if (Device.RuntimePlatform == "iOS")
            {
                backButton.Margin = new Thickness(10, 20, 0, 0);
                back.Margin = new Thickness(0, 20, 0, 0);
                lblPageHeader.Margin = new Thickness(0, 20, 0, 0);
                infoImage.Margin = new Thickness(10, 20, 0, 0);
                info.Margin = new Thickness(0, 20, 0, 0);
            }

            //adding back tap to the back button
            backButton.GestureRecognizers.Add(backTap);


            // add to grid in correction column
            TopRow.Children.Add(back, 0, 0);
            TopRow.Children.Add(backButton, 0, 0);

            //adding info grid
            infoImage.GestureRecognizers.Add(infoTap);
            TopRow.Children.Add(infoImage, 2, 0);
            TopRow.Children.Add(info, 2, 0);


            MainContainer.Children.Add(TopRow);
        }

        /// <summary>
        /// Builds the scrollable preview: a grid with 5, 90 and 5 star columns whose middle column
        /// holds the single Image that every capture and retake replaces.
        /// </summary>
        void ConstructContentView()
        {
            imageGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 30, 0, 30)
            };

            imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            contentStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand

            };



            scroll = new ScrollView
            {
                BackgroundColor = Color.Transparent
            };


            // This one Image is shared by capture, retake, rotation and WaitToExecute. Its
            // laid-out size decides landscape detection and MaxImageHeight.
            image = new Image
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 30, 0, 30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            imageGrid.Children.Add(image, 1, 0);
            scroll.Content = imageGrid;
            MainContainer.Children.Add(scroll);
        }

        /// <summary>
        /// Builds a five-column footer with the take-photo icon in column 2 and Done in column 3.
        /// The RetakeImage handler expects exactly these two children in this order. The delete and
        /// confirm images made here start hidden and are not added.
        /// </summary>
        void ConstructFooter()
        {
            footerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(165)
            };

            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(165) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.7, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30.86, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30.86, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30.86, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.7, GridUnitType.Star) });



            var takePhotoTap = new TapGestureRecognizer();
            var deleteImageTap = new TapGestureRecognizer();
            var zoomInTap = new TapGestureRecognizer();

            imgTakePhoto = new Image
            {
                Source = PhotoScanning.TakePhoto.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(120),
                WidthRequest = UIHelper.ConvertPxToDip(120),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            imgDelete = new Image
            {
                Source = PhotoScanning.DeletePhoto.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(80),
                WidthRequest = UIHelper.ConvertPxToDip(80),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                IsVisible = false

            };
            imgConfirm = new Image
            {
                Source = "hh_Add_song_confirm_tick.png",
                HeightRequest = UIHelper.ConvertPxToDip(120),
                WidthRequest = UIHelper.ConvertPxToDip(120),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };
            doneStack = new StackLayout
            {
                HeightRequest = UIHelper.ConvertPxToDip(150),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 5)
            };
            this.lblDone = new CustomLabelMedium
            {
                Text = "Done",
                TextColor = Color.White,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Done is tappable on both the label and its surrounding stack, and both use the same
            // recognizer that calls OnDone.
            zoomInTap.Tapped += (s, e) =>
            {
                OnDone(s, e);
            };
            lblDone.GestureRecognizers.Add(zoomInTap);
            doneStack.GestureRecognizers.Add(zoomInTap);

            takePhotoTap.Tapped += (s, e) => handleTap(s, e);
            imgTakePhoto.GestureRecognizers.Add(takePhotoTap);

            doneStack.Children.Add(lblDone);

            StackLayout negative = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal
            };



            footerGrid.Children.Add(imgTakePhoto, 2, 0);
            footerGrid.Children.Add(doneStack, 3, 0);
            MainContainer.Children.Add(footerGrid);
        }

        void handleTap(object sender, EventArgs e)
        {
            OnTakePhoto();
        }


        /// <summary>
        /// Opens the camera and saves the photo as "&lt;number&gt;.jpg". It then records new pages
        /// in the view model, shows the preview, and starts a background task that uploads the
        /// image and prepares its track. In a retake it can also go on to the review page by
        /// itself. acceptLocked stays set from the start until the image is on disk.
        /// </summary>
        async Task OnTakePhoto()
        {
            try
            {
                acceptLocked = true;
                ToggleAcceptButton(acceptLocked);
                isRunning = true;
                // ImagesFlipped starts from the rotation list already on the view model.
                // ReviewPhotos writes it back when leaving.
                if (PhotoScan.RotatedImages != null)
                    ImagesFlipped.AddRange(PhotoScan.RotatedImages);

                bool platformCheck = false;

                // The plugin is asked to rotate the photo only on Android; on other platforms the
                // photo is left as the camera returns it.
                if (Device.RuntimePlatform == "Android")
                {
                    platformCheck = true;
                }

                MediaFile photo = null;

                // Photos are limited to 3500 pixels on the longer side at JPEG quality 92. The
                // plugin returns null when the user cancels the camera.
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = "image" + imageNumber.ToString(),
                    AllowCropping = false,
                    RotateImage = platformCheck,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 3500,
                    CompressionQuality = 92
                });

                // This event is logged before the null check, so cancelled captures are counted
                // too.
                Analytics.TrackEvent("Image Taken", new Dictionary<string, string> { { "PhotoScan", "Image" } });

                // On cancel, the flags are cleared and the confirm icon is re-enabled. Nothing is
                // saved, and the header and counters stay as they were.
                if (photo == null)
                {
                    isRunning = false;
                    acceptLocked = false;
                    ToggleAcceptButton(acceptLocked);
                    return;
                }

                // A new page takes the next zero-based index, which equals the number of saved
                // pages. For example, 3 saved pages gives index 3 and file "3.jpg". An index whose
                // file is already listed is skipped. A retake keeps the index chosen on the review page.
                if (PhotoScan.AlbumPaths.Count != 0 && !IsRetakePhoto)
                {

                    int count = PhotoScan.AlbumPaths.Count;
                    imageNumber = count;
                    while (PhotoScan.AlbumPaths.Contains(System.IO.Path.Combine(filePath, imageNumber.ToString() + ".jpg")))
                        imageNumber++;
                }

                var PhotoByteArray = ArrayHelpers.ToByteArray(photo.GetStream());

                // A retake header shows the page's list position. For example, PhotoList [0, 2, 3]
                // and retake number 2 gives "Scan Page 2".
                if (IsRetakePhoto)
                {
                    int page = PhotoScan.PhotoList.IndexOf(imageNumber) + 1;
                    lblPageHeader.Text = "Scan Page " + page.ToString();
                }
                else
                {
                    lblPageHeader.Text = "Scan Page " + scanPageNumber.ToString();
                }

                // Captured before the increment below. The background task and ScansReady use this
                // number, while imageNumber moves on by one.
                var currentImage = imageNumber;
                scanPageNumber++;
                var fileName = imageNumber.ToString() + ".jpg";
                imageNumber++;
                var PathForImage = System.IO.Path.Combine(filePath, fileName);
                System.IO.File.WriteAllBytes(PathForImage, PhotoByteArray);

                // A retake overwrites its existing file. Its path and number are already listed,
                // so only new pages are added.
                if (!IsRetakePhoto)
                {
                    PhotoScan.AlbumPaths.Add(PathForImage);
                    PhotoScan.PhotoList.Add(currentImage);
                }

                System.Threading.Thread.Sleep(1000); // wait so one doesnt appear over the other sometimes

                image.Source = ImageSource.FromFile(PathForImage);
                acceptLocked = false;
                ToggleAcceptButton(acceptLocked);

                image.RotateTo(0, 250);


                // The status is set to IsGenerating before the task starts. A retake reuses the
                // existing key rather than adding a duplicate.
                if (PhotoScan.ScansReady.ContainsKey(currentImage))
                {
                    PhotoScan.ScansReady[currentImage] = ScanAndPlayStatus.IsGenerating;
                }
                else
                {
                    PhotoScan.ScansReady.Add(currentImage, ScanAndPlayStatus.IsGenerating);
                }

                // Runs the upload and audio preparation off the calling thread. Its result appears
                // only in ScansReady, BlobLocations and the mixer track named after the page
                // number.
                var scanTask = new Task(() =>
                {
                    try
                    {
                        // Removed first so the Add below does not throw when a retaken page
                        // already had a blob name.
                        if (PhotoScan.BlobLocations.ContainsKey(currentImage))
                        {
                            PhotoScan.BlobLocations.Remove(currentImage);
                        }

                        // Each upload gets a new random blob name, so a retake never overwrites an
                        // earlier blob. A failed upload marks the page Fail and records no blob.
                        string fileToSendName = $"{Guid.NewGuid()}.jpg";


                        if (!new Storage(ObsaVia.DTO.Enum.Enums.AzureContainer.MidiImages).UploadBlob(fileToSendName, new MemoryStream(PhotoByteArray)))
                        {
                            PhotoScan.ScansReady[currentImage] = ScanAndPlayStatus.Fail;
                            return;
                        }



                        // The blob name is recorded only after a successful upload. For a failed
                        // upload the key stays removed.
                        PhotoScan.BlobLocations.Add(currentImage, fileToSendName);

                        // The song name and page number form the part name (for example "Song_2"),
                        // together with the view model's starting tempo.
                        UploadImageMidiViewModel uploadImagesResponse =
                            songBLL.BlobScanAndPlay(fileToSendName, PhotoScan.SongName + "_" + currentImage.ToString(),
                                PhotoScan.InitialTempo);


                        // The mixer track is named by page number, so a retake replaces the old
                        // audio for that page instead of adding another.
                        EvsaRix.App.Enigne.Manager.SoundMixer.RemoveAudioTrack(currentImage.ToString());

                        EvsaRix.App.Enigne.Manager.SoundMixer.prePlay();


                        if (uploadImagesResponse.MidiSuccess)
                        {
                            var fileHandler = DependencyService.Get<IFileHandler>();
                            // The returned MIDI data, the bundled .sf2 asset path and the tempo
                            // produce the buffer added below as this page's track.
                            ushort[] ScanPlayBuffer = API.SingleLoad(uploadImagesResponse.MidiData, fileHandler.GetCommonAssetPath("roland.sf2", false), PhotoScan.InitialTempo);

                            EvsaRix.App.Enigne.Manager.SoundMixer.RemoveAudioTrack(currentImage.ToString());
                            EvsaRix.App.Enigne.Manager.SoundMixer.AddPartAndPrepare(currentImage.ToString(), ScanPlayBuffer, 1f, false,false,false);

                            PhotoScan.ScansReady[currentImage] = ScanAndPlayStatus.Success;
                        }
                        else
                        {
                            PhotoScan.ScansReady[currentImage] = ScanAndPlayStatus.Fail;
                        }
                    }
                    catch (Exception e)
                    {
                        PhotoScan.ScansReady[currentImage] = ScanAndPlayStatus.Fail;
                        Crashes.TrackError(e);
                    }
                });
                scanTask.Start();

                //  check if retakePhoto button was pressed   //
                if (IsRetakePhoto)
                {
                    // A retake with a new photo: OnDone now measures before leaving. If Done was
                    // not tapped, the page moves to the review page by itself.
                    retakeButtonTapped = true;
                    if (!completedTapped)
                    {
                        completedAuto = true;
                        // Removes every entry equal to imageNumber (the retaken page's number plus
                        // one), so its old landscape mark is dropped. WaitToExecute adds it back
                        // if the new photo is also landscape. The i-- and count decrement keep the
                        // loop from skipping an item after a removal.
                        int remainingImagesToFlip = ImagesFlipped.Count();
                        for (int i = 0; i < remainingImagesToFlip; i++)
                        {
                            if (ImagesFlipped[i].Equals(imageNumber))
                            {
                                ImagesFlipped.Remove(ImagesFlipped[i]);
                                i--;
                                remainingImagesToFlip--;
                            }
                        }


                        await WaitToExecute(1000, image);

                        ReviewPhotos();
                    }
                }


                // Waits for the preview to lay out, then checks whether it is landscape and
                // updates MaxImageHeight.
                if (image.Source != null)
                {
                    await WaitToExecute(2000, image);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                isRunning = false;
            }
            // Runs after success or a caught exception, so the confirm icon is never left
            // disabled.
            isRunning = false;
            acceptLocked = false;
            ToggleAcceptButton(acceptLocked);
        }

        /// <summary>
        /// Waits three seconds so the Image has a laid-out size. It then resets rotation and
        /// compares the measured height and width. A wider-than-tall preview is turned and
        /// recorded. The tallest height seen is kept in MaxImageHeight, which ReviewPhotos needs to
        /// be non-zero.
        /// </summary>
        protected async Task WaitToExecute(int milisec, Image image3)
        {
            await System.Threading.Tasks.Task.Delay(3000);
            image.RotateTo(0, 250);
            var height = image3.Height;
            var width = image3.Width;

            // Landscape preview: for example, 3.jpg saved leaves imageNumber at 4, and 4 is added
            // to ImagesFlipped.
            if (height < width)
            {
                Image_SizeChanged();
                ImagesFlipped.Add(imageNumber);
            }
            // MaxImageHeight starts at zero and only grows. A height of zero or less (a preview
            // that has not been laid out) leaves it at zero.
            if (height >= PhotoScan.MaxImageHeight)
            {
                PhotoScan.MaxImageHeight = height;
            }
        }

        // when image is of landscape orientation, it should be rotated to be displayed properly
        void Image_SizeChanged()
        {
            // Removes and re-adds the preview around the rotation. The Grid.Column set by the
            // earlier Add stays on the view, so it returns to column 1.
            imageGrid.Children.Remove(image);
            image.RotateTo(90, 250);
            imageGrid.Children.Add(image);
        }

        /// <summary>
        /// During a retake, back returns to the review page with the same view model. Otherwise it
        /// builds a setup view model from the song's id, name and tempo and goes back to the tempo
        /// setup page.
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            if (IsRetakePhoto)
            {
                IsRetakePhoto = false;
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeReviewSelectionPage, PhotoScanViewModel>(PhotoScan);
            }
            else
            {
                SongBookViewModel updatedViewModel = new SongBookViewModel
                {
                    SongbookID = PhotoScan.songbookID,
                    ConvertedID = int.Parse(PhotoScan.songbookID),
                    SongNameForPhoto = PhotoScan.SongName,
                    UploadSongBPM = PhotoScan.InitialTempo,
                    IsDefault = false,
                    IsAccepted = true
                };
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeSetupBPMPage, SongBookViewModel>(updatedViewModel);
            }
        }

        /// <summary>
        /// Shows the scan tips popup over this page. Nothing waits for it to close.
        /// </summary>
        async void TakePhotoTips(object sender, EventArgs e)
        {
            var TakePhotoTipsPopUp = new ScanTips();
            Navigation.PushPopupAsync(TakePhotoTipsPopUp);
        }

        /// <summary>
        /// Handles Done and Confirm. It grays the Done label, measures the preview when a new photo
        /// exists, and hands off to ReviewPhotos. The acceptLocked and isRunning checks stop it
        /// while a capture is unfinished or another Done is already running.
        /// </summary>
        private async void OnDone(object sender, EventArgs e)
        {
            if (acceptLocked == true)
            {
                return;
            }
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.ScanAndPlayAccept.DescriptionAttribute());
            Device.BeginInvokeOnMainThread(async () =>
            {
                lblDone.TextColor = Color.Gray;
            });
            try
            {
                // Set before the guard below, so even a rejected Done during a retake stops
                // OnTakePhoto from going to the review page by itself.
                if (IsRetakePhoto)
                {
                    completedTapped = true;
                }
                if (isRunning || completedAuto)
                    return;
                // the underlying functions in this method are thread safe, but the function it self should only run once per instance. it also has a delay and gets fired by
                // completed auto without locks in place. this locks it at the top to ensure only one issntance runs at once.
                if (PhotoScan.RotatedImages != null)
                    ImagesFlipped.AddRange(PhotoScan.RotatedImages);
                isRunning = true;

                // check if retakePhoto button is pressed   //
                if (IsRetakePhoto)
                {
                    // A retake confirmed without a new photo skips measuring and goes straight to
                    // review.
                    if (retakeButtonTapped)
                    {
                        await WaitToExecute(1000, image);
                    }
                }
                else
                {

                    await WaitToExecute(1000, image);
                }

                ReviewPhotos();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
                acceptLocked = false;
            }
        }
        /// <summary>
        /// Runs under the loading screen. It saves the rotation list, and moves to the review page
        /// only when at least one page is saved and a preview height has been measured. Otherwise
        /// it clears isRunning so Done can be tried again.
        /// </summary>
        private void ReviewPhotos()
        {
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                try
                {
                    PhotoScan.RotatedImages = ImagesFlipped;
                    if (PhotoScan.AlbumPaths.Count != 0 && PhotoScan.MaxImageHeight != 0)
                    {
                        // Leaving a retake turns off the help overlay on the review page and ends
                        // retake mode. A normal Done asks for the help overlay.
                        if (IsRetakePhoto)
                        {
                            PhotoScan.ShowScanAndPlayHelp = false;
                            IsRetakePhoto = false;
                        }
                        else
                        {
                            PhotoScan.ShowScanAndPlayHelp = true;
                        }

                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeReviewSelectionPage, PhotoScanViewModel>(PhotoScan);

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Restores the Done label that OnDone grayed, but only after
                            // navigation was requested.
                            lblDone.TextColor = Color.White;
                        });
                    }
                    else
                    {
                        isRunning = false;
                    }

                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }

        /// <summary>
        /// Removes this page from the app's navigation.
        /// </summary>
        private void OnConfirm(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        /// <summary>
        /// Swaps the confirm icon between its enabled and disabled images on the main thread. The
        /// actual blocking is done by acceptLocked in OnDone.
        /// </summary>
        private void ToggleAcceptButton(bool buttonLocked = false)
        {
            if (true == buttonLocked)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    imgConfirm.Source = PhotoScanning.ConfirmPhotoDisabled.DescriptionAttribute();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   imgConfirm.Source = PhotoScanning.ConfirmPhoto.DescriptionAttribute();
               });
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting the current retake page. isRunning stays set until
        /// DeletePhotoPopupCall runs, so other Done or delete taps are ignored while the popup is
        /// open.
        /// </summary>
        private async void OnDelete(object sender, EventArgs e) // delete the photo
        {
            if (isRunning)
                return;
            try
            {

                isRunning = true;

                var popUp = new UniversalPopUpConstructor
                {
                    Heading = "Are you certain you would like to delete this photo?",
                    Body = "",
                    Image = UniversalImages.AddSongWarning.DescriptionAttribute(),
                    ButtonOneText = "Delete",
                    ButtonTwoText = "Cancel",
                    MessagingCenterMethod =
                        PopupMessagingEnums.DeletePhotoPopup.DescriptionAttribute()
                };

                // Subscribes on each delete, and the handler unsubscribes after its first reply.
                // Repeated deletes therefore do not pile up handlers.
                MessagingCenter.Subscribe<UniversalPopup, string>(this,
                    PopupMessagingEnums.DeletePhotoPopup.DescriptionAttribute(), (_msgSender, value) =>
                    {

                        DeletePhotoPopupCall(value);
                        MessagingCenter.Unsubscribe<UniversalPopup, string>(this,
                            PopupMessagingEnums.DeletePhotoPopup.DescriptionAttribute());
                    });

                App.CurrentEvsaRix.PushUniversalPopUp<UniversalPopup>(popUp);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Removes the page only if the popup's primary (Delete) button was tapped, then returns to
        /// the review page. Any other reply only clears isRunning.
        /// </summary>
        public void DeletePhotoPopupCall(string value)
        {
            if (value == PopupReponse.PrimaryButtonTapped.DescriptionAttribute())
            {
                // imageNumber is the page's number, its key in BlobLocations. Its list position in
                // PhotoList and AlbumPaths is looked up, as a deleted page shifts the later ones.
                int position = PhotoScan.PhotoList.IndexOf(imageNumber);
                // The same position is removed from PhotoList and AlbumPaths, which are added to
                // together. For example, PhotoList [0, 2, 3] and imageNumber 2 removes position 1
                // from both and key 2 from BlobLocations.
                PhotoScan.PhotoList.RemoveAt(position);
                PhotoScan.BlobLocations.Remove(imageNumber);
                PhotoScan.AlbumPaths.RemoveAt(position);

                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeReviewSelectionPage, PhotoScanViewModel>(PhotoScan);
            }

            // Clears the lock taken in OnDelete for both Delete and Cancel.
            isRunning = false;
        }
    }
}
