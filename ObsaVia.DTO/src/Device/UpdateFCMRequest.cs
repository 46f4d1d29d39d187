/*
 * Authenticated request that updates the push token FCMToken for UserId, together with KWSUserId
 * and IsMinor.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/UpdateFCM", typeof(UpdateFCMResponse))]
    public class UpdateFCMRequest : Message
    {
        public int KWSUserId { get; set; }
        public string UserId { get; set; }
        public string FCMToken { get; set; }
        public bool IsMinor { get; set; }
    }
}
