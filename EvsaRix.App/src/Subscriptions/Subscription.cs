/*
 * Sends subscription checks and purchases to a store-specific handler picked by an integer store
 * code, and passes purchase records on to the business layer. For the Google and App-billing
 * codes, SubscriptionHandler connects CrossInAppBilling.Current and hands that connection to
 * GoogleSubscriptions or IosSubscriptions. The special code needs no store connection. Exceptions
 * are caught and turned into a bool or an empty list instead of being thrown, and most are
 * reported to App Center Crashes. Subscription is a thin pass-through that builds a new BLL
 * Subscription object on each call.
 */
using EvsaRix.BLL.Subscriptions;
using ObsaVia.DTO.Subscription;
using ObsaVia.DTO.Subscription.BillingDTO;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SubscriptionDTO = ObsaVia.DTO.Subscription;
using ObsaVia.DTO.Device;
using Plugin.FirebasePushNotification;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Session;
using EvsaRix.Models.Enums;

namespace EvsaRix.App.Subscriptions
{
    public static class SubscriptionHandler
    {

        /// <summary>
        /// Returns the check's answer only when a store check actually runs. It returns true when
        /// the store fails to connect, when the code matches no case, or when an exception reaches
        /// the catches below. Example: with GOOGLE and ConnectAsync returning false, the switch
        /// breaks and the method returns true.
        /// </summary>
        public static async Task<bool> ValidateSubscription(int subType)
        {

            IInAppBilling billing = null;
            try
            {
                // A user flagged IsSpecial always goes to SpecialCheck, whatever store code the
                // caller passed.
                if (SessionHandler.Use<SessionUser>().IsSpecial)
                {
                    subType = (int)Store.SPECIAL;
                }
                switch (subType)
                {
                    case (int)Store.GOOGLE:
                        billing = CrossInAppBilling.Current;
                        // The store check runs only on a successful connection; otherwise control
                        // falls to the final return.
                        var connected = await billing.ConnectAsync();
                        if (connected)
                        {
                            return await GoogleCheck(billing);
                        }
                        break;
                    case (int)Store.APPBILLING:
                        billing = CrossInAppBilling.Current;
                        var connect = await billing.ConnectAsync();
                        if (connect)
                        {
                            return await IosCheck(billing);
                        }

                        break;
                    case (int)Store.SPECIAL:
                        // The special check needs no billing connection, so billing stays null on
                        // this path.
                        return await SpecialCheck();
                    default:
                        break;
                }

            }
            catch (InAppBillingPurchaseException ex)
            {
                Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // The shared result for every path that did not return a check's answer.
            return true;

        }

        /// <summary>
        /// Reports its own exceptions and returns false, so the outer catches in
        /// ValidateSubscription only see failures from ConnectAsync or from the session lookup.
        /// </summary>
        private static async Task<bool> GoogleCheck(IInAppBilling billing)
        {
            try
            {
                GoogleSubscriptions GS = new GoogleSubscriptions();
                return await GS.VerifySubscription(billing);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        private static async Task<bool> IosCheck(IInAppBilling billing)
        {
            try
            {
                IosSubscriptions IS = new IosSubscriptions();
                return await IS.CheckPurchase(billing);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the other checks, but with no billing argument.
        /// </summary>
        private static async Task<bool> SpecialCheck()
        {
            try
            {
                SpecialSubscriptions SS = new SpecialSubscriptions();
                return await SS.VerifySubscription();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }


        /// <summary>
        /// Returns false for any code other than GOOGLE or APPBILLING, including SPECIAL, and also
        /// when the store fails to connect or an exception is thrown.
        /// </summary>
        public static async Task<bool> CreateSubscription(int subType, string productId)
        {
            IInAppBilling billing = null;

            try
            {
                bool created = false;
                switch (subType)
                {
                    case (int)Store.GOOGLE:
                        billing = CrossInAppBilling.Current;
                        var connected = await billing.ConnectAsync();
                        if (connected)
                        {
                            created = await CreateGoogleSub(billing, productId);
                        }
                        break;
                    case (int)Store.APPBILLING:
                        billing = CrossInAppBilling.Current;
                        var connect = await billing.ConnectAsync();
                        if (connect)
                        {
                            created = await CreateIosSub(billing, productId);
                        }

                        break;
                    default:
                        break;
                }

                // billing is still null when the code matched no case, and then no disconnect is
                // attempted.
                if (billing != null)
                {
                    await billing.DisconnectAsync();
                }
                return created;
            }
            catch (InAppBillingPurchaseException ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
            finally
            {
                if (billing != null)
                {
                    await billing.DisconnectAsync();
                }
            }
        }

        private static async Task<bool> CreateGoogleSub(IInAppBilling billing, String productId)
        {
            try
            {
                GoogleSubscriptions GS = new GoogleSubscriptions();
                return await GS.CreateSubscription(billing, productId);
            }
            catch (Exception ex)
            {

                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike the other helpers, this one returns false on an exception without reporting it to
        /// Crashes.
        /// </summary>
        private static async Task<bool> CreateIosSub(IInAppBilling billing, String productId)
        {
            try
            {
                IosSubscriptions IS = new IosSubscriptions();
                return await IS.CreateSubscription(billing, productId);
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Looks up subscription product details for the given ids. It never returns null: any
        /// exception leads to an empty list.
        /// </summary>
        public static async Task<List<InAppBillingProduct>> GetProducts(string[] productIDs)
        {
            IInAppBilling billing = null;
            // Records whether ConnectAsync succeeded, so the finally block disconnects only a
            // connection that was actually opened. The product query is still made when the
            // connection returns false.
            var connected = false;
            try
            {
                billing = CrossInAppBilling.Current;
                connected = await billing.ConnectAsync();
                var products = await billing.GetProductInfoAsync(ItemType.Subscription, productIDs);
                return products.ToList();
            }
            catch (InAppBillingPurchaseException ex)
            {

                Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                if (billing != null && connected)
                {
                    await billing.DisconnectAsync();
                }
            }
            // Reached only after one of the catches; a successful query returns from inside the
            // try.
            return new List<InAppBillingProduct>();
        }
    }

    public static class Subscription
    {
        /// <summary>
        /// Logs an analytics event carrying the email and the device platform, then returns
        /// whatever SubscribeUser reports. productId is passed both first and as the eighth
        /// argument.
        /// </summary>
        public static bool SavePurchaseToDB(string productId, string email, DateTime startDate, DateTime endDate, string transactionID, string purchaseToken, int store)
        {
            Analytics.TrackEvent("User Subscription", new Dictionary<string, string> {
                { "SavePurchaseToDB Method",  $"({email}) || Device ({Xamarin.Essentials.DeviceInfo.Platform})"} });
            var sub = new EvsaRix.BLL.Subscriptions.Subscription();
            return sub.SubscribeUser(productId, email, startDate, endDate, transactionID, purchaseToken, "", productId, store);
        }

        /// <summary>
        /// Forwards the request unchanged to SavePurchaseHirstory and returns its result.
        /// </summary>
        public static bool SavePurchaseHistory(AppBillingPurchaseRequest request)
        {
            var sub = new EvsaRix.BLL.Subscriptions.Subscription();
            return sub.SavePurchaseHirstory(request);
        }
    }
}
