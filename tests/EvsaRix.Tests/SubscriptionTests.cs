/*
 * Drives the app's subscription flows on the test phone and checks the outcome in three places:
 * the screen, the session user and what the backend returns at login. Tests register accounts
 * through the HTTP API and sign in through the UI. They seed the shared
 * CrossInAppBilling.TestPurchases list to decide what the store reports, and capture console
 * output to see whether the store was asked and what it refused. The constructor and Dispose both
 * clear that list, so purchases seeded by one test never reach the next. Lower-level tests call
 * SubscriptionHandler, the BLL Subscription class and SessionHandler.SubscriptionSessionHelper
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.App.Subscriptions;
using EvsaRix.BLL.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using Newtonsoft.Json;
using ObsaVia.DTO.Device;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;
using Plan = EvsaRix.Models.Enums.Subscription;

namespace EvsaRix.Tests
{
    public class SubscriptionTests : PhoneTest, IDisposable
    {
        /// <summary>
        /// Register, ServerLogin and SignIn all use this one password, so every account a test
        /// creates can log in with it.
        /// </summary>
        const string Password = "Secret1!";
        /// <summary>
        /// Static, so every test reuses one client instead of opening new connections per request.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        public SubscriptionTests(PhoneFixture fixture) : base(fixture)
        {
            lock (CrossInAppBilling.TestPurchases) CrossInAppBilling.TestPurchases.Clear();
        }

        public void Dispose()
        {
            lock (CrossInAppBilling.TestPurchases) CrossInAppBilling.TestPurchases.Clear();
        }

        static SessionUser User => SessionHandler.Use<SessionUser>();

        /// <summary>
        /// Serializes the body as JSON, adds a bearer token when one is given, and blocks until the
        /// response body comes back as a string; the status code is never checked, so callers judge
        /// success from the text.
        /// </summary>
        string Post(string path, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Fixture.ApiUrl + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return Http.Send(request).Content.ReadAsStringAsync().Result;
        }

        string Register(string email)
        {
            // The response is ignored; returning the email lets calls chain, as in
            // SignIn(Register(...)).
            Post("/api/Account/Register", new { Email = email, Password, FirstName = "Ann", LastName = "Lee", DateOfBirth = "1990-01-01", TermsAgreed = true });
            return email;
        }

        /// <summary>
        /// True only when the response text literally contains "SubscriptionSuccess":true; any
        /// other reply, including an error page, gives false.
        /// </summary>
        bool GrantSpecial(string email, string endDate) =>
            Post("/api/Subscription/CreateSpecialSubscription", new { HHApiKey = "local-admin-key", Email = email, EndDate = endDate }).Contains("\"SubscriptionSuccess\":true");

        /// <summary>What the backend says about the account's subscription, asked as the app does at login.</summary>
        LogInResponse ServerLogin(string email)
        {
            // First gets an access token with an OAuth password grant from /Token, then calls the
            // login endpoint with that token as a bearer header.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = email, ["password"] = Password });
            var token = JsonConvert.DeserializeAnonymousType(Http.PostAsync(Fixture.ApiUrl + "/Token", form).Result.Content.ReadAsStringAsync().Result, new { access_token = "" }).access_token;
            return JsonConvert.DeserializeObject<LogInResponse>(Post("/api/Account/Login", new { Email = email, Password }, token));
        }

        /// <summary>
        /// Access is locked because the list is static and shared; the random Id keeps entries
        /// distinct, and TransactionDateUtc is daysAgo days before now, so 3 means a purchase made
        /// three days ago.
        /// </summary>
        static void StoreHas(string productId, int daysAgo, bool autoRenewing = false, string token = "token-1")
        {
            lock (CrossInAppBilling.TestPurchases)
            {
                CrossInAppBilling.TestPurchases.Add(new InAppBillingPurchase
                {
                    Id = "GPA." + Guid.NewGuid().ToString("N"), ProductId = productId, PurchaseToken = token, AutoRenewing = autoRenewing,
                    TransactionDateUtc = DateTime.UtcNow.AddDays(-daysAgo), State = PurchaseState.Purchased
                });
            }
        }

        /// <summary>
        /// Reads the number before ']' on each screen line containing "] Entry " and returns the
        /// nth one; for a line "[7] Entry", IndexOf(']') is 2, so Substring(1, 1) gives 7.
        /// ElementAt throws when fewer entries are shown.
        /// </summary>
        int Entry(int nth) => Screen.Split('\n').Where(l => l.Contains("] Entry ")).Select(l => int.Parse(l.Substring(1, l.IndexOf(']') - 1))).ElementAt(nth);

        /// <summary>Signs in through the walkthrough's LOG IN and the login page.</summary>
        string SignIn(string email)
        {
            Tap("LOG IN");
            // Assumes the login page lists the email entry before the password entry.
            Phone.Run($"type {Entry(0)} {email}");
            Phone.Run($"type {Entry(1)} {Password}");
            return Tap("Log In");
        }

        /// <summary>Runs the action and returns what the app and its stand-ins logged meanwhile.</summary>
        static string Logged(Action action, bool standardOutput = false)
        {
            // Redirects standard error, or standard output when asked, into a synchronized writer;
            // the finally restores the old writer even when the action throws, so a failed
            // assertion cannot leave the console captured.
            var writer = new StringWriter();
            var old = standardOutput ? Console.Out : Console.Error;
            if (standardOutput) Console.SetOut(TextWriter.Synchronized(writer)); else Console.SetError(TextWriter.Synchronized(writer));
            try { action(); }
            finally { if (standardOutput) Console.SetOut(old); else Console.SetError(old); }
            return writer.ToString();
        }

        /// <summary>
        /// Unlike Tap(string), this taps by element number and returns nothing, so callers read
        /// Screen afterwards.
        /// </summary>
        void Tap(int number) => Phone.Run("tap " + number);

        [Fact]
        public void LoginSubscribeShowsMarketingPage()
        {
            Tap("LOG IN");
            var screen = Tap("Subscribe");
            Assert.StartsWith("=== SubscriptionPage ===", screen);
            Assert.Contains("Join a director’s songbook of music to practice, or create your own.", screen);
            Assert.Contains("then pay $4.99 per month or $49.99 per year.", screen);
            Assert.Contains("Step 1: Create an Account", screen);
            Assert.Contains("\"LOG IN\"", screen);

            // Taps the element numbered one after the label, which the test expects to switch the
            // page to the director tier.
            Tap(Phone.Find("Interested in becoming a Director?") + 1);
            screen = Screen;
            Assert.Contains("Access the EvsaRix web portal", screen);
            Assert.Contains("then pay $5.99 per month or $59.99 per year.", screen);
            Assert.StartsWith("=== LogInPage ===", Tap("LOG IN"));
        }

        [Theory]
        [InlineData(false, false, "evsarix1")]
        [InlineData(false, true, "evsarix2")]
        [InlineData(true, false, "evsarix3")]
        [InlineData(true, true, "evsarix4")]
        public void PurchasePageBuysChosenProductAndStoreRefuses(bool director, bool annual, string product)
        {
            var email = Register($"buyer{product}@example.com");
            SignIn(email);
            Assert.StartsWith("=== SubscriptionPage ===", Tap("Subscribe"));
            if (director)
            {
                Tap(Phone.Find("Interested in becoming a Director?") + 1);
                Assert.Contains("Director Level Subscription", Screen);
            }
            // Billing controls are reached by offset from the label: every case taps billing+4,
            // and monthly cases then tap billing+3, giving evsarix1/evsarix2 for member
            // monthly/annual and evsarix3/evsarix4 for director monthly/annual.
            int billing = Phone.Find("Billing Option:");
            Tap(billing + 4);
            if (!annual)
            {
                Tap(billing + 3);
            }

            // The Subscribe button is the element just before its quoted label; its log output is
            // captured because the store refusal is only visible there.
            var log = Logged(() => Tap(Phone.Find("\"Subscribe\"") - 1));

            Assert.Contains($"purchase of {product} (Subscription) refused", log);
            Assert.StartsWith("=== SongBookPage ===", Screen);
            Assert.False(User.IsSubscribed);
            // The refusal must leave both the session and the backend unsubscribed.
            Assert.False(ServerLogin(email).IsSubscribed);
        }

        [Fact]
        public void PurchasePageCloseGoesToSongbooks()
        {
            SignIn(Register("closer@example.com"));
            Tap("Subscribe");
            Tap(Phone.Find("hh_popup_exit.png") + 1);
            Assert.StartsWith("=== SongBookPage ===", Screen);
        }

        [Fact]
        public void RestoreWithoutPurchaseSaysNoActiveSubscription()
        {
            SignIn(Register("restorer@example.com"));
            Tap("Subscribe");
            var screen = Tap("Restore Subscription");
            Assert.StartsWith("=== UniversalPopup ===", screen);
            Assert.Contains("You do not have an active EvsaRix subscription.", screen);
            Assert.StartsWith("=== SubscriptionPage ===", Tap("OK"));
            Assert.False(User.IsSubscribed);
        }

        [Fact]
        public void RestoreWithTestPurchaseSubscribesThroughServer()
        {
            var email = Register("restored@example.com");
            SignIn(email);
            Tap("Subscribe");
            // The Monthly plan's extended description is used as the store product id; a purchase
            // three days old is still inside its month.
            StoreHas(Plan.Monthly.ExtendedDescriptionAttribute(), 3);

            var screen = Tap("Restore Subscription");

            Assert.Contains("Your EvsaRix subscription has been restored.", screen);
            Assert.True(User.IsSubscribed);
            var server = ServerLogin(email);
            Assert.True(server.IsSubscribed);
            // A monthly purchase made three days ago should end roughly four weeks from now, so
            // more than 20 days ahead shows the server saved a real end date.
            Assert.True(server.EndDate > DateTime.UtcNow.AddDays(20));
        }

        [Fact]
        public void SpecialSubscriberGetsInWithoutStoreAndManagesInStore()
        {
            var email = Register("special@example.com");
            // The end date is sent as a yyyy-MM-dd string one year from today.
            Assert.True(GrantSpecial(email, DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd")));

            string screen = null;
            // Capturing the sign-in shows that a special subscriber gets in without any
            // [InAppBilling] log line, meaning the store was never consulted.
            var log = Logged(() => screen = SignIn(email));

            Assert.StartsWith("=== SongBookPage ===", screen);
            Assert.DoesNotContain("[InAppBilling]", log);
            Assert.True(SessionHandler.SubscriptionSessionHelper.IsSubscribed());
            Assert.True(User.IsSpecial);

            Tap(Phone.Find("Songbooks") + 1);
            Tap("My Profile");
            // Standard output is captured because opening the store's subscription page is logged
            // there, not on standard error.
            var opened = Logged(() => Tap(Phone.Find("Manage Subscriptions") - 1), standardOutput: true);
            Assert.Contains("open https://play.google.com/store/account/subscriptions", opened);
        }

        [Fact]
        public void LapsedSubscriberSeesNoSubscriptionPageAndStoreRefuses()
        {
            var email = Register("lapsed@example.com");
            // A monthly purchase 60 days old ended about a month ago, so the user counts as
            // previously subscribed but not subscribed.
            StoreHas(Plan.Monthly.ExtendedDescriptionAttribute(), 60);
            SignIn(email);
            Assert.True(User.HasPreviousSubscription);
            Assert.False(User.IsSubscribed);

            var screen = Tap("My Songbook");
            Assert.StartsWith("=== NoSubscriptionPage ===", screen);
            Assert.Contains("You don't have an active subscription.", screen);

            var log = Logged(() => Tap("Subscribe"));
            Assert.Contains("purchase of evsarix1 (Subscription) refused", log);
            Assert.False(User.IsSubscribed);
            Assert.False(ServerLogin(email).IsSubscribed);
        }

        /// <summary>
        /// Google validation: the latest purchase's end date (a month or a year from the purchase,
        /// rolled on to the next renewal while it renews) decides; an active one is saved on the
        /// server, an old one marks the session expired, none marks it never subscribed.
        /// </summary>
        [Theory]
        [InlineData("evsarix1", 5, false, true, false)]
        [InlineData("evsarix1", 40, false, false, false)]
        [InlineData("evsarix1", 95, true, true, false)]
        [InlineData("evsarix2", 300, false, true, false)]
        [InlineData("evsarix2", 400, false, false, false)]
        [InlineData("evsarix4", 100, false, true, true)]
        [InlineData("evsarix0", 1, false, false, false)]
        [InlineData(null, 0, false, false, false)]
        public void GoogleValidationFollowsLatestPurchaseEndDate(string product, int daysAgo, bool renewing, bool active, bool director)
        {
            // Worked cases: evsarix1 bought 40 days ago without renewing ended about 10 days ago
            // and is inactive, while at 95 days with renewal it rolls on to the next renewal and
            // stays active; evsarix2 is active at 300 days and inactive at 400; evsarix4 at 100
            // days is active and director; evsarix0 a day old is expected inactive; no purchase
            // leaves the session new.
            var email = Register("google@example.com");
            Assert.True(new Login().LogIn(email, Password).Success);
            if (product != null)
            {
                // A 700-day-old purchase with its own token sits behind the tested one, so only
                // choosing the latest purchase gives the expected result.
                StoreHas("evsarix1", 700, false, "older-token");
                StoreHas(product, daysAgo, renewing, null);
            }

            // Store.GOOGLE is cast to int because ValidateSubscription takes the store as an int;
            // .Result blocks until validation finishes.
            Assert.Equal(active, SubscriptionHandler.ValidateSubscription((int)Store.GOOGLE).Result);

            Assert.Equal(active, SessionHandler.SubscriptionSessionHelper.IsMigrated());
            // A purchase that is present but inactive marks the user as previously subscribed; no
            // purchase at all does not.
            Assert.Equal(product != null && !active, User.HasPreviousSubscription);
            Assert.Equal(product == null, SessionHandler.SubscriptionSessionHelper.IsNew());
            var server = ServerLogin(email);
            Assert.Equal(active, server.IsSubscribed);
            Assert.Equal(director, server.IsDirector);
            // Only an active validation saves the purchase on the server, so the token flag
            // follows active.
            Assert.Equal(active, server.HasPurchaseToken);
        }

        [Theory]
        [InlineData(30, true)]
        [InlineData(-1, false)]
        public void SpecialValidationUsesOnlyEndDate(int days, bool active)
        {
            // The store holds an active purchase, yet with an end date one day past validation
            // must still fail, showing that only the session's end date decides.
            StoreHas("evsarix1", 3);
            SessionHandler.SubscriptionSessionHelper.IsSubscribed("special-1", DateTime.UtcNow.AddDays(days), false, true);

            var log = Logged(() => Assert.Equal(active, SubscriptionHandler.ValidateSubscription((int)Store.GOOGLE).Result));

            // No [InAppBilling] line proves the store was never asked.
            Assert.DoesNotContain("[InAppBilling]", log);
        }

        [Fact]
        public void SubscribeUserNeedsEmailAndAFutureEndDate()
        {
            var email = Register("bll@example.com");
            Assert.True(new Login().LogIn(email, Password).Success);
            var sub = new EvsaRix.BLL.Subscriptions.Subscription();
            var start = DateTime.UtcNow.AddDays(-1);

            // An empty email fails, and so does an end date already in the past; both leave
            // session and server unsubscribed.
            Assert.False(sub.SubscribeUser("evsarix1", "", start, start.AddMonths(1), "GPA.1", "tok", "", "evsarix1", (int)Store.GOOGLE));
            Assert.False(sub.SubscribeUser("evsarix1", email, start.AddMonths(-2), start.AddMonths(-1), "GPA.1", "tok", "", "evsarix1", (int)Store.GOOGLE));
            Assert.False(User.IsSubscribed);
            Assert.False(ServerLogin(email).IsSubscribed);

            // Other stores take the id and end date the server returns.
            Assert.True(sub.SubscribeUser("evsarix1", email, start, start.AddMonths(1), "GPA.2", "tok", "", "evsarix1", (int)Store.APPBILLING));
            Assert.True(SessionHandler.SubscriptionSessionHelper.IsSubscribed());
            // The purchase id kept in the session must be the subscription id the server reports,
            // not the "GPA.2" passed in.
            Assert.Equal(ServerLogin(email).SubscriptionID, SessionHandler.SubscriptionSessionHelper.GetPurchaseID());
        }

        /// <summary>The session's subscription states as SubscriptionSessionHelper sets and reads them.</summary>
        [Theory]
        [InlineData("subscribed", "sub-1", 10, true, false, false, true)]
        [InlineData("subscribed", "sub-1", -10, false, false, false, true)]
        [InlineData("subscribed", "", 10, false, false, false, false)]
        [InlineData("expired", "sub-1", -10, false, true, false, false)]
        [InlineData("expired", "sub-1", 10, false, false, false, false)]
        [InlineData("never", "sub-1", -10, false, false, true, false)]
        [InlineData("migration", "sub-1", 10, false, false, false, false)]
        public void SessionHelperStates(string state, string id, int endDays, bool subscribed, bool expired, bool isNew, bool migrated)
        {
            // Every case first sets a subscribed state with the given id and end date; the switch
            // then overrides it. An empty id with a future end is not subscribed, an expired state
            // reports expired only with a past end date, and any state but subscribed clears the
            // purchase id.
            SessionHandler.SubscriptionSessionHelper.IsSubscribed(id, DateTime.UtcNow.AddDays(endDays));
            switch (state)
            {
                case "expired": SessionHandler.SubscriptionSessionHelper.HasExpired(); break;
                case "never": SessionHandler.SubscriptionSessionHelper.NeverSubribed(); break;
                case "migration": SessionHandler.SubscriptionSessionHelper.RequiresMigration(); break;
            }

            Assert.Equal(subscribed, SessionHandler.SubscriptionSessionHelper.IsSubscribed());
            Assert.Equal(expired, SessionHandler.SubscriptionSessionHelper.IsExpired());
            Assert.Equal(isNew, SessionHandler.SubscriptionSessionHelper.IsNew());
            Assert.Equal(migrated, SessionHandler.SubscriptionSessionHelper.IsMigrated());
            Assert.Equal(state == "subscribed" ? id : "", SessionHandler.SubscriptionSessionHelper.GetPurchaseID());
            Assert.False(SessionHandler.SubscriptionSessionHelper.SpecialIsActive());
        }

        [Theory]
        [InlineData(true, 10, true)]
        [InlineData(true, -10, false)]
        [InlineData(false, 10, false)]
        public void SpecialIsActiveNeedsSpecialAndFutureEnd(bool special, int endDays, bool active)
        {
            // SpecialIsActive needs both IsSpecial and a future EndDate; setting EndDate to null
            // afterwards must make it false even for a special user.
            User.IsSpecial = special;
            User.EndDate = DateTime.UtcNow.AddDays(endDays);
            Assert.Equal(active, SessionHandler.SubscriptionSessionHelper.SpecialIsActive());
            User.EndDate = null;
            Assert.False(SessionHandler.SubscriptionSessionHelper.SpecialIsActive());
        }
    }
}
