/*
 * Reply to ParentEmailSentRequest; EmailSent holds the answer for that user.
 */
namespace ObsaVia.DTO.Device
{
    public class ParentEmailSentResponse : Message
    {
        public bool EmailSent { get; set; }
    }
}
