/*
 * Carries a Google Play subscription update notification, with subscription details in a nested
 * object. Unlike the other requests in this namespace, it does not derive from Message.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Subscription/GooglePlayUpdate", typeof(GooglePlayUpdateResponse))]
    public class GooglePlayUpdateRequest
    {
        public string version { get; set; }
        public string packageName { get; set; }
        /// <summary>
        /// The event time arrives as a string of milliseconds, not as a number or DateTime.
        /// </summary>
        public string eventTimeMillis { get; set; }
        public GoogePlayUpdateSubscriptionNotification subscriptionNotification { get; set; }
    }

    public class GoogePlayUpdateSubscriptionNotification
    {
        public string version { get; set; }
        public string notificationType { get; set; }
        public string purchaseToken { get; set; }
        public string subscriptionId { get; set; }
    }
}
