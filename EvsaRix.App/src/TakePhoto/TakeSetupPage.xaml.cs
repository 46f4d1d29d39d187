/*
 * Builds, entirely in code, a page that asks the user to name a new song and then hands the shared
 * SongBookViewModel on to the next step. The constructor shows a ScanTips popup, logs an analytics
 * event, and appends three sections to the XAML-declared MainContainer in call order: a navbar
 * holding the back arrow and the header with the name entry, then a footer with the Continue
 * button, then a small spacer. The name entry and its status icon are kept in fields so the focus,
 * unfocus and save handlers can read and change them after construction. Continue stores the name
 * on the view model and pushes TakeSetupBPMPage. Back pushes AddSongPage and later removes this
 * page from the stack.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.Analytics;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App.TakePhoto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakeSetupPage : ContentPage
    {
        /// <summary>
        /// Created in ConstructHeader; SaveTapped reads its text, and the focus handler clears it.
        /// </summary>
        CustomTextBox songNameTextBox;
        Grid navBarGrid;
        Grid BodyGrid;
        Frame entryFrame;
        /// <summary>
        /// Status icon beside the entry, switched among the Clear, Close and Error images by the
        /// event handlers.
        /// </summary>
        Image entryIcon;
        IFireAnalyticalEvents fireAnalyticalEvents;
        /// <summary>
        /// Supplied by the caller and forwarded unchanged to whichever page is pushed next;
        /// SaveTapped writes the chosen song name onto it first.
        /// </summary>
        SongBookViewModel songbookModel;
        List<string> Photos = new List<string>();

        public TakeSetupPage(SongBookViewModel sbvm)
        {
            var popup = new ScanTips();
            songbookModel = sbvm;
            // The push is not awaited, so the popup is requested while the constructor goes on to
            // build the page underneath it.
            NavigationExtension.PushPopupAsync(Navigation, popup, true);

            // Must run before anything touches MainContainer or absLayout, because both are
            // created from the XAML here.
            InitializeComponent();

            // Resolves the platform's analytics implementation once; both the constructor and
            // SaveTapped log through it.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            NavigationPage.SetHasNavigationBar(this, false);

            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Open_AddSongName.DescriptionAttribute());

            //sets background colour
            MainContainer.Spacing = 0;
            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute());
            MainContainer.BackgroundColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute());

            //builds screen
            ConstructNavbar();

            // Each Construct method appends to MainContainer, so this call order fixes the
            // vertical order: navbar first, then the footer, then the spacer last.
            ConstructFooter();

            ConstructFooterSpacing();
            // On iOS the container gets 30 units of top padding and 10 at the bottom; on every
            // other platform it gets 10 on top and none below.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0, 30, 0, 10);
            }
            else
            {
                MainContainer.Padding = new Thickness(0, 10, 0, 0);
            };
        }

        #region Construct Page

        /// <summary>
        /// Constructs Navbar
        /// </summary>
        void ConstructNavbar()
        {
            //builds navbar grid
            navBarGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            // Row 0 (80 px) holds the back arrow, and the header is later placed across rows 1 and
            // 2.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Star widths split the width in the ratio 10:80:10, so on a 400-unit-wide grid the
            // columns come out at 40, 320 and 40.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Transparent hit target for the back action; its negative margins let it reach past
            // its cell, so the tappable area is larger than the arrow.
            BoxView tapBox = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };
            // One recognizer is shared by the box and the arrow image, so a tap on either one runs
            // BtnBackTapped.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                BtnBackTapped(s, e);
            };           
            tapBox.GestureRecognizers.Add(tapGestureRecognizer);
            Image nav = new Image
            {
                Source = UniversalImages.BackArrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // On iOS both views move down by 20, and the box loses its negative margins, so its
            // hit area is no larger than its requested size there.
            if (Device.RuntimePlatform == "iOS")
            {
                nav.Margin = new Thickness(10, 20, 0, 0);
                tapBox.Margin = new Thickness(0, 20, 0, 0);
            }
            nav.GestureRecognizers.Add(tapGestureRecognizer);
            // Both views share cell (0, 0); the box is added first, so the arrow image is drawn on
            // top of it.
            navBarGrid.Children.Add(tapBox, 0, 0);
            navBarGrid.Children.Add(nav, 0, 0);

            Grid header = ConstructHeader();
            // Arguments are left, right, top, bottom, so the header spans all three columns and
            // rows 1 and 2 of the navbar.
            navBarGrid.Children.Add(header, 0, 3, 1, 3);
            //adds navbar to main container
            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// creates page header
        /// </summary>
        /// <returns></returns>
        Grid ConstructHeader()
        {
            // Assigns the BodyGrid field and returns that same grid, which the caller places
            // inside the navbar.
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
            };
            // There are eleven rows. Row 0 is the 200 px image row, row 3 is the 90 px title row,
            // and rows 4 to 8 are equal star rows that stay empty and push the label and entry
            // down to rows 9 (50 px) and 10 (90 px).
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(200) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(5) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //Add SOng
            Image img = new Image
            {
                Source = "HH_Add_Song_Name.png",
                WidthRequest = UIHelper.ConvertPxToDip(180),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            // Spans columns 0 to 2 of row 0, so the image is centred across the full width rather
            // than just the middle column.
            BodyGrid.Children.Add(img,0,3,0,1);

            CustomLabelMedium addSongNameLbl = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Name your new song",
                TextColor = Color.FromHex(HarmonyStandards.HHPrimaryText.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Column 1, row 3: the middle column of the 90 px title row.
            BodyGrid.Children.Add(addSongNameLbl, 1, 3);

            CustomLabelMedium songNameLbl = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.HHPrimaryText.DescriptionAttribute()),
                Text = "Song Name",
                FontSize = UIHelper.FontSizeScaleConverter(12),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            entryFrame = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                HasShadow = false,
                BackgroundColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0)
            };

            Grid entryGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            entryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The text box and icon share the frame's width in the ratio 64.33:10.33, which gives
            // the text box about 86% of it.
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64.33, GridUnitType.Star) });
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10.33, GridUnitType.Star) });

            // The default text joins the session user's first name with "'s Song"; if FirstName is
            // null, C# concatenation treats it as empty and the text is just "'s Song".
            songNameTextBox = new CustomTextBox
            {
                Placeholder = "",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UIHelper.ConvertPxToDip(450),
                Margin = new Thickness(0, -3, 0, -3),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                TextColor = Color.FromHex(HarmonyStandards.Secondary.DescriptionAttribute()),
                //default song name - first name followed by 's Song
                Text = SessionHandler.Use<SessionUser>().FirstName + "'s Song"
            };
            entryIcon = new Image
            {
                Source = TextBoxIcons.Clear.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(50),
                WidthRequest = UIHelper.ConvertPxToDip(50),
                HorizontalOptions = LayoutOptions.End
            };
            // The lambdas forward to the public handlers, which work only through the
            // songNameTextBox and entryIcon fields.
            songNameTextBox.Focused += (s, e) =>
            {
                SongNameInputFocus(s, e);
            };
            songNameTextBox.Unfocused += (s, e) =>
            {
                SongNameInputUnFocused(s, e);
            };

            entryGrid.Children.Add(songNameTextBox, 0, 0);
            entryGrid.Children.Add(entryIcon, 1, 0);
            entryFrame.Content = entryGrid;

            //adding items to body grid
           
            BodyGrid.Children.Add(songNameLbl, 1, 9);
            // The entry frame sits directly below its "Song Name" caption in the middle column.
            BodyGrid.Children.Add(entryFrame, 1, 10);

            return BodyGrid;
        }

        /// <summary>
        /// Creates footer for navigation buttons
        /// </summary>
        void ConstructFooter()
        {
            Grid footer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            // Row 0 (95 px) is left empty as a gap above the button, row 1 holds the button, and
            // row 2 (80 px) pads below it.
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(95) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            //next button
            Frame nextBtn = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.HHLightBlue.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            StackLayout stackSave = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            CustomLabelMedium btnSave = new CustomLabelMedium
            {
                Text = "Continue",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18)
            };

            stackSave.Children.Add(btnSave);
            nextBtn.Content = stackSave;
            // The recognizer sits on the whole frame, so a tap anywhere on the button runs
            // SaveTapped, not only a tap on the label.
            TapGestureRecognizer tappedNextBtn = new TapGestureRecognizer();
            tappedNextBtn.Tapped += (s, e) =>
            {
                SaveTapped(s, e);
            };
            nextBtn.GestureRecognizers.Add(tappedNextBtn);

            // Middle column of row 1, matching the 80% middle column used by the header above.
            footer.Children.Add(nextBtn, 1, 1);

            //adding footer to main container
            MainContainer.Children.Add(footer);
        }

        /// <summary>
        /// Appends a 10 px strip after the footer, so it becomes the last child of MainContainer.
        /// </summary>
        void ConstructFooterSpacing()
        {
            Grid spacer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.ConvertPxToDip(10)
            };
            spacer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(10) });
            spacer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            spacer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            spacer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            MainContainer.Children.Add(spacer);

        }
        #endregion

        #region Events
        /// <summary>
        /// Event handler for back button
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            var ispopped = false;
            // AddSongPage is pushed with the same view model before this page is removed, so the
            // user goes back to that page with the shared state intact.
            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<AddSongPage, SongBookViewModel>(songbookModel);
            ispopped = true;
            // The callback first runs after five seconds. Once the flag is set, it removes this
            // page from the navigation stack and returns false, which stops the timer; returning
            // true instead would repeat it every five seconds.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (ispopped)
                {
                    Navigation.RemovePage(this);
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Event handler for save button
        /// </summary>
        async void SaveTapped(object sender, EventArgs e)
        {
            //checks to make sure they've entered a song name
            if (!string.IsNullOrEmpty(ValidationHelper.RemoveSpecialCharacters(songNameTextBox.Text)))
            {
                // The text is run through ValidationHelper.RemoveSpecialCharacters, and this
                // branch runs only when that result is neither null nor empty.
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.Sheet_Music_Enter_Song_Name.DescriptionAttribute());

                // The unfiltered text is what gets stored, so the next page receives the name
                // exactly as the user typed it.
                songbookModel.SongNameForPhoto = songNameTextBox.Text;
                App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<TakeSetupBPMPage, SongBookViewModel>(songbookModel);
            }
            else
            {
                // When the check fails, the page stays where it is and the icon shows the Error
                // image; the next focus or unfocus of the entry replaces it.
                entryIcon.Source = TextBoxIcons.Error.DescriptionAttribute();
                entryIcon.WidthRequest = UIHelper.ConvertPxToDip(50);
                entryIcon.HeightRequest = UIHelper.ConvertPxToDip(50);
            }
        }

        public void SongNameInputFocus(object sender, EventArgs e)
        {
            // Focusing the entry wipes its text, so the default "'s Song" name is thrown away as
            // soon as the user taps into the box.
            songNameTextBox.Text = "";
            // The icon is re-sized to 50 px on each focus change, the same size SaveTapped sets.
            entryIcon.WidthRequest = UIHelper.ConvertPxToDip(50);
            entryIcon.HeightRequest = UIHelper.ConvertPxToDip(50);
            if (songNameTextBox.Text == "")
            {
                entryIcon.Source = TextBoxIcons.Close.DescriptionAttribute();
            }
            else
            {
                entryIcon.Source = TextBoxIcons.Clear.DescriptionAttribute();
            }
        }

        public void SongNameInputUnFocused(object sender, EventArgs e)
        {
            // On leaving the box, the icon shows Close for empty text and Clear otherwise, which
            // also replaces any Error icon left by SaveTapped.
            if (songNameTextBox.Text == "")
            {
                entryIcon.Source = TextBoxIcons.Close.DescriptionAttribute();
            }
            else
            {
                entryIcon.Source = TextBoxIcons.Clear.DescriptionAttribute();
            }
            entryIcon.WidthRequest = UIHelper.ConvertPxToDip(50);
            entryIcon.HeightRequest = UIHelper.ConvertPxToDip(50);
        }
        #endregion



    }
}
