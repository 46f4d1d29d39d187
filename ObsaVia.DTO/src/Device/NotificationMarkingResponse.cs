/*
 * Reply to NotificationMarkingRequest; only the base Message fields report the outcome.
 */
namespace ObsaVia.DTO.Device
{
    public class NotificationMarkingResponse : Message
    {
    }
}
