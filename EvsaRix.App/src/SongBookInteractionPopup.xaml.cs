/*
 * Shows a popup that asks the user to confirm leaving one songbook. The constructor copies the
 * songbook's id and name from the view model, sets platform-specific margins, then builds a
 * navbar, a body and a footer grid in that order. Each grid is appended to MainContainer, so the
 * order of the calls fixes their top-to-bottom order. Tapping the close icon, or the larger
 * invisible box over it, pops the popup. Tapping the "Leave songbook" frame runs OnRemove. The
 * isRunning flag, cleared again in OnAppearing, keeps repeated taps from starting a second
 * removal.
 */
using System;
using Rg.Plugins.Popup.Pages;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.ViewModels;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongBookInteractionPopup : PopupPage
    {
        /// <summary>
        /// Copied once in the constructor and later passed to RemoveSongBook in OnRemove.
        /// </summary>
        private string SongBookId;
        private Grid navBarGrid;
        private Grid bodyGrid;
        private string SongBookName;
        /// <summary>
        /// Re-entry guard for OnRemove: set on the first accepted tap, cleared on failure and
        /// whenever the popup appears.
        /// </summary>
        private bool isRunning;
        private Frame SecondaryButtonFrame;

        public SongBookInteractionPopup(SongBookViewModel SongBook)
        {
            // Both fields are set before the Construct calls because ConstructBody reads
            // SongBookName for the header label.
            SongBookId = SongBook.SongbookID;
            SongBookName = SongBook.SongbookName;
            // MainContainer is used only after this call, so the margin and Construct steps must
            // stay below it.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // iOS gets a 30/20 top and bottom margin, other platforms 20/10.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Margin = new Thickness(0, 30, 0, 20);
            }
            else
            {
                MainContainer.Margin = new Thickness(0, 20, 0, 10);
            }

            ConstructNavbar();
            ConstructBody();
            ConstructFooter();
        }

        private void ConstructNavbar()
        {
            navBarGrid = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Two rows of 80 and 30 px converted to dip, and columns in a 1:8:1 star ratio, so
            // column 2 is the right-hand tenth of the width.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            //Button
            var CloseIcon = new Xamarin.Forms.Image()
            {
                Source = UniversalImages.Close.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // One recognizer is shared by the icon and the box below, so a tap on either closes
            // the popup the same way.
            var closeTapGestureRecognizer = new TapGestureRecognizer();
            closeTapGestureRecognizer.Tapped += (s, e) =>
            {
                OnClose(s, e);
            };

            CloseIcon.GestureRecognizers.Add(closeTapGestureRecognizer);
            // Placed in the right-hand column of the top row.
            navBarGrid.Children.Add(CloseIcon
                    , 2, 0); //column,row



            // A transparent 150x150 px box with -30 margins in the same cell widens the tap area
            // well beyond the 30 px icon. It is added after the icon, so it sits above it, and
            // taps over the icon land on the box.
            BoxView closeBox = new Xamarin.Forms.BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(150),
                WidthRequest = UIHelper.ConvertPxToDip(150),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-30, -30, -30, -30)
            };
            closeBox.GestureRecognizers.Add(closeTapGestureRecognizer);
            navBarGrid.Children.Add(closeBox, 2, 0); //column,row 

            MainContainer.Children.Add(navBarGrid);

        }

        private void ConstructBody()
        {
            bodyGrid = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // Row layout: 0 holds the bell icon (180 px), 2 holds the songbook name and 4 holds
            // the question. Rows 1, 3 and 5 are 90 px gaps, while the auto row 6 and the 15 px row
            // 7 hold no children.
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(15) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // AnnouncementIcon
            var AnnouncementIcon = new Xamarin.Forms.Image()
            {
                Source = WizardImages.Bell.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)

            };

            //Header
            var OnboardingTitle = new CustomControls.CustomLabelMedium()
            {
                Text = SongBookName,
                TextColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(17),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var Title = new CustomControls.CustomLabelMedium()
            {
                Text = "Are you sure you want to leave this songbook?",
                TextColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Spans all three columns of row 0, so the icon centres across the full width instead
            // of the middle 8/10.
            bodyGrid.Children.Add(AnnouncementIcon
                , 0, 3, 0, 1); //column,row,ColSpan,RowSpan

            // The name and the question sit in the middle column, leaving a tenth of the width
            // free on each side.
            bodyGrid.Children.Add(OnboardingTitle
                , 1, 2); //column,row 

            bodyGrid.Children.Add(Title
                , 1, 4); //column,row ;

            MainContainer.Children.Add(bodyGrid);

        }

        private void ConstructFooter()
        {
            // EndAndExpand pushes the footer to the bottom of the remaining space in
            // MainContainer.
            Grid footerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = UIHelper.ConvertPxToDip(25)
            };

            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // Two 100 px rows, of which only row 1 gets a child, so row 0 plus the 25 px row
            // spacing acts as space above the button.
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
            footerGrid.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });

            // The frame is 90 px high inside a 100 px row and acts as the button, since the tap
            // recognizer is attached to it rather than to the label.
            SecondaryButtonFrame = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.Tertiary.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                HasShadow = true

            };
            var stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand

            };
            var label = new CustomControls.CustomLabelMedium()
            {
                Text = "Leave songbook",
                TextColor = Color.FromHex(HarmonyStandards.Primary.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(17)

            };


            // The lambda forwards the tap to OnRemove with the frame as sender.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnRemove(s, e);
            };

            SecondaryButtonFrame.GestureRecognizers.Add(tapGestureRecognizer);
            stackLayout.Children.Add(label);
            SecondaryButtonFrame.Content = stackLayout;
            footerGrid.Children.Add(
            SecondaryButtonFrame, 1, 1
           );

            MainContainer.Children.Add(footerGrid);

        }

        void OnRemove(object sender, EventArgs e)
        {
            try
            {
                // The flag is set before the loading-screen call, so a second tap while removal is
                // under way returns here without doing anything.
                if (isRunning == true) return;
                isRunning = true;
                // Inside the loading-screen callback, the songbook is removed by id, SongBookPage
                // is pushed and the modal stack is popped. Navigation must follow removal so the
                // pushed page comes after the change.
                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    var songBookBll = new SongBook();
                    songBookBll.RemoveSongBook(SongBookId);
                    App.CurrentEvsaRix.PushToNavigationSafe<SongBookPage>(null);
                    Navigation.PopModalAsync();
                });
                // The popup itself is then dismissed with animation through the popup navigation
                // service.
                PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                // Clearing the flag lets the user tap again after a failure. The exception is
                // reported to App Center instead of being rethrown.
                isRunning = false;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Used by both close targets. The pop is animated, and async void is needed because this
        /// is an event handler.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the popup is shown, the remove guard starts clear, so a previous attempt
            // cannot block new taps.
            isRunning = false;
        }
    }
}
