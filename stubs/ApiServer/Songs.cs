// Backend stand-in: the song library and songbooks of the app's backend. Songs are MusicXML; the
// vocal-part questions, the answers and tempo changes go through the project's own
// SheetMusicHandler (EvsaRix.Sheetmusic), and the MIDI the app downloads is rebuilt by MusicXmlToMidi before the
// reply. Uploaded PDFs and photos are read from blob storage (Azurite) and kept, but recognising
// printed music is not something this stand-in can do, so those songs end as Failed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using EvsaRix.Sheetmusic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Newtonsoft.Json;
using ObsaVia.DTO.AutoMap;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Songbook;
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.ApiServer
{
    public static class Songs
    {
        public static void Register(WebApplication app, string songsDir, Store store)
        {
            Seed(songsDir, store);

            Api.On<SongbooksIndexRequest>((r, c) => new SongbooksIndexResponse
            {
                Songbooks = c.Store.Songbooks.Where(b => b.IsDefault == r.IsDefault && (b.IsDefault || b.CreatedById == c.User?.Id)).Select(ToDto).ToList()
            });

            Api.On<SongBookRequest>((r, c) => new SongBookResponse
            {
                SongBooks = c.User == null ? new List<MySongbookDTO>() : MySongbooks(c.Store, c.User)
            });

            Api.On<SongBookSongsRequest>((r, c) =>
            {
                var user = c.User ?? c.Store.UserByLogin(r.Email);
                var book = c.Store.SongbookById(r.SongBookId);
                if (book == null || !CanOpen(book, user)) return Api.Fail(new SongBookSongsResponse { SongList = new List<SongLibraryDTO>() }, "Songbook not found");
                return new SongBookSongsResponse
                {
                    SongList = Visible(c.Store, book, user).Select(s => ToDto(s, book.Name)).ToList()
                };
            });

            Api.On<SongBookByIDRequest>((r, c) =>
            {
                if (r.SongBookId == "-1") return new SongBookByIDResponse();
                var book = c.Store.SongbookById(r.SongBookId);
                if (book == null || !(book.IsDefault || book.CreatedById == c.User.Id || book.Members.ContainsKey(c.User.Id)))
                    return Api.Fail(new SongBookByIDResponse(), "Songbook not found");
                return new SongBookByIDResponse { Songbook = ToDto(book) };
            });

            Api.On<RemoveSongBookRequest>((r, c) =>
            {
                var book = c.Store.SongbookById(r.SongBookId);
                if (book == null || !book.Members.Remove(c.User.Id)) return Api.Fail(new RemoveSongBookResponse(), "You are not a member of this songbook");
                return new RemoveSongBookResponse();
            });

            Api.On<AcceptDeclineSongBookRequest>((r, c) =>
            {
                var user = c.Store.UserById(r.UserId) ?? c.User;
                var book = c.Store.Songbooks.FirstOrDefault(b => b.Id == r.SongBookId);
                if (book == null || !book.Members.ContainsKey(user.Id)) return Api.Fail(new AcceptDeclineSongBookResponse(), "No invitation to this songbook");
                if (r.IsAccepted) book.Members[user.Id] = true; else book.Members.Remove(user.Id);
                return new AcceptDeclineSongBookResponse { SongBooks = MySongbooks(c.Store, user) };
            });

            Api.On<SongListRequest>((r, c) => new SongListResponse
            {
                SongList = c.Store.Songs.Where(s => s.OwnerId == c.User.Id).Select(s => ToDto(s, null)).ToList()
            });

            Api.On<StandardListRequest>((r, c) => new StandardListResponse
            {
                SongList = c.Store.Songs.Where(s => s.IsDefault).Select(s => ToDto(s, null)).ToList()
            });

            Api.On<SongInfoRequest>((r, c) =>
            {
                var song = c.Store.SongById(r.SongLibraryId);
                if (song?.Midi == null) return Api.Fail(new SongInfoResponse(), song == null ? "Song not found" : "The song is not ready");
                return new SongInfoResponse { FileString = Convert.ToBase64String(song.Midi) };
            });

            Api.On<XMLInfoRequest>((r, c) =>
            {
                var song = Owned(c, r.LibraryId);
                if (song?.Xml == null && song?.OriginalXml == null) return Api.Fail(new XMLInfoResponse(), "Song not found");
                return new XMLInfoResponse { FileString = Convert.ToBase64String(Encoding.UTF8.GetBytes(song.Xml ?? song.OriginalXml)) };
            });

            Api.On<DeleteSongRequest>((r, c) =>
            {
                var song = Owned(c, r.SongLibraryId.ToString());
                if (song == null) return Api.Fail(new DeleteSongReponse { ErrorList = new List<string> { "Song not found" } }, "Song not found");
                c.Store.Songs.Remove(song);
                c.Store.Songbooks.ForEach(b => b.SongIds.Remove(song.Id));
                return new DeleteSongReponse { ErrorList = new List<string>() };
            });

            Api.On<GetOverridePartNamesRequest>((r, c) =>
            {
                var song = c.Store.SongById(r.SongId);
                if (song == null) return Api.Fail(new OverridePartNamesReponse { JsonOverrides = new Dictionary<string, string>() }, "Song not found");
                return new OverridePartNamesReponse { JsonOverrides = new Dictionary<string, string>(song.PartNameOverrides), ErrorList = new List<string>() };
            });

            Api.On<SetOverridePartNamesRequest>((r, c) =>
            {
                var song = Owned(c, r.SongId);
                if (song == null) return Api.Fail(new OverridePartNamesReponse(), "Song not found");
                song.PartNameOverrides = new Dictionary<string, string>(r.JsonOverrides ?? new Dictionary<string, string>());
                return new OverridePartNamesReponse { JsonOverrides = song.PartNameOverrides, ErrorList = new List<string>() };
            });

            Api.On<XMLtoMidiRequest>((r, c) =>
            {
                string xml;
                try { xml = Encoding.UTF8.GetString(Convert.FromBase64String(r.XmlString ?? "")); }
                catch (FormatException) { return Api.Fail(new XMLtoMidiResponse(), "XmlString is not base64"); }
                var song = NewSong(c, r.SongName, r.SongbookID, out var error);
                if (song == null) return Api.Fail(new XMLtoMidiResponse(), error);
                song.OriginalXml = xml;
                try
                {
                    var questions = new SheetMusicHandler().GenerateQuestions(MusicXmlToMidi.Parse(xml));
                    song.State = questions.Any() ? SongState.QuestionsPending : SongState.Failed;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[songs] '{song.Name}' cannot be read: {e.Message}");
                    song.State = SongState.Failed;
                }
                if (song.State == SongState.QuestionsPending)
                    c.Store.Notify(c.User.Id, $"Success! \"{song.Name}\" is ready. Let's create your vocal part.", song.Id.ToString());
                return new XMLtoMidiResponse();
            });

            Api.On<AutoMapQuestionRequest>((r, c) =>
            {
                var song = Owned(c, r.LibraryId);
                if (song?.OriginalXml == null) return Api.Fail(new AutoMapQuestionResponse(), "Song not found");
                var questions = new SheetMusicHandler().GenerateQuestions(MusicXmlToMidi.Parse(song.OriginalXml));
                return new AutoMapQuestionResponse
                {
                    Questions = questions.Select(q => new AutoMapQuestionsDTO { Staves = q.Staves.Select(s => new ObsaVia.DTO.AutoMap.Staff { Harmonies = s.Harmonies.ToList() }).ToList() }).ToList()
                };
            });

            Api.On<AutoMapAnswersRequest>((r, c) =>
            {
                var song = Owned(c, r.LibraryId);
                if (song?.OriginalXml == null) return Api.Fail(new AutoMapAnswersResponse(), "Song not found");
                var answers = (r.Answers?.Answers ?? new List<AutoMapAnswer>()).Select(a => new AutomapAnswers
                {
                    StaffChoice = a.StaffChoice, StaffCount = a.StaffCount,
                    Harmonies = (a.Harmonies ?? new List<ObsaVia.DTO.AutoMap.HarmonyChoice>()).Select(h => new Sheetmusic.HarmonyChoice { Part = h.Part, Choice = h.Choice }).ToList()
                }).ToList();
                if (!answers.Any()) return Api.Fail(new AutoMapAnswersResponse(), "No answers given");
                try
                {
                    var handler = new SheetMusicHandler();
                    var doc = handler.GenerateAutoMappedXml(MusicXmlToMidi.Parse(song.OriginalXml), answers);
                    if (song.Tempo != null) handler.SetGlobalTempo(doc, song.Tempo.Value);
                    song.Midi = MusicXmlToMidi.Convert(doc);
                    song.Xml = doc.ToString();
                    song.State = SongState.DefaultOrCompleted;
                    return new AutoMapAnswersResponse { XmlSuccess = true };
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[songs] mapping '{song.Name}' failed: {e.Message}");
                    return Api.Fail(new AutoMapAnswersResponse { XmlSuccess = false }, "The vocal part could not be made from these answers");
                }
            });

            Api.On<TempoUpdateRequest>((r, c) =>
            {
                var song = Owned(c, r.LibraryId);
                if (song == null) return Api.Fail(new TempoUpdateResponse(), "Song not found");
                if (r.NewTempo <= 0) return Api.Fail(new TempoUpdateResponse(), "Invalid tempo");
                song.Tempo = r.NewTempo;
                if (song.Xml != null)
                {
                    var doc = MusicXmlToMidi.Parse(song.Xml);
                    new SheetMusicHandler().SetGlobalTempo(doc, r.NewTempo, string.IsNullOrEmpty(r.BeatUnit) ? "quarter" : r.BeatUnit);
                    song.Midi = MusicXmlToMidi.Convert(doc);
                    song.Xml = doc.ToString();
                }
                return new TempoUpdateResponse { XmlSuccess = true };
            });

            Api.On<PDFUploadRequest_Blob>((r, c) =>
            {
                var song = NewSong(c, r.SongName, r.SongbookID, out var error);
                if (song == null) return Api.Fail(new PDFUploadResponse(), error);
                song.Upload = ReadBlob("songs", r.BlobLocation);
                Unrecognised(c.Store, song);
                return new PDFUploadResponse();
            });

            Api.On<PDFUploadRequest>((r, c) =>
            {
                var song = NewSong(c, r.SongName ?? r.FileName, "-1", out var error);
                if (song == null) return Api.Fail(new PDFUploadResponse(), error);
                try { song.Upload = Convert.FromBase64String(r.PdfString ?? ""); } catch (FormatException) { }
                Unrecognised(c.Store, song);
                return new PDFUploadResponse();
            });

            Api.On<ScanAndPlayBlobRequest>((r, c) =>
            {
                var photo = ReadBlob("midiimages", r.BlobLocation);
                Console.WriteLine($"[songs] photo '{r.SongName}' ({photo?.Length ?? 0} bytes): no music recognition here");
                return new UploadImageResponse { MidiSuccess = false };
            });

            Api.On<ConfirmImagesBlobRequest>((r, c) =>
            {
                var song = NewSong(c, r.SongName, r.SongBookID, out var error);
                if (song == null) return Api.Fail(new ConfirmImagesResponse(), error);
                var pages = (r.BlobLocations ?? new Dictionary<int, string>()).OrderBy(p => p.Key).Select(p => ReadBlob("midiimages", p.Value) ?? Array.Empty<byte>());
                song.Upload = pages.SelectMany(p => p).ToArray();
                Unrecognised(c.Store, song);
                return new ConfirmImagesResponse();
            });

            // Songbooks are made and shared on the web portal, which the app only links to; this
            // admin call stands in for it so that shared songbooks can be set up.
            app.MapPost("/admin/songbook", async (HttpContext ctx) =>
            {
                var body = JsonConvert.DeserializeAnonymousType(await new StreamReader(ctx.Request.Body).ReadToEndAsync(),
                    new { Key = "", OwnerEmail = "", Name = "", Description = "", SharedMessage = "", ShareWith = new List<string>(), SongIds = new List<int>() });
                lock (store.Gate)
                {
                    if (body?.Key != Accounts.AdminKey) return Results.Json(new { Message = "Invalid API key" }, statusCode: 403);
                    var owner = store.UserByLogin(body.OwnerEmail);
                    if (owner == null || string.IsNullOrWhiteSpace(body.Name)) return Results.Json(new { Message = "Owner and name are required" }, statusCode: 400);
                    var book = new Songbook { Id = store.NextId(), Name = body.Name, Description = body.Description, SharedMessage = body.SharedMessage, CreatedById = owner.Id };
                    book.SongIds.AddRange((body.SongIds ?? new List<int>()).Where(id => store.Songs.Any(s => s.Id == id)));
                    foreach (var member in (body.ShareWith ?? new List<string>()).Select(store.UserByLogin).Where(u => u != null && u != owner))
                    {
                        book.Members[member.Id] = false;
                        store.Notify(member.Id, $"{owner.FirstName ?? owner.Email} shared the songbook \"{book.Name}\" with you.", book.Id.ToString());
                    }
                    store.Songbooks.Add(book);
                    return Results.Json(new { SongbookID = book.Id });
                }
            });
        }

        static void Seed(string songsDir, Store store)
        {
            var book = new Songbook
            {
                Id = store.NextId(), Name = "Getting Started", IsDefault = true,
                Description = "Two short pieces to try the app with: a three-voice round and a four-part hymn. Pick a part and sing along."
            };
            foreach (var file in Directory.GetFiles(songsDir, "*.musicxml").OrderBy(f => f))
            {
                var xml = File.ReadAllText(file);
                var song = new Song
                {
                    Id = store.NextId(), Name = Path.GetFileNameWithoutExtension(file), IsDefault = true, State = SongState.DefaultOrCompleted,
                    OriginalXml = xml, Xml = xml, Midi = MusicXmlToMidi.Convert(MusicXmlToMidi.Parse(xml))
                };
                song.Description = $"{song.Name}, {MusicXmlToMidi.Parse(xml).Descendants("score-part").Count()} voices";
                store.Songs.Add(song);
                book.SongIds.Add(song.Id);
            }
            store.Songbooks.Add(book);
            Console.WriteLine($"[songs] seeded songbook {book.Id} with songs {string.Join(", ", book.SongIds)}");
        }

        static Song Owned(Call c, string id)
        {
            var song = c.Store.SongById(id);
            return song != null && song.OwnerId == c.User.Id ? song : null;
        }

        static Song NewSong(Call c, string name, string songbookId, out string error)
        {
            error = null;
            Songbook book = null;
            if (!string.IsNullOrEmpty(songbookId) && songbookId != "-1")
            {
                book = c.Store.SongbookById(songbookId);
                if (book == null || book.CreatedById != c.User.Id) { error = "Songbook not found"; return null; }
            }
            var song = new Song { Id = c.Store.NextId(), Name = string.IsNullOrWhiteSpace(name) ? "Untitled" : name.Trim(), OwnerId = c.User.Id, State = SongState.Proccessing };
            c.Store.Songs.Add(song);
            book?.SongIds.Add(song.Id);
            return song;
        }

        // Recognition runs after the reply, as on the real backend, so the song shows as Processing
        // for a while; printed music cannot be recognised here, so it then ends as Failed.
        static void Unrecognised(Store store, Song song)
        {
            Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ =>
            {
                lock (store.Gate) song.State = SongState.Failed;
                Console.WriteLine($"[songs] '{song.Name}' ({song.Upload?.Length ?? 0} bytes) stored; printed music cannot be recognised here, set to Failed");
            });
        }

        static byte[] ReadBlob(string container, string name)
        {
            var connection = Environment.GetEnvironmentVariable("EVSARIX_BLOB");
            if (string.IsNullOrEmpty(connection) || string.IsNullOrEmpty(name)) { Console.WriteLine("[blob] EVSARIX_BLOB or blob name not set"); return null; }
            try
            {
                var blob = CloudStorageAccount.Parse(connection).CreateCloudBlobClient().GetContainerReference(container).GetBlockBlobReference(name);
                using var ms = new MemoryStream();
                blob.DownloadToStream(ms);
                return ms.ToArray();
            }
            catch (Exception e) { Console.WriteLine($"[blob] {container}/{name}: {e.Message}"); return null; }
        }

        static bool CanOpen(Songbook book, User user) =>
            book.IsDefault || (user != null && (book.CreatedById == user.Id || (book.Members.TryGetValue(user.Id, out var accepted) && accepted)));

        // The songs of a book its owner sees; the other members see only the ready ones.
        static IEnumerable<Song> Visible(Store store, Songbook book, User user) =>
            book.SongIds.Select(id => store.Songs.First(s => s.Id == id)).Where(s => book.CreatedById == user?.Id || s.State == SongState.DefaultOrCompleted);

        static List<MySongbookDTO> MySongbooks(Store store, User user) =>
            store.Songbooks.Where(b => !b.IsDefault && (b.CreatedById == user.Id || b.Members.ContainsKey(user.Id))).Select(b =>
            {
                var owner = store.UserById(b.CreatedById);
                return new MySongbookDTO
                {
                    SongbookID = b.Id, SongbookName = b.Name, CreatedByID = b.CreatedById, Owner = $"{owner?.FirstName} {owner?.LastName}".Trim(),
                    SongCount = Visible(store, b, user).Count(), IsAccepted = b.CreatedById == user.Id || b.Members[user.Id], SharedMessage = b.SharedMessage
                };
            }).ToList();

        static SongbookDTO ToDto(Songbook b) =>
            new() { SongbookID = b.Id, SongbookName = b.Name, SongbookDescription = b.Description, CreatedByID = b.CreatedById, IsDefault = b.IsDefault };

        static SongLibraryDTO ToDto(Song s, string songbookName) =>
            new() { SongLibraryID = s.Id, SongLibraryName = s.Name, SongLibraryDescription = s.Description, SongMediaName = s.Name + ".mid", State = s.State, IsDefault = s.IsDefault, SongbookName = songbookName };
    }
}
