/*
 * Checks and records the user's Google Play subscription. It reads purchases through the in-app
 * billing plugin, works out each purchase's end date with Helper.GetSubscriptionEndDate, and saves
 * active ones through Subscription.SavePurchaseToDB. VerifySubscription looks at existing
 * purchases and updates the session's subscription state when there are none or the newest has
 * lapsed. CreateSubscription starts a new purchase flow and saves the result. Both read the
 * signed-in user's email from the session, report each outcome through Helper.Logger, and return
 * false instead of letting an exception escape.
 */
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using ObsaVia.DTO.Device;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using static EvsaRix.App.Subscriptions.Helper;

namespace EvsaRix.App.Subscriptions
{
    class GoogleSubscriptions
    {
        /// <summary>
        /// Returns true only when the newest purchase still runs past the current UTC time and
        /// saving it succeeds. The purchase list comes from CrossInAppBilling.Current, not from the
        /// billing argument.
        /// </summary>
        public async Task<bool> VerifySubscription(IInAppBilling billing)
        {

            var user = SessionHandler.Use<SessionUser>();
            string email = user.Email;
            bool verified = false;
            try
            {
                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                if (purchases != null && purchases.Count() > 0)
                {
                    // The plugin's purchases are copied into DTOs and sent to the purchase history
                    // before any expiry check, so even lapsed purchases are recorded.
                    var list = purchases.Select(e => new AppBillingPurchase
                    {
                        ProductId = e.ProductId,
                        State = (int)e.State,
                        ConsumptionState = (int)e.ConsumptionState,
                        PurchaseToken = e.PurchaseToken,
                        Id = e.Id,
                        AutoRenewing = e.AutoRenewing,
                        TransactionDateUtc = e.TransactionDateUtc,
                        Payload = e.Payload
                    }).ToList();

                    var reque = new AppBillingPurchaseRequest() { AppBillingPurchases = list };
                    Subscription.SavePurchaseHistory(reque);
                }
                if (purchases == null || purchases.Count() == 0)
                {
                    // An empty or null list marks the session as never subscribed, which is a
                    // separate state from expired.
                    SessionHandler.SubscriptionSessionHelper.NeverSubribed();
                    Logger.SubscriptionLog(Logger.LogTyoe.NoSubs, email);
                    return false;
                }


                // Sorting by transaction time makes LastOrDefault pick the newest purchase,
                // whatever order the plugin returned.
                purchases = purchases.OrderBy(e => e.TransactionDateUtc);
                InAppBillingPurchase latestSub = purchases.LastOrDefault();    //"The purchases given to us by Google are a stack, so the last one is the most recent subscription"
                if (latestSub == null)
                {
                    SessionHandler.SubscriptionSessionHelper.NeverSubribed();
                    Logger.SubscriptionLog(Logger.LogTyoe.NoSubs, email);
                    return false;
                }
                var endDate = GetSubscriptionEndDate(latestSub);
                var Now = DateTime.UtcNow;

                // When the newest purchase has no token, the token of the newest purchase that has
                // one is used. If no purchase has a token, Last throws, and the general catch logs
                // it and returns false.
                var purchaseToken = string.IsNullOrEmpty(latestSub.PurchaseToken) ? purchases.Where(e => !string.IsNullOrEmpty(e.PurchaseToken)).OrderBy(e => e.TransactionDateUtc).Last().PurchaseToken : latestSub.PurchaseToken;
                latestSub.PurchaseToken = purchaseToken;
                // The end date has already been rolled forward past today for auto-renewing
                // purchases, so only lapsed or non-renewing subscriptions land here.
                if (Now >= endDate)
                {
                    SessionHandler.SubscriptionSessionHelper.HasExpired();
                    Logger.SubscriptionLog(Logger.LogTyoe.Exipred, email, "", endDate);
                    return false;
                }
                else if (Now < endDate)
                {
                    // The Google store value is saved with the purchase, so stored records can be
                    // told apart by the store they came from.
                    if (Subscription.SavePurchaseToDB(latestSub.ProductId, email, latestSub.TransactionDateUtc, endDate, latestSub.Id, latestSub.PurchaseToken, (int)Store.GOOGLE))
                    {
                        verified = true;
                        Logger.SubscriptionLog(Logger.LogTyoe.Migrated, email, latestSub.Id, endDate);
                    }
                    else
                    {
                        Logger.SubscriptionLog(Logger.LogTyoe.MigrateFailed, email, latestSub.Id, endDate);
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Logger.SubscriptionLog(Logger.LogTyoe.Error, email, "", null, purchaseEx);
                verified = false;
            }
            catch (Exception ex)
            {
                Logger.SubscriptionLog(Logger.LogTyoe.Error, email, "", null, ex);
                verified = false;
            }

            return verified;

        }

        /// <summary>
        /// Returns true when the plugin completes the purchase and SavePurchaseToDB accepts it. A
        /// cancelled or failed purchase that throws ends in the catch blocks and returns false.
        /// </summary>
        public async Task<bool> CreateSubscription(IInAppBilling billing, string productId)
        {
            var user = SessionHandler.Use<SessionUser>();
            string email = user.Email;
            bool verified = false;
            try
            {
                // The purchase is requested as a subscription with a fixed payload string.
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, "apppayload");
                DateTime endDate = GetSubscriptionEndDate(purchase);

                // The attempt is logged before saving, so an analytics record exists even if the
                // save step fails or throws.
                Logger.SubscriptionLog(Logger.LogTyoe.CreatingSub, email, purchase.Id, endDate);
                verified = Subscription.SavePurchaseToDB(purchase.ProductId, email, purchase.TransactionDateUtc, endDate, purchase.Id, purchase.PurchaseToken, (int)Store.GOOGLE);
                if (verified)
                {
                    Logger.SubscriptionLog(Logger.LogTyoe.Subscribed, email, purchase.Id, endDate);

                }
                else
                {
                    Logger.SubscriptionLog(Logger.LogTyoe.SubscribeFailed, email, purchase.Id, endDate);
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                Logger.SubscriptionLog(Logger.LogTyoe.Error, email, "", null, ex);
                verified = false;
            }
            catch (Exception ex)
            {
                Logger.SubscriptionLog(Logger.LogTyoe.Error, email, "", null, ex);
                verified = false;
            }
            return verified;
        }
    }
}
