/*
 * Builds a page in code that asks for a minor's email address and submits it. The constructor
 * hides the navigation bar, sets colors and platform padding, then ConstructBody fills
 * MainContainer with three parts in order: a header with a back target, a body with logo, texts
 * and an email entry, and a footer with a Continue button. Focus changes on the entry swap the
 * icon beside it and the text color, and losing focus checks the trimmed text. Continue calls
 * UpdateKidEmailRequest, which sends the session's kid user id, access token and the email to
 * KwsApiManager. It then opens SongBookPage or shows a popup of the errors, while an isRunning
 * flag blocks repeated taps.
 */
using EvsaRix.App.ViewModels;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using System;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Enums;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Account;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KidEmailRequestPage : ContentPage
    {
        #region Construction
        /// <summary>
        /// Transparent box laid over the back arrow in header cell (0,0) to widen the tap area; it
        /// shares one tap recognizer with the arrow image.
        /// </summary>
        BoxView backTouchBox;
        /// <summary>
        /// Kept as fields because EntryFocused, EntryUnfocused and UpdateKidEmailRequest read or
        /// restyle the entry and its icon after construction.
        /// </summary>
        CustomTextBox textBoxKidsEmail;
        Image imageEntryIcon;
        CustomLabelMedium customLabelMainButton;

        public KidEmailRequestPage()
        {
            // Must run first: it creates the XAML-named ScrollContainer and MainContainer that the
            // next lines and ConstructBody use.
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // Colors come from enum values whose description attribute holds a hex string, a
            // pattern used throughout this page.
            ScrollContainer.BackgroundColor = Xamarin.Forms.Color.FromHex(HarmonyStandards.White.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.Transparent;
            DevicePaddingCheck();
            ConstructBody();
        }

        void ConstructBody()
        {
            // Header has one row of 90 px converted to device-independent units and three star
            // columns of 10:80:10, so column 0 gets a tenth of the width, for example 40 units on
            // a 400-unit-wide screen.
            var gridHeader = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            gridHeader.RowDefinitions.Add(new RowDefinition()
            {
                Height = UIHelper.ConvertPxToDip(90)
            });

            gridHeader.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(10, GridUnitType.Star)
            });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(80, GridUnitType.Star)
            });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(10, GridUnitType.Star)
            });

            // Non-iOS gets negative right and bottom margins (-20, -10) so the box reaches past
            // its slot; on iOS the zero margin set here is replaced further down by a top margin
            // of 20.
            if (Device.RuntimePlatform == "iOS")
            {
                backTouchBox = new BoxView
                {
                    HeightRequest = UIHelper.ConvertPxToDip(40),
                    WidthRequest = UIHelper.ConvertPxToDip(100),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Transparent
                };
            }
            else
            {
                backTouchBox = new BoxView
                {
                    HeightRequest = UIHelper.ConvertPxToDip(40),
                    WidthRequest = UIHelper.ConvertPxToDip(100),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0 - 20, 0 - 10),
                    BackgroundColor = Color.Transparent
                };
            }

            // The same recognizer is added to both the box and the arrow image, so a tap on either
            // calls OnBackTapped.
            var onBackClixkTouch = new TapGestureRecognizer();
            onBackClixkTouch.Tapped += (s, e) =>
            {
                OnBackTapped(s, e);
            };
            backTouchBox.GestureRecognizers.Add(onBackClixkTouch);
            var imageBack = new Image()
            {
                Source = UniversalImages.BackArrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0),
            };
            // On iOS the image and the box are both moved down by 20 units, which keeps them
            // aligned with each other.
            if (Device.RuntimePlatform == "iOS")
            {
                imageBack.Margin = new Thickness(10, 20, 0, 0);
                backTouchBox.Margin = new Thickness(0, 20, 0, 0);
            }

            imageBack.GestureRecognizers.Add(onBackClixkTouch);

            // The box is added after the image in the same cell, so it is drawn above the arrow
            // and receives taps over it.
            gridHeader.Children.Add(imageBack,0,0);
            gridHeader.Children.Add(backTouchBox,0,0);

            // Body rows, top to bottom: logo (270 px), header text (auto), sub text (auto), "Email
            // Address" label (90 px), entry frame (90 px). Columns 1:8:1 keep all content in the
            // middle 80 percent.
            var mainBody = new Grid()
            {
                Margin = new Thickness(0,0,0,50),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            mainBody.RowDefinitions.Add(new RowDefinition()
            {
                Height = UIHelper.ConvertPxToDip(270)
                                
            });
            mainBody.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            mainBody.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            mainBody.RowDefinitions.Add(new RowDefinition()
            {
                Height = UIHelper.ConvertPxToDip(90)
            });
            mainBody.RowDefinitions.Add(new RowDefinition()
            {
                Height = UIHelper.ConvertPxToDip(90)
            });
            mainBody.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            mainBody.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(8, GridUnitType.Star)
            });            
            mainBody.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            var logo = new Image()
            {
                Source = SongbookImages.Standin_tm.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0,0)
            };

            var viewHeaderText = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 40),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            var labelHeaderText = new CustomLabelMedium
            {                
                Text = "Great!",
                TextColor = Color.FromHex(HarmonyStandards.OFF_BLACK.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalTextAlignment = TextAlignment.Center,
            };
            viewHeaderText.Children.Add(labelHeaderText);

            var viewSubText = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 40),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            var labelSubText = new CustomLabelMedium
            {
                Text = "When your director is ready to share songbooks, you will be able to accept those invitations. But you first must provide your email address...",
                TextColor = Color.FromHex(HarmonyStandards.OFF_BLACK.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(15),
                HorizontalTextAlignment = TextAlignment.Center,
            };
            viewSubText.Children.Add(labelSubText);

            // Bordered white frame that draws the entry box, with 36 px of inner padding on the
            // left and right.
            var frameEntry = new Frame()
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.FromHex(HarmonyStandards.White.DescriptionAttribute()),
                HasShadow = false,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.LIGHTBLACK.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Entry grid with star columns 60:7, so the text box takes about 90 percent (60/67) of
            // the width and the status icon the rest.
            var gridEntry = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            gridEntry.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            gridEntry.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(60, GridUnitType.Star)
            });
            gridEntry.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(7, GridUnitType.Star)
            });

            // Text starts as an empty string, so the first unfocus without typing trims "" and
            // shows the error state.
            textBoxKidsEmail = new CustomTextBox
            {
                TextColor = Color.FromHex(HarmonyStandards.LIGHTBLACK.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(15),                
                Text = "",
                IsEnabled = true
            };
            // Focus and unfocus only restyle the entry and icon; neither blocks the Continue
            // button.
            textBoxKidsEmail.Focused += (s, e) =>
            {

                EntryFocused(s, e);
            };
            textBoxKidsEmail.Unfocused += (s, e) =>
            {
                EntryUnfocused(s, e);
            };

            // Starts with the check mark icon; EntryUnfocused sets this same icon again when the
            // address passes validation.
            imageEntryIcon = new Image()
            {
                Source = TextBoxIcons.InitiallCheckMarkIcon.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };

            gridEntry.Children.Add(textBoxKidsEmail, 0, 0);
            gridEntry.Children.Add(imageEntryIcon,1, 0);           

            // End-aligned with a 5-unit bottom margin, so the label sits just above the entry
            // frame in the row below.
            var stackEntryIndicator = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };

            var labelStackText = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Xamarin.Forms.Color.FromHex(HarmonyStandards.OFF_BLACK.DescriptionAttribute()),
                Text = "Email Address",
                FontAttributes = FontAttributes.Bold,
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
            };
            stackEntryIndicator.Children.Add(labelStackText);

            frameEntry.Content = gridEntry;

            // Every body element goes in column 1, the 80 percent middle column, one per row.
            mainBody.Children.Add(logo, 1, 0);
            mainBody.Children.Add(viewHeaderText, 1, 1);
            mainBody.Children.Add(viewSubText, 1, 2);
            mainBody.Children.Add(stackEntryIndicator, 1, 3);
            mainBody.Children.Add(frameEntry, 1, 4);

            // Two rows of 100 px and 90 px with 25 px spacing; only row 0 holds a child, the
            // button.
            var footerGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = UIHelper.ConvertPxToDip(25)
            };

            footerGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = UIHelper.ConvertPxToDip(100)
            });
            footerGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = UIHelper.ConvertPxToDip(90)
            });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(8, GridUnitType.Star)
            });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // The Continue button is a blue Frame with a tap gesture, not a Button control.
            Frame frameMainButton = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Blue.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                HasShadow = true,                
            };

            var stackMainButton = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            customLabelMainButton = new CustomLabelMedium
            {
                Text = "Continue",
                TextColor = Xamarin.Forms.Color.FromHex(HarmonyStandards.White.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(17),
            };

            stackMainButton.Children.Add(customLabelMainButton);

            frameMainButton.Content = stackMainButton;

            // Each tap calls UpdateKidEmailRequest, which ignores the tap while its isRunning flag
            // is set.
            var tapOnFrame = new TapGestureRecognizer();
            tapOnFrame.Tapped +=  (s, e) =>
            {
                UpdateKidEmailRequest(s, e);
            };
            frameMainButton.GestureRecognizers.Add(tapOnFrame);

            footerGrid.Children.Add(frameMainButton, 1, 0);    

            MainContainer.Children.Add(gridHeader);
            MainContainer.Children.Add(mainBody);
            MainContainer.Children.Add(footerGrid);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Goes back by pushing SongBookPage through the app's navigation helper while a loading
        /// screen shows, instead of popping this page.
        /// </summary>
        void OnBackTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);                
            });
        }

        /// <summary>
        /// Runs on the main thread. Shows the cursor icon and sets the text color back to
        /// LIGHTBLACK, clearing any error color left by an earlier unfocus.
        /// </summary>
        public void EntryFocused(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                imageEntryIcon.Source = TextBoxIcons.InitialWithCursorIcon.DescriptionAttribute();
                textBoxKidsEmail.TextColor = Color.FromHex(HarmonyStandards.LIGHTBLACK.DescriptionAttribute());
            });
        }

        public void EntryUnfocused(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxKidsEmail.Text.Trim()) || !ValidationHelper.IsValidEmail(textBoxKidsEmail.Text.Trim()))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Error state: OFF_WHITE text and the error icon.
                    textBoxKidsEmail.TextColor = Color.FromHex(HarmonyStandards.OFF_WHITE.DescriptionAttribute());
                    imageEntryIcon.Source = TextBoxIcons.ErrorIcon.DescriptionAttribute();
                });
            }
            else
            {
                // Valid state: normal LIGHTBLACK text and the check mark icon.
                Device.BeginInvokeOnMainThread(() =>
                {
                    textBoxKidsEmail.TextColor = Color.FromHex(HarmonyStandards.LIGHTBLACK.DescriptionAttribute());
                    imageEntryIcon.Source = TextBoxIcons.InitiallCheckMarkIcon.DescriptionAttribute();
                });
                
            }
        }

        /// <summary>
        /// Re-entry guard for UpdateKidEmailRequest: set true when a request starts and set false
        /// only in its catch block and in OnAppearing.
        /// </summary>
        bool isRunning = false;
        private void UpdateKidEmailRequest(object sender, EventArgs e)
        {
            // A tap while the flag is set returns at once without calling the API.
            if (isRunning.Equals(true))
            {
                return;
            }
            isRunning = true;
            try
            {
                // Runs synchronously inside the tap handler. The kid user id is a session string
                // parsed with int.Parse, so a non-numeric value throws and reaches the catch
                // below. The email is sent trimmed, and the check in EntryUnfocused does not gate
                // this call.
                UpdateKWSUserViewModel forgotPasswordViewModel = new KwsApiManager().UpdateMinorsEmailAddress(
                    int.Parse(SessionHandler.Use<Models.Session.SessionUser>().KidUserId),
                    SessionHandler.Use<Models.Session.SessionUser>().Access_Token,
                    textBoxKidsEmail.Text.Trim()
                    );

                // On success, opens SongBookPage behind the loading screen, the same way the back
                // tap does.
                if (forgotPasswordViewModel.Success)
                {
                    App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                    {
                        App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                    });
                }
                else
                {
                    // Error messages are joined with commas, for example ["A", "B"] becomes "A,B",
                    // and the result is the popup heading.
                    var joinedStrings = string.Join(",", forgotPasswordViewModel.ErrorMessage.ToArray());
                    UniversalPopUpConstructor popUpNetwork = new UniversalPopUpConstructor();
                    popUpNetwork.Heading = joinedStrings.ToString();
                    popUpNetwork.Image = UserAccountImages.Person.DescriptionAttribute();
                    popUpNetwork.ButtonOneText = "OK";
                    // Gives the popup the description of LoadingScreenPop as its
                    // MessagingCenterMethod, along with a single "OK" button.
                    popUpNetwork.MessagingCenterMethod = PopupMessagingEnums.LoadingScreenPop.DescriptionAttribute();
                    App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(popUpNetwork);
                }
            }
            catch (Exception ex)
            {
                // Failures, including a parse or API exception, are reported to App Center Crashes
                // and the flag is cleared so Continue can be tapped again; no message is shown to
                // the user.
                Crashes.TrackError(ex);
                isRunning = false;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Sets MainContainer padding per platform: iOS gets 50 on top and 10 at the bottom,
        /// Android 20 on top, and other platforms keep the padding from XAML.
        /// </summary>
        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    MainContainer.Padding = new Thickness(0, 50, 0, 10);
                    break;
                case Device.Android:
                    MainContainer.Padding = new Thickness(0, 20, 0, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the guard each time the page appears, so Continue works again after returning to
        /// this page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isRunning = false;
        }
        #endregion
    }
}
