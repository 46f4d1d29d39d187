/*
 * Sends a list of AppBillingPurchase records, and the response reports only whether they were
 * saved.
 */
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
	[ApiCall(false, "/api/Subscription/SaveSubscriptionHistory", typeof(AppBillingPurchaseResponse))]
	public class AppBillingPurchaseRequest : Message
	{
		public List<AppBillingPurchase> AppBillingPurchases { get; set; }
	}

	public class AppBillingPurchaseResponse : Message
	{
		public bool hasSaved { get; set; }
	}
}
