/*
 * Sends notification read-marking requests for a user's email to the server. Both methods discard
 * the response and only report failures through Crashes.TrackError, so callers never learn whether
 * the marking took effect.
 */
using System;

using Microsoft.AppCenter.Crashes;

using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;

using static EvsaRix.App.Enigne.Manager;


namespace EvsaRix.BLL.Notifications
{
    public class Notifications
    {
       /// <summary>
       /// Marks the single notification with this id for the given email. MarkAllAsRead below sends
       /// only the email.
       /// </summary>
       public void MarkAsRead(string Email, int NotificationId)
        {
            try
            {
                var request = new NotificationMarkingRequest()
                {
                    Email = Email,
                    NotificationId = NotificationId
                };

                CommsManager.SendAndReceive<NotificationMarkingResponse, NotificationMarkingRequest>(request, 240);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void MarkAllAsRead(string Email)
        {
            try
            {
                var request = new NotificationMarkingAllRequest()
                {
                    Email = Email
                };

                CommsManager.SendAndReceive<NotificationMarkingAllResponse, NotificationMarkingAllRequest>(request, 240);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
