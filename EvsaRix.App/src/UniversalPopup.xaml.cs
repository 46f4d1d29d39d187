/*
 * Builds a popup page in code from a UniversalPopUpConstructor settings object. The page has a top
 * bar with an optional close control, a body grid with an image, a heading and one of several body
 * layouts, and a footer with one or two buttons and an optional link. The constructor stores the
 * settings in a field and runs the three builders in order, and each appends its grid to
 * MainContainer, so the call order is the on-screen order from top to bottom. Every tap is
 * reported through MessagingCenter with this page as sender, the settings' MessagingCenterMethod
 * as the message name and a fixed string naming what was tapped. The close control and the second
 * button also pop the popup, the first button pops it only when Dismissable is true, and the links
 * leave it open.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.ViewModels;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UniversalPopup : PopupPage
    {
        /// <summary>
        /// Top bar grid, filled by ConstructNavbar and appended first to MainContainer.
        /// </summary>
        Grid navBarGrid;
        /// <summary>
        /// Body grid from ConstructBody; its eight fixed rows are the indexes every body element is
        /// placed at, and two more are appended when the primary link goes below the body.
        /// </summary>
        Grid bodyGrid;
        /// <summary>
        /// Created at field initialisation so the constructor can hook Tapped before
        /// ConstructFooter attaches it to the first button's frame.
        /// </summary>
        private TapGestureRecognizer MainButtonGesture = new TapGestureRecognizer();
        /// <summary>
        /// Hooked in the constructor but attached to a frame only when ButtonTwoText is non-empty.
        /// </summary>
        private TapGestureRecognizer SecondaryButtonGesture = new TapGestureRecognizer();
        /// <summary>
        /// Kept after construction because the tap handlers read MessagingCenterMethod, Dismissable
        /// and SubtextCheckBox from it.
        /// </summary>
        private UniversalPopUpConstructor UniversalConstructor;
        /// <summary>
        /// Created only when SubtextCheckBox is non-empty and null otherwise; OnMainButtonTapped
        /// reads it under that same condition.
        /// </summary>
        Plugin.InputKit.Shared.Controls.CheckBox termsCheckbox;
        /// <summary>
        /// Written by OnMainButtonTapped with the checkbox state at the moment the first button is
        /// tapped.
        /// </summary>
        private bool checkboxChecked;
        /// <summary>
        /// Set by ConstructBody when the primary link takes the body text's place in row 4, so the
        /// later step that puts the link below the body neither places it nor hooks its tap a
        /// second time.
        /// </summary>
        private bool ExistingPrimaryLink;
        public UniversalPopup(UniversalPopUpConstructor Constructor)
        {
			// Must run before anything touches MainContainer, the container declared in the page's
			// XAML.
			InitializeComponent();

            ExistingPrimaryLink = false;
            MainButtonGesture.Tapped += OnMainButtonTapped;
            SecondaryButtonGesture.Tapped += OnSecondaryButtonTapped;
            // Assigned before ConstructNavbar runs, because that method reads Dismissable from
            // this field rather than from a parameter.
            UniversalConstructor = Constructor;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // These margins surround all three sections: 30 above and 20 below on iOS, 20 and 10
            // on other platforms.
            if(Device.RuntimePlatform == "iOS"){
                MainContainer.Margin = new Thickness(0, 30, 0, 20);
            }
            else{
                MainContainer.Margin = new Thickness(0, 20, 0, 10);
            }

            // Each builder appends to MainContainer, so swapping these calls reorders the sections
            // on screen; ConstructBody must also run before ConstructFooter's button can be
            // tapped, since it creates the checkbox the tap handler reads.
            ConstructNavbar();
            ConstructBody(UniversalConstructor);
            ConstructFooter(UniversalConstructor);

        }

        /// <summary>
        /// Top bar of two rows over a 1:8:1 star column split, so column 2 is the rightmost tenth;
        /// on a 400-wide grid the columns take 40, 320 and 40.
        /// </summary>
        private void ConstructNavbar(){
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // Row 0 holds the close control and row 1 stays empty as a gap; the grid is added even
            // when not dismissable, so the body starts at the same height either way.
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(30) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // A non-dismissable popup gets no close control at all, and the back button is also
            // consumed below.
            if(UniversalConstructor.Dismissable)
            {     
                var NavigationImage = new Image
                {
                    Source = EvsaRix.Models.Enums.Extensions.DescriptionAttribute<UniversalImages>(UniversalImages.CloseButton),
                    HeightRequest = UIHelper.ConvertPxToDip(30),
                    WidthRequest = UIHelper.ConvertPxToDip(30),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0, 0, 0),
                };
                // Tapping the icon goes to BtnCloseTapped, which sends "ButtonClose" and pops the
                // popup.
                NavigationImage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {

                        BtnCloseTapped(null, null);
                    })
                });
                navBarGrid.Children.Add(NavigationImage, 2, 0);

                // Transparent box larger than the icon with a -30 margin on every side, placed in
                // the same cell after the icon so it sits on top and widens the area that catches
                // a close tap.
                var NavigationSpacer = new BoxView
                {
                    HeightRequest = UIHelper.ConvertPxToDip(150),
                    WidthRequest = UIHelper.ConvertPxToDip(150),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(-30, -30, -30, -30),
                };
                NavigationSpacer.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        
                        BtnCloseTapped(null, null);
                    })
                });
                navBarGrid.Children.Add(NavigationSpacer, 2, 0);
            }
			


            MainContainer.Children.Add(navBarGrid);


        }

        /// <summary>
        /// Builds the body from the settings; which elements appear depends on which of
        /// BodyGridStrings, Body, PrimaryLink and SubtextCheckBox are set.
        /// </summary>
        private void ConstructBody(UniversalPopUpConstructor Constructor)
        {
            bodyGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // Row map: 0 image (180), 1 gap (90), 2 heading, 3 gap (90), 4 body text, list or
            // primary link, 5 checkbox (90), 6 list when body text is also given, 7 bottom gap
            // (15).
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(180) });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(15) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });


            var ImageLoader = new Xamarin.Forms.Image
            {
                Source = Constructor.Image,
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };


            var TextHeading = new CustomControls.CustomLabelMedium()
            {
                Text = (Constructor.Heading),
                TextColor = Xamarin.Forms.Color.FromHex(EvsaRix.Models.Enums.Extensions.DescriptionAttribute<HarmonyStandards>(HarmonyStandards.HarmonyText)),
                FontSize = UIHelper.FontSizeScaleConverter(17),
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            };
            // The image spans columns 0 to 3 and rows 0 to 1, that is all three columns of row 0,
            // and is centred there; the heading sits in the middle column of row 2.
            bodyGrid.Children.Add(ImageLoader, 0, 3, 0, 1);
            bodyGrid.Children.Add(TextHeading, 1, 2);
            // Branches are tried in order: list without body text; list with body text; no list
            // and no body text but a primary link; anything else shows the body text. A two-item
            // list with Body set takes the second branch; an empty list with Body and PrimaryLink
            // both null reaches the last branch with a label whose Text is null.
            if (Constructor.BodyGridStrings != null && Constructor.BodyGridStrings.Count > 0 && Constructor.Body == null)
            {
                var LabelContainer = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                // Each string becomes a 90-high horizontal row, bullet image first and label
                // second, stacked vertically and placed in row 4.
                for (int i = 0; i < Constructor.BodyGridStrings.Count; i++)
                {
                    var LabelsStackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = UIHelper.ConvertPxToDip(90)
                    };

                    var NewString = new CustomControls.CustomLabelMedium
                    {
                        Text = Constructor.BodyGridStrings[i],
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        TextColor = Color.White
                    };
                    var imageUri = "";
                    // A non-empty ListBulletImage is used as the bullet for every item; otherwise
                    // each item gets a numbered image name.
                    if(!string.IsNullOrEmpty(Constructor.ListBulletImage))
                    {
                        imageUri = Constructor.ListBulletImage;
                    }
                    else
                    {
                        // The CalibrationPopup.Image description has every "1" replaced by the
                        // 1-based position, so the third item (i = 2) gets "3" in place of each
                        // "1" and the tenth gets "10".
                        var count = (i + 1).ToString();
                        imageUri = (EvsaRix.Models.Enums.Extensions.DescriptionAttribute<CalibrationPopup>(CalibrationPopup.Image));
                        imageUri = imageUri.Replace("1", count);
                    }
                    
                    // ListImageSize sets both height and width, so bullets are square.
                    var ImageIndicator = new Xamarin.Forms.Image { Source = imageUri,
                                                                    VerticalOptions = LayoutOptions.Center,
                                                                    HeightRequest = UIHelper.ConvertPxToDip(Constructor.ListImageSize),
                                                                    WidthRequest = UIHelper.ConvertPxToDip(Constructor.ListImageSize)
                    };



                    LabelsStackLayout.Children.Add(ImageIndicator);
                    LabelsStackLayout.Children.Add(NewString);
                    LabelContainer.Children.Add(LabelsStackLayout);
                }


                bodyGrid.Children.Add(LabelContainer, 1, 4);
            }
            else if(Constructor.BodyGridStrings != null && Constructor.BodyGridStrings.Count > 0 && Constructor.Body != null)
            {
                // Body text goes in row 4 and the list in row 6, leaving row 5 between them for
                // the checkbox.
                var TextBody = new CustomControls.CustomLabelMedium()
                {
                    Text = (Constructor.Body),
                    TextColor = Xamarin.Forms.Color.FromHex(EvsaRix.Models.Enums.Extensions.DescriptionAttribute<HarmonyStandards>(HarmonyStandards.HarmonyText)),
                    FontSize = UIHelper.FontSizeScaleConverter(14),
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                };
                var BulletLabelContainer = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                // Without a checkbox row, a -70 top margin pulls the list up into the empty
                // 90-high row 5.
                if(string.IsNullOrEmpty(Constructor.SubtextCheckBox))
                {
                    BulletLabelContainer.Margin = new Thickness(0, UIHelper.ConvertPxToDip(-70), 0,0);
                }
                for (int i = 0; i < Constructor.BodyGridStrings.Count; i++)
                {
                    // Rows here are 120 high with image and text top-aligned, so text can wrap;
                    // the image's 6 top margin lines it up with the first line of text.
                    var BulletLabelsStackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = UIHelper.ConvertPxToDip(120)
                    };

                    var NewString = new CustomControls.CustomLabelMedium
                    {
                        Text = Constructor.BodyGridStrings[i],
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        TextColor = Color.White
                    };
                    var imageUri = "";
                    if (!string.IsNullOrEmpty(Constructor.ListBulletImage))
                    {
                        imageUri = Constructor.ListBulletImage;
                    }
                    else
                    {
                        var count = (i + 1).ToString();
                        imageUri = (EvsaRix.Models.Enums.Extensions.DescriptionAttribute<CalibrationPopup>(CalibrationPopup.Image));
                        imageUri = imageUri.Replace("1", count);
                    }
                    var ImageIndicator = new Xamarin.Forms.Image
                    {
                        Source = imageUri,
                        VerticalOptions = LayoutOptions.Start,
                        HeightRequest = UIHelper.ConvertPxToDip(Constructor.ListImageSize),
                        WidthRequest = UIHelper.ConvertPxToDip(Constructor.ListImageSize),
                        Margin = new Thickness(0,6,0,0)
                    };


                    BulletLabelsStackLayout.Children.Add(ImageIndicator);
                    BulletLabelsStackLayout.Children.Add(NewString);
                    BulletLabelContainer.Children.Add(BulletLabelsStackLayout);
                }


                
                bodyGrid.Children.Add(TextBody, 1, 4);
                bodyGrid.Children.Add(BulletLabelContainer, 1, 6);
            }
            else if(Constructor.Body == null && Constructor.PrimaryLink != null)
            {
                // Recorded so the check after the checkbox block skips this link.
                ExistingPrimaryLink = true;
                var PrimaryLinkMessageTap = new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        
                        PrimaryLinkTapped(null, null);
                    })
                };

                // PrimaryLink is a view supplied by the caller; this page adds its own tap
                // recognizer and puts the view where body text would go. Its tap sends
                // "PrimaryLink" without closing.
                Constructor.PrimaryLink.GestureRecognizers.Add(PrimaryLinkMessageTap);
                bodyGrid.Children.Add(Constructor.PrimaryLink, 1, 4);
            }
            else
            {
                // Body can be null here, for example with an empty list and no primary link; the
                // label then shows no text.
                var TextBody = new CustomControls.CustomLabelMedium()
                {
                    Text = (Constructor.Body),
                    TextColor = Xamarin.Forms.Color.FromHex(EvsaRix.Models.Enums.Extensions.DescriptionAttribute<HarmonyStandards>(HarmonyStandards.HarmonyText)),
                    FontSize = UIHelper.FontSizeScaleConverter(14),
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                };

                bodyGrid.Children.Add(TextBody, 1, 4);
            }

            // A non-empty SubtextCheckBox adds a checkbox row in row 5, whatever body branch ran.
            if(!string.IsNullOrEmpty(Constructor.SubtextCheckBox))
            {
                var checkboxSubtextStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                var checkboxSubtextLeft = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                var termsText = new CustomControls.CustomLabelMedium
                {
                    Text = Constructor.SubtextCheckBox,
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                checkboxSubtextLeft.Children.Add(termsText);

                var checkboxSubtextRight = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // Empty Text so only the box is drawn; its wording is the separate termsText
                // label.
                termsCheckbox = new Plugin.InputKit.Shared.Controls.CheckBox
                {
                    Text = "",
                    Type = Plugin.InputKit.Shared.Controls.CheckBox.CheckType.Check,
                    Color = Color.White,
                    BoxSizeRequest = UIHelper.ConvertPxToDip(35),
                    BorderColor = Color.White,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                checkboxSubtextRight.Children.Add(termsCheckbox);
                // The stack holding the checkbox is added first, so in this horizontal stack the
                // box appears left of the text despite the Right and Left names.
                checkboxSubtextStack.Children.Add(checkboxSubtextRight);
                checkboxSubtextStack.Children.Add(checkboxSubtextLeft);
                bodyGrid.Children.Add(checkboxSubtextStack, 1, 5);
            }


                
            // A primary link not already in row 4 goes below the body: rows 8 (100, the link) and
            // 9 (55, a gap) are appended after the original rows 0 to 7.
            if(!ExistingPrimaryLink && Constructor.PrimaryLink != null)
            {
                bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
                bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(55) });
                bodyGrid.Children.Add(Constructor.PrimaryLink, 1, 8);
                var PrimaryLinkMessageTap = new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        
                        PrimaryLinkTapped(null, null);
                    })
                };

                // Tapping the link sends "PrimaryLink" and leaves the popup open.
                Constructor.PrimaryLink.GestureRecognizers.Add(PrimaryLinkMessageTap);
            }


            MainContainer.Children.Add(bodyGrid);
        }

        /// <summary>
        /// Builds the footer; its rows are added per case, with RowSpacing putting 25 between each
        /// pair of rows.
        /// </summary>
        private void ConstructFooter(UniversalPopUpConstructor Constructor)
        {
            var Footer = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = UIHelper.ConvertPxToDip(25),
            };

            Footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            Footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // CustomColorButtonOne is parsed as a hex colour for the button's background.
            var OneButtonFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(Constructor.CustomColorButtonOne),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0,0,0,0),                
                HasShadow = true
            };

            var OneTextStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var OneText = new CustomControls.CustomLabelMedium
            {
                Text = (Constructor.ButtonOneText),
                TextColor = Xamarin.Forms.Color.FromHex(EvsaRix.Models.Enums.Extensions.DescriptionAttribute<HarmonyStandards>(HarmonyStandards.HarmonyText)),
                FontSize = UIHelper.FontSizeScaleConverter(17)
            };
            OneTextStack.Children.Add(OneText);
            OneButtonFrame.Content = OneTextStack;

            // The recognizer is on the frame, so a tap anywhere on the button counts, not just on
            // its text.
            OneButtonFrame.GestureRecognizers.Add(MainButtonGesture);

            // Two buttons take two 100-high rows, button one in row 0 and button two in row 1.
            // With a secondary link a 35 gap, a 100 link row and a 75 bottom row follow, putting
            // the link in row 3: five rows totalling 410 plus four 25 gaps.
            if (!string.IsNullOrEmpty(Constructor.ButtonTwoText))
            {

                Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
                Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
                var SecondaryButtonFrame = new Frame
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex(Constructor.CustomColorButtonTwo),
                    HeightRequest = UIHelper.ConvertPxToDip(90),
                    WidthRequest = UIHelper.ConvertPxToDip(560),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                    Margin = new Thickness(0, 0, 0, 0),
                    HasShadow = true
                };
                var TwoTextStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var TwoText = new CustomControls.CustomLabelMedium
                {
                    Text = (Constructor.ButtonTwoText),
                    TextColor = Xamarin.Forms.Color.FromHex(EvsaRix.Models.Enums.Extensions.DescriptionAttribute<HarmonyStandards>(HarmonyStandards.HarmonyText)),
                    FontSize = UIHelper.FontSizeScaleConverter(17)
                };
                TwoTextStack.Children.Add(TwoText);
                SecondaryButtonFrame.Content = TwoTextStack;

                SecondaryButtonFrame.GestureRecognizers.Add(SecondaryButtonGesture);
                Footer.Children.Add(OneButtonFrame, 1, 0);
                Footer.Children.Add(SecondaryButtonFrame, 1, 1);

                if (Constructor.SecondaryLink != null)
                {
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(35) });
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(75) });
                    Footer.Children.Add(Constructor.SecondaryLink, 1, 3);

                    // The link's tap sends "SecondaryLink" and leaves the popup open.
                    var SecondaryLinkMessageTap = new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            
                            SecondaryLinkTapped(null, null);
                        })
                    };

                    Constructor.SecondaryLink.GestureRecognizers.Add(SecondaryLinkMessageTap);


                }
                else
                {
                    // Without a link a single 95-high row gives bottom space below the second
                    // button.
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(95) });
                }
            }
            else
            {
                // One button takes a single 100-high row 0; the link rows that may follow keep the
                // same 35, 100, 75 pattern as the two-button case.
                Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
                Footer.Children.Add(OneButtonFrame, 1, 0);

                // In the one-button layout the secondary link is placed in row 2 and gets a tap
                // recognizer that sends the SecondaryLink message from this page.
                if (Constructor.SecondaryLink != null)
                {
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(35) });
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(75) });
                    Footer.Children.Add(Constructor.SecondaryLink, 1, 2);
                    Constructor.SecondaryLink.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => SecondaryLinkTapped(null, null))
                    });
                }
                else
                {
                    // Bottom space when there is neither a second button nor a link.
                    Footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(95) });
                }
            }


            MainContainer.Children.Add(Footer);
        }



        /// <summary>
        /// The message goes out first, then the checkbox is read, then the popup closes only when
        /// Dismissable is true; a non-dismissable popup stays open after this tap. Any exception is
        /// passed to Crashes.TrackError and not rethrown.
        /// </summary>
        async void OnMainButtonTapped(object sender, EventArgs e)
        {
            try
            {
                MessagingCenter.Send(this, UniversalConstructor.MessagingCenterMethod, "ButtonOne");

                // Same condition under which ConstructBody created termsCheckbox.
                if(!string.IsNullOrEmpty(UniversalConstructor.SubtextCheckBox))
                {
                    checkboxChecked = termsCheckbox.IsChecked;
                    if (checkboxChecked == true)
                    {
                        // Only a checked box sets rerecordpopupDisplay on the session user to
                        // true; an unchecked box leaves the existing value unchanged.
                        EvsaRix.App.Enigne.Helpers.SessionHandler.Use<SessionUser>().rerecordpopupDisplay = true;
                    }
                }
                if(UniversalConstructor.Dismissable == true)
                {
                    await Navigation.PopPopupAsync();
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends "ButtonTwo" and always closes the popup, whatever Dismissable is.
        /// </summary>
        async void OnSecondaryButtonTapped(object sender, EventArgs e)
        {
            try
            {
                MessagingCenter.Send(this, UniversalConstructor.MessagingCenterMethod, "ButtonTwo");
                await Navigation.PopPopupAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Reached from the close icon and the larger box over it, which exist only when
        /// Dismissable is true; sends "ButtonClose" before closing.
        /// </summary>
        async void BtnCloseTapped(object sender, EventArgs e)
        {
            try
            {
                MessagingCenter.Send(this, UniversalConstructor.MessagingCenterMethod, "ButtonClose");
                await Navigation.PopPopupAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Sends "PrimaryLink" and does not close the popup, so a subscriber decides what happens
        /// next.
        /// </summary>
        async void PrimaryLinkTapped(object sender, EventArgs e)
        {
            try
            {
                MessagingCenter.Send(this, UniversalConstructor.MessagingCenterMethod, "PrimaryLink");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends "SecondaryLink" from either footer layout and does not close the popup.
        /// </summary>
        async void SecondaryLinkTapped(object sender, EventArgs e)
        {
            try
            {
                MessagingCenter.Send(this, UniversalConstructor.MessagingCenterMethod, "SecondaryLink");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Back button presses are consumed and never close this popup, including a non-dismissable
        /// one that shows no close control.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }
    }
}
