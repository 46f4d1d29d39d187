/*
 * Builds a support-request form in code and files it as a Zendesk ticket. The form has a custom
 * header with a back arrow, subject and description inputs with inline validation messages, a link
 * to an online support guide, and a Submit button. The constructor appends the header, body and
 * footer grids to MainContainer in that order. It keeps the two inputs and two validation labels
 * in fields so the tap handlers can read and recolour them later. Tapping Submit runs
 * CreateTicket, which checks for empty fields through EntryValidation, builds a ZendeskRequest
 * from the form and the session user, and passes it to Zendesk. It then shows a popup whose Ok
 * message closes this page, while the isSubmittingTicket flag blocks repeat submits until
 * EntryValidation or OnAppearing clears it.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.ViewModels;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using ObsaVia.DTO.Device;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ZendeskSupportPage : ContentPage
	{
		/*** Private Variables***/
		private bool isSubmittingTicket;
        /// <summary>
        /// ConstructBody assigns these references so CreateTicket can read the typed text and
        /// EntryValidation can recolour the messages. They are null until ConstructBody has run.
        /// </summary>
        private CustomTextBox textBoxSubject;
        private CustomLabelMedium labelValidationSubject;
        private CustomLabelMedium labelValidationDescription;
        private Editor textBoxDescription;
        /// <summary>
        /// Per-attempt error flags that CreateTicket sets and passes into EntryValidation.
        /// EntryValidation sets both back to false after applying the colours, so each Submit
        /// starts with neither flagged.
        /// </summary>
        private bool subjectError;
        private bool descriptionError;
		/*** Private Variables***/



		/************************* CONSTRUCTOR *************************/
		public ZendeskSupportPage()
		{
            // The standard navigation bar is hidden; ConstructNavbar draws the page's own header
            // with a back arrow instead.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Start with submission allowed and no field flagged. OnAppearing repeats this reset
            // each time the page is shown.
            isSubmittingTicket = false;
            subjectError = false;
            descriptionError = false;

            // iOS gets a larger bottom margin on the outer container (55 versus 20), keeping the
            // footer button further from the bottom edge.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Margin = new Thickness(0, 0, 0, 55);
            }
            else
            {
                MainContainer.Margin = new Thickness(0, 0, 0, 20);
            }

            // Each Construct method appends its grid to MainContainer, so this call order sets the
            // top-to-bottom order: header, form, then the Submit footer. InitializeComponent must
            // already have run so that MainContainer exists.
            ConstructNavbar();
			ConstructBody();
            ConstructFooter();
		}
		/************************* CONSTRUCTOR *************************/




        #region Construct Navbar
        private void ConstructNavbar()
        {
            // Header grid. Its three star columns in a 10:80:10 ratio give narrow gutters around a
            // wide centre column, the same split the body and footer grids use, so their content
            // lines up.
            Grid NavbarContainer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            MainContainer.Children.Add(NavbarContainer);

            // Rows: 0 holds the back arrow (80px), 1 the logo (star), 2 a 30px gap, 3 the heading
            // text (star), 4 a 30px bottom gap. The two star rows split the leftover height
            // equally.
            NavbarContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            NavbarContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            NavbarContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            NavbarContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            NavbarContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) });
            NavbarContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            NavbarContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            NavbarContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            // Transparent 60px box placed under the 30px arrow in the same cell, giving a wider
            // area that reacts to taps. Its negative margins let it spread beyond the cell edges.
            var btnPseudoBack = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent
            };

            /************************* Add Gesture Recognizers *************************/
            var btnBack_Tap = new TapGestureRecognizer();
            // One recognizer instance is attached to both the transparent box and the arrow image,
            // so a tap on either runs BtnBackTapped.
            btnBack_Tap.Tapped += (s, e) => BtnBackTapped(s, e);
            btnPseudoBack.GestureRecognizers.Add(btnBack_Tap);
            /************************* Add Gesture Recognizers *************************/

            var btnBack = new Image
            {
                Source = UniversalImages.BackArrow.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };

            // On iOS both the arrow and its tap box move 20 down. This also replaces the box's
            // negative margins with a plain top margin.
            if (Device.RuntimePlatform == "iOS")
            {
                btnBack.Margin = new Thickness(10, 20, 0, 0);
                btnPseudoBack.Margin = new Thickness(0, 20, 0, 0);
            }

            btnBack.GestureRecognizers.Add(btnBack_Tap);

            var imgHeaderIcon = new Image
            {
                Source = UniversalImages.HarmonyNoTextNoBack.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(250),
                HeightRequest = UIHelper.ConvertPxToDip(250),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };


            // Heading text. Font sizes here and throughout the page pass through
            // UIHelper.FontSizeScaleConverter rather than being used as raw values.
            var lblHeader = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "How can we help you?",
                TextColor = Color.FromHex(HarmonyStandards.EvsaRixGray.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(18),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
            };

            var lblHeading = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                   lblHeader
                }
            };

            // Placement arguments are (column, row). The tap box is added before the arrow, so the
            // arrow is drawn on top of it in cell (0,0).
            NavbarContainer.Children.Add(btnPseudoBack,0, 0);
            NavbarContainer.Children.Add(btnBack, 0, 0);
            NavbarContainer.Children.Add(imgHeaderIcon, 1, 1);
            NavbarContainer.Children.Add(lblHeading, 1, 3);
        }
        #endregion Construct Navbar


        #region Construct Body
        /// <summary>
        /// Lays out the form in one grid: each input has a label row above it and a
        /// validation-message row below it, followed by the support-guide link.
        /// </summary>
        private void ConstructBody()
        {
            Grid BodyContainer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            MainContainer.Children.Add(BodyContainer);

            // Row map: 0 subject label (50px), 1 subject input (90px), 2 subject message (50px), 3
            // description label (50px), 4 description input (Auto, sized by its 270px frame), 5
            // description message (90px), 6 support guide (90px), 7 a 40px spacer left empty.
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            BodyContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });

            BodyContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            BodyContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            BodyContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var lblSubject = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.EvsaRixGray.DescriptionAttribute()),
                Text = "Subject",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var containerSubjectLabel = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 15),
                Children =
                {
                   lblSubject
                }
            };


            // Holder that centres the subject entry vertically inside its bordered frame.
            var containerLabel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };


            // Stored in a field for CreateTicket. Text and placeholder use the same light grey,
            // and the placeholder is empty, so the entry shows no prompt of its own; the Subject
            // label above names it.
            textBoxSubject = new CustomTextBox
            {
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };

            containerLabel.Children.Add(textBoxSubject);
            

            // This frame draws the rounded light-grey border around the subject entry. Its 36px
            // side padding keeps text off the border, and its 90px height matches row 1.
            var frameEntry = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(90),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = true,
                Content = containerLabel
            };



            var lblDescription = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(HarmonyStandards.EvsaRixGray.DescriptionAttribute()),
                Text = "Description",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var containerDescriptionLabel = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 15),
                Children =
                {
                   lblDescription
                }
            };


            // Holder for the description editor inside its frame, stacked vertically and centred.
            var containerDescriptionLabel2 = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };


            // Multi-line Editor for the description, 270px tall to match its frame, and stored in
            // a field for CreateTicket.
            textBoxDescription = new Editor
            {
                HeightRequest = UIHelper.ConvertPxToDip(270),
                Placeholder = "",
                PlaceholderColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                TextColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(16)
            };

            // The Editor font is set per platform: iOS takes the font's name, while Android takes
            // the bundled file name, a '#', and the family name.
            if (Device.RuntimePlatform == "iOS")
            {
                textBoxDescription.FontFamily = "Montserrat-Regular";
            }
            else
            {
                textBoxDescription.FontFamily = "Montserrat-Regular.ttf#Montserrat Regular"; 
            }

            containerDescriptionLabel2.Children.Add(textBoxDescription);


            var frameEntry2 = new Frame
            {
                HeightRequest = UIHelper.ConvertPxToDip(270),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                Padding = new Thickness(UIHelper.ConvertPxToDip(36), 0, UIHelper.ConvertPxToDip(36), 0),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = true,
                Content = containerDescriptionLabel2
            };

            // The link text is built as a bold span. Because FormattedText is set on the label
            // below, the span is what renders and the empty Text is not shown.
            var formattedSpan = new FormattedString();
            formattedSpan.Spans.Add(new Span { Text = "View Support Guide", FontAttributes = FontAttributes.Bold, FontSize = UIHelper.FontSizeScaleConverter(13) });

            var labelSupportGuide = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(HarmonyStandards.EvsaRixGray.DescriptionAttribute()),
                Text = "",
                FormattedText = formattedSpan,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            // Thin one-unit line pulled up by 8 to sit just under the link text as an underline.
            var line = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.LightGrayOpacity.DescriptionAttribute()),
                HeightRequest = 1,
                Margin = new Thickness(0, -8, 0, 0)
            };


            // The tap recognizer is attached to this container, so tapping either the text or the
            // line opens the guide through OnGuideTapped.
            var containerSupportGuide = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 15)
            };

            var containerSupportGuideTap = new TapGestureRecognizer();
            containerSupportGuideTap.Tapped += (s, e) => OnGuideTapped(s, e);
            containerSupportGuide.Children.Add(labelSupportGuide);
            containerSupportGuide.Children.Add(line);
            containerSupportGuide.GestureRecognizers.Add(containerSupportGuideTap);


            // Validation
            labelValidationSubject = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Transparent,
                Text = "Subject is required.",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            // The message labels start Transparent instead of hidden, so their rows keep their
            // height. The form therefore does not shift when EntryValidation turns a message red.
            var containerLabelValidationSubject = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 15),
                Children =
                {
                   labelValidationSubject
                }
            };

            // The description message follows the same pattern: transparent until EntryValidation
            // recolours it.
            labelValidationDescription = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Transparent,
                Text = "Description is required.",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15),
                FontSize = UIHelper.FontSizeScaleConverter(12)
            };

            var containerLabelValidationDescription = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = UIHelper.ConvertPxToDip(90),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 15),
                Children =
                {
                   labelValidationDescription
                }
            };


            // Every form piece goes in column 1, the centre column; the row numbers follow the row
            // map above.
            BodyContainer.Children.Add(containerSubjectLabel, 1, 0);
            BodyContainer.Children.Add(frameEntry, 1, 1);
            BodyContainer.Children.Add(containerLabelValidationSubject, 1, 2);
            BodyContainer.Children.Add(containerDescriptionLabel, 1, 3);
            BodyContainer.Children.Add(frameEntry2, 1, 4);
            BodyContainer.Children.Add(containerLabelValidationDescription, 1, 5);
            BodyContainer.Children.Add(containerSupportGuide, 1, 6);
        }
        #endregion Construct Body



        #region Construct Footer
        /// <summary>
        /// The footer grid holds only the Submit button. EndAndExpand asks the grid to take the
        /// remaining space at the end of MainContainer, so the button sits below the form.
        /// </summary>
        private void ConstructFooter()
        {
            Grid FooterContainer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            MainContainer.Children.Add(FooterContainer);


            // Row 0 (star) holds the button and row 1 is a 40px spacer beneath it.
            FooterContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            FooterContainer.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) });
            FooterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            FooterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            FooterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });


            var lblBtnText = new CustomLabelMedium
            {
                Text = "Submit",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(18)
            };

            var lblBtnTextContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    lblBtnText
                }
            };

            // The Submit button is a filled, rounded Frame containing a label rather than a Button
            // control. It reacts to touch through the tap recognizer added below, not a Clicked
            // event.
            var btnNextFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex(HarmonyStandards.HarmonyColorPrimary.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true
            };

            var btnNextFrameTap = new TapGestureRecognizer();
            // Every tap calls CreateTicket. Repeat taps are filtered inside CreateTicket by
            // isSubmittingTicket, not here.
            btnNextFrameTap.Tapped += (s, e) => CreateTicket(s, e);
            btnNextFrame.Content = lblBtnTextContainer;
            btnNextFrame.GestureRecognizers.Add(btnNextFrameTap);


            FooterContainer.Children.Add(btnNextFrame, 1, 0);
        }
        #endregion Construct Footer


        #region Button Tap Is Where It's At
        /// <summary>
        /// Closes this page inside App.CurrentEvsaRix.ExecuteWhileLoadingScreen. Any exception from
        /// the removal is reported to App Center Crashes instead of escaping the tap handler.
        /// </summary>
        public void BtnBackTapped(object sender, EventArgs e)
        {
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                try
                {
                    App.CurrentEvsaRix.RemovePageSafe(this);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, null);
                }
            });
        }

        /// <summary>
        /// Validates the two fields, then sends the ticket and shows the confirmation popup. If an
        /// attempt is already marked in progress by isSubmittingTicket, a new tap returns at once.
        /// </summary>
        private void CreateTicket(object sender, EventArgs e)
        {
            if (isSubmittingTicket)
            {
                return;
            }
            // Set before validation. On a validation error, EntryValidation clears it later on the
            // main thread. After a ticket is sent it stays true, so Submit does nothing until
            // OnAppearing resets it.
            isSubmittingTicket = true;

            // Only null or empty text counts as missing; text of only spaces passes. Example: with
            // subject "Login issue" and an empty description, the first two branches are skipped
            // and descriptionError is set. EntryValidation(false, true) then makes the subject
            // message transparent and the description message red.
            if (string.IsNullOrEmpty(textBoxSubject.Text) && string.IsNullOrEmpty(textBoxDescription.Text))
            {
                subjectError = true;
                descriptionError = true;
                EntryValidation(subjectError, descriptionError);
                return;
            }
            else if (string.IsNullOrEmpty(textBoxSubject.Text))
            {
                subjectError = true;
                EntryValidation(subjectError, descriptionError);
                return;
            }
            else if (string.IsNullOrEmpty(textBoxDescription.Text))
            {
                descriptionError = true;
                EntryValidation(subjectError, descriptionError);
                return;
            }

            // Both fields are filled, so this clears any message left from an earlier failed
            // attempt before sending.
            EntryValidation(false, false);

            string subject = textBoxSubject.Text;
            string description = textBoxDescription.Text;
            // The sender name falls back from the session user's FirstName to DisplayName and then
            // to a fixed label, so the request never carries an empty name.
            string name;
            if (!string.IsNullOrEmpty(SessionHandler.Use<SessionUser>().FirstName))
            {
                name = SessionHandler.Use<SessionUser>().FirstName;
            }
            else if (!string.IsNullOrEmpty(SessionHandler.Use<SessionUser>().DisplayName))
            {
                name = SessionHandler.Use<SessionUser>().DisplayName;
            }
            else
            {
                name = "Harmony User";
            }

            // Likewise, a fixed placeholder address is used when the session user has no email.
            string email;
            if (!string.IsNullOrEmpty(SessionHandler.Use<SessionUser>().Email))
            {
                email = SessionHandler.Use<SessionUser>().Email;
            }
            else
            {
                email = "NoEmail@nomail.com";
            }


            var ticketModel = new ZendeskRequest()
            {
                Subject = subject,
                Description = description,
                SenderName = name,
                SenderEmail = email
            };

            // The request is handed to the Zendesk class. The popup below is built and shown as
            // soon as this call returns.
            Zendesk zd = new Zendesk();
            zd.CreateZendeskTicket(ticketModel);
            var universalPopupViewModel = new UniversalPopUpConstructor
            {
                Heading = "Success!",
                Body = "Your support ticket has been successfully created.",
                Image = UserAccountImages.MailIcon.DescriptionAttribute(),
                ButtonOneText = "Ok",
                CustomColorButtonOne = HarmonyStandards.HarmonyColorPrimary.DescriptionAttribute(),
                MessagingCenterMethod = PopupMessagingEnums.ok.DescriptionAttribute()
            };
            // Subscribed before the popup is pushed. When the ok message arrives, the handler
            // first unsubscribes, so it runs only once, and then removes this page.
            MessagingCenter.Subscribe<UniversalPopup, string>(this, PopupMessagingEnums.ok.DescriptionAttribute(), (_msgSender, value) =>
            {
                MessagingCenter.Unsubscribe<UniversalPopup, string>(this, PopupMessagingEnums.ok.DescriptionAttribute());
                App.CurrentEvsaRix.RemovePageSafe(this);
            }, null);
            // The popup is built from universalPopupViewModel, whose MessagingCenterMethod uses
            // the same ok key as the subscription above.
            App.CurrentEvsaRix.PushPopupToNavigationSafeWithConstructor<UniversalPopup, UniversalPopUpConstructor>(universalPopupViewModel);
        }

        /// <summary>
        /// Opens the online help center through Xamarin.Essentials Launcher. Exceptions caught here
        /// are reported to App Center Crashes.
        /// </summary>
        private void OnGuideTapped(object sender, EventArgs e)
        {
            try
            {
                Launcher.OpenAsync("https://support.example/hc/en-us");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, null);
            }
        }
        #endregion Button Tap Is Where It's At

        /// <summary>
        /// Runs each time the page is shown. It clears the submit guard and both error flags, so
        /// the form accepts Submit again when the page comes back into view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isSubmittingTicket = false;
            subjectError = false;
            descriptionError = false;
        }

        /// <summary>
        /// Sets each validation message to red or Transparent from the two flags. The work is
        /// queued onto the main thread, so the colours and flag resets take effect after the caller
        /// has returned. The default false arguments give the all-clear case.
        /// </summary>
        private void EntryValidation(bool errorOnSubject = false, bool errorOnDescription = false)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Both flags set turns both messages red; one flag set turns that message red and
                // the other transparent; neither set turns both transparent. Each error case
                // clears the submit guard so the user can try again. The all-clear case leaves the
                // guard set while CreateTicket goes on to send.
                if (errorOnSubject && errorOnDescription)
                {
                    labelValidationSubject.TextColor = Color.FromHex(HarmonyStandards.HarmonyColorRed.DescriptionAttribute());
                    labelValidationDescription.TextColor = Color.FromHex(HarmonyStandards.HarmonyColorRed.DescriptionAttribute());
                    isSubmittingTicket = false;
                }
                else if (errorOnSubject)
                {
                    labelValidationDescription.TextColor = Color.Transparent;
                    labelValidationSubject.TextColor = Color.FromHex(HarmonyStandards.HarmonyColorRed.DescriptionAttribute());
                    isSubmittingTicket = false;
                }
                else if (errorOnDescription)
                {
                    labelValidationSubject.TextColor = Color.Transparent;
                    labelValidationDescription.TextColor = Color.FromHex(HarmonyStandards.HarmonyColorRed.DescriptionAttribute());
                    isSubmittingTicket = false;
                }
                else
                {
                    labelValidationSubject.TextColor = Color.Transparent;
                    labelValidationDescription.TextColor = Color.Transparent;
                }
                // Resets the shared flags once they have been applied, so the next CreateTicket
                // starts with no errors flagged.
                subjectError = false;
                descriptionError = false;
            });
        }
    }
}
