/*
 * Reply to ForgotPasswordRequest; Password_Success is the outcome flag for the reset.
 */
namespace ObsaVia.DTO.Device
{
    public class ForgotPasswordResponse : Message
    {
        public bool Password_Success { get; set; }
    }
}
