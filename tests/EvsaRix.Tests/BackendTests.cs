/*
 * These tests drive the app's account, songbook, song and upload classes against a backend started
 * in-process on loopback, then check the results through the session, the backend's replies or
 * blob storage. The base constructor stops the backend and resets the phone, so each test starts
 * signed out on a freshly seeded backend, with no accounts left from earlier tests. Accounts are
 * made with RegisterAdult and the shared password. Changes that arrive in the background, such as
 * song processing and notification polling, are awaited by polling loops with deadlines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Account;
using EvsaRix.BLL.SongLibrary;
using EvsaRix.Models.Session;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using NAudio.Midi;
using ObsaVia.DTO.SongLibrary;
using Xunit;
using static EvsaRix.App.Enigne.Manager;

namespace EvsaRix.Tests
{
    /// <summary>
    /// Server messages through the BLL classes the pages call, with the app's engine, against the
    /// backend stand-in on loopback.
    /// </summary>
    public class BackendTests : PhoneTest
    {
        const string Password = "Secret123!";

        public BackendTests(PhoneFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Gives the date exactly yearsAgo years before today as month name, day and four-digit
        /// year in US English, so the derived age equals yearsAgo; the age-gate test checks exactly
        /// that.
        /// </summary>
        static string Dob(int yearsAgo) =>
            DateTime.Today.AddYears(-yearsAgo).ToString("MMMM d, yyyy", CultureInfo.GetCultureInfo("en-US"));

        /// <summary>Registers an adult who accepted the terms, as the registration page does.</summary>
        static EvsaRix.Models.Account.RegisterViewModel RegisterAdult(string email)
        {
            // The terms flag is set in the session before registering; the login test later
            // expects TermsAccepted to come back true.
            SessionHandler.Use<SessionUser>().TermsAccepted = true;
            return new Register().RegisterNewUser(email, Password, null, "Ada", "Lovelace", Dob(30), 0, false, true);
        }

        [Fact]
        public void RegisterAdultThenLogInFillsSession()
        {
            Assert.True(RegisterAdult("ada@example.org").Success);
            // Clearing the session makes the values checked below come from the login alone, not
            // from what registration left behind.
            SessionHandler.ClearAll();

            var login = new Login().LogIn("ada@example.org", Password);

            Assert.True(login.Success);
            var user = SessionHandler.Use<SessionUser>();
            Assert.False(string.IsNullOrEmpty(user.UserId));
            Assert.Equal(login.UserId, user.UserId);
            Assert.Equal(("Ada", "Lovelace"), (user.FirstName, user.LastName));
            Assert.True(user.TermsAccepted);
            Assert.True(user.Adult);
        }

        [Fact]
        public void LogInWithWrongPasswordFails()
        {
            RegisterAdult("ada@example.org");

            Assert.False(new Login().LogIn("ada@example.org", "wrong-password").Success);
        }

        [Fact]
        public void RegisterSameEmailTwiceIsRefused()
        {
            Assert.True(RegisterAdult("ada@example.org").Success);

            // The address differs only in letter case, yet the test expects a refusal, so the
            // duplicate check must ignore case.
            var again = RegisterAdult("ADA@example.org");

            Assert.False(again.Success);
            Assert.Contains("Email already in use", again.ErrorMessage);
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(30, false)]
        public void AgeGateTellsMinorFromAdult(int yearsAgo, bool minor)
        {
            // Dob(10) must be reported as a minor aged 10, and Dob(30) as an adult aged 30.
            var gate = new KwsApiManager().IsMinor(Dob(yearsAgo));

            Assert.True(gate.Success);
            Assert.Equal(minor, gate.isMinor);
            Assert.Equal(yearsAgo, gate.age);
        }

        [Fact]
        public void DefaultSongbooksAndSongsWithoutLogin()
        {
            // No one is logged in. A freshly started backend holds exactly one seeded default
            // songbook.
            var books = new EvsaRix.BLL.Songbooks.Songbooks().Index(true).Songbooks;

            var book = Assert.Single(books);
            Assert.True(book.IsDefault);
            var songs = new SongBook().GetSongBookSongs(book.SongbookID.ToString()).SongList;
            // Sorting the names keeps the comparison independent of the order the server returns
            // the songs in.
            Assert.Equal(new[] { "Evening Hymn", "Morning Round" }, songs.Select(s => s.SongLibraryName).OrderBy(n => n));
            Assert.All(songs, s => Assert.Equal(SongState.DefaultOrCompleted, s.State));
        }

        [Fact]
        public void SongInfoIsMidiWithThePartsAsTracks()
        {
            var book = new EvsaRix.BLL.Songbooks.Songbooks().Index(true).Songbooks.Single();
            var hymn = new SongBook().GetSongBookSongs(book.SongbookID.ToString()).SongList.Single(s => s.SongLibraryName == "Evening Hymn");

            var info = new SongList().GetSongDownloadInfo(hymn.SongLibraryID.ToString(), hymn.SongLibraryName);

            // FileString holds the song as Base64 MIDI. The false argument turns off NAudio's
            // strict checking.
            var midi = new MidiFile(new MemoryStream(Convert.FromBase64String(info.FileString)), false);
            // Collects the track-name meta events track by track, so the assertion below checks
            // both the part names and their order.
            var names = Enumerable.Range(0, midi.Tracks)
                .SelectMany(t => midi.Events[t].OfType<TextEvent>().Where(e => e.MetaEventType == MetaEventType.SequenceTrackName))
                .Select(e => e.Text);
            Assert.Equal(new[] { "Soprano", "Alto", "Tenor", "Bass" }, names);
            Assert.Contains(midi.Events.SelectMany(t => t), e => e is NoteOnEvent);
        }

        [Fact]
        public void PdfUploadLandsInBlobStorageAndSongGoesProcessingThenFailed()
        {
            RegisterAdult("ada@example.org");
            Assert.True(new Login().LogIn("ada@example.org", Password).Success);
            // A minimal PDF held in memory, so the blob's bytes can be compared with it exactly.
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");

            new PDFUpload().Upload_Blob(Convert.ToBase64String(pdf), "Scanned Anthem", 90, "-1");

            var container = CloudStorageAccount.Parse(Environment.GetEnvironmentVariable("EVSARIX_BLOB"))
                .CreateCloudBlobClient().GetContainerReference("songs");
            // Downloads every block blob in the container and passes if any one of them is
            // byte-for-byte the uploaded PDF.
            Assert.Contains(container.ListBlobs().OfType<CloudBlockBlob>(), b =>
            {
                var stream = new MemoryStream();
                b.DownloadToStream(stream);
                return stream.ToArray().SequenceEqual(pdf);
            });
            Assert.Equal(SongState.Proccessing, StateOf("Scanned Anthem"));
            // Polls every 200 ms for up to 15 s until the song leaves the processing state, then
            // expects it to have failed.
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (StateOf("Scanned Anthem") == SongState.Proccessing && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
            }
            Assert.Equal(SongState.Failed, StateOf("Scanned Anthem"));
        }

        /// <summary>
        /// Single throws if no song, or more than one song, has the name.
        /// </summary>
        static SongState StateOf(string name) =>
            new SongList().GetSongList().SongList.Single(s => s.SongLibraryName == name).State;

        [Fact]
        public void StoredLoginRestoresSessionOnlineAndOffline()
        {
            RegisterAdult("ada@example.org");
            var userId = new Login().LogIn("ada@example.org", Password).UserId;
            Assert.True(CommsManager.GetSessionSet());
            // The password is kept in secure storage, not in the cached login.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Scans every JSON file under local application data except SecureStorage.json and
            // fails if any of them holds the password text.
            Assert.DoesNotContain(Directory.GetFiles(appData, "*.json", SearchOption.AllDirectories),
                f => Path.GetFileName(f) != "SecureStorage.json" && File.ReadAllText(f).Contains(Password));

            SessionHandler.ClearAll();
            Assert.True(new Login().CheckLocalLogin().Success);
            Assert.Equal(userId, SessionHandler.Use<SessionUser>().UserId);

            // With the backend stopped, CheckLocalLogin must still succeed from the cached login.
            // The next test's base constructor restarts the backend.
            Fixture.StopBackend();
            SessionHandler.ClearAll();
            var offline = new Login().CheckLocalLogin();
            Assert.True(offline.Success);
            Assert.Equal(userId, SessionHandler.Use<SessionUser>().UserId);
            Assert.Equal("ada@example.org", SessionHandler.Use<SessionUser>().Email);
        }

        [Fact]
        public void NotificationPollCountsUnreadNotifications()
        {
            RegisterAdult("ada@example.org");
            RegisterAdult("bob@example.org");
            // Both accounts exist, but only the member is logged in, so any notification counted
            // comes from the share made below.
            Assert.True(new Login().LogIn("bob@example.org", Password).Success);

            ShareSongbook("ada@example.org", "Choir", "bob@example.org");

            // The engine polls every 10 s.
            var deadline = DateTime.UtcNow.AddSeconds(25);
            // Waits until the count is exactly 1 and a notification names the songbook. The 25 s
            // deadline spans more than two 10 s polls.
            while ((CommsManager.NotificationCount != 1 || !CommsManager.notificationsList.Any(n => n.Message.Contains("Choir"))) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
            }
            // Exactly one notification is expected, so a duplicate would fail here.
            var note = Assert.Single(CommsManager.notificationsList);
            Assert.Contains("Choir", note.Message);
            Assert.Equal(1, CommsManager.NotificationCount);
        }

        /// <summary>The web portal's part: a songbook of the owner shared with a member.</summary>
        void ShareSongbook(string owner, string name, string member)
        {
            using var http = new System.Net.Http.HttpClient();
            var body = Newtonsoft.Json.JsonConvert.SerializeObject(new { Key = "local-admin-key", OwnerEmail = owner, Name = name, ShareWith = new[] { member } });
            // Blocks on Result to call the admin endpoint, authenticated by the key in the JSON
            // body.
            var reply = http.PostAsync(Fixture.ApiUrl + "/admin/songbook", new System.Net.Http.StringContent(body, Encoding.UTF8, "application/json")).Result;
            Assert.True(reply.IsSuccessStatusCode);
        }
    }
}
