/*
 * Builds a subscription screen entirely in code inside the XAML-declared MainContainer, in one of
 * two layouts. The marketing layout is an onboarding pitch ending in a create-account button. The
 * plan layout has a monthly/annual toggle, a subscribe button and a restore link. Each constructor
 * reads session flags into fields first and then calls a header builder and a body builder, which
 * append grids to MainContainer in order. The toggle taps write productId, and the subscribe tap
 * passes it to MakePurchase. Three boolean fields act as re-entry guards across the tap handlers,
 * popup callbacks and OnAppearing. A generation counter ties the carousel timer to the page being
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.Subscriptions;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.InAppBilling.Abstractions;
using PanCardView;
using Subscription = EvsaRix.Models.Enums.Subscription;

namespace EvsaRix.App
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SubscriptionPage : ContentPage
    {
        #region fields  

        /// <summary>
        /// Shared re-entry guard for the back, login, director-switch, create-account and restore
        /// taps. Handlers set it before navigating. The catch blocks clear it after a failure, and
        /// OnAppearing clears it after a successful return.
        /// </summary>
        bool isNavigating;
        /// <summary>
        /// Store product id used for the next purchase and for the monthly-or-annual analytics
        /// choice. It is overwritten by both constructors and by each toggle tap, so this initial
        /// value matters only until construction finishes.
        /// </summary>
        string productId = Extensions.ExtendedDescriptionAttribute(Subscription.Monthly);
        /// <summary>
        /// Read from the session in both constructors and again in OnAppearing. Together with
        /// subscribed it decides whether the subscribe button reads "Upgrade".
        /// </summary>
        bool CurrentUserDirectorSubscription;

        //headerarea
        CustomLabelMedium lblHeading;

        //footerarea
        CustomLabelMedium restoreSubText;

        //Tabbing controls
        CustomLabelMedium pricingText;
        /// <summary>
        /// Label on the grey underlay of the billing toggle. The toggle taps change its text,
        /// alignment and margin, so it always names the period that is not under the pill.
        /// </summary>
        CustomLabelMedium pricingText2;
        /// <summary>
        /// One-unit-high line drawn under the restore link text. The restore tap recolours it to
        /// the highlight colour, and ResetLinkStyle sets it back to pink.
        /// </summary>
        BoxView bViewSubs;
        /// <summary>
        /// The sliding pill of the billing toggle. Its background is dark purple on the director
        /// view and white otherwise, and its translation shows which period is selected.
        /// </summary>
        Frame PricingFrame;
        //service fields
        bool isRestorSubscriptionRunning = false;
        /// <summary>
        /// Guard for the subscribe button, also checked by the restore tap. It is cleared by the
        /// subscribe handler's catch, by MakePurchase's catch, and by the RestoreSubscription and
        /// AlreadySubscribed callbacks.
        /// </summary>
        bool isSubscriptionPurchaseRunning = false;

        /// <summary>
        /// Left false by the parameterless constructor and copied from the view model otherwise. It
        /// selects the director cards, prices, product ids, carousel heights and card interval, and
        /// DirectorTapped inverts it for the replacement page.
        /// </summary>
        bool viewDirectorSubsciptionOptions = false;
        /// <summary>
        /// When true, ConstructBody builds the options grid with one row and omits the switch-plan
        /// link and its tap area. The marketing layout does not read it.
        /// </summary>
        bool hideSubscriptionSwitchLink = false;

        /// <summary>
        /// Resolved from DependencyService in each constructor before any analytics event is
        /// logged.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Set only by the view-model constructor and null on the parameterless path. OnAppearing
        /// and DirectorTapped both check it for null.
        /// </summary>
        readonly RegisterViewModel viewModel;

        /// <summary>
        /// The two toggle captions. The tap handlers swap them between pricingText and pricingText2
        /// and do not edit the strings.
        /// </summary>
        string labelMonthly = "MONTHLY";
        string labelAnnually = "ANNUALLY";
        /// <summary>
        /// Cached session flag. It is read by ConstructBody to decide whether the feature carousel
        /// is built and by the restore tap to decide whether the store is queried. It is refreshed
        /// by OnAppearing and by the subscribe tap.
        /// </summary>
        bool subscribed;
        /// <summary>
        /// Card views for the current carousel. Each builder assigns a new collection before
        /// filling it.
        /// </summary>
        ObservableCollection<View> itemSource;
        /// <summary>
        /// Assigned only when a carousel is built. It stays null in the plan layout for a
        /// subscribed member outside the director view, which is why OnAppearing checks it before
        /// starting the timer.
        /// </summary>
        PanCardView.CarouselView cardsView;
        /// <summary>
        /// Container for the switch-plan caption. Both body builders create a new one and place it
        /// inside btnInterestsFrame.
        /// </summary>
        private StackLayout slInterestsButton;
        Frame btnInterestsFrame;
        CustomLabelMedium btnInterestsText;

        /// <summary>
        /// Localised price strings from the store, keyed by product id in GetPricing. Any of them
        /// is null when the store returned no entry for that product, and all of them are null on
        /// the parameterless path.
        /// </summary>
        string localPricingMonthly;
        string localPricingMonthlyDirector;
        string localPricingAnnually;
        string localPricingAnnuallyDirector;
        /// <summary>
        /// Incremented by StartAutoNavigation and by OnDisappearing. Each timer remembers the value
        /// it started with and stops at its next tick once the counter has moved on.
        /// </summary>
        int autoNavigationGeneration;
        #endregion
        #region SubscriptionPage
        /// <summary>
        /// Builds the plan layout from session data alone, without a view model, store prices or
        /// analytics events. The member plan is always shown because the director flag keeps its
        /// default of false.
        /// </summary>
        public SubscriptionPage()
        {
            // Runs before DevicePaddingCheck and the builders, all of which write to
            // MainContainer.
            InitializeComponent();

            // Must be assigned before any tap handler that logs an event can run.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // Hides the navigation bar, so the page draws its own close icon and
            // DevicePaddingCheck adds top space instead.
            NavigationPage.SetHasNavigationBar(this, false);
            DevicePaddingCheck();

            // The parameterless path never loads prices, so the price labels on this page show
            // empty text before "/MONTH" and "/YEAR".
            subscribed = SessionHandler.Use<SessionUser>().IsSubscribed;
            // Read once here and again on every OnAppearing. The builders use the value read here
            // to pick the button caption.
            CurrentUserDirectorSubscription = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;
            //Buildout check if we need to render director options
            productId = viewDirectorSubsciptionOptions ? Extensions.ExtendedDescriptionAttribute(Subscription.MonthlyDirector) : Extensions.ExtendedDescriptionAttribute(Subscription.Monthly);

            //load up the presentation layer

            ConstructNavBar();
            // Appends the plan layout below the header that ConstructNavBar just added. The order
            // matters because both methods append to MainContainer in sequence.
            ConstructBody();
        }
        /// <summary>
        /// Constructor for pages such as registration wizard.
        /// </summary>
        public SubscriptionPage(RegisterViewModel ViewModel)
        {
            // The fields are set before InitializeComponent and page construction because the
            // builder methods read them.
            viewModel = ViewModel;
            // These session reads and the view-model flags must come before the builders run,
            // because the builders read them to pick texts, sizes and rows.
            subscribed = SessionHandler.Use<SessionUser>().IsSubscribed;
            CurrentUserDirectorSubscription = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;
            // Decides whether this instance shows the director or the member plans. DirectorTapped
            // inverts this on the shared view model before pushing a replacement page.
            viewDirectorSubsciptionOptions = viewModel.ViewDirectorsSubscriptionOptions;
            // Non-adults never see the link to switch between member and director plans.
            hideSubscriptionSwitchLink = !SessionHandler.Use<SessionUser>().Adult || viewModel.HideSubscriptionSwitchLink;

            // Called after the fields are set but before anything writes to MainContainer.
            InitializeComponent();

            // Resolved before the LoadMarketing branch below, which logs an event right away.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();


            // The navigation bar is hidden here as well, so both layouts draw their own back or
            // close control.
            NavigationPage.SetHasNavigationBar(this, false);
            DevicePaddingCheck();



            // Blocks the constructor on the store query. A store failure surfaces here as an
            // exception from the constructor.
            var pricing = GetPricing();

            // FirstOrDefault on a dictionary returns a default pair when the key is missing, so a
            // price the store did not return becomes null and prints as empty text in the price
            // labels.
            localPricingMonthly = pricing.FirstOrDefault(x => x.Key == Extensions.ExtendedDescriptionAttribute(Subscription.Monthly)).Value;
            // Each of these lookups scans the dictionary for its key and yields null when the key
            // is missing.
            localPricingMonthlyDirector = pricing.FirstOrDefault(x => x.Key == Extensions.ExtendedDescriptionAttribute(Subscription.MonthlyDirector)).Value;
            localPricingAnnually = pricing.FirstOrDefault(x => x.Key == Extensions.ExtendedDescriptionAttribute(Subscription.Annually)).Value;
            localPricingAnnuallyDirector = pricing.FirstOrDefault(x => x.Key == Extensions.ExtendedDescriptionAttribute(Subscription.AnnuallyDirector)).Value;

            // Monthly is the default selection, matching the pill shown over the monthly side at
            // start. The annual and monthly taps overwrite this field.
            productId = viewDirectorSubsciptionOptions ? Extensions.ExtendedDescriptionAttribute(Subscription.MonthlyDirector) : Extensions.ExtendedDescriptionAttribute(Subscription.Monthly);

            //load up the presentation layer
            if (ViewModel.LoadMarketing)
            {
                // Logs the marketing view event before building the layout. The other branch logs
                // a different event.
                fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.OnboardingSubscriptionViewMarketing));
                // Builds the back-arrow header and the carousel with the create-account flow,
                // instead of the plan toggle and subscribe button.
                ConstructMarketingNavBar();
                ConstructMarketingBody();
            }
            else
            {
                // The view-model path with LoadMarketing false logs the subscription-screen event.
                // The parameterless constructor logs nothing.
                fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.SubscriptionScreenViewed));
                // Same pair of builders as the parameterless constructor, but here the local price
                // fields were filled from the store.
                ConstructNavBar();
                ConstructBody();
            }
        }

            /// <summary>
            /// Close and back taps lead to genre selection or the songbook, never a plain pop. On
            /// success isNavigating stays set until OnAppearing clears it.
            /// </summary>
            void lblBackTapped(object sender, EventArgs e)
        {

            // A second tap while a navigation is under way returns at once.
            if (isNavigating)
            {
                return;
            }
            else
            {
                isNavigating = true;
            }

            try
            {
                // The stack inspection and push run inside the loading-screen action. Only
                // exceptions thrown back to this call reach the catch.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    // Reads the same two stack positions as MakePurchase: the page under this one
                    // and the page under that. ElementAtOrDefault yields null on a short stack, so
                    // the fallback is the songbook.
                    var page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ElementAtOrDefault(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 2);
                    // For example, with a stack of Registration, SongBookPage and this page, page
                    // is the songbook and previousPage is the registration page, so the next
                    // branch pushes SelectGenre.
                    var previousPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ElementAtOrDefault(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 3);

                    // Same decision as in MakePurchase. Leaving through this tap pushes a new page
                    // rather than popping this one.
                    if (page is SongBookPage && previousPage is Registration)
                    {
                        // Pushes SelectGenre with no constructor argument.
                        App.CurrentEvsaRix.PushToNavigationSafe<SelectGenre>(null);
                    }
                    else
                    {
                        // Also the path taken when the stack holds fewer than three pages, because
                        // the null lookups fail the type tests.
                        App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                    }
                });
            }
            catch (Exception er)
            {
                // The failure is reported and the guard is released so the user can tap again.
                Crashes.TrackError(er);
                // Without this reset the back control would stay inert until the page appeared
                // again.
                isNavigating = false;
            }
        }

        /// <summary>
        /// Public, and called by both constructors after InitializeComponent. It sets
        /// MainContainer's padding from the running platform.
        /// </summary>
        public void DevicePaddingCheck()
        {
            // Platforms other than iOS and Android match no case, so MainContainer keeps the
            // padding it already has.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // iOS gets extra top padding so the content clears the status bar area, since
                    // the navigation bar is hidden. Other platforms keep the default.
                    MainContainer.Padding = new Thickness(0, 50, 0, 10);
                    break;

                // Android gets a smaller top inset of 20 and no bottom padding.
                case Device.Android:
                    MainContainer.Padding = new Thickness(0, 20, 0, 0);
                    break;
            }



        }

        /// <summary>
        /// Builds one carousel card: a centred pink caption above an image. The image parameter is
        /// used directly as the image source string.
        /// </summary>
        private StackLayout buildCard(string Text, string Image)
        {
            var stackLayout = new StackLayout();

            // The caption is added first, so it sits above the image in the vertical stack.
            stackLayout.Children.Add(new CustomLabelMedium
            {
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Text = Text,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                Margin = new Thickness(0, 10, 0, 10),

            });

            // Only the source is set, so the image keeps its default size and layout options.
            stackLayout.Children.Add(new Image
            {
                Source = Image,

            });

            // Each call returns a new stack, and the caller adds it to the carousel's item
            // collection.
            return stackLayout;
        }

        /// <summary>
        /// Builds on buildCard and puts a heavier 16-point title above it. The plan layout uses
        /// these cards, and the marketing layout uses untitled ones.
        /// </summary>
        private StackLayout buildCardHeader(string HeaderText, string Text, string Image)
        {
            var stackLayout = buildCard(Text, Image);

            // The header goes in at index 0 so it sits above the card's text and image.
            stackLayout.Children.Insert(0, new CustomLabelHeavy
            {
                FontSize = UIHelper.FontSizeScaleConverter(16),
                Text = HeaderText,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink))
            });

            // The returned stack holds three children in order: header, caption and image.
            return stackLayout;
        }

        /// <summary>
        /// Builds the marketing header grid: a back arrow top left, an illustration centred in row
        /// 1 and a graph in row 2, then appends it to MainContainer.
        /// </summary>
        private void ConstructMarketingNavBar()
        {
            // Three rows of 30, 180 and 250 converted pixels. The columns split the width 10:80:10
            // as stars.
            var topRow = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            // Each height goes through ConvertPxToDip, so these sizes are in pixel units before
            // conversion.
            topRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            topRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
            topRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) });

            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Invisible tap target. Its negative right, top and bottom margins let it reach past
            // its 60-unit square.
            var reverseIcon = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };

            // One recognizer is attached to both the arrow and the box. A tap on either runs
            // lblBackTapped once.
            var tapGestureRecognizerReverseIcon = new TapGestureRecognizer();
            tapGestureRecognizerReverseIcon.Tapped += (s, e) => { lblBackTapped(s, e); };
            reverseIcon.GestureRecognizers.Add(tapGestureRecognizerReverseIcon);

            // The arrow is pushed to the end of column 0 and aligned to the top of row 0.
            var backArrow = new Image
            {
                Source = Extensions.DescriptionAttribute(UniversalImages.BackArrow),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // Shares the recognizer declared above.
            backArrow.GestureRecognizers.Add(tapGestureRecognizerReverseIcon);

            topRow.Children.Add(backArrow, 0, 0);
            // The transparent box is added after the arrow so it sits on top and widens the tap
            // target through its negative margins. Both use the same recognizer.
            topRow.Children.Add(reverseIcon, 0, 0);

            // Centred illustration in the middle column of row 1, sized to that row's 180-unit
            // height.
            var musicDude = new Image
            {

                Source = Extensions.DescriptionAttribute(SubscriptionImages.MusicDude),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            topRow.Children.Add(musicDude, 1, 1);

            // Nested grid for the graph, split 5:90:5 so the graph gets most of the width.
            var midRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            // One row, matching the 250-unit height of the outer grid's last row.
            midRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) });
            midRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            midRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });
            midRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            // Requested at 540 by 250 before conversion, centred in the middle column.
            var graph = new Image
            {
                Source = Extensions.DescriptionAttribute(SubscriptionImages.Graph),
                HeightRequest = UIHelper.ConvertPxToDip(250),
                WidthRequest = UIHelper.ConvertPxToDip(540),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Graph in the nested grid's middle column.
            midRow.Children.Add(graph, 1, 0);

            // Spans columns 0 to 2 in row 2, so the graph row takes the full width under the
            // three-column header.
            topRow.Children.Add(midRow, 0, 3, 2, 3);

            // The header is appended first. ConstructMarketingBody appends the rest of the page
            // after it.
            MainContainer.Children.Add(topRow);
        }

        /// <summary>
        /// Appends the marketing body to MainContainer in this order: carousel, switch-plan link
        /// with price line, an empty spacer row, and the billing-details grid with the
        /// create-account button and login link.
        /// </summary>
        private void ConstructMarketingBody()
        {
            // Single star row with the 10:80:10 column split used throughout the page.
            var bodyGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            // One row that takes the grid's height.
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The marketing carousel is taller than the regular one: 420 for members and 360 for
            // directors.
            cardsView = new PanCardView.CarouselView
            {
                // Stretched fill area
                HeightRequest = viewDirectorSubsciptionOptions ? 360 : 420,
                IsCyclical = true,
                IsAutoNavigatingAnimationEnabled = true,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Indicator dots are styled through Frame styles: white for the current card and grey
            // for the others.
            var selectedIndicatorStyle = new Style(typeof(Frame));
            selectedIndicatorStyle.Setters.Add(new Setter
            {
                Property = BackgroundColorProperty,
                Value = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.White))
            });

            // Style applied to the indicators of the cards that are not current.
            var unselectedIndicatorStyle = new Style(typeof(Frame));
            unselectedIndicatorStyle.Setters.Add(new Setter
            {
                Property = BackgroundColorProperty,
                Value = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.Grayed))
            });

            // The indicator control is added as a child of the carousel, not to the grid.
            cardsView.Children.Add(new PanCardView.Controls.IndicatorsControl
            {
                HeightRequest = UIHelper.ConvertPxToDip(20),
                SelectedIndicatorStyle = selectedIndicatorStyle,
                UnselectedIndicatorStyle = unselectedIndicatorStyle
            });

            // A new collection each time the builder runs. StartAutoNavigation reads the
            // carousel's item count from it.
            itemSource = new ObservableCollection<View>();

            // Director view: two cards. Member view: three. The timer wrap in StartAutoNavigation
            // follows whichever count is here.
            if (viewDirectorSubsciptionOptions)
            {
                itemSource.Add(buildCard("Access the EvsaRix web portal to add music and manage EvsaRix members", Extensions.DescriptionAttribute(SubscriptionImages.Member4)));
                itemSource.Add(buildCard("Share songbooks with other EvsaRix subscribers to rehearse from home", Extensions.DescriptionAttribute(SubscriptionImages.Member5)));
            }
            else
            {
                itemSource.Add(buildCard("Join a director’s songbook of music to practice, or create your own.", Extensions.DescriptionAttribute(SubscriptionImages.Member1)));
                itemSource.Add(buildCard("Add songs by uploading files or taking photos of your sheet music", Extensions.DescriptionAttribute(SubscriptionImages.Member2)));
                itemSource.Add(buildCard("Get real-time feedback on your pitch, rhythm and timing", Extensions.DescriptionAttribute(SubscriptionImages.Member3)));
            }

            // Setting the items source after filling the collection gives the carousel all its
            // cards at once.
            cardsView.ItemsSource = itemSource;



            // Middle column of the single row.
            bodyGrid.Children.Add(cardsView, 1, 0);

            // Appended after the header grid from ConstructMarketingNavBar.
            MainContainer.Children.Add(bodyGrid);

            // Negative top margin of 20 pulls this block up toward the carousel. RowSpacing is a
            // converted 50.
            var bottomRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = UIHelper.ConvertPxToDip(50),
                Margin = new Thickness(0, -20, 0, 10),
                BackgroundColor = Color.Transparent
            };

            // Row 0 holds the switch-plan link, and the auto row 1 holds the price line.
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(140) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // new row definition

            // Columns split 1:8:1, a little wider in the middle than the 10:80:10 grids.
            bottomRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            bottomRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            #region price information footer

            // The price line is one bold span. A missing price is null and interpolates as empty
            // text, giving for example "then pay  per month".
            var infoLabel = new FormattedString();

            if (viewDirectorSubsciptionOptions)
            {
                // Director prices are used when the director view is active, member prices
                // otherwise.
                infoLabel.Spans.Add(new Span { Text = $"Start with a 7-day free trial, " + Environment.NewLine + $"then pay {localPricingMonthlyDirector} per month or {localPricingAnnuallyDirector} per year.", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(17) });

            }
            else
            {
                infoLabel.Spans.Add(new Span { Text = $"Start with a 7-day free trial, " + Environment.NewLine + $"then pay {localPricingMonthly} per month or {localPricingAnnually} per year.", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(17) });

            }

            // Carries the formatted text built above. The span's own font size overrides the
            // label's 13.
            var formattedLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                VerticalOptions = LayoutOptions.Start,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = infoLabel
            };

            // Horizontal stack that centres the price label in its cell.
            var priceInfoStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            // The stack holds only this label.
            priceInfoStack.Children.Add(formattedLabel);

            // Overwrites the shared field. ConstructBody does the same when the plan layout is
            // built instead.
            slInterestsButton = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Transparent, unshadowed frame sized 560 by 120 before conversion. It holds the
            // underlined caption.
            btnInterestsFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(120),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false
            };

            // The caption names the other plan, because tapping it switches to that plan.
            var interestsText = new FormattedString();
            if (viewDirectorSubsciptionOptions)
            {
                interestsText.Spans.Add(new Span { Text = "Interested in becoming a Basic Member?", TextDecorations = TextDecorations.Underline, FontSize = UIHelper.FontSizeScaleConverter(17) });
            }
            else
            {
                interestsText.Spans.Add(new Span { Text = "Interested in becoming a Director?", TextDecorations = TextDecorations.Underline, FontSize = UIHelper.FontSizeScaleConverter(17) });
            }

            // Dark purple underlined caption with vertical margins of 15.
            btnInterestsText = new CustomLabelMedium
            {
                FormattedText = interestsText,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.DarkPurple)),
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 15, 0, 15)
            };

            // Caption into the stack, then the stack into the frame.
            slInterestsButton.Children.Add(btnInterestsText);
            btnInterestsFrame.Content = slInterestsButton;

            // Transparent box laid over the frame in the same cell, so a tap anywhere on the link
            // reaches DirectorTapped. The negative bottom margin extends it 20 units down.
            var directorTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, -20)
            };

            // Wraps DirectorTapped, which switches to the other plan set by replacing this page.
            var directorTapGesture = new TapGestureRecognizer();
            directorTapGesture.Tapped += (s, e) => { DirectorTapped(s, e); };
            directorTapArea.GestureRecognizers.Add(directorTapGesture);

            // The frame goes in first and the tap area second, so the tap area sits above it in
            // the same cell.
            bottomRow.Children.Add(btnInterestsFrame, 1, 0);
            bottomRow.Children.Add(directorTapArea, 1, 0);
            // The price line goes below the link, in row 1.
            bottomRow.Children.Add(priceInfoStack, 1, 1);

            // Appended after the carousel grid.
            MainContainer.Children.Add(bottomRow);

            // Holds no children and only adds vertical space. Its single row is 150 converted
            // pixels on tablets and 60 elsewhere.
            var trialRow = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            // Device.Idiom chooses the spacer height.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                trialRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(150) });
            }
            else
            {
                trialRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            }

            trialRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            trialRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            trialRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Appended between the price block and the billing details.
            MainContainer.Children.Add(trialRow);

            // Eight rows in the middle column: button, two spacers, heading, auto billing text,
            // spacer, login link, spacer.
            var subscriptionBillingDetails = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            // The first row, 120 before conversion, holds the create-account button.
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(120) });
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // new row definition
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            subscriptionBillingDetails.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });

            subscriptionBillingDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            subscriptionBillingDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            subscriptionBillingDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Shared button factory with the caption shown. Its tap recognizer is attached at the
            // end of this method.
            var createAccountButton = Widgets.HHButton("Step 1: Create an Account", null, 16);

            // Row combining "Already have an account?" and the LOG IN link. The row itself also
            // carries the login recognizer.
            var loginLink = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Left part of the login row, pushed toward the centre by EndAndExpand.
            var loginLabelStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Right part of the login row, starting just after the centre.
            var loginLabelHolder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Bold "Subscription Details:" heading for row 3.
            var subscriptionDetailsText = new FormattedString();
            subscriptionDetailsText.Spans.Add(new Span { Text = "Subscription Details:", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(13) });

            // The Text is set to an empty string, but the FormattedText assigned in the same
            // initializer supplies what is displayed.
            var subscriptionDetailsLabel = new CustomLabelMedium
            {
                Text = "",
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = subscriptionDetailsText
            };

            // Assigned in exactly one of the two branches below.
            string billingSettingTxt;
            // Platform text differs only in the store named. Every other platform falls through to
            // the Google Play wording.
            if (Device.RuntimePlatform == "iOS")
            {
                billingSettingTxt = $"After the 7-day free trial, your iTunes account will automatically be charged for the subscription period you select." + Environment.NewLine + Environment.NewLine + "If you cancel your subscription within the 7-day free trial period, you will not be charged." + Environment.NewLine + Environment.NewLine + "Active subscriptions automatically renew unless canceled at least 24 hours before the end of each payment period. Subscriptions can be managed in the Subscriptions section of your App Store account.";
            }
            else
            {
                billingSettingTxt = $"After the 7-day free trial, your Google Play Store account will automatically be charged for the subscription period you select." + Environment.NewLine + Environment.NewLine + "If you cancel your subscription within the 7-day free trial period, you will not be charged." + Environment.NewLine + Environment.NewLine + "Active subscriptions automatically renew unless canceled at least 24 hours before the end of each payment period. Subscriptions can be managed in the Subscriptions section of your Google Play Store account.";
            }

            // Renders the platform-specific billing text at 11 points, left-aligned.
            var billingSettingsLabel = new CustomLabelMedium
            {
                Text = billingSettingTxt,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                FontSize = UIHelper.FontSizeScaleConverter(11),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Stack wrapper for the billing text.
            var billingSettingsLabelsStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            billingSettingsLabel,

                        }
            };

            // Borderless transparent frame wrapping the billing text.
            var billingSettingsLabelsHolder = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = billingSettingsLabelsStack
            };

            // Its font size comes from parsing a description attribute with int.Parse, which
            // throws if that text is not an integer.
            var alreadySubscribedLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                Text = "Already have an account?",
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(Extensions.DescriptionAttribute(HarmonyFontStandards.PoetsenPage)))
            };

            // The LOG IN span sets its own font family, colour and underline, and parses the same
            // size value as the label above.
            var loginText = new FormattedString();
            loginText.Spans.Add(new Span { Text = "LOG IN", FontFamily = Extensions.DescriptionAttribute(HarmonyFontStandards.BrunoAceSC), TextDecorations = TextDecorations.Underline, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)), FontSize = UIHelper.FontSizeScaleConverter(int.Parse(Extensions.DescriptionAttribute(HarmonyFontStandards.PoetsenPage))) });

            // Carries the LOG IN span and sits at the end of its holder.
            var loginLabel = new CustomLabelMedium
            {
                FormattedText = loginText,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };


            // One recognizer is attached to both the label and its row, so tapping anywhere in the
            // row starts the login.
            var loginTapGesture = new TapGestureRecognizer();

            loginTapGesture.Tapped += (s, e) => { LoginTapped(s, e); };
            loginLabel.GestureRecognizers.Add(loginTapGesture);
            loginLink.GestureRecognizers.Add(loginTapGesture);

            // Assembles the login row: label stack on the left, LOG IN holder on the right.
            loginLabelStack.Children.Add(alreadySubscribedLabel);
            loginLabelHolder.Children.Add(loginLabel);
            loginLink.Children.Add(loginLabelStack);
            loginLink.Children.Add(loginLabelHolder);

            // Heading in row 3, billing text in the auto row 4.
            subscriptionBillingDetails.Children.Add(subscriptionDetailsLabel, 1, 3);
            subscriptionBillingDetails.Children.Add(billingSettingsLabelsHolder, 1, 4);
            // The login link spans all three columns of row 6. Rows 1, 2, 5 and 7 stay empty as
            // spacing.
            subscriptionBillingDetails.Children.Add(loginLink, 0, 3, 6, 7);
            // The create-account button fills row 0, at the top of this block.
            subscriptionBillingDetails.Children.Add(createAccountButton, 1, 0);

            // Last grid appended by the marketing builders.
            MainContainer.Children.Add(subscriptionBillingDetails);

            // The create-account tap shares the isNavigating guard with the back, login and
            // director taps.
            var createAccountTapGesture = new TapGestureRecognizer();
            createAccountTapGesture.Tapped += (s, e) =>
            {
                // The flag blocks repeated taps while the registration page is being pushed, and
                // OnAppearing clears it on return.
                if (!isNavigating)
                {
                    isNavigating = true;
                    // Two events are logged per accepted tap, before the push.
                    fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.OnboardingCreateAccount));
                    fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.RegistrationStarted));
                    // The new registration view model carries only the director flag, so the
                    // registration flow knows which plan set the user was viewing.
                    var registerViewModel = new RegisterViewModel { ViewDirectorsSubscriptionOptions = viewDirectorSubsciptionOptions };
                    // The guard is not cleared here. If the push throws, the exception is not
                    // caught in this handler.
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<Registration, RegisterViewModel>(registerViewModel);
                }
            };
            createAccountButton.GestureRecognizers.Add(createAccountTapGesture);
            #endregion
        }

        /// <summary>
        /// Builds the plan-layout header: a close icon top right, the logo and the "Subscribe to
        /// EvsaRix" heading. It appends the header to MainContainer.
        /// </summary>
        private void ConstructNavBar()
        {
            // Rows of 30, 200 and 160 before conversion, with the 10:80:10 column split.
            var topRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            // Row 0 holds the close control, row 1 the logo and row 2 the heading.
            topRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            topRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(200) });
            topRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(160) });

            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Enlarged tap target for the close icon. Its negative margins stretch it beyond its
            // 60-unit square, 30 of them to the left.
            var closeArea = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(-30, -20, -20, -20)
            };

            // Close taps run lblBackTapped, the same handler as the marketing back arrow.
            var closeTapGesture = new TapGestureRecognizer();
            closeTapGesture.Tapped += (s, e) => { lblBackTapped(s, e); };
            closeArea.GestureRecognizers.Add(closeTapGesture);

            // The close image is given by a literal file name, not by an enum description like the
            // other images.
            var closeIcon = new Image
            {
                Source = "hh_popup_exit.png",
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The icon shares the close recognizer with the tap area.
            closeIcon.GestureRecognizers.Add(closeTapGesture);

            // Right column of the first row.
            topRow.Children.Add(closeIcon, 2, 0);
            // Same layering as the marketing header: the close area over the icon enlarges the tap
            // target.
            topRow.Children.Add(closeArea, 2, 0);

            // Logo requested at 250 by 250 before conversion, centred in the middle column of row
            // 1.
            var logo = new Image
            {
                Source = Extensions.DescriptionAttribute(UniversalImages.Logo),
                HeightRequest = UIHelper.ConvertPxToDip(250),
                WidthRequest = UIHelper.ConvertPxToDip(250),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // The logo is in row 1, column 1.
            topRow.Children.Add(logo, 1, 1);

            // Stored in a field. It shows a fixed pink heading under the logo.
            lblHeading = new CustomLabelMedium
            {
                FontSize = UIHelper.FontSizeScaleConverter(17),
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Subscribe to EvsaRix",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 10)
            };

            // Heading in the last header row.
            topRow.Children.Add(lblHeading, 1, 2);

            // Appended before ConstructBody adds the plan sections.
            MainContainer.Children.Add(topRow);
        }

        /// <summary>
        /// Appends the plan-layout body in order: an optional feature carousel, the switch-plan
        /// link with its billing caption, the toggle with per-period prices, and a footer with
        /// price line, subscribe button, restore link and billing text. It also wires the subscribe
        /// and restore taps.
        /// </summary>
        private void ConstructBody()
        {
            // Feature cards appear only for unsubscribed users or on the director view. A
            // subscribed member sees just the plan options, with the button reading "Upgrade".
            if (!subscribed || viewDirectorSubsciptionOptions)
            {
                // Same one-row 10:80:10 layout as the marketing carousel grid.
                var bodyGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Transparent
                };

                bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

                // Shorter than the marketing carousel: 300 for directors and 400 for members.
                cardsView = new PanCardView.CarouselView
                {
                    HeightRequest = viewDirectorSubsciptionOptions ? 300 : 400,
                    IsCyclical = true,
                    IsAutoNavigatingAnimationEnabled = true,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // The same indicator colours as the marketing carousel: white for the current
                // card, grey for the rest.
                var selectedIndicatorStyle = new Style(typeof(Frame));
                selectedIndicatorStyle.Setters.Add(new Setter
                {
                    Property = BackgroundColorProperty,
                    Value = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.White))
                });

                var unselectedIndicatorStyle = new Style(typeof(Frame));
                unselectedIndicatorStyle.Setters.Add(new Setter
                {
                    Property = BackgroundColorProperty,
                    Value = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.Grayed))
                });

                // Indicator dots added as a carousel child.
                cardsView.Children.Add(new PanCardView.Controls.IndicatorsControl
                {
                    HeightRequest = UIHelper.ConvertPxToDip(20),
                    SelectedIndicatorStyle = selectedIndicatorStyle,
                    UnselectedIndicatorStyle = unselectedIndicatorStyle
                });

                // New collection for this layout's cards.
                itemSource = new ObservableCollection<View>();

                // Director view: two titled cards. Member view: three. The count sets where the
                // timer wraps.
                if (viewDirectorSubsciptionOptions)
                {
                    itemSource.Add(buildCardHeader("Director Level Subscription", "Access the EvsaRix web portal to add music and manage EvsaRix members", Extensions.DescriptionAttribute(SubscriptionImages.Member4)));
                    itemSource.Add(buildCardHeader("Director Level Subscription", "Share songbooks with other EvsaRix subscribers to rehearse from home", Extensions.DescriptionAttribute(SubscriptionImages.Member5)));
                }
                else
                {
                    itemSource.Add(buildCardHeader("Member Level Subscription", "Join a director’s songbook of music to practice, or create your own.", Extensions.DescriptionAttribute(SubscriptionImages.Member1)));
                    itemSource.Add(buildCardHeader("Member Level Subscription", "Add songs by uploading files or taking photos of your sheet music", Extensions.DescriptionAttribute(SubscriptionImages.Member2)));
                    itemSource.Add(buildCardHeader("Member Level Subscription", "Get real-time feedback on your pitch, rhythm and timing", Extensions.DescriptionAttribute(SubscriptionImages.Member3)));
                }

                // Assigned after the collection is filled.
                cardsView.ItemsSource = itemSource;

                bodyGrid.Children.Add(cardsView, 1, 0);

                // Appended below the header.
                MainContainer.Children.Add(bodyGrid);
            }

            // RowSpacing is a literal 6 here, not a converted value.
            var optionsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 6,
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.Transparent
            };

            // With the switch link shown the grid has two rows, 120 and then 90 before conversion.
            // Without it there is only the 90 row.
            if (!hideSubscriptionSwitchLink)
            {
                optionsGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(120) });
            }
            // This row holds the "Billing Option:" caption.
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            // Same 1:8:1 split as the marketing bottom grid.
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Horizontal row wrapping the "Billing Option:" caption.
            var billingOptionRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            // Static caption above the toggle.
            var billingOptionLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                VerticalOptions = LayoutOptions.Start,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                Text = "Billing Option:"
            };

            // Centres the caption in the row.
            var billingOptionStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            billingOptionLabel,
                        }
            };

            // Borderless transparent frame around the caption.
            var billingOptionHolder = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = billingOptionStack
            };

            // The caption frame becomes the billing row's only child.
            billingOptionRow.Children.Add(billingOptionHolder);

            // Two rows, one per period. They are placed under the toggle in columns 1 and 2 of the
            // pricing grid.
            var monthlyPriceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            var annualPriceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            // For example, a monthly price of "$4.99" shows "$4.99/MONTH". On the parameterless
            // path the price is null and the label reads "/MONTH".
            var monthlyPriceLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                Text = (viewDirectorSubsciptionOptions ? localPricingMonthlyDirector : localPricingMonthly) + "/MONTH"
            };

            // Centres the monthly price label.
            var monthlyPriceStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            monthlyPriceLabel,
                        }
            };

            // Borderless frame around the monthly price.
            var monthlyPriceHolder = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = monthlyPriceStack
            };

            // Built the same way as the monthly label, with the annual price and a "/YEAR" suffix.
            var annualPriceLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                VerticalOptions = LayoutOptions.Center,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = (viewDirectorSubsciptionOptions ? localPricingAnnuallyDirector : localPricingAnnually) + "/YEAR"
            };

            // Centres the annual price label.
            var annualPriceStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            annualPriceLabel,
                        }
            };

            // Borderless frame around the annual price.
            var annualPriceHolder = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = annualPriceStack
            };

            // Each period row gets its own price frame.
            monthlyPriceRow.Children.Add(monthlyPriceHolder);
            annualPriceRow.Children.Add(annualPriceHolder);

            // Transparent overlay for the switch-plan link, extended 20 units below the link by
            // its negative margin.
            var directorTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, -20)
            };

            // Switch-plan taps go to DirectorTapped, as in the marketing layout.
            var directorTapGesture = new TapGestureRecognizer();
            directorTapGesture.Tapped += (s, e) => { DirectorTapped(s, e); };
            directorTapArea.GestureRecognizers.Add(directorTapGesture);

            // Overwrites the same field as the marketing builder. Only one of the two builders
            // runs per page.
            slInterestsButton = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Same size and style as the marketing link frame.
            btnInterestsFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(120),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false
            };

            // The caption names the plan set not being shown.
            var interestsText = new FormattedString();
            if (viewDirectorSubsciptionOptions)
            {
                interestsText.Spans.Add(new Span { Text = "Interested in becoming a Basic Member?", TextDecorations = TextDecorations.Underline, FontSize = UIHelper.FontSizeScaleConverter(17) });
            }
            else
            {
                interestsText.Spans.Add(new Span { Text = "Interested in becoming a Director?", TextDecorations = TextDecorations.Underline, FontSize = UIHelper.FontSizeScaleConverter(17) });
            }

            // Centred, with no extra margin, unlike the marketing version of this caption.
            btnInterestsText = new CustomLabelMedium
            {
                FormattedText = interestsText,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.DarkPurple)),
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Caption into the stack, then the stack into the frame.
            slInterestsButton.Children.Add(btnInterestsText);
            btnInterestsFrame.Content = slInterestsButton;

            // Without the switch link the grid has one row, so the billing row moves up to row 0.
            if (!hideSubscriptionSwitchLink)
            {
                // Frame first, then the tap area on top in the same cell, then the billing caption
                // in row 1.
                optionsGrid.Children.Add(btnInterestsFrame, 1, 0);
                optionsGrid.Children.Add(directorTapArea, 1, 0);
                optionsGrid.Children.Add(billingOptionRow, 1, 1);
            }
            else
            {
                // With no link, only the billing caption is placed, in row 0.
                optionsGrid.Children.Add(billingOptionRow, 1, 0);
            }

            // Appended after the carousel, or directly after the header when no carousel was
            // built.
            MainContainer.Children.Add(optionsGrid);

            // Toggle grid. Row 0 holds the toggle, row 2 the prices. The columns split
            // 10:40:40:10, so each period gets one of the two middle columns.
            var pricingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Rows of 90 for the toggle, 30 for a gap, auto for the prices and 60 for a trailing
            // space.
            pricingGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            pricingGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            pricingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pricingGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });

            // The two middle columns are of equal width, so each tap area covers half the toggle.
            pricingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            pricingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            pricingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            pricingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The shadowed pill, placed in column 1 only. It carries the selected period's
            // caption, starting with MONTHLY.
            PricingFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = viewDirectorSubsciptionOptions ? Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.DarkPurple)) : Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.White)),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(280),
                CornerRadius = (float)UIHelper.ConvertPxToDip(45),
                VerticalOptions = LayoutOptions.Start,
                HasShadow = true
            };

            // White caption inside the pill. The toggle taps swap its text between the monthly and
            // annual labels.
            pricingText = new CustomLabelMedium
            {
                Text = labelMonthly,
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Grey caption on the underlay, right-aligned with a 15-unit right margin, so it sits
            // over the annual half at start.
            pricingText2 = new CustomLabelMedium
            {
                Text = labelAnnually,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.Grayed)),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 15, 0)
            };

            // The pill's content is the white caption.
            PricingFrame.Content = pricingText;

            // Underlay spanning both middle columns, in the highlight colour and without shadow.
            var pricingFrame2 = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.PowerPinkishHighlight)),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(280),
                CornerRadius = (float)UIHelper.ConvertPxToDip(45),
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false
            };

            // The underlay's content is the grey caption.
            pricingFrame2.Content = pricingText2;

            // Transparent boxes of the same size as the pill. They receive the taps for each half.
            var monthlyTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(280)
            };

            // Tap area for the annual half.
            var annualTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(280)
            };

            // Selects the annual product.
            var annualTapGesture = new TapGestureRecognizer();
            annualTapGesture.Tapped += (s, e) =>
            {
                try
                {
                    // The try covers only the scheduling call. The lambda runs later on the main
                    // thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Slides the highlighted pill right by the difference between the full
                        // track width and its own width. For example, a 560-wide track and a
                        // 280-wide pill give a move of 280, which lands it over the annual half.
                        // This depends on layout widths being measured at tap time.
                        PricingFrame.TranslateTo(pricingFrame2.Width - PricingFrame.Width, 0, 500);
                        // The grey caption moves to the left edge with a 20-unit left margin, over
                        // the monthly half.
                        pricingText2.HorizontalOptions = LayoutOptions.Start;
                        pricingText2.HorizontalTextAlignment = TextAlignment.Start;
                        // The grey colour is reassigned to the value it already had.
                        pricingText2.TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.Grayed));
                        pricingText2.Margin = new Thickness(20, 0, 0, 0);
                        // The pill itself now carries "ANNUALLY" and the grey underlay text shows
                        // "MONTHLY" on the left, so the two labels swap texts and alignment
                        // instead of moving.
                        pricingText2.Text = labelMonthly;
                        pricingText.Text = labelAnnually;

                        // The purchase reads this field, so the product bought follows the last
                        // tapped period.
                        productId = viewDirectorSubsciptionOptions ? Extensions.ExtendedDescriptionAttribute(Subscription.AnnuallyDirector) : Extensions.ExtendedDescriptionAttribute(Subscription.Annually);
                    });
                }
                catch (Exception er)
                {
                    // Reports any exception thrown while scheduling the update.
                    Crashes.TrackError(er);
                }
            };

            // Selects the monthly product. It mirrors the annual handler in reverse.
            var monthlyTapGesture = new TapGestureRecognizer();
            monthlyTapGesture.Tapped += (s, e) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Returns the pill to its layout position over the monthly half and
                        // restores the underlay to show "ANNUALLY" on the right.
                        PricingFrame.TranslateTo(0, 0, 500);
                        // Restores the underlay caption's start-up alignment, colour, margin and
                        // text.
                        pricingText2.HorizontalOptions = LayoutOptions.End;
                        pricingText2.HorizontalTextAlignment = TextAlignment.End;
                        pricingText2.TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.Grayed));
                        pricingText2.Margin = new Thickness(0, 0, 15, 0);
                        pricingText2.Text = labelAnnually;
                        // The pill shows MONTHLY again.
                        pricingText.Text = labelMonthly;

                        // Sets the same id the constructors chose at start, the director variant
                        // when that view is active.
                        productId = viewDirectorSubsciptionOptions ? Extensions.ExtendedDescriptionAttribute(Subscription.MonthlyDirector) : Extensions.ExtendedDescriptionAttribute(Subscription.Monthly);
                    });
                }
                catch (Exception er)
                {
                    Crashes.TrackError(er);
                }
            };

            // Each recognizer sits on the transparent box over its own half.
            monthlyTapArea.GestureRecognizers.Add(monthlyTapGesture);
            annualTapArea.GestureRecognizers.Add(annualTapGesture);

            // The underlay spans both middle columns. The pill and the two transparent tap areas
            // are added after it so they sit above it, and each tap area covers one half.
            pricingGrid.Children.Add(pricingFrame2, 1, 3, 0, 1);
            pricingGrid.Children.Add(PricingFrame, 1, 0);
            pricingGrid.Children.Add(monthlyTapArea, 1, 0);
            pricingGrid.Children.Add(annualTapArea, 2, 0);
            // Each price row sits in row 2 under its toggle half, spanning one column.
            pricingGrid.Children.Add(monthlyPriceRow, 1, 2, 2, 3);
            pricingGrid.Children.Add(annualPriceRow, 2, 3, 2, 3);

            // Appended after the options grid.
            MainContainer.Children.Add(pricingGrid);

            // Footer grid anchored toward the bottom, with eleven rows in the middle column. Rows
            // 0, 2, 4, 6, 8 and 9 hold content, and the others are spacers.
            var bottomRow = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            // Row 0 is auto-sized for the price line.
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(1) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bottomRow.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            // The usual 10:80:10 column split.
            bottomRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            bottomRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            bottomRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // The same price sentence as the marketing layout, using director or member prices.
            var infoLabel = new FormattedString();

            if (viewDirectorSubsciptionOptions)
            {
                infoLabel.Spans.Add(new Span { Text = $"Start with a 7-day free trial, " + Environment.NewLine + $"then pay {localPricingMonthlyDirector} per month or {localPricingAnnuallyDirector} per year.", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(17) });
            }
            else
            {
                infoLabel.Spans.Add(new Span { Text = $"Start with a 7-day free trial, " + Environment.NewLine + $"then pay {localPricingMonthly} per month or {localPricingAnnually} per year.", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(17) });
            }

            // The span sets its own 17-point bold size over the label's 13.
            var formattedLabel = new CustomLabelMedium
            {
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                VerticalOptions = LayoutOptions.Start,
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = infoLabel
            };

            // Stack wrapper for the price sentence.
            var priceInfoStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            formattedLabel,
                        }
            };

            // Borderless frame around the price sentence.
            var priceInfoHolder = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = priceInfoStack
            };

            // Centred container for the restore link. The restore recognizer is attached to it at
            // the end of this method.
            var restoreSubscriptionLink = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Vertical stack of the link text with its underline below it.
            var restoreSubscriptionLabelStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Plain caption in row 4. It has no recognizer.
            var RestoreSubscriptionLabel = new CustomLabelMedium
            {
                Text = "Already a subscriber?",
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Bold "Restore Subscription" span.
            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span { Text = "Restore Subscription", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(13) });

            // Stored in a field so the restore tap and ResetLinkStyle can recolour it.
            restoreSubText = new CustomLabelMedium
            {
                Text = "",
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FormattedText = formattedText
            };

            // Thin pink line. Its top margin of -8 pulls it up under the link text, where it
            // serves as an underline.
            bViewSubs = new BoxView
            {
                BackgroundColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                HeightRequest = 1,
                Margin = new Thickness(0, -8, 0, 0)
            };

            // The same "Subscription Details:" heading as the marketing layout.
            var subscriptionDetailsText = new FormattedString();
            subscriptionDetailsText.Spans.Add(new Span { Text = "Subscription Details:", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(13) });

            // As in the marketing layout, FormattedText supplies the displayed heading.
            var subscriptionDetailsLabel = new CustomLabelMedium
            {
                Text = "",
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                FontSize = UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = subscriptionDetailsText
            };

            // iOS gets App Store wording. Every other platform gets Google Play wording.
            string billingSettingTxt;
            if (Device.RuntimePlatform == "iOS")
            {
                // Three paragraphs separated by blank lines.
                billingSettingTxt = "After the 7-day free trial, your iTunes account will automatically be charged for the subscription period you select." + Environment.NewLine + Environment.NewLine + "If you cancel your subscription within the 7 - day free trial period, you will not be charged." + Environment.NewLine + Environment.NewLine + "Active subscriptions automatically renew unless canceled at least 24 hours before the end of each payment period. Subscriptions can be managed in the Subscriptions section of your App Store account.";
            }
            else
            {
                billingSettingTxt = "After the 7-day free trial, your Google Play Store account will automatically be charged for the subscription period you select." + Environment.NewLine + Environment.NewLine + "If you cancel your subscription within the 7 - day free trial period, you will not be charged." + Environment.NewLine + Environment.NewLine + "Active subscriptions automatically renew unless canceled at least 24 hours before the end of each payment period. Subscriptions can be managed in the Subscriptions section of your Google Play Store account.";
            }

            // Billing text at 11 points, left-aligned.
            var billingSettingsLabel = new CustomLabelMedium
            {
                Text = billingSettingTxt,
                TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink)),
                FontSize = UIHelper.FontSizeScaleConverter(11),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Stack wrapper for the billing text.
            var billingSettingsLabelsStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            billingSettingsLabel,
                        }
            };

            // Borderless frame around the billing text.
            var billingSettingsLabelsHolder = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent,
                Content = billingSettingsLabelsStack
            };

            // Text above the underline, then the pair into the tappable link container.
            restoreSubscriptionLabelStack.Children.Add(restoreSubText);
            restoreSubscriptionLabelStack.Children.Add(bViewSubs);
            restoreSubscriptionLink.Children.Add(restoreSubscriptionLabelStack);

            // Price sentence at the top of the footer.
            bottomRow.Children.Add(priceInfoHolder, 1, 0);

            // Existing member or director subscribers see "Upgrade", since the same purchase path
            // serves both cases.
            var subscribeButton = Widgets.HHButton(subscribed || CurrentUserDirectorSubscription ? "Upgrade" : "Subscribe", null, 16);
            // The button's caption is fixed here from the flags read in the constructor.
            // OnAppearing refreshes the flags but does not rebuild the button.
            bottomRow.Children.Add(subscribeButton, 1, 2);

            // Row 4 holds the restore caption, and row 6 holds the tappable link.
            bottomRow.Children.Add(RestoreSubscriptionLabel, 1, 4);

            bottomRow.Children.Add(restoreSubscriptionLink, 1, 6);

            // Heading in row 8 and billing text in the auto row 9.
            bottomRow.Children.Add(subscriptionDetailsLabel, 1, 8);

            bottomRow.Children.Add(billingSettingsLabelsHolder, 1, 9);

            // Last grid appended to MainContainer.
            MainContainer.Children.Add(bottomRow);

            // Subscribe tap. It is an async lambda, so exceptions from the awaited purchase reach
            // its own catch.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // One shared guard covers purchase and restore. It blocks a second tap while
                // either is in progress.
                if (isSubscriptionPurchaseRunning || isRestorSubscriptionRunning)
                {
                    // Ignores the tap while a purchase or restore is running.
                    return;
                }
                else
                {
                    try
                    {
                        // Set before any work so a quick second tap is rejected.
                        isSubscriptionPurchaseRunning = true;

                        // A start event for every accepted tap, then one period event.
                        fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.MakePurchaseStarted));

                        // Only the member monthly id counts as monthly here. The director monthly
                        // product is logged under the annual event.
                        if (productId == Extensions.ExtendedDescriptionAttribute(Subscription.Monthly))
                        {
                            fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.MakePurchaseMonthly));
                        }
                        else
                        {
                            fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.MakePurchaseAnnually));
                        }

                        // Disabling and greying the button is queued to the main thread. The
                        // purchase below starts without waiting for it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The button is not re-enabled anywhere in this handler.
                            subscribeButton.IsEnabled = false;
                            subscribeButton.BackgroundColor = Color.Gray;
                        });

                        // Refreshes the subscribed flag before purchasing. MakePurchase does not
                        // read it, but the restore handler does.
                        subscribed = SessionHandler.Use<SessionUser>().IsSubscribed;

                        // isSubscriptionPurchaseRunning is cleared only on an exception or by the
                        // popup callbacks, so a completed purchase leaves the button guarded until
                        // the page is rebuilt.
                        await MakePurchase(productId);
                        
                    }
                    catch (Exception er)
                    {
                        // After a failed purchase the guard is released so the user can try again.
                        isSubscriptionPurchaseRunning = false;
                        Crashes.TrackError(er);
                    }
                }
                
            };

            // Restore tap, synchronous, sharing the purchase guards.
            var restorePurchaseTapGesture = new TapGestureRecognizer();

            restorePurchaseTapGesture.Tapped += (s, e) =>
            {
                // The restore tap is also ignored while a navigation is under way.
                if (isSubscriptionPurchaseRunning || isRestorSubscriptionRunning || isNavigating)
                {
                    return;
                }
                else
                {
                    // Set before the try, so an early exception is still followed by the reset in
                    // the catch.
                    isRestorSubscriptionRunning = true;

                    try
                    {
                        // Highlights the link and its underline. A popup callback later restores
                        // pink through ResetLinkStyle.
                        restoreSubText.TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.PowerPinkishHighlight));
                        bViewSubs.Color = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.PowerPinkishHighlight));

                        // Calls the store only when the user is neither subscribed nor migrated,
                        // or, on iOS, when the special check reports inactive. Otherwise the
                        // session alone decides which popup to show.
                        if (!(subscribed || SessionHandler.SubscriptionSessionHelper.IsMigrated()) || (DeviceInfo.Platform == DevicePlatform.iOS && !SessionHandler.SubscriptionSessionHelper.SpecialIsActive()))
                        {
                            // Store validation and the popup choice run inside the loading screen.
                            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                            {
                                // Wait() blocks inside the loading-screen action until validation
                                // finishes, so the IsMigrated check below sees the result.
                                SubscriptionHandler.ValidateSubscription(Helper.GetPaymentMethod(DeviceInfo.Platform)).Wait();

                                // Validation counts as a restore when the session reports a
                                // migrated subscription afterward.
                                if (SessionHandler.SubscriptionSessionHelper.IsMigrated())
                                {
                                    // Success popup. Its OK answer comes back under the restore
                                    // message key.
                                    var universalPopUpComparison = new UniversalPopUpConstructor
                                    {
                                        Heading = "Subscription Restored",
                                        Body = "Your EvsaRix subscription has been restored.",
                                        Image = Extensions.DescriptionAttribute(UserAccountImages.MusicNoteGreenBG),
                                        ButtonOneText = "OK",
                                        MessagingCenterMethod = Extensions.DescriptionAttribute(PopupMessagingEnums.SuccessfulSubscriptionRestore)
                                    };

                                    // Each subscription removes itself after its first message, so
                                    // a reopened popup does not run the handler twice. Restore and
                                    // already-subscribed use separate message keys.
                                    MessagingCenter.Subscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.SuccessfulSubscriptionRestore), (_msgSender, value) =>
                                    {
                                        RestoreSubscription(value);
                                        //Unsubscribe
                                        MessagingCenter.Unsubscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.SuccessfulSubscriptionRestore));
                                    });
                                    //Launch popup from action
                                    App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopUpComparison);

                                    // The page is removed after the popup is pushed. The popup's
                                    // callback then runs RestoreSubscription on a page that is no
                                    // longer in the stack.
                                    App.CurrentEvsaRix.RemovePageSafe(this);
                                }
                                else
                                {
                                    // Validation found no subscription. The OK answer comes back
                                    // under the already-subscribed key and clears both guards.
                                    var universalPopUpComparison = new UniversalPopUpConstructor
                                    {
                                        Heading = "Subscription Request",
                                        Body = "You do not have an active EvsaRix subscription.",
                                        Image = Extensions.DescriptionAttribute(UserAccountImages.MusicNoteBlueBG),
                                        ButtonOneText = "OK",
                                        MessagingCenterMethod = Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed)
                                    };

                                    // Registered before the popup is pushed, so the answer cannot
                                    // arrive before the handler exists.
                                    MessagingCenter.Subscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed), (_msgSender, value) =>
                                    {
                                        AlreadySubscribed(value);
                                        //Unsubscribe
                                        MessagingCenter.Unsubscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed));
                                    });
                                    //Launch popup from action
                                    App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopUpComparison);
                                }
                            });
                        }
                        else
                        {
                            // Without querying the store, the session's expiry decides between the
                            // expired and already-subscribed messages.
                            if (SessionHandler.SubscriptionSessionHelper.IsExpired())
                            {
                                // Expired subscription. The popup's answer goes through
                                // AlreadySubscribed.
                                var universalPopUpComparison = new UniversalPopUpConstructor
                                {
                                    Heading = "Subscription Request",
                                    Body = "Your previous subscription has already expired.",
                                    Image = Extensions.DescriptionAttribute(UserAccountImages.MusicNoteBlueBG),
                                    ButtonOneText = "OK",
                                    MessagingCenterMethod = Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed)
                                };

                                // One-shot handler, as in the other branches.
                                MessagingCenter.Subscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed), (_msgSender, value) =>
                                {
                                    AlreadySubscribed(value);
                                    //Unsubscribe
                                    MessagingCenter.Unsubscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed));
                                });
                                //Launch popup from action
                                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopUpComparison);
                            }
                            else
                            {
                                // Active subscription. Same popup shape and callback as the
                                // expired case, with different body text.
                                var universalPopUpComparison = new UniversalPopUpConstructor
                                {
                                    Heading = "Subscription Request",
                                    Body = "You are already subscribed to EvsaRix.",
                                    Image = Extensions.DescriptionAttribute(UserAccountImages.MusicNoteBlueBG),
                                    ButtonOneText = "OK",
                                    MessagingCenterMethod = Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed)
                                };

                                // One-shot handler for the already-subscribed answer.
                                MessagingCenter.Subscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed), (_msgSender, value) =>
                                {
                                    AlreadySubscribed(value);
                                    //Unsubscribe
                                    MessagingCenter.Unsubscribe<UniversalPopup, string>(this, Extensions.DescriptionAttribute(PopupMessagingEnums.AlreadySubscribed));
                                });
                                //Launch popup from action
                                App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopUpComparison);
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        // Reports failures from the checks, the subscription registrations or the
                        // loading-screen call.
                        Crashes.TrackError(er);

                        // On the success paths the restore guard is cleared only by the popup
                        // callbacks, RestoreSubscription or AlreadySubscribed, after the user
                        // answers.
                        isRestorSubscriptionRunning = false;
                    }
                }
                
            };

            // Subscribe tap on the button itself.
            subscribeButton.GestureRecognizers.Add(tapGestureRecognizer);
            // The restore recognizer is on the link container only, not on the "Already a
            // subscriber?" caption.
            restoreSubscriptionLink.GestureRecognizers.Add(restorePurchaseTapGesture);
        }

        /// <summary>
        /// Returns the restore link text and underline to pink after the restore highlight. Both
        /// popup callbacks call it.
        /// </summary>
        public void ResetLinkStyle()
        {
            // Both controls are fields set by ConstructBody, so this assumes the plan layout was
            // built.
            restoreSubText.TextColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink));
            bViewSubs.Color = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.BrightPink));
        }

        /// <summary>
        /// Handles the answer from the restore-success popup. The restore guard is cleared for any
        /// answer, but the page pops only on "ButtonOne".
        /// </summary>
        public void RestoreSubscription(string value)
        {
            // The link colour resets whatever the popup returned.
            ResetLinkStyle();

            // "ButtonOne" is the value the universal popup sends back for its single OK button.
            if (value == "ButtonOne")
            {
                // A failure in the pop call is reported and the purchase guard is left as it was.
                try
                {
                    // PopAsync is not awaited, and isSubscriptionPurchaseRunning is set right
                    // after the pop starts.
                    Navigation.PopAsync();
                    // Clears the purchase guard as well, so a purchase is possible if the page is
                    // shown again.
                    isSubscriptionPurchaseRunning = false;
                }
                catch (Exception er)
                {
                    // Reports a failure in the pop call.
                    Crashes.TrackError(er);
                }
            }

            // Runs after the if, so it also clears the guard for answers other than "ButtonOne".
            isRestorSubscriptionRunning = false;
        }

        /// <summary>
        /// Handles the answer from the no-subscription, expired and already-subscribed popups. It
        /// closes the popup on OK and releases both guards.
        /// </summary>
        public void AlreadySubscribed(string value)
        {
            // Resets the link colour before anything else.
            ResetLinkStyle();

            // The popup is closed only on the OK answer.
            if (value == "ButtonOne")
            {
                try
                {
                    // Not awaited, so a failure inside the asynchronous pop is not caught by this
                    // try.
                    Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                }
                catch (Exception er)
                {
                    // Reports exceptions from starting the pop.
                    Crashes.TrackError(er);
                }
            }

            // Both guards are cleared for every answer, unlike RestoreSubscription, which clears
            // the purchase guard only on OK.
            isRestorSubscriptionRunning = false;
            isSubscriptionPurchaseRunning = false;

        }

        /// <summary>
        /// Runs the store purchase for the given id, which hides the field of the same name, then
        /// leaves through the same routing as lblBackTapped. The result is always true.
        /// </summary>
        public async Task<bool> MakePurchase(string productId)
        {
            // Runs outside the try, so a failed store call propagates to the subscribe tap
            // handler, which logs it and clears the purchase flag. Navigation below runs only
            // after this call returns.
            await SubscriptionHandler.CreateSubscription(Helper.GetPaymentMethod(DeviceInfo.Platform), productId);

            try
            {
                // Logged only after CreateSubscription returns without throwing.
                fireAnalyticalEvents.LogEvent(Extensions.DescriptionAttribute(FireBaseAnalyticEvents.MakePurchaseCompleted));

                // Assumes the purchase page sits on top of the stack, so Count - 2 is the page
                // beneath it and Count - 3 the one below that. ElementAtOrDefault returns null
                // when the stack is too shallow, and null fails both type checks, so the songbook
                // branch is taken.
                var page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ElementAtOrDefault(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 2);
                // Reads the stack of the application's main page, not this page's Navigation
                // property.
                var previousPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ElementAtOrDefault(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 3);

                // A songbook page directly under this one, with registration under that, means the
                // user came here straight from sign-up, so they go on to genre selection instead
                // of back to the songbook.
                if (page is SongBookPage && previousPage is Registration)
                {
                    // After a purchase made straight from sign-up, the user goes on to genre
                    // selection.
                    App.CurrentEvsaRix.PushToNavigationSafe<SelectGenre>(null);
                }
                else
                {
                    // After any other purchase, or when the stack is shorter than three pages, the
                    // songbook is pushed.
                    App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                }
            }
            catch (Exception er)
            {
                // Reports a navigation failure after a completed purchase and releases the
                // purchase guard.
                Crashes.TrackError(er);
                // Only this failure path clears the guard inside MakePurchase.
                isSubscriptionPurchaseRunning = false;
            }

            // Always returns true, so callers cannot use the result to tell whether navigation
            // failed.
            return true;
        }

        /// <summary>
        /// Declared async but never awaits, so it runs synchronously to its end. Both builders wire
        /// it to the login row.
        /// </summary>
        async void LoginTapped(object sender, EventArgs e)
        {
            // Returns early when another navigation already holds the guard.
            if (isNavigating)
            {
                return;
            }

            try
            {
                // The guard is set inside the try, immediately before the push.
                isNavigating = true;
                // isNavigating stays set after a successful push and is cleared only when this
                // page appears again.
                App.CurrentEvsaRix.PushToNavigationSafe<LogInPage>(null);
            }
            catch (Exception er)
            {
                // Reports a push failure and releases the guard.
                Crashes.TrackError(er);
                isNavigating = false;
            }

        }




        /// <summary>
        /// Runs each time the page becomes visible. It resets the navigation guard, refreshes the
        /// session flags and background, restarts the carousel timer and, in the view-model plan
        /// flow, inserts a songbook page beneath this page.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base call runs first, then the page state is refreshed.
            base.OnAppearing();

            // Navigation guards are cleared whenever the page shows again, so links work after
            // returning from a pushed page. The subscription flags are re-read because they may
            // have changed while the page was hidden.
            isNavigating = false;
            // Refreshes both cached flags. The restore tap reads subscribed, but the subscribe
            // button caption stays as built.
            subscribed = SessionHandler.Use<SessionUser>().IsSubscribed;
            CurrentUserDirectorSubscription = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;
            // The background colour is set on every appearance, not at construction.
            MainContainer.BackgroundColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.PapayaWhip));

            if (cardsView != null)
            {
                // Each appearance starts a new timer with a fresh generation, which stops any
                // older timer at its next tick.
                StartAutoNavigation();
            }

            // The parameterless constructor leaves viewModel null, so the songbook insertion never
            // happens on that path.
            if (viewModel != null)
            {
                // Marketing pages get no songbook inserted beneath them.
                if (!viewModel.LoadMarketing)
                {
                    // In the non-marketing flow a songbook page is inserted beneath this page each
                    // time it appears, so closing or buying leads back into the app and not to the
                    // previous onboarding step. The cast yields null if the top page is not a
                    // SubscriptionPage.
                    var songBook = new SongBookPage();
                    // Looks at the top of the main page's stack, which is expected to be this
                    // page.
                    var subscriptionPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() as SubscriptionPage;
                    // Each appearance inserts another new songbook page beneath this page.
                    Application.Current.MainPage.Navigation.InsertPageBefore(songBook, subscriptionPage);
                }
            }
        }

        /// <summary>
        /// Stops the carousel while the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Moves the counter past the running timer's generation, so that timer returns false
            // at its next tick and stops.
            autoNavigationGeneration++;
        }

        /// <summary>
        /// Returning true consumes the hardware back press on Android. Leaving this page goes only
        /// through the close or back tap handlers.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //blocks back button should not be abled to be pressed at all.
            //Child views should allow for back navigtion.
            return true;
        }

        /// <summary>
        /// Switches between the member and director plan sets by pushing a new SubscriptionPage
        /// with the inverted flag and removing this one. It is guarded by isNavigating.
        /// </summary>
        private void DirectorTapped(object sender, EventArgs e)
        {
            // Returns early when a navigation is already in progress.
            if (isNavigating)
            {
                return;
            }
            else
            {
                isNavigating = true;
            }

            try
            {
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    // Used only when this page has no view model.
                    RegisterViewModel newViewModel = new RegisterViewModel();
                    // This replaces the fresh instance, so the flag below is set on the view model
                    // this page was built with. That object is passed to the new page, so both
                    // pages share it. On the parameterless constructor viewModel is null, so the
                    // fresh instance is kept.
                    newViewModel = viewModel ?? newViewModel;
                    // Flips between member and director plans. The new page reads the flag in its
                    // constructor and renders the other set of cards and prices.
                    newViewModel.ViewDirectorsSubscriptionOptions = !viewDirectorSubsciptionOptions;
                    // The new page is built with the view-model constructor, so it loads store
                    // prices and uses the view model's LoadMarketing value to pick its layout.
                    App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<SubscriptionPage, RegisterViewModel>(newViewModel);
                    // The new page is pushed before this one is removed, so the stack is never
                    // left without a subscription page while they swap.
                    App.CurrentEvsaRix.RemovePageSafe(this);
                });
            }
            catch (Exception er)
            {
                // Reports a failure of the loading-screen call and releases the guard for another
                // tap.
                Crashes.TrackError(er);
                isNavigating = false;
            }
        }

        /// <summary>
        /// Queries the store for all four product ids at once and returns a map from product id to
        /// localised price string.
        /// </summary>
        private Dictionary<string, string> GetPricing()
        {
            // Asks for all four products regardless of which view is shown, so both plan sets have
            // prices for the switch.
            var products = SubscriptionHandler.GetProducts(new string[] { Extensions.ExtendedDescriptionAttribute(Subscription.Monthly), Extensions.ExtendedDescriptionAttribute(Subscription.MonthlyDirector), Extensions.ExtendedDescriptionAttribute(Subscription.Annually), Extensions.ExtendedDescriptionAttribute(Subscription.AnnuallyDirector) });
            // Blocks on the store query with .Result, so the constructor waits until product
            // details arrive. ToDictionary throws on duplicate product ids, and products the store
            // does not return are simply absent.
            var productsWithPrice = products.Result.ToDictionary(e => e.ProductId, e => e.LocalizedPrice);

            // The dictionary holds only the products the store returned.
            return productsWithPrice;
        }

        /// <summary>
        /// Advances the carousel one card per tick on the main thread. It is restarted by
        /// OnAppearing and stopped by the generation check.
        /// </summary>
        void StartAutoNavigation()
        {
            // Called each time the page appears. The timer stops when the page disappears or a
            // newer timer is started. Director cards advance every 8 seconds, member cards every 6.
            var generation = ++autoNavigationGeneration;
            // Device.StartTimer keeps calling the callback until it returns false.
            Device.StartTimer(TimeSpan.FromSeconds(viewDirectorSubsciptionOptions ? 8 : 6), () =>
            {
                // A newer timer or a disappearance has changed the counter, so this timer ends.
                if (generation != autoNavigationGeneration)
                {
                    // Returning false tells the platform timer not to call this callback again.
                    return false;
                }
                // Changing the selection is queued to the main thread, because the timer callback
                // may run elsewhere.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Wraps to the first card after the last. For example, with 3 member cards the
                    // index runs 0, 1, 2, 0.
                    if (cardsView.SelectedIndex == cardsView.ItemsCount - 1)
                    {
                        // Back to the first card after the last.
                        cardsView.SelectedIndex = 0;
                    }
                    else
                    {
                        // Moves one card forward.
                        cardsView.SelectedIndex ++;
                    }
                });
                // Keeps the timer running for the next tick.
                return true;
            });
        }
        #endregion
    }
}
