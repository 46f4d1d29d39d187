/*
 * Local-database models for received notifications keyed by MessageID, plus a wrapper list and a
 * view model for showing them.
 */
using System;
using System.Collections.Generic;
using EvsaRix.LocalDB;

namespace EvsaRix.Models.Notifications
{
    public class MobileNotificationModel : DBModel
    {
        public string Message { get; set; }

        public string MessageID { get; set; }

        public DateTime CreateDate { get; set; }

        public string LibraryId { get; set; }

        public DateTime LocalizedCreateDate
        {
            // Treats CreateDate as UTC and converts it on each read, so 12:00 becomes 14:00 on a
            // device at UTC+2; a CreateDate whose Kind is Local makes the conversion throw.
            get { return TimeZoneInfo.ConvertTimeFromUtc(CreateDate, TimeZoneInfo.Local); }
        }

        public override string GetPrimaryKey()
        {
            return this.MessageID;
        }
    }

    public class MobileNotificationList : DBModel
    {
        public override string GetPrimaryKey()
        {
            return "";
        }

        public List<MobileNotificationModel> All { get; set; }
    }

    public class NotificationViewModel
    {
        public List<string> ErrorMessage { get; set; }
        public string DateTimeString { get; set; }
        public String NotificationMessage { get; set; }
        public String UserId  { get;set; }
        public bool IsRead { get; set; }
    }
}
