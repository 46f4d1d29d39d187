/*
 * Two requests share one response type that reports success in a single flag. One carries only an
 * email, and the other also carries user and director flags.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/UpdateUserSubscription", typeof(UpdateSubscriptionResponse))]
    public class UpdateSubscriptionRequest : Message
    {
        public string Email { get; set; }
    }

    [ApiCall(false, "/api/Account/SetSubscription", typeof(UpdateSubscriptionResponse))]
    public class SetSubscriptionRequest : Message
    {
        public string Email { get; set; }
        public bool isUser { get; set; }
        public bool isDirector { get; set; }
    }

    public class UpdateSubscriptionResponse : Message
    {
        public bool SubscriptionSuccess { get; set; }
    }
}
