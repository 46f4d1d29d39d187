/*
 * Reply to NotificationMarkingAllRequest; only the base Message fields report the outcome.
 */
namespace ObsaVia.DTO.Device
{
    public class NotificationMarkingAllResponse : Message
    {
    }
}
