using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutHarmonyPage : ContentPage
    {
        /// <summary>
        /// Order matters here: InitializeComponent must run before anything that touches
        /// MainContainer, and the three Construct calls append grids in the order top, body,
        /// footer.
        /// </summary>
        public AboutHarmonyPage()
        {
            // The page draws its own back control in ConstructNavbar, so the platform navigation
            // bar is hidden before the XAML is loaded.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Sets the top margin of MainContainer, which only exists once InitializeComponent has
            // run above.
            DevicePaddingCheck();
            ConstructNavbar();
            ConstructBody();
            ConstructFooter();
        }

        /// <summary>
        /// Builds the first grid: ten rows alternating content and fixed spacers, and three columns
        /// where content sits in the middle one. Row indices used at the end must match the row
        /// list: logo and heading in 0, headphone image in 2, mission text in 4, link in 6, divider
        /// in 8.
        /// </summary>
        private void ConstructNavbar()
        {
            // RowSpacing 0 means the spacer rows alone set the vertical gaps between content rows.
            var navGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            // The grid is attached first and filled afterwards; Xamarin.Forms lays out children
            // added to an already attached grid the same way.
            MainContainer.Children.Add(navGrid);
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) }); // Harmony Logo
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer
            // Star rows 2 and 4 each get an equal share of whatever height remains after the fixed
            // pixel rows are converted and taken out.
            navGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Headphone image
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(50) }); // Spacer
            navGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // About Harmony body
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });   // Learn More EvsaRix.com
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Top Divider Spacer
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Divider
            navGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer

            // Star widths are proportional: 10, 80 and 10 out of 100, so on a 400-dip wide page
            // the columns are 40, 320 and 40 dips and the content column gets 80 percent.
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            // An invisible 80 by 80 hit target for going back; the negative top and right margins
            // stretch it beyond its cell so taps slightly above or to the right of the logo still
            // count.
            var btnBack = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(80),
                WidthRequest = UIHelper.ConvertPxToDip(80),
                Margin = new Thickness(0,-20,-40,0),
                BackgroundColor = Color.Transparent
            };
            // A single recognizer instance is attached to both the back box and the logo, so a tap
            // on either one runs BtnBackTapped.
            TapGestureRecognizer recognizer = new TapGestureRecognizer();
            recognizer.Tapped += (s, e) => BtnBackTapped(s, e);
            btnBack.GestureRecognizers.Add(recognizer);
            // The image source is the string returned by DescriptionAttribute() on the enum value;
            // the logo is kept small at 30 by 30 and pushed to the left of its cell.
            var logo = new Image
            {
                Source = UniversalImages.EvsaRixLogo.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(30),
                WidthRequest = UIHelper.ConvertPxToDip(30),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The logo is added to the grid after btnBack in the same cell, so it draws on top;
            // both carry the same handler, so whichever view takes the tap, the page closes.
            logo.GestureRecognizers.Add(recognizer);

            // Centred horizontally and anchored to the top of star row 2 at a fixed 250 by 250
            // request.
            var headphonePopup = new Image
            {
                Source = UniversalImages.HeadphonePopup.DescriptionAttribute(),
                WidthRequest = UIHelper.ConvertPxToDip(250),
                HeightRequest = UIHelper.ConvertPxToDip(250),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Colors throughout are built with Color.FromHex from the string that
            // DescriptionAttribute() returns for a HarmonyStandards value, and font sizes pass
            // through UIHelper.FontSizeScaleConverter instead of being used raw.
            var aboutHarmonyLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "About EvsaRix",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(16),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Each text label is wrapped in a StackLayout that fills the column width, so centred
            // text wraps inside the middle 80 percent of the page.
            var aboutHarmonyLabelContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            aboutHarmonyLabelContainer.Children.Add(aboutHarmonyLabel);

            var aboutHarmonyBodyLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "We're on a mission to provide access to a tool that allows singers to master their music regardless of their financial situation, location, or time constraints.",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var aboutHarmonyBodyLabelContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            aboutHarmonyBodyLabelContainer.Children.Add(aboutHarmonyBodyLabel);

            // The fixed prefix label and the link label are separate views so that only the link
            // text can be made tappable and given a different color.
            var harmonyLearnMoreLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "Learn more: ",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var harmonyLinkLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "EvsaRix.com",
                TextColor = Color.FromHex(HarmonyStandards.EvsaRixBlue.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Only harmonyLinkLabel carries this recognizer; tapping the "Learn more: " prefix
            // does nothing.
            TapGestureRecognizer recognizerLink = new TapGestureRecognizer();
            recognizerLink.Tapped += (s, e) => HarmonyLinkTapped(s, e);
            harmonyLinkLabel.GestureRecognizers.Add(recognizerLink);
            // A horizontal stack keeps the prefix and the link on one line, and CenterAndExpand
            // centres the pair as a unit in the column.
            var harmonyLinkLabelContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            harmonyLinkLabelContainer.Children.Add(harmonyLearnMoreLabel);
            harmonyLinkLabelContainer.Children.Add(harmonyLinkLabel);
            // A 1-high StackLayout holding a 1-high BoxView draws a thin brand-gray rule; with
            // VerticalOptions Start the rule sits at the top of its 30 px row.
            var navTopDivider = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            var navTopDividerDisplayBox = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.HarmonyGrayBrand.DescriptionAttribute()),
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            navTopDivider.Children.Add(navTopDividerDisplayBox);

            // Build Page
            navGrid.Children.Add(btnBack, 0, 0);
            navGrid.Children.Add(logo, 0, 0);

            // The heading shares row 0 with the logo but sits in column 1, so it is centred in the
            // middle column on the same line as the logo.
            navGrid.Children.Add(aboutHarmonyLabelContainer, 1, 0);
            navGrid.Children.Add(headphonePopup, 1, 2);
            navGrid.Children.Add(aboutHarmonyBodyLabelContainer, 1, 4);
            navGrid.Children.Add(harmonyLinkLabelContainer, 1, 6);
            // Row 8 is the 30 px divider row; rows 7 and 9 are spacers around it.
            navGrid.Children.Add(navTopDivider, 1, 8);
        }


        /// <summary>
        /// Builds the credits grid under the top grid, using the same 10/80/10 column split. Each
        /// credit entry is a 90 px row holding a bold heading followed by an Auto row holding its
        /// description, and the Children.Add indices at the end must follow that pattern.
        /// </summary>
        private void ConstructBody()
        {
            // CenterAndExpand, unlike the FillAndExpand of the top grid, lets this grid take its
            // natural width and centres it.
            var bodyGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            MainContainer.Children.Add(bodyGrid);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) }); // Credits
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer
            // Auto rows grow to fit the wrapped description text, so long descriptions push later
            // rows down rather than being cut off.
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });             // Credits description
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });   // KidsSafeSeal
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });            // KidsSafeSeal description
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });   // ReadScoreLib
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });  // ReadScoreLib description
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Spacer
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });   // Arranger
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });  // Arranger description
            // The 60 px spacers on either side of the 30 px divider row give the bottom rule more
            // room than the spacers in the top grid.
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) }); // Spacer
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); // Divider Bottom
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) }); // Spacer

            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            // Section titles use CustomLabelHeavy and body text uses CustomLabelMedium, which
            // gives the heading and description contrast on this page.
            var creditsLabel = new CustomLabelHeavy
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Credits",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(15),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Despite its name, this label holds the general credits introduction and is placed in
            // row 2, under the Credits title.
            var kidsSafeSealPartnerLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "There are a few partners and professionals we've worked with so far to make EvsaRix happen. We're greatful for these following hard-working, problem solving and all around good folks.",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var kidsSafeSealPartnerContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            kidsSafeSealPartnerContainer.Children.Add(kidsSafeSealPartnerLabel);
            // Credit headings use VerticalOptions End, so each sits at the bottom of its 90 px
            // row, directly above the Auto description row that follows.
            var kidsSafeSealLabel = new CustomLabelHeavy
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "SuperAwesome",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Description labels use StartAndExpand so the text starts at the top of its Auto row,
            // just below the heading.
            var kidsSafeSealDescriptionLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "For help creating a safe experience for kids, we use the Kids Web Services platform. It's certified under the COPPA Safe Harbor program by kidSAFE Seal and the ESRB.",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var kidsSafeSealContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            kidsSafeSealContainer.Children.Add(kidsSafeSealDescriptionLabel);
            var readScoreLibLabel = new CustomLabelHeavy
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "ReadScoreLib",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var readScoreLibDescriptionLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "For score recognition, we use the ReadScoreLib music scanning SDK from Organum Ltd.",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var readScoreLibContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            readScoreLibContainer.Children.Add(readScoreLibDescriptionLabel);
            var arrangerLabel = new CustomLabelHeavy
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Jordan Avery",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var arrangerDescriptionLabel = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "For helping with the arrangements of the public domain songs found in our EvsaRix Songbook.",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var arrangerContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            arrangerContainer.Children.Add(arrangerDescriptionLabel);
            // Same 1-high rule as the top grid's divider, rebuilt here because a view can be
            // placed in only one parent.
            var navTopDivider = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            var navTopDividerDisplayBox = new BoxView
            {
                BackgroundColor = Color.FromHex(HarmonyStandards.HarmonyGrayBrand.DescriptionAttribute()),
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            navTopDivider.Children.Add(navTopDividerDisplayBox);

            // Build Page
            bodyGrid.Children.Add(creditsLabel, 1, 0);
            // Placement follows the row list: intro text in 2, then heading and description pairs
            // in 4 and 5, 7 and 8, and 10 and 11.
            bodyGrid.Children.Add(kidsSafeSealPartnerContainer, 1, 2);
            bodyGrid.Children.Add(kidsSafeSealLabel, 1, 4);
            bodyGrid.Children.Add(kidsSafeSealContainer, 1, 5);
            bodyGrid.Children.Add(readScoreLibLabel, 1, 7);
            bodyGrid.Children.Add(readScoreLibContainer, 1, 8);
            bodyGrid.Children.Add(arrangerLabel, 1, 10);
            bodyGrid.Children.Add(arrangerContainer, 1, 11);
            // Row 13 is the 30 px divider row between the two 60 px spacers.
            bodyGrid.Children.Add(navTopDivider, 1, 13);
        }

        private void ConstructFooter()
        {

            // EndAndExpand asks for the space left over in the parent and places the grid at the
            // end of it, so on a tall screen the footer is pushed toward the bottom.
            var footerGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            MainContainer.Children.Add(footerGrid);
            // A star row for the text followed by a fixed 40 px spacer that keeps the text off the
            // bottom edge.
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // footer label
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(40) }); // Spacer
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            var c = new CustomLabelMedium
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "©",
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The year comes from DateTime.Now when the page is built, so it follows the device's
            // local clock; for example, a device whose clock is in 2031 would show that year.
            var harmonyEntitiyEvsaRixLabel = new CustomLabelHeavy
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "EvsaRix LLC " + DateTime.Now.Year.ToString(),
                TextColor = Color.FromHex(HarmonyStandards.HarmonyGrayDark.DescriptionAttribute()),
                FontSize = UIHelper.FontSizeScaleConverter(14),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Horizontal orientation puts the symbol and the entity label side by side, centred as
            // a pair.
            var evsaRixEntityLabelContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            evsaRixEntityLabelContainer.Children.Add(c);
            evsaRixEntityLabelContainer.Children.Add(harmonyEntitiyEvsaRixLabel);
            footerGrid.Children.Add(evsaRixEntityLabelContainer, 1, 0);
        }


        /// <summary>
        /// Gives MainContainer a 20-unit top margin on iOS and Android; both cases set the same
        /// value, and on any other platform no case matches and the XAML margin stays as it is.
        /// </summary>
        public void DevicePaddingCheck()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    MainContainer.Margin= new Thickness(0, 20, 0, 0);
                    break;
                case Device.Android:
                    MainContainer.Margin = new Thickness(0, 20, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Handler shared by the invisible back box and the logo.
        /// </summary>
        public void BtnBackTapped(object sender, EventArgs e)
        {
            // Closing goes through the app-wide App.CurrentEvsaRix instance, not through this
            // page's Navigation property.
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        /// <summary>
        /// Opens the site for the link label and then closes the About page as well.
        /// </summary>
        public void HarmonyLinkTapped(object sender, EventArgs e)
        {
            // The launch is handed to ExecuteWhileLoadingScreen as a delegate, so when and how it
            // runs is decided by that method.
            App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
            {
                // Exceptions caught here are reported and not rethrown, so an error opening the
                // link does not end the app.
                try
                {
                    Launcher.OpenAsync("https://evsarix.com/");

                }
                catch (Exception ex)
                {
                    // Sends the caught exception to App Center as a handled error.
                    Crashes.TrackError(ex);
                }
            });

            // Runs right after ExecuteWhileLoadingScreen returns, so the page is removed whether
            // or not the link opened.
            App.CurrentEvsaRix.RemovePageSafe(this);
        }
    }
}
