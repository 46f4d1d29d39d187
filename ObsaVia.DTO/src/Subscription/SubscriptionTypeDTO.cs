/*
 * Serializable lookup record for a subscription type; unlike SubscriptionDTO, its Price is a
 * string.
 */
using System;

namespace ObsaVia.DTO.Subscription
{
	[Serializable]
	public class SubscriptionTypeDTO
	{
		public int SubscriptionTypeID { get; set; }
		public string TypeCode { get; set; }
		public string TypeName { get; set; }
		public string Price { get; set; }
	}
}
