/*
 * Shared helpers for the subscription code. They decode base64 token text into JSON objects,
 * derive a subscription's end date and code from its product id, map the platform to a payment
 * number, and send subscription outcomes to App Center Analytics. GetSubscriptionEndDate and
 * GetSubscriptionCode recognise only the four product ids given by ExtendedDescriptionAttribute on
 * the Subscription enum's monthly and annual values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaRix.Models.Enums;
using ObsaVia.DTO.Subscription.BillingDTO;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Essentials;

namespace EvsaRix.App.Subscriptions
{
    internal static class Helper
    {
        /// <summary>
        /// Converts base64 text to bytes and reads them as UTF-8. Input that is not valid base64
        /// makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }


        /// <summary>
        /// The token is decoded in two layers. The outer base64 text becomes a PurchaseToken
        /// object, and its PurchaseInfo field is decoded the same way into the ReceiptData. Each
        /// layer passes through ConvertToken before JSON parsing.
        /// </summary>
        public static ReceiptData DecryptPurhcaseToken(string purchaseToken)
        {
            var token = JsonConvert.DeserializeObject<PurchaseToken>(ConvertToken(Base64Decode(purchaseToken)));
            return JsonConvert.DeserializeObject<ReceiptData>(ConvertToken(Base64Decode(token.PurchaseInfo)));
        }

        /// <summary>
        /// Every "=" becomes ":" and every ";" becomes ",", turning key=value;key=value text into
        /// JSON-style separators. Any "=" or ";" inside a value is replaced as well.
        /// </summary>
        public static string ConvertToken(string objec)
        {
            var result = objec.Replace("=", ":").Replace(";", ",");

            return result;
        }


        /// <summary>
        /// Only whole chunks are returned because the count uses integer division. For example,
        /// "abcdefg" with a chunk size of 3 gives "abc" and "def", and the "g" is dropped. A chunk
        /// size of zero throws a DivideByZeroException.
        /// </summary>
        public static IEnumerable<string> Split(string str, int chunkSize)
        {
            return Enumerable.Range(0, str.Length / chunkSize)
                .Select(i => str.Substring(i * chunkSize, chunkSize));
        }


        public static class Logger
        {
            public enum LogTyoe
            {
                CreatingSub,
                Exipred,
                Migrated,
                MigrateFailed,
                Subscribed,
                SubscribeFailed,
                NoSubs,
                Error
            }
            public const string Expired = "Expired";
            public const string Migrated = "Migrated";
            public const string Migrate_Failed = "Migrate Failed";
            public const string Subscribed = "Subscribed";
            public const string Subscribe_Failed = "Subscribe Failed";
            public const string NoSubs = "No Subscriptions For This Account";
            public const string Error = "An Error has Occured:";
            /// <summary>
            /// Each case sends one event with a single dictionary entry. Error events always go
            /// under "Verify Subscription Results", even when they come from CreateSubscription. A
            /// null endDate prints as an empty string in string.Format.
            /// </summary>
            public static void SubscriptionLog(LogTyoe type, string email, string purchaseID = "", DateTime? endDate = null, Exception ex = null)
            {
                switch (type)
                {
                    case LogTyoe.CreatingSub:
                        Analytics.TrackEvent("Subscribe Subscription Results", new Dictionary<string, string>
                        {
                            { "Create Subscription", string.Format("{0} : End Date {1} | PurchaseID : {2}",email,endDate,purchaseID) },
                        });
                        break;
                    case LogTyoe.Exipred:
                        Analytics.TrackEvent("Verify Subscription Results", new Dictionary<string, string>
                        {
                            { "User Verification", string.Format("{0} : End Date {1} | {2}",email,endDate,Expired) },
                        });                       
                        break;
                    case LogTyoe.Migrated:
                        Analytics.TrackEvent("Verify Subscription Results", new Dictionary<string, string>
                        {
                            { "User Verification", string.Format("{0} : End Date {1} | PurchaseID : {2} | {3}",email,endDate,purchaseID,Migrated) },
                        });
                        break;
                    case LogTyoe.MigrateFailed:
                        Analytics.TrackEvent("Verify Subscription Results", new Dictionary<string, string>
                        {
                            { "User Verification", string.Format("{0} : End Date {1} | PurchaseID : {2} | {3}",email,endDate,purchaseID,Migrate_Failed) },
                        });                       
                        break;
                    case LogTyoe.Subscribed:                       
                        Analytics.TrackEvent("Subscribe Subscription Results", new Dictionary<string, string>
                        {
                            { "Create Subscription", string.Format("{0} : End Date {1} | PurchaseID : {2} | {3}",email,endDate,purchaseID,Subscribed) },
                        });
                        break;
                    case LogTyoe.SubscribeFailed:
                        Analytics.TrackEvent("Subscribe Subscription Results", new Dictionary<string, string>
                        {
                            { "Create Subscription", string.Format("{0} : End Date {1} | PurchaseID : {2} | {3}",email,endDate,purchaseID,Subscribe_Failed) },
                        });
                        break;
                    case LogTyoe.NoSubs:
                        Analytics.TrackEvent("Verify Subscription Results", new Dictionary<string, string>
                        {
                            { "User Verification", email+" : "+NoSubs },
                        });
                        break;
                    // This case calls ex.ToString(), so callers pass an exception whenever they
                    // use Error, as both callers in GoogleSubscriptions do.
                    case LogTyoe.Error:
                        Analytics.TrackEvent("Verify Subscription Results", new Dictionary<string, string>
                        {
                            { "User Verification", "("+email+") : " + ex.ToString() },
                        });
                        break;
                    default:
                        break;
                }

            }
        }


        /// <summary>
        /// Returns the product id itself when it matches one of the four known ids, and an empty
        /// string otherwise.
        /// </summary>
        public static string GetSubscriptionCode(InAppBillingPurchase latestSub)
        {
            var result = string.Empty;

            if (latestSub.ProductId == EvsaRix.Models.Enums.Subscription.MonthlySubWeb.ExtendedDescriptionAttribute())
            {
                return EvsaRix.Models.Enums.Subscription.MonthlySubWeb.ExtendedDescriptionAttribute();
            }
            else if (latestSub.ProductId == EvsaRix.Models.Enums.Subscription.MonthlyShareableSubWeb.ExtendedDescriptionAttribute())
            {
                return EvsaRix.Models.Enums.Subscription.MonthlyShareableSubWeb.ExtendedDescriptionAttribute();
            }
            else if (latestSub.ProductId == EvsaRix.Models.Enums.Subscription.AnnualSubWeb.ExtendedDescriptionAttribute())
            {
                return EvsaRix.Models.Enums.Subscription.AnnualSubWeb.ExtendedDescriptionAttribute();
            }
            else if (latestSub.ProductId == EvsaRix.Models.Enums.Subscription.AnnualShareableSubWeb.ExtendedDescriptionAttribute())
            {
                return EvsaRix.Models.Enums.Subscription.AnnualShareableSubWeb.ExtendedDescriptionAttribute();
            }

            return result;
        }

        /// <summary>
        /// Android maps to 0, iOS to 1, and every other platform to 3.
        /// </summary>
        public static int GetPaymentMethod(DevicePlatform platform)
        {
            if (platform == DevicePlatform.Android)
                return 0;
            if (platform == DevicePlatform.iOS)
                return 1;
            return 3;
        }

        public static ReceiptData GetLatestReceipt(List<ReceiptData> receipts)
        {
            DateTime maxDate = receipts.Select(x => DateTime.ParseExact(x.PurchaseDate, "dd.MM.yyyy", null)).ToList().Max();
            var maxDatems = maxDate.Millisecond.ToString();
            return receipts.Where(e => e.PurchaseDateMs == maxDatems).FirstOrDefault();
        }

        /// <summary>
        /// The first end date is one month or one year after the transaction. The loop then keeps
        /// adding whole periods while the purchase renews and the date is still in the past. For
        /// example, a monthly auto-renewing purchase made two months and five days ago first ends
        /// about a month and five days ago, then moves forward one step at a time until it is about
        /// twenty-five days ahead. A non-renewing purchase keeps its first end date, which may
        /// already be past.
        /// </summary>
        public static DateTime GetSubscriptionEndDate(InAppBillingPurchase latestSub, int subType = 0)
        {
            var startDate = latestSub.TransactionDateUtc;
            // An unknown product id skips both branches and the loop, so the result is this
            // captured time. The caller's later UtcNow is then at or after it, and the
            // subscription counts as expired.
            var endDate = DateTime.UtcNow; //Start it in the past so the while loop works
            var subTypeMonthly =
                latestSub.ProductId ==
                EvsaRix.Models.Enums.Subscription.MonthlySubWeb.ExtendedDescriptionAttribute() ||
                latestSub.ProductId == EvsaRix.Models.Enums.Subscription.MonthlyShareableSubWeb
                    .ExtendedDescriptionAttribute();
            var subTypeAnnual =
                latestSub.ProductId == EvsaRix.Models.Enums.Subscription.AnnualSubWeb
                    .ExtendedDescriptionAttribute() || latestSub.ProductId ==
                EvsaRix.Models.Enums.Subscription.AnnualShareableSubWeb.ExtendedDescriptionAttribute();
            if (subTypeMonthly)
            {
                endDate = startDate.AddMonths(1);
            }
            else if (subTypeAnnual)
            {
                endDate = startDate.AddYears(1);
            }
            // With subType 1, a purchase that does not auto-renew is still rolled forward unless
            // its state is Canceled or Failed. The callers here use the default of 0.
            while ((subTypeMonthly || subTypeAnnual) &&
                   (latestSub.AutoRenewing || (subType == 1 && latestSub.State != PurchaseState.Canceled && latestSub.State != PurchaseState.Failed)) && endDate < DateTime.UtcNow)  //Loop ahead until we find the next renewal date, which is how the subscription activation stays active
            {

                if (subTypeMonthly)
                {
                    endDate = endDate.AddMonths(1);
                }
                else if (subTypeAnnual)
                {
                    endDate = endDate.AddYears(1);
                }
            }
            return endDate;   //The time is in the future if this user has an active subscription
        }

    }

}
