using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using EvsaRix.Common.Helpers;
using EvsaRix.Models.Account;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvsaRix.BLL.Account
{
    /// <summary>
    /// Client of the child-account ("KWS") service at EnvironmentVariables.KwsPath. Every call is
    /// JSON over HTTP, with the child's token as a Bearer header where the call needs one. A reply
    /// becomes the view model with Success from the HTTP status (unless the body says otherwise)
    /// and ErrorMessage from the body; a failed connection gives Success false.
    /// </summary>
    public class KwsApiManager
    {
        static readonly HttpClient httpClient = new HttpClient();

        const string connectionError = "Could not connect, please check internet connection and try again.";

        /// <summary>
        /// POST login: signs a child in with username and password.
        /// </summary>
        public AuthorizationDetailsViewModel Login(string username, string password)
        {
            return Send<AuthorizationDetailsViewModel>(HttpMethod.Post, "login", null, new { username, password });
        }

        /// <summary>
        /// GET users/{userId}: the child's profile (username, date of birth, parent e-mail,
        /// permissions).
        /// </summary>
        public KWSUserProfileViewModel GetUserProfile(int userId, string token)
        {
            return Send<KWSUserProfileViewModel>(HttpMethod.Get, "users/" + userId, token, null);
        }

        /// <summary>
        /// POST users: creates a child account; dateOfBirth is "yyyy-MM-dd". The service answers
        /// with the generated display name and the new user id.
        /// </summary>
        public CreateMinorsAccountViewModel CreateMinorsAccount(string username, string password, string dateOfBirth, string parentEmail)
        {
            return Send<CreateMinorsAccountViewModel>(HttpMethod.Post, "users", null, new { username, password, dateOfBirth, parentEmail });
        }

        /// <summary>
        /// GET age-gate?dob=: whether a person born on that date is a minor. The date is the text
        /// of a date field (e.g. "March 5, 2001"), sent as "yyyy-MM-dd" when it reads as an en-US
        /// date, otherwise as it is.
        /// </summary>
        public AgeGateViewModel IsMinor(string dateOfBirth)
        {
            DateTime parsed;
            var dob = DateTime.TryParse(dateOfBirth, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out parsed)
                ? parsed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : dateOfBirth;
            return Send<AgeGateViewModel>(HttpMethod.Get, "age-gate?dob=" + Uri.EscapeDataString(dob ?? ""), null, null);
        }

        /// <summary>
        /// POST users/{userId}/request-permissions: asks the parent to grant a permission, e.g.
        /// "addSong".
        /// </summary>
        public PermissionsViewModel RequestPermission(int userId, string token, string permission)
        {
            return Send<PermissionsViewModel>(HttpMethod.Post, "users/" + userId + "/request-permissions", token, new { permissions = new List<string> { permission } });
        }

        /// <summary>
        /// POST users/{userId}/email: gives the child account its own e-mail address.
        /// </summary>
        public UpdateKWSUserViewModel UpdateMinorsEmailAddress(int userId, string token, string email)
        {
            return Send<UpdateKWSUserViewModel>(HttpMethod.Post, "users/" + userId + "/email", token, new { email });
        }

        /// <summary>
        /// POST password/forgot: starts a password reset for a child account (by username).
        /// </summary>
        public ForgotPasswordViewModel ForgotPassword(string username)
        {
            return Send<ForgotPasswordViewModel>(HttpMethod.Post, "password/forgot", null, new { username });
        }

        /// <summary>
        /// Sends one call and maps the reply onto T, whose Success and ErrorMessage members every
        /// KWS view model has.
        /// </summary>
        T Send<T>(HttpMethod method, string path, string token, object body)
        {
            JObject result;
            try
            {
                using (var request = new HttpRequestMessage(method, EnvironmentVariables.KwsPath.TrimEnd('/') + "/" + path))
                {
                    if (token != null)
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    if (body != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    }

                    using (var response = httpClient.SendAsync(request).GetAwaiter().GetResult())
                    {
                        var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        result = Parse(text);

                        if (!response.IsSuccessStatusCode)
                        {
                            result["Success"] = false;
                            if (Value(result, "ErrorMessage") == null)
                            {
                                var message = (string)result["message"] ?? (string)result["Message"] ?? response.ReasonPhrase;
                                result["ErrorMessage"] = new JArray(message);
                            }
                        }
                        else if (Value(result, "Success") == null)
                        {
                            result["Success"] = true;
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                Crashes.TrackError(e);
                result = new JObject { ["Success"] = false, ["ErrorMessage"] = new JArray(connectionError) };
            }

            if (Value(result, "ErrorMessage") == null)
            {
                result["ErrorMessage"] = new JArray();
            }
            return result.ToObject<T>();
        }

        /// <summary>
        /// The member of that name in any letter case, null when absent or null.
        /// </summary>
        static JToken Value(JObject json, string name)
        {
            var value = json.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return value == null || value.Type == JTokenType.Null ? null : value;
        }

        /// <summary>
        /// The body as a JSON object; an empty or non-object body gives an empty object.
        /// </summary>
        static JObject Parse(string text)
        {
            try
            {
                return JToken.Parse(text) as JObject ?? new JObject();
            }
            catch (JsonReaderException)
            {
                return new JObject();
            }
        }
    }
}
