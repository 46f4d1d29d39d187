/*
 * Builds, in code, a page that lets the user pick a PDF, MusicXML or compressed MXL file from
 * device storage and passes its contents on to the next upload step. The constructor takes the
 * song name and tempo from the shared SongBookViewModel, then appends a navigation grid (back
 * arrow plus the header body) and a footer with an Upload button to MainContainer. Tapping the
 * Upload frame runs UploadTapped. UploadTapped opens the file picker, turns the chosen file into a
 * Base64 string and pushes UploadFilePage with an UploadPDFViewModel. Tapping the back arrow pops
 * this page.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App.AddSong.UploadPDF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadFromStoragePage : ContentPage
    {
        /// <summary>
        /// Holds the grid that ConstructHeader builds and returns; ConstructHeader reassigns it on
        /// every call.
        /// </summary>
        private Grid BodyGrid;
        /// <summary>
        /// Copied from the view model once in the constructor, so later changes to SongNameForPhoto
        /// do not reach the upload payload.
        /// </summary>
        private string SongName;
        /// <summary>
        /// Also a one-time copy, taken from UploadSongBPM when the page is constructed.
        /// </summary>
        private int InitialTempo;
        /// <summary>
        /// Kept for the life of the page because SongbookID is read only when an upload happens,
        /// not at construction.
        /// </summary>
        private SongBookViewModel songbookModel;
        public UploadFromStoragePage(SongBookViewModel sbvm)
        {
            InitializeComponent();
            songbookModel = sbvm;

            // The page draws its own back arrow in ConstructNavbar instead of using the system
            // navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
            SongName = songbookModel.SongNameForPhoto;
            InitialTempo = songbookModel.UploadSongBPM;
            this.MainContainer.Spacing = 0;
            // iOS gets a larger top inset (30 against 10) and a bottom inset of 10, where other
            // platforms get none.
            if (Device.RuntimePlatform == "iOS")
                this.MainContainer.Padding = new Thickness(0, 30, 0, 10);
            else
                this.MainContainer.Padding = new Thickness(0, 10, 0, 0);
            // Children are appended to MainContainer in call order, so the navbar and header come
            // before the footer.
            this.ConstructNavbar();
            this.ConstructFooter();
        }

        void ConstructNavbar()
        {
            var gridNavigation = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            // Row 0 holds the back arrow and row 1 the header body; heights are given in pixels
            // and converted with ConvertPxToDip.
            gridNavigation.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            gridNavigation.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });

            // Star widths 10, 80 and 10 split the width 10%, 80% and 10%.
            gridNavigation.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            gridNavigation.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            gridNavigation.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // A transparent box behind the arrow widens the tap area, and its negative margins
            // push it past its cell.
            var backGroundBoxView = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };
            // One recognizer is shared by the box and the arrow image, so a tap on either runs
            // OnBackTapped.
            var tapMenu = new TapGestureRecognizer();
            tapMenu.Tapped += (s, e) => { OnBackTapped(s, e); };
            backGroundBoxView.GestureRecognizers.Add(tapMenu);

            var slideMenu = new Image
            {
                Source = UniversalImages.arrow_left.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 0)
            };


            // On iOS both the arrow and its tap box move down by 20.
            if (Device.RuntimePlatform == "iOS")
            {
                slideMenu.Margin = new Thickness(10, 20, 0, 0);
                backGroundBoxView.Margin = new Thickness(0, 20, 0, 0);
            }
            slideMenu.GestureRecognizers.Add(tapMenu);
            gridNavigation.Children.Add(backGroundBoxView, 0, 0);
            gridNavigation.Children.Add(slideMenu, 0, 0);
            var headerLabel = this.ConstructHeader();
            // Children.Add(view, left, right, top, bottom) takes exclusive end indices, so columns
            // 0 to 3 cover all three columns and rows 1 to 3 start at the second row.
            gridNavigation.Children.Add(headerLabel, 0, 3, 1, 3);
            this.MainContainer.Children.Add(gridNavigation);
        }


        Grid ConstructHeader()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // The caption goes in row 0, the PDF icon in row 2 and the XML icon in row 4; rows 1,
            // 3 and 5 only add spacing.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(130) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(150) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(200)  });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50 ) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(200 ) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var uploadLabel = new CustomLabelMedium()
            {
                Text = "Upload a PDF or MusicXML file",
                TextColor = Color.FromHex(HarmonyStandards.Violet.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand

            };

            // Column 1 is the middle column, 80% of the width.
            BodyGrid.Children.Add(uploadLabel, 1, 0);

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (s, e) => { this.UploadTapped(s, e); };

            var pdfImage = new Image
            {
                Source = TextBoxIcons.PdfSelectedIcon.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            BodyGrid.Children.Add(pdfImage, 1, 2);

            tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (s, e) => { this.UploadTapped(s, e); };

            var xmlImage = new Image
            {
                Source = TextBoxIcons.XMLSelectedIcon.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            BodyGrid.Children.Add(xmlImage, 1, 4);

            return BodyGrid;
        }

        

        void ConstructFooter()
        {
            var gridFooter = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            // The button sits in the middle row; the rows above and below only add space.
            gridFooter.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            gridFooter.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            gridFooter.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });

            gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //Frame View
            Frame viewFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            // Centers the Upload text inside the orange frame.
            StackLayout stackLayoutBtn = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var uploadLabel = new CustomLabelMedium()
            {
                Text = "Upload",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18)

            };
            stackLayoutBtn.Children.Add(uploadLabel);
            viewFrame.Content = stackLayoutBtn;
            // Tapping the orange frame starts the same upload flow as UploadTapped describes.
            var tapViewRecognizer = new TapGestureRecognizer();
            tapViewRecognizer.Tapped += (s, e) => { this.UploadTapped(s, e); };
            viewFrame.GestureRecognizers.Add(tapViewRecognizer);

            // Column 1, row 1: the middle column of the middle footer row.
            gridFooter.Children.Add(viewFrame, 1, 1);

            this.MainContainer.Children.Add(gridFooter);
        }

        /// <summary>
        /// Pops this page, the same as OnBackTapped.
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// this method for upload pdf or music xml file from device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private async void UploadTapped(object sender, EventArgs e)
        {
            // The picker and the navigation run inside a lambda queued on the main thread, so
            // UploadTapped itself returns before any file is chosen.
            Device.BeginInvokeOnMainThread(async () =>
            {
                FileResult result;
                try
                {
                    // PickAsync gives null when the user cancels. Both null and any thrown
                    // exception end the handler without navigating.
                    result = await FilePicker.PickAsync();
                    if (result == null)
                        return;
                }
                catch (Exception)
                {
                    return;
                }
                if (result != null)
                {
                    string fileName = result.FileName;
                    // The stream is opened once and read by whichever branch matches the
                    // extension.
                    var stream = await result.OpenReadAsync();
                    var strFile = string.Empty;

                    // ✅ حالت فایل PDF یا XML فشرده نیست
                    if (fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".musicxml", StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, "Song.PDF" matches because these checks ignore case. The
                        // whole file is copied into memory and then Base64-encoded.
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            strFile = Convert.ToBase64String(ms.ToArray());
                        }
                    }
                    // ✅ حالت فایل فشرده MXL
                    else if (fileName.EndsWith(".mxl", StringComparison.OrdinalIgnoreCase))
                    {
                        // A .mxl file is read as a zip archive; if it is not a valid zip the
                        // page is left as it is without pushing the next step.
                        ZipArchive archive;
                        try
                        {
                            // Only InvalidDataException, which ZipArchive throws for data that is
                            // not a zip, is caught here.
                            archive = new ZipArchive(stream);
                        }
                        catch (InvalidDataException)
                        {
                            return;
                        }

                        // Find first valid MusicXML file inside the archive
                        var entry = archive.Entries.FirstOrDefault(f =>
                            (f.Name.EndsWith(".xml") || f.Name.EndsWith(".musicxml")) && f.Name != "container.xml");

                        // When no entry matches, strFile keeps its initial value and the page
                        // still navigates.
                        if (entry != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                var xmlStream = entry.Open();
                                xmlStream.CopyTo(ms);
                                strFile = Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                    else
                    {
                        // Any other extension puts this message text in StringArray instead of
                        // file content, and navigation still happens.
                        strFile = "Incorrect file type";
                    }

                    // The model carries the Base64 content, the picked file name, the song name
                    // and tempo copied at construction, and the songbook id read now.
                    var pdfModel = new UploadPDFViewModel
                    {
                        StringArray = strFile,
                        SongName = this.SongName,
                        FileName = fileName,
                        InitialTempo = InitialTempo,
                        SongBookID = songbookModel.SongbookID
                    };

                    // Pushes UploadFilePage, constructed with pdfModel, as the next step.
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadFilePage, UploadPDFViewModel>(pdfModel);
                }
            });
        }
        /// <summary>
        /// Pops this page, returning to the one that pushed it.
        /// </summary>
        void OnBackTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
