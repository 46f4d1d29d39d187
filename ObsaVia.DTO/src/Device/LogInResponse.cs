/*
 * Reply to LogInRequest, describing the signed-in user's identity, account state and subscription.
 */
using System;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Offlineable: the cached copy, with the request's Auth_* copied in, restores the session
    /// offline.
    /// </summary>
    public class LogInResponse : Message, Offlineable
    {
        public bool Login_Success { get; set; }
        public string UserId { get; set; }
        public string Login_Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Nullable, so a missing confirmation state stays distinct from false.
        /// </summary>
        public bool? EmailConfirmed { get; set; }
        public bool TermsAgreed { get; set; }
        /// <summary>
        /// The same push token field that RegisterRequest and UpdateFCMRequest send.
        /// </summary>
        public string FCMToken { get; set; }
        public bool IsSubscribed { get; set; }
        /// <summary>
        /// Nullable, so a subscription without an end date stays distinct from any date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string SubscriptionID { get; set; }
        public bool IsDirector { get; set; }
        public bool IsSpecial { get; set; }
        public bool HasPurchaseToken { get; set; }
        public bool ParentEmailSent { get; set; }
    }
}
