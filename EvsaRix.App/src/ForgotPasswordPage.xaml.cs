/*
 * Builds a forgot-password screen in code and sends a password reset request for the typed email
 * or username. The constructor fills the XAML-defined MainContainer with a navbar grid, and then a
 * footer grid. The navbar holds the back arrow and a body grid with the graphic, heading, label
 * and email box. The footer holds the Request and Cancel buttons and a log-in link. Request stores
 * the text box value, calls ForgotPassword.ResetPassword and shows a success or error popup; the
 * success popup's reply comes back through MessagingCenter to ForgotPasswordResetCall. Back,
 * Cancel and the log-in link each call RemovePageSafe on this page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.Models.Enums;
using System.ComponentModel;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so the focus handlers can swap its image while the text box is focused.
        /// </summary>
        private Image img_forgot_email;
        /// <summary>
        /// Read by OnRequestTapped when Request is tapped; its focus events drive the icon swap.
        /// </summary>
        private CustomTextBox edtEmail;
        private Grid navBarGrid;
        /// <summary>
        /// Built by ConstructHeader and nested inside navBarGrid rather than added to MainContainer
        /// directly.
        /// </summary>
        private Grid BodyGrid;
        private Frame emailFrame;
        /// <summary>
        /// Set when the log-in link starts removing the page and cleared by OnAppearing or by a
        /// failed attempt, so taps in between return early; only LoginTapped reads it.
        /// </summary>
        private bool isNavigating;
        /// <summary>
        /// Holds the last non-empty text box value passed to SetEmail; stays null until then, and
        /// getEmail turns null into an empty string.
        /// </summary>
        private string email { get; set; } = null;
        public ForgotPasswordPage()
        {
            // Has to run first, since it creates MainContainer from the XAML and every later step
            // adds to it or pads it.
            InitializeComponent();
            // Hides the platform navigation bar; the page draws its own back arrow in
            // ConstructNavbar instead.
            NavigationPage.SetHasNavigationBar(this, false);
            // Removes the gap MainContainer would otherwise put between the navbar and the footer
            // added next.
            MainContainer.Spacing = 0;
            // Order matters: the navbar is added to MainContainer before the footer, so it sits
            // above it in the stack.
            ConstructNavbar();
            ConstructFooter();
            DevicePaddingCheck();
        }

        private void ConstructNavbar()
        {
            // Rows are 80px for the back arrow, 60px, then a star row; columns 10/80/10 star give
            // the middle 80% of the width, e.g. 36/288/36 on a 360-wide screen.
            navBarGrid = new Grid() {Margin = new Thickness(0,10,0,0),
                                           RowSpacing = 0,
                                           HorizontalOptions = LayoutOptions.FillAndExpand,
                                           VerticalOptions = LayoutOptions.StartAndExpand
                                            };

            navBarGrid.BackgroundColor = Color.Transparent;
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Transparent box whose negative margins stretch past its 60px size, giving the small
            // arrow a larger tap area through the shared backTap recognizer.
            BoxView backArrowClickBox = new BoxView { HeightRequest = UIHelper.ConvertPxToDip(60), WidthRequest = UIHelper.ConvertPxToDip(60),
                                            Margin = new Thickness(0, -40, -40, -40),BackgroundColor = Color.Transparent};
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => BtnBackTapped(s, e);
            backArrowClickBox.GestureRecognizers.Add(backTap);

            Image NavBackArrow = new Image { Source = UniversalImages.BackArrow.DescriptionAttribute(), HeightRequest = UIHelper.ConvertPxToDip(30), WidthRequest = UIHelper.ConvertPxToDip(30), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.Transparent,
                                        Margin = new Thickness(10,0,0,0)};
            // On iOS the arrow is pushed down 20 more units.
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavBackArrow.Margin = new Thickness(10, 20, 0, 0);
            }

            NavBackArrow.GestureRecognizers.Add(backTap);

            // Both views go in cell (0,0); the image is added second so it draws over the
            // transparent box, and both carry the same backTap recognizer.
            navBarGrid.Children.Add(backArrowClickBox, 0, 0);
            navBarGrid.Children.Add(NavBackArrow, 0, 0);

            var header = ConstructHeader();
            // Spans columns 0 to 2 and rows 1 to 2 (end indexes are exclusive), so the body fills
            // the full width below the 80px arrow row.
            navBarGrid.Children.Add(header, 0, 3, 1, 3);

            MainContainer.Children.Add(navBarGrid);
        }
        Grid ConstructHeader()
        {
            BodyGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            BodyGrid.BackgroundColor = Color.Transparent;

            // Ten rows: row 0 (250px) for the graphic, row 3 (70px) for the heading, row 7 (80px)
            // for the field label and row 8 (90px) for the email frame; the other rows only add
            // spacing. Adding or reordering rows shifts every Children.Add index below.
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(250) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(5) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(70) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            Image titleBoxGraphic = new Image { Source = "hh_walkthrough_welcome.png", WidthRequest = UIHelper.ConvertPxToDip(250), HeightRequest = UIHelper.ConvertPxToDip(250),
                                                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand};

            // Spans all three columns of row 0 so the graphic centres across the full width.
            BodyGrid.Children.Add(titleBoxGraphic, 0, 3, 0, 1);

            var headerLabel = new CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Forgot Password",
                TextColor = Color.FromHex(HarmonyStandards.BluePen.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Heading goes in the middle column of the 70px row 3.
            BodyGrid.Children.Add(headerLabel, 1, 3);


            var emailLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand};
            emailLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The 64.33 : 10.33 star split gives the text box about 86% (64.33 / 74.66) of the
            // frame's inner width and the icon the remaining 14%.
            emailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            emailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

            var emailInnerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // Its 90px height request matches the 90px row 8 it is placed in.
            emailFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                BorderColor = Color.FromHex(HarmonyStandards.LightGreyPen.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            edtEmail = new CustomTextBox
            {
                WidthRequest = UIHelper.ConvertPxToDip(400),
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.LightGreyPen.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.LightGreyPen.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                Keyboard = Keyboard.Email
            };
            // Focus and unfocus swap the icon between its pressed and default images.
            edtEmail.Focused += (s, e) => EmailInputFocus(s, e);
            edtEmail.Unfocused += (s, e) => EmailInputUnFocused(s, e);


            img_forgot_email = new Image
            {
                Source = TextBoxIcons.Email_Default.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };


            var emailTxt = new CustomLabelMedium()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.BluePen.DescriptionAttribute()),
                Text = "Email Address or Username",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Text box in column 0, icon in column 1 of the single-row layout.
            emailLayout.Children.Add(edtEmail, 0, 0);
            emailLayout.Children.Add(img_forgot_email, 1, 0);

            emailFrame.Content = emailLayout;

            // Label and frame share the middle column, in rows 7 and 8, so the label sits directly
            // above the input.
            BodyGrid.Children.Add(emailTxt, 1, 7);
            BodyGrid.Children.Add(emailFrame, 1, 8);

            return BodyGrid;
        }

        void ConstructFooter()
        {
            // EndAndExpand lets the footer take the remaining space in MainContainer and sit
            // toward its bottom.
            var footer = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            footer.BackgroundColor = Color.Transparent;
            // Seven fixed rows: 20px spacer, 90px Request (row 1), 30px gap, 90px Cancel (row 3),
            // 20px spacer, 80px log-in row (row 5) and a 40px bottom margin.
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });

            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //REQUEST Button
            var reqFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.ButtonGreen.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
            };

            //CANCEL Button
            var cancelFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.DarkGreyBtn.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            // Each button gets its own recognizer on the Frame, so a tap anywhere on the frame,
            // including its label, triggers it.
            var reqTapped = new TapGestureRecognizer();
            reqTapped.Tapped += (s, e) => OnRequestTapped(s, e);
            var cancelTapped = new TapGestureRecognizer();
            cancelTapped.Tapped += (s, e) => OnCancelTapped(s, e);
            reqFrame.GestureRecognizers.Add(reqTapped);
            cancelFrame.GestureRecognizers.Add(cancelTapped);

            var sl4 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var sl5 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var reqText = new CustomLabelMedium { Text = "Request", TextColor = Color.White, FontSize = UIHelper.FontSizeScaleConverter(18) };
            var cancelText = new CustomLabelMedium { Text = "Cancel", TextColor = Color.White, FontSize = UIHelper.FontSizeScaleConverter(18) };

            sl4.Children.Add(reqText);
            sl5.Children.Add(cancelText);

            reqFrame.Content = sl4;
            cancelFrame.Content = sl5;

            var signInStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var SL_Left = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };

            var SL_Right = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };

            // The font size comes from a string passed to int.Parse, which needs a whole number
            // string or it throws while the page is being built.
            var haveAccountText = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex(HarmonyStandards.BluePen.DescriptionAttribute()),
                Text = "Already have an account?",
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.SubHeadingFontSize.DescriptionAttribute()))
            };

            var formattedSignInString = new FormattedString();
            formattedSignInString.Spans.Add(new Span
            {
                Text = "LOG IN",
                FontFamily = HarmonyFontStandards.SemiBoldFont.DescriptionAttribute(),
                FontAttributes = FontAttributes.None,
                TextDecorations = TextDecorations.Underline,
                TextColor = Color.FromHex(HarmonyStandards.BluePen.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(int.Parse(HarmonyFontStandards.SubHeadingFontSize.DescriptionAttribute())),
            });

            var signInLabel = new CustomLabelMedium
            {
                FormattedText = formattedSignInString,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Transparent 200x100 box laid over the log-in row to widen its tap area; the -100
            // right margin lets it extend past its cell.
            BoxView signInGraphic = new BoxView
            {
                Margin = new Thickness(0, 0, -100, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 100,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center
            };

            // One recognizer is attached to six views, so tapping the text, either stack, the row
            // stack or the overlay all reach LoginTapped.
            var signInTap = new TapGestureRecognizer();
            signInTap.Tapped += (s, e) => LoginTapped(s, e);

            signInLabel.GestureRecognizers.Add(signInTap);
            haveAccountText.GestureRecognizers.Add(signInTap);
            signInGraphic.GestureRecognizers.Add(signInTap);
            SL_Right.GestureRecognizers.Add(signInTap);
            SL_Left.GestureRecognizers.Add(signInTap);
            signInStack.GestureRecognizers.Add(signInTap);

            SL_Left.Children.Add(haveAccountText);
            SL_Right.Children.Add(signInLabel);

            signInStack.Children.Add(SL_Left);
            signInStack.Children.Add(SL_Right);

            // Both span all columns of row 5; the overlay is added second so it draws over the
            // text and catches taps first.
            footer.Children.Add(signInStack, 0, 3, 5, 6);
            footer.Children.Add(signInGraphic, 0, 3, 5, 6);

            // Request goes in row 1 and Cancel in row 3, both in the middle column, with the 30px
            // row between them.
            footer.Children.Add(reqFrame, 1, 1);
            footer.Children.Add(cancelFrame, 1, 3);

            MainContainer.Children.Add(footer);
        }

        private async void LoginTapped(object sender, EventArgs e)
        {
            // Ignores further taps while an earlier log-in tap is still removing the page.
            if (isNavigating == true)
            {
                return;
            }
            try
            {
                // The flag is raised before the call and, on success, stays raised until
                // OnAppearing clears it.
                isNavigating = true;
                App.CurrentEvsaRix.RemovePageSafe(this);
            }
            catch (Exception err)
            {
                // On failure the error goes to App Center and the flag is cleared so the link can
                // be tapped again.
                Crashes.TrackError(err);
                isNavigating = false;
            }
        }

        public void BtnBackTapped(object sender, EventArgs e)
        {
            // Hands the removal to ExecuteWhileLoadingScreen as a delegate. Unlike LoginTapped,
            // there is no isNavigating guard here, and errors inside the delegate are tracked
            // rather than rethrown.
            EvsaRix.App.App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                try
                {
                    
                    App.CurrentEvsaRix.RemovePageSafe(this);
                }
                catch (Exception err)
                {
                    Crashes.TrackError(err);
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clears the log-in guard each time the page is shown again, so the link works after
            // returning to it.
            isNavigating = false;
        }

        private async void OnCancelTapped(object sender, EventArgs e)
        {
            // Same removal as the back arrow: wrapped in ExecuteWhileLoadingScreen, with errors
            // tracked and not rethrown.
            EvsaRix.App.App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                try
                {

                    App.CurrentEvsaRix.RemovePageSafe(this);
                }
                catch (Exception err)
                {
                    Crashes.TrackError(err);
                }
            });
        }

        private async void OnRequestTapped(object sender, EventArgs e)
        {
            try
            {
                // Only a non-empty entry replaces the stored email. If the box is cleared after an
                // earlier request, the earlier value is sent again; with nothing ever typed,
                // getEmail sends an empty string.
                if(!string.IsNullOrEmpty(edtEmail.Text))
                {
                    SetEmail(edtEmail.Text);
                }

                EvsaRix.App.App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    // The request runs inside the delegate, and its Success flag alone chooses
                    // between the two popups.
                    if (new EvsaRix.BLL.Account.ForgotPassword().ResetPassword(getEmail()).Success)
                    {

                        UniversalPopUpConstructor forgotpasswordConstruct = new UniversalPopUpConstructor()
                        {
                            Heading = "Request Sent!",
                            Body = "You should receive an email with a link to reset your password.",
                            Image = UserAccountImages.Popup_Email_Icon_Encircled.DescriptionAttribute(),
                            ButtonOneText = "OK",
                            ButtonTwoText = "Resend Email",
                            MessagingCenterMethod = PopupMessagingEnums.ForgotPasswordNetworkCall.DescriptionAttribute()
                        };

                        // Subscribes under the same key given to the popup as
                        // MessagingCenterMethod, before the popup is pushed. The handler
                        // unsubscribes before acting, so each subscription handles only one reply.
                        MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.ForgotPasswordNetworkCall.DescriptionAttribute(), (msgSender, value) =>
                        {
                            MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.ForgotPasswordNetworkCall.DescriptionAttribute());
                            ForgotPasswordResetCall(value);
                        });
                        App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(forgotpasswordConstruct);
                    }
                    else
                    {
                        // One-button error popup; its MessagingCenter key has no subscription in
                        // this page, so its reply reaches no code here.
                        UniversalPopUpConstructor forgotpasswordErrorConstruct = new UniversalPopUpConstructor()
                        {
                            Heading = "Oops! Something went wrong.",
                            Body = "Please check email and try again.",
                            Image = UserAccountImages.User_Email_Icon_Prohibited.DescriptionAttribute(),
                            ButtonOneText = "OK",
                            MessagingCenterMethod = PopupMessagingEnums.ForgotpasswordErrorPopupCancel.DescriptionAttribute()
                        };
                        App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(forgotpasswordErrorConstruct);
                    }
                });
            }
            catch (Exception err)
            {
                // Exceptions thrown while reading the text box or scheduling the work are reported
                // to App Center instead of escaping the async void handler.
                Crashes.TrackError(err);
            }
        }
        public void ForgotPasswordResetCall(string value)
        {
            // "ButtonOne" (the OK button) closes the page. "ButtonTwo" (Resend Email) repeats the
            // reset request for the stored email, ignores the result, and makes no new popup or
            // subscription, so a later reply is not handled. Any other value does nothing.
            if (value == "ButtonOne")
            {
                App.CurrentEvsaRix.RemovePageSafe(this);
            }
            else if (value == "ButtonTwo")
            {
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    new ForgotPassword().ResetPassword(getEmail());
                });
            }
        }
        /// <summary>
        /// Never returns null: before SetEmail has run, email is null and this returns an empty
        /// string.
        /// </summary>
        public string getEmail()
        {
            if (email != null)
            {
                return email;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// A null argument is stored as an empty string, so email is null only until the first
        /// call.
        /// </summary>
        public void SetEmail(string Email)
        {
            if (Email != null)
            {
                email = Email;
            }
            else
            {
                email = "";
            }
        }
        public void EmailInputFocus(object sender, EventArgs e)
        {
            // Shows the pressed icon and reapplies the same 50px size used when the image was
            // created.
            img_forgot_email.Source = TextBoxIcons.Email_Pressed.DescriptionAttribute();
            img_forgot_email.WidthRequest = UIHelper.ConvertPxToDip(50);
            img_forgot_email.HeightRequest = UIHelper.ConvertPxToDip(50);
        }
        public void EmailInputUnFocused(object sender, EventArgs e)
        {
            // Restores the default icon at the same 50px size once the text box loses focus.
            img_forgot_email.Source = TextBoxIcons.Email_Default.DescriptionAttribute();
            img_forgot_email.WidthRequest = UIHelper.ConvertPxToDip(50);
            img_forgot_email.HeightRequest = UIHelper.ConvertPxToDip(50);
        }


        public void DevicePaddingCheck()
        {
            // iOS gets 30 units of top and 20 of bottom padding; other platforms get 20 on top
            // only.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 20);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 20, 0, 0);
            }
        }
    }
}
