/*
 * Authenticated request that marks one notification as read; NotificationId matches
 * NotificationDTO.NotificationID.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Notification/MarkAsRead", typeof(NotificationMarkingResponse))]
    public class NotificationMarkingRequest : Message
    {
        public string Email { get; set; }
        public int NotificationId { get; set; }
    }
}
