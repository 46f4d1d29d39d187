namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Sent by the engine's poller, not through the queue.
    /// </summary>
    [ApiCall(true, "/api/Notification/GetNotifications", typeof(NotificationResponse))]
    public class NotificationRequest : Message
    {
        public string Email { get; set; }
    }
}
