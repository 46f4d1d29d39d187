/*
 * Keeps one lazily created instance per session type in a static dictionary, and reads and writes
 * the subscription state of the SessionUser instance through it. The setter methods each put
 * several SessionUser flags into a fixed combination, and the query methods test those
 * combinations, some also against EndDate and the current UTC time. ClearAll empties the store, so
 * the next Use call builds a fresh instance with its default values.
 */
using System;
using System.Collections.Generic;
using EvsaRix.Models.Session;
using EvsaRix.Models.Base;

namespace EvsaRix.App.Enigne.Helpers
{
    public static class SessionHandler
    {

        /// <summary>
        /// Keyed by the type's full name, so each session type has at most one instance until
        /// ClearAll.
        /// </summary>
        private static Dictionary<string, Object> allMemObjects = new Dictionary<string, Object>();

        /// <summary>
        /// Returns the stored instance for T, creating it on first use with T's parameterless
        /// constructor; later calls get the same object, so changes made through one call are seen
        /// by the next.
        /// </summary>
        public static T Use<T>() where T : ISession
        {

            if (!allMemObjects.ContainsKey(typeof(T).FullName))
            {
                //create if it doesn't exist
                allMemObjects[typeof(T).FullName] = (T)Activator.CreateInstance<T>();
            }

            return (T)allMemObjects[typeof(T).FullName];
        }

        public static void ClearAll()
        {
            allMemObjects.Clear();
        }

        public static class SubscriptionSessionHelper
        {
            //In App Purchases
            public static void IsSubscribed(string subscriptionID, DateTime endDate, bool isDirector = false, bool isSpecial = false)
            {
                SessionHandler.Use<SessionUser>().HasPreviousSubscription = true;
                SessionHandler.Use<SessionUser>().IsSubscribed = true;
                // IsMigrated is true only when a non-empty purchase ID is given; null or "" leaves
                // the user subscribed but unmigrated.
                SessionHandler.Use<SessionUser>().IsMigrated = !String.IsNullOrEmpty(subscriptionID);
                SessionHandler.Use<SessionUser>().EndDate = endDate;
                SessionHandler.Use<SessionUser>().SubscriptionID = subscriptionID;
                SessionHandler.Use<SessionUser>().IsDirectorSubscribed = isDirector;
                SessionHandler.Use<SessionUser>().IsSpecial = isSpecial;
            }

            /// <summary>
            /// Leaves HasPreviousSubscription, EndDate and the director and special flags as they
            /// were.
            /// </summary>
            public static void RequiresMigration()
            {
                SessionHandler.Use<SessionUser>().IsSubscribed = true;
                SessionHandler.Use<SessionUser>().IsMigrated = false;
                SessionHandler.Use<SessionUser>().SubscriptionID = "";
            }

            /// <summary>
            /// EndDate and IsSpecial are kept, so IsExpired can still compare the old end date.
            /// </summary>
            public static void HasExpired()
            {

                SessionHandler.Use<SessionUser>().HasPreviousSubscription = true;
                SessionHandler.Use<SessionUser>().IsSubscribed = false;
                SessionHandler.Use<SessionUser>().IsDirectorSubscribed = false;
                SessionHandler.Use<SessionUser>().IsMigrated = false;
                SessionHandler.Use<SessionUser>().SubscriptionID = "";
            }

            public static void NeverSubribed()
            {
                SessionHandler.Use<SessionUser>().HasPreviousSubscription = false;
                SessionHandler.Use<SessionUser>().IsSubscribed = false;
                SessionHandler.Use<SessionUser>().IsDirectorSubscribed = false;
                SessionHandler.Use<SessionUser>().IsMigrated = false;
                SessionHandler.Use<SessionUser>().SubscriptionID = "";
            }


            /// <summary>
            /// True only for a migrated subscription with a purchase ID whose EndDate lies after
            /// now; for example, after IsSubscribed("abc", now plus 30 days) it holds, but after
            /// RequiresMigration it fails on IsMigrated.
            /// </summary>
            public static bool IsSubscribed()
            {
                if (SessionHandler.Use<SessionUser>().IsSubscribed && SessionHandler.Use<SessionUser>().IsMigrated)
                {
                    if (SessionHandler.Use<SessionUser>().EndDate > DateTime.UtcNow && !String.IsNullOrEmpty(SessionHandler.Use<SessionUser>().SubscriptionID))
                        return true;
                }
                return false;
            }

            public static bool IsExpired()
            {
                if (SessionHandler.Use<SessionUser>().HasPreviousSubscription && !SessionHandler.Use<SessionUser>().IsMigrated && !SessionHandler.Use<SessionUser>().IsSubscribed)
                {
                    // A null EndDate makes the lifted comparison false, so a user with no stored
                    // end date is never reported expired.
                    if (SessionHandler.Use<SessionUser>().EndDate < DateTime.UtcNow && String.IsNullOrEmpty(SessionHandler.Use<SessionUser>().SubscriptionID))
                        return true;
                }
                return false;
            }

            public static bool IsNew()
            {
                if (!SessionHandler.Use<SessionUser>().HasPreviousSubscription && !SessionHandler.Use<SessionUser>().IsMigrated && !SessionHandler.Use<SessionUser>().IsSubscribed && String.IsNullOrEmpty(SessionHandler.Use<SessionUser>().SubscriptionID))
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Unlike IsSubscribed, this does not check EndDate, so a migrated subscription past
            /// its end date still counts.
            /// </summary>
            public static bool IsMigrated()
            {
                if (!String.IsNullOrEmpty(SessionHandler.Use<SessionUser>().SubscriptionID) && SessionHandler.Use<SessionUser>().IsMigrated && SessionHandler.Use<SessionUser>().IsSubscribed)
                {
                    return true;
                }
                return false;
            }

            public static String GetPurchaseID()
            {
                // Turns a null ID into an empty string.
                if (!String.IsNullOrEmpty(SessionHandler.Use<SessionUser>().SubscriptionID))
                {
                    return SessionHandler.Use<SessionUser>().SubscriptionID;
                }
                return "";
            }


            public static bool SpecialIsActive() {
                if (SessionHandler.Use<SessionUser>().IsSpecial) {
                        if(SessionHandler.Use<SessionUser>().EndDate != null 
                        && DateTime.UtcNow < SessionHandler.Use<SessionUser>().EndDate.GetValueOrDefault())
                        return true;
                }
                return false;
            }
        }



    }
}
