using Newtonsoft.Json;

namespace ObsaVia.DTO.Subscription.BillingDTO
{
    /// <summary>
    /// The decoded purchase-info of an App Store receipt. Every value is text, the dates too.
    /// </summary>
    public class ReceiptData
    {
        [JsonProperty("transaction-id")]
        public string TransactionId { get; set; }

        [JsonProperty("original-transaction-id")]
        public string OriginalTransactionId { get; set; }

        [JsonProperty("product-id")]
        public string ProductId { get; set; }

        [JsonProperty("purchase-date")]
        public string PurchaseDate { get; set; }

        [JsonProperty("purchase-date-ms")]
        public string PurchaseDateMs { get; set; }
    }
}
