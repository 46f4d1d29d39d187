/*
 * Builds the "Review Song" screen entirely in code. It has a custom navigation bar with back and
 * help icons, a prompt label, a scrollable content area, a pair of rounded buttons and a bottom
 * grid. The constructor first sets a background for the platform it runs on, then calls the five
 * Construct methods, and each appends one section to MainContainer. Tapping the back icon pops
 * this page off the navigation stack, and tapping SAVE SONG pushes UploadReviewPageSelectedPage
 * through App.CurrentEvsaRix. Sizes are written in pixels and converted with
 * UIHelper.ConvertPxToDip.
 */
using System;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App.AddSong.UploadPDF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadReviewSelectionPage : ContentPage
    {
        /// <summary>
        /// Holds the upload view model handed to the constructor.
        /// </summary>
        private UploadPDFViewModel Upload;

        public UploadReviewSelectionPage(UploadPDFViewModel upload)
        {
            // Must run first, because MainContainer, bckImg and absLayout are named elements that
            // only exist once the XAML has been loaded; touching them earlier would hit null
            // references.
            InitializeComponent();
            Upload = upload;
            // Hides the built-in navigation bar, so the grid built in ConstructNavbar is the only
            // bar shown at the top.
            NavigationPage.SetHasNavigationBar(this, false);

            // With zero spacing the appended sections sit directly against each other, and the
            // pixel heights below set the vertical rhythm alone.
            MainContainer.Spacing = 0;

            // iOS stretches the bckImg element behind the content and pads the container down 30
            // units, while Android sets the page's own BackgroundImage; any other platform gets
            // neither background.
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    {
                        bckImg.Source = "hh_carousel_welcome_background.png";
                        bckImg.Aspect = Aspect.Fill;
                        MainContainer.Padding = new Thickness(0, 30, 0, 0);
                        // With AbsoluteLayoutFlags.All, the rectangle is read as proportions: x
                        // and y at 0 and width and height at 1, so the image covers 100% of
                        // absLayout in both directions.
                        absLayout.Children.Add(bckImg, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                        break;
                    }
                case "Android":
                    {
                        this.BackgroundImage = "hh_carousel_welcome_background.png";
                        break;
                    }
            }

            // Each Construct method appends to MainContainer, so this call order is exactly the
            // top-to-bottom order of the sections on screen.
            ConstructNavbar();
            ConstructContentHeader();
            ConstructContentView();
            ConstructContentFooter();
            ConstructFooter();
        }

        private void ConstructNavbar()
        {
            // The side columns are 12.7 stars each and the middle one is 74.6, totalling 100, so
            // they split the width as percentages; on a 400-unit-wide bar that gives 50.8, 298.4
            // and 50.8.
            Grid navbar = new Grid
            {
                HeightRequest = UIHelper.ConvertPxToDip(238),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),

                BackgroundColor = Color.Transparent,
            };

            navbar.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(161),
            });
            navbar.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(65),
            });

            navbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(12.7, GridUnitType.Star),
            });
            navbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(74.6, GridUnitType.Star),
            });
            navbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(12.7, GridUnitType.Star),
            });

            CustomLabelMedium header = new CustomLabelMedium
            {
                Text = "Review Song",
                TextColor = Color.White,
                FontSize = UIHelper.FontSizeScaleConverter(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Row 0 is the 161 px row, and column 1 is the wide middle column, so the title is
            // centred over the screen.
            navbar.Children.Add(header, 1, 0);

            //Back Button
            BoxView bckBtnContainer = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(60),
                WidthRequest = UIHelper.ConvertPxToDip(60),
                Margin = new Thickness(0, -40, -40, -40),
                BackgroundColor = Color.Transparent,
            };
            // One recognizer is shared by the transparent box and the arrow image, so a tap on
            // either one reaches BtnBackTapped.
            TapGestureRecognizer backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) =>
            {
                BtnBackTapped(s, e);
            };
            bckBtnContainer.GestureRecognizers.Add(backTap);
            Image bckBtnImage = new Image
            {
                Source = UniversalImages.Back.DescriptionAttribute<UniversalImages>(),
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(40),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 0, 0),
            };
            bckBtnImage.GestureRecognizers.Add(backTap);
            // Both views share cell (0,0); the image is added after the box, so it is drawn on
            // top, while the box's negative margins let it spread past its 60 px request as a
            // larger touch area.
            navbar.Children.Add(bckBtnContainer, 0, 0);
            navbar.Children.Add(bckBtnImage, 0, 0);

            //Help
            Image helpImage = new Image
            {
                Source = "hh_help_icon.png",
                HeightRequest = UIHelper.ConvertPxToDip(55),
                WidthRequest = UIHelper.ConvertPxToDip(55),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 15, 0),
            };

            // SA-198 - Usability & Flow - Disable Help
            BoxView helpContainer = new BoxView()
            {
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
            };

            // These assignments replace the margins set above rather than adding to them, e.g. the
            // back arrow's left margin goes from 15 to 10 and the box loses its -40 offsets; every
            // navbar element gains a 20-unit top offset.
            if (Device.RuntimePlatform == Device.iOS)
            {
                bckBtnImage.Margin = new Thickness(10, 20, 0, 0);
                header.Margin = new Thickness(0, 20, 0, 0);
                bckBtnContainer.Margin = new Thickness(0, 20, 0, 0);
                helpImage.Margin = new Thickness(0, 20, 0, 0);
                helpContainer.Margin = new Thickness(0, 20, 0, 0);
            }

            // Neither the help box nor the help icon gets a gesture recognizer, so taps on them
            // are not handled; both sit in the right-hand column, with the icon drawn over the
            // box.
            navbar.Children.Add(helpContainer, 2, 0);
            navbar.Children.Add(helpImage, 2, 0);

            MainContainer.Children.Add(navbar);
        }

        /// <summary>
        /// Builds a 170 px band holding a fixed-width grid of 45 + 630 + 45 = 720 px, with the
        /// prompt label centred in the middle column of the first row.
        /// </summary>
        private void ConstructContentHeader()
        {
            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(170),
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0,
            };

            // The -20 top margin lifts the prompt above its centred position within the grid cell.
            CustomLabelMedium pagesLbl = new CustomLabelMedium
            {
                Text = "Select the pages you want to practice",
                TextColor = Color.Black,
                FontSize = UIHelper.FontSizeScaleConverter(16),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, -20, 0, 0),
            };

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = UIHelper.ConvertPxToDip(62.194),
            };

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(100),
            });

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = UIHelper.ConvertPxToDip(65),
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = UIHelper.ConvertPxToDip(45),
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = UIHelper.ConvertPxToDip(630),
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = UIHelper.ConvertPxToDip(45),
            });
            grid.Children.Add(pagesLbl, 1, 0);
            layout.Children.Add(grid);
            MainContainer.Children.Add(layout);
        }

        /// <summary>
        /// Builds the middle section: a 2000 px tall ContentView holding a stack with 95 px side
        /// padding, which wraps a ScrollView whose inner 1000 px StackLayout starts with no
        /// children.
        /// </summary>
        private void ConstructContentView()
        {
            //View Content
            ContentView contentView = new ContentView
            {
                HeightRequest = UIHelper.ConvertPxToDip(2000),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(95), 0, UIHelper.ConvertPxToDip(95), 10),
                BackgroundColor = Color.Transparent,
            };

            ScrollView scroll = new ScrollView();

            StackLayout content = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.Transparent,
                HeightRequest = UIHelper.ConvertPxToDip(1000),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The inner stack is given to the scroll view, so if it grows taller than the visible
            // area it scrolls instead of pushing the footers down.
            scroll.Content = content;

            layout.Children.Add(scroll);

            contentView.BackgroundColor = Color.Transparent;
            contentView.Content = layout;

            MainContainer.Children.Add(contentView);
        }

        /// <summary>
        /// Public, unlike the other builders. It stacks two 560 × 90 px buttons inside 95 px side
        /// padding; a corner radius of 45 is half the 90 px height, which rounds each short end
        /// into a full semicircle.
        /// </summary>
        public void ConstructContentFooter()
        {
            StackLayout footer = new StackLayout()
            {
                Padding = new Thickness(UIHelper.ConvertPxToDip(95), 0, UIHelper.ConvertPxToDip(95), 0),
                BackgroundColor = Color.Transparent,
                MinimumHeightRequest = UIHelper.ConvertPxToDip(270),
            };

            // Created ahead of the frames but only wired to the SAVE SONG frame further down; ADD
            // A PAGE gets no recognizer in this method.
            TapGestureRecognizer saveTap = new TapGestureRecognizer();

            Frame saveBtn = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FDA739"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(45),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = false,
                Content = new CustomLabelMedium
                {
                    Text = "SAVE SONG",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
            };

            Frame addPageBtn = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#6899E0"),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(45),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HasShadow = false,
                Content = new CustomLabelMedium
                {
                    Text = "ADD A PAGE",
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(16),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
            };

            // The lambda forwards to OnSaveSong, so the tap's sender and arguments reach the
            // handler unchanged.
            saveTap.Tapped += (s, e) =>
            {
                OnSaveSong(s, e);
            };
            saveBtn.GestureRecognizers.Add(saveTap);

            footer.Children.Add(saveBtn);
            footer.Children.Add(addPageBtn);

            MainContainer.Children.Add(footer);
        }

        /// <summary>
        /// Adds a 165 px grid at the bottom with rows of 65 + 90 = 155 px and the same
        /// 12.7/74.6/12.7 star columns as the navbar; no children are placed in it here, so it only
        /// takes up space below the buttons.
        /// </summary>
        void ConstructFooter()
        {
            Grid footer = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = UIHelper.ConvertPxToDip(165),
            };

            footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(65) });
            footer.RowDefinitions.Add(new RowDefinition() { Height = UIHelper.ConvertPxToDip(90) });

            footer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(12.7, GridUnitType.Star),
            });
            footer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(74.6, GridUnitType.Star),
            });
            footer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(12.7, GridUnitType.Star),
            });

            MainContainer.Children.Add(footer);
        }


        /// <summary>
        /// Runs when SAVE SONG is tapped; it asks App.CurrentEvsaRix to push
        /// UploadReviewPageSelectedPage, passing null as the argument.
        /// </summary>
        private async void OnSaveSong(object sender, System.EventArgs e)
        {
            App.CurrentEvsaRix.PushToNavigationSafe<UploadReviewPageSelectedPage>(null);

        }

        /// <summary>
        /// Runs for taps on either the back arrow or its enlarged transparent box.
        /// </summary>
        void BtnBackTapped(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack, returning to the page beneath it.
            this.Navigation.PopAsync();
        }
    }
}
