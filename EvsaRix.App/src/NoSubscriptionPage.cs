/*
 * Builds, entirely in code, a page for a user with no active subscription. It has a navigation row
 * with a back control and a header, a footer with a Subscribe button and a Restore Subscription
 * link, and a bottom spacer. The constructor adds these sections to MainContainer in that order,
 * so the call order sets their vertical order. A Subscribe tap logs analytics, greys out the
 * button and blocks on MakePurchase, which creates the subscription and removes the page. A
 * Restore tap validates the subscription behind a loading screen and shows one of two popups; the
 * popup's reply comes back through MessagingCenter to a handler that unsubscribes itself.
 */
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Helpers.SessionHandler;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Enums;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.Sound;
using Plugin.InAppBilling;
using EvsaRix.BLL;
using EvsaRix.Models;
using static EvsaRix.App.Subscriptions.Helper;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Communications;
using CocosSharp;
using EvsaRix.App.CustomControls;
using EvsaRix.Common;
using System.Security.Cryptography.X509Certificates;
using EvsaRix.App.Subscriptions;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;
using Subscription = EvsaRix.Models.Enums.Subscription;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoSubscriptionPage : ContentPage
    {
        /// <summary>
        /// Holds the back control in its first row and the header grid in the rows below it.
        /// </summary>
        Grid navBarGrid;
        /// <summary>
        /// Assigned by ConstructHeader, which also returns it to be placed inside navBarGrid.
        /// </summary>
        Grid BodyGrid;
        /// <summary>
        /// Set from the local frame built in ConstructFooter; the Subscribe tap handler captures
        /// that local, which is the same object.
        /// </summary>
        Frame btnFrame;
        CustomLabelMedium btnText;
        /// <summary>
        /// Kept as a field because the restore tap handler tints it blue and ResetLinkStyle turns
        /// it back to black.
        /// </summary>
        CustomLabelMedium restoreSubText;
        /// <summary>
        /// Thin line drawn under the restore link; it is recoloured together with restoreSubText so
        /// the two always match.
        /// </summary>
        BoxView bViewSubs;
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Field initialisers run before the constructor body, so this reads the session state
        /// once, when the page is created, and never refreshes it.
        /// </summary>
        bool subscribed = SubscriptionSessionHelper.IsSubscribed();
        /// <summary>
        /// The product passed to MakePurchase; the Subscribe tap handler also compares against the
        /// same description to choose which analytics event to log.
        /// </summary>
        string productId = Subscription.Monthly.ExtendedDescriptionAttribute();
        /// <summary>
        /// Set by BtnBackTapped to ignore repeated back taps, and cleared again in OnAppearing.
        /// </summary>
        bool isNavigating;
        /// <summary>
        /// One popup description is reused for both restore outcomes; every property is overwritten
        /// before each push.
        /// </summary>
        UniversalPopUpConstructor universalPopup = new UniversalPopUpConstructor();

        public NoSubscriptionPage()
        {
            // Must run first so that MainContainer, which is declared in XAML, exists before
            // padding and children are set on it.
            InitializeComponent();
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();
            // The system bar is hidden because the page draws its own back control in
            // ConstructNavbar.
            NavigationPage.SetHasNavigationBar(this, false);

            // On iOS the content gets 30 units of top padding and 10 at the bottom; other
            // platforms get 10 at the top only.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            }
       
            // Zero spacing lets the navbar, footer and spacer sit flush, with gaps coming only
            // from their own rows and margins.
            MainContainer.Spacing = 0;
            ConstructNavbar();
            ConstructFooter();
            ConstructFooterSpacing();
        }

        /// <summary>
        /// Adds a three-row grid to MainContainer: back control in row 0 (80px), then the header
        /// grid spanning the 60px row and the star row below it.
        /// </summary>
        private void ConstructNavbar()
        {
            navBarGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Columns in a 10/80/10 star ratio give the centre column 80 percent of the width; the
            // header, footer and spacer reuse this ratio so their content lines up.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });



            // Visible back arrow, 30px square, pushed 10 units in from the left edge.
            Image btnTapBack = new Image
            {
                Source = UniversalImages.TappedBackButton.DescriptionAttribute(),
                HeightRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(30),
                WidthRequest = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };

            // Moves the arrow down 20 units on iOS, matching the larger top padding set in the
            // constructor.
            if (Device.RuntimePlatform == "iOS")
            {
                btnTapBack.Margin = new Thickness(10, 20, 0, 0);
            }

            // Transparent 60px box that enlarges the touch target around the small arrow; its
            // negative margins let it reach past the edges of its cell.
            BoxView backTapArea = new BoxView
            {
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };

            // A single recognizer is attached to both the arrow and the box, so a tap on either
            // one runs BtnBackTapped.
            var btnBack = new TapGestureRecognizer();
            btnBack.Tapped += (s, e) =>
            {
                BtnBackTapped(s, e);
            };

            if (Device.RuntimePlatform == "iOS")
            {
                backTapArea.Margin = new Thickness(0, 20, 0, 0);
            }

            

            backTapArea.GestureRecognizers.Add(btnBack);
            btnTapBack.GestureRecognizers.Add(btnBack);

            // Both views share cell (0,0); the box is added second, so it is drawn above the arrow
            // and catches taps over it.
            navBarGrid.Children.Add(btnTapBack, 0, 0);
            navBarGrid.Children.Add(backTapArea, 0, 0);

            Grid header = ConstructHeader();
            // The arguments are left, right, top, bottom with exclusive ends, so the header spans
            // columns 0–2 and rows 1–2.
            navBarGrid.Children.Add(header, 0, 3, 1, 3);



            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Builds an eight-row grid with the image in row 0 (250px) and two labels in the 150px
        /// rows 3 and 7; the other rows are only spacing, and the star rows share what height is
        /// left.
        /// </summary>
        Grid ConstructHeader()
        {
            BodyGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(5) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(150) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(150) });

            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            Image sheetMusicSName = new Image
            {
                Source = SubscriptionImages.NoSubscription.DescriptionAttribute(),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(250),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(250),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Spans all three columns of row 0 so the image centres across the full width, not
            // just the middle column.
            BodyGrid.Children.Add(sheetMusicSName, 0, 3, 0, 1);

            CustomLabelMedium sheetMusicHeadingLabelMediumOne = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "You don't have an active subscription.",
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Column 1, row 3: the first number is the column and the second is the row.
            BodyGrid.Children.Add(sheetMusicHeadingLabelMediumOne, 1, 3);

            CustomLabelMedium sheetMusicHeadingLabelMediumTwo = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                Text = "To access your songbook, you'll need to subscribe. (Psst... We'll be very happy to have you back.)",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, -5),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14)
            };

            // Column 1, row 7, the last 150px row, so the bold message sits below the three star
            // spacer rows.
            BodyGrid.Children.Add(sheetMusicHeadingLabelMediumTwo, 1, 7);

            return BodyGrid;
        }

        /// <summary>
        /// Adds the footer: Subscribe button in row 0, "Already a subscriber?" in row 2 and the
        /// restore link in row 4. It also wires both tap handlers.
        /// </summary>
        void ConstructFooter()
        {
            Grid bodyGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            #region rows

            // Fixed rows hold the 90px button, a 20px gap, the 60px caption, a 1px gap and the
            // 90px link; the 3.15 star row takes the remaining height beneath them.
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = EvsaRix.App.CustomControls.UIHelper.UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(20) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(60) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(1) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.15, GridUnitType.Star) });

            #endregion

            #region columns

            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            #endregion           

            Frame btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.AlertMessagingContent.DescriptionAttribute()),
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = true
            };

            this.btnFrame = btnFrame;

            var btnStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            btnText = new CustomLabelMedium
            {
                Text = "Subscribe",
                TextColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(17),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var linkStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            var verticalSubContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            CustomLabelMedium alSubText = new CustomLabelMedium
            {
                Text = "Already a subscriber?",
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
               
            };

            // The restore link's text comes from this bold span; the label's plain Text is left
            // empty because FormattedText supplies what is shown.
            FormattedString stringValue = new FormattedString();
            stringValue.Spans.Add(new Span { Text = "Restore Subscription", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.UIHelper.FontSizeScaleConverter(13) });

            restoreSubText = new CustomLabelMedium
            {
                Text = "",
                TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                FontSize = UIHelper.UIHelper.FontSizeScaleConverter(13),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FormattedText = stringValue
            };

            // A 1-unit black line whose -8 top margin pulls it up under the link text so it reads
            // as an underline.
            bViewSubs = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute()),
                HeightRequest = 1,
                Margin = new Thickness(0, -8, 0, 0)
            };


            verticalSubContainer.Children.Add(restoreSubText);
            verticalSubContainer.Children.Add(bViewSubs);
            // The link and its underline are stacked and then wrapped in linkStack, which receives
            // the restore recognizer, so a tap on either one counts.
            linkStack.Children.Add(verticalSubContainer);


            btnStack.Children.Add(btnText);
            btnFrame.Content = btnStack;

            bodyGrid.Children.Add(btnFrame, 1, 0);
            bodyGrid.Children.Add(alSubText, 1, 2);
            bodyGrid.Children.Add(linkStack, 1, 4);

            var btnTap = new TapGestureRecognizer();
            // Logs a general subscribe event, then one of two product-specific events, and then
            // starts the purchase.
            btnTap.Tapped += (s, e) =>
            {
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.SubSubscribe.DescriptionAttribute());

                // productId is initialised to this same monthly description, so the first branch
                // is taken unless the field is changed.
                if (productId == Subscription.Monthly.ExtendedDescriptionAttribute())
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.SubWUMB.DescriptionAttribute());
                }
                else
                {
                    fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.SubWUSB.DescriptionAttribute());
                }

                // Disabling and greying the frame keeps repeat taps from starting a second
                // purchase while this one runs.
                btnFrame.IsEnabled = false;
                btnFrame.BackgroundColor = Color.Gray;
                var isSubbedCheck = SessionHandler.Use<EvsaRix.Models.Session.SessionUser>().IsSubscribed;
                // Wait blocks the tap handler until MakePurchase finishes; MakePurchase catches
                // its own exceptions, so no failure from inside it reaches here.
                MakePurchase(productId).Wait();
            };

            var restoreSub = new TapGestureRecognizer();
            restoreSub.Tapped += (s, e) =>
            {
                try
                {
                    // The blue tint shows the request is in progress; ResetLinkStyle turns it back
                    // to black when the not-found popup replies or RestoreSubscription runs.
                    restoreSubText.TextColor = Color.FromHex(HarmonyStandards.Blue.DescriptionAttribute());
                    bViewSubs.Color = Color.FromHex(HarmonyStandards.Blue.DescriptionAttribute());

                    //check to see if the user still has an actual sub in the backend.
                    //if they do, we will update the session
                    var checkedSub = subscribed;

                    // Validation runs inside the loading-screen wrapper and is waited on
                    // synchronously, so the session is updated before IsSubscribed is read on the
                    // next line.
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() => 
                    {

                        SubscriptionHandler.ValidateSubscription(GetPaymentMethod(DeviceInfo.Platform)).Wait();
                        // The outcome comes from the session as it stands after validation, not
                        // from the subscribed field that was captured when the page was built.
                        var CheckedResult = SubscriptionSessionHelper.IsSubscribed();

                        if (CheckedResult == true)
                        {
                            universalPopup.Heading = "Subscription Restored";
                            universalPopup.Body = "Your EvsaRix subscription has been restored.";
                            universalPopup.Image = UserAccountImages.SuccessIcon.DescriptionAttribute();
                            universalPopup.ButtonOneText = "OK";
                            universalPopup.MessagingCenterMethod = PopupMessagingEnums.SubscriptionRestored.DescriptionAttribute();

                            // The reply handler is registered before the popup is pushed so no
                            // reply is missed, and it unsubscribes after the first message so
                            // repeated restores do not stack handlers.
                            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.SubscriptionRestored.DescriptionAttribute(), (_msgSender, value) =>
                            {
                                RestoreSubscription(value);
                                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.SubscriptionRestored.DescriptionAttribute());
                            });

                            App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopup);

                            // The page is removed right after the popup is pushed; the registered
                            // handler still holds this instance and calls RestoreSubscription on
                            // it when the popup replies.
                            App.CurrentEvsaRix.RemovePageSafe(this);

                        }
                        else
                        {
                            universalPopup.Heading = "Subscription Request";
                            universalPopup.Body = "You do not have an active EvsaRix subscription.";
                            universalPopup.Image = UserAccountImages.SuccessIcon.DescriptionAttribute();
                            universalPopup.ButtonOneText = "OK";
                            universalPopup.MessagingCenterMethod = PopupMessagingEnums.SubscriptionNotFound.DescriptionAttribute();

                            // On the not-found path the page stays open, and the popup's reply
                            // only returns the link to its black style.
                            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.SubscriptionNotFound.DescriptionAttribute(), (_msgSender, value) =>
                            {
                                this.ResetLinkStyle();
                                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.SubscriptionNotFound.DescriptionAttribute());
                            });

                            App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopup);

                        }
                    
                    });
                   

                }
                catch (Exception ex)
                {
                    // Any exception raised in the tap handler is reported to App Center instead of
                    // propagating out of the gesture event.
                    Crashes.TrackError(ex);
                }

            };


            btnFrame.GestureRecognizers.Add(btnTap);

            linkStack.GestureRecognizers.Add(restoreSub);


            MainContainer.Children.Add(bodyGrid);

        }

        /// <summary>
        /// Creates the subscription for the device platform's payment method and the given product,
        /// then removes this page. If any step throws, the error is reported and the page stays. It
        /// returns true in both cases, so the result does not show whether the purchase succeeded.
        /// </summary>
        public async Task<bool> MakePurchase(string productId)
        {
            try
            {
                var email = SessionHandler.Use<EvsaRix.Models.Session.SessionUser>().Email;

                //Create SUbscription
                await SubscriptionHandler.CreateSubscription(GetPaymentMethod(DeviceInfo.Platform), productId);

                // Reached only if CreateSubscription completes without throwing.
                App.CurrentEvsaRix.RemovePageSafe(this);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return true;

        }

        /// <summary>
        /// Adds a fixed 10px grid at the bottom of MainContainer with the same 10/80/10 columns,
        /// leaving a gap below the footer.
        /// </summary>
        void ConstructFooterSpacing()
        {
            Grid bodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(10)
            };

            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.UIHelper.ConvertPxToDip(10) });

            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            MainContainer.Children.Add(bodyGrid);
        }

        /// <summary>
        /// The first tap sets isNavigating and removes the page; later taps return early until
        /// OnAppearing clears the flag.
        /// </summary>
        public void BtnBackTapped(object sender, EventArgs e)
        {
            if (isNavigating == true) { return; };
            isNavigating = true;

            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        /// <summary>
        /// Called with the popup's reply value; only "ButtonOne" also pops the top page of this
        /// page's navigation stack, while every reply resets the link style.
        /// </summary>
        public void RestoreSubscription(string value)
        {
            this.ResetLinkStyle();

            if (value == "ButtonOne")
            {
                try
                {
                    Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

            }
        }

        /// <summary>
        /// Clears the back-tap guard each time the page is shown, so the back control works again
        /// when the user returns to this page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.isNavigating = false;
        }

        /// <summary>
        /// Turns the restore link and its underline back to black, undoing the blue tint from the
        /// restore tap.
        /// </summary>
        public void ResetLinkStyle()
        {
            restoreSubText.TextColor = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute());
            bViewSubs.Color = Color.FromHex(HarmonyStandards.Black.DescriptionAttribute());
        }

    }
}
