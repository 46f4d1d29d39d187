using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Notifications;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Platform.Interfaces.FileHandler;
using ObsaVia.DTO.SongLibrary;
using Lottie.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static EvsaRix.Models.Enums.Extensions;
using SongBookViewModel = EvsaRix.App.ViewModels.SongBookViewModel;
using Permissions = EvsaRix.Models.Account.Permissions;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongListPage : ContentPage
    {
        /// <summary>
        /// Column that holds one stack per song row inside the scroll view. ConstructNavBar creates
        /// a new one on every call, so it only ever holds the rows of the latest build.
        /// </summary>
        StackLayout mainStack;
        /// <summary>
        /// Reassigned for each song row in ConstructNavBar. After the loop it refers only to the
        /// last row's top frame, and each row keeps its own frame through the tree.
        /// </summary>
        Frame innerFrame;
        private Image addSongKidsButton;
        private Image addSongButton;
        /// <summary>
        /// Copied from the session in the constructor and not re-read afterwards. When true, the
        /// header gets no home menu or notification badge, the session's name, birth date and email
        /// are cleared, and ConstructFooter builds the sign-up footer instead of the add-song
        /// footer.
        /// </summary>
        private bool GettingStarted;
        /// <summary>
        /// Raw permission strings from the session. Only the constructor reads them, and only for
        /// non-adult users, to set UserPermissions.addSong.
        /// </summary>
        private List<string> permissionsList;
        /// <summary>
        /// Session flag for an adult account. In ConstructFooter it grants the add-song tap on any
        /// songbook other than the personal one, and without it the parent-permission popup may be
        /// offered instead.
        /// </summary>
        private bool Adult;
        private bool isDirector = false;
        private bool isSubscribed = false;
        /// <summary>
        /// Set when the songbook's CreatedByID equals the session UserId. GetSongList and
        /// SelectedSong copy it into every Song they build, the failed-song popup offers deletion
        /// only when it is true, and together with isDirector it picks the shared-songbook footer
        /// label.
        /// </summary>
        private bool isOwnedByDirector;
        /// <summary>
        /// Blocks a second DeleteSong while the first one's work is queued. It is set back to false
        /// only when DeleteSong throws before queuing, or by OnAppearing.
        /// </summary>
        bool isDeleting = false;
        /// <summary>
        /// Shared guard for song taps, option taps, profile taps, sign-in and subscription popups:
        /// each handler returns at once while it is true. It is cleared by the popup reply methods,
        /// by caught failures, by the tempo-loader continuation and by OnAppearing.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// Starts as a new Permissions object. The constructor sets addSong only for non-adult
        /// users whose session permissions contain the AddSong description string, and
        /// ConstructFooter reads it to decide the footer's tap.
        /// </summary>
        private Permissions UserPermissions = new Permissions();
        /// <summary>
        /// Separate guard for the add-song and back actions, so a song popup holding isRunning does
        /// not block them. It stays true after a successful push until OnAppearing clears it when
        /// the page shows again.
        /// </summary>
        private bool isNavigating = false;
        CustomLabelMedium lblNotification;
        CustomLabelMedium QuestionsPendingText;
        CustomLabelMedium FailedSongText;
        CustomLabelMedium FailedSongTextLink;
        CustomLabelMedium ProcessingText;
        CustomLabelMedium ProcessingTextLink;
        StackLayout FailedSongStack;
        StackLayout ProcessingStack;
        /// <summary>
        /// The songbook on show. Its ConvertedID drives GetSongList, its IsDefault marks every row
        /// as default, and it is passed unchanged to AddSongPage and to the replacement
        /// SongListPage after deletes.
        /// </summary>
        private SongBookViewModel SongBook;
        private string createdByUserID = "";
        /// <summary>
        /// Starts from the view model's SongbookName. GetSongList fills in a fallback title only
        /// while it is still empty, and ConstructNavBar shows it as the header text.
        /// </summary>
        private string currentSongBookName = "";
        private Frame bottomFrame;
        /// <summary>
        /// Reassigned per row in ConstructNavBar, like innerFrame and bottomFrame. Each lambda
        /// built in the loop captures local values, so later rows overwriting this field do not
        /// change earlier rows' taps.
        /// </summary>
        private StackLayout rightWrapper;
        StackLayout overAllStack;
        /// <summary>
        /// Per-row lists recreated on every ConstructNavBar call. Index i in each list matches
        /// songlist[i], because every loop iteration adds exactly one entry to each before reading
        /// by index.
        /// </summary>
        List<StackLayout> StackSongList;
        List<StackLayout> RightWrapperList;

        List<StackLayout> LeftWrapperList;
        List<Image> SongImageList;
        CustomLabelMedium title;
        /// <summary>
        /// Resolved from DependencyService in the constructor before anything else, so handlers can
        /// log analytics events even when the rest of the constructor fails.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Holds the hourglass animation of the most recent processing-type row. Each such row adds
        /// the instance created in its own iteration, so rows never share one.
        /// </summary>
        AnimationView download;
        /// <summary>
        /// Reloaded by the constructor, OnAppearing and the notification handler before each
        /// rebuild. ConstructNavBar builds the rows from it, and SelectedSongOptions reads its
        /// count.
        /// </summary>
        public List<Song> songlist = new List<Song>();
        StackLayout stacklayoutBurgerMenu;
        BoxView tapBox;
        Frame notificationFrame;

        public SongListPage(SongBookViewModel songbookVm)
        {
            this.fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            InitializeComponent();
            // The system navigation bar is hidden; the header's own back arrow calls OnBackTapped
            // instead.
            NavigationPage.SetHasNavigationBar(this, false);
            // Any exception while reading the session or building the view is reported to App
            // Center Crashes and swallowed, so the page still opens with whatever was built before
            // the failure.
            try
            {
                DevicePaddingCheck();

                SongBook = songbookVm;

                // Session values are copied once here. OnAppearing does not read them again, so a
                // change in subscription or permissions shows only on a newly created page.
                this.GettingStarted = SessionHandler.Use<SessionUser>().GetStarted;
                this.isDirector = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;
                this.isSubscribed = SessionHandler.Use<SessionUser>().IsSubscribed;
                this.Adult = SessionHandler.Use<SessionUser>().Adult;
                this.permissionsList = SessionHandler.Use<SessionUser>().Permissions;
                currentSongBookName = SongBook.SongbookName;
                createdByUserID = SongBook.CreatedByID;
                string currentUserID = SessionHandler.Use<SessionUser>().UserId;

                // Ownership is computed before GetSongList runs, because the song mapping copies
                // isOwnedByDirector and createdByUserID into every Song it builds.
                isOwnedByDirector = (createdByUserID == currentUserID);

                // During getting-started, the session's first and last names and email are set to
                // null and the date of birth to DateTime.MinValue each time this page is built.
                if (GettingStarted)
                {
                    SessionHandler.Use<SessionUser>().FirstName = null;
                    SessionHandler.Use<SessionUser>().LastName = null;
                    SessionHandler.Use<SessionUser>().DOB = DateTime.MinValue;
                    SessionHandler.Use<SessionUser>().Email = null;
                }

                // Adults skip this lookup and get add-song access through Adult in
                // ConstructFooter. For a non-adult with a null or empty list, addSong keeps its
                // starting value; with a list containing the AddSong description it becomes true.
                if(!Adult)
                {
                    if (permissionsList?.Count > 0)
                    {
                        UserPermissions.addSong = permissionsList.Any(f => f == Permission.AddSong.DescriptionAttribute());
                    }
                }
              
                // GetSongList must run before ConstructNavBar: it may set currentSongBookName,
                // which becomes the header title, and it fills songlist, from which the rows are
                // built.
                songlist = GetSongList(SongBook.ConvertedID);
                ConstructNavBar();
                ConstructFooter();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs every time the page becomes visible, including right after the constructor, so the
        /// songs are fetched again and the whole layout rebuilt. Clearing ContentWrapper first
        /// keeps the constructor's build from appearing twice.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            songlist = GetSongList(SongBook.ConvertedID);
            ContentWrapper.Children.Clear();
            ConstructNavBar();
            ConstructFooter();
            // Resetting the three guards here releases any that were left set by a navigation that
            // succeeded, such as btnAddSongClicked or the calibration push in SelectedSong, once
            // the user comes back.
            this.isRunning = false;
            isDeleting = false;
            isNavigating = false;
        }

        /// <summary>
        /// iOS gets 60 units of top and 10 of bottom padding, Android 20 of top. Any other platform
        /// keeps ContentWrapper's existing padding.
        /// </summary>
        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    ContentWrapper.Padding = new Thickness(0, 60, 0, 10);
                    break;

                case "Android":
                    ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Builds the header, the song rows and the notification badge into one grid and adds it to
        /// ContentWrapper. Callers clear ContentWrapper first and call ConstructFooter after, so
        /// the grid is always followed by the footer.
        /// </summary>
        void ConstructNavBar()
        {
            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Three fixed rows of 90, 180 and 60 px, converted to device units, hold the title,
            // the image and a gap; the star row below takes the rest for the list. Columns are
            // split 10:80:10.
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //Constructs the Title Text
            CustomLabelMedium customLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Text = currentSongBookName,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(15, 0, 15, 0)
            };

            grid.Children.Add(customLabel, 1, 0);

            //Constructs the left back Arrow
            BoxView backBox = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -60, -40, -20),
                BackgroundColor = Color.Transparent
            };
            // One recognizer serves both the transparent 60 px hit box and the arrow image, so the
            // area that triggers OnBackTapped is larger than the arrow itself.
            var BackTap = new TapGestureRecognizer();
            BackTap.Tapped += (s, e) => OnBackTapped(s, e);
            backBox.GestureRecognizers.Add(BackTap);

            Image BackArrow = new Image
            {
                Source = UniversalImages.Arrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 4, 0, 0)
            };
            BackArrow.GestureRecognizers.Add(BackTap);
            grid.Children.Add(backBox, 0, 0);
            grid.Children.Add(BackArrow, 0, 0);

            Image image = new Image()
            {
                HeightRequest = UIHelper.ConvertPxToDip(100),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                Source = SongListImages.ProfileCollection.DescriptionAttribute()
            };

            // The collection image sits in the centre column of the second row, under the title.
            grid.Children.Add(image, 1, 1);

            //Constructs the Profile and Notification icon
            if (!GettingStarted)
            {
                // A 160 px transparent box gives the top-right corner a larger hit area. It, the
                // menu stack and the home icon all share ProfileTap, so any of them opens
                // HomePagePopup.
                this.tapBox = new BoxView
                {
                    HeightRequest = UIHelper.ConvertPxToDip(160),
                    WidthRequest = UIHelper.ConvertPxToDip(160),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var ProfileTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                ProfileTap.Tapped += (s, e) => OnProfileTapped(s, e);

                tapBox.GestureRecognizers.Add(ProfileTap);

                this.stacklayoutBurgerMenu = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 10, 0),
                    InputTransparent = false,
                };

                stacklayoutBurgerMenu.GestureRecognizers.Add(ProfileTap);

                Image HomeIcon = new Image
                {
                    Source = SongbookImages.HomePage.DescriptionAttribute(),
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 0),
                    InputTransparent = false,
                };

                HomeIcon.GestureRecognizers.Add(ProfileTap);

                stacklayoutBurgerMenu.Children.Add(HomeIcon);
            }


            // Horizontal padding is converted from 15 px, the top padding of 10 is in device
            // units.
            mainStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(UIHelper.ConvertPxToDip(15), 10, UIHelper.ConvertPxToDip(15), 0)
            };
            var scrollView = new CustomScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0
            };

           
            // The per-row lists are recreated here, so their indexes restart at zero on each
            // rebuild and stay aligned with songlist.
            StackSongList = new List<StackLayout>();
            RightWrapperList = new List<StackLayout>();
            LeftWrapperList = new List<StackLayout>();
            SongImageList = new List<Image>();

            // SongbookID "-1" marks the personal songbook, the same value GetSongList maps to.
            // Only there does a lapsed subscription turn row taps into the subscription popup.
            bool isMySongBook = SongBook.SongbookID == "-1";

            for (var i = 0; i < songlist.Count; i++)
            {
                var totalStack = new StackLayout();
                var defaultsong = false;
                // A row counts as default when either the song or the whole songbook is flagged
                // default. Default rows get no options menu and always open the song.
                if (songlist[i].IsDefault || SongBook.IsDefault)
                {
                    defaultsong = true;
                }
               

                // song is a new local in each iteration, so every lambda below captures its own
                // row's song rather than one shared value.
                var song = songlist[i];

                var leftWrapper = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = UIHelper.ConvertPxToDip(90),
                    Spacing = 0,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // Default rows get a zero-size right wrapper with no children, which keeps the
                // two-child top stack but shows no ellipsis. Other rows get a 100 px wide wrapper
                // holding the actions ellipsis.
                if (defaultsong)
                {
                    rightWrapper = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = UIHelper.ConvertPxToDip(0),
                        WidthRequest = UIHelper.ConvertPxToDip(0),
                        Spacing = 0,
                        Padding = 0,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HorizontalOptions = LayoutOptions.End
                    };
                }
                else
                {
                    rightWrapper = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(100),
                        Spacing = 0,
                        Padding = 0,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HorizontalOptions = LayoutOptions.End,
                        Children =
                       {
                        new Image
                        {
                            HeightRequest = 20,
                            WidthRequest = 20,
                            HorizontalOptions = LayoutOptions.End,
                            Margin = new Thickness(10, 10, 25, 15),
                            Source = SongbookImages.ActionsEllipse.DescriptionAttribute()
                        }
                      }
                    };
                }
                var topStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // The first two recognizers both call SelectedSong with this row's song, and
                // SelectedSong branches on the song's state. The options recognizer goes on the
                // right wrapper.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) => SelectedSong(s, e, song);

                var tapGestureRecognizerInProcess = new TapGestureRecognizer();
                tapGestureRecognizerInProcess.Tapped += (s, e) => SelectedSong(s, e, song);

                var tapGestureRecognizerOptions = new TapGestureRecognizer();
                tapGestureRecognizerOptions.Tapped += (s, e) => SelectedSongOptions(s, e, song);

                if (defaultsong)
                {
                    leftWrapper.GestureRecognizers.Add(tapGestureRecognizerInProcess);
                }
                else
                {
                    // For non-default rows: an unsubscribed user in the personal songbook gets the
                    // subscription popup on both halves, whatever the song's state. Otherwise the
                    // left half opens the song and the right half opens SelectedSongOptions. A
                    // default row's right wrapper gets no recognizer.
                    if (!SessionHandler.Use<SessionUser>().IsSubscribed && isMySongBook)
                    {
                        var tapGestureRecognizerNonSub = new TapGestureRecognizer();
                        tapGestureRecognizerNonSub.Tapped += (s, e) => BringUpSubscriptionPopup(s, e);
                        leftWrapper.GestureRecognizers.Add(tapGestureRecognizerNonSub);
                    }
                    else if (songlist[i].State == SongState.Failed)
                    {
                        leftWrapper.GestureRecognizers.Add(tapGestureRecognizer);
                    }
                    else
                    {
                        leftWrapper.GestureRecognizers.Add(tapGestureRecognizerInProcess);
                    }

                    if (!SessionHandler.Use<SessionUser>().IsSubscribed && isMySongBook)
                    {

                        var tapGestureRecognizerNonSubRight = new TapGestureRecognizer();
                        tapGestureRecognizerNonSubRight.Tapped += (s, e) => BringUpSubscriptionPopup(s, e);
                        rightWrapper.GestureRecognizers.Add(tapGestureRecognizerNonSubRight);
                    }
                    else
                    {
                        rightWrapper.GestureRecognizers.Add(tapGestureRecognizerOptions);
                    }
                   
                }

                // The status views are created again for every row because a view can have only
                // one parent, and each row's bottom frame needs its own instance.
                this.ProcessingStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                this.FailedSongStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                QuestionsPendingText = new CustomLabelMedium
                {
                    TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(15, 0, 15, 0),
                    Text = "Success! Let's create your vocal part."
                };
                FailedSongText = new CustomLabelMedium
                {
                    TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(15, 0, 0, 0),
                    Text = "Eek! Your song isn't working."
                };

                var FailedSongTextLinkStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                };

                FailedSongTextLink = new CustomLabelMedium
                {
                    TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(0, 0, 0, 0),
                    Text = "What now?"
                };

                // A 1 px black box pulled up 6 units under the link label draws its underline.
                BoxView FailedSongTextLinkBoxView = new BoxView
                {
                    BackgroundColor = Color.Black,
                    HeightRequest = 1,
                    Margin = new Thickness(0, -6, 0, 0)
                };

                FailedSongTextLinkStack.Children.Add(FailedSongTextLink);
                FailedSongTextLinkStack.Children.Add(FailedSongTextLinkBoxView);

                this.FailedSongStack.Children.Add(FailedSongText);
                this.FailedSongStack.Children.Add(FailedSongTextLinkStack);


                this.ProcessingText = new CustomLabelMedium
                {
                    TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(15, 0, 0, 0),
                    Text = "We're still workin' on this one."
                };

                this.ProcessingTextLink = new CustomLabelMedium
                {
                    TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(0, 0, 0, 0),
                    Text = "Why?"
                };

                var ProcessingTextLinkStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                };

                // Same underline technique as the failed-song link, under the processing link.
                BoxView ProcessingTextLinkBoxView = new BoxView
                {
                    BackgroundColor = Color.Black,
                    HeightRequest = 1,
                    Margin = new Thickness(0, -6, 0, 0)
                };

                ProcessingTextLinkStack.Children.Add(ProcessingTextLink);
                ProcessingTextLinkStack.Children.Add(ProcessingTextLinkBoxView);

                this.ProcessingStack.Children.Add(ProcessingText);
                this.ProcessingStack.Children.Add(ProcessingTextLinkStack);

                // Starts as an empty Image. States that reach the final branch keep it without a
                // source, and it is still added to SongImageList so the indexes line up.
                Image image2 = new Image();

                title = new CustomLabelMedium
                {
                    TextColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),         
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = songlist[i].Title,

                };

                // The state picks the frame colour and icon. DefaultOrCompleted rows have one
                // frame with a 5 unit bottom margin; every other state gets -8 so the top frame
                // overlaps a second bottomFrame that holds the status text and takes the same
                // SelectedSong tap.
                if (songlist[i].State == SongState.DefaultOrCompleted)
                {
                    innerFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, 5),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.DefaultOrCompleted.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,
                    };

                    image2 = new Image()
                    {
                        HeightRequest = 20,
                        WidthRequest = 20,
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10, 10, 25, 15),
                        Source = SongListImages.TrackPlaying.DescriptionAttribute()
                    };

                }

                else if (songlist[i].State == SongState.QuestionsPending)
                {
                    innerFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, -8),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.QuestionsPending.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,

                    };
                    bottomFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, 5),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.QuestionsPending.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,

                    };

                    bottomFrame.Content = QuestionsPendingText;
                    bottomFrame.GestureRecognizers.Add(tapGestureRecognizerInProcess);

                    image2 = new Image()
                    {
                        HeightRequest = 20,
                        WidthRequest = 20,
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10, 10, 25, 15),
                        Source = SongListImages.Question.DescriptionAttribute()
                    };

                }
                else if (songlist[i].State == SongState.Failed)
                {
                    innerFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, -8),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.Failed.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,

                    };
                    bottomFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, 5),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.Failed.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,

                    };

                    bottomFrame.Content = FailedSongStack;
                    // The failed-song strip taps through the same handler as the row, so it opens
                    // the troubleshooting popup.
                    bottomFrame.GestureRecognizers.Add(tapGestureRecognizer);

                    image2 = new Image()
                    {
                        HeightRequest = 20,
                        WidthRequest = 20,
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10, 10, 25, 15),
                        Source = SongListImages.Cross.DescriptionAttribute()
                    };

                }
                else
                {
                    innerFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, -8),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.Proccessing.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,

                    };
                    bottomFrame = new Frame
                    {
                        HasShadow = false,
                        Padding = new Thickness(0, 5, 0, 5),
                        Margin = new Thickness(5, 0, 5, 5),
                        HeightRequest = UIHelper.ConvertPxToDip(90),
                        WidthRequest = UIHelper.ConvertPxToDip(560),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                        BorderColor = Color.FromHex(SongStateColors.Proccessing.DescriptionAttribute()),
                        VerticalOptions = LayoutOptions.Start,

                    };
                    bottomFrame.Content = ProcessingStack;
                    bottomFrame.GestureRecognizers.Add(tapGestureRecognizerInProcess);

                    this.download = new AnimationView()
                    {
                        Animation = "hourglass.json",
                        AutoPlay = true,
                        Loop = true,
                        HeightRequest = UIHelper.ConvertPxToDip(100),
                        WidthRequest = UIHelper.ConvertPxToDip(100),
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                }
                overAllStack = new StackLayout()
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // Added once per iteration before the read below, so SongImageList[i] is always
                // this row's image.
                SongImageList.Add(image2);

                // Proccessing and Warning rows show the hourglass created in this iteration's
                // final branch in place of an icon; other rows show image2.
                if (songlist[i].State == SongState.Proccessing || songlist[i].State == SongState.Warning)
                {
                    leftWrapper.Children.Add(download);
                    leftWrapper.Children.Add(title);
                }
                else
                {
                    leftWrapper.Children.Add(SongImageList[i]);
                    leftWrapper.Children.Add(title);
                }
                topStack.Children.Add(leftWrapper);
                topStack.Children.Add(rightWrapper);
                RightWrapperList.Add(rightWrapper);
                LeftWrapperList.Add(leftWrapper);
                overAllStack.Children.Add(topStack);
                innerFrame.Content = overAllStack;
                totalStack.Children.Add(innerFrame);
                // bottomFrame was assigned in this same iteration for every state other than
                // DefaultOrCompleted, so a row never picks up the previous row's status frame.
                if (songlist[i].State != SongState.DefaultOrCompleted)
                {
                    totalStack.Children.Add(bottomFrame);
                }
                StackSongList.Add(totalStack);
                mainStack.Children.Add(StackSongList[i]);
            }

            scrollView.Content = mainStack;

            // Grid.Children.Add with left, right, top and bottom treats right and bottom as
            // exclusive, so (0, 3, 3, 4) spans all three columns of the star row. The menu and tap
            // box below use (1, 3, 0, 1): columns 1 and 2 of the first row.
            grid.Children.Add(scrollView, 0, 3, 3, 4);

            if (!GettingStarted)
            {
                grid.Children.Add(stacklayoutBurgerMenu, 1, 3, 0, 1);
                grid.Children.Add(tapBox, 1, 3, 0, 1);
            }

            // The badge is built for any count that is not negative. A count of zero only makes
            // the frame and text transparent, and the frame still takes taps.
            if (CommsManager.NotificationCount >= 0)
            {
                if (!GettingStarted)
                {
                    // A 50 px square with a corner radius of 25 px draws as a circle.
                    this.notificationFrame = new Frame()
                    {
                        HeightRequest = UIHelper.ConvertPxToDip(50),
                        WidthRequest = UIHelper.ConvertPxToDip(50),
                        CornerRadius = (float)UIHelper.ConvertPxToDip(25),
                        BackgroundColor = Color.FromHex(HarmonyStandards.ColorMainGreen.DescriptionAttribute()),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(0, -10, -5, 0),
                        Padding = new Thickness(0, 0, 0, 0),
                        InputTransparent = false,
                        HasShadow = false
                    };

                    var NotificationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                    NotificationTap.Tapped += (s, e) => OnProfileTapped(s, e);
                    notificationFrame.GestureRecognizers.Add(NotificationTap);

                    lblNotification = new CustomLabelMedium()
                    {
                        FontSize = UIHelper.FontSizeScaleConverter(12),
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        InputTransparent = false,
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    if (CommsManager.NotificationCount <= 0)
                    {
                        this.notificationFrame.BackgroundColor = Color.Transparent;
                        this.lblNotification.TextColor = Color.Transparent;
                    }

                    // A one-way binding with CommsManager as its source updates the label text
                    // whenever its NotificationCount property reports a change.
                    lblNotification.SetBinding(Label.TextProperty, new Binding("NotificationCount", BindingMode.Default, null, null, null, CommsManager) { Mode = BindingMode.OneWay });

                    this.notificationFrame.Content = lblNotification;
                    grid.Children.Add(notificationFrame, 2, 0);

                    // Snapshot of the notification list size when this label is built. Each
                    // rebuild creates a new label with a new snapshot.
                    int initialCount = CommsManager.notificationsList.Count;
                    // Fires for any label property change, including text pushed by the binding. A
                    // list grown past the snapshot, for example from 2 to 3, refetches songs and
                    // rebuilds the page. An empty list only updates badge colours. A non-empty
                    // list that has not grown leaves everything as it is.
                    lblNotification.PropertyChanged += (o, e) =>
                    {
                        // Default songbooks ignore notification changes, so their rows and badge
                        // colours stay as first built.
                        if (SongBook.IsDefault)
                        {
                            return;
                        }

                        List<MobileNotificationModel> newListCount = CommsManager.notificationsList;
                        if ((newListCount.Count > 0) && (newListCount.Count > initialCount))
                        {
                            // The song fetch runs on whichever thread raised the change, while
                            // ContentWrapper and the badge are touched only inside
                            // BeginInvokeOnMainThread.
                            songlist = GetSongList(SongBook.ConvertedID);
                            Device.BeginInvokeOnMainThread(() =>
                          {
                              this.notificationFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorMainGreen.DescriptionAttribute());
                              this.lblNotification.TextColor = Color.White;
                              ContentWrapper.Children.Clear();
                              ConstructNavBar();
                              ConstructFooter();
                          });
                        }
                        else if (newListCount.Count <= 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                          {
                              // The badge stays hidden while the count is zero or less and turns
                              // green with white text once it is positive.
                              if (CommsManager.NotificationCount <= 0)
                              {
                                  this.notificationFrame.BackgroundColor = Color.Transparent;
                                  this.lblNotification.TextColor = Color.Transparent;
                                  return;
                              }

                              this.notificationFrame.BackgroundColor = Color.FromHex(HarmonyStandards.ColorMainGreen.DescriptionAttribute());
                              this.lblNotification.TextColor = Color.White;
                          });
                        }
                    };
                }
            }

            ContentWrapper.Children.Add(grid);
        }

        /// <summary>
        /// Builds the footer and appends it to ContentWrapper after the header grid. Outside
        /// getting-started, the add-song controls and the footer's tap come from two flags worked
        /// out from the songbook, Adult, UserPermissions and director ownership. In
        /// getting-started, a footer appears only for a director-subscribed owner.
        /// </summary>
        void ConstructFooter()
        {
            if (!GettingStarted)
            {
                Grid footerGrid = new Grid()
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    RowSpacing = 0,
                    Margin = new Thickness(0, 0, 0, -11)
                };
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                StackLayout addSongStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                this.addSongButton = new Image
                {
                    Source = SongListImages.AddSong.DescriptionAttribute(),
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                this.addSongKidsButton = new Image
                {
                    Source = SongListImages.AddSong.DescriptionAttribute(),
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                };

                var addSongLabel = new CustomLabelMedium()
                {
                    Text = "Add Song",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };

                var mysongbookLabel = new CustomLabelMedium()
                {
                    Text = "Add Song",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    VerticalOptions = LayoutOptions.Center,
                };

                // Example: an adult on the personal songbook whose addSong is not true matches
                // neither branch below, so hasAccessAddSongs stays true from the next check, and
                // the button with its tap is added.
                bool hasAccessAddSongs = false;
                bool hasAccessToSongs = false;

                // The personal songbook (ConvertedID -1 or SongbookID "-1") starts with both flags
                // set. The branches below may override hasAccessAddSongs.
                if (SongBook.ConvertedID == -1 || SongBook.SongbookID == "-1")
                {
                    hasAccessAddSongs = true;
                    hasAccessToSongs = true;
                }

                // Entered when a non-adult has the addSong permission or an adult views any
                // songbook other than the personal one. A tap anywhere on the footer then calls
                // btnAddSongClicked.
                if ((UserPermissions != null && UserPermissions.addSong == true) || (Adult && SongBook.SongbookID != "-1"))
                {
                    var footerGridGetOrganisationShowNoSubs = new TapGestureRecognizer();
                    footerGridGetOrganisationShowNoSubs.Tapped += (s, e) => btnAddSongClicked();
                    footerGrid.GestureRecognizers.Add(footerGridGetOrganisationShowNoSubs);

                    // A director-subscribed owner keeps the button with the longer shared-songbook
                    // label, shrunk to 13 on Android and 15 elsewhere. Anyone else gets the button
                    // only when SongbookID is null. Example: a non-adult with addSong on the
                    // personal songbook ends with only hasAccessToSongs set, so the second image
                    // and label show and the footer tap above still adds songs.
                    if (isDirector && isOwnedByDirector)
                    {
                        hasAccessAddSongs = true;
                        addSongLabel.Text = "Add Song to Shared Songbook";

                        if (Device.RuntimePlatform == "Android")
                        {
                            addSongLabel.FontSize = UIHelper.FontSizeScaleConverter(13);
                        }
                        else
                        {
                            addSongLabel.FontSize = UIHelper.FontSizeScaleConverter(15);
                        }

                        addSongLabel.HorizontalOptions = LayoutOptions.Center;
                        addSongLabel.HorizontalTextAlignment = TextAlignment.Center;
                    }
                    else
                    {
                        if (SongBook.SongbookID == null)
                        {
                            hasAccessAddSongs = true;
                        }
                        else
                        {
                            hasAccessAddSongs = false;
                        }
                    }
                }
                else if (!Adult)
                {
                    var footerGridKidsShowHasSub = new TapGestureRecognizer();
                    footerGridKidsShowHasSub.Tapped += (s, e) => btnKidsPermission(s, e);
                    footerGrid.GestureRecognizers.Add(footerGridKidsShowHasSub);
                    hasAccessToSongs = true;
                    hasAccessAddSongs = false;
                }

                // When the branch above also attached a recognizer, a tap fires both. The
                // isNavigating guard makes the second call return while the first is still
                // navigating.
                if (hasAccessAddSongs)
                {
                    var addSongTapped = new TapGestureRecognizer();
                    addSongTapped.Tapped += (s, e) => btnAddSongClicked();
                    footerGrid.GestureRecognizers.Add(addSongTapped);


                    addSongStack.Children.Add(addSongButton);
                    addSongStack.Children.Add(addSongLabel);

                    footerGrid.Children.Add(addSongStack, 1, 1);
                }
                else if (hasAccessToSongs)
                {
                    addSongStack.Children.Add(addSongKidsButton);
                    addSongStack.Children.Add(mysongbookLabel);


                    footerGrid.Children.Add(addSongStack, 1, 1);
                }

                ContentWrapper.Children.Add(footerGrid);
            }
            else
            {
                Grid footerGridGetOrganisationShowHasSubs = new Grid()
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex(HarmonyStandards.ColorMediumGrey.DescriptionAttribute()),
                    RowSpacing = 0,
                    Margin = new Thickness(0, 0, 0, -1)
                };
                footerGridGetOrganisationShowHasSubs.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
                footerGridGetOrganisationShowHasSubs.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                footerGridGetOrganisationShowHasSubs.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
                footerGridGetOrganisationShowHasSubs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                footerGridGetOrganisationShowHasSubs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                footerGridGetOrganisationShowHasSubs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                StackLayout addSongStackGetOrganisationShowHasSubs = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var addSongTapped1 = new TapGestureRecognizer();
                addSongTapped1.Tapped += (s, e) => OnSignUpTapped(s, e);
                addSongStackGetOrganisationShowHasSubs.GestureRecognizers.Add(addSongTapped1);


                var addSongLabel1 = new CustomLabelMedium()
                {
                    Text = "Add Song",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    VerticalOptions = LayoutOptions.Center
                };
                this.addSongButton = new Image
                {
                    Source = SongListImages.AddSong.DescriptionAttribute(),
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                };
                if (isDirector && isOwnedByDirector)
                {
                    addSongStackGetOrganisationShowHasSubs.Children.Add(addSongButton);
                    addSongStackGetOrganisationShowHasSubs.Children.Add(addSongLabel1);

                    footerGridGetOrganisationShowHasSubs.Children.Add(addSongStackGetOrganisationShowHasSubs, 1, 1);
                    ContentWrapper.Children.Add(footerGridGetOrganisationShowHasSubs);
                }
            }
        }

        /// <summary>
        /// isRunning stays set while the popup is open and is cleared by NotSubscribedCall when the
        /// popup replies, or by OnAppearing. The MessagingCenter subscription removes itself after
        /// its first message, so a reply is handled once.
        /// </summary>
        private async void BringUpSubscriptionPopup(object sender, System.EventArgs e)
        {
            if (isRunning)
            {
                return;
            }

            isRunning = true;

            try
            {
                var viewModel = new UniversalPopUpConstructor
                {
                    Heading = "You're not subscribed",
                    Body = "To access the songs in your Songbook, you’ll have to restore your subscription.",
                    Image = UserAccountImages.QuestionMark.DescriptionAttribute(),
                    ButtonOneText = "Restore subscription",
                    MessagingCenterMethod = PopupMessagingEnums.SubscriptionLapsedSongList.DescriptionAttribute()
                };

                Xamarin.Forms.MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.SubscriptionLapsedSongList.DescriptionAttribute(), (_msgSender, value) =>
                {
                    NotSubscribedCall(value);
                    Xamarin.Forms.MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.SubscriptionLapsedSongList.DescriptionAttribute());
                });

                // The popup receives the same messaging key in MessagingCenterMethod and replies
                // on it, which reaches the subscription above.
                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(viewModel);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Opens the support page through Xamarin.Essentials Launcher in the system browser. The
        /// returned task is not awaited.
        /// </summary>
        private async void OnSupportClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync("http://choirapp.example/support");
        }

        /// <summary>
        /// Guarded by isNavigating rather than isRunning. When PingServer returns false, the
        /// internet popup shows and the guard is released. Subscribed users go to AddSongPage with
        /// this SongBook after an analytics event; others go to SubscriptionPage behind the loading
        /// screen. On success the guard stays set until OnAppearing.
        /// </summary>
        async void btnAddSongClicked()
        {
            if (isNavigating)
            {
                return;
            }
            try
            {
                isNavigating = true;

                if (!CommsManager.PingServer())
                {
                    CommsManager.TriggerInternetIssuePopup();
                    isNavigating = false;
                    return;
                }
                // Subscription is read from the session at tap time, not from the isSubscribed
                // copy taken in the constructor.
                if (SessionHandler.Use<SessionUser>().IsSubscribed)
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.AddSongsFromList.DescriptionAttribute());
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<AddSongPage, SongBookViewModel>(SongBook);                    
                }
                else
                {

                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        App.CurrentEvsaRix.PushToNavigationSafe<SubscriptionPage>();
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isNavigating = false;
            }
        }

        private async void OnSignUpTapped(object sender, EventArgs e)
        {
            if (isRunning)
            {
                return;
            }
            isRunning = true;
            try
            {
                // LoadMarketing is set on the model handed to SubscriptionPage. The empty-songbook
                // path passes it as false.
                var viewModel = new RegisterViewModel();
                viewModel.LoadMarketing = true;

                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(viewModel);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Checks for AppData(userId)/Title/mediaName using the title as given, without sanitizing.
        /// A null mediaName returns false without touching the file system, and any exception is
        /// reported and also returns false.
        /// </summary>
        public bool IsDownloaded(string Title, string mediaName)
        {
            try
            {
                string filePath = Path.Combine(DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId), Title);
                bool isDownloaded = false;
                if (mediaName != null && File.Exists(Path.Combine(filePath, mediaName)))
                {
                    isDownloaded = true;
                }
                return isDownloaded;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }
        /// <summary>
        /// isRunning is released once PushPopupAsync completes, which is when the popup has been
        /// pushed, not when it closes.
        /// </summary>
        private async void OnProfileTapped(object sender, EventArgs e)
        {
            if (isRunning)
            {
                return;
            }
            isRunning = true;

            HomePagePopup popup = new HomePagePopup();
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(this.Navigation, popup);

            isRunning = false;
        }

        /// <summary>
        /// The guard is released only when the push throws. After a successful push, OnAppearing
        /// clears it when the page returns.
        /// </summary>
        private async void LoginTapped(object sender, EventArgs e)
        {
            if (isRunning)
            {
                return;
            }
            isRunning = true;
            try
            {
                App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// The removal runs inside ExecuteWhileLoadingScreen. isNavigating stays set after success
        /// because the page is leaving the stack.
        /// </summary>
        public async void OnBackTapped(object sender, EventArgs e)
        {
            if (isNavigating)
            {
                return;
            }
            try
            {
                isNavigating = true;
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.RemovePageSafe(this);
                });
            }
            catch (Exception ex)
            {
                isNavigating = false;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page does not pop itself; the
        /// header arrow calls OnBackTapped instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Opens a song according to its state: QuestionsPending goes to the wizard, Proccessing
        /// and Failed show explanation popups with delete options, and every other state opens
        /// practice, through calibration first when the record delay is zero. isRunning is held
        /// until a popup reply, the tempo loader or OnAppearing releases it.
        /// </summary>
        private async void SelectedSong(object sender, EventArgs e, Song _song)
        {
            try
            {
                if (isRunning)
                {
                    return;
                }


                isRunning = true;
                // A new Song is built for navigation instead of passing the row's instance. A null
                // SongBookID becomes "-1", and ownership and songbook name come from this page.
                // State is not copied, so target pages see Song's default state.
                Song selectedSong = new Song()
                {
                    ID = _song.ID,
                    Title = _song.Title,
                    Description = _song.Description,
                    Downloaded = _song.Downloaded,
                    SongMediaName = _song.SongMediaName,
                    IsDefault = _song.IsDefault,
                    SongBookID = _song.SongBookID == null ? "-1" : _song.SongBookID,
                    IsSongbookOwner = isOwnedByDirector,
                    SongbookOwnerID = createdByUserID,
                    SongBookName = currentSongBookName
                };
                // Analytics event name: spaces in the title become underscores, so a title "Blue
                // Moon" logs "Open_Blue_Moon". A null title throws here and lands in the catch,
                // which releases isRunning.
                var customEvent2 = "Open_" + _song.Title.ToString();
                customEvent2 = customEvent2.Replace(" ", "_");
                fireAnalyticalEvents.LogEvent(customEvent2);

                if (_song.State == SongState.QuestionsPending)
                {
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<WizardWelcomePage, Song>(selectedSong);
                    });
                }
                else if (_song.State == SongState.Proccessing)
                {
                    var viewModel = new UniversalPopUpConstructor
                    {
                        CustomColorButtonOne = HarmonyStandards.ColorMainGreen.DescriptionAttribute(),
                        Heading = "What's taking so long?",
                        Body = "There are different factors that might increase the time it takes to process your song." + Environment.NewLine + Environment.NewLine + "Longer, more complex songs can take up to 15 minutes.",
                        Image = AddSongProcess.Longsong.DescriptionAttribute(),
                        ButtonOneText = "Delete song",
                        MessagingCenterMethod = PopupMessagingEnums.NotReadyPage.DescriptionAttribute()
                    };

                    Xamarin.Forms.MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.NotReadyPage.DescriptionAttribute(), (_msgSender, value) =>
                    {
                        SongStillProcessingCall(value, _song);
                        Xamarin.Forms.MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.NotReadyPage.DescriptionAttribute());
                    });

                    App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(viewModel);
                }
                else if (_song.State == SongState.Failed)
                {
                    // The two labels and a 1 px underline form the popup's PrimaryLink. The
                    // underline sits 8 units up under the second label.
                    var FailedButton = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.End,
                        Text = "Learn more about",
                        TextColor = Color.FromHex(HarmonyStandards.ColorDarkGrey.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 0),
                    };

                    var FailedInnerStack = new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(0, 0, 0, 0),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                    };

                    var FailedButton2 = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Text = "songs we support",
                        TextColor = Color.FromHex(HarmonyStandards.ColorDarkGrey.DescriptionAttribute()),
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 0)
                    };

                    var FailedButtonBoxView = new BoxView
                    {
                        BackgroundColor = Color.FromHex(HarmonyStandards.ColorDarkGrey.DescriptionAttribute()),
                        HeightRequest = 1,
                        Margin = new Thickness(0, -8, 0, 0)
                    };

                    FailedInnerStack.Children.Add(FailedButton2);
                    FailedInnerStack.Children.Add(FailedButtonBoxView);

                    var FailedSubStack = new StackLayout
                    {

                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(0, 0, 0, 0),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.Transparent,
                        Children =
                    {
                        FailedButton,
                        FailedInnerStack
                    }
                    };



                    var FailedPopUpViewModel = new UniversalPopUpConstructor
                    {
                        Heading = "What happened?",
                        Body = "Taking the time to add your song only to see it fail is frustrating. There are a few reasons that cause this to happen, like:",
                        BodyGridStrings = new List<string>
                        {
                            "Poor quality photos",
                            "Music that isn't standard sheet music"
                        },
                        Image = UserAccountImages.QuestionMark.DescriptionAttribute(),
                        ButtonOneText = "Try again",
                        ListBulletImage = UniversalImages.BulletPointRed.DescriptionAttribute(),
                        ListImageSize = 25,
                        CustomColorButtonTwo = HarmonyStandards.ColorMainGreen.DescriptionAttribute(),
                        MessagingCenterMethod = PopupMessagingEnums.TroubleshootingSong.DescriptionAttribute(),
                        PrimaryLink = FailedSubStack
                    };

                    // Only the songbook's owner gets the second button, which asks to delete the
                    // song.
                    if (isOwnedByDirector)
                    {
                        FailedPopUpViewModel.ButtonTwoText = "Delete song";
                    }

                    Xamarin.Forms.MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.TroubleshootingSong.DescriptionAttribute(), (_msgSender, value) =>
                    {
                        SongFailedPopupCall(value, _song);
                        Xamarin.Forms.MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.TroubleshootingSong.DescriptionAttribute());
                    });

                    App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(FailedPopUpViewModel);
                }
                else
                {
                    // Two local places are checked before the server is needed: the media file
                    // under the sanitized-title folder, and the path GetAppDataPath returns for
                    // the user id joined with the raw title. A null SongMediaName makes
                    // Path.Combine throw, which the catch reports.
                    string sanitzedTitle = ValidationHelper.RemoveSpecialCharacters(selectedSong.Title);
                    string mediaPath = Path.Combine(DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId), sanitzedTitle, selectedSong.SongMediaName);
                    string previousFilePath = DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId + "/" + selectedSong.Title);

                    // The internet popup appears only when PingServer returns false and neither
                    // local file exists, so a downloaded song still opens offline.
                    if (!CommsManager.PingServer() && !File.Exists(previousFilePath) && !File.Exists(mediaPath))
                    {
                        CommsManager.TriggerInternetIssuePopup();
                        isRunning = false;
                        return;
                    }
                    // A record delay of 0 sends the user to CalibrationStartPage first; that push
                    // leaves isRunning set until OnAppearing. Any other value goes straight to
                    // practice behind a TempoLoader popup, whose continuation clears isRunning.
                    if (CommsManager.GetRecordDelay() == 0)
                    {
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(selectedSong);
                    }
                    else
                    {
                        var expandPop = true;
                        var loadingMessage = "We’re setting up your rehearsal space… " + Environment.NewLine + " " + Environment.NewLine + " Hang tight. This could take a few moments.";
                        var techLoad = new TempoLoader(expandPop, loadingMessage);

                        ExecuteWhileTempoLoader(() =>
                        {
                            App.CurrentEvsaRix.PushToPracticeSafe(selectedSong);
                        }, techLoad);
                    }

                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// The reply is compared with the enum member's name via ToString(). Every reply, including
        /// a close, clears isRunning; only ButtonOne with a song closes the popup and deletes the
        /// song.
        /// </summary>
        public void SongStillProcessingCall(string value, Song selectedSong = null)
        {

            if (value == UniversalReturnValues.ButtonOne.ToString())
            {
                try
                {
                    if (selectedSong != null)
                    {
                        // The popup is closed without awaiting, and DeleteSong then queues its
                        // work behind the loading screen.
                        Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);
                        DeleteSong(selectedSong);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            isRunning = false;
        }


        /// <summary>
        /// Handles the failed-song popup's three answers: retry goes to btnAddSongClicked, delete
        /// asks for confirmation in a second popup, and the issue answer opens a help article.
        /// Replies are compared with the PopupReponse description strings.
        /// </summary>
        public void SongFailedPopupCall(string value, Song selectedSong = null)
        {
            if (value == PopupReponse.TryAnotherPhoto.DescriptionAttribute())
            {
                btnAddSongClicked();
            }
            else if (value == PopupReponse.Delete.DescriptionAttribute())
            {
                try
                {
                    if (selectedSong != null)
                    {
                        Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);

                        // Deletion needs a second confirmation. This popup's reply goes to
                        // DeleteSongPopupCall, which performs the delete.
                        var viewModel2 = new UniversalPopUpConstructor
                        {
                            Heading = "Delete Song",
                            Body = "Are you sure you want to remove this song from your Songbook? Songs can't be recovered once they've been deleted.",
                            Image = SongListImages.DeleteSongIcon.DescriptionAttribute(),
                            ButtonOneText = "Delete song",
                            MessagingCenterMethod = PopupMessagingEnums.DeleteSongPopup.DescriptionAttribute(),
                            CustomColorButtonOne = HarmonyStandards.ColorMainGreen.DescriptionAttribute()

                        };
                        Xamarin.Forms.MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.DeleteSongPopup.DescriptionAttribute(), (_msgSender, valueNew) =>
                        {
                            DeleteSongPopupCall(valueNew, selectedSong);
                            Xamarin.Forms.MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.DeleteSongPopup.DescriptionAttribute());
                        });

                        App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(viewModel2);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            else if (value == PopupReponse.ReportAnIssue.DescriptionAttribute())
            {
                // Opens the supported-music article in the browser and closes every open popup.
                Launcher.OpenAsync("https://support.choirapp.example/hc/en-us/articles/360036318731-What-types-of-music-are-not-supported");
                Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(this.Navigation);
            }
            // isRunning is cleared for every reply, including while the delete confirmation pushed
            // above is still open.
            isRunning = false;
        }

        /// <summary>
        /// Only ButtonOne leads to SubscriptionPage behind the loading screen. Any reply, including
        /// a close, clears isRunning.
        /// </summary>
        public void NotSubscribedCall(string value)
        {
            if (value == UniversalReturnValues.ButtonOne.ToString())
            {
                try
                {
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        App.CurrentEvsaRix.PushToNavigationSafe<SubscriptionPage>();
                    });
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            isRunning = false;
        }

        /// <summary>
        /// No isRunning guard here: each tap pushes a popup and adds a subscription under the same
        /// messaging key.
        /// </summary>
        private async void btnKidsPermission(object sender, EventArgs e)
        {
            UniversalPopUpConstructor popUpViewModel = new UniversalPopUpConstructor()
            {
                Body = "You haven't received permission yet to subscribe to EvsaRix." + System.Environment.NewLine + Environment.NewLine + "Parents are super busy. A friendly reminder to check their email might do the trick.",
                Image = UserAccountImages.NoPermission.DescriptionAttribute(),
                ButtonOneText = "Resend Email",
                MessagingCenterMethod = PopupMessagingEnums.NoPermission.DescriptionAttribute()
            };

            Xamarin.Forms.MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.NoPermission.DescriptionAttribute(), (_msgSender, value) =>
            {
                PermissionCall(value);

                Xamarin.Forms.MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.NoPermission.DescriptionAttribute());
            });

            App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popUpViewModel);
        }

        /// <summary>
        /// uid goes through Convert.ToInt32, so a null id becomes 0 and a non-numeric one throws
        /// FormatException, which is reported. The permission name sent is the literal "addSong",
        /// and the popup closes only when the request call returns without throwing.
        /// </summary>
        public void PermissionCall(string value)
        {
            if (value == UniversalReturnValues.ButtonOne.ToString())
            {
                try
                {
                    KwsApiManager kwsApiCalls = new KwsApiManager();
                    string uid = SessionHandler.Use<SessionUser>().KidUserId;
                    string accessToken = SessionHandler.Use<SessionUser>().Access_Token;
                    string permission = "addSong";

                    kwsApiCalls.RequestPermission(Convert.ToInt32(uid), accessToken, permission);
                    Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Opens the per-song options popup. sender is the row's right wrapper, the view that holds
        /// the options recognizer, and its parent's first child is the left wrapper. A sender or
        /// parent of another type would throw InvalidCastException, which the catch reports.
        /// </summary>
        private async void SelectedSongOptions(object sender, EventArgs e, Song _song)
        {
            try
            {
                if (isRunning)
                {
                    return;
                }
                isRunning = true;
                StackLayout outerWrapper = ((StackLayout)sender);

                var innerWrapper = ((StackLayout)outerWrapper).Children;

                var innerInnerWrapper = ((StackLayout)((StackLayout)((StackLayout)outerWrapper).Parent).Children[0]).Children;

                // The popup gets the number of songs on this page through songListCount, and the
                // song's owner fields are copied onto SongBook.
                _song.songListCount = songlist.Count();
                SongBook.SongbookOwnerID = _song.SongbookOwnerID;
                SongBook.IsSongbookOwner = _song.IsSongbookOwner;
                SongListInteractionPopUp popup = new SongListInteractionPopUp(_song);
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(this.Navigation, popup);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // Reached after the push completes or fails, so the flag is released once the popup is
            // up. The early return inside the try skips it, leaving the flag as the first tap set
            // it.
            isRunning = false;
        }

        /// <summary>
        /// Loads the songs for a songbook id and maps them to Song objects for the rows. -1 means
        /// the personal list, with default songs filtered out; any other id loads that songbook's
        /// songs unfiltered. A null result or null list gives an empty list, so ConstructNavBar
        /// draws no rows.
        /// </summary>
        public List<Song> GetSongList(Int32 songbookID)
        {
            SongLibraryViewModel songLibraryViewModel;
            SongList songList;

            // -1 selects the user's own list, and the header title falls back to "My Songbook"
            // when no name is known.
            if (songbookID == -1)
            {
                songList = new SongList();
                songLibraryViewModel = songList.GetSongList();

                currentSongBookName = string.IsNullOrEmpty(currentSongBookName) ? "My Songbook" : currentSongBookName;
            }
            else
            {
                // SongBook here is the type, not the field, and the songbook's songs are fetched
                // by the id as a string.
                SongBook sng = new SongBook();
                songLibraryViewModel = sng.GetSongBookSongs(songbookID.ToString());

                // The title falls back to the first song's SongbookName, or to "Custom Songbook"
                // when that is empty, and only if no name is known and the list has at least one
                // song.
                if (string.IsNullOrEmpty(currentSongBookName) && songLibraryViewModel != null && songLibraryViewModel.SongList != null && songLibraryViewModel.SongList.Count > 0)
                {
                    currentSongBookName = !string.IsNullOrEmpty(songLibraryViewModel.SongList.FirstOrDefault().SongbookName) ? songLibraryViewModel.SongList.FirstOrDefault().SongbookName : "Custom Songbook";
                }
            }

            if (songLibraryViewModel?.SongList == null)
            {
                return new List<Song>();
            }

            IEnumerable<SongLibraryDTO> songListSource;
            if (songbookID != -1)
            {
                songListSource = songLibraryViewModel.SongList;
            }
            else
            {
                // The personal list drops default songs. Other songbooks keep theirs, and
                // ConstructNavBar marks their rows default when the song or songbook is flagged.
                songListSource = songLibraryViewModel.SongList.Where(f => !f.IsDefault);
            }

            //Map to views song list
            var myList = songListSource.Select(f => new Song
            {
                ID = f.SongLibraryID.ToString(),
                Title = f.SongLibraryName,
                State = f.State,
                Description = f.SongLibraryDescription,
                SongMediaName = f.SongMediaName,
                Downloaded = IsDownloaded(f.SongLibraryName, f.SongMediaName),
                IsDefault = f.IsDefault,
                SongBookID = songbookID.ToString(),
                IsSongbookOwner = isOwnedByDirector,
                SongbookOwnerID = createdByUserID,
                SongBookName = SongBook.SongbookName

            }).ToList();
            return myList;
        }

        /// <summary>
        /// Removes the local media file when present, deletes the song by ID through SongList, then
        /// replaces this page with a new SongListPage for the same SongBook so the list reloads.
        /// All of this runs inside ExecuteWhileLoadingScreen, guarded by isDeleting.
        /// </summary>
        public void DeleteSong(Song selectedSong)
        {
            if (isDeleting)
            {
                return;
            }
            try
            {
                isDeleting = true;
                // path is absolute, for the existence check. fileName is relative (title/media)
                // because IFileHandler.DeleteFile takes the user id separately.
                string path = DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId) + "/" + selectedSong.Title + "/" + selectedSong.SongMediaName;
                string fileName = selectedSong.Title + "/" + selectedSong.SongMediaName;
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    if (File.Exists(path))
                    {
                        DependencyService.Get<IFileHandler>().DeleteFile(fileName, SessionHandler.Use<SessionUser>().UserId);
                    }

                    SongList songList = new SongList();
                    songList.DeleteSongFromMySongbook(selectedSong.ID);

                    // The new page is pushed before this one is removed, so the stack always has a
                    // list page on top.
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SongListPage, SongBookViewModel>(SongBook);
                    App.CurrentEvsaRix.RemovePageSafe(this);
                });
            }
            catch (Exception)
            {
                isDeleting = false;
            }
        }

        /// <summary>
        /// Shows the loader on the app's main-page navigation, runs job on a thread-pool thread,
        /// and when the job finishes in any way (completed, faulted or cancelled) clears isRunning
        /// and removes the loader on the main thread. The job's own exceptions are not reported
        /// here; only exceptions thrown while scheduling or starting the removal reach these catch
        /// blocks.
        /// </summary>
        public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The push is not awaited and is only queued on the main thread, so the job
                    // may start before the loader is on screen.
                    Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, loadingPage);
                });

                Task.Run(job).ContinueWith((e) =>
                {
                    Device.BeginInvokeOnMainThread(
                     () =>
                     {
                         try
                         {
                             isRunning = false;
                             Rg.Plugins.Popup.Extensions.NavigationExtension.RemovePopupPageAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, loadingPage);
                         }
                         catch (Exception ex)
                         {
                             Crashes.TrackError(ex);
                         }
                     });

                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Refreshes by replacing this page with a new SongListPage for the same SongBook, which
        /// reloads its songs in its constructor.
        /// </summary>
        public void UpdateSongList(string songbookID)
        {
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SongListPage, SongBookViewModel>(SongBook);
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        /// <summary>
        /// Compares with the literal "ButtonOne". A null selectedSong reaches DeleteSong, which
        /// throws on its Title inside its own try and releases isDeleting. isRunning is cleared for
        /// every reply.
        /// </summary>
        public void DeleteSongPopupCall(string value, Song selectedSong = null)
        {
            if (value == "ButtonOne")
            {
                try
                {
                    Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);
                    DeleteSong(selectedSong);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            isRunning = false;
        }

        /// <summary>
        /// Either ButtonOne or the close control removes this page behind the loading screen, and
        /// every reply clears isRunning.
        /// </summary>
        public void EmptySongbookCall(string value, string SongbookName)
        {
            if (value == "ButtonOne" || value == "ButtonClose")
            {
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    try
                    {
                        App.CurrentEvsaRix.RemovePageSafe(this);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                });
            }
            isRunning = false;
        }

        /// <summary>
        /// The guard is the same isRunning flag. ExecuteEmptySongbookPopUp clears it before
        /// calling this, so the call from there goes through.
        /// </summary>
        private async void OnSubscribeTapped(RegisterViewModel RegisterViewModel)
        {
            if (isRunning)
            {
                return;
            }
            isRunning = true;
            try
            {

                // Logs the create-account analytics event, then pushes SubscriptionPage with the
                // caller's model behind the loading screen. On success, isRunning stays set until
                // OnAppearing.
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.CreateAccountFromSong.DescriptionAttribute());
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(RegisterViewModel);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Subscribed users see an empty-songbook notice that has the songbook name in its heading,
        /// and its reply takes them off this page through EmptySongbookCall. Unsubscribed users go
        /// to SubscriptionPage instead. isSubscribed is the constructor's copy of the session flag.
        /// </summary>
        public async void ExecuteEmptySongbookPopUp()
        {
            if (isRunning)
            {
                return;
            }

            isRunning = true;

            if (isSubscribed)
            {
                UniversalPopUpConstructor popUpViewModel = new UniversalPopUpConstructor()
                {
                    Heading = currentSongBookName + Environment.NewLine + Environment.NewLine +  "This songbook is empty!",
                    Body = "Please wait for your director to add music to practice.",
                    Image = SongbookImages.Empty.DescriptionAttribute(),
                    ButtonOneText = "Return to songbook",
                    MessagingCenterMethod = PopupMessagingEnums.EmptySongbookPopup.DescriptionAttribute()
                };

                // The reply handler passes the current songbook name and removes its own
                // subscription after the first message.
                Xamarin.Forms.MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.EmptySongbookPopup.DescriptionAttribute(), (_msgSender, value) =>
                {
                    EmptySongbookCall(value, currentSongBookName);
                    Xamarin.Forms.MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.EmptySongbookPopup.DescriptionAttribute());
                });

                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popUpViewModel);
            }
            else
            {
                // Both marketing and director subscription options are turned off on this path.
                RegisterViewModel RegisterViewModel = new RegisterViewModel()
                {
                    LoadMarketing = false,
                    ViewDirectorsSubscriptionOptions = false
                };

                isRunning = false;
                OnSubscribeTapped(RegisterViewModel);
            }

        }
    }
}
