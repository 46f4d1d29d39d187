/*
 * Reply to ResendRequest; Resend_Success tells whether the confirmation email was resent.
 */
namespace ObsaVia.DTO.Device
{
    public class ResendResponse : Message
    {
        public bool Resend_Success { get; set; }
    }
}
