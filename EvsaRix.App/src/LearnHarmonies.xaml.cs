/*
 * Shows a five-step guide to learning a vocal harmony, built entirely in code rather than in the
 * XAML layout. The constructor takes a starting step, then builds a navbar, a content section
 * (heading, tracker of five step images, subscript, illustration) and a footer with Try It and
 * Next Step buttons. The field currentStep is the shared state: the builders read it once, and the
 * tap handlers rewrite it along with the labels and image sources in place. Next Step advances and
 * wraps after step 5, a tracker tap jumps to that step, and Try It broadcasts the step through
 * MessagingCenter and pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvsaRix.App.CustomControls;
using EvsaRix.Models.Enums;
using EvsaRix.App.CustomControls.UIHelper;
using Microsoft.AppCenter.Crashes;
using EvsaRix.Platform.Interfaces.Analytics;
using Extensions = EvsaRix.Models.Enums.Extensions;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LearnHarmonies : ContentPage
    {
        /// <summary>
        /// Step shown on the page, read by both builders and every tap handler. Values 0 and 1 both
        /// display step 1. After NextStepSteps it equals the displayed step number, 1 to 5, and the
        /// tracker handlers set it to 1 to 5 directly. TryItSteps sends it unchanged, so 0 can
        /// reach subscribers.
        /// </summary>
        int currentStep;
        /// <summary>
        /// Recognizers for the two footer buttons. They are wired to their handlers in the
        /// constructor and attached to the frames in ConstructFooter.
        /// </summary>
        TapGestureRecognizer tryItGesture = new TapGestureRecognizer();
        TapGestureRecognizer nextStepGesture = new TapGestureRecognizer();
        public bool step1viewed = false;

        /// <summary>
        /// Created in ConstructContentView and later rewritten by the tap handlers. lblSubscript is
        /// assigned only when currentStep is between 0 and 5 at construction.
        /// </summary>
        CustomLabelMedium lblHeading, lblSubscript;
        /// <summary>
        /// Footer frames and labels, set in ConstructFooter. The handlers change btnText and
        /// nextStepText in place instead of rebuilding the footer.
        /// </summary>
        Frame btnFrame, nextStepFrame;
        CustomLabelMedium btnText, nextStepText;
        /// <summary>
        /// Nine-column grid holding the five step images at even columns. NextStepSteps adds images
        /// into it again at computed columns.
        /// </summary>
        Grid trackerGrid;
        /// <summary>
        /// Empty image created in the constructor and placed only by the fallback branch of
        /// NextStepSteps.
        /// </summary>
        Image trackerDot;
        /// <summary>
        /// Resolved through DependencyService in the constructor. NextStepSteps calls LogEvent on
        /// it without a null check, so an implementation must be registered for the running
        /// platform.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;

        /// <summary>
        /// Tracker images for the five steps. Every handler and the content builder set all five
        /// sources so that exactly one shows an Open variant and the rest show Closed variants.
        /// </summary>
        public Image step1 = new Image();
        public Image step2 = new Image();
        public Image step3 = new Image();
        public Image step4 = new Image();
        public Image step5 = new Image();

        /// <summary>
        /// One recognizer per tracker image, each wired to the NextStepsN handler that jumps
        /// straight to that step.
        /// </summary>
        TapGestureRecognizer nextStep1 = new TapGestureRecognizer();
        TapGestureRecognizer nextStep2 = new TapGestureRecognizer();
        TapGestureRecognizer nextStep3 = new TapGestureRecognizer();
        TapGestureRecognizer nextStep4 = new TapGestureRecognizer();
        TapGestureRecognizer nextStep5 = new TapGestureRecognizer();

        /// <summary>
        /// Large illustration under the subscript. Its source follows the current step, from
        /// LearnHarmonyImages.Step1 to Step5.
        /// </summary>
        public Image micMan = new Image();

        /// <summary>
        /// currentStep must be set before the Construct methods run, because the content and footer
        /// builders both read it. InitializeComponent must run before MainContainer and
        /// ScrollContainer are used, since those elements come from the XAML.
        /// </summary>
        public LearnHarmonies(int step)
        {
            currentStep = step;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // Handlers are attached here, before the builders add the recognizers to views, so
            // every tap already has a target once the page is shown.
            tryItGesture.Tapped += TryItSteps;
            nextStepGesture.Tapped += NextStepSteps;
            nextStep1.Tapped += NextSteps1;
            nextStep2.Tapped += NextSteps2;
            nextStep3.Tapped += NextSteps3;
            nextStep4.Tapped += NextSteps4;
            nextStep5.Tapped += NextSteps5;

            trackerDot = new Image();
            // Only iOS gets 30 units of top padding on the container. The Android case leaves the
            // defaults, and other platforms match no case.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    MainContainer.Padding = new Thickness(0, 30, 0, 0);
                    break;

                case Device.Android:

                    break;

            }
            MainContainer.Spacing = 0;

            // Each builder appends one section to MainContainer, so this call order is the
            // top-to-bottom order of navbar, content and footer.
            ConstructNavbar();
            ConstructContentView();
            ConstructFooter();

            // The background color is the string from HarmonyStandards.Background's description,
            // parsed as hex.
            ScrollContainer.BackgroundColor = Color.FromHex(Extensions.DescriptionAttribute(HarmonyStandards.Background));
        }

        public void loadNext(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds the top bar, with a title in the middle column and a back control in the left
        /// column, both in the first row.
        /// </summary>
        private void ConstructNavbar()
        {
            Grid navbar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = UIHelper.ConvertPxToDip(238),
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };

            // Rows of 161 and 65 px, 226 of the 238 px requested height. The columns split
            // 10/80/10 by star weight, so the title column takes 80% of the width.
            navbar.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(161) });
            navbar.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(65) });

            navbar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
            navbar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            navbar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            var CenterTitle = new CustomLabelMedium
            {
                Text = "Learn",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            navbar.Children.Add(CenterTitle, 1, 0);

            // One recognizer serves both the arrow image and the transparent box, so tapping
            // either one pops the page.
            var backGesture = new TapGestureRecognizer();
            backGesture.Tapped += (s, e) => btnBackTapped(s, e);

            var leftbackArrow = new Image()
            {
                Source = Extensions.DescriptionAttribute(UniversalImages.LEFTBACK),
                WidthRequest = 22,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            // On iOS the arrow and title move down 20 units, in addition to the 30 units of
            // container padding set in the constructor.
            if (Device.RuntimePlatform == Device.iOS)
            {

                leftbackArrow.Margin = new Thickness(10, 20, 0, 0);
                CenterTitle.Margin = new Thickness(0, 20, 0, 0);
            }


            leftbackArrow.GestureRecognizers.Add(backGesture);

            // A transparent 20 px box in the arrow's cell gives an extra tap target. It is added
            // before the arrow, so the arrow is drawn above it.
            var leftbackArrowButton = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(20),
                WidthRequest = UIHelper.ConvertPxToDip(20),
                BackgroundColor = Color.Transparent
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Matches the iOS offset of the arrow so the box stays aligned with it.
                leftbackArrowButton.Margin = new Thickness(0, 20, 0, 0);
            }

            leftbackArrowButton.GestureRecognizers.Add(backGesture);
            navbar.Children.Add(leftbackArrowButton, 0, 0);
            navbar.Children.Add(leftbackArrow, 0, 0);

            MainContainer.Children.Add(navbar);
        }

        /// <summary>
        /// Builds the middle section as four auto-height rows in the center column: heading, step
        /// tracker, subscript and illustration. Every step-dependent value is chosen from
        /// currentStep here. The same texts and images are repeated in the tap handlers, so a
        /// change to one step's text or image must be made in both places. Any exception is sent to
        /// App Center Crashes and swallowed. Because mainContent is added to the page last, a
        /// failure leaves the whole section off the page while the footer is still built.
        /// </summary>
        private void ConstructContentView()
        {
            try
            {
                Grid mainContent = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                };

                mainContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                mainContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                mainContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                mainContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                // Columns weighted 1/8/1 keep every item within the middle 80% of the width.
                mainContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                mainContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
                mainContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                //Steps Header
                var headerContainer = new Frame();
                headerContainer.VerticalOptions = LayoutOptions.Start;
                headerContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                headerContainer.BackgroundColor = Color.Transparent;
                headerContainer.HasShadow = false;

                var headerContent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                };

                // Step 0 is labelled as step 1. Any other value is printed as it is, so 3 gives
                // "Step 3".
                if (currentStep == 0)
                {
                    lblHeading = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "Step 1",
                        TextColor = Color.Black,
                        FontSize = UIHelper.FontSizeScaleConverter(16),
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };
                }
                else
                {
                    lblHeading = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "Step " + currentStep.ToString(),
                        TextColor = Color.Black,
                        FontSize = UIHelper.FontSizeScaleConverter(16),
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };
                }
                headerContent.Children.Add(lblHeading);

                headerContainer.Content = headerContent;

                mainContent.Children.Add(headerContainer, 1, 0);

                //Steps tracker
                var trackerContainer = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = UIHelper.ConvertPxToDip(80),
                    Margin = new Thickness(0, 0, 0, 0),
                };

                // The grid requests 495 x 62.194 px and has nine columns of 44.685 px each, about
                // 402 px in total. The images sit in columns 0, 2, 4, 6 and 8, and the odd columns
                // act as gaps.
                trackerGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = UIHelper.ConvertPxToDip(495),
                    HeightRequest = UIHelper.ConvertPxToDip(62.194),
                    BackgroundColor = Color.Transparent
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

                // Connecting line drawn behind the step images, with a requested width of 600 px.
                var trackerLineContainer = new Image
                {
                    Source = Extensions.DescriptionAttribute(TrackerImages.FieldLine),
                    WidthRequest = UIHelper.ConvertPxToDip(600),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                };

                // Each step image gets its own jump recognizer. This method is called only from
                // the constructor, so each recognizer is added once.
                step1.GestureRecognizers.Add(nextStep1);
                step2.GestureRecognizers.Add(nextStep2);
                step3.GestureRecognizers.Add(nextStep3);
                step4.GestureRecognizers.Add(nextStep4);
                step5.GestureRecognizers.Add(nextStep5);

                // Children.Add(view, left, right, top, bottom) spans the line across columns 0 to
                // 8 in row 0. The line is added first so the step images added after it are drawn
                // over it.
                trackerGrid.Children.Add(trackerLineContainer, 0, 9, 0, 1);
                trackerGrid.Children.Add(step1, 0, 0);
                trackerGrid.Children.Add(step2, 2, 0);
                trackerGrid.Children.Add(step3, 4, 0);
                trackerGrid.Children.Add(step4, 6, 0);
                trackerGrid.Children.Add(step5, 8, 0);

                trackerContainer.Children.Add(trackerGrid);
                mainContent.Children.Add(trackerContainer, 1, 1);

                // Picks which tracker image is Open and what the subscript says, with 0 and 1
                // sharing the step 1 branch. For a value outside 0 to 5 no branch runs, so
                // lblSubscript stays unassigned.
                if (currentStep == 1 || currentStep == 0)
                {
                    step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Open);
                    step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                    step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                    step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                    step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);

                    lblSubscript = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "LISTEN to the complete harmony.",
                        TextColor = Color.Gray,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                }
                else if (currentStep == 2)
                {
                    step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                    step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Open);
                    step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                    step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                    step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);

                    lblSubscript = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "FOCUS on your part alone.",
                        TextColor = Color.Gray,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                }
                else if (currentStep == 3)
                {
                    step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                    step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                    step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Open);
                    step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                    step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);

                    lblSubscript = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "LEARN your vocal parts relative to others.",
                        TextColor = Color.Gray,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                }
                else if (currentStep == 4)
                {
                    step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                    step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                    step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                    step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Open);
                    step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);

                    lblSubscript = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "PRACTICE singing your harmony with all other vocal parts.",
                        TextColor = Color.Gray,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                }
                else if (currentStep == 5)
                {
                    step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                    step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                    step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                    step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                    step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Open);

                    lblSubscript = new CustomLabelMedium
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "HOLD your harmony against the others.",
                        TextColor = Color.Gray,
                        FontSize = UIHelper.FontSizeScaleConverter(15),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                }

                // The subscript is wrapped in a transparent, shadowless frame and stack, the same
                // nesting used for the heading.
                var lblSubContainer = new Frame();
                lblSubContainer.VerticalOptions = LayoutOptions.StartAndExpand;
                lblSubContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                lblSubContainer.BackgroundColor = Color.Transparent;
                lblSubContainer.HasShadow = false;

                var lblSubContent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                };
                lblSubContent.Children.Add(lblSubscript);
                lblSubContainer.Content = lblSubContent;

                mainContent.Children.Add(lblSubContainer, 1, 2);

                // Illustration for the step, always 500 units wide. Again 0 and 1 share the step 1
                // image, and values outside 0 to 5 leave micMan without a source.
                if (currentStep == 1 || currentStep == 0)
                {
                    micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1);
                    micMan.WidthRequest = 500;
                    micMan.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else if (currentStep == 2)
                {
                    micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2);
                    micMan.WidthRequest = 500;
                    micMan.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else if (currentStep == 3)
                {
                    micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3);
                    micMan.WidthRequest = 500;
                    micMan.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else if (currentStep == 4)
                {
                    micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4);
                    micMan.WidthRequest = 500;
                    micMan.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else if (currentStep == 5)
                {
                    micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5);
                    micMan.WidthRequest = 500;
                    micMan.VerticalOptions = LayoutOptions.CenterAndExpand;
                }

                mainContent.Children.Add(micMan, 1, 3);
                // Added last, so the section reaches the page only if every step above completed.
                MainContainer.Children.Add(mainContent);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Builds the bottom section, with Try It in row 0 and Next Step in row 1 of the center
        /// column. Each button is a frame holding a centered label, and the recognizer sits on the
        /// frame, so the whole frame responds to taps.
        /// </summary>
        private void ConstructFooter()
        {
            Grid stepsFooter = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
            };

            // Three rows of 100, 100 and 95 px, of which only the first two hold buttons, so the
            // third adds space below. The columns split 8/84/8.
            stepsFooter.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
            stepsFooter.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(100) });
            stepsFooter.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(95) });

            stepsFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            stepsFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(84, GridUnitType.Star) });
            stepsFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });

            // Frame sized 560 x 90 px with 10 px corners. The same size is used for the Next Step
            // frame.
            btnFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FDA739"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false
            };
            btnFrame.GestureRecognizers.Add(tryItGesture);

            btnText = new CustomLabelMedium
            {
                Text = "Try It",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            btnFrame.Content = btnText;

            stepsFooter.Children.Add(btnFrame, 1, 0);

            nextStepFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#6899E0"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false
            };
            nextStepFrame.GestureRecognizers.Add(nextStepGesture);
            // A page opened on step 5 shows Start Over. This matches what NextStepSteps sets on
            // reaching step 5, where the next tap wraps back to step 1.
            if (currentStep == 5)
            {
                nextStepText = new CustomLabelMedium
                {
                    Text = "Start Over",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
            }
            else
            {
                nextStepText = new CustomLabelMedium
                {
                    Text = "Next Step",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
            }
            nextStepFrame.Content = nextStepText;

            stepsFooter.Children.Add(nextStepFrame, 1, 1);

            MainContainer.Children.Add(stepsFooter);
        }

        /// <summary>
        /// Returns to the previous page. The task from PopAsync is not awaited, so the catch sees
        /// only exceptions thrown before that task is returned.
        /// </summary>
        private void btnBackTapped(object sender, EventArgs e)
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

        /// <summary>
        /// Broadcasts the current step under the TryFiveSteps message and then leaves the page.
        /// MessagingCenter runs subscriber callbacks inside Send, so they receive the step before
        /// the pop starts. The value is whatever currentStep holds, which may be 0 if the page
        /// opened on step 0 and no step was tapped.
        /// </summary>
        private void TryItSteps(object sender, EventArgs e)
        {
            MessagingCenter.Send<LearnHarmonies,int>(this, "TryFiveSteps", currentStep);
            Navigation.PopAsync();
        }

        /// <summary>
        /// Advances the guide by one step and updates every step-dependent view in place. Each
        /// numbered branch shows step currentStep + 1 and then increments currentStep, so
        /// afterwards currentStep equals the displayed step. At 5 it first resets to 0 and logs the
        /// start-again event. The next test is a separate if, so the same tap then runs the 0
        /// branch, shows step 1 and leaves currentStep at 1.
        /// </summary>
        private void NextStepSteps(object sender, EventArgs e)
        {
            if (currentStep == 5)
            {
                currentStep = 0;
                // The event name is the description string of the FireBaseAnalyticEvents value.
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LHCLICKSTARTAGAIN.DescriptionAttribute());
            }
            
            // With currentStep 0 this shows step 1 and logs LHSTEPONE. A page opened at 0 already
            // showed step 1, so its first tap shows step 1 again and only the second tap reaches
            // step 2.
            if (currentStep == 0)
            {
                lblHeading.Text = "Step 1";
                btnText.Text = LearnHarmoniesEnum.TryIt.DescriptionAttribute();
                nextStepText.Text = LearnHarmoniesEnum.NextStep.DescriptionAttribute();
                step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Open);
                step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);

                // The column is currentStep, which is 0 here and matches where step1 was first
                // placed.
                trackerGrid.Children.Add(step1, currentStep, 0);
                lblSubscript.Text = "LISTEN to the complete harmony.";
                lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
                lblSubscript.TextColor = Color.Gray;
                micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1);
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LHSTEPONE.DescriptionAttribute());
                // The increment comes last so that the column above used the old value.
                currentStep = currentStep + 1;
            }
            else if(currentStep==1)
            {
                lblHeading.Text = "Step 2";
                btnText.Text = LearnHarmoniesEnum.TryIt.DescriptionAttribute();
                nextStepText.Text = LearnHarmoniesEnum.NextStep.DescriptionAttribute();
                step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Open);
                step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);
                // Column currentStep + 1 = 2 puts step2 back in its original slot.
                trackerGrid.Children.Add(step2, currentStep + 1, 0);

                lblSubscript.TextColor = Color.Gray;
                lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
                lblSubscript.Text = "FOCUS on your part alone.";
                micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2);
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LHSTEPTWO.DescriptionAttribute());
                currentStep = currentStep + 1;
            }
            else if (currentStep == 2)
            {
                lblHeading.Text = "Step 3";
                btnText.Text = LearnHarmoniesEnum.TryIt.DescriptionAttribute();
                nextStepText.Text = LearnHarmoniesEnum.NextStep.DescriptionAttribute();
                step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Open);
                step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);
                // Column currentStep + 2 = 4 matches where step3 was first placed.
                trackerGrid.Children.Add(step3, currentStep + 2, 0);
                lblSubscript.TextColor = Color.Gray;
                lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
                lblSubscript.Text = "LEARN your vocal parts relative to others.";
                micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3);
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LHSTEPTHREE.DescriptionAttribute());
                currentStep = currentStep + 1;
            }
            else if (currentStep == 3)
            {
                lblHeading.Text = "Step 4";
                btnText.Text = LearnHarmoniesEnum.TryIt.DescriptionAttribute();
                nextStepText.Text = LearnHarmoniesEnum.NextStep.DescriptionAttribute();
                step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Open);
                step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Closed);
                // Column currentStep + 3 = 6 matches where step4 was first placed.
                trackerGrid.Children.Add(step4, currentStep + 3, 0);

                lblSubscript.TextColor = Color.Gray;
                lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
                lblSubscript.Text = "PRACTICE singing your harmony with all other vocal parts.";
                micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4);
                fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.LHSTEPFOUR.DescriptionAttribute());
                currentStep = currentStep + 1;
            }
            else if (currentStep == 4)
            {
                // The footer label becomes Start Over, and unlike the earlier branches this one
                // logs no analytics event.
                lblHeading.Text = "Step 5";
                btnText.Text = LearnHarmoniesEnum.TryIt.DescriptionAttribute();
                nextStepText.Text = "Start Over";
                step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
                step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2Closed);
                step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3Closed);
                step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4Closed);
                step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5Open);
                // Column currentStep + 4 = 8, the last column, where step5 was first placed.
                trackerGrid.Children.Add(step5, currentStep + 4, 0);

                lblSubscript.TextColor = Color.Gray;
                lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
                lblSubscript.Text = "HOLD your harmony against the others.";
                micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5);
                // Only this branch sets the subscript margin, 5 units on top, and no other handler
                // resets it.
                lblSubscript.Margin = new Thickness(0, 5, 0, 0);
                currentStep = currentStep + 1;
            }
            else
            {
                // Reached only when currentStep is outside 0 to 5, because 5 was already turned
                // into 0 above. It sets the step 1 texts and illustration, places trackerDot at
                // column currentStep (a constructor value of 7 puts it in column 7) and leaves the
                // tracker sources as they were. It then sets currentStep to 0 without logging, so
                // the following tap runs the 0 branch.
                lblHeading.Text = "Step 1";
                btnText.Text = LearnHarmoniesEnum.TryIt.DescriptionAttribute();
                nextStepText.Text = LearnHarmoniesEnum.NextStep.DescriptionAttribute();
                trackerGrid.Children.Add(trackerDot, currentStep, 0);
                lblSubscript.Text = "LISTEN to the complete harmony.";
                lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
                lblSubscript.TextColor = Color.Gray;
                micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1);
                currentStep = 0;
            }
        }

        /// <summary>
        /// Jumps straight to step 1 when its tracker image is tapped. Unlike NextStepSteps it uses
        /// the Alt variants for all five tracker images, logs no analytics and leaves btnText
        /// alone. It sets currentStep to 1, so a later Next Step tap shows step 2.
        /// </summary>
        private void NextSteps1(object sender,EventArgs e)
        {
            step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1OpenAlt);
            step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2ClosedAlt);
            step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3ClosedAlt);
            step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4ClosedAlt);
            step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5ClosedAlt);
            micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1);
            lblHeading.Text = "Step 1";
            lblSubscript.Text = "LISTEN to the complete harmony.";
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            currentStep = 1;
            nextStepText.Text = "Next Step";
        }

        /// <summary>
        /// Jumps to step 2. step1 gets the plain Closed image while the other four use Alt
        /// variants, the same mix as NextSteps3 to NextSteps5. currentStep becomes 2, so Next Step
        /// then shows step 3.
        /// </summary>
        private void NextSteps2(object sender, EventArgs e)
        {
            step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
            step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2OpenAlt);
            step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3ClosedAlt);
            step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4ClosedAlt);
            step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5ClosedAlt);
            micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2);
            lblHeading.Text = "Step 2";
            currentStep = 2;
            lblSubscript.Text = "FOCUS on your part alone.";
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            nextStepText.Text = "Next Step";
        }

        /// <summary>
        /// Jumps to step 3 and sets currentStep to 3, so a Next Step tap afterwards shows step 4.
        /// </summary>
        private void NextSteps3(object sender, EventArgs e)
        {
            step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
            step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2ClosedAlt);
            step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3OpenAlt);
            step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4ClosedAlt);
            step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5ClosedAlt);
            micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3);
            lblHeading.Text = "Step 3";
            currentStep = 3;
            lblSubscript.Text = "LEARN your vocal parts relative to others.";
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            nextStepText.Text = "Next Step";
        }

        /// <summary>
        /// Jumps to step 4. A following Next Step runs the 4 branch of NextStepSteps, which shows
        /// step 5 and switches the footer to Start Over.
        /// </summary>
        private void NextSteps4(object sender, EventArgs e)
        {
            step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
            step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2ClosedAlt);
            step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3ClosedAlt);
            step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4OpenAlt);
            step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5ClosedAlt);
            micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4);
            lblHeading.Text = "Step 4";
            currentStep = 4;
            lblSubscript.Text = "PRACTICE singing your harmony with all other vocal parts.";
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            nextStepText.Text = "Next Step";
        }

        /// <summary>
        /// Jumps to the last step and shows Start Over. currentStep becomes 5, so the next Next
        /// Step tap resets to 0, logs the start-again event and lands on step 1 with currentStep at
        /// 1.
        /// </summary>
        private void NextSteps5(object sender, EventArgs e)
        {
            step1.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step1Closed);
            step2.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step2ClosedAlt);
            step3.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step3ClosedAlt);
            step4.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step4ClosedAlt);
            step5.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5OpenAlt);
            micMan.Source = Extensions.DescriptionAttribute(LearnHarmonyImages.Step5);
            lblHeading.Text = "Step 5";
            currentStep = 5;
            lblSubscript.Text = "HOLD your harmony against the others.";
            lblSubscript.HorizontalTextAlignment = TextAlignment.Center;
            nextStepText.Text = "Start Over";
        }
    }
}
