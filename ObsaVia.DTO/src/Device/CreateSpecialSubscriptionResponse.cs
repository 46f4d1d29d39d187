/*
 * Reply to the special subscription request, holding only a success flag.
 */
namespace ObsaVia.DTO.Device
{
    public class CreateSpecialSubscriptionResponse : Message
    {
        public bool SubscriptionSuccess { get; set; }
    }
}
