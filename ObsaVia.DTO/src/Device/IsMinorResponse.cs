/*
 * Reply to IsMinorRequest; IsMinor holds the answer for that email.
 */
namespace ObsaVia.DTO.Device
{
    public class IsMinorResponse : Message
    {
        public bool IsMinor { get; set; }
    }
}
