/*
 * Drives the app end to end through the base class's Phone, Tap and Screen helpers, and talks to
 * the backend over HTTP to set up subscribers and check what was stored. Scores are built as
 * MusicXML strings by Score and SplitBeats. They reach the app in two ways: through the upload
 * screens, where the file picker is answered with the "pick" command (UploadFile), or straight
 * through the app's XmlToMidi (AddScore). Each test then walks the screens, asserting page headers
 * such as "=== SongListPage ===" and labels. It cross-checks the server through SongList, SongInfo
 * and the blob containers in the storage account named by EVSARIX_BLOB.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using EvsaRix.App.Enigne;
using EvsaRix.BLL.SongLibrary;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using NAudio.Midi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaVia.DTO.SongLibrary;
using Xunit;

namespace EvsaRix.Tests
{
    /// <summary>
    /// Adding a song (upload, photos) and creating its vocal part, on the phone with the backend
    /// stand-in and Azurite. Users are subscribed through the backend's admin call.
    /// </summary>
    public class AddSongTests : PhoneTest
    {
        /// <summary>
        /// Every registered user gets this password, and Token signs in with it, so Subscriber and
        /// Token must use the same value.
        /// </summary>
        const string Password = "Secret1!";
        /// <summary>
        /// One client is shared by all tests; every call below blocks on it synchronously.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Created once, when the class is first used, as a new uniquely named folder under the
        /// temp directory; SaveFile writes every test file here.
        /// </summary>
        static readonly string Files = Directory.CreateTempSubdirectory("evsarix-addsong").FullName;

        // Single-staff parts, measures split by spaces, one note a beat; "G+B" is a two-note chord.
        static readonly string Duet = Score("CDEF GABG", "EFGA BCDE");
        /// <summary>
        /// The first voice's second measure splits into the beats G+B, A+C, G+B and G+B, so staff 1
        /// holds a two-part harmony in that measure while staff 2 stays a single line.
        /// </summary>
        static readonly string HarmonyDuet = Score("CDEF G+BA+CG+BG+B", "EFGA BCDE");
        /// <summary>
        /// One part only, so the song has one staff with one voice.
        /// </summary>
        static readonly string Solo = Score("CDEF GABG");

        // A voice part and a two-staff piano part (right hand chords, left hand bass).
        static readonly string WithPiano = Score("CDEF GABG").Replace("</part-list>", "<score-part id=\"P9\"><part-name>Piano</part-name></score-part></part-list>")
            .Replace("</score-partwise>", "<part id=\"P9\"><measure number=\"1\"><attributes><divisions>1</divisions><staves>2</staves><clef number=\"1\"><sign>G</sign><line>2</line></clef><clef number=\"2\"><sign>F</sign><line>4</line></clef></attributes>"
                + "<note default-x=\"20\"><pitch><step>E</step><octave>4</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type><staff>1</staff></note><backup><duration>4</duration></backup>"
                + "<note default-x=\"20\"><pitch><step>C</step><octave>3</octave></pitch><duration>4</duration><voice>5</voice><type>whole</type><staff>2</staff></note></measure>"
                + "<measure number=\"2\"><note default-x=\"20\"><pitch><step>D</step><octave>4</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type><staff>1</staff></note><backup><duration>4</duration></backup>"
                + "<note default-x=\"20\"><pitch><step>G</step><octave>2</octave></pitch><duration>4</duration><voice>5</voice><type>whole</type><staff>2</staff></note></measure></part></score-partwise>");

        /// <summary>
        /// The fixture goes to the base class, which supplies Fixture, Phone and the screen helpers
        /// used below.
        /// </summary>
        public AddSongTests(PhoneFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Each argument becomes one part, with ids P1, P2 and so on and the name "Voice n". Every
        /// note is a quarter in octave 4, and with divisions 1 a duration of 1 is one beat.
        /// Score("CDEF GABG") gives one part with two measures of four notes each.
        /// </summary>
        static string Score(params string[] parts)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<score-partwise version=\"3.1\"><part-list>");
            // The loops count from 1 because the part ids and names use 1-based numbers.
            for (int p = 1; p <= parts.Length; p++)
            {
                xml.Append($"<score-part id=\"P{p}\"><part-name>Voice {p}</part-name></score-part>");
            }
            xml.Append("</part-list>");
            for (int p = 1; p <= parts.Length; p++)
            {
                xml.Append($"<part id=\"P{p}\">");
                // Measures are split on single spaces; two spaces in a row would give an empty
                // measure with no notes.
                var measures = parts[p - 1].Split(' ');
                for (int m = 0; m < measures.Length; m++)
                {
                    xml.Append($"<measure number=\"{m + 1}\">");
                    // Divisions, 4/4 time and the treble clef are written only into the first
                    // measure and carry on for the rest of the part.
                    if (m == 0)
                    {
                        xml.Append("<attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>");
                    }
                    var tokens = SplitBeats(measures[m]);
                    for (int b = 0; b < tokens.Count; b++)
                    {
                        var notes = tokens[b].Split('+');
                        for (int n = 0; n < notes.Length; n++)
                        {
                            // Each beat sits 40 units to the right of the one before it: beat 0 at
                            // x 20, beat 1 at x 60. In "G+B" on beat 1, G and B both get x 60, and
                            // B is marked <chord/> so it sounds with G instead of taking the next
                            // beat.
                            xml.Append($"<note default-x=\"{20 + 40 * b}\">{(n > 0 ? "<chord/>" : "")}<pitch><step>{notes[n]}</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>");
                        }
                    }
                    xml.Append("</measure>");
                }
                xml.Append("</part>");
            }
            // The closing tag ends with a newline and nothing is written after it.
            return xml.Append("</score-partwise>\n").ToString();
        }

        // "CDG+BA" is C, D, G+B, A: a letter joined by '+' to the next one sounds with it.
        static List<string> SplitBeats(string measure)
        {
            var beats = new List<string>();
            for (int i = 0; i < measure.Length; i++)
            {
                if (measure[i] == '+')
                {
                    // A '+' joins the next letter to the beat before it, and ++i skips that
                    // letter. A '+' therefore has to sit between two letters: at the start, beats
                    // is still empty and the index -1 throws; at the end, the read runs past the
                    // string and throws.
                    beats[beats.Count - 1] += "+" + measure[++i];
                }
                else
                {
                    beats.Add(measure[i].ToString());
                }
            }
            return beats;
        }

        /// <summary>
        /// Any file of the same name is overwritten; the full path is returned so that it can be
        /// handed to the picker.
        /// </summary>
        static string SaveFile(string name, string text)
        {
            var path = Path.Combine(Files, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The body is sent as JSON, and a bearer header is added only when a token is given.
        /// </summary>
        string Post(string path, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Fixture.ApiUrl + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // The response body is returned whatever the status code, so callers assert on what
            // the body contains.
            return Http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Signs in with the password grant, sent form-encoded to /Token.
        /// </summary>
        string Token(string email)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = email, ["password"] = Password });
            // If the sign-in fails there is no access_token, so the indexer gives null and
            // ToString throws.
            return JObject.Parse(Http.PostAsync(Fixture.ApiUrl + "/Token", form).Result.Content.ReadAsStringAsync().Result)["access_token"].ToString();
        }

        /// <summary>A registered user with a special subscription from the backend's admin call.</summary>
        string Subscriber(string email, bool director = false)
        {
            // The register response is not checked, so an email that is already registered still
            // goes on to the subscription call, whose success is asserted.
            Post("/api/Account/Register", new { Email = email, Password, FirstName = "Ann", LastName = "Lee", DateOfBirth = "1990-01-01", TermsAgreed = true });
            // The admin key travels in the request body, and IsDirector decides whether the
            // subscription is a director's.
            Assert.Contains("\"SubscriptionSuccess\":true",
                Post("/api/Subscription/CreateSpecialSubscription", new { HHApiKey = "local-admin-key", Email = email, EndDate = "2030-01-01", IsDirector = director }));
            return email;
        }

        /// <summary>The user's songs as the backend lists them.</summary>
        JArray Songs(string email) => (JArray)JObject.Parse(Post("/api/SongLibrary/SongList", new { Email = email }, Token(email)))["SongList"];

        /// <summary>
        /// Single throws unless the user has exactly one song; the numeric State is read as an int
        /// and then cast to SongState.
        /// </summary>
        SongState OnlySongState(string email) => (SongState)(int)Songs(email).Single()["State"];

        /// <summary>
        /// Picks the nth number that the base class's Numbers gives for Entry views; the type
        /// commands use it as their target.
        /// </summary>
        int Entry(int nth) => Numbers("Entry")[nth];

        /// <summary>
        /// The invariant culture keeps the argument as "0.3", even where the current culture would
        /// write "0,3".
        /// </summary>
        void Wait(double seconds) => Phone.Run("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>Waits up to the time given for the screen to hold the text; returns the screen.</summary>
        string WaitFor(string text, double seconds = 10)
        {
            // Polls every 0.3 s, so the default of 10 s allows about 33 polls. When time runs out
            // it returns the last screen without failing, and the caller's assert reports what was
            // shown.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text) && DateTime.UtcNow < end)
            {
                Wait(0.3);
            }
            return Screen;
        }

        /// <summary>Signs in through the login page and opens the songbook named (none: stays on the songbooks).</summary>
        string SignInTo(string email, string songbook = "My Songbook")
        {
            // Entry 0 takes the email and Entry 1 the password.
            Tap("LOG IN");
            Phone.Run($"type {Entry(0)} {email}");
            Phone.Run($"type {Entry(1)} {Password}");
            var screen = Tap("Log In");
            Assert.StartsWith("=== SongBookPage ===", screen);
            // A null songbook leaves the test on the songbooks list, which tests that go on to
            // AddScore need.
            return songbook == null ? screen : Tap(songbook);
        }

        /// <summary>From a songbook: Add Song, the file route, name, tempo, then the file picker.</summary>
        string UploadFile(string name, string path, string tempo = null)
        {
            Tap("Add Song");
            // Tapping the MusicXML icon picks the file route; the assert stops the test at once if
            // another page opened instead.
            Assert.StartsWith("=== UploadSetupPage ===", Tap("hh_add_song_xml"));
            Phone.Run($"type {Entry(0)} {name}");
            Assert.StartsWith("=== UploadSetupBPMPage ===", Tap("Continue"));
            // A null tempo leaves the tempo page at whatever value it shows.
            if (tempo != null)
            {
                Phone.Run($"type {Entry(0)} {tempo}");
            }
            Assert.StartsWith("=== UploadFromStoragePage ===", Tap("Save tempo"));
            // The "Upload" button is found by its quoted label, and tapping it starts a pick.
            Phone.Run("tap " + Phone.Find("\"Upload\""));
            // The pick is answered with the saved file, and the screen after that is returned.
            Phone.Run("pick " + path);
            return Screen;
        }

        /// <summary>From the songbooks: uploads the score as the app's own BLL does, then opens the songbook.</summary>
        string AddScore(string name, string xml, string songbookId = "-1", string songbook = "My Songbook")
        {
            // Sends the score as base64 of its UTF-8 bytes, with the empty third argument and the
            // songbook id passed as given, and bypasses the upload screens.
            new XmlToMidi().SendXML(Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)), name, "", songbookId);
            // Opening the songbook afterwards lists the new song, and the label assert checks that
            // it is there.
            var screen = Tap(songbook);
            Assert.Contains($"Label \"{name}\"", screen);
            return screen;
        }

        static int BlobCount(string container)
        {
            // The connection string comes from the EVSARIX_BLOB variable. A container that does
            // not exist yet counts as 0, so a before-and-after difference works even for the first
            // upload. ListBlobs with no arguments lists only the top level, so blobs under a
            // virtual folder count as one item.
            var reference = CloudStorageAccount.Parse(Environment.GetEnvironmentVariable("EVSARIX_BLOB")).CreateCloudBlobClient().GetContainerReference(container);
            return reference.Exists() ? reference.ListBlobs().Count() : 0;
        }

        /// <summary>
        /// Sets the record delay to 120 on the app's shared CommsManager before a test enters the
        /// wizard or practice.
        /// </summary>
        static void Calibrated() => Manager.CommsManager.SetRecordDelay(120);

        [Fact]
        public void UploadMusicXmlAddsSongWaitingForVocalPart()
        {
            SignInTo(Subscriber("upload@example.com"));
            // A tempo of 90 is typed on the tempo page, and the picker gets duet.musicxml.
            var screen = UploadFile("Duet", SaveFile("duet.musicxml", Duet), tempo: "90");
            Assert.StartsWith("=== UploadFilePage ===", screen);
            // The file page shows the picked file's name in its entry.
            Assert.Contains("Entry \"duet.musicxml\"", screen);

            screen = Tap("Save Song");
            Assert.StartsWith("=== UploadProcessingPage ===", screen);
            Assert.Contains("We're converting the sheet music you added into audio", screen);

            screen = Tap("Go to Songbook");
            Assert.StartsWith("=== SongListPage ===", screen);
            Assert.Contains("Label \"Duet\"", screen);
            Assert.Contains("Success! Let's create your vocal part.", screen);
            // Right after upload the server holds the song in the QuestionsPending state.
            Assert.Equal(SongState.QuestionsPending, OnlySongState("upload@example.com"));
        }

        [Fact]
        public void WizardAsksStaffAndHarmonyQuestionsThenPracticeOffersMyPart()
        {
            // A null songbook keeps the test on the list, because AddScore opens My Songbook
            // itself.
            SignInTo(Subscriber("wizard@example.com"), null);
            Calibrated();
            AddScore("Harmony", HarmonyDuet);
            var screen = Tap("Let's create your vocal part");
            Assert.StartsWith("=== WizardWelcomePage ===", screen);
            Assert.Contains("Make sure your sheet music is in front of you", screen);

            screen = Tap("Create my part");
            Assert.StartsWith("=== NewWizardPage ===", screen);
            Assert.Contains("In your song, when there are 2 vocal staves, which staff are you on?", screen);
            Assert.Contains("\"Not applicable\"", screen);
            // Tapping Next with no choice made leaves the screen exactly as it was.
            Assert.Equal(screen, Tap("Next"));

            Tap("1 (top)");
            screen = Tap("Next");
            Assert.Contains("When that staff has a single vocal part on it, do you sing that vocal part?", screen);
            Tap("Yes");
            screen = Tap("Next");
            Assert.Contains("When there is a 2-part harmony on that staff, which vocal part is yours?", screen);
            // The harmony question also refuses Next until a part is chosen.
            Assert.Equal(screen, Tap("Next"));
            Tap("\"2\"");
            Tap("Next");

            // Mapping finishes after the last Next, so the test polls until SelectPartPage
            // appears.
            screen = WaitFor("=== SelectPartPage ===");
            Assert.StartsWith("=== SelectPartPage ===", screen);
            Assert.Contains("Label \"My Part\"", screen);
            Assert.Equal(SongState.DefaultOrCompleted, OnlySongState("wizard@example.com"));
        }

        /// <summary>
        /// One staff with one voice skips the wizard and goes to PracticeHelp. Chords give that
        /// staff a harmony, so the wizard asks its questions and the song stays in
        /// QuestionsPending.
        /// </summary>
        [Theory]
        [InlineData(false, "=== PracticeHelp ===")]
        [InlineData(true, "=== NewWizardPage ===")]
        public void OnlyOneStaffWithOneVoiceIsAnsweredAutomatically(bool chords, string next)
        {
            SignInTo(Subscriber("solo@example.com"), null);
            Calibrated();
            // "C+ED+FE+GF+A" splits into C+E, D+F, E+G and F+A: four two-note chords in one
            // measure.
            AddScore("Solo", chords ? Score("C+ED+FE+GF+A") : Solo);
            Tap("Let's create your vocal part");
            Tap("Create my part");

            Assert.StartsWith(next, WaitFor(next));
            Assert.Equal(chords ? SongState.QuestionsPending : SongState.DefaultOrCompleted, OnlySongState("solo@example.com"));
        }

        [Fact]
        public void PianoOfAnUploadedScoreIsTheAccompanimentWithItsOwnVolumeAndMute()
        {
            SignInTo(Subscriber("piano@example.com"), null);
            Calibrated();
            AddScore("With Piano", WithPiano);
            Tap("Let's create your vocal part");
            Tap("Create my part");
            WaitFor("=== PracticeHelp ===");
            Assert.StartsWith("=== SongPage", Tap("Let's do this"));
            // The piano part of WithPiano becomes a mixer track named "Piano" that is marked as
            // accompaniment.
            Assert.Contains(Manager.SoundMixer.audioTracks, t => t.name == "Piano" && t.isAccompaniment);

            var popup = Tap("\"hh_midi.png\"");
            Assert.StartsWith("=== NonVocalVolumeControlPopup ===", popup);
            Assert.Contains("Label \"Accompaniment\"", popup);
            // Typing 50 into the first slider sets the accompaniment volume to 50.
            Phone.Run($"type {Numbers("Slider")[0]} 50");
            Assert.Equal(50f, Manager.SoundMixer.GetAccompanimentVolume());
            Tap("hh_mute_selected_part.png");
            Assert.Equal(0f, Manager.SoundMixer.GetAccompanimentVolume());
            // Unmuting gives 100, not the 50 set before muting.
            Tap("hh_mute_selected_part.png");
            Assert.Equal(100f, Manager.SoundMixer.GetAccompanimentVolume());
        }

        [Fact]
        public void TempoChangeOfOwnSongIsSavedToTheServer()
        {
            SignInTo(Subscriber("tempo@example.com"), null);
            Calibrated();
            AddScore("Solo", Solo);
            Tap("Let's create your vocal part");
            Tap("Create my part");
            WaitFor("=== PracticeHelp ===");
            Assert.StartsWith("=== SongPage", Tap("Let's do this"));

            Tap("hh_bpm.png");
            Tap("Change Tempo");
            Tap("[ ]");
            Phone.Run($"type {Entry(0)} 150");
            Assert.StartsWith("=== SongPage", Tap("Save Tempo"));

            // The tempo is checked in the MIDI the server returns for the song, not in the app.
            var song = Songs("tempo@example.com").Single();
            var info = JObject.Parse(Post("/api/SongLibrary/SongInfo", new { SongLibraryId = (string)song["SongLibraryID"], FileName = "Solo" }, Token("tempo@example.com")));
            var midi = new MidiFile(new MemoryStream(Convert.FromBase64String((string)info["FileString"])), false);
            // NAudio's TempoEvent.Tempo turns microseconds per quarter note into BPM. 150 BPM is
            // stored as 400000 µs, which reads back as 150; rounding absorbs any fraction left by
            // whole microseconds.
            Assert.Contains(midi.Events.SelectMany(track => track).OfType<TempoEvent>(), tempo => Math.Round(tempo.Tempo) == 150);
        }

        [Fact]
        public void OtherFileTypeShowsErrorAndTryAgainReturnsToUpload()
        {
            SignInTo(Subscriber("text@example.com"));
            // A .txt file gets through the picker, and only Save Song rejects it.
            UploadFile("Notes", SaveFile("notes.txt", "not music"));

            var screen = Tap("Save Song");
            Assert.StartsWith("=== UploadErrorPage ===", screen);
            Assert.Contains("Please make sure your file is a PDF or MusicXML file.", screen);
            Assert.StartsWith("=== UploadFromStoragePage ===", Tap("Try Again"));
            // The rejected upload leaves the user with no song on the server.
            Assert.Empty(Songs("text@example.com"));
        }

        [Fact]
        public void PdfUploadReachesBlobStorageAndSongFails()
        {
            SignInTo(Subscriber("pdf@example.com"));
            // The count is taken before the upload, so exactly one new blob is expected after Save
            // Song.
            int blobs = BlobCount("songs");
            UploadFile("Scanned", SaveFile("score.pdf", "%PDF-1.4\n1 0 obj<</Type/Catalog>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n"));

            Assert.StartsWith("=== UploadProcessingPage ===", Tap("Save Song"));
            Assert.Equal(blobs + 1, BlobCount("songs"));
            // Polls every 0.5 s for up to 10 s until the song has failed. OnlySongState throws if
            // the song is not listed yet.
            for (var end = DateTime.UtcNow.AddSeconds(10); OnlySongState("pdf@example.com") != SongState.Failed && DateTime.UtcNow < end;)
            {
                Wait(0.5);
            }
            Assert.Equal(SongState.Failed, OnlySongState("pdf@example.com"));

            Tap("Go to Songbook");
            // The failed song's message opens the universal popup that explains the failure.
            var screen = Tap("Eek! Your song isn't working.");
            Assert.StartsWith("=== UniversalPopup ===", screen);
            Assert.Contains("What happened?", screen);
        }

        [Fact]
        public void TakePhotosReviewRetakeDeleteAndSave()
        {
            var camera = SaveFile("page.jpg", "\u00ff\u00d8 photo of a page \u00ff\u00d9");
            // The camera reads the saved file's path from this variable; the finally block clears
            // it again even when an assert fails.
            Environment.SetEnvironmentVariable("EVSARIX_CAMERA", camera);
            try
            {
                SignInTo(Subscriber("photos@example.com"));
                int blobs = BlobCount("midiimages");
                Tap("Add Song");
                var screen = Tap("hh_add_song_photo");
                Assert.StartsWith("=== ScanTips ===", screen);
                Assert.Contains("Taking a Good Picture", screen);
                Assert.StartsWith("=== TakeSetupPage ===", Tap("Continue"));
                Phone.Run($"type {Entry(0)} Hymn");
                Assert.StartsWith("=== TakeSetupBPMPage ===", Tap("Continue"));

                // The first photo is taken as the page opens; the page measures each one 3 s later.
                Assert.StartsWith("=== TakeScanPage ===", Tap("Save tempo"));
                // Waiting 4 s outlasts the 3 s delay before the page measures the photo.
                Wait(4);
                Assert.Contains("Scan Page 2", Tap("hh_Add_song_take_photo"));
                Wait(4);
                Tap("Done");
                Assert.StartsWith("=== ScanAndPlayHelp ===", WaitFor("=== ScanAndPlayHelp ==="));
                Assert.Contains("Page 1 of 2", Tap("Review My Scan"));

                Tap("RETAKE PAGE");
                Phone.Run("tap " + Phone.Find("\"Retake\""));
                // Retaking keeps both pages, so the review still shows Page 1 of 2.
                Assert.Contains("Page 1 of 2", WaitFor("=== TakeReviewSelectionPage ==="));
                Tap("RETAKE PAGE");
                Assert.Contains("Are you certain you would like to delete this photo?", Tap("hh_Add_song_delete"));
                Phone.Run("tap " + Phone.Find("\"Delete\""));
                // After the delete only one page is left.
                Assert.Contains("Page 1 of 1", WaitFor("Page 1 of 1"));
                // The page left after deleting the first is still the second photo.
                Assert.Contains("/1.jpg\"", Tap("RETAKE PAGE"));
                Tap("hh_Add_song_confirm_tick");
                Assert.Contains("Page 1 of 1", WaitFor("=== TakeReviewSelectionPage ==="));

                screen = Tap("SAVE SONG");
                Assert.StartsWith("=== TakeProcessingPage ===", screen);
                Assert.Contains("You'll receive a notification when it's ready.", screen);
                // The count taken before the flow must have grown by exactly 3 once Save Song has
                // run.
                Assert.Equal(blobs + 3, BlobCount("midiimages"));
                Assert.Contains("Label \"Hymn\"", Tap("Go to Songbook"));
                // The song is stored under the name typed on the setup page.
                Assert.Equal("Hymn", Songs("photos@example.com").Single()["SongLibraryName"].ToString());
            }
            finally
            {
                Environment.SetEnvironmentVariable("EVSARIX_CAMERA", null);
            }
        }

        [Fact]
        public void FailedMappingPopupDeletesTheSong()
        {
            var email = Subscriber("director@example.com", director: true);
            // The admin route takes its key in the body. GetValue ignores case, so the id is found
            // whether the reply spells it SongbookID or SongbookId.
            var book = JObject.Parse(Post("/admin/songbook", new { Key = "local-admin-key", OwnerEmail = email, Name = "Choir" })).GetValue("SongbookID", StringComparison.OrdinalIgnoreCase).ToString();
            SignInTo(email, null);
            // The score goes into the director's new songbook, and that book is opened by name.
            AddScore("Duet", Duet, book, "Choir");
            Tap("Let's create your vocal part");
            Assert.Contains("Note: As a Director, your vocal part is your own.", Screen);
            Tap("Create my part");
            // For a two-staff duet, answering "Not applicable" to the staff question ends in the
            // failed mapping popup.
            Tap("Not applicable");
            Tap("Next");

            var screen = WaitFor("=== FailedPartMappingPopup ===");
            Assert.StartsWith("=== FailedPartMappingPopup ===", screen);
            Assert.Contains("We had trouble creating your vocal part.", screen);
            Tap("Delete Song");
            Assert.StartsWith("=== SongBookPage ===", WaitFor("=== SongBookPage ==="));
            // Delete Song removes the song on the server as well as on the screen.
            Assert.Empty(Songs(email));
        }

        [Fact]
        public void TempoTipsOpenAndCloseAndSongBpmLinkOpensSite()
        {
            SignInTo(Subscriber("tempo@example.com"));
            Tap("Add Song");
            Tap("hh_add_song_xml");
            Tap("Continue");

            // The question mark on the tempo page opens the tempo tips popup, and its exit icon
            // returns to the tempo page.
            var screen = Tap("hh_question_mark");
            Assert.StartsWith("=== TempoTips ===", screen);
            Assert.Contains("Tempo 101", screen);
            Assert.Contains("To change the tempo, tap the metronome icon in the bottom control bar of the practice screen.", screen);
            Assert.StartsWith("=== UploadSetupBPMPage ===", Tap("hh_popup_exit"));

            var output = new StringWriter();
            var old = Console.Out;
            // The link is opened by the Browser or Launcher stub, which prints "open <url>".
            // Console output is captured in a synchronized writer, so writes from other threads
            // are safe, and the old writer comes back in finally.
            Console.SetOut(TextWriter.Synchronized(output));
            try { Tap("Still not sure? Try SongBPM.com"); }
            finally { Console.SetOut(old); }
            Assert.Contains("https://songbpm.com/", output.ToString());
        }

        [Theory]
        [InlineData("", "=== UploadSetupPage ===")]
        [InlineData("!!!", "=== UploadSetupPage ===")]
        [InlineData("Duet", "=== UploadSetupBPMPage ===")]
        public void SongNameMustKeepSomeLetters(string name, string next)
        {
            SignInTo(Subscriber("name@example.com"));
            Tap("Add Song");
            Tap("hh_add_song_xml");
            Phone.Run($"type {Entry(0)} {name}");
            var screen = Tap("Continue");

            // An empty name or one with no letters keeps the user on the setup page with a warning
            // icon; "Duet" moves on to the tempo page.
            Assert.StartsWith(next, screen);
            if (next == "=== UploadSetupPage ===")
            {
                Assert.Contains("hh_warning.png", screen);
            }
        }

        [Theory]
        [InlineData("40", "40")]
        [InlineData("220", "220")]
        [InlineData("39", "125")]
        [InlineData("221", "125")]
        [InlineData("fast", "125")]
        [InlineData("", "125")]
        public void TempoOutsideFortyToTwoTwentyFallsBackTo125(string typed, string kept)
        {
            // Cases: 40 and 220 are the edges and are kept. 39, 221, text and an empty entry all
            // show 125 in both the entry and the slider.
            SignInTo(Subscriber("bpm@example.com"));
            Tap("Add Song");
            Tap("hh_add_song_xml");
            Tap("Continue");
            Phone.Run($"type {Entry(0)} {typed}");

            Assert.Contains($"Entry \"{kept}\"", Screen);
            Assert.Contains($"Slider \"{kept}\"", Screen);
        }

        [Fact]
        public void ServerTurnsMusicXmlIntoQuestionsAndAnswersIntoMidiWithMyPart()
        {
            var email = Subscriber("server@example.com");
            var token = Token(email);
            // The XML goes straight to the API with a token, bypassing the app, and SongbookID
            // "-1" is passed as given.
            Post("/api/SongLibrary/SendXmlToApi", new { XmlString = Convert.ToBase64String(Encoding.UTF8.GetBytes(HarmonyDuet)), Email = email, SongName = "Harmony", SongbookID = "-1" }, token);
            var song = Songs(email).Single();
            Assert.Equal(SongState.QuestionsPending, (SongState)(int)song["State"]);
            var id = song["SongLibraryID"].ToString();
            // Conversion also leaves a notification that names the song.
            Assert.Contains(JObject.Parse(Post("/api/Notification/GetNotifications", new { Email = email }, token))["All"],
                n => n["Message"].ToString().Contains("\"Harmony\" is ready. Let's create your vocal part."));

            var questions = JObject.Parse(Post("/api/SongLibrary/AutoMapQuestions", new { LibraryId = id, Email = email }, token))["Questions"];
            // The questions are reduced to harmony numbers per staff. "[[[1,2],[1]]]" means one
            // question with two staves: staff 1 has harmonies 1 and 2, matching HarmonyDuet's
            // chords, and staff 2 has only harmony 1.
            Assert.Equal("[[[1,2],[1]]]", JsonConvert.SerializeObject(questions.Select(q => q["Staves"].Select(s => s["Harmonies"].Select(h => (int)h)))));

            // An empty answer list is refused with XmlSuccess false.
            var noAnswers = Post("/api/SongLibrary/AutoMapAnswers", new { LibraryId = id, Email = email, Answers = new { Answers = new object[0] } }, token);
            Assert.False((bool)JObject.Parse(noAnswers)["XmlSuccess"]);
            // The answer picks staff 1 of 2 and gives each of its two harmony parts a choice.
            var answers = new { Answers = new[] { new { StaffChoice = 1, StaffCount = 2, Harmonies = new[] { new { Part = 1, Choice = 1 }, new { Part = 2, Choice = 2 } } } } };
            Assert.True((bool)JObject.Parse(Post("/api/SongLibrary/AutoMapAnswers", new { LibraryId = id, Email = email, Answers = answers }, token))["XmlSuccess"]);

            var midi = Convert.FromBase64String(JObject.Parse(Post("/api/SongLibrary/SongInfo", new { SongLibraryId = id, FileName = "Harmony" }))["FileString"].ToString());
            var file = new MidiFile(new MemoryStream(midi), false);
            // Collects the sequence and track name texts from every track; the answered mapping
            // must have added a track named "My Part".
            var names = Enumerable.Range(0, file.Tracks).SelectMany(t => file.Events[t].OfType<TextEvent>().Where(e => e.MetaEventType == MetaEventType.SequenceTrackName).Select(e => e.Text)).ToList();
            Assert.Contains("My Part", names);
            Assert.Equal(SongState.DefaultOrCompleted, OnlySongState(email));
        }
    }
}
