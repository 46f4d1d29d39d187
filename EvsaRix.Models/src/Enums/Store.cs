namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Store that issued a subscription, compared as an int with the payment method from
    /// Helper.GetPaymentMethod (0 Android, 1 iOS, 3 otherwise), the same numbers as
    /// SubscriptionPaymentMethod.
    /// </summary>
    public enum Store
    {
        GOOGLE = 0,
        APPBILLING = 1,
        SPECIAL = 3
    }
}
