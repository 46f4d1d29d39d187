/*
 * Shows the waiting screen that follows a PDF song upload, and builds its whole layout in code.
 * The constructor looks up the songbook named by the upload view model and works out the owner ID.
 * It then sets the page padding and appends the nav bar, body text and footer buttons to
 * MainContainer, in that order. Footer taps build a SongBookViewModel from the upload data and
 * return through App.CurrentEvsaRix to either the song list or the add-song page. Two flags block
 * repeated taps, and OnAppearing clears them again.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Notifications;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SongBookViewModel = EvsaRix.App.ViewModels.SongBookViewModel;

namespace EvsaRix.App.AddSong.UploadPDF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadProcessingPage : ContentPage
    {
        /// <summary>
        /// Built by ConstructNavbar. It holds the image, the burger menu, the invisible back target
        /// and the notification badge.
        /// </summary>
        Grid navBarGrid;
        /// <summary>
        /// Built by ConstructHeader. It holds the three body labels, spaced out by fixed-height
        /// spacer rows.
        /// </summary>
        Grid BodyGrid;
        /// <summary>
        /// Stops OnBurgerTapped from pushing a second popup while one push is still being awaited.
        /// </summary>
        bool isRunning = false;
        /// <summary>
        /// Stops OnToDashboardTapped from starting a second navigation. It stays true after a
        /// successful call until OnAppearing resets it.
        /// </summary>
        bool isNavigating = false;
        /// <summary>
        /// Set once in the constructor and copied into CreatedByID by both footer actions.
        /// </summary>
        string ownerID;

        /// <summary>
        /// Holds the songbook loaded in the constructor. Its SongBook name is read only when the
        /// songbook ID is not "-1".
        /// </summary>
        SelectedSongBookViewModel selectedSongBook;
        readonly IFireAnalyticalEvents fireAnalyticalEvents;
        readonly UploadPDFViewModel uploadVm;
        /// <summary>
        /// These two badge controls are created only inside the NotificationCount &gt;= 0 branch of
        /// ConstructNavbar.
        /// </summary>
        Frame notificationFrame;
        CustomLabelMedium lblNotification;

        public UploadProcessingPage(UploadPDFViewModel upvm)
        {
            InitializeComponent();
            uploadVm = upvm;
            // Resolves the platform's analytics implementation. It must be assigned before the
            // LogEvent call below and before any footer tap.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            NavigationPage.SetHasNavigationBar(this, false);
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.UploadProcessing.DescriptionAttribute());

            // LoadData
            var res = new SongBook().GetSongBookBySongBookID(uploadVm.SongBookID);
            selectedSongBook = res;
            // For "-1" the owner is the signed-in session user. For any other ID it is the creator
            // recorded on the loaded songbook.
            ownerID = uploadVm.SongBookID == "-1" ? SessionHandler.Use<SessionUser>().UserId : res.SongBook.CreatedByID;

            // Page
            DevicePaddingCheck();
            ConstructNavbar();
            ConstructHeader();
            ConstructFooter();
        }

        private void ConstructNavbar()
        {
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Row 0 (80px) holds the burger and the badge. Row 1 (180px) holds the processing
            // image. Pixel values go through ConvertPxToDip so their size stays consistent across
            // screen densities.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });

            // Two 10-unit absolute gutters sit around a star column that takes the rest of the
            // width. The same three-column pattern is repeated in the body and footer grids.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });

            Image navBarImg = new Image
            {
                Source = "HH_Add_Song_Processing.png",
                WidthRequest = UIHelper.ConvertPxToDip(180),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            navBarGrid.Children.Add(navBarImg, 1, 1);

            // A transparent tap target pulled outward by negative margins to enlarge the touch
            // area around the burger. Its tap opens the popup menu, not BtnBackTapped.
            BoxView backButton = new BoxView 
            { 
                HeightRequest = UIHelper.ConvertPxToDip(80), WidthRequest = UIHelper.ConvertPxToDip(80), BackgroundColor = Color.Transparent, Margin = new Thickness(-50, -20, 0, -60) 
            };
            // This single recognizer is attached to the back box, the burger image, the burger
            // stack and the badge frame, so tapping any of them runs OnBurgerTapped.
            TapGestureRecognizer btnBackTapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
            };
            btnBackTapGestureRecognizer.Tapped += (s, e) => {
                OnBurgerTapped(s, e);

            };
            backButton.GestureRecognizers.Add(btnBackTapGestureRecognizer);

            var burgerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0),
                InputTransparent = false
            };

            var burgerimg = new Image
            {
                
                Source = SongbookImages.Burger.DescriptionAttribute(),
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
            };
            burgerimg.GestureRecognizers.Add(btnBackTapGestureRecognizer);
            burgerStack.GestureRecognizers.Add(btnBackTapGestureRecognizer);
            burgerStack.Children.Add(burgerimg);
            // Spans columns 1 and 2 (the right index 3 is exclusive) in row 0.
            navBarGrid.Children.Add(burgerStack, 1, 3, 0, 1);

            // Add a back Button to the navbar
            navBarGrid.Children.Add(backButton, 1, 3, 0, 1);

            var notificationList = CommsManager.notificationsList;
            if (CommsManager.NotificationCount >= 0)
            {
                // Round badge: a 50px square with a 25px corner radius, drawn in the standard
                // orange, sitting in the right gutter column.
                notificationFrame = new Frame
                {
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(25),
                    BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute()),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, -10, -5, 0),
                    Padding = new Thickness(0,0,0,0),
                    HasShadow = false
                };
                notificationFrame.GestureRecognizers.Add(btnBackTapGestureRecognizer);
                lblNotification = new CustomLabelMedium
                {
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Binds the label text to CommsManager.NotificationCount with CommsManager as the
                // binding source, so the badge shows the live count.
                lblNotification.SetBinding(Label.TextProperty, new Binding("NotificationCount", BindingMode.Default, null, null, null, CommsManager) { Mode = BindingMode.TwoWay });
                notificationFrame.Content = lblNotification;
                navBarGrid.Children.Add(notificationFrame, 2, 0);
            }

            // Runs on any property change of the label, including text updates pushed by the
            // binding. It recolours only while the notifications list is empty.
            lblNotification.PropertyChanged += (o, e) =>
            {
                if (notificationList.Count <= 0)
                {
                    // The change may come from a non-UI thread, so the colour updates are posted
                    // to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            // A count of zero or less hides the badge by making it transparent
                            // rather than removing it. Any positive count restores orange with
                            // white text.
                            if (CommsManager.NotificationCount <= 0)
                            {
                                notificationFrame.BackgroundColor = Color.Transparent;
                                lblNotification.TextColor = Color.Transparent;
                            }
                            else
                            {
                                notificationFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Orange.DescriptionAttribute());
                                lblNotification.TextColor = Color.White;
                            }
                        }
                    );

                }
            };
            // The nav bar is the first child of MainContainer.
            MainContainer.Children.Add(navBarGrid);
        }

        private void ConstructHeader()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
            };
            // Eight rows: "Processing" goes in row 2 (90px), and the two explanations go in rows 4
            // and 6, which size to their text. Rows 0, 1, 3, 5 and 7 are fixed spacers.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(35) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(5) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(65) });

            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            

            var lblProcessing = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Processing",
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(17),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Column 1 is the star column between the gutters, so the text stays inset from both
            // edges.
            BodyGrid.Children.Add(lblProcessing, 1, 2);

            var boxInfo = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0,0,0,0),
                Padding = new Thickness(0, 0, 0, 0),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        new CustomLabelMedium
                        {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                        Text = "We're converting the sheet music you added into audio and scanning your song for vocal parts and other important elements.",
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                        }
                    }
                }
            };

            // The wrapping Frame has no border, shadow or padding. It only lets the centred label
            // fill the auto-sized row.
            BodyGrid.Children.Add(boxInfo, 1, 4);

            var boxText = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        new CustomLabelMedium
                        {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                        Text = "This might take a few minutes. You'll receive a notification when it's ready.",
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                        }
                    }
                }
            };

            BodyGrid.Children.Add(boxText, 1, 6);

            MainContainer.Children.Add(BodyGrid);
        }

        private void ConstructFooter()
        {
            // Anchored at the end of its space so the buttons sit below the body text.
            var footerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            // The 90px rows 0 and 2 hold the two buttons, row 1 is a 2px gap between them, and row
            // 3 is bottom space.
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(2) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });


            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });

            // "Add another song" button, drawn as a rounded Frame because its tap is handled by a
            // gesture recognizer rather than a Button control.
            var btnAddSongbook = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.GreyedOutColour.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
            };

            // Tapping anywhere on the frame calls AddSongTapped.
            var addSongTapGestureRecognizer = new TapGestureRecognizer();
            addSongTapGestureRecognizer.Tapped += (s, e) =>
            {
                AddSongTapped(s, e);
            };
            btnAddSongbook.GestureRecognizers.Add(addSongTapGestureRecognizer);

            // "Go to Songbook" button, styled like the one above but with the button grey.
            var btnBackToDashboard = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.GreyedOutColourButton.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
            };

            // Tapping anywhere on the frame calls OnToDashboardTapped.
            var toDashboardTapGestureRecognizer = new TapGestureRecognizer();
            toDashboardTapGestureRecognizer.Tapped += (s, e) =>
            {
                OnToDashboardTapped(s, e);
            };
            btnBackToDashboard.GestureRecognizers.Add(toDashboardTapGestureRecognizer);

            var addSongbookStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                
            };

            var backToDashboardStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                
            };

            var addSongbookLbl = new CustomLabelMedium
            {

                Text = "Add another song",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(17),
           
            };

            var backToDashboardbookLbl = new CustomLabelMedium
            {

                Text = "Go to Songbook",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(17),
      
            };

            addSongbookStackLayout.Children.Add(addSongbookLbl);
            backToDashboardStackLayout.Children.Add(backToDashboardbookLbl);
            btnAddSongbook.Content = addSongbookStackLayout;
            btnBackToDashboard.Content = backToDashboardStackLayout;

            // Add-song button in row 0 and songbook button in row 2, both in the centre column.
            footerGrid.Children.Add(btnAddSongbook, 1, 0);
            footerGrid.Children.Add(btnBackToDashboard, 1, 2);

            MainContainer.Children.Add(footerGrid);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears both guards whenever the page is shown again, so taps work after returning
            // from the popup or other pages.
            isRunning = false;
            isNavigating = false;
        }

        /// <summary>
        /// Pops back to SongBookPage through the app's reload helper. Any exception is reported to
        /// App Center instead of being thrown.
        /// </summary>
        private void BtnBackTapped(object sender, EventArgs e)
        {
            try
            {
                App.CurrentEvsaRix.PopBackToSafeAndReload<SongBookPage>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnToDashboardTapped(object sender, EventArgs e)
        {
            // The flag is set before any await or navigation. A second tap that arrives before the
            // page changes returns straight away.
            if (isNavigating) { return; }
            else { isNavigating = true; }

            try
            {
                // Logs the upload-to-songbook analytics event before building the data for the
                // target page.
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.UploadProcessingToDashboard.DescriptionAttribute());

                var songBookData = new SongBookViewModel
                {
                    SongbookID = this.uploadVm.SongBookID,
                    ConvertedID = int.Parse(this.uploadVm.SongBookID),
                    SongbookName = this.uploadVm.SongBookID == "-1" ? "My Songbook" : selectedSongBook.SongBook.SongbookName,
                    SongNameForPhoto = this.uploadVm.SongName,
                    UploadSongBPM = this.uploadVm.InitialTempo,
                    CreatedByID = this.ownerID,
                    IsDefault = false,
                    IsAccepted = true,
                };

                // Passes songBookData to the helper, with SongListPage as the target page type.
                App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructor<SongListPage, SongBookViewModel>(songBookData);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Only a failed attempt re-enables the button here. A successful one waits for
                // OnAppearing.
                isNavigating = false;
            }
        }

        /// <summary>
        /// Has no isNavigating guard, so each tap starts its own navigation call.
        /// </summary>
        private async void AddSongTapped(object sender, EventArgs e)
        {
            // Builds the same data as OnToDashboardTapped, but outside the try, so only the
            // navigation call below is covered by the catch.
            var songBookData = new SongBookViewModel
            {
                SongbookID = this.uploadVm.SongBookID,
                ConvertedID = int.Parse(this.uploadVm.SongBookID),
                SongbookName = this.uploadVm.SongBookID == "-1" ? "My Songbook" : selectedSongBook.SongBook.SongbookName,
                SongNameForPhoto = this.uploadVm.SongName,
                UploadSongBPM = this.uploadVm.InitialTempo,
                CreatedByID = this.ownerID,
                IsDefault = false,
                IsAccepted = true,
            };

            try
            {
                // Same helper as above, with AddSongPage as the target type.
                App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructor<AddSongPage, SongBookViewModel>(songBookData);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press. The page can be left only through
            // the footer buttons or the popup menu.
            return true;
        }

        private async void OnBurgerTapped(object sender, EventArgs e)
        {
            // Blocks a second popup while the first push is in progress.
            if (isRunning) { return; } else { isRunning = true; }
            var popupPage = new HomePagePopup();
            // isRunning is cleared once the push completes. If the push throws, the flag stays set
            // until OnAppearing resets it.
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(this.Navigation, popupPage);
            isRunning = false;
        }

        private void DevicePaddingCheck()
        {
            // iOS gets 60 top and 20 bottom padding. Every other platform gets 20 and 10.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 60, 0, 20);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 20, 0, 10);
            }
            MainContainer.Spacing = 0;
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.BgWhite.DescriptionAttribute());
            // The scroll view gets the same background as the container, so the two look like one
            // surface.
            mainScrolview.BackgroundColor = Color.FromHex(HarmonyStandards.BgWhite.DescriptionAttribute());
        }
    }
}
