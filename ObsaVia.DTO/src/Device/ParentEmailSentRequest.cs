/*
 * Authenticated request asking whether the parent email for UserId has been sent.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/ParentEmailSent", typeof(ParentEmailSentResponse))]
    public class ParentEmailSentRequest : Message
    {
        public string UserId { get; set; }
    }
}
