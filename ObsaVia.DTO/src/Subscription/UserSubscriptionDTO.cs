/*
 * Serializable record of one user's subscription: a Guid id, the type reference, dates, user id,
 * an error string, status flags, and store purchase details.
 */
using System;

namespace ObsaVia.DTO.Subscription
{
    [Serializable]
    public class UserSubscriptionDTO
    {
        public Guid UserSubscriptionId { get; set; }
        /// <summary>
        /// SubscriptionTypeID is a string here but an int on SubscriptionTypeDTO, so matching them
        /// needs conversion.
        /// </summary>
        public string SubscriptionTypeID { get; set; }
        public DateTime SubscriptionDate { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// EndDate is nullable, so null stands for no end date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string UserId { get; set; }
        public string Error { get; set; }
        public bool IsDirector { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsSubscribed { get; set; }

        public SubscriptionTypeDTO SubscriptionType { get; set; }
        public string SubTypeName { get; set; }
        public string Code { get; set; }

        public string PurchaseId { get; set; }
        public string PurchaseToken { get; set; }
        public string PurchasePayload { get; set; }
        public string ProductId { get; set; }
        public int StoreIdentifier { get; set; }
	}
}
