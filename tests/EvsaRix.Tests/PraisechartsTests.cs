/*
 * Drives the PraiseCharts intro, songbook and song pages through the phone from PhoneTest, reading
 * each screen dump as text. A test either stays a guest or signs in, which registers a subscribed
 * account over HTTP first. It then pushes a page with Open and asserts on what the page shows.
 * Connect reads the address the app asks the phone to open by redirecting Console.Out, requests
 * that address so the backend records the connection, then raises Disappearing and Appearing on
 * the main page so it reloads. WaitFor polls the screen because loading behind the TempoLoader can
 * finish after Settle returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using EvsaRix.App;
using EvsaRix.App.Enigne;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Session;
using Xamarin.Forms;
using Xunit;

namespace EvsaRix.Tests
{
    /// <summary>
    /// The PraiseCharts intro, songbook and song pages. Nothing in the app
    /// opens the intro or the songbook, so the tests push them as the missing entry would.
    /// </summary>
    public class PraisechartsTests : PhoneTest
    {
        /// <summary>
        /// Register creates each account with this password and SignIn types it, so every account
        /// made here can log in.
        /// </summary>
        const string Password = "Passw0rd!";

        public PraisechartsTests(PhoneFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void IntroForGuestOffersCreateAccountAndLogIn()
        {
            // Get Started leaves the walkthrough as a guest, so the intro is pushed over the
            // songbook page.
            Tap("Get Started");
            Open(() => new PraisechartsIntroPage());
            // Quoting the text matches the whole text of one control in the dump, not a phrase
            // inside a longer sentence.
            Assert.Contains("\"LOG IN\"", Screen);
            Assert.DoesNotContain("Connect your PraiseCharts account", Screen);

            Assert.StartsWith("=== Registration ===", Tap("Create a EvsaRix Account"));
            Phone.Run("back");
            Assert.StartsWith("=== LogInPage ===", Tap("LOG IN"));
        }

        [Fact]
        public void IntroConnectOpensConnectUrlThenSongbookListsBothSections()
        {
            SignIn("intro@example.com");
            Open(() => new PraisechartsIntroPage());
            Assert.DoesNotContain("LOG IN", Screen);

            string url = Connect("Connect your PraiseCharts account");
            Assert.StartsWith(Fixture.ApiUrl + "/praisecharts/connect?user=", url);
            // Read on the UI thread: after the connect round trip, the session's token field holds
            // the "isConnecting" marker, not a real token.
            Assert.Equal("isConnecting", Phone.Ui.Invoke(() => SessionHandler.Use<SessionUser>().PraisechartsOauthToken));

            string screen = WaitFor("Compatible Songs on PraiseCharts");
            Assert.StartsWith("=== PraisechartsSongbook ===", screen);
            Assert.DoesNotContain("Ready to Practice", screen);
            // The navigation stack is copied to a list on the UI thread; once connected, no intro
            // page may remain on it.
            Assert.DoesNotContain(Phone.Ui.Invoke(() => Phone.App.MainPage.Navigation.NavigationStack.ToList()), p => p is PraisechartsIntroPage);
        }

        [Fact]
        public void SongbookOffersConnectUntilConnected()
        {
            SignIn("songbook@example.com");
            Open(() => new PraisechartsSongbook());
            Assert.Contains("\"Connect your Praisecharts Account\"", Screen);
            Assert.DoesNotContain("Ready to Practice", Screen);

            Connect("Connect your Praisecharts Account");
            Assert.DoesNotContain("Connect your Praisecharts Account", WaitFor("Compatible Songs on PraiseCharts"));
        }

        [Fact]
        public void SharedSongbookOfDisconnectedOwnerShowsOwnerMessage()
        {
            Register("owner@example.com");
            SignIn("viewer@example.com");
            // Passing the owner's email opens that account's songbook as a viewer; the owner is
            // registered but never connected.
            Open(() => new PraisechartsSongbook("owner@example.com"));
            Assert.Contains("The owner of this PraiseCharts account (owner@example.com) is disconnected from PraiseCharts.", Screen);
            Assert.DoesNotContain("Connect your Praisecharts Account", Screen);
            Assert.DoesNotContain("Compatible Songs", Screen);
        }

        [Theory]
        [InlineData(0f, "Let's set up your rehearsal space")]
        [InlineData(120f, "Which part do you want to practice?")]
        public void OwnedSongRowOpensCalibrationOrPracticeWithDownloadedMidi(float recordDelay, string expected)
        {
            // The backend reports this account as having bought this song, so it is listed under
            // "Ready to Practice". The finally block clears the list so later tests see no
            // purchase.
            EvsaRix.ApiServer.Praisecharts.TestPurchases.Add(("owned@example.com", "Evening Hymn"));
            OpenConnectedSongbook("owned@example.com");
            string page = Tap(FirstSongAfter("Ready to Practice"));
            Assert.StartsWith("=== PraisechartsSongPage ===", page);
            Assert.Contains("\"Song Version and Key\"", page);
            Assert.Contains("\"Choir in C\"", page);

            // The record delay picks the path: the InlineData rows pair 0 with the calibration
            // text and 120 with the part question. It is set on the UI thread before the song is
            // tapped.
            Phone.Ui.Invoke(() => { Manager.CommsManager.SetRecordDelay(recordDelay); return 0; });
            try
            {
                Tap("Choir in C");
                string screen = WaitFor(expected);
                if (recordDelay > 0)
                {
                    // The parts can only come from the MIDI downloaded through PraiseCharts: the song has no library id.
                    Assert.Contains("\"Soprano\"", screen);
                    Assert.Contains("\"Bass\"", screen);
                }
                else
                {
                    // With the calibration popup closed and the page left, the song opens calibration again.
                    Phone.Run("tap " + (Phone.Find("hh_popup_close_white.png") + 1));
                    Phone.Run("back");
                    WaitFor("PraisechartsSongPage");
                    Tap("Choir in C");
                    WaitFor(expected);
                }
            }
            finally
            {
                EvsaRix.ApiServer.Praisecharts.TestPurchases.Clear();
                // Resetting in finally keeps a failed assertion from leaving the 120 delay in
                // place for later tests.
                Phone.Ui.Invoke(() => { Manager.CommsManager.SetRecordDelay(0f); return 0; });
            }
        }

        [Fact]
        public void PublicSongOpensPraisechartsBuyPage()
        {
            OpenConnectedSongbook("buyer@example.com");
            var url = new Uri(Opened(() => Tap(FirstSongAfter("Compatible Songs on PraiseCharts"))));
            // GetLeftPart(UriPartial.Path) drops the query, so this compares only the scheme, host
            // and path.
            Assert.Equal("https://www.praisecharts.com/buynow", url.GetLeftPart(UriPartial.Path));
            Assert.StartsWith("?sku=PC-", url.Query);
            Assert.Contains("&return_url=", url.Query);
            // The tap only asks the phone to open an address, so the app itself stays on the
            // songbook.
            Assert.StartsWith("=== PraisechartsSongbook ===", Screen);
        }

        /// <summary>The title of the first song listed under the section header.</summary>
        string FirstSongAfter(string header)
        {
            // Skips lines until the quoted header, then takes the first later Label line. For
            // example, `[14] Label "Evening Hymn"` after the header gives Evening Hymn. First
            // throws if no Label follows the header.
            string line = Screen.Split('\n').SkipWhile(l => !l.Contains($"\"{header}\"")).Skip(1).First(l => l.Contains("] Label "));
            // Keeps the text after the first quote and strips the closing quote.
            return line.Substring(line.IndexOf('"') + 1).TrimEnd('"');
        }

        void OpenConnectedSongbook(string email)
        {
            // SignIn starts by tapping LOG IN, so this needs the walkthrough screen the app starts
            // on.
            SignIn(email);
            Open(() => new PraisechartsSongbook());
            Connect("Connect your Praisecharts Account");
            WaitFor("Compatible Songs on PraiseCharts");
        }

        /// <summary>
        /// Taps a connect button, plays the user's part in the browser (opening the connect address)
        /// and comes back to the app, which shows its page again.
        /// </summary>
        string Connect(string button)
        {
            string url = Opened(() => Tap(button));
            using (var http = new HttpClient())
            {
                // The GET does what the browser would do with the connect address; a failing
                // status fails the test before the app is refreshed.
                Assert.True(http.GetAsync(url).Result.IsSuccessStatusCode);
            }
            // Raising Disappearing then Appearing on the UI thread makes the page reload as it
            // would when the app comes back from the browser.
            Phone.Ui.Invoke(() => { Phone.App.MainPage.SendDisappearing(); Phone.App.MainPage.SendAppearing(); return 0; });
            Phone.Settle();
            return url;
        }

        /// <summary>Waits for work under the TempoLoader (which Settle does not wait for) to show the text.</summary>
        string WaitFor(string text)
        {
            // Up to 100 polls 100 ms apart, about ten seconds. After that, Settle and the final
            // assert make a timeout fail with the screen text in the message.
            for (int i = 0; i < 100 && !Screen.Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            Phone.Settle();
            Assert.Contains(text, Screen);
            return Screen;
        }

        /// <summary>The last address the app asked the phone to open while running the action.</summary>
        static string Opened(Action action)
        {
            // The app's requests to open an address come out as "open …" lines on the console.
            // Redirecting Console.Out catches them, and the finally block restores the writer even
            // if the action throws.
            var was = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(was);
            }
            // When several addresses are opened, the last one wins. Substring(5) removes the "open
            // " prefix, and Last throws if the action opened nothing.
            return text.ToString().Split('\n').Select(l => l.Trim()).Last(l => l.StartsWith("open ")).Substring(5);
        }

        /// <summary>A subscribed account, made through the backend.</summary>
        void Register(string email)
        {
            using var http = new HttpClient();
            Post(http, "/api/Account/Register", $"{{\"Email\":\"{email}\",\"Password\":\"{Password}\",\"FirstName\":\"Pat\",\"LastName\":\"Singer\",\"DateOfBirth\":\"1990-01-01\",\"TermsAgreed\":true}}");
            // The admin call gives the new account a subscription, so the app lets it past the
            // subscription checks.
            Post(http, "/api/Subscription/CreateSpecialSubscription", $"{{\"HHApiKey\":\"local-admin-key\",\"Email\":\"{email}\",\"EndDate\":\"2030-01-01\"}}");
        }

        void Post(HttpClient http, string path, string json)
        {
            var reply = http.PostAsync(Fixture.ApiUrl + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            // Any reply without "Success":true fails the test at once, which stops a test whose
            // setup did not take.
            Assert.Contains("\"Success\":true", reply);
        }

        void SignIn(string email)
        {
            Register(email);
            Tap("LOG IN");
            // Each Entry line starts with the control's id in brackets; that id is cut out. The
            // email and password entries are expected in screen order.
            var entries = Screen.Split('\n').Where(l => l.Contains("] Entry ")).Select(l => l.Substring(1, l.IndexOf(']') - 1)).ToList();
            Phone.Run($"type {entries[0]} {email}");
            Phone.Run($"type {entries[1]} {Password}");
            Assert.StartsWith("=== SongBookPage ===", Tap("Log In"));
        }

        /// <summary>Pushes the page and shows it, as the phone does after a push.</summary>
        void Open(Func<Page> page)
        {
            Phone.Ui.Invoke(() =>
            {
                var shown = page();
                // PushAsync is not awaited. Settle below waits for the push and the Appearing work
                // to finish before the test reads the screen.
                Phone.App.MainPage.Navigation.PushAsync(shown);
                shown.SendAppearing();
                return 0;
            });
            Phone.Settle();
        }
    }
}
