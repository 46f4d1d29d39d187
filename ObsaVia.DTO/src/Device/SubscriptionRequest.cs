/*
 * Sends a subscription purchase with store, product, token and date details, and returns whether
 * it succeeded, with an id, end date and director and special flags.
 */
using System;

namespace ObsaVia.DTO.Device
{
	[ApiCall(true, "/api/Account/SubscribeUser", typeof(SubscriptionResponse))]
	public class SubscriptionRequest : Message
	{
		public string Email { get; set; }
		public string Code { get; set; }
		public string PurchaseId { get; set; }
		public string PurchaseToken { get; set; }
		public string PurchasePayload { get; set; }
		public DateTime StartDate { get; set; }
		/// <summary>
		/// EndDate is nullable, so a purchase can be sent without an end; StartDate is
		/// DateTime.MinValue if it is never assigned.
		/// </summary>
		public DateTime? EndDate { get; set; }
		public string ProductId { get; set; }
		public int StoreIdentifier { get; set; }
	}

	public class SubscriptionResponse : Message, Offlineable
	{
		public bool IsSpecial { get; set; }
		public string SubscriptionID { get; set; }
		public bool SubscriptionSuccess { get; set; }
		public DateTime? EndDate { get; set; }
		public bool IsDirector { get; set; }
	}
}
