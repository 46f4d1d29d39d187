/*
 * Reads subscription purchases from the in-app billing plugin and turns them into session flags,
 * server purchase records and log entries. VerifySubscription uploads the whole purchase history,
 * then records the newest purchase if its end date has not passed. CreateSubscription buys a
 * product and records the new purchase. CheckPurchase sets session flags from the newest purchase
 * and saves director purchases in the background. The email field, read once from the session, is
 * shared by VerifySubscription, CheckPurchase and their error logging. Only CheckPurchase opens
 * and closes the billing connection itself.
 */
using static EvsaRix.App.Enigne.Helpers.SessionHandler;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.BLL.Subscriptions;
using EvsaRix.Models.Session;
using System;
using System.Collections.Generic;
using Plugin.InAppBilling.Abstractions;
using EvsaRix.Models.Enums;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using ObsaVia.DTO.Subscription.BillingDTO;
using System.Linq;
using SubscriptionDTO = ObsaVia.DTO.Subscription;
using ObsaVia.DTO.Device;
using System.Threading;

namespace EvsaRix.App.Subscriptions
{
    class IosSubscriptions
    {
        /// <summary>
        /// Read once from the session user when the instance is created, so a later change of
        /// session user is not seen here; CreateSubscription reads its own copy instead.
        /// </summary>
        string email = SessionHandler.Use<SessionUser>().Email;
        /// <summary>
        /// Returns true only when the newest store subscription is before its end date and
        /// SavePurchaseToDB reports success; every other path, including any thrown exception,
        /// yields false.
        /// </summary>
        public async Task<bool> VerifySubscription(IInAppBilling billing)
        {
            bool verified = false;

            try
            {

                // Purchases come from the shared CrossInAppBilling.Current instance rather than
                // the billing argument, and no connection is opened here.
                var purchases = await Plugin.InAppBilling.CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                if (purchases != null && purchases.Count() > 0)
                {
                    List<AppBillingPurchase> purchasesRequest = purchases.Select(e => new AppBillingPurchase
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

                    // The full list is saved as history before any expiry check, so expired
                    // purchases are recorded too.
                    Subscription.SavePurchaseHistory(new AppBillingPurchaseRequest { AppBillingPurchases = purchasesRequest });

                }
                // A null or empty list marks the session as never subscribed.
                if (purchases == null || purchases.Count() == 0)
                {
                    SubscriptionSessionHelper.NeverSubribed();
                    Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.NoSubs, email);
                    return false;
                }

                // Sorting ascending by transaction time makes LastOrDefault the most recent
                // purchase.
                purchases = purchases.OrderBy(e => e.TransactionDateUtc);
                var latestSub = purchases.LastOrDefault();
                if (latestSub == null)
                {
                    SubscriptionSessionHelper.NeverSubribed();
                    Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.NoSubs, email);
                    return false;
                }
                var endDate = Helper.GetSubscriptionEndDate(latestSub , 1);
                var currentDate = DateTime.UtcNow;
                // When the newest purchase has no token, it takes the token of the newest purchase
                // that has one; if none has a token, Last throws and the general catch returns
                // false.
                var newestPurchaseToken = string.IsNullOrEmpty(latestSub.PurchaseToken)? purchases.Where(e => !string.IsNullOrEmpty(e.PurchaseToken)).OrderBy(e => e.TransactionDateUtc).Last().PurchaseToken: latestSub.PurchaseToken;
                latestSub.PurchaseToken = newestPurchaseToken;

                // An end date equal to the current time already counts as expired.
                if (currentDate >= endDate)
                {
                    SubscriptionSessionHelper.HasExpired();
                    Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Exipred, email, "", endDate);
                    return false;
                }
                else if (currentDate < endDate)
                {

                    // The store purchase Id is saved as the transaction id and its
                    // TransactionDateUtc as the start date.
                    verified = Subscription.SavePurchaseToDB(latestSub.ProductId, email, latestSub.TransactionDateUtc, endDate, latestSub.Id, latestSub.PurchaseToken, (int)Store.APPBILLING);

                    if (verified)
                    {
                        Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Migrated, email, latestSub.Id, endDate);
                    }
                    else
                    {
                        Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.MigrateFailed, email, latestSub.Id, endDate);
                    }
                }

            }
            catch (InAppBillingPurchaseException ibpex)
            {
                Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Error, email, "", null, ibpex);
                verified = false;
            }
            catch (Exception ex)
            {
                Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Error, email, "", null, ex);
                return verified;
            }

            return verified;
        }

        /// <summary>
        /// Buys productId as a subscription through the given billing instance, then records it on
        /// the server with the current time as start date; returns SavePurchaseToDB's result, or
        /// false when any exception is thrown.
        /// </summary>
        public async Task<bool> CreateSubscription(IInAppBilling billing, string productId)
        {
            var email = SessionHandler.Use<SessionUser>().Email;
            bool created = false;
            try
            {
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, "apppayload");
                // The receipt read from the purchase token supplies the product id and two
                // transaction ids; their concatenation, such as "A" and "B" giving "AB", is the id
                // that is logged and saved.
                ReceiptData data = Helper.DecryptPurhcaseToken(purchase.PurchaseToken);
                var endDate = Helper.GetSubscriptionEndDate(purchase , 0);


                    var currentDate = DateTime.UtcNow;
                    Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.CreatingSub, email, $"{data.OriginalTransactionId}{data.TransactionId}", endDate: endDate);
                    created = Subscription.SavePurchaseToDB(data.ProductId, email, currentDate, endDate, $"{data.OriginalTransactionId}{data.TransactionId}", purchase.PurchaseToken, (int)Store.APPBILLING);

                    if (created)
                    {
                        Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Subscribed, email, $"{data.OriginalTransactionId}{data.TransactionId}", endDate);
                    }
                    else
                    {
                        Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.SubscribeFailed, email, $"{data.OriginalTransactionId}{data.TransactionId}", endDate);
                    }


            }
            catch (InAppBillingPurchaseException ibpex)
            {
                Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Error, email, "", null, ibpex);
                created = false;
            }
            catch (Exception ex)
            {

                Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Error, email, "", null, ex);
                return created;
            }

            return created;
        }

        /// <summary>
        /// Connects, reads subscriptions and sets the session's subscription flags from the newest
        /// one; the finally block disconnects on every path, including the early return when the
        /// connection fails.
        /// </summary>
        public async Task<bool> CheckPurchase(IInAppBilling billing)
        {
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    return false;
                }

                var purchases = await Plugin.InAppBilling.CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                // A null list clears both flags without contacting the BLL; an empty list also
                // calls UpdateUserSubscription.
                if (purchases == null)
                {
                    SessionHandler.Use<SessionUser>().IsSubscribed = false;
                    SessionHandler.Use<SessionUser>().IsDirectorSubscribed = false;
                    return false;
                }
                if (purchases.Count() == 0)
                {
                    SessionHandler.Use<SessionUser>().IsSubscribed = false;
                    SessionHandler.Use<SessionUser>().IsDirectorSubscribed = false;
                    var sub = new EvsaRix.BLL.Subscriptions.Subscription();
                    sub.UpdateUserSubscription();
                    return false;
                }
                if (purchases.Count() > 0)
                {
                    var sortedPurchases = purchases.ToList().OrderBy(f => f.TransactionDateUtc);
                    var latestSub = sortedPurchases.LastOrDefault();
                    var subscribeDate = latestSub.TransactionDateUtc;

                    // Any purchase at all, active or not, marks the user as having subscribed
                    // before.
                    SessionHandler.Use<SessionUser>().HasPreviousSubscription = true;
                    var Months = 1;

                    // Months stays 1 unless the product id matches the Monthly enum's extended
                    // description, in which case the period is 12.
                    if (latestSub.ProductId == EvsaRix.Models.Enums.Subscription.Monthly.ExtendedDescriptionAttribute())
                    {
                        Months = 12;
                    }

                    // Add Free week to subscription period
                    subscribeDate = subscribeDate.AddDays(7);

                    // For example, with Months = 1 and a purchase on day 0, subscribeDate becomes
                    // day 7 and access lasts until one month after day 7; an auto-renewing
                    // purchase stays active whatever its date.
                    if (latestSub.AutoRenewing || DateTime.UtcNow < subscribeDate.AddMonths(Months))
                    {
                        // Director access is granted for both the director and the bundle
                        // products.
                        bool isDirector = latestSub.ProductId == EvsaRix.Models.Enums.Subscription.Director_Subscription.ExtendedDescriptionAttribute() ||
                            latestSub.ProductId == EvsaRix.Models.Enums.Subscription.Bundle.ExtendedDescriptionAttribute();
                        SessionHandler.Use<SessionUser>().IsDirectorSubscribed = isDirector;
                        SessionHandler.Use<SessionUser>().IsSubscribed = true;
                        SessionHandler.Use<SessionUser>().IsMigrated = true;
                        SessionHandler.Use<SessionUser>().SubscriptionID = "temp";

                        // For director products the server record is written on a thread pool
                        // thread without being awaited, so the method returns true before the save
                        // finishes and its result is never checked.
                        if (isDirector)
                        {
                            //Migrate Server Subscription:
                            ThreadPool.QueueUserWorkItem((object o) =>
                            {
                                // subscribeDate already includes the free week, so the saved
                                // expiry is seven days later than the transaction date plus
                                // Months.
                                var expDate = subscribeDate.AddMonths(Months);
                                Subscription.SavePurchaseToDB(latestSub.ProductId, email, latestSub.TransactionDateUtc, expDate, latestSub.Id, latestSub.PurchaseToken, (int)Store.APPBILLING);

                                return;
                            });
                        }
                    }
                    else
                    {
                        // The purchase is neither auto-renewing nor within its period, so the
                        // session is marked expired.
                        SubscriptionSessionHelper.HasExpired();
                        return false;
                    }
                    return true;
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Error, email, "", null, ex);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Helper.Logger.SubscriptionLog(Helper.Logger.LogTyoe.Error, email, "", null, ex);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

            }
            finally
            {
                await billing.DisconnectAsync();
            }
            return true;

        }
    }
}
