using System;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// One item of NotificationResponse.All. ActionURL holds the song id the notification is about.
    /// </summary>
    public class NotificationDTO
    {
        public int NotificationID { get; set; }
        public string Message { get; set; }
        public DateTime DateCreated { get; set; }
        public string ActionURL { get; set; }
    }
}
