/*
 * Unauthenticated request that asks for a password reset for Email.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/ForgotPassword", typeof(ForgotPasswordResponse))]
    public class ForgotPasswordRequest : Message
    {
        public string Email { get; set; }
    }
}
