using System;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// A store purchase as the device reports it; State and ConsumptionState are the store enums as
    /// integers.
    /// </summary>
    public class AppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public int State { get; set; }
        public int ConsumptionState { get; set; }
        public string PurchaseToken { get; set; }
        public bool AutoRenewing { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string Payload { get; set; }
    }
}
