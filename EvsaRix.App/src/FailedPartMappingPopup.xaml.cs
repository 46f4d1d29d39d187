/*
 * Shows a popup telling the user that their vocal part could not be created, with tips for a
 * better upload, a support link, a link to a help article and a Delete Song button. The
 * constructor reads the session user once to decide whether deletion is allowed, then calls three
 * builders that append the nav bar, the body and the footer to MainContainer in that order. Tap
 * handlers either close the popups, move to a support page or external article, or delete the
 * song. DeleteSong uses the isDeleting flag to ignore repeated taps, and OnAppearing clears that
 * flag whenever the popup is shown again.
 */
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Common;
using EvsaRix.Models;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Platform.Interfaces.FileHandler;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvsaRix.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FailedPartMappingPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Built in code by ConstructNavbar; holds the close control in the top-right cell.
        /// </summary>
        private Grid navBarGrid;
        /// <summary>
        /// Built by ConstructContentView; holds the failure image and the column of tips.
        /// </summary>
        private Grid BodyGrid;

        /// <summary>
        /// The song whose part mapping failed; the Delete Song tap reads this field when it fires.
        /// </summary>
        private Song currentSong;

        /// <summary>
        /// Guard set when a delete starts, so a second tap on Delete Song returns at once instead
        /// of deleting twice.
        /// </summary>
        private bool isDeleting;
        /// <summary>
        /// Computed once in the constructor; it sets both the colour and the IsEnabled state of the
        /// delete button.
        /// </summary>
        private bool allowSongDelete;

		public FailedPartMappingPopup (Song selectedSong)
		{
            InitializeComponent ();
            // Lets a tap outside the popup's content close it; OnBackgroundClicked adds its own
            // handling on top of this.
            this.CloseWhenBackgroundIsClicked = true;

            currentSong = selectedSong;
            var isSubscribed = SessionHandler.Use<SessionUser>().IsDirectorSubscribed;
            var currentUserId = SessionHandler.Use<SessionUser>().UserId;
            bool isCurrentUserSong = currentSong.SongbookOwnerID == currentUserId;
            // Deletion is allowed only when the director is subscribed and the song's songbook
            // belongs to the signed-in user; if either check is false, the button is greyed out
            // and disabled.
            allowSongDelete = isSubscribed && isCurrentUserSong;

            // The order matters: each builder appends to MainContainer, so the parts stack top to
            // bottom in call order, and ConstructFooter must run after allowSongDelete has been
            // set.
            ConstructNavbar();
            ConstructContentView();
            ConstructFooter();
        }

        private void ConstructNavbar()
        {
            this.navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            // Two fixed rows of 80 px and 60 px, converted to device-independent units; only row 0
            // gets content.
            this.navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(80) });
            this.navBarGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(60) });

            // Star widths of 3:4:3 give the right column 30% of the width, and that column holds
            // the close control.
            this.navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            this.navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            this.navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            // The transparent 100x40 px box is a larger tap area behind the 20x20 close icon.
            var box = new BoxView
            {
                HeightRequest = UIHelper.ConvertPxToDip(40),
                WidthRequest = UIHelper.ConvertPxToDip(100),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            var closeTouch = new TapGestureRecognizer();
            // The lambda simply forwards to OnClose, which pops every popup.
            closeTouch.Tapped += (s, e) => OnClose(s, e);
            box.GestureRecognizers.Add(closeTouch);
            var img = new Xamarin.Forms.Image
            {
                Source = "hh_popup_close_white.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };
            // Sets the whole popup's top offset here, 30 units on iOS and 20 on other platforms.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainContainer.Margin = new Thickness(0, 30, 0, 0);
            }
            else
            {
                MainContainer.Margin = new Thickness(0, 20, 0, 0);

            }

            // The same recognizer is added to the icon and to the box, so a tap on either one
            // closes the popup.
            img.GestureRecognizers.Add(closeTouch);

            // Both views go into column 2, row 0; the icon is added later, so it is drawn over the
            // box.
            this.navBarGrid.Children.Add(box, 2, 0);
            this.navBarGrid.Children.Add(img, 2, 0);
            this.MainContainer.Children.Add(this.navBarGrid);

        }

        private void ConstructContentView()
        {
            // Builds one tip row: a 35 px star icon and a white label, both centred vertically.
            // The height argument is in pixels and is converted, so longer tips pass more room,
            // e.g. 60 for the one-line flat-page tip and 120 for the longest contact sentence.
            StackLayout MakeStarStack(string text, int height)
            {
                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 5, 0, 5),
                    HeightRequest = UIHelper.ConvertPxToDip(height),
                    Children =
                    {
                        new Xamarin.Forms.Image
                        {
                            Source = UniversalImages.Star.DescriptionAttribute(),
                            HeightRequest = UIHelper.ConvertPxToDip(35),
                            WidthRequest = UIHelper.ConvertPxToDip(35),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0,3,0,0),
                        },
                        new CustomLabelMedium
                        {
                            Text = text,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = UIHelper.FontSizeScaleConverter(14),
                            TextColor = Color.White,
                        }
                    }
                };

                return stack;
            }

            this.BodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            // Row 0 is fixed at the failure image's 180 px; row 1 takes all the remaining height
            // for the text.
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(180) });   // failPoint img
            this.BodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  // content

            // Columns of 10:80:10 leave a 10% margin on each side of the text column.
            this.BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            this.BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            this.BodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var img = new Xamarin.Forms.Image
            {
                Source = UserAccountImages.FailPoint.DescriptionAttribute(),
                HeightRequest = UIHelper.ConvertPxToDip(180),
                WidthRequest = UIHelper.ConvertPxToDip(180),
                Margin = new Thickness(0,0,0,0)
            };
            // The arguments are left 0, right 3, top 0, bottom 1, so the image spans all three
            // columns of row 0 and is centred across the full width, not just the middle column.
            BodyGrid.Children.Add(img, 0, 3, 0, 1);

            // These recognizers are attached further down, to the link-styled stacks, not to
            // individual labels.
            var supportTap = new TapGestureRecognizer();
            supportTap.Tapped += OnSupportTapped;
            var learnTap = new TapGestureRecognizer();
            learnTap.Tapped += OnLearnTapped;

            // The children are laid out vertically in this order: headline, PDF tip and
            // "Otherwise", the photo tips, the support link, the help-article link and the final
            // delete instruction.
            var mainStack = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Children =
                        {
                            new CustomLabelMedium
                            {
                                Text = "Uh Oh! We had trouble creating your vocal part. Here are tips to get you singing again.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                FontSize = UIHelper.FontSizeScaleConverter(16),
                                TextColor = Color.White,
                            },

                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(0, 5, 0, 5),
                                HeightRequest = UIHelper.ConvertPxToDip(200),
                                Children =
                                {
                                    new Xamarin.Forms.Image
                                    {
                                        // This row has the same shape as a MakeStarStack row but
                                        // is built inline with a 200 px height, and neither the
                                        // star nor the label is vertically centred, unlike the
                                        // rows the helper builds.
                                        Source = UniversalImages.Star.DescriptionAttribute(),
                                        HeightRequest = UIHelper.ConvertPxToDip(35),
                                        WidthRequest = UIHelper.ConvertPxToDip(35),
                                        HorizontalOptions = LayoutOptions.Start,
                                        Margin = new Thickness(0,3,0,0),
                                    },
                                    new CustomLabelMedium
                                    {
                                        Text = "If you are uploading a PDF file, make sure it is high quality and all the details in the PDF are clear and sharp.",
                                        FontSize = UIHelper.FontSizeScaleConverter(14),
                                        TextColor = Color.White,
                                    }
                                }
                            },
                            new CustomLabelMedium
                            {
                                Text = "Otherwise",
                                FontSize = UIHelper.FontSizeScaleConverter(15),
                                TextColor = Color.White,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalTextAlignment = TextAlignment.Center,
                            }
                        }
                    },
                    MakeStarStack("Make sure the page is flat", 60),
                    MakeStarStack("Keep the pages aligned rather than tilted in the frame", 90),
                    MakeStarStack("Make sure the notes are in focus", 90),
                    MakeStarStack("Make sure the copy is clean; without notes and scribble", 90),
                    MakeStarStack("If you are certain your copy is in optimal condition, but you are still experiencing trouble, please contact our:", 120),
                        new StackLayout
                        {
                            Padding = new Thickness(0,0,0,0),
                            Margin = new Thickness(0,5,0,5),
                            HorizontalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,

                            Children =
                            {
                                new CustomLabelMedium
                                {
                                    // The label and the 1-unit BoxView below it form a fake
                                    // underline; the -8 top margin pulls the line up under the
                                    // text. Because supportTap sits on the enclosing stack,
                                    // tapping either the text or the line opens support.
                                    HorizontalOptions = LayoutOptions.Start,
                                    Text = "Customer Support Team",
                                    TextColor = Color.FromHex(HarmonyStandards.TextLinkColor.DescriptionAttribute()),
                                    FontSize = UIHelper.FontSizeScaleConverter(14),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Margin = new Thickness(0,0,0,0),
                                },
                                new BoxView
                                {
                                    BackgroundColor = Color.FromHex(HarmonyStandards.TextLinkColor.DescriptionAttribute()),
                                    HeightRequest = 1,
                                    Margin = new Thickness(0,-8,0,0),
                                }, // Line, mimics underlined text
                            },  
                            GestureRecognizers = { supportTap }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Margin = new Thickness(0, 5, 0, 5),
                            HeightRequest = UIHelper.ConvertPxToDip(180),
                            HorizontalOptions = LayoutOptions.Center,

                            Children = 
                            {
                                new CustomLabelMedium
                                {
                                    // learnTap is attached to the whole horizontal row, so tapping
                                    // this plain prefix also opens the article, not only the
                                    // underlined "songs we support" part.
                                    HorizontalOptions = LayoutOptions.End,
                                    Text = "Learn more about",
                                    TextColor = Color.FromHex(HarmonyStandards.TextLinkColor.DescriptionAttribute()),
                                    FontSize = UIHelper.FontSizeScaleConverter(12),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Margin = new Thickness(0,0,0,0),
                                },
                                new StackLayout
                                {
                                    Padding = new Thickness(0,0,0,0),
                                    Margin = new Thickness(0,0,0,0),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start,
                                    BackgroundColor = Color.Transparent,

                                    Children =
                                    {
                                        new CustomLabelMedium
                                        {
                                            HorizontalOptions = LayoutOptions.Start,
                                            Text = "songs we support",
                                            TextColor = Color.FromHex(HarmonyStandards.TextLinkColor.DescriptionAttribute()),
                                            FontSize = UIHelper.FontSizeScaleConverter(12),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            Margin = new Thickness(0,0,0,0),
                                        },
                                        new BoxView
                                        {
                                            BackgroundColor = Color.FromHex(HarmonyStandards.TextLinkColor.DescriptionAttribute()),
                                            HeightRequest = 1,
                                            Margin = new Thickness(0,-8,0,0),
                                        }, // Line, mimics underlined text
                                    }
                                }
                            },
                            GestureRecognizers = { learnTap },
                        },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            new CustomLabelMedium
                            {
                                // Points the user to the footer's Delete Song button, which is
                                // disabled when allowSongDelete is false.
                                Text = "Select delete below and add the song again for best results",
                                TextColor = Color.White,
                                FontSize = UIHelper.FontSizeScaleConverter(14),
                                HorizontalTextAlignment = TextAlignment.Center
                            }
                        }
                    }
                }
            };
            // The tips column goes in the middle 80% column of row 1, below the full-width image.
            this.BodyGrid.Children.Add(mainStack, 1, 1);

            // Appended after the nav bar, so the body appears below it inside MainContainer.
            this.MainContainer.Children.Add(this.BodyGrid);
        }

        private void ConstructFooter()
        {
            var footerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            // Fixed rows of 20, 30, 90 and 111 px, then a star row for the rest; the button sits
            // in the 90 px row, which matches its own HeightRequest.
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(20) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(30) }); 
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(90) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = UIHelper.ConvertPxToDip(111) });  
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var deleteTap = new TapGestureRecognizer();
            // currentSong is read when the tap fires, not when the recognizer is created.
            deleteTap.Tapped += (s, e) => DeleteSong(s, e, currentSong);

            // When allowSongDelete is false, the button uses the disabled colour and IsEnabled is
            // false; otherwise it uses the delete colour.
            var deleteButton = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = allowSongDelete ? Color.FromHex(HarmonyStandards.DeleteButtonColor.DescriptionAttribute()) : Color.FromHex(HarmonyStandards.DisabledButtonColor.DescriptionAttribute()),
                HeightRequest = UIHelper.ConvertPxToDip(90),
                WidthRequest = UIHelper.ConvertPxToDip(560),
                CornerRadius = (float)UIHelper.ConvertPxToDip(10),
                HasShadow = true,
                IsEnabled = allowSongDelete,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        new CustomLabelMedium { Text = "Delete Song", TextColor = Color.White, FontSize = UIHelper.FontSizeScaleConverter(18) }
                    }
                },
                GestureRecognizers = { deleteTap }
            };
            footerGrid.Children.Add(deleteButton, 1, 2);

            this.MainContainer.Children.Add(footerGrid);
        }

        protected override bool OnBackgroundClicked()
        {
            // Pops every popup on the stack, not only this one, and then defers to the base
            // handling.
            PopupNavigation.PopAllAsync();
            return base.OnBackgroundClicked();
        }

        private async void OnSupportTapped(object sender, EventArgs e)
        {
            // Pushes the support page on the main navigation first, then closes all popups half a
            // second later; returning false from the timer callback makes it run only once.
            App.CurrentEvsaRix.PushToNavigationSafe<ZendeskSupportPage>();
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                this.Navigation.PopAllPopupAsync();
                return false;
            });
        }

        private async void OnLearnTapped(object sender, EventArgs e)
        {
            // Opens a fixed support article in the system browser through Xamarin.Essentials; the
            // popup stays open.
            Launcher.OpenAsync("https://support.example/hc/en-us/articles/360036318731-What-types-of-music-are-not-supported");
        }

        private async void OnClose(object sender, EventArgs e)
        {
            // Awaits removal of every popup on the stack, including this one.
            await PopupNavigation.PopAllAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the delete guard each time the popup appears, so a flag left over from an
            // earlier showing does not block the next delete.
            isDeleting = false;
        }

        /// <summary>
        /// Deletes the song's media file and its songbook entry behind a loading screen, then
        /// returns to a reloaded SongBookPage and removes this popup without animation. The sender
        /// and e arguments are unused; the song comes from the third argument.
        /// </summary>
        public void DeleteSong(object sender, EventArgs e, Song selectedSong)
        {
            // A delete is already under way, so this tap is ignored.
            if (isDeleting)
            {
                return;
            }
            try
            {
                isDeleting = true;

                // Absolute path: the user's app-data folder, then the title, then the media name.
                // For Title "Hymn" and SongMediaName "hymn.pdf", this ends in "/Hymn/hymn.pdf",
                // and relativePath is "Hymn/hymn.pdf".
                var path = DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId) + "/" + selectedSong.Title + "/" + selectedSong.SongMediaName;
                // DeleteFile takes this relative form together with the user ID, while the
                // existence check below uses the absolute path.
                var relativePath = selectedSong.Title + "/" + selectedSong.SongMediaName;

                App.CurrentEvsaRix.ExecuteWhileLoadingScreen(() =>
                {
                    // The file is deleted only when it exists on disk, but the songbook record is
                    // removed in either case.
                    if (System.IO.File.Exists(path))
                    {
                        DependencyService.Get<IFileHandler>().DeleteFile(relativePath, SessionHandler.Use<SessionUser>().UserId);
                    }

                    // Removes the song by its ID through the business layer, after the file step.
                    new SongList().DeleteSongFromMySongbook(selectedSong.ID);
                });
            }
            catch (Exception)
            {
                // Resets the guard when building the paths or starting the loading-screen call
                // throws, so the user can tap Delete again.
                isDeleting = false;
            }
            // Runs whether or not the try block threw: the app navigates back to SongBookPage with
            // a reload, and this popup is removed with animation turned off.
            App.CurrentEvsaRix.PopBackToSafeAndReload<SongBookPage>();
            Navigation.RemovePopupPageAsync(this, false);
        }
    }
}
