namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Not authenticated: the user does not exist yet. Email is a username for child accounts.
    /// </summary>
    [ApiCall(false, "/api/Account/Register", typeof(RegisterResponse))]
    public class RegisterRequest : Message
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FCMToken { get; set; }
        public string DateOfBirth { get; set; }
        public int KWSUserId { get; set; }
        public bool PushNotificatoinsEnabled { get; set; }
        public bool TermsAgreed { get; set; }
    }
}
