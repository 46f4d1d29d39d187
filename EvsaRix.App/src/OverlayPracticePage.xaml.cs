/*
 * Builds a two-step practice overlay in code on top of ContentGrid: a full-size background image,
 * a centred header with a "Got it" button, and a close cross in the top-left corner. Tapping "Got
 * it" moves to the second step, which swaps the image, hides the header, relabels the button
 * "Practice now" and adds a handler that removes the page. The cross records through CommsManager
 * that the overlay was seen, then removes the page. Both constructors run InitializeComponent
 * first, so ContentGrid exists before ConstructOverlay adds children to it.
 */
using System;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using ObsaVia.DTO.Device;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverlayPracticePage : ContentPage {

        /// <summary>
        /// Kept as fields because OnGotItTapped changes the image, header, button and stack after
        /// construction.
        /// </summary>
        private Image overlayImage;
        private Frame btnFrame;
        private CustomLabelMedium btnText;
        private CustomLabelMedium lblHeader;
        private StackLayout slContent;

        public OverlayPracticePage(SongScreenDTO screenDTO) {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            ConstructOverlay();
        }

        public OverlayPracticePage(bool postExist) {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            ConstructOverlay();
        }

        #region Construct Elements

        /// <summary>
        /// Later grid children draw over earlier ones, so the order here sets the layers: image at
        /// the back, then the content stack, then the cross, then the transparent hit area on top.
        /// </summary>
        private void ConstructOverlay() {
            //Construct Image
            overlayImage = new Image {
                Source = "hh_overlay_1",
                Aspect = Aspect.Fill,
                Margin = new Thickness(0, 0, 0, 0)
            };
            ContentGrid.Children.Add(overlayImage);

            //Construct Overlay
            this.slContent = new StackLayout {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            //Construct Label
            lblHeader = new CustomLabelMedium {
                Text = "Welcome to your Practice Session",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(20),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = UIHelper.ConvertPxToDip(400),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 40)
            };
            // The header expands upwards and the button frame expands downwards, which pushes the
            // two apart inside the centred stack.
            slContent.Children.Add(lblHeader);

            //Construct Button
            this.btnFrame = new Frame {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FDA739"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 40)
            };

            // The Frame is not a Button, so taps are caught through a gesture recognizer on the
            // frame.
            var btnFrameTap = new TapGestureRecognizer();
            btnFrameTap.Tapped += (s, e) => {
                OnGotItTapped();
            };
            btnFrame.GestureRecognizers.Add(btnFrameTap);

            btnText = new CustomLabelMedium {
                Text = "Got it",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            btnFrame.Content = btnText;
            slContent.Children.Add(btnFrame);

            ContentGrid.Children.Add(slContent);

            //Construct Close
            var boxView = new BoxView {
                HeightRequest = UIHelper.ConvertPxToDip(150),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // The cross is only 20 by 20 units, with its margin placing it inside the transparent
            // box.
            var imgClose = new Image {
                Source = "hh_overlay_cross",
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(20, 40, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            // One recognizer is shared by the cross and the box, so a tap on either closes the
            // overlay. The box is added last, so it lies on top and catches taps across its whole
            // top-left area.
            var imgTap = new TapGestureRecognizer();
            imgTap.Tapped += (s, e) => {
                OnCloseTapped(s, e);
            };
            imgClose.GestureRecognizers.Add(imgTap);
            boxView.GestureRecognizers.Add(imgTap);

            ContentGrid.Children.Add(imgClose);
            ContentGrid.Children.Add(boxView);
        }

        private void OnGotItTapped() {
            try {
                overlayImage.Source = "hh_overlay_2";
                lblHeader.IsVisible = false;
                btnText.Text = "Practice now";
                // The negative bottom margin moves the button lower for the second image.
                this.slContent.Margin = new Thickness(0, 0, 0, -250);

                // Attaches the step-two action to the same frame that triggered this step.
                var btnFrameTap = new TapGestureRecognizer();
                btnFrameTap.Tapped += (s, e) => {
                    OnPracticeTapped(s, e);
                };
                btnFrame.GestureRecognizers.Add(btnFrameTap);


            }
            catch (Exception ex) {
                // Failures are reported to App Center and not rethrown, so a tap never crashes the
                // page.
                Crashes.TrackError(ex);
            }
        }

        private async void OnCloseTapped(object sender, EventArgs e) {
            // Unlike OnPracticeTapped, this path marks the overlay as seen before removing the
            // page.
            Enigne.Manager.CommsManager.SetOverlaySeen();
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        private async void OnPracticeTapped(object sender, EventArgs e) {
            App.CurrentEvsaRix.RemovePageSafe(this);
        }

        #endregion

    }
}
