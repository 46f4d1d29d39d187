/*
 * Unauthenticated request that resends the account confirmation email for Email.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/ResendConfirmationEmail", typeof(ResendResponse))]
    public class ResendRequest : Message
    {
        public string Email { get; set; }
    }
}
