// Backend stand-in: the "KWS" child-account service under /kws/ (age gate, minors' accounts,
// login, profile, parent permission requests, password reset); a new child gets a generated
// display name. JSON in and out, field names as in
// the app's view models (AgeGateViewModel, CreateMinorsAccountViewModel, AuthorizationDetailsViewModel,
// KWSUserProfileViewModel). Mail to parents is kept in memory and logged; the link in a permission
// mail grants the permission.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvsaRix.ApiServer
{
    public static class Kws
    {
        const int ExpiresIn = 315360000;

        public static void Register(WebApplication app, Store store)
        {
            // Age gate: GET age-gate?dob= with the date in any en-US or ISO form.
            app.MapGet("/kws/age-gate", (string dob) => Reply(store, () =>
            {
                var date = Accounts.ParseDate(dob);
                if (date == null || date > DateTime.UtcNow) return Error("Invalid date of birth");
                int age = Accounts.Age(date.Value);
                return new { Success = true, country = "US", consentAgeForCountry = Accounts.ConsentAge, age, isMinor = age < Accounts.ConsentAge, ErrorMessage = new List<string>() };
            }));

            // Minor's account: { username, password, dateOfBirth ("yyyy-MM-dd"), parentEmail }.
            Map(app, store, "/kws/users", (b, ctx) =>
            {
                string username = ((string)b["username"])?.Trim(), password = (string)b["password"], parentEmail = ((string)b["parentEmail"])?.Trim();
                var dob = DateTime.TryParseExact((string)b["dateOfBirth"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null;
                var errors = new List<string>();
                if (string.IsNullOrEmpty(username) || username.Length < 3 || username.Contains('@')) errors.Add("Username must be at least 3 characters and not an e-mail");
                else if (store.KwsAccounts.Any(k => string.Equals(k.Username, username, StringComparison.OrdinalIgnoreCase)) || store.UserByLogin(username) != null) errors.Add("Username already taken");
                if (string.IsNullOrEmpty(password) || password.Length < 6) errors.Add("Password must be at least 6 characters");
                if (dob == null) errors.Add("Invalid date of birth");
                else if (Accounts.Age(dob.Value) >= Accounts.ConsentAge) errors.Add("Only children under 13 need a child account");
                if (string.IsNullOrEmpty(parentEmail) || !parentEmail.Contains('@')) errors.Add("Invalid parent e-mail");
                if (errors.Any()) return new { Success = false, ErrorMessage = errors };
                var kid = new KwsAccount { Id = 100000 + store.NextId(), Username = username, Password = password, DateOfBirth = dob.Value, ParentEmail = parentEmail, CreatedAt = DateTime.UtcNow, DisplayName = NewDisplayName(store) };
                store.KwsAccounts.Add(kid);
                store.Mail(parentEmail, "Your child created an EvsaRix account", $"{username} signed up to EvsaRix with this address as the parent's e-mail.");
                var token = Issue(store, kid);
                return new
                {
                    Success = true, access_token = token, code = Guid.NewGuid().ToString("N"), DisplayName = kid.DisplayName, exp = Now() + ExpiresIn, expires_in = ExpiresIn,
                    iat = Now(), parentEmail, refresh_token = Guid.NewGuid().ToString("N"), userId = kid.Id, scope = "user", signUpCountry = kid.Country,
                    token_type = "bearer", ErrorMessage = new List<string>(), PushNotificatoinsEnabled = kid.Permissions.Contains("enablenotifications")
                };
            });

            // Login: { username, password }.
            Map(app, store, "/kws/login", (b, ctx) =>
            {
                var kid = store.KwsAccounts.FirstOrDefault(k => string.Equals(k.Username, ((string)b["username"])?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (kid == null || kid.Password != (string)b["password"]) return Error("The username or password is incorrect");
                return new
                {
                    Success = true, access_token = Issue(store, kid), expires_in = ExpiresIn, refresh_token = Guid.NewGuid().ToString("N"), token_type = "bearer",
                    userId = kid.Id, iat = Now(), exp = Now() + ExpiresIn, scope = "user", parentEmail = kid.ParentEmail, permissions = kid.Permissions.ToList(),
                    signUpCountry = kid.Country, ErrorMessage = new List<string>()
                };
            });

            // Profile of the token's own account.
            app.MapGet("/kws/users/{id:int}", (int id, HttpContext ctx) => Reply(store, () =>
            {
                var kid = Authorised(store, ctx, id);
                if (kid == null) return Error("Not authorised");
                return new
                {
                    Success = true, email = kid.Email, firstName = (string)null, lastName = (string)null, country = kid.Country, id = kid.Id,
                    dateOfBirth = kid.DateOfBirth.ToString("yyyy-MM-dd"), language = "en", username = kid.Username,
                    permissions = new { addSong = kid.Permissions.Contains("addSong"), groupSharing = kid.Permissions.Contains("groupSharing"), pushNotifications = kid.Permissions.Contains("enablenotifications") },
                    actionPushNotification = kid.Permissions.Contains("enablenotifications"), activationCreatedAt = kid.CreatedAt, createdAt = kid.CreatedAt,
                    consentAgeForCountry = Accounts.ConsentAge, isMinor = Accounts.Age(kid.DateOfBirth) < Accounts.ConsentAge, parentEmail = kid.ParentEmail,
                    parentState = new { verified = kid.Permissions.Any(), expired = false, rejected = false, idVerified = false, deleted = false },
                    ErrorMessage = new List<string>()
                };
            }));

            // Ask the parent for permissions: { permissions: ["addSong"] }.
            Map(app, store, "/kws/users/{id:int}/request-permissions", (b, ctx) =>
            {
                var kid = Authorised(store, ctx, int.Parse((string)ctx.Request.RouteValues["id"]));
                if (kid == null) return Error("Not authorised");
                var wanted = b["permissions"]?.ToObject<List<string>>() ?? new List<string>();
                if (!wanted.Any()) return Error("No permission named");
                foreach (var p in wanted.Where(p => !kid.RequestedPermissions.Contains(p))) kid.RequestedPermissions.Add(p);
                var baseUrl = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
                store.Mail(kid.ParentEmail, $"{kid.Username} asks for permission",
                    $"Grant {string.Join(", ", wanted)}: {baseUrl}/kws/users/{kid.Id}/grant?permissions={Uri.EscapeDataString(string.Join(",", wanted))}");
                return new { Success = true, ErrorMessage = new List<string>() };
            });

            // The parent's link from the permission mail.
            app.MapGet("/kws/users/{id:int}/grant", (int id, string permissions) => Reply(store, () =>
            {
                var kid = store.KwsAccounts.FirstOrDefault(k => k.Id == id);
                var granted = (permissions ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Where(p => kid?.RequestedPermissions.Contains(p) == true).ToList();
                if (!granted.Any()) return Error("Nothing to grant");
                kid.Permissions.AddRange(granted.Except(kid.Permissions));
                Console.WriteLine($"[kws] parent granted {string.Join(", ", granted)} to {kid.Username}");
                return new { Success = true, ErrorMessage = new List<string>() };
            }));

            // The child's own e-mail address, for the token's account: { email }.
            Map(app, store, "/kws/users/{id:int}/email", (b, ctx) =>
            {
                var kid = Authorised(store, ctx, int.Parse((string)ctx.Request.RouteValues["id"]));
                if (kid == null) return Error("Not authorised");
                var email = ((string)b["email"])?.Trim();
                if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Error("Invalid e-mail");
                kid.Email = email;
                return new { Success = true, ErrorMessage = new List<string>() };
            });

            // Password reset goes to the parent: { username }.
            Map(app, store, "/kws/password/forgot", (b, ctx) =>
            {
                var kid = store.KwsAccounts.FirstOrDefault(k => string.Equals(k.Username, ((string)b["username"])?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (kid == null) return Error("Unknown username");
                store.Mail(kid.ParentEmail, $"Password reset for {kid.Username}", $"Reset code {Guid.NewGuid():N}");
                return new { Success = true, ErrorMessage = new List<string>() };
            });
        }

        static void Map(WebApplication app, Store store, string path, Func<JObject, HttpContext, object> handler) =>
            app.MapPost(path, async (HttpContext ctx) =>
            {
                var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                JObject body;
                try { body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text); }
                catch (JsonException) { return Results.Text(JsonConvert.SerializeObject(Error("Invalid JSON")), "application/json", statusCode: 400); }
                return Reply(store, () => handler(body, ctx));
            });

        static IResult Reply(Store store, Func<object> handler)
        {
            object result;
            lock (store.Gate) result = handler();
            var success = (bool)JObject.FromObject(result)["Success"];
            return Results.Text(JsonConvert.SerializeObject(result), "application/json", statusCode: success ? 200 : 400);
        }

        // The service names a child's account itself, so that the name shown to others says
        // nothing about the child: a word pair and a number, not yet given to another child.
        static readonly string[] Adjectives = { "Bright", "Happy", "Brave", "Calm", "Lucky", "Swift", "Merry", "Sunny" };
        static readonly string[] Nouns = { "Alto", "Tenor", "Robin", "Lark", "Melody", "Chorus", "Echo", "Harmony" };
        static readonly Random Names = new();

        static string NewDisplayName(Store store)
        {
            string name;
            do name = Adjectives[Names.Next(Adjectives.Length)] + Nouns[Names.Next(Nouns.Length)] + Names.Next(10, 100);
            while (store.KwsAccounts.Any(k => k.DisplayName == name));
            return name;
        }

        static object Error(string message) => new { Success = false, ErrorMessage = new List<string> { message } };

        static string Issue(Store store, KwsAccount kid)
        {
            var token = Guid.NewGuid().ToString("N");
            store.KwsTokens[token] = kid.Id;
            return token;
        }

        static KwsAccount Authorised(Store store, HttpContext ctx, int id)
        {
            string auth = ctx.Request.Headers.Authorization;
            var token = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            return token != null && store.KwsTokens.TryGetValue(token, out var owner) && owner == id ? store.KwsAccounts.FirstOrDefault(k => k.Id == id) : null;
        }

        static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
