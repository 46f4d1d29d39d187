/*
 * Request to create a special subscription from an API key and personal details. Every date,
 * including birth, start and end, travels as a plain string, so no date format is enforced here.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Subscription/CreateSpecialSubscription", typeof(CreateSpecialSubscriptionResponse))]
    public class CreateSpecialSubscriptionRequest : Message
    {
        public string HHApiKey { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string DateOfBirth { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public bool IsDirector { get; set; }
    }
}
