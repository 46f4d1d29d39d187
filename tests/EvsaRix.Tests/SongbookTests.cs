/*
 * Tests the app's songbooks and songs as a guest and as signed-in accounts, setting up data over
 * HTTP before touching the phone. Accounts come from Register, which can add a subscription and a
 * director flag. Songbooks are made through the admin endpoint. Songs are uploaded as MusicXML or
 * a tiny PDF with a bearer token from the /Token password grant. Tests then tap through the
 * screens and check the dump, and often read the backend again through MySongs or MySongbooks to
 * confirm a tap changed stored data. Some tests push popups straight onto PopupNavigation with
 * hand-built Song objects to check which controls are enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using EvsaRix.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaVia.DTO.SongLibrary;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace EvsaRix.Tests
{
    /// <summary>Songbooks and songs on the real pages against the backend stand-in.</summary>
    public class SongbookTests : PhoneTest
    {
        /// <summary>
        /// Register creates accounts with this password, and Token and SignIn send it, so every
        /// account made here can log in.
        /// </summary>
        const string Password = "Passw0rd!";
        /// <summary>
        /// One client is shared by every request in the class; requests that need an account carry
        /// their own Authorization header rather than a default one.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        public SongbookTests(PhoneFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Serializes the anonymous body with Json.NET and adds the bearer header only when a token
        /// is given. It sends synchronously and parses the reply as a JObject, so a reply that is
        /// not JSON throws.
        /// </summary>
        JObject Post(string path, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Fixture.ApiUrl + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            if (token != null)
            {
                request.Headers.Add("Authorization", "Bearer " + token);
            }
            return JObject.Parse(Http.Send(request).Content.ReadAsStringAsync().Result);
        }

        string Token(string email)
        {
            // A password grant posted as a form; the access_token field of the reply is returned,
            // or null if the reply has none.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = email, ["password"] = Password });
            return (string)JObject.Parse(Http.PostAsync(Fixture.ApiUrl + "/Token", form).Result.Content.ReadAsStringAsync().Result)["access_token"];
        }

        void Register(string email, bool subscribed = false, bool director = false)
        {
            // The reply is not checked here; a failed registration shows up later when SignIn does
            // not reach the songbook page.
            Post("/api/Account/Register", new { Email = email, Password, ConfirmPassword = Password, FirstName = "Sam", LastName = "Lee", DateOfBirth = "1990-01-01", TermsAgreed = true });
            if (subscribed)
            {
                // Only subscribed accounts get the admin subscription, and the director flag is
                // sent only with it.
                Post("/api/Subscription/CreateSpecialSubscription", new { HHApiKey = "local-admin-key", Email = email, EndDate = "2030-01-01", IsDirector = director });
            }
        }

        /// <summary>
        /// Because songIds follows optional parameters, callers pass null for the message and
        /// sharing to add songs, as in Songbook(owner, name, null, null, 2, 3). shareWith becomes
        /// an empty array or a one-email array. The new id is read from the reply without regard to
        /// case.
        /// </summary>
        int Songbook(string owner, string name, string message = null, string shareWith = null, params int[] songIds) =>
            (int)Post("/admin/songbook", new { Key = "local-admin-key", OwnerEmail = owner, Name = name, SharedMessage = message, ShareWith = shareWith == null ? new string[0] : new[] { shareWith }, SongIds = songIds }).GetValue("SongbookID", StringComparison.OrdinalIgnoreCase);

        void UploadXml(string email, string name)
        {
            // Uses the first .musicxml file in the Songs folder beside the test binaries and
            // throws if there is none. The XML is sent as Base64 of its UTF-8 bytes.
            var xml = File.ReadAllText(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Songs"), "*.musicxml").First());
            Post("/api/SongLibrary/SendXmlToApi", new { XmlString = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)), SongName = name, SongbookID = "-1" }, Token(email));
        }

        /// <summary>
        /// The upload holds only a PDF header. The failure test waits for the backend to mark this
        /// song as failed.
        /// </summary>
        void UploadPdf(string email, string name) =>
            Post("/api/SongLibrary/UploadPDFString", new { PdfString = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4")), SongName = name }, Token(email));

        JArray MySongs(string email) => (JArray)Post("/api/SongLibrary/SongList", new { Email = email }, Token(email))["SongList"];

        JArray MySongbooks(string email) => (JArray)Post("/api/Songbooks/MySongbooks", new { Email = email }, Token(email))["SongBooks"];

        /// <summary>Signs in through the walkthrough's LOG IN and the login page.</summary>
        string SignIn(string email)
        {
            Tap("LOG IN");
            // Each Entry line's bracketed id is cut out; the first entry gets the email and the
            // second the password.
            var entries = Screen.Split('\n').Where(l => l.Contains("] Entry")).Select(l => l.Substring(1, l.IndexOf(']') - 1)).ToList();
            Phone.Run($"type {entries[0]} {email}");
            Phone.Run($"type {entries[1]} {Password}");
            var screen = Tap("Log In");
            Assert.StartsWith("=== SongBookPage ===", screen);
            return screen;
        }

        /// <summary>Whether the element with this text on the top popup is enabled.</summary>
        bool Enabled(string text) => Phone.Ui.Invoke(() =>
        {
            // Walks an element and all its logical children depth first. The top popup is the last
            // one on the stack, and First throws if no Label or Button there has exactly this
            // text.
            IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));
            return All(PopupNavigation.Instance.PopupStack.Last()).OfType<VisualElement>()
                .First(v => (v as Label)?.Text == text || (v as Button)?.Text == text).IsEnabled;
        });

        [Fact]
        public void GuestSeesDefaultSongbookAndItsSongs()
        {
            var screen = Tap("Get Started");
            Assert.StartsWith("=== SongBookPage ===", screen);
            Assert.Contains("\"Getting Started\"", screen);
            Assert.Contains("Two short pieces to try the app with", screen);

            screen = Tap("Getting Started");
            Assert.StartsWith("=== SongListPage ===", screen);
            Assert.Contains("\"Evening Hymn\"", screen);
            Assert.Contains("\"Morning Round\"", screen);
        }

        [Theory]
        [InlineData("My Songbook", "SubscriptionPage")]
        [InlineData("Shared Songbook", "SubscriptionPage")]
        [InlineData("LOG IN", "LogInPage")]
        public void GuestRowsLeadOn(string row, string page)
        {
            Tap("Get Started");
            // For a guest, the two songbook rows lead to the subscription page and LOG IN leads to
            // the login page.
            Assert.StartsWith($"=== {page} ===", Tap(row));
        }

        [Fact]
        public void SignedInUserSeesOwnAndSharedSongbooks()
        {
            Register("ann@example.com", subscribed: true);
            Register("dir@example.com", subscribed: true, director: true);
            Songbook("ann@example.com", "Ann Empty");
            Songbook("ann@example.com", "Ann Full", null, null, 2, 3);
            // Ann gets one empty book, one with two songs and one shared by the director, so the
            // screen shows each kind of row.
            Songbook("dir@example.com", "Choir Book", "Songs for Sunday", "ann@example.com", 2);

            var screen = SignIn("ann@example.com");
            Assert.Contains("\"Ann Empty\"", screen);
            Assert.Contains("\"This songbook is empty!\"", screen);
            // Ann Full was given two song ids, so its row offers two songs.
            Assert.Contains("\"View 2 shared song(s)\"", screen);
            Assert.Contains("\"Choir Book\"", screen);
            Assert.Contains("\"Songs for Sunday\"", screen);
        }

        [Fact]
        public void DirectorSeesWhatToShare()
        {
            Register("dir@example.com", subscribed: true, director: true);
            Songbook("dir@example.com", "Empty Share");
            var screen = SignIn("dir@example.com");
            Assert.Contains("\"Add songs to share\"", screen);
            Assert.Contains("\"Add New Shared Songbook\"", screen);
        }

        [Theory]
        [InlineData("Accept")]
        [InlineData("Decline")]
        public void SharedSongbookInvitationIsAnswered(string answer)
        {
            Register("ann@example.com", subscribed: true);
            Register("dir@example.com", subscribed: true, director: true);
            Songbook("dir@example.com", "Choir Book", "Songs for Sunday", "ann@example.com", 2, 3);
            SignIn("ann@example.com");

            var screen = Tap("Choir Book");
            // A shared book that has not been accepted opens the invitation popup instead of its
            // song list.
            Assert.StartsWith("=== UniversalPopup ===", screen);
            Assert.Contains("Choir Book songbook has been shared with you", screen);

            screen = Tap(answer);
            // Read after the answer: Accept leaves exactly one songbook, marked accepted, and
            // Decline leaves none. Single throws if there is more than one.
            var books = MySongbooks("ann@example.com");
            if (answer == "Accept")
            {
                Assert.StartsWith("=== SongListPage ===", screen);
                Assert.Contains("\"Evening Hymn\"", screen);
                Assert.True((bool)books.Single()["IsAccepted"]);
            }
            else
            {
                Assert.StartsWith("=== SongBookPage ===", screen);
                Assert.DoesNotContain("Choir Book", screen);
                Assert.Empty(books);
            }
        }

        [Fact]
        public void AcceptedEmptySongbookSaysSo()
        {
            Register("ann@example.com", subscribed: true);
            Register("dir@example.com", subscribed: true, director: true);
            // No song ids are passed, so the shared book is empty once accepted.
            Songbook("dir@example.com", "Quiet Book", "Soon", "ann@example.com");
            SignIn("ann@example.com");
            Tap("Quiet Book");
            Assert.StartsWith("=== SongBookPage ===", Tap("Accept"));

            var screen = Tap("Quiet Book");
            Assert.StartsWith("=== UniversalPopup ===", screen);
            Assert.Contains("This songbook is empty!", screen);
            Assert.Contains("Please wait for your director to add music to practice.", screen);
        }

        [Fact]
        public void LeaveSongbookRemovesIt()
        {
            Register("ann@example.com", subscribed: true);
            Register("dir@example.com", subscribed: true, director: true);
            int id = Songbook("dir@example.com", "Choir Book", "Songs for Sunday", "ann@example.com", 2);
            // The book is accepted through the API, so after sign-in its options icon offers
            // leaving instead of the invitation.
            Post("/api/Songbooks/AcceptDecline", new { SongBookId = id, IsAccepted = true }, Token("ann@example.com"));
            SignIn("ann@example.com");

            var screen = Tap("hh_options.png");
            Assert.StartsWith("=== SongBookInteractionPopup ===", screen);
            Assert.Contains("Are you sure you want to leave this songbook?", screen);

            screen = Tap("Leave songbook");
            Assert.StartsWith("=== SongBookPage ===", screen);
            Assert.DoesNotContain("Choir Book", screen);
            Assert.Empty(MySongbooks("ann@example.com"));
        }

        [Fact]
        public void MySongbookShowsEachStateAndDeletesAFailedSong()
        {
            Register("ann@example.com", subscribed: true);
            UploadXml("ann@example.com", "My Hymn");
            SignIn("ann@example.com");
            UploadPdf("ann@example.com", "Bad Scan");

            // The backend stand-in takes a few seconds to give up on printed music.
            var screen = Tap("My Songbook");
            Assert.StartsWith("=== SongListPage ===", screen);
            // The uploaded XML song shows its create-the-vocal-part row. The guest book's Evening
            // Hymn is not in the account's own songbook.
            Assert.Contains("\"Success! Let's create your vocal part.\"", screen);
            Assert.DoesNotContain("Evening Hymn", screen);
            screen = Tap("Bad Scan");
            Assert.Contains("\"What's taking so long?\"", screen);

            // Polls the backend every 200 ms for up to 15 seconds until Bad Scan's State is 2. The
            // loop exits at the deadline without failing, so the screen check below is what
            // reports a timeout.
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while ((int)MySongs("ann@example.com").Single(s => (string)s["SongLibraryName"] == "Bad Scan")["State"] != 2
                && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(200);
            }
            // Closing the popup, going back and reopening My Songbook reloads the list, so it
            // shows the song's new failed state.
            Tap("hh_popup_close_white.png");
            Assert.StartsWith("=== SongBookPage ===", Tap("hh_arrow.png"));
            screen = Tap("My Songbook");
            Assert.Contains("\"Eek! Your song isn't working.\"", screen);

            screen = Tap("Bad Scan");
            Assert.Contains("What happened?", screen);
            Assert.Contains("\"Delete song\"", screen);
            // The failure popup's Delete song button opens a confirmation, and that confirmation
            // also has a Delete song button.
            screen = Tap("Delete song");
            Assert.Contains("Are you sure you want to remove this song from your Songbook?", screen);

            screen = Tap("Delete song");
            Assert.StartsWith("=== SongListPage ===", screen);
            Assert.DoesNotContain("Bad Scan", screen);
            Assert.Contains("My Hymn", screen);
            Assert.Equal(new[] { "My Hymn" }, MySongs("ann@example.com").Select(s => (string)s["SongLibraryName"]));
        }

        [Fact]
        public void SongOptionsMenuOffersTheVocalPartAndDeletes()
        {
            Register("ann@example.com", subscribed: true);
            UploadXml("ann@example.com", "My Hymn");
            SignIn("ann@example.com");
            Tap("My Songbook");

            var screen = Tap("hh_actions_ellipse.png");
            Assert.StartsWith("=== SongListInteractionPopUp ===", screen);
            Assert.Contains("\"Create your vocal part\"", screen);
            // A song fresh from an XML upload still asks for its vocal part, so Practice is
            // disabled.
            Assert.False(Enabled("Practice"));

            // The options menu item is "Delete Song" with a capital S; the confirmation button it
            // leads to is "Delete song".
            screen = Tap("Delete Song");
            Assert.Contains("Songs can’t be recovered once they’ve been deleted.", screen);
            screen = Tap("Delete song");
            Assert.StartsWith("=== SongListPage ===", screen);
            Assert.DoesNotContain("My Hymn", screen);
            Assert.Empty(MySongs("ann@example.com"));
        }

        /// <summary>
        /// Columns: song state, owner flag, whether Practice is enabled, the wizard button's text
        /// for that state, and whether that button is enabled. Delete Song is enabled just when the
        /// song is owned. For example, Proccessing with an owner gives Practice off, "Edit Vocal
        /// Part" off and delete on.
        /// </summary>
        [Theory]
        [InlineData(SongState.DefaultOrCompleted, true, true, "Edit vocal part", true)]
        [InlineData(SongState.Failed, false, true, "Edit vocal part", true)]
        [InlineData(SongState.QuestionsPending, true, false, "Create your vocal part", true)]
        [InlineData(SongState.Proccessing, true, false, "Edit Vocal Part", false)]
        [InlineData(SongState.WizardUploaded, false, false, "Edit Vocal Part", false)]
        public void SongOptionsFollowStateAndOwnership(SongState state, bool owner, bool practice, string wizardText, bool wizard)
        {
            Phone.Ui.Invoke(() =>
            {
                // The popup is built from a hand-made Song with no backend call, so only state and
                // ownership decide the enabled flags.
                PopupNavigation.Instance.PushAsync(new SongListInteractionPopUp(new Song { ID = "9", Title = "Any Song", State = state, IsSongbookOwner = owner, SongBookID = "-1" }));
                return 0;
            });
            Phone.Settle();

            Assert.Equal(practice, Enabled("Practice"));
            Assert.Equal(wizard, Enabled(wizardText));
            Assert.Equal(owner, Enabled("Delete Song"));
        }

        [Fact]
        public void LapsedSubscriberGetsNoSubscriptionPage()
        {
            Register("ann@example.com");
            // The account has no backend subscription, and this purchase is three months old. The
            // purchase is added under a lock on the shared list and removed in finally once
            // sign-in is done.
            var lapsed = new InAppBillingPurchase { Id = "GPA.1", ProductId = "evsarix5", TransactionDateUtc = DateTime.UtcNow.AddMonths(-3), PurchaseToken = "token-1" };
            lock (CrossInAppBilling.TestPurchases)
            {
                CrossInAppBilling.TestPurchases.Add(lapsed);
            }
            try
            {
                SignIn("ann@example.com");
            }
            finally
            {
                lock (CrossInAppBilling.TestPurchases)
                {
                    CrossInAppBilling.TestPurchases.Remove(lapsed);
                }
            }
            // With the lapsed purchase seen at sign-in, My Songbook leads to the no-subscription
            // page instead of the subscription offer.
            Assert.StartsWith("=== NoSubscriptionPage ===", Tap("My Songbook"));
        }

        [Fact]
        public void FailedPartMappingDeleteRemovesTheSong()
        {
            Register("dir@example.com", subscribed: true, director: true);
            UploadXml("dir@example.com", "Hard Song");
            SignIn("dir@example.com");
            var song = MySongs("dir@example.com").Single();
            // The signed-in user's id is read on the UI thread and set as the song's owner, so the
            // popup treats the director as the owner.
            string userId = Phone.Ui.Invoke(() => EvsaRix.App.Enigne.Helpers.SessionHandler.Use<EvsaRix.Models.Session.SessionUser>().UserId);

            Phone.Ui.Invoke(() =>
            {
                PopupNavigation.Instance.PushAsync(new FailedPartMappingPopup(new Song { ID = (string)song["SongLibraryID"], Title = "Hard Song", SongMediaName = "Hard Song.mid", SongbookOwnerID = userId, SongBookID = "-1" }));
                return 0;
            });
            Phone.Settle();

            var screen = Tap("Delete Song");
            // Deleting from this popup returns to the songbook page and removes the song from the
            // backend, as the empty MySongs list confirms.
            Assert.StartsWith("=== SongBookPage ===", screen);
            Assert.Empty(MySongs("dir@example.com"));
        }
    }
}
