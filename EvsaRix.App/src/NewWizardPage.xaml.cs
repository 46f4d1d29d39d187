/*
 * Walks the user through the automap questions of a song's wizard session, one screen at a time,
 * and sends the collected answers once the last question set is done. For each question set it
 * first asks which vocal staff the user sings on. It then asks which part they take for each
 * harmony entry of the chosen staff, where each entry is an int read as a part count. The
 * selection handlers record the choice in the session's AutomapAnswers and enable Next; HandleTap
 * then reads the shared cursor fields (current set, staff, harmony, and whether a staff question
 * is showing) to choose MoveStaff or MoveHarmony, and OnBackButtonPressed walks the same cursor
 * backwards. After the last set, the answers are copied into a DTO and posted on a background task
 * behind a loader popup, and the page is replaced by calibration, practice or a failure popup.
 */
using System;
using EvsaRix.Models.Enums;
using EvsaRix.Sheetmusic;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.SongLibrary;
using System.Linq;
using EvsaRix.App.CustomControls.UIHelper;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using EvsaRix.Models;
using Staff = EvsaRix.Sheetmusic.Staff;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewWizardPage : ContentPage
    {
        /// <summary>
        /// These recognizers are created once and each is shared by every control it is added to.
        /// nextClicked serves both the Next label and the Next arrow, optionSelected every staff
        /// answer frame, and harmonySelected every harmony answer frame. The handlers tell the
        /// frames apart through the sender and its StyleId.
        /// </summary>
        TapGestureRecognizer nextClicked = new TapGestureRecognizer();
        TapGestureRecognizer optionSelected = new TapGestureRecognizer();
        TapGestureRecognizer harmonySelected = new TapGestureRecognizer();

        /// <summary>
        /// Picture above the question. Each render method and each back step swaps its source and
        /// size to match the staff count or harmony value being asked about.
        /// </summary>
        Image TopImage;

        /// <summary>
        /// Heading of the question on screen. Every render builds a new label, so this field only
        /// refers to the latest one.
        /// </summary>
        CustomControls.CustomLabelMedium lblHeading;

        Frame btnFrame;
        /// <summary>
        /// Holders for the heading and the answer frames. Each render creates new instances and
        /// puts them in body rows 2 and 4, so the previous ones must be removed from BodyGrid
        /// first; otherwise both sets would occupy the same cells.
        /// </summary>
        StackLayout AnswerStack, AnswerHeaderStack;

        /// <summary>
        /// Its WizzardSession supplies the question sets and receives the answers. It is set in the
        /// constructor before ConstructBody reads it.
        /// </summary>
        Song mySong;
        /// <summary>
        /// Running 1-based option number used while building answer frames. Each frame's StyleId
        /// and label text come from it, and both render methods reset it to 1.
        /// </summary>
        int count;

        Grid navBarGrid;
        Grid BodyGrid;
        /// <summary>
        /// Scratch reference to the frame being built in a render loop. Each frame stays on screen
        /// because AnswerStack holds it, not because of this field.
        /// </summary>
        Frame NumberAnswer;

        /// <summary>
        /// Next arrow and label. Both start disabled and are enabled by the two selection handlers.
        /// MoveStaff and MoveHarmony disable them again whenever they render a new question.
        /// </summary>
        Image nextButton;
        CustomControls.CustomLabelMedium btnText;


        /// <summary>
        /// Holds the frame that is currently highlighted, despite its name. The next selection
        /// paints it back to grey with black text before highlighting the new frame. It is not
        /// cleared between questions, so it may refer to a frame no longer on screen, and
        /// repainting that frame has no visible effect.
        /// </summary>
        public Frame unSelectedOption;

        /// <summary>
        /// Cursor fields: the question set being asked, the staff chosen for it (null after a "No"
        /// or "Not applicable" answer), and the current harmony entry. The harmony question offers
        /// as many numbered parts as this value.
        /// </summary>
        AutomapQuestions CurrentQuestionSet;
        Staff CurrentQuestionStaff;
        int CurrentQuestionHarmony;
        /// <summary>
        /// True while a staff question is shown and false while a harmony question is shown. Only
        /// the two render methods set it, and HandleTap, MoveHarmony and OnBackButtonPressed branch
        /// on it.
        /// </summary>
        bool isCurrentQuestionForStaff = false;

        /// <summary>
        /// Expects the song's session to hold at least one question set whose first staff exists,
        /// because ConstructBody dereferences both directly.
        /// </summary>
        public NewWizardPage(Song song)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // mainScrollview and MainContainer come from the page's XAML, so they can only be used
            // after InitializeComponent has run.
            InitializeComponent();

            nextClicked.Tapped += HandleTap;

            optionSelected.Tapped += SelectedOption;

            harmonySelected.Tapped += HarmonyOptionSelected;

            mySong = song;

            // iOS gets 30/20 top and bottom margins and other platforms get 20/10. These values
            // are applied as they are, without ConvertPxToDip.
            if (Device.RuntimePlatform == "iOS")
            {
                mainScrollview.Margin = new Thickness(0, 30, 0, 20);
            }
            else
            {
                mainScrollview.Margin = new Thickness(0, 20, 0, 10);
            }

            // The three builders append to MainContainer in this order, which is the top-to-bottom
            // order on screen. The footer must exist before any tap, since the navigation methods
            // use btnText and nextButton.
            ConstructNavbar();
            ConstructBody();
            ConstructFooter();
        }

        /// <summary>
        /// Builds a two-row grid with columns split 1:8:1 and puts the back arrow in the top-left
        /// cell.
        /// </summary>
        void ConstructNavbar()
        {
            navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };

            navBarGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(80)
            });
            navBarGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(30)
            });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(8, GridUnitType.Star)
            });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // Invisible box that uses negative margins to spread beyond the arrow and enlarge the
            // back tap area. It shares one recognizer with the arrow image, so tapping either one
            // behaves the same.
            BoxView backBox = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent,
            };

            var backTappGesture = new TapGestureRecognizer();

            backTappGesture.Tapped += (s, e) =>
            {
                // Reuses the hardware back logic, so the on-screen arrow steps back through the
                // questions the same way. The bool it returns is ignored here.
                OnBackButtonPressed();
            };
            backBox.GestureRecognizers.Add(backTappGesture);

            Image backButton = new Image
            {
                Source = UniversalImages.EmergencyBack.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };

            backButton.GestureRecognizers.Add(backTappGesture);

            navBarGrid.Children.Add(backBox, 0, 0);
            navBarGrid.Children.Add(backButton, 0, 0);

            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// Body layout: row 0 is auto-sized for TopImage, rows 1 and 3 are fixed spacers, row 2
        /// (150 px) holds the heading, row 4 is auto-sized for the answer frames, and row 5 is a
        /// bottom gap. The 1:8:1 columns keep the content in the middle column.
        /// </summary>
        void ConstructBody()
        {
            BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0)
            };

            BodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            BodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(20)
            });
            BodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(150)
            });
            BodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(20)
            });
            BodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            BodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(40)
            });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(8, GridUnitType.Star)
            });
            BodyGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            TopImage = new Image
            {
                WidthRequest = UIHelper.ConvertPxToDip(300),
                HeightRequest = UIHelper.ConvertPxToDip(300),
                Margin = new Thickness(0, 0, 0, 0)
            };
            BodyGrid.Children.Add(TopImage, 0, 0);
            // Spans all three columns so the picture is centred on the full width rather than just
            // the middle column.
            Grid.SetColumnSpan(TopImage, 3);

            // The wizard starts at the first set, its first staff and that staff's first harmony
            // entry. FirstOrDefault on the int list gives 0 when there are no entries.
            // SelectedOption replaces these starting values once the user picks a staff.
            CurrentQuestionSet = mySong.WizzardSession.AutomapQuestions.FirstOrDefault();
            CurrentQuestionStaff = CurrentQuestionSet.Staves.FirstOrDefault();
            CurrentQuestionHarmony = CurrentQuestionStaff.Harmonies.FirstOrDefault();

            RenderStaffQuestions();

            MainContainer.Children.Add(BodyGrid);
        }

        /// <summary>
        /// Shows the staff question for CurrentQuestionSet: one frame per staff plus a final
        /// negative frame, all wired to SelectedOption. With three staves it adds "1 (top)", "2",
        /// "3" and "Not applicable", with StyleIds 1, 2, 3 and 0. With one staff it adds "Yes"
        /// (StyleId 1) and "No" (StyleId 0).
        /// </summary>
        void RenderStaffQuestions()
        {
            isCurrentQuestionForStaff = true;

            // One or two staves use a 300 px picture. Three staves use the three-staff picture at
            // 450 px, and any other count, including zero or more than four, uses the four-staff
            // picture at 450 px.
            if (CurrentQuestionSet.Staves.Count() == 1)
            {
                TopImage.Source = WizardImages.OneStaff.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
            }
            else if (CurrentQuestionSet.Staves.Count() == 2)
            {
                TopImage.Source = WizardImages.TwoStaff.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
            }
            else if (CurrentQuestionSet.Staves.Count() == 3)
            {
                TopImage.Source = WizardImages.ThreeStaff.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(450);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(450);
            }
            else
            {
                TopImage.Source = WizardImages.FourStaff.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(450);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(450);
            }

            AnswerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 5, 0, 10)
            };
            AnswerHeaderStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };

            lblHeading = new CustomControls.CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // A single staff turns the question into yes or no. Otherwise the staff count is
            // written into the heading.
            if (CurrentQuestionSet.Staves.Count() == 1)
            {
                lblHeading.Text = "When there is a single staff in your song, do you sing on it?";
            }
            else
            {
                lblHeading.Text = "In your song, when there are " + CurrentQuestionSet.Staves.Count().ToString() + " vocal staves, which staff are you on?";
            }

            AnswerHeaderStack.Children.Add(lblHeading);


            count = 1;
            // StyleId carries the 1-based staff number, which SelectedOption parses and uses to
            // pick Staves[Choice - 1]. The label shows "Yes" for a single staff and otherwise the
            // number, with " (top)" added to the first.
            for (var i = 0; i < CurrentQuestionSet.Staves.Count; i++)
            {
                NumberAnswer = new Frame
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    StyleId = count.ToString(),
                    BackgroundColor = Color.FromHex("#F3F3F3"),
                    BorderColor = Color.FromHex("#E3E3E3"),
                    HeightRequest = UIHelper.ConvertPxToDip(90),
                    WidthRequest = UIHelper.ConvertPxToDip(560),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                    HasShadow = false
                };

                CustomControls.CustomLabelMedium numberLbl = new CustomControls.CustomLabelMedium
                {
                    Text = CurrentQuestionSet.Staves.Count== 1 ? "Yes" : count.ToString(),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex("#000000"),
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(15, 0, 0, 0)
                };


                if (CurrentQuestionSet.Staves.Count > 1 && count == 1)
                {
                    numberLbl.Text =  count.ToString()+" (top)";
                }
                NumberAnswer.GestureRecognizers.Add(optionSelected);

                NumberAnswer.Content = numberLbl;
                AnswerStack.Children.Add(NumberAnswer);

                count++;
            }

            // Negative answer with StyleId "0". SelectedOption treats 0 as "no staff": it removes
            // the answer entry and clears CurrentQuestionStaff.
            NumberAnswer = new Frame
            {
                StyleId = "0",
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F3F3F3"),
                BorderColor = Color.FromHex("#E3E3E3"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = false
            };

            NumberAnswer.GestureRecognizers.Add(optionSelected);

            CustomControls.CustomLabelMedium notNumberLbl = new CustomControls.CustomLabelMedium
            {
                Text =  CurrentQuestionSet.Staves.Count == 1 ? "No" : "Not applicable",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("#000000"),
                FontSize = UIHelper.FontSizeScaleConverter(12),
                Margin = new Thickness(15, 0, 0, 0)
            };

            NumberAnswer.Content = notNumberLbl;
            AnswerStack.Children.Add(NumberAnswer);


            // The heading goes in the middle column of row 2 and the answers in the middle column
            // of row 4, matching the rows set up in ConstructBody.
            BodyGrid.Children.Add(AnswerHeaderStack, 1, 2);

            BodyGrid.Children.Add(AnswerStack, 1, 4);
        }

        /// <summary>
        /// Shows the part question for CurrentQuestionHarmony: that many numbered frames plus a
        /// negative frame with StyleId 0, all wired to HarmonyOptionSelected. A value of 3 gives "1
        /// (top)", "2", "3" and "Not applicable", and a value of 1 gives "Yes" and "No". A value of
        /// 0 yields only the "Not applicable" frame.
        /// </summary>
        void RenderHarmonyQuestions()
        {
            isCurrentQuestionForStaff = false;

            // Values 1, 2 and 3 each have their own picture, and every other value shares the
            // fourth. All of them are sized at 300 px.
            if(CurrentQuestionHarmony == 1)
            {
                TopImage.Source = WizardImages.StaffHarmony1.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
            }
            else if (CurrentQuestionHarmony == 2)
            {
                TopImage.Source = WizardImages.StaffHarmony2.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
            }
            else if (CurrentQuestionHarmony == 3)
            {
                TopImage.Source = WizardImages.StaffHarmony3.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
            }
            else
            {
                TopImage.Source = WizardImages.StaffHarmony4.DescriptionAttribute();
                TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
            }

            AnswerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            AnswerHeaderStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 10)
            };


            // The fixed 180 px height keeps the heading row the same size whether the short
            // one-part text or the longer harmony text is shown.
            lblHeading = new CustomControls.CustomLabelMedium
            {
                Text = CurrentQuestionHarmony == 1 ? "When that staff has a single vocal part on it, do you sing that vocal part?" : "When there is a " + CurrentQuestionHarmony.ToString() + "-part harmony on that staff, which vocal part is yours?",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HeightRequest = UIHelper.ConvertPxToDip(180),
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.CenterAndExpand

            };

            AnswerHeaderStack.Children.Add(lblHeading);

            count = 1;
            for (var i = 0; i < CurrentQuestionHarmony; i++)
            {
                NumberAnswer = new Frame
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    StyleId = count.ToString(),
                    BackgroundColor = Color.FromHex("#F3F3F3"),
                    BorderColor = Color.FromHex("#E3E3E3"),
                    HeightRequest = UIHelper.ConvertPxToDip(90),
                    WidthRequest = UIHelper.ConvertPxToDip(560),
                    CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                    HasShadow = false
                };

                CustomControls.CustomLabelMedium numberLbl = new CustomControls.CustomLabelMedium
                {
                    Text = CurrentQuestionHarmony == 1 ? "Yes" : count.ToString(),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex("#000000"),
                    FontSize = UIHelper.FontSizeScaleConverter(12),
                    Margin = new Thickness(15, 0, 0, 0)
                };

                if (CurrentQuestionHarmony > 1 && count == 1)
                {
                    numberLbl.Text = count.ToString() + " (top)";
                }

                // These frames use harmonySelected, so their StyleId is stored as the Choice for
                // Part = CurrentQuestionHarmony.
                NumberAnswer.GestureRecognizers.Add(harmonySelected);

                NumberAnswer.Content = numberLbl;
                AnswerStack.Children.Add(NumberAnswer);

                count++;
            }

            NumberAnswer = new Frame
            {
                StyleId = "0",
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F3F3F3"),
                BorderColor = Color.FromHex("#E3E3E3"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = false
            };

            NumberAnswer.GestureRecognizers.Add(harmonySelected);

            CustomControls.CustomLabelMedium notNumberLbl = new CustomControls.CustomLabelMedium
            {
                Text = CurrentQuestionHarmony == 1 ? "No" : "Not applicable",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("#000000"),
                FontSize = UIHelper.FontSizeScaleConverter(12),
                Margin = new Thickness(15, 0, 0, 0)
            };

            NumberAnswer.Content = notNumberLbl;
            AnswerStack.Children.Add(NumberAnswer);

            BodyGrid.Children.Add(AnswerHeaderStack, 1, 2);

            BodyGrid.Children.Add(AnswerStack, 1, 4);
        }
        /// <summary>
        /// Builds the footer grid with the Next label and arrow right-aligned in the middle column,
        /// placed below the body by MainContainer's order.
        /// </summary>
        void ConstructFooter()
        {
            Grid FooterGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            // iOS adds a second 30 px row beneath the button row, which leaves extra space under
            // Next on that platform.
            if (Device.RuntimePlatform == "iOS")
            {
                FooterGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = UIHelper.ConvertPxToDip(65)
                });
                FooterGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = UIHelper.ConvertPxToDip(30)
                });
            }
            else
            {
                FooterGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = UIHelper.ConvertPxToDip(65)
                });
            }

            FooterGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            FooterGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(8, GridUnitType.Star)
            });
            FooterGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            StackLayout btnStack = new StackLayout
            {

                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };

            btnFrame = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                VerticalOptions = LayoutOptions.EndAndExpand,
                 HasShadow =  false
            };



            // Starts disabled. Only SelectedOption and HarmonyOptionSelected enable it, once an
            // answer frame has been tapped.
            btnText = new CustomControls.CustomLabelMedium
            {
                Text = "Next",
                TextColor = Color.FromHex("#FDA739"),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                IsEnabled = false
            };

            btnText.GestureRecognizers.Add(nextClicked);

            // Starts disabled like the label and shares nextClicked with it, so either one
            // triggers HandleTap.
            nextButton = new Image
            {
                Source = UniversalImages.NextArrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, -4),
                IsEnabled = false
            };

            nextButton.GestureRecognizers.Add(nextClicked);

            btnStack.Children.Add(btnText);
            btnStack.Children.Add(nextButton);

            btnFrame.Content = btnStack;

            FooterGrid.Children.Add(btnFrame, 1, 0);

            MainContainer.Children.Add(FooterGrid);
        }

         /// <summary>
         /// Decides the next step after an answer. For a staff whose harmony list is [2, 3]: the
         /// staff question leads to the 2-part question, then the 3-part question, and since 3 is
         /// the last entry the next tap moves to the next set.
         /// </summary>
         void HandleTap(object sender, System.EventArgs e)
        {

            //Check if next question is related to this staff. else put user on next staff.

            BodyGrid.Children.Remove(AnswerStack);
            BodyGrid.Children.Remove(AnswerHeaderStack);
            // Leaves the current set when the last harmony question of the staff has just been
            // answered, or when the staff answer leaves no harmonies to ask about. After "No" or
            // "Not applicable" CurrentQuestionStaff is null, so the count falls back to 0 here.
            if ((isCurrentQuestionForStaff == false && CurrentQuestionHarmony == CurrentQuestionStaff.Harmonies.Last()) || 
                (isCurrentQuestionForStaff == true && (CurrentQuestionStaff?.Harmonies.Count() ?? 0) == 0)) //advance staff.
            {
                MoveStaff();
            }
            else
            {
                // A staff whose only harmony entry is 1 is never asked about: PopulateAnswer(1)
                // records choice 1 for part 1 and the wizard moves on. Any other staff goes to
                // MoveHarmony, which on the first call shows the harmony that SelectedOption
                // already set.
                if (CurrentQuestionStaff.Harmonies.Count() > 1 || CurrentQuestionHarmony != 1)
                {
                    MoveHarmony();
                }
                else
                {
                    PopulateAnswer(1);
                    //next staff
                    MoveStaff();
                }
                
            }

        }

        /// <summary>
        /// After the last set, submits all answers and leaves the page. Otherwise it advances to
        /// the next set and shows its staff question.
        /// </summary>
        void MoveStaff()
        {
            if (CurrentQuestionSet == mySong.WizzardSession.AutomapQuestions.Last())
            {
                //Post everything to server after completing all sets.
                //We need to popup a loader
                SongList bll = new SongList();
                // Copies the session answers into the SongLibrary model types for sending. Each
                // entry keeps its staff choice, staff count and per-part choices.
                AutoMapAnswersDTO answers = new AutoMapAnswersDTO
                {
                    Answers = mySong.WizzardSession.AutomapAnswers.Select(f => new AutoMapAnswer
                    {
                        StaffChoice = f.StaffChoice,
                        StaffCount = f.StaffCount,
                        Harmonies = f.Harmonies.Select(c => new EvsaRix.Models.SongLibrary.HarmonyChoice
                        {
                            Choice = c.Choice,
                            Part = c.Part
                        }).ToList()
                    }).ToList()
                };

                var loadingPage = new TempoLoader(true, "We're creating your vocal part now... " + Environment.NewLine + " " + Environment.NewLine + " Hang tight. This could take a few moments.");

                // The send and the navigation that follows run inside this job.
                // ExecuteWhileTempoLoader runs the job on a background task and dismisses the
                // loader when it completes.
                ExecuteWhileTempoLoader(() =>
                {
                    // On success the loader text changes to the rehearsal message and the next
                    // page is chosen below. On failure FailedPartMappingPopup is shown. In both
                    // cases this wizard page is removed through App.CurrentEvsaRix.
                    if(bll.SendAutoMapAnswers(mySong.ID, answers).XmlSuccess)
                    {
                        //Load the practice space.

                        loadingPage.UpdateText("We're setting up your rehearsal space... " + Environment.NewLine + " " + Environment.NewLine + " Hang tight. This could take a few moments.");
                        // A record delay of 0 sends the user to CalibrationStartPage with the
                        // song. Any other value opens practice directly.
                        if (EvsaRix.App.Enigne.Manager.CommsManager.GetRecordDelay() == 0)
                        {
                            App.CurrentEvsaRix.PushToNavigationSafeWithConstructor<CalibrationStartPage, Song>(mySong);
                            App.CurrentEvsaRix.RemovePageSafe(this);
                        }
                        else
                        {
                            App.CurrentEvsaRix.PushToPracticeSafe(mySong);
                            App.CurrentEvsaRix.RemovePageSafe(this);
                        }
                    }
                    else
                    {
                        Navigation.PushPopupAsync(new FailedPartMappingPopup(mySong));
                        App.CurrentEvsaRix.RemovePageSafe(this);
                    }
                }, loadingPage);
                
            }
            else
            {
                // Moves to the next set by position in AutomapQuestions. CurrentQuestionStaff
                // still refers to the previous set until SelectedOption sets it, which is also
                // what re-enables Next.
                var CurrentIndex = mySong.WizzardSession.AutomapQuestions.IndexOf(CurrentQuestionSet);
                CurrentQuestionSet = mySong.WizzardSession.AutomapQuestions[CurrentIndex + 1];

                // RenderStaffQuestions below sets the same source and size again for the new set.
                if (CurrentQuestionSet.Staves.Count() == 1)
                {
                    TopImage.Source = WizardImages.OneStaff.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                }
                else if (CurrentQuestionSet.Staves.Count() == 2)
                {
                    TopImage.Source = WizardImages.TwoStaff.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                }
                else if (CurrentQuestionSet.Staves.Count() == 3)
                {
                    TopImage.Source = WizardImages.ThreeStaff.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(450);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(450);
                }
                else
                {
                    TopImage.Source = WizardImages.FourStaff.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(450);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(450);
                }

                BodyGrid.Children.Remove(AnswerStack);
                BodyGrid.Children.Remove(AnswerHeaderStack);
                RenderStaffQuestions();
                // Next stays off until a staff answer is picked for the new set.
                btnText.IsEnabled = false;
                nextButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// When a harmony question was showing, steps to the entry after the first one equal to the
        /// current value, for example [2, 3] with 2 gives index 0 and then 3. When coming from the
        /// staff question, keeps the first harmony that SelectedOption set.
        /// </summary>
        void MoveHarmony()
        {
            if (isCurrentQuestionForStaff == false)
            {
                var CurrentIndex = CurrentQuestionStaff.Harmonies.IndexOf(CurrentQuestionHarmony);
                CurrentQuestionHarmony = CurrentQuestionStaff.Harmonies[CurrentIndex + 1];
            }


            RenderHarmonyQuestions();
            btnText.IsEnabled = false;
            nextButton.IsEnabled = false;
        }

        /// <summary>
        /// Highlights the tapped part frame, enables Next and stores the choice through
        /// PopulateAnswer. Tapping another frame for the same question replaces the stored choice.
        /// </summary>
        void HarmonyOptionSelected(object sender, System.EventArgs e)
        {
            if (unSelectedOption != null)
            {
                unSelectedOption.BackgroundColor = Color.FromHex("#F3F3F3");
                ((CustomControls.CustomLabelMedium)unSelectedOption.Content).TextColor = Color.Black;
            }
            btnText.IsEnabled = true;
            nextButton.IsEnabled = true;

            Frame f = ((Frame)sender);
            f.BackgroundColor = Color.FromHex("#8236FF");
            ((CustomControls.CustomLabelMedium)f.Content).TextColor = Color.White; ;
            // Remembered so the next selection can repaint this frame back to grey.
            unSelectedOption = f;

            //Now we need to add the value to the cloned Harmony
            PopulateAnswer(int.Parse(f.StyleId));


        }

        /// <summary>
        /// Takes the currently given answer and saves it to the given staff/question
        /// </summary>
        /// <param name="Choice"></param>
        void PopulateAnswer(int Choice)
        {
            //Add the answer to the automapQuestions collection.

            Sheetmusic.HarmonyChoice h = new Sheetmusic.HarmonyChoice();
            // Part is the harmony value, so choices are keyed per harmony within one staff answer.
            // Choice 2 with Part 3 means the second part of a 3-part harmony, and a "Not
            // applicable" tap stores Choice 0.
            h.Choice = Choice;
            h.Part = CurrentQuestionHarmony;
            // Idx is 0-based and StaffChoice is 1-based, hence StaffChoice - 1 in the lookups
            // below, which match on both staff position and staff count. The entry must already
            // exist, since .Harmonies is read straight off FirstOrDefault; SelectedOption creates
            // it when a staff is chosen.
            int Idx = CurrentQuestionSet.Staves.IndexOf(CurrentQuestionStaff);

            //if this harmony exists, remove it so we can readd it
            Sheetmusic.HarmonyChoice equ = mySong.WizzardSession.AutomapAnswers.FirstOrDefault(e => e.StaffChoice - 1 == Idx && e.StaffCount == CurrentQuestionSet.Staves.Count).Harmonies.FirstOrDefault(e=> e.Part == h.Part);
            // Removing any earlier choice for the same Part before adding keeps one choice per
            // part, so going back and answering again overwrites instead of duplicating.
            if (equ != null)
            {
                mySong.WizzardSession.AutomapAnswers.FirstOrDefault(e => e.StaffChoice - 1 == Idx && e.StaffCount == CurrentQuestionSet.Staves.Count).Harmonies.Remove(equ);
            }
            mySong.WizzardSession.AutomapAnswers.FirstOrDefault(e => e.StaffChoice - 1 == Idx && e.StaffCount == CurrentQuestionSet.Staves.Count).Harmonies.Add(h);
        }

        /// <summary>
        /// Handles a tap on a staff answer: highlights it, enables Next, and creates, updates or
        /// removes the session answer for this staff count. It also points the cursor at the chosen
        /// staff so HandleTap knows which harmonies follow.
        /// </summary>
        void SelectedOption(object sender, System.EventArgs e)
        {
            if (unSelectedOption != null)
            {
                unSelectedOption.BackgroundColor = Color.FromHex("#F3F3F3");
                ((CustomControls.CustomLabelMedium)unSelectedOption.Content).TextColor = Color.Black;
            }
            btnText.IsEnabled = true;
            nextButton.IsEnabled = true;

            Frame f = ((Frame)sender);
            f.BackgroundColor = Color.FromHex("#8236FF");
            ((CustomControls.CustomLabelMedium)f.Content).TextColor = Color.White; ;
            unSelectedOption = f;

            // 1-based staff number, or 0 for the negative frame, taken from the StyleId set by
            // RenderStaffQuestions.
            int Choice = int.Parse(f.StyleId);

            // The answer lookup uses only this count, so two sets with the same number of staves
            // read and write the same entry.
            int staffCount = CurrentQuestionSet.Staves.Count();

            //Create answer model in session.
            var answer = mySong.WizzardSession.AutomapAnswers.FirstOrDefault(x => x.StaffCount == staffCount);

            // StyleId "0" is the "No" / "Not applicable" frame. In that case no answer entry is
            // kept, and CurrentQuestionStaff is set to null so HandleTap will skip the harmonies.
            if (Choice > 0)
            {

                if (answer != null)
                {
                    // Switching to a different staff discards the harmony choices made for the old
                    // one. Picking the same staff again keeps them.
                    if (answer.StaffChoice != Choice)
                    {
                        answer.StaffChoice = Choice;
                        answer.Harmonies = new List<Sheetmusic.HarmonyChoice>(); //could be changed
                    }
                }
                else
                {
                    // First answer for this staff count, starting with an empty harmony list that
                    // PopulateAnswer fills.
                    mySong.WizzardSession.AutomapAnswers.Add(
                        new Sheetmusic.AutomapAnswers
                        {
                            StaffCount = staffCount,
                            Harmonies = new List<Sheetmusic.HarmonyChoice>(),
                            StaffChoice = Choice
                        });
                }

                // Choosing "2" selects Staves[1], and its first harmony entry becomes the first
                // harmony question. With no entries HandleTap sees a count of 0 and moves on to
                // the next set.
                CurrentQuestionStaff = CurrentQuestionSet.Staves[Choice - 1];
                CurrentQuestionHarmony = CurrentQuestionStaff.Harmonies.FirstOrDefault();
            }
            else
            {
                if (answer != null)
                {
                    // A negative answer leaves no entry for this staff count, so the DTO sent at
                    // the end has nothing for it.
                    mySong.WizzardSession.AutomapAnswers.Remove(answer);
                }
                CurrentQuestionStaff = null;       
            }


        }

        /// <summary>
        /// From a staff question, back goes to the previous set: to its chosen staff's last harmony
        /// question, or to its staff question if it has no answer entry, or off the page at the
        /// first set. From a harmony question it goes to the previous harmony or to the staff
        /// question. Returning true stops the platform from doing its own back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            // Removed up front because every branch below either renders fresh stacks or leaves
            // the page.
            BodyGrid.Children.Remove(AnswerHeaderStack);
            BodyGrid.Children.Remove(AnswerStack);

            if (isCurrentQuestionForStaff)
            {
                //We're at the first staff going back
                if (CurrentQuestionSet == mySong.WizzardSession.AutomapQuestions.First())
                {

                    App.CurrentEvsaRix.RemovePageSafe(this);
                }
                else
                {
                    //Go back to previous question set.
                    if (CurrentQuestionSet.Staves.Count() == 1)
                    {
                        TopImage.Source = WizardImages.OneStaff.DescriptionAttribute();
                        TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                        TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                    }
                    else if (CurrentQuestionSet.Staves.Count() == 2)
                    {
                        TopImage.Source = WizardImages.TwoStaff.DescriptionAttribute();
                        TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                        TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                    }
                    else if (CurrentQuestionSet.Staves.Count() == 3)
                    {
                        TopImage.Source = WizardImages.ThreeStaff.DescriptionAttribute();
                        TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                        TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                    }
                    else
                    {
                        TopImage.Source = WizardImages.FourStaff.DescriptionAttribute();
                        TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                        TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                    }

                    var CurrentIndex = mySong.WizzardSession.AutomapQuestions.IndexOf(CurrentQuestionSet);
                    CurrentQuestionSet = mySong.WizzardSession.AutomapQuestions[CurrentIndex-1];
                    // Answers are matched to the set by its staff count, as in SelectedOption. A set
                    // answered "Not applicable" has no entry, so its staff question is shown again.
                    Sheetmusic.AutomapAnswers PrevQuestionAnswer = mySong.WizzardSession.AutomapAnswers.FirstOrDefault(x => x.StaffCount == CurrentQuestionSet.Staves.Count);
                    if (PrevQuestionAnswer == null)
                    {
                        RenderStaffQuestions();
                        return true;
                    }
                    // The placeholder shifts the list by one so the 1-based StaffChoice can index
                    // it directly. StaffChoice 2 then reads Staves[2], which is the original
                    // Staves[1], and the placeholder is removed right after.
                    CurrentQuestionSet.Staves.Insert(0, new Sheetmusic.Staff());

                    CurrentQuestionStaff = CurrentQuestionSet.Staves[PrevQuestionAnswer.StaffChoice];
                    CurrentQuestionSet.Staves.RemoveAt(0);
                    // Lands on the staff's last harmony entry, which is where HandleTap left this
                    // staff before moving on.
                    CurrentQuestionHarmony = CurrentQuestionStaff.Harmonies.Last();

                    RenderHarmonyQuestions();
                }
            }
            else
            {
                // Picture for the harmony being left; the render call below replaces it.
                if (CurrentQuestionHarmony == 1)
                {
                    TopImage.Source = WizardImages.StaffHarmony1.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                }
                else if (CurrentQuestionHarmony == 2)
                {
                    TopImage.Source = WizardImages.StaffHarmony2.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                }
                else if (CurrentQuestionHarmony == 3)
                {
                    TopImage.Source = WizardImages.StaffHarmony3.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                }
                else
                {
                    TopImage.Source = WizardImages.StaffHarmony4.DescriptionAttribute();
                    TopImage.WidthRequest = UIHelper.ConvertPxToDip(300);
                    TopImage.HeightRequest = UIHelper.ConvertPxToDip(300);
                }

                // At the staff's first harmony, back returns to the staff question of the same
                // set. Otherwise it moves to the entry before the first one equal to the current
                // value.
                if (CurrentQuestionHarmony == CurrentQuestionStaff?.Harmonies.First())
                {
                    BodyGrid.Children.Remove(AnswerStack);
                    BodyGrid.Children.Remove(AnswerHeaderStack);
                    RenderStaffQuestions();
                }
                else
                {
                    var CurrentIndex = CurrentQuestionStaff.Harmonies.IndexOf(CurrentQuestionHarmony);
                    CurrentQuestionHarmony = CurrentQuestionStaff.Harmonies[CurrentIndex-1];
                    RenderHarmonyQuestions();
                }
            }

     
            // Reached by every path except the unanswered previous set, which returns early; both
            // report the press as handled.
            return true;
        }

        /// <summary>
        /// Run a job on a different thread while a tempoloader pops up. It will subscribe automatically to pop when done.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="loadingPage"></param>
        public void ExecuteWhileTempoLoader(Action job, TempoLoader loadingPage)
        {
            // The popup push is queued on the main thread while the job starts at once on a
            // thread-pool task. The continuation runs once the job ends, whether it returned or
            // threw, and queues removal of the loader on the main thread. Errors while removing
            // the loader are reported to App Center Crashes; the outer catch only sees exceptions
            // raised while scheduling, not those thrown inside the job.
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(loadingPage);
                });

                Task.Run(job).ContinueWith(e =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Xamarin.Forms.Application.Current.MainPage.Navigation.RemovePopupPageAsync(loadingPage);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    });
                });
            }
            catch (Exception exx)
            {
                Crashes.TrackError(exx);
            }
        }


    }
}
