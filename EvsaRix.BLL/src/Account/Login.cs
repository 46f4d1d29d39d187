/*
 * Signs a user in by one of two routes, picked by whether the email contains "@": adult accounts
 * authenticate against the app server through CommsManager, and other names are treated as child
 * accounts and authenticate against KwsApiManager before the app server is also queried. Both
 * routes write the outcome into the shared SessionUser session, hand a push token to the Kochava
 * notifications service on the main thread, and may send the device's Firebase token to the server
 * through Account.UpdateFCM. CheckLocalLogin rebuilds the same session from a login that
 * CommsManager keeps on the device. Failures are reported to AppCenter Crashes and come back as a
 * LogInViewModel with Success false, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static EvsaRix.App.Enigne.Helpers.SessionHandler;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Account;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using Microsoft.AppCenter.Crashes;
using Plugin.FirebasePushNotification;
using EvsaRix.Platform.Interfaces.Kochava;
using Xamarin.Forms;


namespace EvsaRix.BLL.Account
{

    public class Login
    {
        public bool IsAuthenticatedOffline()
        {
            return false;
        }

        public LogInViewModel LogIn(string email, string password)
        {
            // Validation messages are collected rather than returned at once, so an empty email
            // and an empty password are both reported together.
            var errorMessage = new List<string>();
            if (string.IsNullOrEmpty(email))
            {
                errorMessage.Add("Email Field can not be empty");
            }
            if (string.IsNullOrEmpty(password))
            {
                errorMessage.Add("Password Field can not be empty");
            }

            // Only the "@" branch returns these messages; a null email enters it and then fails
            // validation, while other names are taken as child usernames below.
            if (email == null || email.Contains("@"))
            {

                if (errorMessage.Count == 0)
                {
                    try
                    {
                        var hhEmail = new ObsaVia.DTO.Device.LogInRequest
                        {
                            Email = email,
                            Password = password,
                            Auth_Username = email,
                            Auth_Password = password
                        };

                        // Both Email/Password and the Auth_ fields carry the same credentials, so
                        // the server receives them as login data and as request authentication.
                        var response = CommsManager.SendAndReceive<ObsaVia.DTO.Device.LogInResponse, ObsaVia.DTO.Device.LogInRequest>(hhEmail);
                        if (response.Login_Success)
                        {
                            // The subscription is recorded only when all three hold, for example
                            // IsSubscribed true with EndDate an hour past DateTime.UtcNow; an
                            // EndDate of yesterday leaves the subscription session untouched.
                            if (response?.IsSubscribed ?? false)
                            {
                                if (response?.EndDate != null && response?.EndDate > DateTime.UtcNow)
                                {
                                    //User is subscribed
                                    SubscriptionSessionHelper.IsSubscribed(response.SubscriptionID, response.EndDate.Value, response.IsDirector, response.IsSpecial);
                                }
                            }
                        }



                        // These session fields are written whatever Login_Success says; only
                        // Adult, further down, depends on it.
                        SessionHandler.Use<SessionUser>().Email = email;
                        SessionHandler.Use<SessionUser>().UserId = response.UserId;
                        SessionHandler.Use<SessionUser>().FirstName = response?.FirstName;
                        SessionHandler.Use<SessionUser>().LastName = response?.LastName;
                        SessionHandler.Use<SessionUser>().EmailConfirmed = response?.EmailConfirmed;
                        SessionHandler.Use<SessionUser>().GetStarted = false;
                        SessionHandler.Use<SessionUser>().TermsAccepted = response.TermsAgreed;
                        //Update FCM token on Login!!!
                        if (!string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token) && response?.FCMToken != CrossFirebasePushNotification.Current.Token)
                        {
                            // The device token is adopted when the device has one that the server
                            // does not hold, so the server and the analytics SDK both follow the
                            // current device.
                            SessionHandler.Use<SessionUser>().FCMToken = CrossFirebasePushNotification.Current.Token;
                            // The Kochava call is queued on the UI thread, so it runs after this
                            // method may already have returned and reads the token at that moment.
                            Device.BeginInvokeOnMainThread(() => DependencyService.Get<IKochavaNotifications>().SetDeviceToken(CrossFirebasePushNotification.Current.Token));

                            // A failed token upload is only tracked, so the login result does not
                            // depend on it.
                            try
                            {
                                // The adult route passes the server user id with 0 as the child id
                                // and false as the flag, while the child route passes an empty id,
                                // the child service id and true.
                                new Account().UpdateFCM(response.UserId, 0, SessionHandler.Use<SessionUser>().FCMToken, false, email, password);
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }
                        }
                        else
                        {
                            // The server already holds the device token, or the device has
                            // none, so no update call is made.
                            SessionHandler.Use<SessionUser>().FCMToken = response?.FCMToken;
                            Device.BeginInvokeOnMainThread(() => DependencyService.Get<IKochavaNotifications>().SetDeviceToken(response?.FCMToken));
                        }
                        // Adult is what separates this session from a child session, which sets it
                        // to false.
                        if (response.Login_Success)
                        { SessionHandler.Use<SessionUser>().Adult = true; }

                        // ACCESS TO APP.....
                        return new LogInViewModel
                        {
                            IsSubscribed = response.IsSubscribed,
                            HasPurchaseToken = response.HasPurchaseToken,
                            ErrorMessage = response.Errors,
                            EndDate = response.EndDate,
                            Success = response.Login_Success,
                            TermsAgreed = response.TermsAgreed,
                            UserId = response.UserId
                        };
                    }
                    catch (Exception exception)
                    {
                        // Any exception, including a failed server call, gives a bare failure with
                        // no messages for the page to show.
                        Crashes.TrackError(exception);
                        return new LogInViewModel
                        {
                            Success = false
                        };
                    }
                }

                // Reached only when validation found something, so ErrorMessage holds at least one
                // entry.
                return new LogInViewModel
                {
                    ErrorMessage = errorMessage,
                    Success = false
                };
            }

            try
            {
                // An unreachable server only raises the popup; the login attempt still goes ahead
                // and any resulting exception is caught below.
                if (!CommsManager.PingServer())
                {
                    CommsManager.TriggerInternetIssuePopup();
                }
                var kwsApi = new KwsApiManager();
                var userDetails = kwsApi.Login(email, password);
                // The profile is fetched with the id and access token from the child login, before
                // Success is checked.
                var profileDetails = kwsApi.GetUserProfile(userDetails.userId, userDetails.access_token);
                if (userDetails.Success)
                {
                    // Any exception from this permission update lands in the catch below and fails
                    // the whole login.
                    RequestKidPushNotificationUpdate(email, userDetails);
                    SessionHandler.Use<SessionUser>().KidUserId = userDetails.userId.ToString();
                    SessionHandler.Use<SessionUser>().Permissions = userDetails.permissions;
                    SessionHandler.Use<SessionUser>().DisplayName = profileDetails.username;
                    SessionHandler.Use<SessionUser>().Adult = false;
                    SessionHandler.Use<SessionUser>().Email = email;
                    // An empty or null parent email is stored as "", so readers of the session see
                    // an empty string instead of null.
                    SessionHandler.Use<SessionUser>().ParentEmail = string.IsNullOrEmpty(profileDetails.parentEmail) ? "" : profileDetails.parentEmail;
                    SessionHandler.Use<SessionUser>().FirstName = profileDetails.username;
                    // Convert.ToDateTime returns DateTime.MinValue for a null string and throws on
                    // text it cannot parse, which is caught below as a failed login.
                    SessionHandler.Use<SessionUser>().DOB = Convert.ToDateTime(profileDetails.dateOfBirth);
                    SessionHandler.Use<SessionUser>().Access_Token = userDetails.access_token;
                    SessionHandler.Use<SessionUser>().EmailConfirmed = true;
                    SessionHandler.Use<SessionUser>().GetStarted = false;
                    SessionHandler.Use<SessionUser>().TermsAccepted = true;

                    // After the child service login, the same credentials are sent to the app
                    // server to get this account's server UserId and whether the parent permission
                    // email was sent.
                    var hhEmail = new ObsaVia.DTO.Device.LogInRequest
                    {
                        Email = email,
                        Password = password,
                        Auth_Username = email,
                        Auth_Password = password
                    };
                    var refreshCall = CommsManager.SendAndReceive<ObsaVia.DTO.Device.LogInResponse, ObsaVia.DTO.Device.LogInRequest>(hhEmail);
                    SessionHandler.Use<SessionUser>().UserId = refreshCall.UserId;
                    SessionHandler.Use<SessionUser>().ParentPermissionEmailSent = refreshCall.ParentEmailSent;
                    var fcmToken = CrossFirebasePushNotification.Current.Token;
                    // The update runs only when the device has a token that differs from the
                    // server's. Otherwise the server's token is kept.
                    if (!string.IsNullOrEmpty(fcmToken) && refreshCall?.FCMToken != fcmToken)
                    {
                        SessionHandler.Use<SessionUser>().FCMToken = CrossFirebasePushNotification.Current.Token;

                        Device.BeginInvokeOnMainThread(() => DependencyService.Get<IKochavaNotifications>().SetDeviceToken(CrossFirebasePushNotification.Current.Token));

                        try
                        {
                            // The child route identifies itself by the child service id and
                            // username, with the flag set to true.
                            new Account().UpdateFCM("", userDetails.userId, fcmToken, true, profileDetails.username, password);
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                    else
                    {
                        SessionHandler.Use<SessionUser>().FCMToken = refreshCall?.FCMToken;
                        Device.BeginInvokeOnMainThread(() => DependencyService.Get<IKochavaNotifications>().SetDeviceToken(refreshCall?.FCMToken));
                    }

                    // Children are always reported as having agreed to the terms, here and in
                    // the session the login page reads.
                    return new LogInViewModel
                    {
                        ErrorMessage = userDetails.ErrorMessage,
                        Success = true,
                        TermsAgreed = true
                    };
                }

                // The child service rejected the login, so its own error message is passed
                // through.
                return new LogInViewModel
                {
                    ErrorMessage = userDetails.ErrorMessage,
                    Success = false
                };
            }
            catch (Exception e)
            {
                // Exceptions from either service, the session writes or the date conversion all
                // end here with no messages.
                Crashes.TrackError(e);
                return new LogInViewModel
                {
                    Success = false
                };
            }
        }

        /// <summary>
        /// Tells the app server whether the child may get push notifications, which holds when the
        /// granted permissions include the description text of Permission.enablenotifications; the
        /// server's reply is ignored and any exception goes to the caller.
        /// </summary>
        private static void RequestKidPushNotificationUpdate(string email, AuthorizationDetailsViewModel response)
        {
            var pushNotificationsEnabled = response.permissions.Any(x => x == Permission.enablenotifications.DescriptionAttribute());

            var request = new ObsaVia.DTO.Device.UpdateKidPermissionsRequest
            {
                Email = email,
                PushNotificationsEnabled = pushNotificationsEnabled
            };
            CommsManager.SendAndReceive<ObsaVia.DTO.Device.UpdateKidPermissionsResponse, ObsaVia.DTO.Device.UpdateKidPermissionsRequest>(request);
        }

        public void SignOut(string username)
        {
        }

        public User GetCurrenLoggedinUser()
        {
            return null;
        }

        /// <summary>
        /// Checks if user detail exist on a local device before redirecting to log in
        /// </summary>
        public LogInViewModel CheckLocalLogin()
        {
            try
            {
                var kwsApi = new KwsApiManager();
                var request = new ObsaVia.DTO.Device.LogInRequest();
                // The empty request is given to CommsManager.CheckLocalLogin, which returns the
                // stored login response or null when none is kept.
                var response = CommsManager.CheckLocalLogin<ObsaVia.DTO.Device.LogInResponse, ObsaVia.DTO.Device.LogInRequest>(request);
                if (response != null)
                {
                    if (response.Login_Success)
                    {
                        // The same subscription rule as in LogIn applies: subscribed, with an end
                        // date later than now in UTC.
                        if (response?.IsSubscribed ?? false)
                        {
                            if (response?.EndDate != null && response?.EndDate > DateTime.UtcNow)
                            {
                                //User is subscribed
                                string getSubId = response.SubscriptionID;
                                DateTime subEndDate = response.EndDate.Value;
                                SubscriptionSessionHelper.IsSubscribed(getSubId, subEndDate, response.IsDirector, response.IsSpecial);
                            }
                        }
                        // The stored email decides the account kind as in LogIn: without "@" it is
                        // a child, who signs in again with the stored Auth_Password to get a fresh
                        // access token and permissions.
                        if (!response.Login_Email.Contains("@"))
                        {
                            var userDetails = kwsApi.Login(response.Login_Email, response.Auth_Password);
                            var profileDetails = kwsApi.GetUserProfile(userDetails.userId, userDetails.access_token);
                            // If the child service login fails, the session is left unfilled and
                            // the restore reports failure.
                            if (userDetails.Success)
                            {
                                RequestKidPushNotificationUpdate(response.Login_Email, userDetails);
                                // The server UserId and ParentEmailSent come from the stored
                                // response here, where LogIn makes a second server call for them.
                                SessionHandler.Use<SessionUser>().UserId = response.UserId;
                                SessionHandler.Use<SessionUser>().KidUserId = userDetails.userId.ToString();
                                SessionHandler.Use<SessionUser>().ParentPermissionEmailSent = response.ParentEmailSent;
                                SessionHandler.Use<SessionUser>().Permissions = userDetails.permissions;
                                SessionHandler.Use<SessionUser>().DisplayName = profileDetails.username;
                                SessionHandler.Use<SessionUser>().Adult = false;
                                SessionHandler.Use<SessionUser>().Email = response.Login_Email;
                                SessionHandler.Use<SessionUser>().ParentEmail = string.IsNullOrEmpty(profileDetails.parentEmail) ? "" : profileDetails.parentEmail;
                                SessionHandler.Use<SessionUser>().FirstName = profileDetails.username;
                                SessionHandler.Use<SessionUser>().DOB = Convert.ToDateTime(profileDetails.dateOfBirth);
                                SessionHandler.Use<SessionUser>().Access_Token = userDetails.access_token;
                                SessionHandler.Use<SessionUser>().EmailConfirmed = true;
                            }
                            else
                            {
                                return new LogInViewModel
                                {
                                    ErrorMessage = userDetails.ErrorMessage,
                                    Success = false
                                };
                            }
                        }
                        else
                        {
                            // An adult session is restored from the stored response alone, with no
                            // network call.
                            SessionHandler.Use<SessionUser>().Email = response.Login_Email;
                            SessionHandler.Use<SessionUser>().UserId = response.UserId;
                            SessionHandler.Use<SessionUser>().FirstName = response?.FirstName;
                            SessionHandler.Use<SessionUser>().LastName = response?.LastName;
                            SessionHandler.Use<SessionUser>().EmailConfirmed = response?.EmailConfirmed;
                            SessionHandler.Use<SessionUser>().Adult = true;

                        }




                        var fcmToken = CrossFirebasePushNotification.Current.Token;
                        // Unlike LogIn, the token is uploaded whenever the device has one and the
                        // server answers a ping, without comparing it to the stored token.
                        if (!string.IsNullOrEmpty(fcmToken) && CommsManager.PingServer())
                        {
                            Device.BeginInvokeOnMainThread(() => DependencyService.Get<IKochavaNotifications>().SetDeviceToken(CrossFirebasePushNotification.Current.Token));

                            try
                            {
                                // This upload uses the adult argument pattern and the stored Auth_
                                // credentials for both account kinds.
                                new Account().UpdateFCM(response.UserId, 0, fcmToken, false, response.Auth_Username, response.Auth_Password);
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e); //report exception to you analytics/crash reporting tool
                            }
                        }

                    }
                    // Success reflects the stored login; a failed child service login returns
                    // earlier.
                    return new LogInViewModel
                    {
                        Success = response.Login_Success,
                        FCMToken = response.FCMToken,
                        UserId = response.UserId
                    };
                }
                // No stored login was found, so the caller has to show the login page.
                return new LogInViewModel
                {
                    Success = false
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new LogInViewModel
                {
                    Success = false
                };
            }
        }

        public LogInViewModel LogOut()
        {
            try
            {
                var request = new ObsaVia.DTO.Device.LogInRequest();
                // CommsManager.LogOut does the actual sign-out; the request built above is not
                // passed to it.
                CommsManager.LogOut();
                return new LogInViewModel();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new LogInViewModel
                {
                    Success = false
                };
            }
        }
    }
}
