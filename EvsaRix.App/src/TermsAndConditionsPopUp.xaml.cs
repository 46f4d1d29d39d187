/*
 * Builds a modal terms-and-conditions popup in code on top of the XAML-defined MainContainer,
 * stacking a close-button bar, a title with the agreement text and three document links, and an
 * Accept button, in that order. The constructor captures the user's email, and InitializeComponent
 * must run before the Construct methods because each of them appends to MainContainer. Accepting
 * marks the session, passes the email to TermsAndConditions, moves to the song book page and
 * closes the popup. Closing instead logs out, clears the session and returns to the walkthrough,
 * while the isRunning flag keeps repeated Accept taps from running the work twice.
 */
#region Namespaces

using System;
using System.Drawing;
using Rg.Plugins.Popup.Animations;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Size = Xamarin.Forms.Size;
using Stream = System.IO.Stream;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;

#endregion

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPopUp : PopupPage
    {
        #region Member Variables

        /// <summary>
        /// Re-entry guard for AcceptTerms. It is set true once accepting starts and cleared on
        /// failure and whenever the popup appears or disappears, so a tap while a previous accept
        /// is in flight returns immediately.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Email captured at construction and passed to TermsAndConditions.AcceptTerms; never null,
        /// since the constructor falls back to an empty string.
        /// </summary>
        private readonly string userEmail;
        #endregion

        #region Properties
        /// <summary>
        /// Static, so the value is shared by every instance of the popup and is reset to false by
        /// each new construction.
        /// </summary>
        public static bool checkedemail { get; set; }
        public static bool checkedagree { get; set; }

        #endregion
       /// <summary>
       /// Order matters: the field and static flags are set first, InitializeComponent creates
       /// MainContainer, padding is applied, and the three Construct calls append their grids top
       /// to bottom.
       /// </summary>
       public TermsAndConditionsPopUp(AcceptTermsViewModel atvm )
        {
            // A null view model and a null or empty Email both yield an empty string. For example,
            // atvm null gives userEmail empty instead of a NullReferenceException.
            userEmail = atvm == null ? "" : string.IsNullOrEmpty(atvm.Email) ? "" : atvm.Email;
            checkedemail = false;
            checkedagree = false;
            InitializeComponent();
            DevicePaddingCheck();
            ConstructNavbar();
            ConstructBody();
            ConstructFooter();
        }

        private void ConstructNavbar()
        {
            // Navigation bar with two fixed-height rows and three star columns in a 1:8:1 ratio.
            // On a 360-unit-wide bar the columns are 36, 288 and 36 units, and the close icon sits
            // in the right-hand 36.
            var navGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            navGrid.RowDefinitions.Add(new RowDefinition {Height = UIHelper.ConvertPxToDip(80)});
            navGrid.RowDefinitions.Add(new RowDefinition {Height = UIHelper.ConvertPxToDip(30)});
            
            navGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            navGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(8, GridUnitType.Star)});
            navGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            // Close icon, aligned to the top-left of the right column's first row.
            var btnCancel = new Image
            {
                Source = UniversalImages.Cancel.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // One recognizer is shared by the icon and the larger transparent hit box below, so a
            // tap on either runs BtnCloseTapped.
            var clickcancelButton = new TapGestureRecognizer();

            clickcancelButton.Tapped += (s, e) => BtnCloseTapped(s,e);

            btnCancel.GestureRecognizers.Add(clickcancelButton);
            // Column 2, row 0: the right-hand column of the 80 px row.
            navGrid.Children.Add(btnCancel, 2, 0);

            // Invisible tap target requested at 150 px with -30 margins on every side, so it
            // reaches well past the 30 px icon and its cell edges, making the close control easier
            // to hit. Because it is added after the icon, it lies above it in the same cell.
            var cancelTap = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(150),
                WidthRequest = UIHelper.ConvertPxToDip(150),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-30, -30, -30, -30),
            };

            cancelTap.GestureRecognizers.Add(clickcancelButton);
            navGrid.Children.Add(cancelTap, 2, 0);

            MainContainer.Children.Add(navGrid);
        }

        private void ConstructBody()
        {
            // Body rows alternate content and spacing: auto title, 90 px gap, auto agreement text,
            // 30 px gap, auto links, 15 px trailing gap. Content goes only in the middle of the
            // 1:8:1 columns.
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            grid.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(15) });
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(8, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});                 

            // Title block. Font sizes here and below come from parsing an enum description with
            // int.Parse, so each description must be an integer string; otherwise a
            // FormatException escapes the constructor.
            var lblTAC = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Content= new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new CustomLabelMedium
                        {
                            Text = "Terms & Conditions",
                            Margin = new Thickness(0, 0, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.Transparent,
                            FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.Title.DescriptionAttribute())),
                            TextColor = Color.FromHex(HarmonyStandards.Header1.DescriptionAttribute())
                         }
                    }
                }
            };

            // Centered frame holding the agreement sentence; it contains only a label.
            var checkBoxTerms = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new CustomLabelMedium
                        {
                            Text = "I have read and agree to the Terms of Use, Privacy Policy and EULA",
                            Margin = new Thickness(0, 0, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.Transparent,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.BodyText.DescriptionAttribute())),
                            TextColor = Color.FromHex(HarmonyStandards.Header1.DescriptionAttribute())
                        }
                    }
                }
            };
            // Each link is an underlined single-span FormattedString in a label inside a Frame.
            // The tap recognizer is attached to the Frame, so a tap anywhere on the frame,
            // including its padding, opens the link.
            var TermsOfUse = new FormattedString();
            TermsOfUse.Spans.Add(new Span {
                Text = "Terms of Use",
                FontFamily = HarmonyFontStandards.HighlightedText.DescriptionAttribute(),
                TextColor = Color.FromHex(HarmonyStandards.Header1.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.LinkText.DescriptionAttribute())),
                TextDecorations = TextDecorations.Underline                
            });

            var lnkTermsOfUse = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new CustomLabelMedium
                        {
                            FormattedText=TermsOfUse,
                            Margin = new Thickness(0, 0, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.Transparent
                        }
                    }
                }
            };

            // Tapping runs OnTermsLinkTapped.
            var clickEvent1 = new TapGestureRecognizer();

            clickEvent1.Tapped += (s, e) => OnTermsLinkTapped(s, e);

            lnkTermsOfUse.GestureRecognizers.Add(clickEvent1);

            var PrivacyPolicy = new FormattedString();
            PrivacyPolicy.Spans.Add(new Span {
                Text = "Privacy Policy",
                FontFamily = HarmonyFontStandards.HighlightedText.DescriptionAttribute(),
                TextColor = Color.FromHex(HarmonyStandards.Header1.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.LinkText.DescriptionAttribute())),
                TextDecorations = TextDecorations.Underline
            });

            var lnkPrivacyPolicy = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new CustomLabelMedium
                        {
                            FormattedText = PrivacyPolicy,
                            Margin = new Thickness(0, 0, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.Transparent,
                        }
                    }
                }
            };

            // Tapping runs OnPolicyLinkTapped.
            var clickEvent2 = new TapGestureRecognizer();

            clickEvent2.Tapped += (s, e) => OnPolicyLinkTapped(s, e);

            lnkPrivacyPolicy.GestureRecognizers.Add(clickEvent2);


            var EULA = new FormattedString();
            EULA.Spans.Add(new Span {
                Text = "EULA",
                FontFamily = HarmonyFontStandards.HighlightedText.DescriptionAttribute(),
                TextColor = Color.FromHex(HarmonyStandards.Header1.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.LinkText.DescriptionAttribute())),
                TextDecorations = TextDecorations.Underline
            });


            var lnkEULA = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new CustomLabelMedium
                        {
                            FormattedText=EULA,
                            Margin = new Thickness(0, 0, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.Transparent
                        }
                    }
                }
            };

            // Tapping runs OnEULALinkTapped.
            var clickEvent3 = new TapGestureRecognizer();

            clickEvent3.Tapped += (s, e) => OnEULALinkTapped(s, e);

            lnkEULA.GestureRecognizers.Add(clickEvent3);

            // Vertical stack (the StackLayout default) that places the three links one under
            // another in body row 4.
            var stacklink=new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    lnkTermsOfUse,
                    lnkPrivacyPolicy,
                    lnkEULA
                }

            };

            // Rows 1, 3 and 5 stay empty and act as spacers between the title, the agreement text
            // and the links.
            grid.Children.Add(lblTAC, 1, 0);            
            grid.Children.Add(checkBoxTerms, 1, 2);
            grid.Children.Add(stacklink, 1, 4);

            MainContainer.Children.Add(grid);
        }

        private void ConstructFooter()
        {
            // Footer grid whose EndAndExpand option lets it take the leftover vertical space in
            // MainContainer and sit at the bottom. It is added before its rows and columns are
            // defined, which works because layout happens later.
            var grid = new Grid
            {
                
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0)
            };

            MainContainer.Children.Add(grid);

            // The star row holds the button, and the fixed 40 px row below it stays empty as
            // bottom spacing. Columns 10:80:10 give the button the middle 80 percent, for example
            // 288 of 360 units.
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            grid.RowDefinitions.Add(new RowDefinition {Height = UIHelper.ConvertPxToDip(40)});            

            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(10, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(80, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(10, GridUnitType.Star)});
         
            var lblAccept = new CustomLabelMedium
            {
                Text = "Accept",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18),                
            };
            var stklblAccept = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    lblAccept
                }                 
            };

            // The Accept button is a rounded, shadowed Frame, requested at 90 by 560 px and
            // aligned to the bottom of its cell.
            var AcceptButton = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.HighlightedLink3.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),       
                WidthRequest = UIHelper.ConvertPxToDip((double)560),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Content = stklblAccept,
                HasShadow = true,
            };            
            
            // The recognizer sits on the Frame, so tapping anywhere on the button, not just its
            // label, runs AcceptTerms.
            var clickAccept = new TapGestureRecognizer();
            clickAccept.Tapped += (s, e) => AcceptTerms(s, e);
            AcceptButton.GestureRecognizers.Add(clickAccept);
            grid.Children.Add(AcceptButton, 1, 0);
        }

        /// <summary>
        /// Opens the Terms of Use page with Xamarin.Essentials Launcher. Exceptions caught here go
        /// to App Center Crashes instead of escaping this async void handler, where they would be
        /// unhandled.
        /// </summary>
        public async void OnTermsLinkTapped(object sender, EventArgs e)
        {
            try
            {
                Launcher.OpenAsync("https://vocaltools.example/terms-of-service/");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same pattern as the terms link, opening the privacy policy page.
        /// </summary>
        public async void OnPolicyLinkTapped(object sender, EventArgs e)
        {
            try
            {
                Launcher.OpenAsync("https://vocalstudio.example/privacy-policy");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same pattern again, opening the end-user license agreement page.
        /// </summary>
        public async void OnEULALinkTapped(object sender, EventArgs e)
        {
            try
            {
                Launcher.OpenAsync("https://vocalstudio.example/end-user-license-agreement/");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }



            #region Events

        /// <summary>
        /// The guard returns early while a previous tap is still being handled. The loading-screen
        /// callback sets the session's TermsAccepted flag, passes the captured email to
        /// TermsAndConditions.AcceptTerms, pushes the song book page and clears GetStarted. After
        /// that, the popup is popped with animation.
        /// </summary>
        private async void AcceptTerms(object sender, EventArgs e)
        {            
            try
            {
                if (isRunning)
                    return;
                isRunning = true;

                // Inside the callback the steps run in sequence. The session flag is set before
                // the email is passed on, and navigation starts only after AcceptTerms returns.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    SessionHandler.Use<SessionUser>().TermsAccepted = true;
                    new TermsAndConditions().AcceptTerms(userEmail);

                    App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>();
                    SessionHandler.Use<SessionUser>().GetStarted = false;
                });
                // isRunning stays true after the pop until OnDisappearing resets it, so taps
                // during the exit animation are ignored.
                await Navigation.PopPopupAsync(true);
            }
            catch (Exception ex)
            {
                // Clearing the guard on failure lets the user tap Accept again. If the failure
                // came before the pop, the popup stays open.
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }

        /// <summary>
        /// Top and bottom margins keep content clear of the system bars: 30 and 20 on iOS, 20 and
        /// 10 on other platforms. Left and right stay 0.
        /// </summary>
        void DevicePaddingCheck()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {             
                    MainContainer.Margin = new Thickness(0, 30, 0, 20);        
            }
            else
                MainContainer.Margin = new Thickness(0, 20, 0, 10);
        }

        /// <summary>
        /// Declining logs out, clears every session entry and shows the walkthrough, in that order,
        /// before the popup closes. If any step throws, the error is reported and the remaining
        /// steps, including closing the popup, are skipped.
        /// </summary>
        private async void BtnCloseTapped(object sender, EventArgs e)
        {
            try
            {
                new Login().LogOut();
                SessionHandler.ClearAll();
                App.CurrentEvsaRix.PushToNavigationSafe<Walkthrough>();
                
                await Navigation.PopPopupAsync(true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Clearing isRunning here re-enables Accept each time the popup is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            UIHelper.ConvertPxToDip(90);
            base.OnAppearing();
            isRunning = false;
        }

        /// <summary>
        /// Also clears isRunning, so a later showing does not inherit a guard left set by a
        /// successful accept.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isRunning = false;
        }

        /// <summary>
        /// Pops the topmost popup from the global PopupNavigation stack, which is this page only if
        /// no other popup was pushed above it.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Fades the content to full opacity once the entrance animation has finished.
        /// </summary>
        protected override void OnAppearingAnimationEnd()
        {
            Content.FadeTo(1);
        }

        /// <summary>
        /// Fades the content out as the exit animation starts.
        /// </summary>
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0);
        }

        /// <summary>
        /// Defers to the popup library's default handling of the hardware back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Defers to the popup library's default handling of taps outside the content.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        #endregion

        #region Business Logic
        /// <summary>
        /// Sets only the session's TermsAccepted flag and pops the top popup. Unlike AcceptTerms,
        /// it does not pass the email on, does not navigate and does not use the isRunning guard.
        /// </summary>
        public async void OnCreate(object sender, EventArgs e)
        {
            SessionHandler.Use<SessionUser>().TermsAccepted = true;

            await PopupNavigation.PopAsync();
        }
        #endregion

    }
}
