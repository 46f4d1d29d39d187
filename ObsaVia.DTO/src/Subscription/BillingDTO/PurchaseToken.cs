using Newtonsoft.Json;

namespace ObsaVia.DTO.Subscription.BillingDTO
{
    /// <summary>
    /// An App Store receipt after its "key" = "value"; text is turned into JSON. PurchaseInfo is
    /// itself base64 of the ReceiptData text.
    /// </summary>
    public class PurchaseToken
    {
        [JsonProperty("purchase-info")]
        public string PurchaseInfo { get; set; }
    }
}
