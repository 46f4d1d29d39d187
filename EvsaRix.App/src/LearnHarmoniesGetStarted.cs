/*
 * Builds a code-only intro page for a five-step harmony-learning flow and hands off to the
 * LearnHarmonies page. The constructor hides the system navigation bar, loads the XAML, and wires
 * tap handlers to recognizer fields. It then appends four sections to MainContainer in order: a
 * header with a back arrow, the heading and step tracker with an illustration, a "Get Started"
 * button, and a bottom spacer grid. Tapping a step icon swaps all five icons and the illustration
 * to show that step. Tapping the button logs an analytics event, pushes LearnHarmonies with Steps,
 * and then removes this page from the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DependencyService = Xamarin.Forms.DependencyService;
using EvsaRix.App.CustomControls.UIHelper;
using ObsaVia.DTO;
using Xamarin.Forms.Internals;
using EvsaRix.Models;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Models.Enums;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LearnHarmoniesGetStarted : ContentPage
    {
        public LearnHarmoniesGetStarted()
        {
            // The system bar is hidden for this page, so the grid built in ConstructNavbar
            // supplies the back arrow instead.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The platform implementation is resolved through Xamarin's DependencyService; it is
            // used only when the button is tapped in ProceedToSteps.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // The recognizer fields already exist here because field initializers run before the
            // constructor body. ConstructContentView and ConstructContentFooter attach these same
            // instances to the step images and the button frame later, so the handlers wired now
            // fire on those views.
            btnGesture.Tapped += ProceedToSteps;
            nextStep1.Tapped += NextSteps1;
            nextStep2.Tapped += NextSteps2;
            nextStep3.Tapped += NextSteps3;
            nextStep4.Tapped += NextSteps4;
            nextStep5.Tapped += NextSteps5;

            // Zero spacing lets the four sections appended below sit flush against each other.
            MainContainer.Spacing = 0;

            // On iOS only, the whole column gets 30 units of top padding; other platforms start at
            // the top edge.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Padding = new Thickness(0,30,0,0);
            }

            // Each Construct method appends to MainContainer, so the call order sets the vertical
            // order: header, content, button, spacer.
            ConstructNavbar();

            ConstructContentView();

            ConstructContentFooter();

            ConstructFooter();

            // Color.FromHex parses the string returned by the DarkOrange member's
            // DescriptionAttribute extension.
            absLayout.BackgroundColor = Color.FromHex(HarmonyStandards.DarkOrange.DescriptionAttribute());
        }
        #region Construct Navbar method
        private void ConstructNavbar()
        {
            // The two row heights below are 167 px and 71 px, which add up to the 238 px height
            // requested here, so the rows fill the header exactly once all three are converted
            // with ConvertPxToDip.
            var NavbarHeader = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(238),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            NavbarHeader.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(167) });
            NavbarHeader.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(71) });

            // The star weights 10/80/10 split the width by percentage; on a 360-unit-wide screen
            // that gives 36, 288 and 36.
            NavbarHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            NavbarHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            NavbarHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var MainTitle = new CustomControls.CustomLabelMedium
            {
                Text = "Learn",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // This transparent 20x20 box is an invisible tap target that sits in the same cell as
            // the back arrow.
            var button = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(20),
                WidthRequest = UIHelper.ConvertPxToDip(20),
                BackgroundColor = Color.Transparent,
            };

            // One recognizer is shared by the box and the arrow image, so tapping either one runs
            // btnBackTapped.
            var btnGestures = new TapGestureRecognizer();
            btnGestures.Tapped += (s, e) => btnBackTapped(s, e);

            button.GestureRecognizers.Add(btnGestures);

            var backIndicator = new Image
            {
                Source = UniversalImages.GreyAngleLeft.DescriptionAttribute(),
                WidthRequest = 22,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // These iOS-only margins push the header items 20 units down to match the extra top
            // padding set in the constructor.
            if (Device.RuntimePlatform == "iOS")
            {
                backIndicator.Margin = new Thickness(10, 20, 0, 0);
                MainTitle.Margin = new Thickness(0, 20, 0, 0);
                button.Margin = new Thickness(0, 20, 0, 0);
            }

            backIndicator.GestureRecognizers.Add(btnGestures);

            // Both views go into cell (0,0) and overlap. The arrow is added second, so it draws on
            // top, pushed to the right of the narrow first column by EndAndExpand.
            NavbarHeader.Children.Add(button, 0, 0);
            NavbarHeader.Children.Add(backIndicator, 0, 0);

            MainContainer.Children.Add(NavbarHeader);
        }
        #endregion

        #region Construct Content View method
        private void ConstructContentView()
        {
            // This wraps imageLocator so that the content section can expand between the header
            // and the button footer.
            var contentView = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };

            // Content goes into the odd rows: heading in row 1, description in row 3, tracker in
            // row 5, illustration in row 7. The small-weight rows 0, 2, 4 and 6 act as gaps.
            // Everything sits in the middle column, which gets 90 of the 100 star units of width.
            var imageLocator = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            imageLocator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });

            imageLocator.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            imageLocator.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });
            imageLocator.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            lblHeading = new CustomControls.CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "EvsaRix's 5 Steps to Learning and Holding Harmonies",
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            imageLocator.Children.Add(lblHeading, 1, 1);

            lblSubscript = new CustomControls.CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "The key to confident harmonizing is in your approach to the practice itself. This process is centered on how to learn through listening. Try it with any harmony at your own pace.",
                TextColor = Color.Gray,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            imageLocator.Children.Add(lblSubscript, 1, 3);

            StackLayout trackerView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(80),
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The grid has nine equal 44.685 px columns, about 402 px in total, inside a 495 px
            // width request. Step icons take the even columns 0, 2, 4, 6 and 8, and the odd
            // columns leave a gap between neighbouring icons.
            trackerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = UIHelper.ConvertPxToDip(495),
                HeightRequest = UIHelper.ConvertPxToDip(62.194),
                BackgroundColor = Color.Transparent,
            };

            trackerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(62.194) });

            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });
            trackerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = UIHelper.ConvertPxToDip(44.685) });

            // The tracker line is added to the grid before the icons, so the icons draw over it.
            var tracker = new Image
            {
                Source = TrackerImages.TrackerLine.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(600),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // Step 1 starts with an "active" file and the other steps with "inactive" files,
            // matching the page's starting point at the first step.
            step1 = new Image
            {
                Source = "hh_step_1_active.png",
                HeightRequest = UIHelper.ConvertPxToDip(44.685),
                WidthRequest = UIHelper.ConvertPxToDip(44.685),
            };

            // Each icon gets its own recognizer field; the constructor already attached the
            // matching NextStepsN handler.
            step1.GestureRecognizers.Add(nextStep1);

            step2 = new Image
            {
                Source = "hh_step_2_inactive.png",
                HeightRequest = UIHelper.ConvertPxToDip(44.685),
                WidthRequest = UIHelper.ConvertPxToDip(44.685),
            };

            step2.GestureRecognizers.Add(nextStep2);

            step3 = new Image
            {
                Source = "hh_step_3_inactive.png",
                HeightRequest = UIHelper.ConvertPxToDip(44.685),
                WidthRequest = UIHelper.ConvertPxToDip(44.685),
            };

            step3.GestureRecognizers.Add(nextStep3);

            step4 = new Image
            {
                Source = "hh_step_4_inactive.png",
                HeightRequest = UIHelper.ConvertPxToDip(44.685),
                WidthRequest = UIHelper.ConvertPxToDip(44.685),
            };

            step4.GestureRecognizers.Add(nextStep4);

            step5 = new Image
            {
                Source = "hh_step_5_inactive.png",
                HeightRequest = UIHelper.ConvertPxToDip(44.685),
                WidthRequest = UIHelper.ConvertPxToDip(44.685),
            };

            step5.GestureRecognizers.Add(nextStep5);

            // The overload takes left, right, top and bottom with exclusive ends, so the line
            // spans columns 0 through 8 of row 0.
            trackerGrid.Children.Add(tracker, 0, 9, 0, 1);
            trackerGrid.Children.Add(step1, 0, 0);
            trackerGrid.Children.Add(step2, 2, 0);
            trackerGrid.Children.Add(step3, 4, 0);
            trackerGrid.Children.Add(step4, 6, 0);
            trackerGrid.Children.Add(step5, 8, 0);

            trackerView.Children.Add(trackerGrid);

            imageLocator.Children.Add(trackerView, 1, 5);

            // NextSteps1 through NextSteps5 replace this illustration's Source. The -10 top margin
            // pulls it 10 units up into the gap row above.
            micMan = new Image
            {
                Source = LearnHarmonyImages.MicMan.DescriptionAttribute(),
                WidthRequest = 600,
                Margin = new Thickness(0, -10, 0, 0)
            };

            imageLocator.Children.Add(micMan, 1, 7);

            contentView.Children.Add(imageLocator);

            MainContainer.Children.Add(contentView);
        }
        #endregion

        #region Construct Content Footer Method
        /// <summary>
        /// The horizontal padding is converted from 95 px on each side, while the 38 top padding is
        /// used unconverted.
        /// </summary>
        public void ConstructContentFooter()
        {
            var contentFooter = new StackLayout
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(95), 38, UIHelper.ConvertPxToDip(95), 0),
                BackgroundColor = Color.Transparent,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(270)
            };

            // This orange Frame acts as the "Get Started" button. The CornerRadius value is cast
            // because Frame.CornerRadius is a float. The frame's tap is routed through btnGesture
            // to ProceedToSteps.
            btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FDA739"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = false
            };

            // This adds the same recognizer instance whose Tapped event the constructor bound to
            // ProceedToSteps.
            btnFrame.GestureRecognizers.Add(this.btnGesture);

            btnText = new CustomControls.CustomLabelMedium
            {
                Text = "Get Started",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            btnFrame.Content = btnText;

            contentFooter.Children.Add(btnFrame);

            MainContainer.Children.Add(contentFooter);
        }
        #endregion

        #region Construct footer method
        private void ConstructFooter()
        {
            // No children are added to this grid, so it only reserves space at the bottom. Its 200
            // px height request is larger than its two rows, which add up to 65 + 90 = 155 px.
            var footer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(200),
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0)
            };

            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(65) });
            footer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });

            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(84, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });

            MainContainer.Children.Add(footer);
        }
        #endregion

        #region Events method
        /// <summary>
        /// Pops this page and returns to the page below it on the navigation stack. The returned
        /// task is not awaited.
        /// </summary>
        void btnBackTapped(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// isProceeding is set on the first tap and not cleared, so repeated taps before the page
        /// is gone do nothing. The work is posted to the main thread, and the analytics event is
        /// logged before navigation. The page is removed only after PushAsync completes, so going
        /// back from LearnHarmonies skips this intro page. Steps is passed through unchanged and
        /// holds 1 as initialized.
        /// </summary>
        async void ProceedToSteps(object sender, EventArgs e)
        {
            if (isProceeding)
                return;
            isProceeding = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LearnHarmoniesScreentButtonTapped.DescriptionAttribute());
                await Navigation.PushAsync(new LearnHarmonies(Steps));
                Navigation.RemovePage(this);
            });
        }

        /// <summary>
        /// Tapping step 1 resets the tracker: all five icons use their "Play" images, and the
        /// illustration returns to the MicMan image set at construction.
        /// </summary>
        private void NextSteps1(object sender, EventArgs e)
        {
            step1.Source = LearnHarmonyImages.StepOnePlay.DescriptionAttribute();
            step2.Source = LearnHarmonyImages.StepTwoPlay.DescriptionAttribute();
            step3.Source = LearnHarmonyImages.StepThreePlay.DescriptionAttribute();
            step4.Source = LearnHarmonyImages.StepFourPlay.DescriptionAttribute();
            step5.Source = LearnHarmonyImages.StepFivePlay.DescriptionAttribute();
            micMan.Source = LearnHarmonyImages.MicMan.DescriptionAttribute();
        }

        /// <summary>
        /// For steps 2 to 5, step 1 shows its played indicator, the tapped step shows its own
        /// selected image, and the rest show "Play" images. No current step is stored and every
        /// handler sets all six images, so the steps can be tapped in any order.
        /// </summary>
        private void NextSteps2(object sender, EventArgs e)
        {
            step1.Source = LearnHarmonyImages.StepOnePlayedIndicator.DescriptionAttribute();
            step2.Source = LearnHarmonyImages.StepTwo.DescriptionAttribute();
            step3.Source = LearnHarmonyImages.StepThreePlay.DescriptionAttribute();
            step4.Source = LearnHarmonyImages.StepFourPlay.DescriptionAttribute();
            step5.Source = LearnHarmonyImages.StepFivePlay.DescriptionAttribute();
            micMan.Source = LearnHarmonyImages.SpeakerAndMic.DescriptionAttribute();
        }

        /// <summary>
        /// Step 3 is selected and the illustration changes to the white-circle mic image.
        /// </summary>
        private void NextSteps3(object sender, EventArgs e)
        {
            step1.Source = LearnHarmonyImages.StepOnePlayedIndicator.DescriptionAttribute();
            step2.Source = LearnHarmonyImages.StepTwoPlay.DescriptionAttribute();
            step3.Source = LearnHarmonyImages.StepThreeActive.DescriptionAttribute();
            step4.Source = LearnHarmonyImages.StepFourPlay.DescriptionAttribute();
            step5.Source = LearnHarmonyImages.StepFivePlay.DescriptionAttribute();
            micMan.Source = LearnHarmonyImages.WhiteCircleMic.DescriptionAttribute();
        }

        /// <summary>
        /// Step 4 is selected and the illustration changes to its step-four image.
        /// </summary>
        private void NextSteps4(object sender, EventArgs e)
        {
            step1.Source = LearnHarmonyImages.StepOnePlayedIndicator.DescriptionAttribute();
            step2.Source = LearnHarmonyImages.StepTwoPlay.DescriptionAttribute();
            step3.Source = LearnHarmonyImages.StepThreePlay.DescriptionAttribute();
            step4.Source = LearnHarmonyImages.StepFourActive.DescriptionAttribute();
            step5.Source = LearnHarmonyImages.StepFivePlay.DescriptionAttribute();
            micMan.Source = LearnHarmonyImages.WhiteStepFour.DescriptionAttribute();
        }
        /// <summary>
        /// Step 5 is selected and the illustration changes to the white man image.
        /// </summary>
        private void NextSteps5(object sender, EventArgs e)
        {
            step1.Source = LearnHarmonyImages.StepOnePlayedIndicator.DescriptionAttribute();
            step2.Source = LearnHarmonyImages.StepTwoPlay.DescriptionAttribute();
            step3.Source = LearnHarmonyImages.StepThreePlay.DescriptionAttribute();
            step4.Source = LearnHarmonyImages.StepFourPlay.DescriptionAttribute();
            step5.Source = LearnHarmonyImages.StepFiveActive.DescriptionAttribute();
            micMan.Source = LearnHarmonyImages.WhiteMan.DescriptionAttribute();
        }
        #endregion

        #region Global Variables
        /// <summary>
        /// ConstructContentView replaces these placeholder images before any tap can happen. The
        /// step handlers therefore change the images that actually sit in the tracker grid, since
        /// only those carry the recognizers.
        /// </summary>
        public Image step1 = new Image();
        public Image step2 = new Image();
        public Image step3 = new Image();
        public Image step4 = new Image();
        public Image step5 = new Image();
        public Image micMan = new Image();
        /// <summary>
        /// This value is passed to the LearnHarmonies constructor; nothing on this page changes it.
        /// </summary>
        private int Steps = 1;
        /// <summary>
        /// This flag blocks repeated navigation from ProceedToSteps once it is set.
        /// </summary>
        private bool isProceeding;
        /// <summary>
        /// The recognizers are created at field initialization so the constructor can wire handlers
        /// and the Construct methods can attach them to views, both using the same instances.
        /// </summary>
        private TapGestureRecognizer btnGesture = new TapGestureRecognizer();
        private TapGestureRecognizer nextStep1 = new TapGestureRecognizer();
        private TapGestureRecognizer nextStep2 = new TapGestureRecognizer();
        private TapGestureRecognizer nextStep3 = new TapGestureRecognizer();
        private TapGestureRecognizer nextStep4 = new TapGestureRecognizer();
        private TapGestureRecognizer nextStep5 = new TapGestureRecognizer();
        private CustomControls.CustomLabelMedium lblHeading;
        private CustomControls.CustomLabelMedium lblSubscript;
        private Grid trackerGrid;
        private Frame btnFrame;
        private CustomControls.CustomLabelMedium btnText;
        /// <summary>
        /// Assigned once in the constructor and read only in ProceedToSteps.
        /// </summary>
        private readonly IFireAnalyticalEvents fireAnalyticalEvents;
        #endregion
    }
}
