/*
 * Serializable description of a subscription plan: name, description, terms, project and user
 * limits, a decimal price, status flags, audit fields, and its type as an id plus an optional
 * nested object.
 */
using System;

namespace ObsaVia.DTO.Subscription
{
    [Serializable]
    public class SubscriptionDTO
    {
        public int SubscriptionID { get; set; }
        public string SubscriptionName { get; set; }
        public string SubscriptionDescription { get; set; }
        public string TermsConditions { get; set; }
        /// <summary>
        /// Limits are plain ints with no validation here, so zero or negative values can be set.
        /// </summary>
        public int LimitProject { get; set; }
        public int LimitUser { get; set; }
        /// <summary>
        /// Price is decimal here but a string on SubscriptionTypeDTO, so moving between them needs
        /// conversion.
        /// </summary>
        public decimal Price { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedByID { get; set; }
        public DateTime DateModified { get; set; }
        public string ModifiedByID { get; set; }
        public int SubscriptionTypeID { get; set; }
        public SubscriptionTypeDTO SubscriptionType { get; set; }
        public bool RequireOnRegister { get; set; }
        public bool EnterpriseSubscription { get; set; }
    }
}
