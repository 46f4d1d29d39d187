/*
 * Plain data classes for account, age-gate, login, registration and token handling. Most pair a
 * Success flag with an ErrorMessage list, so one object can carry either a result or the reasons
 * it failed. Only User and ZendeskViewModel inherit anything. User is a DBModel keyed by its
 * Username for the local database, and ZendeskViewModel extends the device Message type. Apart
 * from that key, the classes hold no logic, so every rule about filling them lives in the code
 * that builds them.
 */
using EvsaRix.LocalDB;
using EvsaRix.Models.Session;
using System;
using System.Collections.Generic;

namespace EvsaRix.Models.Account
{
    public class AccountViewModel 
    {
        public Boolean Success { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string FCMToken { get; set; }
        public bool IsSubscribed { get; set; }

        /// <summary>
        /// Date of birth is kept as text here, unlike RegisterViewModel.DateOfBirth, which is a
        /// DateTime.
        /// </summary>
        public string DateOfBirth { get; set; }
        public List<string> ErrorMessage { get; set; }


    }
    public class AgeGateViewModel
    {
        public bool Success { get; set; }
        public string country { get; set; }
        /// <summary>
        /// consentAgeForCountry and age are plain ints, so an unset value reads as 0 rather than as
        /// missing.
        /// </summary>
        public int consentAgeForCountry { get; set; }
        public int age { get; set; }
        public bool isMinor { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
    public class CreateMinorsAccountViewModel
    {
        public bool Success { get; set; }
        /// <summary>
        /// These snake_case names match the standard OAuth 2.0 token response fields access_token,
        /// token_type, expires_in, refresh_token and scope.
        /// </summary>
        public string access_token { get; set; }
        public string code { get; set; }
        public string DisplayName { get; set; }
        public int exp { get; set; }
        public int expires_in { get; set; }
        public int iat { get; set; }
        public string parentEmail { get; set; }
        public string refresh_token { get; set; }
        public int userId { get; set; }
        public string scope { get; set; }
        public string signUpCountry { get; set; }
        public string token_type { get; set; }
        public List<string> ErrorMessage { get; set; }
        /// <summary>
        /// Initialised to false explicitly, which is also the default for bool.
        /// </summary>
        public bool PushNotificatoinsEnabled { get; set; } =false;

    }

    /// <summary>
    /// Carries the same token fields as CreateMinorsAccountViewModel, plus a permissions list, but
    /// has no code or DisplayName.
    /// </summary>
    public class AuthorizationDetailsViewModel
    {
        public bool Success { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
        public int userId { get; set; }
        public int iat { get; set; }
        public int exp { get; set; }
        public string scope { get; set; }
        public string parentEmail { get; set; }
        public List<string> permissions { get; set; }
        public string signUpCountry { get; set; }
        public List<string> ErrorMessage { get; set; }
    }

    /// <summary>
    /// Each flag is nullable, so null means the value was not supplied, which is distinct from an
    /// explicit false.
    /// </summary>
    public class Permissions
    {
        public Boolean? addSong { get; set; }
        public Boolean? groupSharing { get; set; }
        public Boolean? pushNotifications { get; set; }
    }

    /// <summary>
    /// Every flag is nullable, so each state can be unknown as well as true or false.
    /// </summary>
    public class ParentState
    {
        public Boolean? verified { get; set; }
        public Boolean? expired { get; set; }
        public Boolean? rejected { get; set; }
        public Boolean? idVerified { get; set; }
        public Boolean? deleted { get; set; }
    }
    /// <summary>
    /// Profile record whose permissions and parentState reuse the nullable-flag classes above; id
    /// and consentAgeForCountry are plain ints and read 0 when unset.
    /// </summary>
    public class KWSUserProfileViewModel
    {
        public bool Success { get; set; }
        public string email { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string city { get; set; }
        public string postalCode { get; set; }
        public string streetAddress { get; set; }
        public string country { get; set; }
        public Boolean? actionPushNotification { get; set; }
        public int id { get; set; }
        public string dateOfBirth { get; set; }
        public string language { get; set; }
        public Permissions permissions { get; set; }
        public string username { get; set; }
        public DateTime? activationCreatedAt { get; set; }
        public DateTime? createdAt { get; set; }
        public int consentAgeForCountry { get; set; }
        public Boolean? isMinor { get; set; }
        public string parentEmail { get; set; }
        public ParentState parentState { get; set; }
        public List<string> ErrorMessage { get; set; }
        
    }
    public class PermissionsViewModel
    {
        public Boolean Success { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
    public class UpdateKWSUserViewModel
    {
        public Boolean Success { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
    /// <summary>
    /// Joins a device token with the minor flag, the email and the numeric KWSUserId for one user.
    /// </summary>
    public class FCMTokenViewModel
    {
        public Boolean Success { get; set; }
        public Boolean IsMinor { get; set; }
        public string Email { get; set; }
        public int KWSUserId { get; set; }
        public string FCMToken { get; set; }
        public List<string> ErrorMessage { get; set; }

    }
    /// <summary>
    /// Unlike its neighbours it has no ErrorMessage list, so only Success reports failure.
    /// </summary>
    public class IsMinorViewModel
    {
        public Boolean Success { get; set; }
        public bool IsMinor { get; set; }

    }

    public class DeleteViewModel
    {
        public Boolean Success { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
    public class ForgotPasswordViewModel
    {
        public Boolean Success { get; set; }
        public List<string> ErrorMessage { get; set; }
    }

    /// <summary>
    /// EndDate is nullable, so a login without an end date leaves it null instead of
    /// DateTime.MinValue.
    /// </summary>
    public class LogInViewModel 
    {
        public Boolean Success { get; set; }
        public List<string> ErrorMessage { get; set; }
        public bool TermsAgreed { get; set; }
        public bool HasPurchaseToken { get; set; }
        public bool IsSubscribed { get; set; }
        public DateTime? EndDate { get; set; }
        public string UserId { get; set; }
        public string FCMToken { get; set; }

    }

    /// <summary>
    /// DateOfBirth is a non-nullable DateTime, so an unset value is DateTime.MinValue.
    /// </summary>
    public class RegisterViewModel 
    {
        public string Email { get; set; }
        public Boolean Success { get; set; }
        public bool LoadMarketing { get; set; }
        public List<string> ErrorMessage { get; set; }
        public bool ViewDirectorsSubscriptionOptions { get; set; }

        public bool HideSubscriptionSwitchLink { get; set; }
        public bool SkipSubscriptionPage { get; set; }
        public DateTime DateOfBirth { get; set; }
    }

    public class TermsViewModel 
    {
        public Boolean Success { get; set; }
        public string TermsAndConditionText { get; set; }
        public List<string> ErrorMessage { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// Local-database record whose key is Username; two User objects with the same Username map to
    /// the same key, and a null Username yields a null key.
    /// </summary>
    public class User : DBModel
    {
        public string Username { get; set; }

        public override string GetPrimaryKey()
        {
            return Username;
        }
    }

    /// <summary>
    /// Adds a subject and a description to the fields inherited from the device Message type.
    /// </summary>
    public class ZendeskViewModel : ObsaVia.DTO.Device.Message
    {
        public string Subject { get; set; }
        public string Description { get; set; }
    }
}
