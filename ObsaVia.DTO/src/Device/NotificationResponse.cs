using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// The user's unread notifications.
    /// </summary>
    public class NotificationResponse : Message
    {
        public List<NotificationDTO> All { get; set; }
    }
}
