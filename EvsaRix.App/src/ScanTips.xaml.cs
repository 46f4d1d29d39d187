/*
 * Builds a popup page of picture-taking tips entirely in code. After InitializeComponent, the
 * constructors call CheckDevicePadding and four Construct methods that each append one section to
 * MainContainer, so call order sets the screen order: close bar and heading, the 2x2 grid of
 * mistake examples, the Continue button, then a bottom spacer. Sizes go through
 * UIHelper.ConvertPxToDip and FontSizeScaleConverter, and colours and image sources come from enum
 * DescriptionAttribute values. A tap on the close button or the Continue frame pops the popup from
 * the Rg.Plugins.Popup navigation stack, and the bool constructor can rewire the Continue frame to
 * the back handler.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Plugin.InputKit.Shared.Controls;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.Models.Enums;

namespace EvsaRix.App {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ScanTips : PopupPage {
		/// <summary>
		/// Section containers kept as fields; BodyGrid is filled by ConstructHeader and nested
		/// inside navBarGrid rather than added to MainContainer directly.
		/// </summary>
		Grid navBarGrid;
		Grid BodyGrid;
		Grid BodyContentGrid;

		/// <summary>
		/// The four example images of the body grid, each assigned once in ConstructBody.
		/// </summary>
		Image pageNotFlatImg;
		Image tiltedImg;
		Image outOfFocusImg;
		Image tooFarAwayImg;

		/// <summary>
		/// Created in ConstructFooter; the bool constructor reaches it afterwards to swap its
		/// gesture, so it must be set before that swap runs.
		/// </summary>
		Frame btnFrameContinue;
		/// <summary>
		/// Gets its Tapped handler in ConstructFooter, not here.
		/// </summary>
		TapGestureRecognizer continueTapped = new TapGestureRecognizer();
		/// <summary>
		/// This initial instance is replaced in ConstructNavbar, and the replacement, wired to
		/// BtnBackTapped, is the one shared by the close image, its hit-area box and, when swapped
		/// in, the Continue frame.
		/// </summary>
		TapGestureRecognizer backGesture = new TapGestureRecognizer();

		/// <summary>
		/// Because C# overload resolution prefers a candidate that needs no default arguments, new
		/// ScanTips() binds here and keeps Continue wired to OnContinueTapped.
		/// </summary>
		public ScanTips (){
			// InitializeComponent has to run first, since every later step writes into
			// MainContainer.
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar (this, false);

			// The order of these calls is the order the sections are appended to MainContainer,
			// and so their top-to-bottom order on screen.
			CheckDevicePadding ();
			ConstructNavbar ();
			ConstructBody ();
			ConstructFooter ();
			ConstructFooterSpacing ();
		}

		/// <summary>
		/// Only an explicit argument reaches this overload. With false, the Continue frame loses
		/// continueTapped and takes backGesture, so it calls BtnBackTapped instead; both handlers
		/// pop the popup, so the tap still closes it.
		/// </summary>
		public ScanTips (bool isOpeningTipDisplay = true){
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar (this, false);

			CheckDevicePadding ();
			ConstructNavbar ();
			ConstructBody ();
			ConstructFooter ();
			ConstructFooterSpacing ();

			// Must follow ConstructNavbar and ConstructFooter, because backGesture only gets its
			// handler there and btnFrameContinue is only created there.
			if (!isOpeningTipDisplay) {
				btnFrameContinue.GestureRecognizers.Remove (continueTapped);
				btnFrameContinue.GestureRecognizers.Add (backGesture);
			}
		}

		//------------- Security Spacing - Checking Device Padding ------------
		void CheckDevicePadding() {
			// Spacing is zeroed so the sections sit flush and only their own rows and paddings
			// separate them.
			MainContainer.Spacing = 0;
			// Device.RuntimePlatform is compared with the literal "iOS"; any other platform takes
			// the 20-unit top padding and no bottom padding.
			if (Device.RuntimePlatform == "iOS")
				MainContainer.Padding = new Thickness (0, 50, 0, 10); // Security spacing is needed for IOS to accomodate iPhone X Series and above
			else
				MainContainer.Padding = new Thickness (0, 20, 0, 0);
		}

		//------------- UIComponents - Constructing the Top Bar of the Popup ------------
		void ConstructNavbar() {
			// Three rows: 80 px for the close button, 60 px where the heading starts, and a star
			// row taking the rest; columns split the width 10/80/10.
			navBarGrid = new Grid () {                                                                                                                                                
				Margin = new Thickness (0, 0, 0, 0),
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,

				BackgroundColor = Color.Transparent,
			};

			navBarGrid.RowDefinitions.Add (new RowDefinition (){ Height = UIHelper.ConvertPxToDip(80)});
			navBarGrid.RowDefinitions.Add (new RowDefinition (){ Height = UIHelper.ConvertPxToDip(60)});
			navBarGrid.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength(1, GridUnitType.Star)});

			navBarGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});
			navBarGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(80, GridUnitType.Star)});
			navBarGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});

			// Transparent 100x40 px box laid over the close image's cell, giving a larger tap area
			// than the 30x30 px image alone.
			var closeBtnExtension = new BoxView {
				HeightRequest = UIHelper.ConvertPxToDip(40),
				WidthRequest = UIHelper.ConvertPxToDip(100),
				HorizontalOptions = LayoutOptions.StartAndExpand,

				BackgroundColor = Color.Transparent
			};

			// Replaces the field's initial instance, so backGesture only has a handler from this
			// point on.
			backGesture = new TapGestureRecognizer ();
			backGesture.Tapped += (s, e) => {
				BtnBackTapped (s, e);
			};
			closeBtnExtension.GestureRecognizers.Add(backGesture);

			var closeBtn = new Image {
				Source = "hh_popup_exit",
				HeightRequest = UIHelper.ConvertPxToDip(30),
				WidthRequest = UIHelper.ConvertPxToDip(30),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,

				BackgroundColor = Color.Transparent,
				Margin = new Thickness(0, 0, 0, 0)
			};
			closeBtn.GestureRecognizers.Add(backGesture);

			// The image and the box both go in column 2, row 0, the right-hand 10% cell; the box
			// is added second and so draws above the image, and since both carry backGesture a tap
			// on either closes the popup.
			navBarGrid.Children.Add (closeBtn,2 , 0);
			navBarGrid.Children.Add (closeBtnExtension,2, 0);
			// The Add(view, left, right, top, bottom) overload takes exclusive right and bottom,
			// so 0,3,1,3 spans columns 0 to 2 and rows 1 to 2: the header takes the full width,
			// from the 60 px row down through the star row.
			navBarGrid.Children.Add (ConstructHeader(), 0,3, 1, 3);

			MainContainer.Children.Add (navBarGrid);
		}

		//------------- UIComponents - Constructing the navigation header bar with headers on the pop up page ------------
		Grid ConstructHeader(){
			// Assigns the BodyGrid field and returns it, leaving placement to the caller; one star
			// row and the 10/80/10 columns keep the text within the middle 80%.
			BodyGrid = new Grid () {                                                        
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin= new Thickness (0,0,0,0),
				Padding = new Thickness (0,0,0,0),
			};

			BodyGrid.RowDefinitions.Add (new RowDefinition (){Height = new GridLength(1, GridUnitType.Star)});
			BodyGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});
			BodyGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(80, GridUnitType.Star)});
			BodyGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});

			// Stacked in order: title, the flat-page example image, the advice sentence, then the
			// Common Mistakes heading that introduces the grid built by ConstructBody.
			var tips = new StackLayout (){
			};
			// The colour is the hex string carried by the enum value's DescriptionAttribute,
			// parsed by Color.FromHex; every label on this page uses the same pattern.
			tips.Children.Add (new CustomLabelMedium(){
				Text = "Taking a Good Picture",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(17),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				Margin = new Thickness(0,0,0,20)
			});
			// The image source name comes from the GoodScanTips value's DescriptionAttribute in
			// the same way.
			tips.Children.Add (new Image (){
				Source = GoodScanTips.Flat.DescriptionAttribute(),
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(0,0,0,0)
			});
			tips.Children.Add (new CustomLabelMedium(){
				Text = "We recommend laying the music flat on a table in an area with good, even light.",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(14),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				Margin = new Thickness(0,15,0,15)
			});

			tips.Children.Add (new CustomLabelMedium(){
				Text = "Common Mistakes:",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(17),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				Margin = new Thickness(0,15,0,15)
			});


			// Column 1 is the middle 80% column.
			BodyGrid.Children.Add (tips, 1, 0);
			return BodyGrid;
		}

		//------------- UIComponents - Constructing the Images and Labels on the second section of the popup ------------
		void ConstructBody() {
			// Laid out as a 2x2 grid of image and caption pairs.
			BodyContentGrid = new Grid () {                                                        
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// Each pair uses three rows: 240 px for the image, 50 px for its caption and 10 px of
			// space. The set repeats for the second pair, so rows 0 and 3 hold images and rows 1
			// and 4 hold captions.
			BodyContentGrid.RowDefinitions.Add (new RowDefinition (){Height = UIHelper.ConvertPxToDip(240)});
			BodyContentGrid.RowDefinitions.Add (new RowDefinition (){Height = UIHelper.ConvertPxToDip(50)});
			BodyContentGrid.RowDefinitions.Add (new RowDefinition (){Height = UIHelper.ConvertPxToDip(10)}); // Second Spacing

			BodyContentGrid.RowDefinitions.Add (new RowDefinition (){Height = UIHelper.ConvertPxToDip(240)});
			BodyContentGrid.RowDefinitions.Add (new RowDefinition (){Height = UIHelper.ConvertPxToDip(50)});
			BodyContentGrid.RowDefinitions.Add (new RowDefinition (){Height = UIHelper.ConvertPxToDip(10)});

			// Star widths 10/37/6/37/10 add up to 100, so before column spacing each image column
			// gets 37% of the width; on a 400-unit wide page that is 148 units, with a 24-unit gap
			// column between the two.
			BodyContentGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});
			BodyContentGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(37, GridUnitType.Star)});
			BodyContentGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(6, GridUnitType.Star)});
			BodyContentGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(37, GridUnitType.Star)});
			BodyContentGrid.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});

			// Each image requests a 240 px square to match its 240 px row.
			pageNotFlatImg = new Image (){
				Source = GoodScanTips.PageNotFlat.DescriptionAttribute(),

				HeightRequest = UIHelper.ConvertPxToDip(240),
				WidthRequest = UIHelper.ConvertPxToDip(240),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions= LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
			};
			var pageNotFlatLbl = new CustomLabelMedium (){
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "Page isn't flat",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(14),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0,0,0,0)
			};

			// Top-left pair: column 1, rows 0 and 1.
			BodyContentGrid.Children.Add (pageNotFlatImg,1,0);
			BodyContentGrid.Children.Add (pageNotFlatLbl,1,1);

			tiltedImg = new Image (){
				Source = GoodScanTips.TiltedLeft.DescriptionAttribute(),

				HeightRequest = UIHelper.ConvertPxToDip(240),
				WidthRequest = UIHelper.ConvertPxToDip(240),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions= LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
			};
			var tiltedLbl = new CustomLabelMedium (){
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "Tilted",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(14),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0,0,0,0)
			};

			// Top-right pair: column 3, same rows.
			BodyContentGrid.Children.Add (tiltedImg,3,0);
			BodyContentGrid.Children.Add (tiltedLbl,3,1);

			outOfFocusImg = new Image (){
				Source = GoodScanTips.OutOfFocus.DescriptionAttribute(),

				HeightRequest = UIHelper.ConvertPxToDip(240),
				WidthRequest = UIHelper.ConvertPxToDip(240),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions= LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
			};
			var outOfFocusLbl = new CustomLabelMedium (){
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "Out of focus",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(14),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0,0,0,0)
			};

			// The bottom pairs use rows 3 and 4, skipping the 10 px spacer at row 2.
			BodyContentGrid.Children.Add (outOfFocusImg,1,3);
			BodyContentGrid.Children.Add (outOfFocusLbl,1,4);

			tooFarAwayImg = new Image (){
				Source = GoodScanTips.TooFarAway.DescriptionAttribute(),

				HeightRequest = UIHelper.ConvertPxToDip(240),
				WidthRequest = UIHelper.ConvertPxToDip(240),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions= LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
			};
			var tooFarAwayLbl = new CustomLabelMedium (){
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "Too far away",
				TextColor = Color.FromHex(HarmonyStandards.TextColorBlue.DescriptionAttribute()),
				FontSize = UIHelper.FontSizeScaleConverter(14),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0,0,0,0)
			};

			BodyContentGrid.Children.Add (tooFarAwayImg,3,3);
			BodyContentGrid.Children.Add (tooFarAwayLbl,3,4);

			// Appended after navBarGrid, so it appears below the heading.
			MainContainer.Children.Add (BodyContentGrid);
		}

		//------------- UIComponents - Constructing the possible continue button of the popup ------------
		void ConstructFooter(){
			// EndAndExpand lets this grid take MainContainer's leftover height and sit at its end.
			var footerGridContainer = new Grid () {   
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				BackgroundColor = Color.Transparent
			};

			footerGridContainer.RowDefinitions.Add (new RowDefinition (){ Height = UIHelper.ConvertPxToDip(40)}); // Button spacing
			footerGridContainer.RowDefinitions.Add (new RowDefinition (){ Height = UIHelper.ConvertPxToDip(90)}); // Button Height
			footerGridContainer.RowDefinitions.Add (new RowDefinition (){ Height = UIHelper.ConvertPxToDip(60)}); // Bottom Spacing
			footerGridContainer.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength(3.15, GridUnitType.Star)}); // Fill rest of space

			// Same 10/80/10 columns; the button goes in the middle one.
			footerGridContainer.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});
			footerGridContainer.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(80, GridUnitType.Star)});
			footerGridContainer.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});

			// The frame itself acts as the button; its 90 px height request matches the 90 px row
			// it is placed in, and CornerRadius is a float on Frame, hence the cast.
			btnFrameContinue = new Frame () {                                                                                                                                                
				Padding = new Thickness (0, 0, 0, 0),
				BackgroundColor = Color.FromHex(HarmonyStandards.CtaBlue.DescriptionAttribute()),
				HeightRequest = UIHelper.ConvertPxToDip(90),
				WidthRequest = UIHelper.ConvertPxToDip(560),
				CornerRadius = (float)UIHelper.ConvertPxToDip(10),
				HasShadow = true
			};

			// The handler is attached only after the frame exists; if the bool constructor later
			// detaches continueTapped, the handler stays on the recognizer but no tap reaches it.
			continueTapped.Tapped += (s, e) => {
				OnContinueTapped (s, e);
			};
			btnFrameContinue.GestureRecognizers.Add (continueTapped);

			// A centred StackLayout keeps the Continue label in the middle of the zero-padding
			// frame.
			var btnSubtitleNoBoxLblContainer = new StackLayout() {                    
				HorizontalOptions = LayoutOptions.CenterAndExpand,                                                       
				VerticalOptions = LayoutOptions.CenterAndExpand,                                                       
			};

			var subtitleNoBoxLbl = new CustomLabelMedium (){
				Text = "Continue",
				TextColor = Color.White,
				FontSize = UIHelper.FontSizeScaleConverter(18)
			};
			btnSubtitleNoBoxLblContainer.Children.Add (subtitleNoBoxLbl);
			btnFrameContinue.Content = btnSubtitleNoBoxLblContainer;

			// Column 1, row 1: between the 40 px top gap and the 60 px bottom gap.
			footerGridContainer.Children.Add (btnFrameContinue,1,1);

			MainContainer.Children.Add (footerGridContainer);
		}

		//------------- UIComponents - Spacing between the footer grid and the bottom of the popup page height ------------
		void ConstructFooterSpacing(){
			// A 10 px spacer with a matching single row, appended last to MainContainer and kept
			// at its end by LayoutOptions.End.
			var footerSpacingGridContainer = new Grid () {   
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				HeightRequest = UIHelper.ConvertPxToDip(10)
			};

			footerSpacingGridContainer.RowDefinitions.Add (new RowDefinition (){ Height = UIHelper.ConvertPxToDip(10)});
			footerSpacingGridContainer.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});
			footerSpacingGridContainer.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(80, GridUnitType.Star)});
			footerSpacingGridContainer.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength(10, GridUnitType.Star)});

			MainContainer.Children.Add (footerSpacingGridContainer);
		}

		//------------- Event Handling - Handling Back Button Tap ------------
		public async void BtnBackTapped(System.Object sender, System.EventArgs e){
			// Close PopUp Page
			await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync (true);
		}

		//------------- Event Handling - Handling Continue Button Tap ------------
		public async void OnContinueTapped(System.Object sender, System.EventArgs e){
			// Close PopUp Page
			await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync (true);
		}
	}
}
