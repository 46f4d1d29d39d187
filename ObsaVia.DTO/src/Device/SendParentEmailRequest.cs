/*
 * Authenticated request that sends the parent email for the user UserId.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/SendParentEmail", typeof(SendParentEmailResponse))]
    public class SendParentEmailRequest : Message
    {
        public string UserId { get; set; }
    }
}
