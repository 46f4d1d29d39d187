// Backend stand-in: accounts, terms, genres, subscriptions, support tickets, notifications and
// practice records of the app's backend. Mail (password reset, parent e-mail) and Zendesk tickets
// are kept in memory and logged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvsaRix.Models.Enums;
using Microsoft.AspNetCore.Builder;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.SongLibrary;
using Plan = EvsaRix.Models.Enums.Subscription;

namespace EvsaRix.ApiServer
{
    public static class Accounts
    {
        public const int ConsentAge = 13;
        static readonly string[] GenreNames = { "Choral", "Gospel", "Jazz", "Musical Theatre", "Country", "Pop", "A Capella", "Barbershop", "Bluegrass", "Rock", "Folk", "Other" };
        const string Terms = "EvsaRix terms of use (local stand-in). By using the app you agree to use it for personal singing practice, to upload only music you have the right to use, and that your uploads are processed to build practice parts.";
        // Key that the admin call CreateSpecialSubscription must carry (EVSARIX_ADMIN_KEY overrides it).
        public static readonly string AdminKey = Environment.GetEnvironmentVariable("EVSARIX_ADMIN_KEY") ?? "local-admin-key";
        // The store products that make their buyer a director.
        static readonly string[] DirectorProducts = new[] { Plan.MonthlyDirector, Plan.AnnuallyDirector, Plan.Director_Subscription, Plan.Bundle, Plan.Special_Director_Subscription }
            .Select(p => p.ExtendedDescriptionAttribute()).ToArray();

        public static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            foreach (var culture in new[] { CultureInfo.GetCultureInfo("en-US"), CultureInfo.InvariantCulture })
                if (DateTime.TryParse(text.Trim(), culture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d)) return d.Date;
            return null;
        }

        public static int Age(DateTime dob)
        {
            var today = DateTime.UtcNow.Date;
            int age = today.Year - dob.Year;
            return dob.Date > today.AddYears(-age) ? age - 1 : age;
        }

        public static void Register(WebApplication app, Store store)
        {
            Api.On<RegisterRequest>((r, c) =>
            {
                var res = new RegisterResponse();
                if (string.IsNullOrWhiteSpace(r.Email) || string.IsNullOrEmpty(r.Password)) return Api.Fail(res, "Email and password are required");
                if (r.KWSUserId == 0 && !r.Email.Contains('@')) return Api.Fail(res, "Email is not valid");
                if (r.ConfirmPassword != null && r.ConfirmPassword != r.Password) return Api.Fail(res, "The password and confirmation password do not match.");
                if (c.Store.UserByLogin(r.Email) != null) return Api.Fail(res, "Email already in use");
                var dob = ParseDate(r.DateOfBirth);
                var kws = c.Store.KwsAccounts.FirstOrDefault(k => k.Id == r.KWSUserId);
                if (r.KWSUserId != 0 && kws == null) return Api.Fail(res, "Unknown child account");
                c.Store.Users.Add(new User
                {
                    Id = Guid.NewGuid().ToString(), Email = r.Email.Trim(), Password = r.Password, FirstName = r.FirstName, LastName = r.LastName,
                    FcmToken = r.FCMToken, DateOfBirth = dob ?? kws?.DateOfBirth, KwsUserId = r.KWSUserId, ParentEmail = kws?.ParentEmail,
                    IsMinor = r.KWSUserId != 0 || (dob != null && Age(dob.Value) < ConsentAge),
                    PushNotificationsEnabled = r.PushNotificatoinsEnabled, TermsAgreed = r.TermsAgreed
                });
                Console.WriteLine($"[account] registered {r.Email}");
                return res;
            });

            Api.On<LogInRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email ?? r.Auth_Username);
                if (u == null || u.Password != (r.Password ?? r.Auth_Password) || u != c.User)
                    return Api.Fail(new LogInResponse { Login_Success = false }, "The user name or password is incorrect.");
                return new LogInResponse
                {
                    Login_Success = true, UserId = u.Id, Login_Email = u.Email, FirstName = u.FirstName, LastName = u.LastName,
                    EmailConfirmed = true, TermsAgreed = u.TermsAgreed, FCMToken = u.FcmToken,
                    IsSubscribed = u.Subscribed, EndDate = u.SubscriptionEnd, SubscriptionID = u.SubscriptionId,
                    IsDirector = u.IsDirector, IsSpecial = u.IsSpecial, HasPurchaseToken = !string.IsNullOrEmpty(u.PurchaseToken),
                    ParentEmailSent = u.ParentEmailSent
                };
            });

            Api.On<AccountRequest>((r, c) => new AccountResponse
            {
                Email = c.User.Email, FirstName = c.User.FirstName, LastName = c.User.LastName,
                DateOfBirth = c.User.DateOfBirth?.ToString(CultureInfo.GetCultureInfo("en-US")), IsSubscribed = c.User.Subscribed
            });

            Api.On<UpdateRequest>((r, c) =>
            {
                var u = c.User;
                if (!string.IsNullOrWhiteSpace(r.Email) && !string.Equals(r.Email.Trim(), u.Email, StringComparison.OrdinalIgnoreCase))
                {
                    if (c.Store.UserByLogin(r.Email) != null) return Api.Fail(new UpdateResponse(), "Email already in use");
                    if (!u.IsMinor && !r.Email.Contains('@')) return Api.Fail(new UpdateResponse(), "Email is not valid");
                    u.Email = r.Email.Trim();
                }
                if (r.FirstName != null) u.FirstName = r.FirstName;
                if (r.LastName != null) u.LastName = r.LastName;
                u.DateOfBirth = ParseDate(r.DateOfBirth) ?? u.DateOfBirth;
                if (!string.IsNullOrEmpty(r.Password) && r.Password != "**********") u.Password = r.Password;
                return new UpdateResponse { FirstName = u.FirstName, LastName = u.LastName, Update_Success = true };
            });

            Api.On<UpdateFCMRequest>((r, c) => { c.User.FcmToken = r.FCMToken; return new UpdateFCMResponse { Update_Success = true }; });

            Api.On<IsMinorRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email);
                return u == null ? Api.Fail(new IsMinorResponse(), "No account with that e-mail") : new IsMinorResponse { IsMinor = u.IsMinor };
            });

            Api.On<ForgotPasswordRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email);
                if (u == null) return Api.Fail(new ForgotPasswordResponse(), "No account with that e-mail");
                c.Store.Mail(u.Email, "Reset your EvsaRix password", $"Reset code {Guid.NewGuid():N} for {u.Email}");
                return new ForgotPasswordResponse { Password_Success = true };
            });

            Api.On<ResendRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email);
                if (u == null) return Api.Fail(new ResendResponse(), "No account with that e-mail");
                c.Store.Mail(u.Email, "Confirm your EvsaRix e-mail", $"Confirmation for {u.Email}");
                return new ResendResponse { Resend_Success = true };
            });

            Api.On<DeleteUserAccountRequest>((r, c) =>
            {
                var u = c.User;
                c.Store.Users.Remove(u);
                foreach (var t in c.Store.Tokens.Where(t => t.Value == u.Id).ToList()) c.Store.Tokens.Remove(t.Key);
                c.Store.Songs.RemoveAll(s => s.OwnerId == u.Id);
                c.Store.Songbooks.RemoveAll(b => b.CreatedById == u.Id);
                foreach (var b in c.Store.Songbooks) { b.Members.Remove(u.Id); b.SongIds.RemoveAll(id => c.Store.Songs.All(s => s.Id != id)); }
                c.Store.Notifications.RemoveAll(n => n.UserId == u.Id);
                Console.WriteLine($"[account] deleted {u.Email}");
                return new DeleteUserAccountResponse { DeleteSuccess = true };
            });

            Api.On<SendParentEmailRequest>((r, c) =>
            {
                var u = c.Store.UserById(r.UserId) ?? c.User;
                if (string.IsNullOrEmpty(u.ParentEmail)) return Api.Fail(new SendParentEmailResponse(), "No parent e-mail on this account");
                c.Store.Mail(u.ParentEmail, "Your child asks for access to shared songbooks", $"{u.Email} asks for permission to use shared songbooks in EvsaRix.");
                u.ParentEmailSent = true;
                return new SendParentEmailResponse();
            });

            Api.On<ParentEmailSentRequest>((r, c) => new ParentEmailSentResponse { EmailSent = (c.Store.UserById(r.UserId) ?? c.User).ParentEmailSent });

            Api.On<ParentalPermissionRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.ChildEmail);
                if (u == null) return Api.Fail(new ParentalPermissionResponse(), "No account with that e-mail");
                u.ParentEmail = r.ParentEmail;
                u.DateOfBirth = ParseDate(r.DateOfBirth) ?? u.DateOfBirth;
                c.Store.Mail(r.ParentEmail, "Parental permission for EvsaRix", $"{u.Email} asks for your permission.");
                return new ParentalPermissionResponse();
            });

            Api.On<UpdateKidPermissionsRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email) ?? c.User;
                u.PushNotificationsEnabled = r.PushNotificationsEnabled;
                return new UpdateKidPermissionsResponse();
            });

            Api.On<ZendeskRequest>((r, c) =>
            {
                c.Store.Tickets.Add(r);
                Console.WriteLine($"[zendesk] ticket from {r.SenderName} <{r.SenderEmail}>: {r.Subject} - {r.Description}");
                return new ZendeskResponse { responseCode = "201" };
            });

            Api.On<TermsRequest>((r, c) => new TermsResponse { TermsAndConditions = Terms });
            Api.On<TermsAcceptedRequest>((r, c) => { c.User.TermsAgreed = r.TermsAccepted; return new TermsAcceptedResponse { TermsAccepted_Success = true }; });

            Api.On<GenreRequest>((r, c) => new GenreResponse { GenreDTOs = GenreNames.Select((n, i) => new GenreDTO { GenreId = i + 1, Name = n }).ToList() });
            Api.On<UserGenreRequest>((r, c) =>
            {
                var u = c.Store.UserById(r.UserId);
                if (u == null) return Api.Fail(new UserGenreResponse(), "Unknown user");
                var ids = (r.GenreIds ?? new List<int>()).Where(id => id >= 1 && id <= GenreNames.Length).Distinct().ToList();
                u.GenreIds = ids;
                return new UserGenreResponse { UserGenreDTOs = ids.Select(_ => new UserGenreDTO()).ToList() };
            });

            // Subscriptions: only what the app reports from the store, or an admin's special grant.
            Api.On<SubscriptionRequest>((r, c) =>
            {
                var u = c.User;
                c.Store.SubscriptionRecords.Add(r);
                if (string.IsNullOrEmpty(r.PurchaseId) && string.IsNullOrEmpty(r.PurchaseToken))
                    return Api.Fail(new SubscriptionResponse(), "No purchase given");
                if (r.EndDate != null && r.EndDate <= DateTime.UtcNow)
                    return Api.Fail(new SubscriptionResponse { EndDate = r.EndDate }, "The subscription has expired");
                u.SubscriptionId = "sub-" + c.Store.NextId();
                u.ProductId = r.ProductId ?? r.Code;
                u.PurchaseToken = r.PurchaseToken;
                u.IsDirector = DirectorProducts.Contains(u.ProductId);
                u.SubscriptionEnd = r.EndDate ?? DateTime.UtcNow.AddMonths(1);
                u.IsSpecial = false;
                Console.WriteLine($"[subscription] {u.Email}: {u.ProductId} until {u.SubscriptionEnd:u}");
                return new SubscriptionResponse { SubscriptionSuccess = true, SubscriptionID = u.SubscriptionId, EndDate = u.SubscriptionEnd, IsDirector = u.IsDirector, IsSpecial = false };
            });

            // Sent when the App Store reports no purchase: a store subscription ends, a special one stays.
            Api.On<UpdateSubscriptionRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email);
                if (u == null) return Api.Fail(new UpdateSubscriptionResponse(), "No account with that e-mail");
                if (!u.IsSpecial && u.Subscribed) u.SubscriptionEnd = DateTime.UtcNow;
                return new UpdateSubscriptionResponse { SubscriptionSuccess = u.Subscribed };
            });

            Api.On<SetSubscriptionRequest>((r, c) =>
            {
                var u = c.Store.UserByLogin(r.Email);
                if (u == null) return Api.Fail(new UpdateSubscriptionResponse(), "No account with that e-mail");
                u.IsDirector = r.isDirector;
                if (!r.isUser && !r.isDirector) u.SubscriptionEnd = DateTime.UtcNow;
                return new UpdateSubscriptionResponse { SubscriptionSuccess = u.Subscribed };
            });

            Api.On<AppBillingPurchaseRequest>((r, c) =>
            {
                c.Store.PurchaseHistory.AddRange(r.AppBillingPurchases ?? new List<AppBillingPurchase>());
                return new AppBillingPurchaseResponse { hasSaved = true };
            });

            Api.On<CreateSpecialSubscriptionRequest>((r, c) =>
            {
                if (r.HHApiKey != AdminKey) return Api.Fail(new CreateSpecialSubscriptionResponse(), "Invalid API key");
                var u = c.Store.UserByLogin(r.Email);
                if (u == null) return Api.Fail(new CreateSpecialSubscriptionResponse(), "No account with that e-mail");
                var end = ParseDate(r.EndDate);
                if (end == null || end <= DateTime.UtcNow) return Api.Fail(new CreateSpecialSubscriptionResponse(), "EndDate must be a future date");
                u.SubscriptionEnd = end; u.IsSpecial = true; u.IsDirector = r.IsDirector; u.SubscriptionId = "special-" + c.Store.NextId();
                if (!string.IsNullOrEmpty(r.Firstname)) u.FirstName = r.Firstname;
                if (!string.IsNullOrEmpty(r.Lastname)) u.LastName = r.Lastname;
                Console.WriteLine($"[subscription] special for {u.Email} until {end:u}");
                return new CreateSpecialSubscriptionResponse { SubscriptionSuccess = true };
            });

            Api.On<GooglePlayUpdateRequest>((r, c) =>
            {
                Console.WriteLine($"[subscription] Google Play notification {r.subscriptionNotification?.notificationType} for {r.subscriptionNotification?.subscriptionId}");
                return new GooglePlayUpdateResponse();
            });

            // Notifications: the unread ones of the caller.
            Api.On<NotificationRequest>((r, c) => new NotificationResponse
            {
                All = c.Store.Notifications.Where(n => n.UserId == c.User.Id && !n.Read)
                    .Select(n => new NotificationDTO { NotificationID = n.Id, Message = n.Text, DateCreated = n.Created, ActionURL = n.ActionUrl }).ToList()
            });
            Api.On<NotificationMarkingRequest>((r, c) =>
            {
                var n = c.Store.Notifications.FirstOrDefault(n => n.Id == r.NotificationId && n.UserId == c.User.Id);
                if (n == null) return Api.Fail(new NotificationMarkingResponse(), "Notification not found");
                n.Read = true;
                return new NotificationMarkingResponse();
            });
            Api.On<NotificationMarkingAllRequest>((r, c) =>
            {
                c.Store.Notifications.Where(n => n.UserId == c.User.Id).ToList().ForEach(n => n.Read = true);
                return new NotificationMarkingAllResponse();
            });

            // Practice sessions and recordings.
            Api.On<CreatePracticeRequest>((r, c) =>
            {
                var p = new PracticeResponse
                {
                    PracticeId = c.Store.NextId(), UserId = c.User.Id, SongLibraryId = r.SongLibraryId, SongbookId = r.SongbookId, PartId = r.PartId,
                    PartName = r.PartName, StartAt = r.StartAt, EndAt = r.EndAt, SongStartAt = r.SongStartAt, SongEndAt = r.SongEndAt, IsRecording = r.IsRecording
                };
                c.Store.Practices.Add(p);
                return p;
            });
            Api.On<UpdatePracticeRequest>((r, c) =>
            {
                var p = c.Store.Practices.FirstOrDefault(p => p.PracticeId == r.PracticeId && p.UserId == c.User.Id);
                if (p == null) return Api.Fail(new PracticeResponse(), "Practice not found");
                p.EndAt = r.EndAt ?? p.EndAt;
                p.SongEndAt = r.SongEndAt ?? p.SongEndAt;
                return p;
            });
            Api.On<UploadRecordingRequest>((r, c) =>
            {
                if (r.FileBytes == null || r.FileBytes.Length == 0) return Api.Fail(new UploadRecordingResponse(), "The recording is empty");
                r.Email = c.User.Email;
                c.Store.Recordings.Add(r);
                Console.WriteLine($"[practice] recording '{r.SongName}' from {c.User.Email}, {r.FileBytes.Length} bytes");
                return new UploadRecordingResponse();
            });
        }
    }
}
