/*
 * These tests drive the app's account pages on a headless phone by reading its screen dump,
 * tapping elements by their bracketed numbers and typing into entries. They also seed accounts and
 * read server state directly over HTTP at the fixture's API URL. Helpers turn lines such as "[12]
 * Entry ..." into element numbers, wait for a page's "=== Type ===" header to reach the top, and
 * capture console output to see printed mails, opened addresses and tickets. The flows cover log
 * in, terms, adult and child registration, password reset, profile, support, menu and
 * notifications, followed by direct checks of validation rules and BLL methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using EvsaRix.App;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Account;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Session;
using Newtonsoft.Json;
using ObsaVia.DTO.Device;
using PhoneHost;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static EvsaRix.App.Enigne.Manager;

namespace EvsaRix.Tests
{
    /// <summary>
    /// Account and onboarding: the pages on the headless phone against the backend stand-in, and
    /// the validation rules and BLL checks under them.
    /// </summary>
    public class AccountTests : PhoneTest
    {
        /// <summary>
        /// Every seeded and typed account uses this password. It passes the password rule checked
        /// near the end, so registration pages accept it.
        /// </summary>
        const string Password = "Secret1";
        /// <summary>
        /// One client serves every test for requests that bypass the app. Tests use it to seed
        /// accounts and read back what the server recorded.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        public AccountTests(PhoneFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Re-read on every access, so an assert sees the session as the app last left it.
        /// </summary>
        static SessionUser User => SessionHandler.Use<SessionUser>();

        // ---- steps ----

        string Post(string path, object body, string token = null)
        {
            // The body is serialized to JSON and posted to the fixture's API URL plus the given
            // path.
            var request = new HttpRequestMessage(HttpMethod.Post, Fixture.ApiUrl + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            // A bearer header is added only when a token is passed, as the login and notification
            // endpoints need after a /Token grant.
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // The call blocks on the send and on the body, then returns the text whatever the
            // status code is. Callers either parse it or search it for expected words.
            return Http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Seeds an adult account through the API with the shared password; the reply is ignored.
        /// Passing termsAgreed false sets up the terms-popup tests.
        /// </summary>
        void RegisterAdult(string email, bool termsAgreed = true) =>
            Post("/api/Account/Register", new { Email = email, Password, FirstName = "Ann", LastName = "Lee", DateOfBirth = "1990-05-10", TermsAgreed = termsAgreed });

        /// <summary>The backend's answer to a login of that account, as the app asks it.</summary>
        LogInResponse ServerLogin(string email, out string token)
        {
            // A password grant to /Token comes first, because the Login call that follows needs
            // its bearer token.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = email, ["password"] = Password });
            // The anonymous template only gives the shape used to pull access_token out of the
            // reply. That token is also handed out so callers such as Unread can make further
            // authorized calls.
            token = JsonConvert.DeserializeAnonymousType(Http.PostAsync(Fixture.ApiUrl + "/Token", form).Result.Content.ReadAsStringAsync().Result, new { access_token = "" }).access_token;
            // Tests read server state from this reply, for example TermsAgreed after the popup,
            // LastName after a profile save, or Login_Success being false after deletion or a
            // refused registration.
            return JsonConvert.DeserializeObject<LogInResponse>(Post("/api/Account/Login", new { Email = email, Password }, token));
        }

        /// <summary>
        /// The first line of the screen dump holds the header of whatever page or popup is on top.
        /// </summary>
        string Top => Screen.Split('\n')[0];

        /// <summary>Lets the app work until the page or popup of that type is on top.</summary>
        string WaitFor(string type, int seconds = 20)
        {
            // The default is 20 seconds, and the loop checks every 100 ms.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (Top != $"=== {type} ===" && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            // After the header matches, or the time runs out, the phone settles before anything is
            // read. On timeout the assert then fails with both headers shown instead of hanging.
            Phone.Settle();
            Assert.Equal($"=== {type} ===", Top);
            // The full screen is returned after settling, so callers can assert on it directly.
            return Screen;
        }

        /// <summary>
        /// Gives the number of the nth Entry in screen order. Entry(0) is the topmost field, and
        /// ElementAt throws when there are fewer entries than asked for.
        /// </summary>
        int Entry(int nth) => Numbers(l => l.Contains("] Entry ")).ElementAt(nth);

        /// <summary>
        /// Only lines starting with "[" are elements. The number is the text between "[" and the
        /// first "]", so "[12] Label ..." yields 12.
        /// </summary>
        IEnumerable<int> Numbers(Func<string, bool> match) =>
            Screen.Split('\n').Where(l => l.StartsWith("[") && match(l)).Select(l => int.Parse(l.Substring(1, l.IndexOf(']') - 1)));

        /// <summary>Taps the element whose text is exactly this (the calendar's "1" is not its "10").</summary>
        void TapExact(string text) => Phone.Run("tap " + Numbers(l => l.EndsWith($" \"{text}\"")).First());

        /// <summary>
        /// Typing targets an element number, usually one obtained through Entry.
        /// </summary>
        void Type(int entry, string text) => Phone.Run($"type {entry} {text}");

        /// <summary>The unnamed tap area just before a label, e.g. the calendar field before its date text.</summary>
        void TapBefore(string text) => Phone.Run("tap " + (Phone.Find(text) - 1));

        /// <summary>
        /// Starts from a screen showing "LOG IN", fills entry 0 with the login and entry 1 with the
        /// password, and taps without waiting. Each caller waits for the page or popup it expects.
        /// </summary>
        void SignIn(string login, string password = Password)
        {
            Tap("LOG IN");
            WaitFor("LogInPage");
            Type(Entry(0), login);
            Type(Entry(1), password);
            Tap("Log In");
        }

        /// <summary>Year, month and day in the calendar popup.</summary>
        void PickDate(DateTime date)
        {
            // The popup has to be up before its year labels can be checked.
            WaitFor("CalenderPopUp");
            // Steps back with "<" until the wanted year appears as exact quoted text, for example
            // nine presses when the year is not yet shown.
            while (!Screen.Contains($"\"{date.Year}\""))
            {
                TapExact("<");
            }
            TapExact(date.Year.ToString());
            // The month is tapped by its invariant-culture abbreviation so the label matches
            // whatever the machine's culture is.
            TapExact(date.ToString("MMM", CultureInfo.InvariantCulture));
            // Days are tapped exactly so that "1" does not hit "10" or "11".
            TapExact(date.Day.ToString());
        }

        /// <summary>From the walkthrough to the registration page's birthdate step, a date picked and continued.</summary>
        void RegistrationWithBirthdate(DateTime dob)
        {
            Tap("LOG IN");
            WaitFor("LogInPage");
            Tap("Subscribe");
            WaitFor("SubscriptionPage");
            Tap("Create an Account");
            WaitFor("Registration");
            // The birthdate field has no text of its own; its tap area sits just before the
            // placeholder label.
            TapBefore("MM/DD/YYYY");
            PickDate(dob);
            WaitFor("Registration");
            // Where Continue leads depends on the picked age. An adult reaches the name step,
            // while a nine-year-old reaches KidsRegistration.
            Tap("Continue");
        }

        /// <summary>Name and login details of an adult up to "Create Account".</summary>
        void RegisterAdultThroughPages(string email)
        {
            // This birthdate makes an adult.
            RegistrationWithBirthdate(new DateTime(1992, 5, 10));
            Assert.Contains("What's your name?", WaitFor("Registration"));
            Type(Entry(0), "Bob");
            Type(Entry(1), "Jones");
            Tap("Continue");
            Assert.Contains("Your Account Login", WaitFor("Registration"));
            // Email and confirmation go in entries 0 and 1, and password and confirmation in
            // entries 2 and 3.
            Type(Entry(0), email);
            Type(Entry(1), email);
            Type(Entry(2), Password);
            Type(Entry(3), Password);
            // "[ ]" is the unticked terms box. Without ticking it, Create Account creates nothing,
            // as the digit-in-name test shows.
            Tap("[ ]");
            Tap("Create Account");
        }

        /// <summary>
        /// Swaps Console.Out for a string writer and returns everything written while the action
        /// ran. Tests use it for "[mail]" lines, "open &lt;url&gt;" lines and ticket lines.
        /// </summary>
        static string Captured(Action action)
        {
            var old = Console.Out;
            var text = new StringWriter();
            // The Synchronized wrapper serializes writes, because app code may print from other
            // threads while the action runs.
            Console.SetOut(TextWriter.Synchronized(text));
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a failing action does not leave later tests writing into
                // this buffer.
                Console.SetOut(old);
            }
            return text.ToString();
        }

        /// <summary>
        /// Runs on the phone's UI thread and hands back the result. Actions are wrapped to return 0
        /// to fit this Func form.
        /// </summary>
        T OnUi<T>(Func<T> func) => Phone.Ui.Invoke(func);

        static Page TopPage() => PhoneHost.Screen.TopPage();

        /// <summary>
        /// Lists every element under the top page through Xamarin.Forms' element controller, for
        /// checks the screen text cannot show, such as colors or gesture recognizers.
        /// </summary>
        IEnumerable<Element> Descendants() => ((IElementController)TopPage()).Descendants();

        void Push(Page page)
        {
            // The push is not awaited; the Settle that follows lets navigation finish before the
            // test reads the screen.
            OnUi(() => { App.App.CurrentEvsaRix.MainPage.Navigation.PushAsync(page); return 0; });
            Phone.Settle();
        }

        void PushPopup(Rg.Plugins.Popup.Pages.PopupPage page)
        {
            // Popups go through the popup plugin's own navigation stack rather than the main
            // page's, and also settle afterwards.
            OnUi(() => { PopupNavigation.Instance.PushAsync(page); return 0; });
            Phone.Settle();
        }

        // ---- log in ----

        [Fact]
        public void LogInWithWrongPasswordShowsMismatchPopup()
        {
            // The account exists, so only the password is wrong.
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com", "Wrong1");
            var screen = WaitFor("UniversalPopup");
            Assert.Contains("Your email address and password do not match. If you are a child, please use your username to sign in.", screen);
        }

        [Fact]
        public void LogInWithEmptyFieldsMarksThemAndSendsNothing()
        {
            Tap("LOG IN");
            WaitFor("LogInPage");
            // Without the backend any call would bring up the no-internet popup.
            Fixture.StopBackend();
            // Only the password is filled, which leaves the login field empty.
            Type(Entry(1), Password);
            // Tap returns the screen after the tap, so the header shows the app never left the
            // page.
            var screen = Tap("Log In");
            Assert.StartsWith("=== LogInPage ===", screen);
            // Exactly one error icon is shown.
            Assert.Single(Numbers(l => l.Contains("\"hh_error.png\"")));
            // The icon's number follows the first entry's, which ties it to the login field.
            Assert.Equal(Phone.Find("hh_error.png"), Entry(0) + 1);
        }

        [Fact]
        public void LogInWithTermsAcceptedOpensSongbooks()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            WaitFor("SongBookPage");
            // Registration with termsAgreed true means login goes straight to songbooks with an
            // adult session.
            Assert.Equal(("ann@example.com", true, true), (User.Email, User.Adult, User.TermsAccepted));
        }

        [Fact]
        public void TermsNotAcceptedAskAndAcceptGoesOnAndIsKept()
        {
            // Unaccepted terms make login stop at the terms popup.
            RegisterAdult("tom@example.com", termsAgreed: false);
            SignIn("tom@example.com");
            WaitFor("TermsAndConditionsPopUp");
            Tap("Accept");
            WaitFor("SongBookPage");
            // A fresh server login shows the acceptance was stored, not just shown.
            Assert.True(ServerLogin("tom@example.com", out _).TermsAgreed);
        }

        [Fact]
        public void TermsClosedReturnsToWalkthroughSignedOut()
        {
            RegisterAdult("tom@example.com", termsAgreed: false);
            SignIn("tom@example.com");
            WaitFor("TermsAndConditionsPopUp");
            // The element after the cancel icon is its tap area.
            Phone.Run("tap " + (Phone.Find("hh_cancel.png") + 1));
            WaitFor("Walkthrough");
            // The session user and the session flag are both cleared, and the server still records
            // the terms as not agreed.
            Assert.Null(User.Email);
            Assert.False(CommsManager.GetSessionSet());
            Assert.False(ServerLogin("tom@example.com", out _).TermsAgreed);
        }

        // ---- welcome back, guest, sign out ----

        [Fact]
        public void SavedSessionSignsInWithWelcomeBackAfterRestart()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            WaitFor("SongBookPage");

            // The phone restarts: the in-memory session is gone, the saved login stays.
            OnUi(() =>
            {
                // Clears the in-memory session only; the saved login the app keeps is left in
                // place.
                SessionHandler.ClearAll();
                Phone.App.MainPage = new NavigationPage(new Walkthrough());
                // Appearing is raised by hand so the walkthrough starts as on a fresh launch, with
                // a page set directly as MainPage.
                Phone.App.MainPage.SendAppearing();
                return 0;
            });
            // Polling every 20 ms catches the brief "Welcome Back" screen before songbooks replace
            // it. The |= keeps it true once seen.
            bool welcomed = false;
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (Top != "=== SongBookPage ===" && DateTime.UtcNow < deadline)
            {
                welcomed |= Screen.Contains("\"Welcome Back\"");
                Thread.Sleep(20);
            }
            Assert.True(welcomed);
            WaitFor("SongBookPage");
            Assert.Equal("ann@example.com", User.Email);
        }

        [Fact]
        public void GetStartedOpensSongbooksAsGuest()
        {
            // The guest path needs no account or server call.
            Tap("Get Started");
            var screen = WaitFor("SongBookPage");
            Assert.Contains("\"Getting Started\"", screen);
            Assert.Contains("\"LOG IN\"", screen);
            // A guest session has the user id "temp" and the GetStarted flag set.
            Assert.Equal(("temp", true), (User.UserId, User.GetStarted));
        }

        [Fact]
        public void SignOutReturnsToWalkthroughAndClearsSession()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            // OpenProfile itself waits for the songbook page before opening the menu.
            OpenProfile();
            Tap("Sign Out");
            WaitFor("Walkthrough");
            Assert.Null(User.Email);
            Assert.False(CommsManager.GetSessionSet());
        }

        // ---- register ----

        [Fact]
        public void RegisterAdultThenSubscriptionGenresAndSongbooks()
        {
            RegisterAdultThroughPages("bob@example.com");
            WaitFor("SubscriptionPage");
            // The session already holds the typed names, the birthdate and the adult flag at the
            // subscription page.
            Assert.Equal(("bob@example.com", "Bob", "Jones", new DateTime(1992, 5, 10), true), (User.Email, User.FirstName, User.LastName, User.DOB, User.Adult));
            // Closing the subscription through the tap area after its exit icon leads on to the
            // genres.
            Phone.Run("tap " + (Phone.Find("hh_popup_exit.png") + 1));
            WaitFor("SelectGenre");
            Tap("Jazz");
            Tap("Continue");
            WaitFor("SongBookPage");
            var login = ServerLogin("bob@example.com", out _);
            // The server holds the names typed on the pages and the ticked terms.
            Assert.Equal(("Bob", "Jones", true), (login.FirstName, login.LastName, login.TermsAgreed));
        }

        [Fact]
        public void RegisterSameEmailAgainIsRefused()
        {
            RegisterAdult("bob@example.com");
            // Only capitals differ from the seeded address, and the test expects the server to
            // refuse it anyway.
            RegisterAdultThroughPages("Bob@example.com");
            Assert.Contains("The email you provided is already in use.", WaitFor("UniversalPopup"));
        }

        [Fact]
        public void RegisterRefusesDigitInNameAndShowsMismatchesAndTermsBox()
        {
            RegistrationWithBirthdate(new DateTime(1992, 5, 10));
            WaitFor("Registration");
            Type(Entry(0), "Bob2");
            Type(Entry(1), "Jones");
            var screen = Tap("Continue");
            Assert.Contains("What's your name?", screen);
            // The error icon right after the first entry marks the first name, because of the
            // digit.
            Assert.Equal(Phone.Find("hh_error_message.png"), Entry(0) + 1);

            Type(Entry(0), "Bob");
            Tap("Continue");
            Assert.Contains("Your Account Login", WaitFor("Registration"));
            Type(Entry(0), "bob@example.com");
            // The confirmation differs by a letter.
            Type(Entry(1), "bob@exampel.com");
            // The password fails the rule: all lower case and no digit.
            Type(Entry(2), "secret");
            Type(Entry(3), "Secret2");
            screen = Screen;
            Assert.Contains("\"Invalid password.\"", screen);
            Assert.Contains("\"Your email addresses do not match.\"", screen);
            Assert.Contains("\"Your passwords do not match.\"", screen);
            // The first address is well-formed, so only the mismatch message shows.
            Assert.DoesNotContain("\"Invalid email address.\"", screen);

            // An upper-cased confirmation is expected to count as matching.
            Type(Entry(1), "BOB@example.com");
            Type(Entry(2), Password);
            Type(Entry(3), Password);
            screen = Screen;
            Assert.DoesNotContain("do not match", screen);
            Assert.DoesNotContain("\"Invalid password.\"", screen);

            // Without the terms box ticked nothing is created and the terms text turns orange.
            Tap("Create Account");
            Phone.Settle();
            // The label colour is read on the UI thread through the element tree, since the screen
            // dump shows only text.
            var terms = OnUi(() => ((Label)Descendants().First(v => v is Label l && l.Text?.StartsWith("I have read") == true)).TextColor);
            // The expected colour is the hex text in the description of the PrimaryOrange value.
            Assert.Equal(Color.FromHex(EvsaRix.Models.Enums.Extensions.DescriptionAttribute(EvsaRix.Models.Enums.HarmonyStandards.PrimaryOrange)), terms);
            // No account was created, so login on the server fails.
            Assert.False(ServerLogin("bob@example.com", out _).Login_Success);
        }

        [Fact]
        public void RegisterChildShowsServiceNameThenGenresSongbooksAndLogsInAgain()
        {
            // A child nine years old today goes down the child registration path.
            RegistrationWithBirthdate(DateTime.Today.AddYears(-9));
            WaitFor("KidsRegistration");
            Type(Entry(0), "kiddo");
            Type(Entry(1), Password);
            Tap("Continue");
            Assert.Contains("Parent's Email Address", WaitFor("KidsRegistration"));
            Type(Entry(0), "mom@example.com");
            Tap("Create Account");
            var screen = WaitFor("DisplayName");
            // The display name the service assigns is kept as FirstName and must differ from the
            // chosen username.
            string displayName = User.FirstName;
            Assert.NotEqual("kiddo", displayName);
            Assert.Contains($"Entry \"{displayName}\"", screen);
            // For a child the session's Email holds the username and Adult is false.
            Assert.Equal(("kiddo", false), (User.Email, User.Adult));

            Tap("Continue");
            WaitFor("SelectGenre");
            // Back from the genres, Continue goes on again.
            Phone.Run("back");
            WaitFor("DisplayName");
            Tap("Continue");
            WaitFor("SelectGenre");
            Tap("Continue");
            WaitFor("SongBookPage");

            // After Fixture.Reset, the username alone signs the child in again, and the session
            // carries the parent's address.
            Fixture.Reset();
            SignIn("kiddo");
            WaitFor("SongBookPage");
            Assert.Equal(("kiddo", "mom@example.com", false), (User.Email, User.ParentEmail, User.Adult));
        }

        [Fact]
        public void GenreNamesOfTheServerMatchTheTiles()
        {
            // The genre page is pushed directly.
            Push(new SelectGenre());
            var genres = new SongList().GetGenres().Genres.Select(g => g.Name).OrderBy(n => n).ToList();
            var tiles = new[] { "Choral", "Gospel", "Jazz", "Musical Theatre", "Country", "Pop", "Folk", "A Capella", "Barbershop", "Bluegrass", "Rock", "Other" };
            Assert.All(tiles, t => Assert.Contains($"\"{t}\"", Screen));
            // Order is ignored, so the server must return exactly these twelve names: no more, no
            // fewer, no different spelling.
            Assert.Equal(tiles.OrderBy(n => n), genres);
        }

        // ---- forgot password ----

        [Theory]
        [InlineData("ann@example.com", "Request Sent!", "ann@example.com")]
        [InlineData("kiddo", "Request Sent!", "mom@example.com")]
        [InlineData("nobody@example.com", "Oops! Something went wrong.", null)]
        public void ForgotPasswordSendsMailToKnownAccountsOnly(string login, string heading, string mailTo)
        {
            // An adult and a child are seeded so that both known-account rows have someone to
            // match.
            RegisterAdult("ann@example.com");
            // The child is created first under this manager and then registered with the app's
            // backend using the returned user id and display name.
            var kid = new KwsApiManager().CreateMinorsAccount("kiddo", Password, DateTime.Today.AddYears(-9).ToString("yyyy-MM-dd"), "mom@example.com");
            Assert.True(new Register().RegisterNewUser("kiddo", Password, null, kid.DisplayName, null, DateTime.Today.AddYears(-9).ToString("O"), kid.userId, true, false).Success);

            Tap("LOG IN");
            WaitFor("LogInPage");
            Tap("Forgot Password");
            WaitFor("ForgotPasswordPage");
            Type(Entry(0), login);
            // Capture runs across both the tap and the popup wait, so a mail printed before the
            // popup appears is still caught.
            var log = Captured(() => { Tap("Request"); WaitFor("UniversalPopup"); });
            Assert.Contains($"\"{heading}\"", Screen);
            // A mail is expected only when mailTo is given. "eset" matches "Reset" and "reset"
            // alike. For the unknown login, no mail line should appear at all.
            Assert.Equal(mailTo != null, log.Contains($"[mail] to {mailTo}: ") && log.Contains("eset"));
        }

        // ---- profile, support, menu ----

        void OpenProfile()
        {
            WaitFor("SongBookPage");
            OpenMenu();
            Tap("My Profile");
            WaitFor("UserAccountPage");
        }

        void OpenMenu()
        {
            // The menu button is the fourth element after the "Songbooks" label. A change in that
            // header's layout moves it.
            Phone.Run("tap " + (Phone.Find("Songbooks") + 4));
            WaitFor("HomePagePopup");
        }

        [Fact]
        public void ProfileShowsAccountAndSavesChangedLastName()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            OpenProfile();
            var screen = Screen;
            Assert.Contains("Entry \"Ann\"", screen);
            Assert.Contains("Entry \"Lee\"", screen);
            // The birthdate appears as month/day/year without zero padding.
            Assert.Contains("\"5/10/1990\"", screen);
            Assert.Contains("\"ann@example.com\"", screen);

            // Entry 1 on the profile page is the last name.
            Type(Entry(1), "Miller");
            Tap("Save Changes");
            Assert.Contains("Successfully updated.", WaitFor("UniversalPopup"));
            Tap("OK");
            // The back icon's tap area comes just before it.
            Phone.Run("tap " + (Phone.Find("hh_back.png") - 1));
            OpenProfile();
            Assert.Contains("Entry \"Miller\"", Screen);
            // The saved last name reaches the server, not just the page.
            Assert.Equal("Miller", ServerLogin("ann@example.com", out _).LastName);
        }

        [Fact]
        public void SupportNeedsSubjectAndDescriptionThenSendsTicket()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            WaitFor("SongBookPage");
            OpenMenu();
            Tap("Support");
            WaitFor("ZendeskSupportPage");
            // No required-field message shows before the first submit.
            Assert.DoesNotContain("is required.", Screen);
            var log = Captured(() => Tap("Submit"));
            Assert.Contains("\"Subject is required.\"", Screen);
            Assert.Contains("\"Description is required.\"", Screen);
            // An empty submit prints no ticket.
            Assert.DoesNotContain("[zendesk]", log);

            Type(Entry(0), "Mic problem");
            // The description is an Editor, not an Entry, so it is found by its own type line.
            Phone.Run($"type {Numbers(l => l.Contains("] Editor ")).First()} The pitch line stays flat.");
            log = Captured(() => { Tap("Submit"); WaitFor("UniversalPopup"); });
            Assert.Contains("Your support ticket has been successfully created.", Screen);
            // The printed ticket combines the user's first name, email address, subject and
            // description.
            Assert.Contains("[zendesk] ticket from Ann <ann@example.com>: Mic problem - The pitch line stays flat.", log);
        }

        [Fact]
        public void MenuOpensAboutAndPrintsTheAddressesItOpens()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            WaitFor("SongBookPage");
            OpenMenu();
            // Opening an address only prints "open <url>", so the address the menu uses is checked
            // from the log.
            var log = Captured(() => Tap("Suggest Feature"));
            Assert.Contains("open https://portal.productboard.com/singalong/1-product-portal", log);
            Tap("About EvsaRix");
            // The About footer includes the current year.
            Assert.Contains("\"EvsaRix LLC " + DateTime.Now.Year + "\"", WaitFor("AboutHarmonyPage"));
            log = Captured(() => Tap("EvsaRix.com"));
            Assert.Contains("open https://evsarix.com/", log);
            WaitFor("SongBookPage");

            // SupportMenu is pushed fresh before each tap, and the two captured logs are joined.
            PushPopup(new SupportMenu());
            log = Captured(() => Tap("Email Support"));
            PushPopup(new SupportMenu());
            log += Captured(() => Tap("Share Ideas"));
            Assert.Contains("open https://support.example/support", log);
            Assert.Contains("open https://ideas.example/1-product-portal", log);
        }

        [Fact]
        public void SupportForChildPointsToParentInstead()
        {
            new KwsApiManager().CreateMinorsAccount("kiddo", Password, DateTime.Today.AddYears(-9).ToString("yyyy-MM-dd"), "mom@example.com");
            var kid = new KwsApiManager().Login("kiddo", Password);
            // The child is registered with the app's backend under its service user id, as in the
            // other child setups.
            Assert.True(new Register().RegisterNewUser("kiddo", Password, null, "Kid", null, DateTime.Today.AddYears(-9).ToString("O"), kid.userId, true, false).Success);
            SignIn("kiddo");
            WaitFor("SongBookPage");
            OpenMenu();
            Tap("Support");
            // A child asking for support gets a popup instead of the support page.
            Assert.Contains("Need help with something?", WaitFor("UniversalPopup"));
        }

        // ---- notifications ----

        void Share(string owner, string member, string name) =>
            Assert.Contains("songbookid", Post("/admin/songbook", new { Key = "local-admin-key", OwnerEmail = owner, Name = name, ShareWith = new[] { member } }).ToLowerInvariant());

        /// <summary>
        /// Polls the app's notification count every 100 ms for up to 25 seconds, then settles. It
        /// does not assert; callers check the screen or count.
        /// </summary>
        void WaitForNotifications(int count)
        {
            var deadline = DateTime.UtcNow.AddSeconds(25);
            while (CommsManager.NotificationCount != count && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            Phone.Settle();
        }

        /// <summary>
        /// Logs in on the server each time for a fresh token, then returns the notification list
        /// the tests treat as unread.
        /// </summary>
        List<NotificationDTO> Unread(string email)
        {
            ServerLogin(email, out var token);
            return JsonConvert.DeserializeObject<NotificationResponse>(Post("/api/Notification/GetNotifications", new { Email = email }, token)).All;
        }

        [Fact]
        public void NotificationShowsInBadgeAndMenuAndDismissingMarksItRead()
        {
            // Both songbooks are shared from one account to the other before the recipient signs
            // in.
            RegisterAdult("dir@example.com");
            RegisterAdult("ann@example.com");
            Share("dir@example.com", "ann@example.com", "Choir");
            Share("dir@example.com", "ann@example.com", "Quartet");
            SignIn("ann@example.com");
            WaitFor("SongBookPage");
            WaitForNotifications(2);
            // Two notifications show as a badge label "2".
            Assert.Contains("Label \"2\"", Screen);

            OpenMenu();
            var screen = Screen;
            Assert.Contains("shared the songbook \"Choir\" with you.", screen);
            Assert.Contains("shared the songbook \"Quartet\" with you.", screen);
            // The close mark of the first row.
            Phone.Run("tap " + (Phone.Find("hh_popup_exit_white.png") + 1));
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (Unread("ann@example.com").Count != 1 && DateTime.UtcNow < deadline) Thread.Sleep(100);
            Assert.Single(Unread("ann@example.com"));
            // The app's own count drops as well.
            Assert.Equal(1, CommsManager.NotificationCount);

            // Closing the menu marks the rest read.
            Phone.Run("tap " + (Phone.Find("hh_popup_close_white.png") + 1));
            deadline = DateTime.UtcNow.AddSeconds(10);
            while (Unread("ann@example.com").Count != 0 && DateTime.UtcNow < deadline) Thread.Sleep(100);
            Assert.Empty(Unread("ann@example.com"));
            Assert.Equal(0, CommsManager.NotificationCount);
        }

        [Fact]
        public void SwipingNotificationMarksItRead()
        {
            RegisterAdult("dir@example.com");
            RegisterAdult("ann@example.com");
            Share("dir@example.com", "ann@example.com", "Choir");
            SignIn("ann@example.com");
            WaitFor("SongBookPage");
            WaitForNotifications(1);
            OpenMenu();
            OnUi(() =>
            {
                // The swipe is raised directly on the first frame that has a swipe recognizer,
                // which is the notification row.
                var row = Descendants().OfType<Frame>().First(f => f.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any());
                row.GestureRecognizers.OfType<SwipeGestureRecognizer>().First().SendSwiped(row, SwipeDirection.Right);
                return 0;
            });
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (Unread("ann@example.com").Count != 0 && DateTime.UtcNow < deadline) Thread.Sleep(100);
            Assert.Empty(Unread("ann@example.com"));
        }

        // ---- parent permission, child e-mail, unwired pages ----

        void SignInNewChild()
        {
            // Creates the child under this manager, registers it with the app's backend, and signs
            // in by username. Every step is asserted, so a failed setup stops the test early.
            var kws = new KwsApiManager();
            var created = kws.CreateMinorsAccount("kiddo", Password, DateTime.Today.AddYears(-9).ToString("yyyy-MM-dd"), "mom@example.com");
            Assert.True(created.Success);
            Assert.True(new Register().RegisterNewUser("kiddo", Password, null, created.DisplayName, null, DateTime.Today.AddYears(-9).ToString("O"), created.userId, true, false).Success);
            SignIn("kiddo");
            WaitFor("SongBookPage");
        }

        [Fact]
        public void ParentPermissionPopupSendsTheRequest()
        {
            SignInNewChild();
            Tap("Get Access to Shared Songbooks");
            // The popup is prefilled with the parent's address from registration.
            Assert.Contains("Entry \"mom@example.com\"", WaitFor("ParentEmailRequestPopup"));
            var log = Captured(() => { Tap("Send Email"); WaitFor("SongBookPage"); });
            Assert.Contains("[mail] to mom@example.com: Your child asks for access to shared songbooks", log);
            // One request sends two mails to the parent: a notice and a permission request.
            Assert.Contains("[mail] to mom@example.com: kiddo asks for permission - Grant addSong", log);
            // The server records that the parent mail went out.
            Assert.True(ServerLogin("kiddo", out _).ParentEmailSent);
        }

        [Fact]
        public void ChildResendsThePermissionRequestFromTheProfileSubscription()
        {
            SignInNewChild();
            OpenProfile();
            Tap("Subscription");
            // A child without permission gets this popup instead of the subscription page.
            Assert.Contains("You haven't received permission yet to subscribe to EvsaRix.", WaitFor("UniversalPopup"));
            var log = Captured(() => { Tap("Resend Email"); WaitFor("UserAccountPage"); });
            Assert.Contains("[mail] to mom@example.com: kiddo asks for permission - Grant addSong", log);
        }

        [Fact]
        public void ChildGivesOwnEmailAddress()
        {
            SignInNewChild();
            // This page is pushed directly.
            Push(new KidEmailRequestPage());
            Type(Entry(0), "kiddo@example.com");
            Tap("Continue");
            WaitFor("SongBookPage");
            // The profile is read back from the service with the child's numeric id and session
            // token.
            var profile = new KwsApiManager().GetUserProfile(int.Parse(User.KidUserId), User.Access_Token);
            Assert.Equal(("kiddo@example.com", "mom@example.com"), (profile.email, profile.parentEmail));
        }

        [Fact]
        public void TermsPageShowsServerTermsAndAcceptRecordsThem()
        {
            RegisterAdult("tom@example.com", termsAgreed: false);
            SignIn("tom@example.com");
            WaitFor("TermsAndConditionsPopUp");
            // The terms popup is cleared so the pushed terms page is on top.
            OnUi(() => { PopupNavigation.Instance.PopAllAsync(false); return 0; });
            Push(new TermsPage(true));
            Assert.Contains("EvsaRix terms of use", Screen);
            // The agree box is ticked before AGREE is tapped.
            Tap("I read and agree");
            Tap("AGREE");
            WaitFor("SongBookPage");
            Assert.True(ServerLogin("tom@example.com", out _).TermsAgreed);
        }

        [Fact]
        public void ForgotPasswordPopupResendsAndCloseGoesToLogIn()
        {
            RegisterAdult("ann@example.com");
            // The popup is pushed directly with the account's address.
            PushPopup(new ForgotPasswordPopupPage(false, "ann@example.com"));
            Assert.Contains("Request Sent!", Screen);
            // Resend prints a reset mail to the address the popup was given.
            var log = Captured(() => Tap("RESEND EMAIL"));
            Assert.Contains("[mail] to ann@example.com: Reset your EvsaRix password", log);
            // TapExact keeps the tap off any other text that contains "OK".
            TapExact("OK");
            WaitFor("LogInPage");
        }

        [Fact]
        public void DeleteAccountRemovesItOnTheServerAndGoesToLogIn()
        {
            RegisterAdult("ann@example.com");
            SignIn("ann@example.com");
            OpenProfile();
            // The delete handler is called directly on the UI thread rather than through a tap.
            var page = (UserAccountPage)OnUi(() => TopPage());
            OnUi(() => { page.OnDeleteTapped(page, EventArgs.Empty); return 0; });
            Assert.Contains("Delete your account?", WaitFor("UniversalPopup"));
            TapExact("Delete");
            WaitFor("LogInPage");
            // After deletion the server no longer accepts that login.
            Assert.False(ServerLogin("ann@example.com", out _).Login_Success);
        }

        // ---- rules under the pages ----

        [Theory]
        [InlineData("ann@example.com", true)]
        [InlineData("ann.lee+choir@mail.example.org", true)]
        [InlineData("ann@example", false)]
        [InlineData("ann example@example.com", false)]
        [InlineData("@example.com", false)]
        [InlineData("ann@@example.com", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void EmailRule(string email, bool valid) => Assert.Equal(valid, ValidationHelper.IsValidEmail(email));

        /// <summary>
        /// The cases show the needed parts: at least six characters with an upper case letter, a
        /// lower case letter and a digit. "aB3456" passes, while "aB345" has one character too few.
        /// </summary>
        [Theory]
        [InlineData("Secret1", true)]
        [InlineData("aB3456", true)]
        [InlineData("aB345", false)]
        [InlineData("secret1", false)]
        [InlineData("SECRET1", false)]
        [InlineData("Secrets", false)]
        [InlineData(null, false)]
        public void PasswordRule(string password, bool valid) => Assert.Equal(valid, ValidationHelper.ValidatePasswordIntegrity(password));

        /// <summary>
        /// Letters, including accented ones, pass with spaces, hyphens and apostrophes. Digits,
        /// "!", empty and null do not.
        /// </summary>
        [Theory]
        [InlineData("Mary-Ann O'Neil", true)]
        [InlineData("Zoë", true)]
        [InlineData("Bob2", false)]
        [InlineData("Bob!", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void NameRule(string name, bool valid) => Assert.Equal(valid, ValidationHelper.ValidateAlphabeticalField(name));

        /// <summary>
        /// Spaces and parentheses are removed, while letters, digits, dots and underscores stay.
        /// Empty stays empty and null stays null.
        /// </summary>
        [Theory]
        [InlineData("Amazing Grace (v2).mid", "AmazingGracev2.mid")]
        [InlineData("my_song.xml", "my_song.xml")]
        [InlineData("", "")]
        [InlineData(null, null)]
        public void SpecialCharactersAreStripped(string value, string expected) => Assert.Equal(expected, ValidationHelper.RemoveSpecialCharacters(value));

        /// <summary>
        /// Each case has one bad field and expects exactly that one message, and none may reach the
        /// stopped backend. Required-field errors are short keys, while the bad address gets a
        /// sentence.
        /// </summary>
        [Theory]
        [InlineData("", "Secret1", "May 10, 1990", false, "EmailRequired")]
        [InlineData("ann@example", "Secret1", "May 10, 1990", false, "Email is not a valid address.")]
        [InlineData("ann@example.com", "Secret1", "", false, "DOBRequired")]
        [InlineData("ann@example.com", "", "May 10, 1990", false, "PasswordRequired")]
        public void RegisterChecksBeforeSending(string email, string password, string dob, bool isMinor, string error)
        {
            // With the backend stopped, only a refusal made before any request can give the
            // expected result.
            Fixture.StopBackend();
            var result = new Register().RegisterNewUser(email, password, null, "Ann", "Lee", dob, 0, isMinor, true);
            Assert.False(result.Success);
            Assert.Equal(new[] { error }, result.ErrorMessage);
        }

        /// <summary>
        /// For an adult each field is checked on its own, and a password of asterisks passes. For a
        /// minor, empty names and address raise no error, and only the password is reported.
        /// </summary>
        [Theory]
        [InlineData("", "Lee", "ann@example.com", "**********", false, "FirstName")]
        [InlineData("Ann", "", "ann@example.com", "**********", false, "LastName")]
        [InlineData("Ann", "Lee", "ann@example", "**********", false, "Email")]
        [InlineData("Ann", "Lee", "ann@example.com", "secret", false, "Password")]
        [InlineData("", "", "", "secret", true, "Password")]
        public void ProfileUpdateChecksBeforeSending(string first, string last, string email, string password, bool isMinor, string error)
        {
            Fixture.StopBackend();
            var result = new Account().UpdateInfo(first, last, "5/10/1990", email, password, isMinor);
            Assert.False(result.Success);
            Assert.Equal(new[] { error }, result.ErrorMessage);
        }

        [Fact]
        public void DeleteWithoutEmailIsRefusedBeforeSending()
        {
            Fixture.StopBackend();
            // An empty email is refused before any request.
            var result = new Delete().DeleteUserAccount("");
            Assert.False(result.Success);
            Assert.Contains("Email Field can not be empty", result.ErrorMessage);
        }

        [Fact]
        public void ChildAccountRefusedByServiceShowsItsErrors()
        {
            // The username is taken beforehand, so the page flow meets the service's refusal.
            new KwsApiManager().CreateMinorsAccount("kiddo", Password, DateTime.Today.AddYears(-9).ToString("yyyy-MM-dd"), "mom@example.com");
            RegistrationWithBirthdate(DateTime.Today.AddYears(-9));
            WaitFor("KidsRegistration");
            Type(Entry(0), "kiddo");
            Type(Entry(1), Password);
            Tap("Continue");
            WaitFor("KidsRegistration");
            Type(Entry(0), "mom@example.com");
            Tap("Create Account");
            // The service's error text is shown in the popup.
            Assert.Contains("Username already taken", WaitFor("UniversalPopup"));
        }
    }
}
