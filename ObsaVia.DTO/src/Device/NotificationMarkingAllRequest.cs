/*
 * Authenticated request that marks all notifications of Email as read.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Notification/MarkAllAsRead", typeof(NotificationMarkingAllResponse))]
    public class NotificationMarkingAllRequest : Message
    {
        public string Email { get; set; }
    }
}
