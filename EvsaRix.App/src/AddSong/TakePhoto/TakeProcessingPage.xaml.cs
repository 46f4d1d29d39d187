/*
 * Shows a confirmation screen after a scanned song has been handed off for processing, then lets
 * the user either add another song or open the song list of the songbook the song went into. The
 * constructor resolves the target songbook and its owner from the scan model and pads the
 * container for the platform. It then builds the nav bar, the body text and the footer buttons, in
 * that order, into MainContainer. Both footer handlers and the burger menu share the isRunning
 * flag, so only one navigation starts per burst of taps; OnAppearing clears the flag again. The
 * system back button is consumed, so the on-screen buttons are the way off the page.
 */
using System;
using System.Collections.Generic;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Notifications;
using EvsaRix;
using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.Platform.Interfaces.Analytics;

namespace EvsaRix.App.AddSong.TakePhoto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakeProcessingPage : ContentPage
    {
        /// <summary>
        /// Built by ConstructNavbar and added first to MainContainer, so it sits above the body and
        /// the footer.
        /// </summary>
        Grid navBarGrid;
        Grid BodyGrid;
        /// <summary>
        /// Re-entry guard shared by the two footer taps and the burger tap. It is set before
        /// navigation starts and cleared on failure, after the popup push, or when the page appears
        /// again.
        /// </summary>
        bool isRunning;
        /// <summary>
        /// User ID passed on as CreatedByID to the next page. For the "-1" songbook it is the
        /// session user's ID; otherwise it is the creator of the looked-up songbook.
        /// </summary>
        string ownerID;
        /// <summary>
        /// Looked up once in the constructor. It is read only when songbookID is not "-1", to
        /// supply the songbook name.
        /// </summary>
        Models.SongLibrary.SelectedSongBookViewModel selectedSongBook;
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Scan model given to the constructor. Its songbookID decides the owner, the name and the
        /// numeric ConvertedID passed to the next page.
        /// </summary>
        PhotoScanViewModel photoscanModel;
        /// <summary>
        /// Created only when NotificationCount is not negative at build time. It is recoloured from
        /// the label's PropertyChanged handler.
        /// </summary>
        Frame notificationFrame;
        CustomLabelMedium lblNotification;
        /// <summary>
        /// The fields are filled before the Construct methods run because the tap handlers they
        /// wire read photoscanModel, ownerID and selectedSongBook. For any songbookID other than
        /// "-1", the returned object must have a SongBook, or reading CreatedByID throws.
        /// </summary>
        public TakeProcessingPage(PhotoScanViewModel psvm)
        {
            InitializeComponent();
            photoscanModel = psvm;
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            // Hides the Xamarin.Forms navigation bar because the page draws its own nav bar grid.
            NavigationPage.SetHasNavigationBar(this, false);
            // Records a page-view event once per page construction, not each time the page
            // appears.
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.YourSongPage.DescriptionAttribute());
            var currentSongBook = new SongBook().GetSongBookBySongBookID(psvm.songbookID);
            selectedSongBook = currentSongBook;
            // For example, songbookID "-1" gives the current session user's UserId, while "12"
            // gives the CreatedByID of songbook 12.
            ownerID = psvm.songbookID == "-1" ? SessionHandler.Use<SessionUser>().UserId : currentSongBook.SongBook.CreatedByID;
            DevicePaddingCheck();
            ConstructNavbar();
            ConstructHeader();
            ConstructFooter();
        }
        /// <summary>
        /// Builds a two-row, three-column grid: row 0 holds the burger menu and the notification
        /// badge, and row 1 holds the processing image in the centre column. One
        /// TapGestureRecognizer is shared by the burger image, its stack, an invisible touch pad
        /// and the badge, so tapping any of them opens the menu.
        /// </summary>
        void ConstructNavbar()
        {
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // Row heights are pixel values converted to device-independent units. The 80px row
            // carries the menu controls, and the 180px row fits the image of the same height.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });

            // Star widths split the width 10:80:10, so on a 400-unit-wide screen the columns are
            // 40, 320 and 40 wide.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80.0, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Star) });

            var logo_img = new Image
            {
                Source = "HH_Add_Song_Processing.png",
                WidthRequest = UIHelper.ConvertPxToDip(180),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            navBarGrid.Children.Add(logo_img, 1, 1);

            // Invisible box that widens the tap area for the menu; its negative margins let it
            // extend past its cell.
            var touchPad = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(80),
                WidthRequest = UIHelper.ConvertPxToDip(80),
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-50, -20, 0, -60)
            };

            var tappedBurgerEvent = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Wrapped in a lambda so OnBurgerTapped's isRunning check runs for every view that
            // shares this recognizer.
            tappedBurgerEvent.Tapped += (s, e) => OnBurgerTapped(s, e);
            touchPad.GestureRecognizers.Add(tappedBurgerEvent);

            var burger_stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 00),
                InputTransparent = false
            };
            var burger_img = new Image
            {
                Source = SongbookImages.Burger.DescriptionAttribute(),
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),

            };

            burger_img.GestureRecognizers.Add(tappedBurgerEvent);

            burger_stack.GestureRecognizers.Add(tappedBurgerEvent);

            burger_stack.Children.Add(burger_img);

            // This overload takes left, right, top and bottom with exclusive ends, so the stack
            // covers columns 1 and 2 of row 0.
            navBarGrid.Children.Add(burger_stack, 1, 3, 0, 1);

            // Added after the burger stack in the same cells, so it lies on top and receives the
            // taps there.
            navBarGrid.Children.Add(touchPad, 1, 3, 0, 1);

            // Reference captured at build time; the badge handler below checks this list's Count
            // each time it fires.
            List<MobileNotificationModel> notificationList = Manager.CommsManager.notificationsList;

            // The badge is created only when the count is zero or more.
            if (Manager.CommsManager.NotificationCount >= 0)
            {
                notificationFrame = new Frame
                {
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(25),
                    BackgroundColor = Color.FromHex(HarmonyStandards.PrimaryRed.DescriptionAttribute()),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, -10, -5, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    HasShadow = false
                };
                notificationFrame.GestureRecognizers.Add(tappedBurgerEvent);

                this.lblNotification = new CustomLabelMedium
                {
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // Binds the label text to NotificationCount with CommsManager as the explicit
                // source, so the badge updates without a page BindingContext. The trailing Mode
                // initializer sets TwoWay over the Default given in the constructor.
                this.lblNotification.SetBinding(Label.TextProperty, new Binding("NotificationCount", BindingMode.Default, null, null, null, Manager.CommsManager) { Mode = BindingMode.TwoWay });

                notificationFrame.Content = lblNotification;

                // Column 2, row 0: the right-hand column above the image.
                navBarGrid.Children.Add(notificationFrame, 2, 0);
            }

            // Fires on any property change of the label, including the Text update from the
            // binding. It recolours only when the captured list is empty: a positive count shows
            // white text on red, while zero or less makes both transparent. The colour changes are
            // posted to the main thread whatever thread raised the change.
            lblNotification.PropertyChanged += (o, e) =>
            {
                if (notificationList.Count <= 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Manager.CommsManager.NotificationCount > 0)
                        {
                            notificationFrame.BackgroundColor = Color.FromHex(HarmonyStandards.PrimaryRed.DescriptionAttribute());
                            lblNotification.TextColor = Color.White;
                        }
                        else
                        {
                            notificationFrame.BackgroundColor = Color.Transparent;
                            lblNotification.TextColor = Color.Transparent;
                        }
                    });
                }
            };

            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds the body grid with eight rows and the same 10:80:10 columns. Only rows 2, 4 and 6
        /// of the centre column get content; the other rows are fixed spacers. Rows 4 and 6 are
        /// Auto so the wrapped explanatory texts take the height they need.
        /// </summary>
        void ConstructHeader()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(35) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(5) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(65) });



            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80.0, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Star) });

            var headerLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Processing",
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(17),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Column 1, row 2: the centre column in the 90px row.
            BodyGrid.Children.Add(headerLabel, 1, 2);

            var hintFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new CustomLabelMedium {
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
            // Row 4 is Auto-sized, so the frame grows with the wrapped text.
            BodyGrid.Children.Add(hintFrame, 1, 4);

            var processingTimeLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                Text = "This might take a few minutes. You'll receive a notification when it's ready.",
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var processingTimeFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        processingTimeLabel
                    }
                }
            };
            BodyGrid.Children.Add(processingTimeLabel, 1, 6);

            MainContainer.Children.Add(BodyGrid);
        }

        /// <summary>
        /// Builds a footer grid pinned to the end of the container, with two button frames in the
        /// centre column. The frame in row 0 starts AddSongTapped and the frame in row 2 starts
        /// OnToDashboardTapped. A 2px row separates them and a 90px row sits below.
        /// </summary>
        void ConstructFooter()
        {
            Grid FooterGroup = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            FooterGroup.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            FooterGroup.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(2) });
            FooterGroup.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            FooterGroup.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            FooterGroup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Star) });
            FooterGroup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80.0, GridUnitType.Star) });
            FooterGroup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Star) });

            // White frame with red text for "Add another song"; the songbook button below uses the
            // reverse colours.
            var addBtnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };
            var songbookBtnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.SecondaryRed.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            // Tapping the white frame starts AddSongTapped.
            TapGestureRecognizer tappedCancelEvent = new TapGestureRecognizer();
            tappedCancelEvent.Tapped += (s, e) =>
            {
                AddSongTapped(s, e);
            };

            addBtnFrame.GestureRecognizers.Add(tappedCancelEvent);

            // Tapping the red frame starts OnToDashboardTapped.
            TapGestureRecognizer tappedSaveEvent = new TapGestureRecognizer();
            tappedSaveEvent.Tapped += (s, e) =>
            {
                OnToDashboardTapped(s, e);
            };

            songbookBtnFrame.GestureRecognizers.Add(tappedSaveEvent);

            var addBtnLbl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new CustomLabelMedium
                    {
                        Text = "Add another song",
                        TextColor = Color.FromHex(HarmonyStandards.SecondaryRed.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(17)
                    }
                }
            };

            var songbookBtnLbl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new CustomLabelMedium
                    {
                        Text = "Go to Songbook",
                        TextColor = Color.White,
                        FontSize = UIHelper.FontSizeScaleConverter(17)
                    }
                }
            };



            addBtnFrame.Content = addBtnLbl;
            songbookBtnFrame.Content = songbookBtnLbl;

            FooterGroup.Children.Add(addBtnFrame, 1, 0);
            FooterGroup.Children.Add(songbookBtnFrame, 1, 2);

            MainContainer.Children.Add(FooterGroup);


        }

        /// <summary>
        /// Returns to the SongBookPage in the navigation stack through the app-level
        /// PopBackToSafeAndReload helper; the isRunning guard does not apply here.
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PopBackToSafeAndReload<SongBookPage>();
        }

        /// <summary>
        /// Guarded by isRunning so a second tap during navigation is ignored. On success the flag
        /// stays set until OnAppearing clears it. On an exception the error is logged to App Center
        /// and the flag is cleared so the user can tap again.
        /// </summary>
        async void OnToDashboardTapped(object sender, EventArgs e)
        {
            if (isRunning)
                return;
            try
            {
                isRunning = true;

                // Logged before navigating, so the event is recorded even if navigation then
                // throws.
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.GoToSongbook.DescriptionAttribute());

                // ConvertedID parses songbookID, so "-1" becomes -1 and "12" becomes 12. A
                // non-numeric ID throws FormatException, which the catch below logs. The "-1"
                // songbook is named "My Songbook" without reading selectedSongBook.
                App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructor<SongListPage, SongBookViewModel>(new SongBookViewModel
                {
                    SongbookID = photoscanModel.songbookID,
                    ConvertedID = int.Parse(photoscanModel.songbookID),
                    CreatedByID = ownerID,
                    SongbookName = photoscanModel.songbookID == "-1" ? "My Songbook" : selectedSongBook.SongBook.SongbookName,
                    IsDefault = false,
                    IsAccepted = true
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Builds the same SongBookViewModel as OnToDashboardTapped but returns to AddSongPage
        /// instead of SongListPage, and logs no analytics event. The isRunning guard and the error
        /// handling match that method.
        /// </summary>
        void AddSongTapped(object sender, EventArgs e)
        {
            if (isRunning)
                return;
            try
            {
                isRunning = true;

                SongBookViewModel PassOver = new SongBookViewModel
                {
                    SongbookID = photoscanModel.songbookID,
                    ConvertedID = int.Parse(photoscanModel.songbookID),
                    CreatedByID = ownerID,
                    SongbookName = photoscanModel.songbookID == "-1" ? "My Songbook" : selectedSongBook.SongBook.SongbookName,
                    IsDefault = false,
                    IsAccepted = true
                };

                App.CurrentEvsaRix.PopBackToSafeAndReloadWithConstructor<AddSongPage, SongBookViewModel>(PassOver);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press has been handled, so the system back
        /// button does nothing on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clears the guard so the buttons work again when the user returns to this page after
            // a navigation left the flag set.
            isRunning = false;
        }

        /// <summary>
        /// Opens the HomePagePopup menu through Rg.Plugins.Popup. The flag is cleared once the
        /// awaited push completes, so the menu can be opened again.
        /// </summary>
        async void OnBurgerTapped(object sender, EventArgs e)
        {
            if (isRunning)
                return;

            isRunning = true;
            var pop = new HomePagePopup();
            await Navigation.PushPopupAsync(pop, true);
            isRunning = false;

        }

        /// <summary>
        /// Sets the shared background colour on the container and the scroll view and removes
        /// spacing between the stacked sections. It then adds platform padding: 60 top and 20
        /// bottom on iOS, and 20 top and 10 bottom elsewhere.
        /// </summary>
        void DevicePaddingCheck()
        {
            this.MainContainer.Spacing = 0;
            this.MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.MainBackground.DescriptionAttribute());
            this.mainScrolview.BackgroundColor = Color.FromHex(HarmonyStandards.MainBackground.DescriptionAttribute());

            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 60, 0, 20);
                return;
            }

            MainContainer.Padding = new Thickness(0, 20, 0, 10);
            return;
        }
    }
}
