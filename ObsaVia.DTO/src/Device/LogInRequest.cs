namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Callers also set Auth_Username/Auth_Password, so the engine fetches the token first.
    /// </summary>
    [ApiCall(true, "/api/Account/Login", typeof(LogInResponse))]
    public class LogInRequest : Message
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
