// Backend stand-in: the in-memory state of the app's backend (users, tokens, songs, songbooks,
// notifications, and the mail, tickets and records the real backend would keep).
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.ApiServer
{
    public class User
    {
        public string Id, Email, Password, FirstName, LastName, FcmToken, ParentEmail;
        public DateTime? DateOfBirth;
        public int KwsUserId;
        public bool IsMinor, TermsAgreed, PushNotificationsEnabled, ParentEmailSent;
        public List<int> GenreIds = new();
        // Subscription as recorded from the store purchase or a special grant.
        public DateTime? SubscriptionEnd;
        public string SubscriptionId, ProductId, PurchaseToken;
        public bool IsDirector, IsSpecial;
        public bool Subscribed => SubscriptionEnd > DateTime.UtcNow;
        public bool PraisechartsConnected;
        public string PraisechartsConnectCode;
    }

    public class Song
    {
        public int Id;
        public string Name, Description, OwnerId, OriginalXml, Xml;
        public bool IsDefault;
        public SongState State;
        public byte[] Midi, Upload;
        public int? Tempo;
        public Dictionary<string, string> PartNameOverrides = new();
    }

    public class Songbook
    {
        public int Id;
        public string Name, Description, CreatedById, SharedMessage;
        public bool IsDefault;
        public List<int> SongIds = new();
        public Dictionary<string, bool> Members = new(); // user id -> accepted
    }

    public class Notification
    {
        public int Id;
        public string UserId, Text, ActionUrl;
        public DateTime Created;
        public bool Read;
    }

    public class KwsAccount
    {
        public int Id;
        public string Username, Password, Email, ParentEmail, DisplayName, Country = "US";
        public DateTime DateOfBirth;
        public DateTime CreatedAt;
        public List<string> Permissions = new();
        public List<string> RequestedPermissions = new();
    }

    public class Store
    {
        public readonly object Gate = new();
        public readonly List<User> Users = new();
        public readonly Dictionary<string, string> Tokens = new(); // bearer token -> user id
        public readonly List<Song> Songs = new();
        public readonly List<Songbook> Songbooks = new();
        public readonly List<Notification> Notifications = new();
        public readonly List<KwsAccount> KwsAccounts = new();
        public readonly Dictionary<string, int> KwsTokens = new(); // KWS token -> KWS user id
        public readonly List<(string To, string Subject, string Body)> Mails = new();
        public readonly List<ZendeskRequest> Tickets = new();
        public readonly List<PracticeResponse> Practices = new();
        public readonly List<UploadRecordingRequest> Recordings = new();
        public readonly List<AppBillingPurchase> PurchaseHistory = new();
        public readonly List<SubscriptionRequest> SubscriptionRecords = new();
        int nextId = 1;
        public int NextId() => nextId++;

        public User UserByLogin(string login) =>
            login == null ? null : Users.FirstOrDefault(u => string.Equals(u.Email, login.Trim(), StringComparison.OrdinalIgnoreCase));
        public User UserById(string id) => id == null ? null : Users.FirstOrDefault(u => u.Id == id);
        public Song SongById(string id) => int.TryParse(id, out var n) ? Songs.FirstOrDefault(s => s.Id == n) : null;
        public Songbook SongbookById(string id) => int.TryParse(id, out var n) ? Songbooks.FirstOrDefault(b => b.Id == n) : null;

        public void Mail(string to, string subject, string body)
        {
            Mails.Add((to, subject, body));
            Console.WriteLine($"[mail] to {to}: {subject} - {body}");
        }

        public void Notify(string userId, string text, string actionUrl)
        {
            Notifications.Add(new Notification { Id = NextId(), UserId = userId, Text = text, ActionUrl = actionUrl, Created = DateTime.UtcNow });
            Console.WriteLine($"[notification] {userId}: {text}");
        }
    }
}
