/*
 * Plain data holders for JSON through Newtonsoft.Json. UserName_AppName pins its keys with
 * JsonProperty, while the other classes rely on their property names matching the payload keys.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace EvsaRix.BLL.Account
{
    public class UserName_AppName
    {
        /// <summary>
        /// The attribute fixes the JSON key, so renaming a property here keeps the serialized names
        /// unchanged.
        /// </summary>
        [JsonProperty("username")]
        public string username { get; set; }
        [JsonProperty("appName")]
        public string appName { get; set; }
        [JsonProperty("permissions")]
        public List<string> permissions { get; set; }
    }

    public class TokenDetails
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
    }

    public class TokenPayLoad
    {
        public int userId { get; set; }
        public int iat { get; set; }
        public int exp { get; set; }
        public string scope { get; set; }
        public string parentEmail { get; set; }
        public string signUpCountry { get; set; }
    }

    public class OAuthCode
    {
        public string code { get; set; }
    }
}
