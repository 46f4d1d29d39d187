/*
 * Runs a background messaging layer that posts typed request messages to a web API and hands each
 * reply back to the thread that asked for it. Callers go through SendAndReceive or PostAsync,
 * which register a wait slot keyed by transaction ID, enqueue the message and block; worker
 * threads started by Start drain the shared queue, call the API through CallApi and signal the
 * slot. A TCP reachability check decides whether a request is sent at all, and when the server is
 * unreachable, responses whose type implements Offlineable are served from the Akavache user
 * cache. The same cache holds the bearer token, notifications and small settings, while the login
 * password is kept in secure storage.
 */
using Akavache;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Common.Helpers;
using EvsaRix.Models.Communication;
using EvsaRix.Models.Notifications;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using ObsaVia.DTO.Device;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaRix.Communications
{
    public delegate void UsernameInvalid(string message);

    /// <summary>
    /// Pairs the event a caller blocks on with the slot the worker fills; the worker writes Message
    /// before calling Set, so the waiter reads it only after being released.
    /// </summary>
    internal class WaitContainer
    {
        public ManualResetEvent Mevent { get; set; }
        public Message Message { get; set; }
    }

    public class Engine : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the same callback as NoInternetPopUp, but without its try/catch, so an exception
        /// from the callback reaches the caller.
        /// </summary>
        public void TriggerInternetIssuePopup()
        {
            if (OnlineFailAction != null)
            {
                OnlineFailAction();
            }
        }
        public event UsernameInvalid OnFailedLogin;
        /// <summary>
        /// Static, so every Engine instance feeds and drains one queue.
        /// </summary>
        private static ConcurrentQueue<Message> OutgoingQueue = new ConcurrentQueue<Message>();

        /// <summary>
        /// Keyed by TransactionID; an entry exists only while a caller is waiting, so a reply for a
        /// removed entry is dropped by the worker.
        /// </summary>
        private static ConcurrentDictionary<long, WaitContainer> WaitingForResponses = new ConcurrentDictionary<long, WaitContainer>();
        private Action OnlineFailAction;
        private static readonly string apiserver = EnvironmentVariables.APIPath;

        /// <summary>
        /// Written by InternalServerCheck and UpdateApiToken from several threads and read by
        /// PingServer.
        /// </summary>
        private bool ServerOnline = true;
        public List<MobileNotificationModel> notificationsList = new List<MobileNotificationModel>();

        HttpClient http;

        private HttpClient CreateHttpClient()
        {
            return new HttpClient();
        }

        int notificationCount { get; set; }
        public int NotificationCount
        {
            get
            {
                return notificationCount;
            }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                notificationCount = value;
                OnPropertyChanged("NotificationCount");
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Interlocked.Increment gives each caller a distinct ID; counter starts at 0, so the first
        /// ID is 1.
        /// </summary>
        private long GetNextTransactionID
        {
            get
            {
                return Interlocked.Increment(ref counter);
            }
        }

        private LocalDB.Database LocalDatabase;

        /// <summary>
        /// Must run before any request; it stores the database and failure callback used by later
        /// calls. The threads are created as foreground threads and keep looping until Stop is
        /// called.
        /// </summary>
        public void Start(LocalDB.Database LocalDatabase, Action OnlineFailAction)
        {
            this.LocalDatabase = LocalDatabase;
            this.OnlineFailAction = OnlineFailAction;
            http = CreateHttpClient();

            // Five workers poll the same queue, so any one of them may send any message and
            // replies can complete out of order.
            for (int i = 0; i < 5; i++)
            {
                Thread t = new Thread(SendReceiveWorker);
                t.Start();
            }
            // The notification poller is started only when the API path does not contain "ngrok".
            if (!apiserver.Contains("ngrok"))
            {
                Thread t2 = new Thread(FetchServerMessages);
                t2.Start();
            }

        }

        private long counter = 0;

        private class LoginInfo
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }

        /// <summary>
        /// Uses the OAuth password grant: the form is posted to apiserver + "/Token" and an OK
        /// reply's access_token is cached through SetToken.
        /// </summary>
        private void UpdateApiToken(string username, string password, HttpClient httpclient)
        {
            var formcontent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
            });

            try
            {
                var result = httpclient.PostAsync(apiserver + "/Token", formcontent).Result;
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    LoginInfo l = JsonConvert.DeserializeObject<LoginInfo>(result.Content.ReadAsStringAsync().Result);
                    ServerOnline = true;
                    SetToken(l.access_token);
                    return;
                }
                // A reply other than OK clears the token and reports the failure through
                // OnFailedLogin.
                SetToken(null);
                OnFailedLogin?.Invoke("Failed to login");


            }
            catch (Exception e)
            {
                // Only an exception marks the server offline; an ordinary rejected login leaves
                // ServerOnline as it was.
                ServerOnline = false;
                SetToken(null);
                OnFailedLogin?.Invoke($"Message: {e.Message}{Environment.NewLine}{Environment.NewLine} {e.StackTrace} ");

                Crashes.TrackError(e);
                Crashes.TrackError(e.InnerException);
            }
            // Reached only after a non-OK reply or an exception, because the success path returns
            // early.
            SetToken(null);
            return;
        }

        /// <summary>
        /// Sends one message and always returns either the API's reply, a synthesized reply of the
        /// attribute's ReturnType, or null. The message type must carry ApiCallAttribute, which
        /// supplies the endpoint path, whether a bearer token is needed and the type to deserialize
        /// into.
        /// </summary>
        private Message CallApi(Message SendModel)
        {
            var httpclient = CreateHttpClient();

            Message message = null;
            var attribute = (ApiCallAttribute)SendModel.GetType().GetCustomAttributes(typeof(ApiCallAttribute), false)[0];
            string apiendpoint = attribute.Path;

            var sendJsonString = JsonConvert.SerializeObject(SendModel);

            var token = GetToken();
            // With no cached token, credentials on the message trigger a fresh token request;
            // without credentials, the cached login is replayed through CheckLocalLogin instead.
            if ((string.IsNullOrEmpty(token)) && attribute.MustAuthenticate && !string.IsNullOrEmpty(SendModel.Auth_Username) && !string.IsNullOrEmpty(SendModel.Auth_Password))
            {
                UpdateApiToken(SendModel.Auth_Username, SendModel.Auth_Password, httpclient);
            }
            else if ((string.IsNullOrEmpty(token)) && attribute.MustAuthenticate)
            {
                this.CheckLocalLogin<LogInResponse, LogInRequest>(new LogInRequest());
            }

            StringContent queryString = new StringContent(sendJsonString, Encoding.UTF8, "application/json");

            if (attribute.MustAuthenticate)
            {
                // Reads the token again because either branch above may have just replaced it.
                var authDetails = GetToken();
                httpclient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authDetails);
            }

            try
            {
                HttpResponseMessage result = new HttpResponseMessage();
                // A faulted post is rethrown inside the continuation; Wait surfaces it as an
                // AggregateException, which the outer catch logs, leaving the result null.
                httpclient.PostAsync(apiserver + apiendpoint, queryString).ContinueWith((task) =>
                {
                    if (task.IsFaulted)
                    {
                        Exception e = task.Exception;
                        throw e;
                    }
                    result = task.Result;
                }).Wait();

                // A 401 is retried by recursion, re-reading the cached token each time.
                // Retry_Count goes 0 to 1, 1 to 2, 2 to 3, and at 3 null is returned, so one
                // message makes at most four posts.
                if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (SendModel.Retry_Count < 3)
                    {
                        SendModel.Retry_Count += 1;
                        return CallApi(SendModel);
                    }
                    return null;
                }

                // Other failure statuses still produce a reply of the expected type, carrying the
                // request's TransactionID and the parsed API errors, or an empty list when none
                // could be parsed.
                if (!result.IsSuccessStatusCode)
                {
                    var apiex = CreateApiException(result);
                    Crashes.TrackError(apiex);

                    Message m = Activator.CreateInstance(attribute.ReturnType) as Message;
                    m.TransactionID = SendModel.TransactionID;

                    if (apiex == null)
                    {
                        m.Errors = new List<string>();
                    }
                    else if (apiex.Errors == null)
                    {
                        m.Errors = new List<string>();
                    }
                    else
                    {
                        m.Errors = apiex.Errors.ToList();
                    }

                    return m;
                }

                try
                {
                    // An OK reply with no body becomes a synthesized success so callers do not
                    // receive null.
                    if (result.Content == null)
                    {
                        if (result.StatusCode.ToString() == "OK")
                        {
                            Message v = Activator.CreateInstance(attribute.ReturnType) as Message;
                            v.Success = true;
                            v.TransactionID = SendModel.TransactionID;
                            v.Errors = new List<string>();
                            return v; ;
                        }

                    }

                    message = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result, attribute.ReturnType) as Message;
                    message.receieved_at = DateTime.UtcNow;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    // A body that cannot be deserialized is also treated as success when the
                    // status is OK; for any other success status the method falls through and
                    // returns null.
                    if (result.StatusCode.ToString() == "OK")
                    {
                        Message v = Activator.CreateInstance(attribute.ReturnType) as Message;
                        v.Success = true;
                        v.TransactionID = SendModel.TransactionID;
                        v.Errors = new List<string>();
                        return v; ;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return message;
        }

        private void SendReceiveWorker()
        {
            // Sleeps 10 ms per pass so idle workers do not spin.
            while (isRunning)
            {
                Thread.Sleep(10);
                //first, are there any new messages to send??      
                if (!OutgoingQueue.IsEmpty)
                {
                    // The queue is drained only when the reachability check succeeds; otherwise
                    // messages stay queued until a later pass finds the server up.
                    var ServerResoution = PingServer();
                    if (ServerResoution)
                    {
                        while (OutgoingQueue.TryDequeue(out var val))
                        {
                            Message response = CallApi(val);
                            // If the caller has already timed out and removed its entry, the
                            // response is discarded here.
                            if (WaitingForResponses.TryGetValue(val.TransactionID, out var waitvalue))
                            {
                                waitvalue.Message = response;
                                waitvalue.Mevent.Set();
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Polls notifications every 10 seconds after an initial 10-second delay, while a session
        /// email exists. Each pass maps the server's notifications into MobileNotificationModel
        /// items, caches them under "Notifications" and updates notificationsList. Every exception
        /// in a pass is swallowed so polling continues.
        /// </summary>
        public void FetchServerMessages()
        {
            Thread.Sleep(10000);
            while (isRunning)
            {
                try
                {
                    // Refreshes ServerOnline for other callers; the result does not gate the API
                    // call below.
                    this.InternalServerCheck();
                    var sesssionUser = SessionHandler.Use<SessionUser>().Email;

                    if (!string.IsNullOrEmpty(sesssionUser))
                    {
                        var details = CallApi(new NotificationRequest() { Email = sesssionUser });
                        if (details is NotificationResponse)
                        {
                            NotificationResponse naardo = (NotificationResponse)details;
                            var returnvalue = new MobileNotificationList()
                            {
                                All = new List<MobileNotificationModel>()
                            };
                            foreach (var noti in naardo.All)
                            {
                                returnvalue.All.Add(new MobileNotificationModel()
                                {
                                    Message = noti.Message,
                                    CreateDate = noti.DateCreated,
                                    MessageID = noti.NotificationID.ToString(),
                                    LibraryId = noti.ActionURL
                                });
                            }

                            var blob = BlobCache.UserAccount;
                            blob.InsertObject<MobileNotificationList>("Notifications", returnvalue);
                            notificationsList = returnvalue.All;
                            // Assigning only on a change avoids a PropertyChanged event on every
                            // poll.
                            if (NotificationCount != notificationsList.Count())
                            {
                                NotificationCount = notificationsList.Count();
                            }
                        }

                    }
                    else
                    {
                        // With no signed-in email, the cached notifications are dropped and the
                        // count falls to 0.
                        this.ClearNotifications();
                    }
                }
                catch (Exception e)
                {

                }
                Thread.Sleep(10000);
            }

        }

        public void ClearNotifications()
        {
            var blob = BlobCache.UserAccount;
            blob.InvalidateObject<MobileNotificationList>("Notifications");
            notificationsList = new List<MobileNotificationModel>();
            NotificationCount = notificationsList.Count();
            return;

        }

        /// <summary>
        /// Performs a fresh TCP check on every call instead of returning a stale flag.
        /// </summary>
        public bool PingServer()
        {
            InternalServerCheck();
            return ServerOnline;
        }

        /// <summary>
        /// Treats the server as online if a TCP connection to PingPath:PingPort succeeds. The
        /// socket is dual-mode IPv6, so an IPv4 address from DNS can also be connected; only the
        /// first resolved address is tried.
        /// </summary>
        private void InternalServerCheck()
        {
            try
            {


                using (TcpClient tcpclient = new TcpClient(AddressFamily.InterNetworkV6))
                {
                    tcpclient.Client.DualMode = true;
                    IPAddress address = Dns.GetHostAddresses(EnvironmentVariables.PingPath).FirstOrDefault();
                    if (address == null)
                    {
                        ServerOnline = false;
                        return;
                    }
                    tcpclient.Connect(address, EnvironmentVariables.PingPort);

                    ServerOnline = true;
                    return;
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                ServerOnline = false;
            }
            return;
        }

        bool isRunning = true;
        public void Stop()
        {
            isRunning = false;
        }

        /// <summary>
        /// Runs the blocking SendAndReceive on a thread-pool thread so callers can await it.
        /// </summary>
        public Task<R> PostAsync<R, S>(S SendModel)
            where R : Message
            where S : Message
        {
            return Task.Run(() => SendAndReceive<R, S>(SendModel));
        }

        public void AddRecentlyPlayed(SongViewModel song)
        {
            LocalDatabase.Set(new RecentlyPractised<SongViewModel>(song));
        }

        public List<SongViewModel> GetRecentlyPlayed(string userId)
        {
            // Null entries are skipped; results are limited to the given user and ordered newest
            // first by DatePlayed.
            return LocalDatabase.GetAll<RecentlyPractised<SongViewModel>>()
                .Where(r => r != null && r.OriginalMessage.UserId == userId)
                .Select(r => r.OriginalMessage)
                .OrderByDescending(song => song.DatePlayed)
                .ToList();
        }

        /// <summary>
        /// Blocks the calling thread until a worker answers or TimeoutInSeconds elapses (240 by
        /// default), returning default(R) on timeout, offline failure or error. Replies whose type
        /// implements Offlineable are cached for later offline use.
        /// </summary>
        public R SendAndReceive<R, S>(S SendModel, int TimeoutInSeconds = 240)
            where R : Message
            where S : Message
        {
            ManualResetEvent mEvent = new ManualResetEvent(false);
            SendModel.TimeoutSeconds = TimeoutInSeconds;
            SendModel.TransactionID = GetNextTransactionID;

            var Resolution = this.PingServer();
            if (!Resolution)
            {
                // While offline, only Offlineable response types can be answered, from the last
                // cached reply of that type; otherwise the failure callback runs and default(R) is
                // returned.
                if (typeof(R).GetInterfaces().Contains(typeof(Offlineable)))
                {
                    var returnval = GetOfflineResponse<R>();
                    if (returnval != null)
                    {
                        return returnval;
                    }
                }
                this.NoInternetPopUp<R>();
                return default(R);
            }


            bool success = true;
            try
            {
                // The wait slot is added before enqueueing so a worker that answers at once always
                // finds it.
                WaitingForResponses.TryAdd(SendModel.TransactionID, new WaitContainer() { Mevent = mEvent });
                OutgoingQueue.Enqueue(SendModel);

                //opportunally remove itself from the list after a timeout has occurred
                if (mEvent.WaitOne(TimeSpan.FromSeconds(TimeoutInSeconds)))
                {
                    if (WaitingForResponses.TryRemove(SendModel.TransactionID, out var removed))
                    {

                        // A non-null reply of the wrong type throws into the catch below, which
                        // logs it, so the caller receives default(R).
                        if (!(removed.Message is R))
                        {
                            if (removed.Message != null)
                            {
                                Activator.CreateInstance<R>();
                                throw new Exception("this should not happen Call Morgan if you see this error");

                            }
                        }

                        // Cleared because the entry was already removed above; the finally block
                        // then has nothing left to remove.
                        success = false;


                        //Check if the Response is ok to cache
                        if (removed.Message != null && typeof(R).GetInterfaces().Contains(typeof(Offlineable)))
                        {
                            // The password goes to secure storage; only the returned answer
                            // carries it, after the cached copy is written.
                            if (SendModel.GetType() == typeof(LogInRequest))
                            {
                                removed.Message.Auth_Username = SendModel.Auth_Username;
                                CrossSecureStorage.Current.SetValue(nameof(Message.Auth_Password), SendModel.Auth_Password);
                            }
                            OfflineResponse<R> OfflineModel = new OfflineResponse<R>((R)removed.Message);
                            var blob = BlobCache.UserAccount;
                            // The cache key is the full type name of OfflineResponse<R>, so each
                            // response type keeps only its latest reply.
                            blob.InsertObject<OfflineResponse<R>>(typeof(OfflineResponse<R>).FullName, OfflineModel);
                            if (SendModel.GetType() == typeof(LogInRequest))
                            {
                                removed.Message.Auth_Password = SendModel.Auth_Password;
                            }

                        }
                        return (R)removed.Message;
                    }

                }



            }
            catch (Exception aa)
            {
                Crashes.TrackError(aa);
            }
            finally
            {
                // On timeout or exception the slot is still registered and is removed here so a
                // late worker reply is discarded.
                if (success)
                {
                    WaitingForResponses.TryRemove(SendModel.TransactionID, out var notused);
                }
            }

            return default(R);
        }

        private void NoInternetPopUp<R>()
        {
            try
            {
                if (OnlineFailAction != null)
                {
                    OnlineFailAction();

                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return;
            }
        }

        /// <summary>
        /// Returns the cached reply for R, or default(R) when nothing is cached or reading fails.
        /// </summary>
        private R GetOfflineResponse<R>() where R : Message
        {
            try
            {
                var blob = BlobCache.UserAccount;

                return blob.GetObject<OfflineResponse<R>>(typeof(OfflineResponse<R>).FullName).Wait().OriginalMessage;
            }
            catch (Exception e)
            {
                return default(R);
            }
        }

        /// <summary>
        /// Parses an error body into ApiException.Data. With ModelState, each key's messages are
        /// joined by ". " and stored under indexes 0, 1, ...; for example
        /// {"ModelState":{"Email":["Required","Invalid"]}} yields Data[0] = "Required. Invalid".
        /// Without ModelState the whole body is read as string pairs. Unparseable content returns
        /// null.
        /// </summary>
        public static ApiException CreateApiException(HttpResponseMessage response)
        {
            try
            {
                var content = response.Content.ReadAsStringAsync().Result;
                var typedef = new { Message = "", ModelState = new Dictionary<string, string[]>() };
                var json = JsonConvert.DeserializeAnonymousType(content, typedef);

                ApiException e = new ApiException(response);
                if (json.ModelState != null)
                {
                    var values = json.ModelState.Select(kvp => string.Join(". ", kvp.Value)); ;
                    for (int i = 0; i < values.Count(); i++)
                    {
                        e.Data.Add(i, values.ElementAt(i)); // Simply as a placeholder for the exception message.
                    }
                }
                else
                {
                    var pairs = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                    foreach (var error in pairs)
                    {
                        e.Data.Add(error.Key, error.Value); // Simply as a placeholder for the exception message.
                    }
                }
                return e;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return null;

        }

        /// <summary>
        /// Accepts only a LogInRequest and replays the cached login reply of type R. Offline, the
        /// cached reply itself is returned so the user can sign in without a connection; online, a
        /// token is fetched and a new login request goes through the normal queue.
        /// </summary>
        public R CheckLocalLogin<R, S>(S SendModel) where R : Message where S : Message
        {
            if (SendModel.GetType() != typeof(LogInRequest))
            {
                throw new Exception("Assert Failed: Invalid Type in CheckLocalLogin");
            }

            // Null here means no cached login exists, so the caller must sign in with credentials.
            var LocalData = GetOfflineResponse<R>();
            if (LocalData == null)
            {
                return null;
            }

            if (LocalData.receieved_at?.AddDays(-30) > DateTime.UtcNow)
            {
                return null;
            }
            // A login cached before the password moved to secure storage still holds it.
            LocalData.Auth_Password = CrossSecureStorage.Current.GetValue(nameof(Message.Auth_Password), LocalData.Auth_Password);

            //If there is no internet connection, and there is local data, allow the login

            //do a ping test
            var ResultOfPing = PingServer();
            if (!ResultOfPing)
            {
                return LocalData;
            }

            //Allow user in! 
            //nb, this will definitely hang your UI Thread
            UpdateApiToken(LocalData.Auth_Username, LocalData.Auth_Password, CreateHttpClient());
            var ModelToSend = new LogInRequest()
            {
                Email = LocalData.Auth_Username,
                Password = LocalData.Auth_Password
            };

            ModelToSend.Auth_Username = LocalData.Auth_Username;
            ModelToSend.Auth_Password = LocalData.Auth_Password;

            // Uses the cached username as both Email and Auth_Username so the request can
            // authenticate on its own if the token is still missing.
            return SendAndReceive<R, LogInRequest>(ModelToSend);

        }

        /// <summary>
        /// Removes every user-cache entry (token, cached offline replies, notifications and
        /// settings) and the stored password, then replaces the shared HttpClient. Always returns
        /// true.
        /// </summary>
        public bool LogOut()
        {
            var blob = BlobCache.UserAccount;
            blob.InvalidateAll();
            CrossSecureStorage.Current.DeleteKey(nameof(Message.Auth_Password));
            this.ClearNotifications();
            http = CreateHttpClient();
            return true;
        }

        /// <summary>
        /// Null invalidates the cached token; any other value is written and waited on before
        /// returning.
        /// </summary>
        public void SetToken(string token)
        {
            var blob = BlobCache.UserAccount;
            if (token == null)
            {
                blob.Invalidate("token");
            }
            else
            {
                blob.InsertObject("token", token).Wait();
            }
        }

        /// <summary>
        /// Returns null when no token is cached, because the missing key throws and is caught.
        /// </summary>
        public string GetToken()
        {
            try
            {
                var blob = BlobCache.UserAccount;
                return blob.GetObject<string>("token").Wait();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public void SetRecordDelay(float delay)
        {
            var blob = BlobCache.UserAccount;
            blob.InsertObject<float>("recordDelay", delay).Wait();
        }

        /// <summary>
        /// Returns 0 when no delay has been saved.
        /// </summary>
        public float GetRecordDelay()
        {
            try
            {
                var blob = BlobCache.UserAccount;
                return blob.GetObject<float>("recordDelay").Wait();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public void SetOverlaySeen()
        {
            var blob = BlobCache.UserAccount;
            blob.InsertObject<bool>("overlaySeen", true).Wait();
        }

        /// <summary>
        /// Returns false until SetOverlaySeen has run.
        /// </summary>
        public bool GetOverlaySeen()
        {
            try
            {
                var blob = BlobCache.UserAccount;
                return blob.GetObject<bool>("overlaySeen").Wait();
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// True only when a cached login reply exists and has a UserId.
        /// </summary>
        public bool GetSessionSet()
        {
            try
            {
                var blob = BlobCache.UserAccount;

                return blob.GetObject<OfflineResponse<LogInResponse>>(typeof(OfflineResponse<LogInResponse>).FullName).Wait().OriginalMessage.UserId != null;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty list object when nothing is cached, after logging the error.
        /// </summary>
        public MobileNotificationList GetLocalNotifications()
        {
            try
            {
                var blob = BlobCache.UserAccount;
                return blob.GetObject<MobileNotificationList>("Notifications").Wait();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new MobileNotificationList();
            }
        }
    }
}
