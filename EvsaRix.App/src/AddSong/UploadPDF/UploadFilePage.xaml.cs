/*
 * Builds a page in code that shows the chosen upload file and a "Save Song" button, then routes
 * the file's content to a PDF or a MusicXML upload path based on its extension. The constructor
 * resolves the analytics service, stores the view model, sets per-platform padding and background
 * colours, and then calls ConstructNavbar and ConstructFooter. ConstructNavbar embeds the grid
 * that ConstructHeader returns, so the back button, logo and file name sit above the footer, which
 * is appended last. The save handler reads the same UploadPDFViewModel that the header used, and
 * on success forwards it to the processing page.
 */
using System;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;

namespace EvsaRix.App.AddSong.UploadPDF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadFilePage : ContentPage
    {
        ContentView fncv = new ContentView();
        ContentView fncvError = new ContentView();
        /// <summary>
        /// Supplied by the caller and shared by the header and save handler: FileName fills the
        /// placeholder and picks the upload branch, while SongName, StringArray, InitialTempo and
        /// SongBookID are passed to the upload calls and the next page.
        /// </summary>
        UploadPDFViewModel Upload;
        CustomTextBox songNameTextBox;
        Grid navBarGrid;
        Grid BodyGrid;
        Frame entryFrame;
        Image entryIcon;
        StackLayout slEntryLayout;
        /// <summary>
        /// Assigned in the constructor and used only by the save handler to log an event once an
        /// upload call has been made.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;

        public UploadFilePage(UploadPDFViewModel upload)
        {
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            NavigationPage.SetHasNavigationBar(this, false);
            // Must be set before ConstructNavbar runs, because ConstructHeader reads
            // Upload.FileName for the text box placeholder; moving this assignment below that call
            // would dereference a null field.
            Upload = upload;
            MainContainer.Spacing = 0;

            // iOS gets 30 dips of top padding and 10 of bottom padding; other platforms get 10 on
            // top and none below.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            }

            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.DarkNavy6F6F80.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.DarkNavy6F6F80.DescriptionAttribute());
            // Call order sets the visual order: the navbar (with the header inside it) is added to
            // MainContainer before the footer, so the save button ends up below the file name.
            ConstructNavbar();
            ConstructFooter();

        }

        void ConstructNavbar()
        {
            // Rows are 80 px and 60 px (converted to dips), then the remaining height; columns are
            // 10:80:10 star weights, e.g. 40, 320 and 40 dips on a 400-dip-wide screen.
            navBarGrid = new Grid()
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };

            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60)});
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

          

            // Transparent box used only as a larger tap target for going back; its negative
            // margins stretch it 40 dips past its cell on the right, top and bottom.
            BoxView btnBack = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };


            // One recognizer is shared by the box and the back image, so a tap on either one pops
            // the page.
            TapGestureRecognizer Back = new TapGestureRecognizer();
            Back.Tapped += (s, e) => BtnBackTapped(s, e);
            btnBack.GestureRecognizers.Add(Back);

            Image backbtn = new Image()
            {
                Source = UniversalImages.BackBlackImage.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };


            // On iOS both margins are replaced: the image and box move down 20 dips and the box
            // loses its negative margins, so its tap area shrinks to its own 60 px size.
            if (Device.RuntimePlatform == "iOS")
            {
                backbtn.Margin = new Thickness(10, 20, 0, 0);
                btnBack.Margin = new Thickness(0, 20, 0, 0);
            }

            backbtn.GestureRecognizers.Add(Back);

            // Both share cell (0,0); the image is added second, so it draws over the transparent
            // box.
            navBarGrid.Children.Add(btnBack, 0, 0);
            navBarGrid.Children.Add(backbtn, 0, 0);

            Grid h = ConstructHeader();
            // Uses the left, right, top, bottom overload with exclusive right and bottom ends, so
            // the header spans all three columns and rows 1 and 2.
            navBarGrid.Children.Add(h, 0, 3, 1, 3);

            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Fills the BodyGrid, entryFrame and entryIcon fields and returns BodyGrid for the caller
        /// to place. The logo goes in row 0, the "File Name" label in row 9 and the entry frame in
        /// row 10, the last two in the middle column.
        /// </summary>
        Grid ConstructHeader()
        {
            BodyGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

                // Eleven rows: a fixed 200 px row for the 180 px logo, star rows acting as
                // flexible spacers, then a 50 px label row and a 90 px row that matches the
                // frame's 90 px height.
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(200) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(5) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
                BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

                Image attachmentImage = new Image()
                {
                    Source = UniversalImages.GarrariaAppLogo.DescriptionAttribute(),
                    WidthRequest = UIHelper.ConvertPxToDip(180),
                    HeightRequest = UIHelper.ConvertPxToDip(180),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                // Spans columns 0 to 2 in row 0, so the centred logo is centred across the full
                // width.
                BodyGrid.Children.Add(attachmentImage, 0, 3, 0, 1);

                CustomLabelMedium entryTitle = new CustomLabelMedium
                {
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = Color.FromHex(HarmonyStandards.DarkBlueTitle.DescriptionAttribute()),
                    Text = "File Name",
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                };

                 // 560 px wide, the same as the Save button, so the two line up.
                 entryFrame = new Frame
                 {
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        HasShadow = false,
                        BackgroundColor = Color.FromHex(HarmonyStandards.DarkNavy6F6F80.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BorderColor = Color.FromHex(HarmonyStandards.Blue032A45.DescriptionAttribute()),
                        Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        Margin = new Thickness(0, 0, 0, 0)
                 };

                Grid entryFlexGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                entryFlexGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Star weights 64.33 and 10.33 give the text box about 86% of the width and the
                // icon about 14%; e.g. 300 dips split into roughly 258 and 42.
                entryFlexGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
                entryFlexGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

                
                // Disabled, so the user cannot type; the file name appears only as placeholder
                // text, and the Text property stays unset.
                songNameTextBox = new CustomTextBox                   
                { 
                        Placeholder = Upload.FileName,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = UIHelper.ConvertPxToDip(450),
                        Margin = new Thickness(0, -3, 0, -3),
                        FontSize = UIHelper.FontSizeScaleConverter(14),
                        TextColor = Color.FromHex(HarmonyStandards.Blue032A45.DescriptionAttribute()),
                        PlaceholderColor = Color.FromHex(HarmonyStandards.Blue032A45.DescriptionAttribute()),
                        IsEnabled = false,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                 };
               

                entryIcon = new Image
                {
                    Source = TextBoxIcons.EditIcon.DescriptionAttribute(),
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                entryFlexGrid.Children.Add(songNameTextBox, 0, 0);
                entryFlexGrid.Children.Add(entryIcon, 1, 0);

            slEntryLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            
            entryFrame.Content = entryFlexGrid;
            // The label and frame both sit in column 1, the 80% middle column, in rows 9 and 10.
            BodyGrid.Children.Add(entryTitle, 1, 9);
            BodyGrid.Children.Add(entryFrame, 1, 10);
            return BodyGrid;
        }


        /// <summary>
        /// Appended after the navbar. Three fixed rows of 95, 95 and 80 px use the same 10:80:10
        /// columns, and the button sits in the middle cell at row 1.
        /// </summary>
        void ConstructFooter()
        {
            Grid footerBodyGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };

            footerBodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            footerBodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            footerBodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });

            footerBodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footerBodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerBodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The whole frame, not just its label, is the tap target for saving.
            Frame BtnSave = new Frame
            {
                Padding = new Thickness(0,0,0,0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Blue0079BF.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        new CustomLabelMedium()
                        {
                            Text = "Save Song",
                            TextColor = Color.White,
                            FontSize = UIHelper.FontSizeScaleConverter(18)
                        }
                    }
                }
            };

            TapGestureRecognizer Save = new TapGestureRecognizer();
            Save.Tapped += (s, e) => UploadFileTapped(s, e);
            BtnSave.GestureRecognizers.Add(Save);


            footerBodyGrid.Children.Add(BtnSave, 1, 1);
            MainContainer.Children.Add(footerBodyGrid);
        }


        /// <summary>
        /// Removes this page from the navigation stack.
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The checks and the upload are passed as a delegate to ExecuteWhileLoadingScreen. If
        /// SongName or StringArray is null or empty, the handler returns with no upload, no event
        /// and no navigation. Otherwise only one branch runs, chosen by the FileName extension.
        /// </summary>
        async void UploadFileTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                if (string.IsNullOrEmpty(Upload.SongName)) return;
                if (string.IsNullOrEmpty(Upload.StringArray)) return;

                // Case-insensitive, so "Hymn.Pdf" takes this branch. It sends StringArray with the
                // name, tempo and songbook id, logs the event and opens UploadProcessingPage with
                // the same view model.
                if (Upload.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    PDFUpload pDFUpload = new PDFUpload();
                    pDFUpload.Upload_Blob(Upload.StringArray, Upload.SongName, Upload.InitialTempo, Upload.SongBookID);
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.UploadSongPDF.DescriptionAttribute());
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadProcessingPage, UploadPDFViewModel>(Upload);
                    return;
                }
                // Matches ".xml", ".mxl" or ".musicxml" in any letter case, e.g. "Score.MXL"; it
                // is checked only after the PDF test has failed.
                if (Upload.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || Upload.FileName.EndsWith(".mxl", StringComparison.OrdinalIgnoreCase) || Upload.FileName.EndsWith(".musicxml", StringComparison.OrdinalIgnoreCase))
                {
                    XmlToMidi xmlToMidi = new XmlToMidi();
                    // The third argument is an empty string here, where the PDF call passes
                    // InitialTempo in that position.
                    xmlToMidi.SendXML(Upload.StringArray, Upload.SongName, "", Upload.SongBookID);
                    // Logs the same UploadSongPDF event name as the PDF branch.
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.UploadSongPDF.DescriptionAttribute());
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadProcessingPage, UploadPDFViewModel>(Upload);
                    return;
                }

                // Reached for any other extension, e.g. "song.docx". It opens UploadErrorPage with
                // a new SongBookViewModel that copies the song name, tempo and songbook id, and
                // the file content is not sent.
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<UploadErrorPage, SongBookViewModel>(new SongBookViewModel { SongNameForPhoto = Upload.SongName, UploadSongBPM = Upload.InitialTempo, SongbookID = Upload.SongBookID });
            });
        }

        /// <summary>
        /// Makes fncv visible and hides fncvError, the two content views created with the page.
        /// </summary>
        void TryAgainTapped(object sender, EventArgs e)
        {
            fncv.IsVisible = true;
            fncvError.IsVisible = false;
        }
    }
}
