/*
 * Builds a help page about musical tempo almost entirely in code, on top of the ContainerScroll
 * and MainContainer elements that InitializeComponent creates from the XAML. The constructor sets
 * the background, hides the navigation bar and logs an analytics event. It then calls three
 * builders, each of which makes its own Grid and appends it to MainContainer: a close-button bar,
 * the explanatory text and a bordered tip box. The builders use a shared 1:8:1 column split, and
 * all fixed sizes go through the UIHelper pixel and font converters. Tapping the close image, or
 * the larger invisible box laid over it, pops the page off the navigation stack.
 */
using static EvsaRix.App.CustomControls.UIHelper.UIHelper;
using static EvsaRix.Models.Enums.Extensions;

using EvsaRix.App.CustomControls;
using UIHelper = EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Platform.Interfaces.Analytics;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TempoTips : ContentPage
    {
        /// <summary>
        /// Each grid is created and filled inside its own builder method. After construction,
        /// nothing else in the class reads these fields.
        /// </summary>
        Grid navBarGrid;
        Grid bodyGrid;
        Grid footerGrid;
        /// <summary>
        /// Resolved once in the constructor from DependencyService, so a platform implementation of
        /// IFireAnalyticalEvents has to be registered for the page to construct.
        /// </summary>
        IFireAnalyticalEvents fireAnalyticalEvents;

        public TempoTips()
        {
            // This must run first, because it creates ContainerScroll and MainContainer from the
            // XAML, and every later line of the constructor uses them.
            InitializeComponent();

            // The service is looked up here and used only for the single page-view event logged
            // below.
            fireAnalyticalEvents = DependencyService.Get<IFireAnalyticalEvents>();

            // The colour's hex string is stored in the enum member's Description attribute, and
            // Color.FromHex parses it. The same pattern supplies every colour on this page.
            ContainerScroll.BackgroundColor = Color.FromHex(HarmonyStandards.BG_CLR.DescriptionAttribute());
            // With the navigation bar hidden, the page offers no back button of its own, so the
            // close image built in ConstructNavbar is its on-screen way out.
            NavigationPage.SetHasNavigationBar(this, false);

            //Firebase analytic event ACTIONNAVPAGE
            fireAnalyticalEvents.LogEvent(FireBaseAnalyticEvents.ACTIONNAVPAGE.DescriptionAttribute());

            // Each builder appends its grid to MainContainer, so this call order is the order of
            // the children: nav bar, then body, then footer.
            ConstructNavbar();
            ConstructBody();
            ConstructFooter();

            // This is a plain string comparison against the RuntimePlatform value. iOS gets a 50
            // top and 20 bottom margin, and every other platform gets 20 and 10.
            if (Device.RuntimePlatform == "iOS")
            {
                MainContainer.Margin = new Thickness(0, 50, 0, 20);
            }
            else
            {
                MainContainer.Margin = new Thickness(0, 20, 0, 10);
            }
        }

        /// <summary>
        /// Builds a two-row, three-column grid whose only children are the close image and its
        /// enlarged tap target, both in the right-hand cell.
        /// </summary>
        void ConstructNavbar()
        {
            navBarGrid = new Grid { Margin = new Thickness(0, 0, 0, 0), RowSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };
            navBarGrid.BackgroundColor = Color.Transparent;

            //Rows
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(80)) });
            // The first row, 80 px converted, holds the close button. This second 30 px row holds
            // no children and only adds space below it.
            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(30)) });

            //Columns
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Star widths of 1:8:1 split the available width proportionally. For example, 360
            // units of width give columns of 36, 288 and 36. The body and footer use the same
            // split, so their content columns line up with this one.
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //Close Button
            var btnClose = new Image { Source = ("hh_popup_exit.png"), HeightRequest = UIHelper.UIHelper.ConvertPxToDip(30), WidthRequest = UIHelper.UIHelper.ConvertPxToDip(30), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Transparent, Margin = new Thickness(0, 0, 0, 0) };
            // One recognizer is shared by the image and the BoxView below, so a tap on either one
            // reaches BtnCloseTapped.
            var clickEvent = new TapGestureRecognizer();
            // The lambda forwards the sender and event args unchanged.
            clickEvent.Tapped += (s, e) => BtnCloseTapped(s, e);
            btnClose.GestureRecognizers.Add(clickEvent);
            navBarGrid.Children.Add(btnClose, 2, 0);

            //Close Button Click with added margins for easy tap.
            var btnCloseClear = new BoxView
            {
                HeightRequest = UIHelper.UIHelper.ConvertPxToDip(150),
                WidthRequest = UIHelper.UIHelper.ConvertPxToDip(150),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-30, -30, -30, -30)

            };

            // The BoxView is added after the image in the same cell, so it sits above the image.
            // It requests 150 px and has a margin of -30 on every side, which gives a transparent
            // hit area much larger than the 30 px image. Because it carries the same recognizer,
            // taps on it still close the page.
            btnCloseClear.GestureRecognizers.Add(clickEvent);
            // This uses the same cell as the image (column 2, row 0), so the enlarged area is
            // centred on the close button's corner of the bar.
            navBarGrid.Children.Add(btnCloseClear, 2, 0);

            // Appended first, so the nav bar is the top child of MainContainer.
            MainContainer.Children.Add(navBarGrid);
        }

        /// <summary>
        /// The body grid alternates content rows with fixed spacer rows. Row 0 (180) holds the
        /// image, row 1 (40) is a gap, row 2 is the title, row 3 (60) is a gap, and rows 4, 6, 8
        /// and 10 hold the heading and paragraph labels, with 15, 15 and 5 px spacers between them.
        /// All content sits in the 8-star middle column.
        /// </summary>
        void ConstructBody()
        {
            // The 50 bottom margin keeps the body text apart from the footer tip box that follows
            // it in MainContainer.
            bodyGrid = new Grid { Margin = new Thickness(0, 0, 0, 50), Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };

            //Rows
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(180)) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(40)) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(60)) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(15)) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(15)) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(5)) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            //Columns
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //Tempo Picture
            var imgTempo = new Image { Source = (AddSongProcess.INPUT_TEMPO_ICON.DescriptionAttribute()), HeightRequest = UIHelper.UIHelper.ConvertPxToDip(180), WidthRequest = UIHelper.UIHelper.ConvertPxToDip(180), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(0, 0, 0, 0) };
            // The image's 180 px height request matches row 0's fixed 180 px height, so the
            // picture fills that row.
            bodyGrid.Children.Add(imgTempo, 1, 0);

            //1.0 Tempo Label
            var lblTempo = new CustomLabelMedium { Text = "Tempo 101", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = UIHelper.UIHelper.FontSizeScaleConverter(17), HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            // The title goes in Auto row 2, below the 40 px gap, and is centred, unlike the
            // left-aligned text that follows.
            bodyGrid.Children.Add(lblTempo, 1, 2);

            //2
            var lblTheWordTempo = new CustomLabelHeavy { Text = "Tem·po", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = UIHelper.UIHelper.FontSizeScaleConverter(15), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            bodyGrid.Children.Add(lblTheWordTempo, 1, 4);

            // A FormattedString lets one label mix styles. The "(noun)" span is italic with its
            // own scaled size of 15, and the definition span sets no attributes of its own.
            var fs = new FormattedString();
            fs.Spans.Add(new Span { Text = "(noun)", FontAttributes = FontAttributes.Italic, FontSize = UIHelper.UIHelper.FontSizeScaleConverter(15) });
            // The two leading spaces separate the definition from the italic "(noun)" span, since
            // the spans are joined with nothing between them.
            fs.Spans.Add(new Span { Text = "  the speed at which music is or should be played, defined in beats per minute (BPM). The same tempo (BPM) sounds different depending on the time signature." });
            // The label takes FormattedText instead of Text, so the spans above are what is shown.
            var lblTheWordTempoMeaning = new CustomLabelMedium { FormattedText = fs, TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            var stackTheWord = new StackLayout { Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };
            stackTheWord.Children.Add(lblTheWordTempoMeaning);
            // Each paragraph is a label inside a StackLayout inside a Frame. The zero padding,
            // transparent border and disabled shadow override the Frame defaults, so the Frame
            // adds no visible box or inset.
            var frmTheWord = new Frame { Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, HasShadow = false, BorderColor = Color.Transparent, Content = stackTheWord };
            bodyGrid.Children.Add(frmTheWord, 1, 6);

            //3
            var lblTempoDetermining = new CustomLabelHeavy { Text = "Determining the tempo", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = UIHelper.UIHelper.FontSizeScaleConverter(15), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            bodyGrid.Children.Add(lblTempoDetermining, 1, 8);

            // The quotes around Bright and fast are escaped so that they stay inside the C# string
            // literal.
            var lblTempoDetermineMeaning = new CustomLabelMedium { Text = "Tempo is communicated by composers in a variety of ways, including somewhat vague language like \"Bright and fast,\" Italian words, and a more mathematical approach with a note or half note and number of beats that represents.", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            var stackTempoDetermine = new StackLayout { Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };
            stackTempoDetermine.Children.Add(lblTempoDetermineMeaning);
            var frmTempoDetermine = new Frame { Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, HasShadow = false, BorderColor = Color.Transparent, Content = stackTempoDetermine };
            // This paragraph sits below the "Determining the tempo" heading, separated from it by
            // the 5 px spacer row.
            bodyGrid.Children.Add(frmTempoDetermine, 1, 10);

            //4
            var lblTempoBottomDescription = new CustomLabelMedium { Text = "This info is usually found at the top left corner of the first page of sheet music.", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = UIHelper.UIHelper.FontSizeScaleConverter(14), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            var stacklblTempoBottomDescription = new StackLayout { Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };
            stacklblTempoBottomDescription.Children.Add(lblTempoBottomDescription);
            var frmTempoBottomDesc = new Frame { Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, HasShadow = false, BorderColor = Color.Transparent, Content = stacklblTempoBottomDescription };
            // The closing paragraph uses the same Label, StackLayout and Frame wrapping as the two
            // before it.
            bodyGrid.Children.Add(frmTempoBottomDesc, 1, 12);

            // Appended second, so the body appears between the nav bar and the footer.
            MainContainer.Children.Add(bodyGrid);
        }

        /// <summary>
        /// The footer centres one bordered tip box between two 90 px spacer rows. The grid's
        /// VerticalOptions.End pushes it toward the bottom of the space it is given.
        /// </summary>
        void ConstructFooter()
        {
            footerGrid = new Grid { Margin = new Thickness(0, 0, 0, 0), RowSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            footerGrid.BackgroundColor = Color.Transparent;

            //Rows
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(90)) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(UIHelper.UIHelper.ConvertPxToDip(90)) });

            //Columns
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Unlike the body frames, this Frame keeps a visible pink border with corner radius 5,
            // which sets the tip apart from the body text.
            var frameTip = new Frame { BorderColor = Color.FromHex(HarmonyStandards.PINK.DescriptionAttribute()), CornerRadius = 5, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HasShadow = false };
            var stack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            // ConvertPxToDip is called unqualified here through the using static import. It is the
            // same UIHelper.UIHelper method that the other builders call by full name.
            var imgTip = new Image { Source = AddSongProcess.INPUT_TIP_ICON.DescriptionAttribute(), HeightRequest = ConvertPxToDip(90), WidthRequest = ConvertPxToDip(90), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, Margin = new Thickness(0, 0, 0, 0) };
            stack.Children.Add(imgTip);

            // FontSizeScaleConverter is likewise reached through the using static import.
            var lblPopTip = new CustomLabelHeavy { Text = "EvsaRix Tip", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = FontSizeScaleConverter(15), HorizontalTextAlignment = TextAlignment.Center };
            stack.Children.Add(lblPopTip);
            var lblPopMessage = new CustomLabelMedium { Text = "To change the tempo, tap the metronome icon in the bottom control bar of the practice screen.", TextColor = Color.FromHex(HarmonyStandards.MED_GREY.DescriptionAttribute()), FontSize = FontSizeScaleConverter(14), HorizontalTextAlignment = TextAlignment.Center };
            stack.Children.Add(lblPopMessage);
            frameTip.Content = stack;

            // Row 1 is the Auto row between the two 90 px spacers, so the tip box's height follows
            // its image and labels.
            footerGrid.Children.Add(frameTip, 1, 1);

            // Appended last, so the footer is the final child of MainContainer.
            MainContainer.Children.Add(footerGrid);
        }

        /// <summary>
        /// Pops the top page of the current navigation stack, which is this page when it was opened
        /// with PushAsync. The returned Task is not awaited, so the handler returns before the pop
        /// completes.
        /// </summary>
        void BtnCloseTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
