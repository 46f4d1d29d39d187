/*
 * Reply to an FCM update; its only own field is the flag Update_Success.
 */
namespace ObsaVia.DTO.Device
{
    public class UpdateFCMResponse : Message
    {
        public bool Update_Success { get; set; }
    }
}
