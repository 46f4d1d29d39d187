/*
 * Builds the songbook list screen in code instead of XAML. It reads the signed-in user's session
 * flags, loads the default songbooks and the user's own and shared songbooks from the business
 * layer, and turns each one into a tappable pair of frames stacked in a scroll view under a custom
 * nav bar. The constructor and OnAppearing both call GetSongbooks and then ReloadUI. ReloadUI
 * clears ContentWrapper and rebuilds the nav bar, then the body, then the footer, in that order,
 * because the body places its scroll view inside the grid that the nav bar step creates. Tap
 * handlers route to song lists, subscription pages, or permission and accept/decline popups, and
 * most of them check the shared isRunning flag so that repeated taps start only one action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Notifications;
using ObsaVia.DTO.Songbook;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.Models.Account;
using EvsaRix.Models.Session;
using EvsaRix.App.CustomControls;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using EvsaRix.BLL.Songbooks;
using EvsaRix.Models.SongLibrary;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.CustomControls.Interfaces;
using SongBookViewModel = EvsaRix.App.ViewModels.SongBookViewModel;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongBookPage : ContentPage
    {
        /// <summary>
        /// Permission names copied from the session. They are compared by exact string equality
        /// against the Permission enum descriptions, and only for users who are not adults.
        /// </summary>
        private List<string> permissionsList;
        /// <summary>
        /// Starts as a fresh object with default flags and is not reassigned in this class. Its two
        /// flags are filled in only for minors whose permission list is non-empty.
        /// </summary>
        private EvsaRix.Models.Account.Permissions UserPermissions = new EvsaRix.Models.Account.Permissions();
        /// <summary>
        /// The user's own and shared songbooks as built by GetSongbooks. A successful load replaces
        /// the whole list. If the load throws, the previous contents are kept and the body shows
        /// them again.
        /// </summary>
        private List<SongBookViewModel> songBookList = new List<SongBookViewModel>();
        /// <summary>
        /// Default songbooks, shown first in the body. Each one is marked accepted so it never
        /// triggers the accept/decline popup.
        /// </summary>
        private List<SongBookViewModel> defaultSongbooks = new List<SongBookViewModel>();
        /// <summary>
        /// The session user id, copied once. The body compares it against CreatedByID to decide
        /// whether a songbook belongs to this user.
        /// </summary>
        private string userID = "";
        private bool Adult;
        private Frame frameMySongbook;
        private Frame frameMySongbookInfo;
        /// <summary>
        /// The body loop reassigns this field for each of the user's songbooks, so after a build it
        /// holds the frame of the last such row.
        /// </summary>
        private Frame frame;
        private bool GettingStarted;
        private bool isSubscribed;
        private bool isDirector;
        private bool hasAllPermissions;
        /// <summary>
        /// Shared busy flag for the tap handlers. It is reset to false in OnAppearing, so handlers
        /// that navigate away can run again when the page returns.
        /// </summary>
        private bool isRunning;
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Badge label whose text is bound to CommsManager's NotificationCount. Its PropertyChanged
        /// handler recolours the badge.
        /// </summary>
        private CustomLabelMedium lblNotification;
        private Frame notificationFrame;
        private CustomLabelMedium SongbookHeader;
        /// <summary>
        /// Rebuilt by ConstructFooter only in getting-started or director mode. In every other case
        /// no footer is added and the field keeps whatever it held before.
        /// </summary>
        private Grid footerGrid;
        private Image addSongButton;
        private CustomLabelMedium lblAdd;
        private Grid navBarGrid;

        public SongBookPage()
        {
            // The analytics service is resolved before anything else, so every tap handler that
            // logs an event can use it.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // InitializeComponent has to run before DevicePaddingCheck and ReloadUI, because both
            // of them use ContentWrapper from the XAML.
            InitializeComponent();

            // Hides the platform navigation bar, because ConstructNavBar draws this page's own
            // header.
            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                // The session flags are copied into fields once, here. OnAppearing reloads the
                // songbooks but not these flags, so a change to the session only shows up on a new
                // instance of this page.
                GettingStarted = SessionHandler.Use<SessionUser>().GetStarted;
                isSubscribed = SessionHandler.Use<SessionUser>().IsSubscribed;
                isDirector = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;

                userID = SessionHandler.Use<SessionUser>().UserId;
                Adult = SessionHandler.Use<SessionUser>().Adult;
                permissionsList = SessionHandler.Use<SessionUser>().Permissions;
                // In getting-started mode the session's name, email and date of birth are cleared.
                // This happens before GetSongbooks runs, so the songbook lookup by email then gets
                // the cleared value.
                if (GettingStarted)
                {
                    SessionHandler.Use<SessionUser>().FirstName = null;
                    SessionHandler.Use<SessionUser>().LastName = null;
                    SessionHandler.Use<SessionUser>().Email = null;
                    SessionHandler.Use<SessionUser>().DOB = DateTime.MinValue;
                }
                DevicePaddingCheck();

                // Permissions are evaluated only for minors. For adults both flags keep their
                // defaults, and hasAllPermissions stays false. The permission row in the body is
                // also gated on Adult being false, so adults never see it.
                if (!Adult)
                {
                    // The null-conditional Count comparison is false for a null list, so a missing
                    // permission list skips the lookup, just like an empty one.
                    if (permissionsList?.Count > 0)
                    {
                        // Each flag is true only if some session entry equals the enum description
                        // exactly. Case and spacing must match.
                        UserPermissions.addSong = permissionsList.Any(f => f == Permission.AddSong.DescriptionAttribute());
                        UserPermissions.pushNotifications = permissionsList.Any(f => f == Permission.PushNotifications.DescriptionAttribute());
                    }
                }



                if (UserPermissions != null)
                {
                    // Both flags are needed. For example, addSong true and pushNotifications false
                    // leaves hasAllPermissions false, and a minor who is not getting started then
                    // sees the "Get Access to Shared Songbooks" row.
                    if (UserPermissions.addSong == true && UserPermissions.pushNotifications == true)
                    {
                        hasAllPermissions = true;
                    }
                }

                try
                {

                    // The orientation change is posted to the main thread. The surrounding catch
                    // only sees errors raised while posting, not errors inside the lambda, which
                    // runs later.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IOrientationHandler>().ForcePortrait();
                    });

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                // Loads synchronously and builds the UI once here. OnAppearing then loads and
                // rebuilds again when the page is shown.
                GetSongbooks();
                ReloadUI();
            }
            catch (Exception ex)
            {
                // Any failure during setup is reported to crash tracking. The page keeps whatever
                // was built before the exception.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Fills defaultSongbooks and songBookList without touching any views. This lets
        /// OnAppearing run it on a worker thread and build the UI afterwards with ReloadUI.
        /// </summary>
        private void GetSongbooks()
        {
            try
            {
                var songbooks = new EvsaRix.BLL.Songbooks.Songbooks().Index(true);
                // Each default is projected into a view model marked IsAccepted, with its
                // description used as the info-line text. The int id is also kept as a string, and
                // the body parses that string back.
                defaultSongbooks = songbooks.Songbooks.Select(f => new SongBookViewModel()
                {
                    SongbookID = f.SongbookID.ToString(),
                    ConvertedID = f.SongbookID,
                    SongbookName = f.SongbookName,
                    CreatedByID = f.CreatedByID,
                    IsDefault = f.IsDefault,
                    IsAccepted = true,
                    SharedMessage = f.SongbookDescription
                }).ToList();

                var SBBLL = new EvsaRix.BLL.SongLibrary.SongBook();
                // The user's songbooks are looked up by the session email. In getting-started mode
                // the constructor has already set that email to null.
                var songBookModel = SBBLL.GetSongBooks(SessionHandler.Use<SessionUser>().Email);

                // When the result has a null or empty collection, the list is set to empty, and
                // the body adds no rows for the user's songbooks.
                if (songBookModel.SongBooks != null && songBookModel.SongBooks.Count != 0)
                {
                    songBookList = Enumerable
                        .Select(songBookModel.SongBooks, f =>
                        {
                            string sharedMessage = f.SharedMessage;
                            // Ownership is decided by comparing the creator id with the current
                            // session user id, not with the userID field.
                            bool isOwner = f.CreatedByID == SessionHandler.Use<SessionUser>().UserId;
                            bool isEmpty = f.SongCount == 0;

                            // Only the owner's info message is rewritten; other users' songbooks
                            // keep the message from the server. For example, a director owning an
                            // empty book sees "Add songs to share", and a non-director owner of a
                            // book with 3 songs sees "View 3 shared song(s)".
                            if (isOwner)
                            {
                                if (isDirector) //My songbook is shared with others
                                {
                                    sharedMessage = isEmpty ? "Add songs to share" : $"View {f.SongCount} shared song(s)";
                                }
                                else
                                {
                                    sharedMessage = isEmpty ? "This songbook is empty!" : $"View {f.SongCount} shared song(s)";
                                }
                            }

                            // IsDefault is forced to false. HHSongBook therefore applies its
                            // lapsed-subscription check to these books, unlike the defaults.
                            return 
                                new SongBookViewModel()
                                {
                                    SongbookID = f.SongbookID.ToString(),
                                    ConvertedID = f.SongbookID,
                                    SongbookName = f.SongbookName,
                                    Owner = f.Owner,
                                    CreatedByID = f.CreatedByID,
                                    SongCount = f.SongCount,
                                    IsAccepted = f.IsAccepted,
                                    IsDefault = false,
                                    SharedMessage = sharedMessage
                                };
                        }).ToList();
                }
                else
                {
                    songBookList = new List<SongBookViewModel>();
                }
            }
            catch (Exception ex)
            {
                // If either call throws, the lists keep what was already assigned. The defaults
                // may be new while songBookList still holds the previous load.
                Crashes.TrackError(ex);
            }
        }

        private void ReloadUI()
        {
            // Clearing first keeps a rebuild from stacking a second copy of the page. The nav bar
            // must be built before the body, because ConstructBody adds its scroll view to
            // navBarGrid.
            ContentWrapper.Children.Clear();
            ConstructNavBar();
            ConstructBody();
            ConstructFooter();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the busy flag here lets handlers that left isRunning set after navigating
            // away respond again once the user returns.
            isRunning = false;
            // The songbook load runs off the UI thread. After the await, ReloadUI continues on the
            // captured UI context to rebuild the views.
            await Task.Run(() => GetSongbooks());
            ReloadUI();
        }

        private void ConstructNavBar()
        {
            // A 4-row by 3-column grid. Row 0 holds the title, row 1 the logo, row 2 is a gap, and
            // the star-sized row 3 is left for the scroll view added by ConstructBody.
            navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0)
            };

            ///Row Definitions
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });//Status bar fill
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });//App Bar
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });//custom gap.
            // The star row takes all remaining height, so the songbook list fills whatever the
            // three fixed rows leave.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });//Content Fill

            ///Column Definitions
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });//Left border
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });//Main
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });//Right border

            // A transparent 160px hit area. It draws nothing and only catches taps in the
            // top-right corner.
            BoxView profileButton = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(160),
                WidthRequest = UIHelper.ConvertPxToDip(160),
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };

            //Adding gesture to profile logo
            TapGestureRecognizer onProfileTapped = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // One recognizer is shared by the profile area, the top-right stack, this image and,
            // below, the notification badge, so a tap on any of them runs OnProfileTapped.
            onProfileTapped.Tapped += (s, e) => { OnProfileTapped(s, e); };
            profileButton.GestureRecognizers.Add(onProfileTapped);

            StackLayout topRightStackLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = false,
                Margin = new Thickness(0, 0, 10, 0)
            };

            // Taps on this image go to OnProfileTapped through the shared recognizer.
            Image addSong = new Image

            {
                Source = SongbookImages.AddButton.DescriptionAttribute(),
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
                InputTransparent = false
            };

            topRightStackLayout.Children.Add(addSong);
            topRightStackLayout.GestureRecognizers.Add(onProfileTapped);
            addSong.GestureRecognizers.Add(onProfileTapped);

            ///----Centered Header---- ///
            SongbookHeader = new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.MenuTextColor.DescriptionAttribute()), VerticalOptions = LayoutOptions.Start
                ,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Text = "Songbooks",
                Margin = new Thickness(15, 0, 15, 0)
            };

            // Column 1, row 0: the title is centred in the 80 percent column of the top row.
            navBarGrid.Children.Add(SongbookHeader, 1, 0);

            if (!GettingStarted)
            {
                // The left, right, top, bottom overload spans columns 1 to 2 and rows 0 to 1,
                // because the right and bottom indexes are exclusive. Getting-started users get
                // neither the stack nor the hit area.
                navBarGrid.Children.Add(topRightStackLayout, 1, 3, 0, 2);//v top right
                navBarGrid.Children.Add(profileButton, 1, 3, 0, 2);
            }

            // The list reference is captured at build time and read later by the badge's
            // PropertyChanged handler.
            List<MobileNotificationModel> notificationList = CommsManager.notificationsList;

            if (CommsManager.NotificationCount >= 0)
            {
                notificationFrame = new Frame()
                {
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(25),
                    BackgroundColor = Color.FromHex(HarmonyStandards.Active.DescriptionAttribute()),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, -10, -5, 0),
                    Padding = new Thickness(0,0,0,0),
                    HasShadow = false
                };

                // Reuses the recognizer already attached to profileButton, so tapping the badge
                // also opens the profile popup.
                notificationFrame.GestureRecognizers.Add(profileButton.GestureRecognizers.First());

                lblNotification = new CustomLabelMedium
                {
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // Text is bound to NotificationCount on CommsManager. The object initializer runs
                // after the constructor, so the TwoWay mode it sets replaces the Default mode
                // passed in.
                lblNotification.SetBinding(Label.TextProperty, new Binding("NotificationCount", BindingMode.Default, null, null, null, CommsManager) { Mode = BindingMode.TwoWay });

                notificationFrame.Content = lblNotification;
                // Column 2, row 0 puts the badge in the right-hand border column of the top row.
                navBarGrid.Children.Add(notificationFrame, 2, 0);
            }

            // Runs on every property change of the label, including the text updates from the
            // binding. The badge is hidden by making both colours transparent, not by removing it.
            // Because the second block always runs last and depends only on NotificationCount, a
            // count of 0 ends transparent and a count of 2 ends in the active colour with white
            // text.
            lblNotification.PropertyChanged += (o, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (notificationList.Count <= 0)
                    {
                        if (CommsManager.NotificationCount <= 0)
                        {
                            notificationFrame.BackgroundColor = Color.Transparent;
                            lblNotification.TextColor = Color.Transparent;
                        }
                        else
                        {
                            notificationFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Active.DescriptionAttribute());
                            lblNotification.TextColor = Color.White;
                        }
                    }

                    if (CommsManager.NotificationCount <= 0)
                    {
                        notificationFrame.BackgroundColor = Color.Transparent;
                        lblNotification.TextColor = Color.Transparent;
                    }
                    else
                    {
                        notificationFrame.BackgroundColor = Color.FromHex(HarmonyStandards.Active.DescriptionAttribute());
                        lblNotification.TextColor = Color.White;
                    }
                });
            };

            ///----Rect Header Image---Song Book Logo ///
            Image navMenu = new Image

            {
                StyleId = "Song book logo",
                HeightRequest = UIHelper.ConvertPxToDip(100),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                Source = SongbookImages.NavbarHeader.DescriptionAttribute()
            };
            // Column 1, row 1 places the logo in the 180px app bar row, under the title.
            Image viewName =  navMenu;

            navBarGrid.Children.Add(viewName, 1, 1);

            // The nav grid becomes the first child of ContentWrapper. The footer, when there is
            // one, is added after it.
            ContentWrapper.Children.Add(navBarGrid);

        }

        /// <summary>
        /// Every row gets the same icon: the green one for adults and getting-started users, the
        /// locked one for other minors.
        /// </summary>
        private Image BookIconImage()
        {
            string BookIconSource =  (Adult || GettingStarted) ? SongbookImages.GreenTransparent.DescriptionAttribute() : SongbookImages.Locked.DescriptionAttribute();
            return new Image()
            {
                HeightRequest = 20,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 10, 25, 15),
                Source = BookIconSource
            };
        }

        /// <summary>
        /// The title frame of each row. needsSubscription switches the background to the alert
        /// colour. The negative bottom margin pulls the info frame that the body adds next up under
        /// the title.
        /// </summary>
        private Frame SongbookFrame(bool needsSubscription = false)
        {
            return new Frame()
            {
                BackgroundColor = needsSubscription ? Color.FromHex(HarmonyStandards.AlertYellow.DescriptionAttribute()) : Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(0, 5, 0, 5),
                Margin = new Thickness(5, 0, 5, -8),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.SecondaryDark.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Start
            };
        }
        /// <summary>
        /// The second frame of each row pair. Its bottom margin of 10 separates one pair from the
        /// next.
        /// </summary>
        private Frame SongbookInfoFrame(string Text)
        {
            return new Frame()
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.SecondaryMidDark.DescriptionAttribute()),
                HasShadow = false,
                Padding = new Thickness(0, 5, 0, 5),
                Margin = new Thickness(5, 0, 5, 10),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.SecondaryDark.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = SongbookInfoFrameText(Text)
            };
        }
        /// <summary>
        /// Tail truncation keeps long messages on a single line inside the fixed-height info frame.
        /// </summary>
        private CustomLabelMedium SongbookInfoFrameText(string Text)
        {
            return new CustomLabelMedium
            {
                TextColor = Color.FromHex(HarmonyStandards.MenuTextColor.DescriptionAttribute()),
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(15, 0, 15, 0),
                Text = Text
            };
        }
        /// <summary>
        /// The subscription colour is used for the title of the permission-request row.
        /// </summary>
        private CustomLabelMedium SongbookTitle(string Text, bool needsSubscription = false)
        {
            Color normalText = Color.FromHex(HarmonyStandards.MenuTextColor.DescriptionAttribute());
            Color subscriptionText = Color.FromHex(HarmonyStandards.PrimaryMidDark.DescriptionAttribute());
            return new CustomLabelMedium
            {
                TextColor = needsSubscription ? subscriptionText : normalText,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Text,
            };
        }

        /// <summary>
        /// A horizontal stack holding the icon and then the title. Callers append subscribe buttons
        /// or the options image to the end, so those appear to the right of the title.
        /// </summary>
        private StackLayout SongbookLeftWrapperStackLayout(string Text, bool needsSubscription = false)
        {
            StackLayout Wrapper = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                Spacing = 0,
                Padding = 0,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Wrapper.Children.Add(BookIconImage());
            Wrapper.Children.Add(SongbookTitle(Text, needsSubscription));


            return Wrapper;
        }
        private StackLayout OuterWrapperStackLayout()
        {
            return new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
        }

        private StackLayout SongbookOverallStackLayout()
        {
            return new StackLayout()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
        }

        /// <summary>
        /// The frame has no gesture of its own; callers attach one. The label reads "Upgrade" only
        /// when the director variant is asked for and the user is already subscribed. For example,
        /// true with an unsubscribed user still shows "Subscribe", on the alert colour.
        /// </summary>
        private Frame SubscribeButtonFrame(bool needsDirectorSubscription = false) //Default false
        {
            Color normalColor = Color.FromHex(HarmonyStandards.BuyNow.DescriptionAttribute());
            Color directorsSubscriptionColor = Color.FromHex(HarmonyStandards.AlertYellow.DescriptionAttribute());
            return new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = needsDirectorSubscription ? directorsSubscriptionColor : normalColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                HasShadow = false,
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 10, 0),

                Content = new CustomLabelMedium()
                {
                    Text = needsDirectorSubscription && isSubscribed == true ? "Upgrade" : "Subscribe",
                    TextColor = Color.White,
                    Padding = new Thickness(16, 8, 16, 8),
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
        }

        /// <summary>
        /// Adds rows in a fixed order: default songbooks, My Songbook, the minor's permission
        /// request, the director upsell, then the user's own and shared songbooks. Each entry is a
        /// title frame followed by an info frame. The whole stack is wrapped in a scroll view and
        /// placed in row 3 of navBarGrid.
        /// </summary>
        private void ConstructBody()
        {
            StackLayout Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(UIHelper.ConvertPxToDip(15), 10, UIHelper.ConvertPxToDip(15), 0)
            };


            for (int i = 0; i < defaultSongbooks.Count; i++)
            {
                SongBookViewModel defaultSongbook = defaultSongbooks[i];

                //Songbook
                StackLayout songbookInfo = SongbookLeftWrapperStackLayout(defaultSongbook.SongbookName);
                StackLayout SongbookOuterWrapper = OuterWrapperStackLayout();
                Frame SongbookInfoFrame_ = SongbookInfoFrame(defaultSongbook.SharedMessage);

                // One recognizer is attached to both the title stack and the info frame, so
                // tapping either opens the songbook.
                TapGestureRecognizer onSongbookTapped = new TapGestureRecognizer();
                songbookInfo.GestureRecognizers.Add(onSongbookTapped);
                SongbookInfoFrame_.GestureRecognizers.Add(onSongbookTapped);
                // A fresh view model is built instead of passing the list item. The string id
                // round-trips through int.Parse. Only id, name and flags are copied, and IsDefault
                // true makes HHSongBook skip its subscription check.
                SongBookViewModel SongbookVM = new SongBookViewModel()
                {
                    SongbookID = defaultSongbook.SongbookID,
                    ConvertedID = int.Parse(defaultSongbook.SongbookID),
                    SongbookName = defaultSongbook.SongbookName,
                    IsAccepted = true,
                    IsDefault = true
                };
                // The lambda captures SongbookVM, which is declared inside the loop body, so each
                // row keeps its own songbook rather than the last one.
                onSongbookTapped.Tapped += (s, e) => { HHSongBook(s, e, SongbookVM); };

                StackLayout SongbookMerge = SongbookOverallStackLayout();
                SongbookOuterWrapper.Children.Add(songbookInfo);
                SongbookMerge.Children.Add(SongbookOuterWrapper);


                // This local shadows the frame field; the field is reassigned only in the loop for
                // the user's songbooks.
                Frame frame = SongbookFrame();
                frame.Content = SongbookMerge;


                //Adding song book rows to Content
                Content.Children.Add(frame);
                Content.Children.Add(SongbookInfoFrame_);
            }

            //My Songbook
            StackLayout mysongbook = SongbookLeftWrapperStackLayout("My Songbook");
            frameMySongbookInfo = SongbookInfoFrame("Add your own songs to practice");

            TapGestureRecognizer onMysongbookTapped = new TapGestureRecognizer();
            mysongbook.GestureRecognizers.Add(onMysongbookTapped);
            frameMySongbookInfo.GestureRecognizers.Add(onMysongbookTapped);

            // The row's tap target is chosen in order. A getting-started user goes to
            // FirstTimeUser. An unsubscribed user with no previous subscription goes to the
            // subscription page. Everyone else opens My Songbook. For example, a lapsed subscriber
            // falls to the last branch, and HHSongBook then sends them to NoSubscriptionPage
            // because IsDefault is left false.
            bool HasPreviousSubscription = SessionHandler.Use<SessionUser>().HasPreviousSubscription;
            if (GettingStarted)
            {
                onMysongbookTapped.Tapped += (s, e) => { FirstTimeUser(s, e, false); };
            }
            else if (isSubscribed == false && !HasPreviousSubscription)
            {
                onMysongbookTapped.Tapped += (s, e) => { OnSubscribeTapped(s, e, false); };
            }
            else
            {
                // An id of -1 marks My Songbook. HHSongBook checks for it to log the analytics
                // event and to skip the accept/decline popup.
                SongBookViewModel MySongbookViewModel = new SongBookViewModel()
                {
                    SongbookID = "-1",
                    ConvertedID = -1,
                    SongbookName = "My Songbook",
                    IsAccepted = true,
                    CreatedByID = userID
                };
                onMysongbookTapped.Tapped += (s, e) => { HHSongBook(s, e, MySongbookViewModel); };
            }

            StackLayout mySongbookMerge = SongbookOverallStackLayout();

            // The Subscribe button gets its own recognizer without the previous-subscription
            // check. A lapsed subscriber who taps the button reaches the subscription page, while
            // tapping the row leads to NoSubscriptionPage.
            if (isSubscribed == false || GettingStarted == true)
            {
                TapGestureRecognizer onSubscribeButtonFrame_topContent = new TapGestureRecognizer();
                if (GettingStarted)
                {
                    onSubscribeButtonFrame_topContent.Tapped += (s, e) => { FirstTimeUser(s, e, false); };
                }
                else
                {
                    onSubscribeButtonFrame_topContent.Tapped += (s, e) => { OnSubscribeTapped(s, e, false); };
                }
                Frame subscribeButtonFrame_topContent = SubscribeButtonFrame(false);
                subscribeButtonFrame_topContent.GestureRecognizers.Add(onSubscribeButtonFrame_topContent);

                mysongbook.Children.Add(subscribeButtonFrame_topContent);
            }


            frameMySongbook = SongbookFrame();
            frameMySongbook.Content = mysongbook;

            Content.Children.Add(frameMySongbook);
            Content.Children.Add(frameMySongbookInfo);

            // Shown only to minors outside getting-started mode who lack at least one of the two
            // permissions. The title frame gets the alert background and the subscription text
            // colour.
            if (Adult == false && GettingStarted == false && !hasAllPermissions)
            {
                //Get Access To Shared Songbooks
                StackLayout shared = OuterWrapperStackLayout();
                TapGestureRecognizer requestPermission = new TapGestureRecognizer();
                shared.GestureRecognizers.Add(requestPermission);
                requestPermission.Tapped += (s, e) => { RequestPermission(s, e); };

                StackLayout sharedMerge = SongbookOverallStackLayout();
                StackLayout sharedInfo = SongbookLeftWrapperStackLayout("Get Access to Shared Songbooks", true);

                shared.Children.Add(sharedInfo);
                sharedMerge.Children.Add(shared);
                Frame sharedFrame = SongbookFrame(true);
                sharedFrame.Content = sharedMerge;

                // The info text changes once the session records that the parent or guardian email
                // was sent. Both texts open the same popup.
                string sharedMessage = SessionHandler.Use<SessionUser>().ParentPermissionEmailSent ? "Check status of parent/guardian request" : "Provide parent/guardian's email address";
                Frame sharedInfoFrame = SongbookInfoFrame(sharedMessage);
                // The same recognizer is on the outer stack and the info frame, so either opens
                // ParentEmailRequestPopup.
                sharedInfoFrame.GestureRecognizers.Add(requestPermission);

                Content.Children.Add(sharedFrame);
                Content.Children.Add(sharedInfoFrame);
            }

            // The director upsell is shown to getting-started users and to adults without a
            // director subscription. Minors outside getting-started mode never see it.
            if (GettingStarted || (Adult == true && isDirector == false))
            {
                TapGestureRecognizer onSubscribeFrameTapped = new TapGestureRecognizer();

                // The handler checks GettingStarted again when tapped and passes true for the
                // director level in both branches.
                onSubscribeFrameTapped.Tapped += (s, e) =>
                {
                    if (GettingStarted)
                    {
                        FirstTimeUser(s, e, true);
                    }
                    else
                    {
                        OnSubscribeTapped(s, e, true);
                    }
                };

                //Shared Songbooks
                Frame subscribeButtonFrame = SubscribeButtonFrame(true);
                subscribeButtonFrame.GestureRecognizers.Add(onSubscribeFrameTapped);

                StackLayout sharedMerge = SongbookLeftWrapperStackLayout("Shared Songbook", false);
                sharedMerge.Children.Add(subscribeButtonFrame);

                StackLayout shared = OuterWrapperStackLayout();
                shared.GestureRecognizers.Add(onSubscribeFrameTapped);
                shared.Children.Add(sharedMerge);

                StackLayout overall = SongbookOverallStackLayout();

                overall.Children.Add(shared);


                //Songbook Row frame
                Frame sharedFrame = SongbookFrame();
                // The recognizer is attached to the button, the outer stack and the frame, so a
                // tap anywhere on the row reaches the subscription flow.
                sharedFrame.GestureRecognizers.Add(onSubscribeFrameTapped);
                sharedFrame.Content = overall;

                Content.Children.Add(sharedFrame);
                //Songbook Info
                Frame sharedInfoFrame = SongbookInfoFrame("Directors can share songbooks with groups");
                // This info frame gets no recognizer, so tapping it does nothing.
                Content.Children.Add(sharedInfoFrame);
            }

            //Shared Songbooks
            for (int i = 0; i < songBookList.Count; i++)
            {
                SongBookViewModel songBook = songBookList[i];

                // Ownership here uses the userID field copied in the constructor.
                bool createdByMe = songBookList[i].CreatedByID == userID;

                StackLayout sharedMerge = SongbookLeftWrapperStackLayout(songBookList[i].SongbookName);

                // Subscribers see the stored message. Unsubscribed users see the director text for
                // their own books and the subscription text for books shared with them.
                string sharedMessage = isSubscribed ? songBookList[i].SharedMessage :
                    createdByMe ? "You must have a directors subscription to share songs" :
                    "You must have a subscription to receive shared songs";

                Frame sharedInfoFrame2 = SongbookInfoFrame(sharedMessage);

                TapGestureRecognizer onSongbookInfoTaarpped = new TapGestureRecognizer();
                sharedMerge.GestureRecognizers.Add(onSongbookInfoTaarpped);
                sharedInfoFrame2.GestureRecognizers.Add(onSongbookInfoTaarpped);

                // Tap routing per row. An accepted, non-owned book with no songs shows the
                // empty-songbook popup. Otherwise subscribers open the book through HHSongBook,
                // and non-subscribers go to the subscription page. For example, a subscriber
                // tapping an unaccepted shared book reaches HHSongBook, which asks to accept or
                // decline.
                if (songBookList[i].SongCount == 0 && createdByMe == false && songBookList[i].IsAccepted == true)
                {
                    // The lambdas use the per-iteration local songBook. Capturing i would instead
                    // see its final value, songBookList.Count, by the time a tap happens.
                    onSongbookInfoTaarpped.Tapped += (s, e) => { EmptySongbookTapped(s, e, songBook.SongbookName); };
                }
                else if (isSubscribed)
                {
                    onSongbookInfoTaarpped.Tapped += (s, e) => { HHSongBook(s, e, songBook); };
                }
                else
                {
                    onSongbookInfoTaarpped.Tapped += (s, e) => { OnSubscribeTapped(s, e, false); };
                }

                TapGestureRecognizer onSongbookOptionsTapped = new TapGestureRecognizer();
                onSongbookOptionsTapped.Tapped += (s, e) => { SongBookOptions(s, e, songBook); };

                // Non-subscribers get a Subscribe button that reaches OnSubscribeTapped through
                // SongBookOptions. Subscribers get an options image only on books they did not
                // create. Owners who are subscribed get neither.
                if (!isSubscribed)
                {
                    Frame moreOptions = SubscribeButtonFrame();
                    sharedMerge.Children.Add(moreOptions);
                    moreOptions.GestureRecognizers.Add(onSongbookOptionsTapped);

                }
                else if (isSubscribed && !createdByMe)
                {
                    Image lockedImage = new Image
                    {
                        HeightRequest = 25,
                        WidthRequest = 25,
                        HorizontalOptions = LayoutOptions.End,
                        Margin = 10,
                        Source = SongbookImages.Options.DescriptionAttribute()
                    };

                    sharedMerge.Children.Add(lockedImage);
                    lockedImage.GestureRecognizers.Add(onSongbookOptionsTapped);
                }

                frame = SongbookFrame();
                frame.Content = sharedMerge;

                // Subscribers see every row. Unsubscribed users see only books shared with them: a
                // row for a book they created is built but never added.
                if (!isSubscribed && !createdByMe)
                {
                    Content.Children.Add(frame);
                    Content.Children.Add(sharedInfoFrame2);

                }
                else if (isSubscribed)
                {
                    Content.Children.Add(frame);
                    Content.Children.Add(sharedInfoFrame2);
                }
            }

            CustomScrollView scrollView = new CustomScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Everything built above lives in Content, and only this scroll view is attached to
            // the page.
            scrollView.Content = Content; //Adding the content to the scroll list, this is to replace the entire SongList with the scroll list so the scroll could then be added back to the main content.

            // Columns 0 to 3 and rows 3 to 4 are exclusive bounds, so the list spans the full
            // width of the star row under the header.
            navBarGrid.Children.Add(scrollView, 0, 3, 3, 4); //Adding the Scroll translating down the navBarGrid by 1
        }

        /// <summary>
        /// A footer exists only in two modes, and getting-started is checked first. A
        /// getting-started director therefore gets the login prompt, not the add-songbook bar.
        /// </summary>
        private void ConstructFooter()
        {
            //Footer
            if (GettingStarted)
            {
                footerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    RowSpacing = 0
                };

                ///Row Definitions
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });

                ///Column Definitions
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });//Left border
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });//Main
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });//Right border

                StackLayout footerContent = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = 0,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                StackLayout left = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, 5),
                };

                StackLayout right = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, 5),
                };

                // The font size comes from parsing the LargeText description as an integer and
                // scaling it.
                CustomLabelMedium logInLabel = new CustomLabelMedium
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.FromHex(HarmonyStandards.MenuTextColor.DescriptionAttribute()),
                    Text = "Already have an account?",
                    Margin = new Thickness(0, 0, 0, 0),
                    FontSize = UIHelper.FontSizeScaleConverter(Int32.Parse(HarmonyFontStandards.LargeText.DescriptionAttribute()))
                };

                // A formatted span is used so that "LOG IN" can be underlined in the medium font
                // while sharing the label's size.
                FormattedString bolderText = new FormattedString();
                bolderText.Spans.Add(new Span { Text = "LOG IN", FontFamily = HarmonyFontStandards.MediumText.DescriptionAttribute(), TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex(HarmonyStandards.MenuTextColor.DescriptionAttribute()), FontSize = UIHelper.FontSizeScaleConverter(Int32.Parse(HarmonyFontStandards.LargeText.DescriptionAttribute())) });

                CustomLabelMedium logInButton = new CustomLabelMedium
                {
                    FormattedText = bolderText,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.EndAndExpand,

                };
                TapGestureRecognizer onLoginTapped = new TapGestureRecognizer();
                onLoginTapped.Tapped += (s, e) => { LoginTapped(s, e); };
                logInButton.GestureRecognizers.Add(onLoginTapped);
                // The same recognizer is also on the whole footer stack, so tapping the question
                // text logs in too.
                footerContent.GestureRecognizers.Add(onLoginTapped);

                //Login
                left.Children.Add(logInLabel);
                right.Children.Add(logInButton);

                footerContent.Children.Add(left);
                footerContent.Children.Add(right);

                // Spans all three columns of row 1.
                footerGrid.Children.Add(footerContent, 0, 3, 1, 2);

                if (GettingStarted)
                {
                    ContentWrapper.Children.Add(footerGrid);
                }
            }
            else if (isDirector)
            {
                // The director footer is a coloured bar whose middle row holds the add icon and
                // its label.
                footerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex(HarmonyStandards.MenuTextColor.DescriptionAttribute()),
                    RowSpacing = 0,
                    Margin = new Thickness(0, 0, 0, -11)
                };

                ///Row Definitions
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(100) });
                footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });

                ///Column Definitions
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });//Left border
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });//Main
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });//Right border

                StackLayout content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                addSongButton = new Image

                {
                    Source = SongListImages.CreateNew.DescriptionAttribute(),
                    HeightRequest = UIHelper.ConvertPxToDip(50),
                    WidthRequest = UIHelper.ConvertPxToDip(50),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                View addSongStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Only the font size differs by platform: 13 on Android and 15 elsewhere.
                if (Device.RuntimePlatform == Device.Android)
                {
                    lblAdd = new CustomLabelMedium
                    {
                        Text = "Add New Shared Songbook",
                        TextColor = Color.White,
                        FontSize = UIHelper.FontSizeScaleConverter(13),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Start
                    };
                }
                else
                {
                    lblAdd = new CustomLabelMedium
                    {
                        Text = "Add New Shared Songbook",
                        TextColor = Color.White,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Start
                    };
                }

                TapGestureRecognizer addButtonTapGesture = new TapGestureRecognizer();
                // The recognizer sits on the content stack, so tapping either the icon or the
                // label runs the handler.
                addButtonTapGesture.Tapped += (s, e) => { SharedSongBookAddButtonTapped(s, e); };
                content.GestureRecognizers.Add(addButtonTapGesture);

                content.Children.Add(addSongButton);
                content.Children.Add(lblAdd);
                // Column 1, row 1: centred in the 100px middle row.
                footerGrid.Children.Add(content, 1, 1);
                ContentWrapper.Children.Add(footerGrid);
            }
        }

        /// <summary>
		/// Lets the users change the padding for the ios and android ui
		/// </summary>
		public void DevicePaddingCheck()
        {
            // iOS gets a 60 top inset and a 10 bottom inset, Android a 20 top inset. Any other
            // platform keeps the padding from the XAML.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    {
                        ContentWrapper.Padding = new Thickness(0, 60, 0, 10);
                        return;
                    }

                case Device.Android:
                    {
                        ContentWrapper.Padding = new Thickness(0, 20, 0, 0);
                        return;
                    }
            }
        }

        /// <summary>
        /// Opens a songbook. A lapsed subscriber who taps a non-default book is sent to
        /// NoSubscriptionPage. Otherwise, inside the loading screen, a shared book not yet accepted
        /// raises the accept/decline popup. Any other book pushes SongListPage with the given view
        /// model, after an analytics event for My Songbook.
        /// </summary>
        private void HHSongBook(object navigationSender, EventArgs e, SongBookViewModel SelectedSongbook)
        {
            // Reentrancy guard shared by every tap handler on this page: a second tap is ignored
            // until isRunning is cleared. The flag is cleared in OnAppearing, in the catch blocks,
            // and once the shared-book popup is shown, so a handler that navigates away leaves it
            // set until the page appears again.
            if (isRunning) { return; }
            isRunning = true;

            // My Songbook is recognised only by the -1 id that ConstructBody assigns.
            bool isMySongbook = SelectedSongbook.ConvertedID == -1;
            bool HasPreviousSubscription = SessionHandler.Use<SessionUser>().HasPreviousSubscription;

            // For example, IsDefault false, not subscribed and previously subscribed leads to
            // NoSubscriptionPage. A never-subscribed user reaching here goes on to open the book.
            if (SelectedSongbook.IsDefault == false && isSubscribed == false && HasPreviousSubscription)
            {
                App.CurrentEvsaRix.PushToNavigationSafe<NoSubscriptionPage>(null);
            }
            else
            {
                try
                {
                    // The work runs through ExecuteWhileLoadingScreen. The catch below only sees
                    // exceptions that escape that call.
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        if (isMySongbook == false && SelectedSongbook.IsAccepted == false)
                        {
                            UniversalPopUpConstructor ConfirmSubscriptionCancellationPopupConstructor = new UniversalPopUpConstructor()
                            {
                                Body = SelectedSongbook.SongbookName + " songbook has been shared with you",
                                Image = SongbookImages.NavbarHeader.DescriptionAttribute(),
                                ButtonOneText = "Accept",
                                ButtonTwoText = "Decline",
                                CustomColorButtonTwo = HarmonyStandards.Active.DescriptionAttribute(),
                                MessagingCenterMethod = PopupMessagingEnums.SongbookRequest.DescriptionAttribute()
                            };

                            // The handler is registered just before the popup opens and removes
                            // itself on the first reply. A handler left by an earlier popup that
                            // closed without replying is removed first, and isRunning is cleared
                            // once the popup is shown.
                            MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.SongbookRequest.DescriptionAttribute());
                            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.SongbookRequest.DescriptionAttribute(), (_msgSender, value) =>
                            {
                                // The popup reply value is passed through. PermissionCall treats
                                // "ButtonOne" as accept and "ButtonTwo" as decline for this book's
                                // id, name and song count.
                                PermissionCall(value, SelectedSongbook.ConvertedID, SelectedSongbook.SongbookName, SelectedSongbook.SongCount);

                                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.SongbookRequest.DescriptionAttribute());
                            });

                            App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(ConfirmSubscriptionCancellationPopupConstructor);
                            isRunning = false;

                            // The return leaves only the lambda, which skips the SongListPage push
                            // for an unaccepted book.
                            return;
                        }
                        else if (isMySongbook == true)
                        {
                            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.FBA_SongBookPage_BTN_MY_SONGBOOK.DescriptionAttribute());
                        }

                        // The view model from the row is handed to SongListPage unchanged,
                        // including the -1 id for My Songbook.
                        App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SongListPage, SongBookViewModel>(SelectedSongbook);

                    });

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Goes back to the root of the navigation stack and then shows the login page.
        /// PopToRootAsync is not awaited, so the push is issued right after it starts.
        /// </summary>
        private async void LoginTapped(object sender, EventArgs e)
        {
            if (isRunning) { return; }
            isRunning = true;

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.CurrentEvsaRix.MainPage.Navigation.PopToRootAsync();
                    App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>(null);
                });

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Opens an external web address in the system browser. This handler does not check
        /// isRunning, and the returned task is not awaited.
        /// </summary>
        private async void SharedSongBookAddButtonTapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync("https://portal.songbooks.example//");
        }

        /// <summary>
        /// Subscribers get an informational popup. The busy flag is cleared only when that popup
        /// replies through the NoResults message.
        /// </summary>
        private async void EmptySongbookTapped(object tapSender, EventArgs e, string SongbookName)
        {

            if (isRunning) { return; }
            isRunning = true;

            if (isSubscribed)
            {
                UniversalPopUpConstructor ConfirmNoResultsPopupConstructor = new UniversalPopUpConstructor()
                {
                    Heading = SongbookName + Environment.NewLine + Environment.NewLine + "This songbook is empty!",
                    Body = "Please wait for your director to add music to practice.",
                    Image = SongbookImages.NavbarHeader.DescriptionAttribute(),
                    ButtonOneText = "Return to songbook",
                    MessagingCenterMethod = PopupMessagingEnums.NoResults.DescriptionAttribute()
                };

                // The subscription removes itself on the first reply, so later popups start with a
                // fresh handler.
                MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.NoResults.DescriptionAttribute(), (_msgSender, value) =>
                {
                    isRunning = false;
                    MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.NoResults.DescriptionAttribute());
                });

                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(ConfirmNoResultsPopupConstructor);
            }
            else
            {
                OnSubscribeTapped(tapSender, e, false);
            }
        }

        /// <summary>
        /// Sends the user to SubscriptionPage. The director flag selects the director options. The
        /// switch link is hidden only when director options are requested for someone already
        /// subscribed: true with a subscribed user hides it, while false never does.
        /// </summary>
        private async void OnSubscribeTapped(object sender, EventArgs e, bool director)
        {
            if (isRunning) { return; }
            isRunning = true;

            RegisterViewModel registerViewModel = new RegisterViewModel
            {
                LoadMarketing = false,
                ViewDirectorsSubscriptionOptions = director,
                HideSubscriptionSwitchLink = (director == true && isSubscribed == true) ? true : false
            };

            try
            {
                //!!!!!!!!!! FIREBASE ANALYTICS EVENT !!!!!!!!!
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.FBA_ACCOUNTS_PRO_SONGBOOK.DescriptionAttribute());

                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(registerViewModel);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Same destination as OnSubscribeTapped but with LoadMarketing on.
        /// HideSubscriptionSwitchLink keeps its default value.
        /// </summary>
        private async void FirstTimeUser(object sender, EventArgs e, bool directorLevel)
        {
            if (isRunning) { return; }
            isRunning = true;

            RegisterViewModel registerViewModel = new RegisterViewModel
            {
                LoadMarketing = true,
                ViewDirectorsSubscriptionOptions = directorLevel
            };

            try
            {
                //!!!!!!!!!! FIREBASE ANALYTICS EVENT !!!!!!!!!
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.FBA_ACCOUNTS_PRO_SONGBOOK.DescriptionAttribute());

                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(registerViewModel);
                });

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Not guarded by isRunning. Subscribers get the interaction popup for this songbook, and
        /// everyone else is sent to the subscription flow.
        /// </summary>
        private async void SongBookOptions(object sender, EventArgs e, SongBookViewModel songBook)
        {
            if (isSubscribed)
            {
                try
                {
                    //!!!!!!!!!! FIREBASE ANALYTICS EVENT !!!!!!!!!
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.FBA_SongBookPage_BTN_EDIT_SONGBOOK.DescriptionAttribute());

                    SongBookInteractionPopup viewModel = new SongBookInteractionPopup(songBook);
                    // The popup push is awaited, so errors from pushing it reach this catch.
                    await this.Navigation.PushPopupAsync(viewModel, true);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            else
            {
                OnSubscribeTapped(sender, e, false);
            }
        }

        /// <summary>
        /// The busy flag is cleared once the awaited popup push returns, so other taps work while
        /// the popup is showing.
        /// </summary>
        private async void OnProfileTapped(object sender, EventArgs e)
        {
            if (isRunning) { return; }
            isRunning = true;
            HomePagePopup homeViewModel = new HomePagePopup();

            await this.Navigation.PushPopupAsync(homeViewModel, true);
            isRunning = false;
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Not guarded by isRunning, so repeated taps can each open the parent-email popup.
        /// </summary>
        private void RequestPermission(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PushPopupToNavigationSafe<ParentEmailRequestPopup>();
        }

        private void RequestKidPersonalEmail(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.PushToNavigationSafe<KidEmailRequestPage>(null);
        }

        /// <summary>
        /// Handles the reply from the accept/decline popup. "ButtonOne" accepts the songbook and
        /// "ButtonTwo" declines it. Any other value makes no change except clearing the busy flag.
        /// </summary>
        public void PermissionCall(string value, int songBookId, string songBookName, int songCount)
        {
            try
            {
                var SBBLL = new SongBook();

                if (value == "ButtonOne")
                {
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        SBBLL.AcceptDeclineSongbook(songBookId, true);
                        // An accepted empty songbook has no songs to open, so a new SongBookPage
                        // replaces this one to show the updated list. With songs, the list page
                        // opens directly.
                        if (songCount == 0)
                        {
                            App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                            App.CurrentEvsaRix.RemovePageSafe(this);
                        }
                        else
                        {
                            // A fresh view model is marked accepted so the song list does not
                            // treat the book as a pending invitation.
                            SongBookViewModel SBVM = new SongBookViewModel()
                            {
                                SongbookID = songBookId.ToString(),
                                ConvertedID = songBookId,
                                SongbookName = songBookName,
                                IsAccepted = true,
                                IsDefault = false
                            };
                            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SongListPage, SongBookViewModel>(SBVM);
                        }
                    });
                }
                else if (value == "ButtonTwo")
                {
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        // After a decline, a new instance replaces this page so the list is loaded
                        // again without that songbook.
                        SBBLL.AcceptDeclineSongbook(songBookId, false);
                        App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                        App.CurrentEvsaRix.RemovePageSafe(this);
                    });
                }

                // Reached after either branch returns from ExecuteWhileLoadingScreen, and also for
                // unrecognised values.
                isRunning = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Reloads the screen for a newly received invitation by pushing a new SongBookPage, whose
        /// constructor fetches the songbooks again, and then removing this instance.
        /// </summary>
        public void SongBookInviteReceived()
        {
            try
            {
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                    App.CurrentEvsaRix.RemovePageSafe(this);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
