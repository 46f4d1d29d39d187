/*
 * Records store purchases and subscription changes with the server and mirrors the result into the
 * current SessionUser. SubscribeUser sends the purchase details, then updates the session per
 * store. For Android it sets the flags directly from productId. For other stores it passes the
 * server's SubscriptionID, end date and director/special flags to SubscriptionSessionHelper. The
 * other methods send one request and return the server's success flag. Exceptions are reported to
 * App Center and returned as false, except in SavePurchaseHirstory, which has no catch.
 */
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;
using Microsoft.AppCenter.Crashes;
using System;

namespace EvsaRix.BLL.Subscriptions
{
   public class Subscription
   {
      public bool SubscribeUser(string code, string email, DateTime StartDate, DateTime EndDate, string purchaseId, string purchaseToken, string purchasePayload, string productId, int appStoreIdentifier)
      {
         try
         {
            // A null or empty email returns false before anything is sent.
            if (string.IsNullOrEmpty(email))
               return false;
            var request = new SubscriptionRequest
            {
               StoreIdentifier = appStoreIdentifier,
               StartDate = StartDate,
               Email = email,
               Code = code,
               EndDate = EndDate,
               PurchaseId = purchaseId,
               PurchaseToken = purchaseToken,
               PurchasePayload = purchasePayload,
               ProductId = productId
            };

            var response = EvsaRix.App.Enigne.Manager.CommsManager.SendAndReceive<SubscriptionResponse, SubscriptionRequest>(request);
            if (appStoreIdentifier == (int)Subscriber.Android)
            {
               // A null response or failed subscription returns false and leaves the session
               // untouched.
               if (response?.SubscriptionSuccess != true)
                  return false;
               // Director status is true when productId equals the extended description of either
               // Director_Subscription or Special_Director_Subscription.
               SessionHandler.Use<SessionUser>().IsDirectorSubscribed = productId == EvsaRix.Models.Enums.Subscription.Director_Subscription.ExtendedDescriptionAttribute() || productId == EvsaRix.Models.Enums.Subscription.Special_Director_Subscription.ExtendedDescriptionAttribute();
               SessionHandler.Use<SessionUser>().IsSubscribed = true;
               SessionHandler.Use<SessionUser>().IsMigrated = true;
               SessionHandler.Use<SessionUser>().SubscriptionID = "temp";
            }
            else
            {
               // This branch has no null check, so a null reply throws and the catch returns
               // false.
               if (response.SubscriptionSuccess)
               {
                  // The session is updated only when the server supplies both an end date and a
                  // subscription id. Otherwise success is still returned, but the session keeps
                  // its previous state.
                  if (response.EndDate.HasValue && !string.IsNullOrEmpty(response.SubscriptionID) && appStoreIdentifier != (int)Subscriber.Android)
                  {
                     SessionHandler.SubscriptionSessionHelper.IsSubscribed(response.SubscriptionID, response.EndDate.Value, response.IsDirector, response.IsSpecial);
                     return response?.SubscriptionSuccess == true;
                  }
               }
            }

            return response?.SubscriptionSuccess == true;
         }
         catch (Exception ex)
         {
            Crashes.TrackError(ex);
            return false;
         }
      }

      public bool SavePurchaseHirstory(AppBillingPurchaseRequest request)
      {
         var response = CommsManager.SendAndReceive<AppBillingPurchaseResponse, AppBillingPurchaseRequest>(request);
         // Returns true only when the server both succeeded and reports the purchase saved. A null
         // response throws to the caller.
         if (response.Success && response.hasSaved)
         {
            return true;
         }
         return false;
      }

      public bool UpdateUserSubscription()
      {
         try
         {
            // Without a session email, false is returned and the server is not contacted.
            if (!string.IsNullOrEmpty(SessionHandler.Use<SessionUser>().Email))
            {
               var request = new UpdateSubscriptionRequest
               {
                  Email = SessionHandler.Use<SessionUser>().Email
               };
               var response = CommsManager.SendAndReceive<UpdateSubscriptionResponse, UpdateSubscriptionRequest>(request);
               return response.SubscriptionSuccess;
            }
            else
            {
               return false;

            }
         }
         catch (Exception ex)
         {
            Crashes.TrackError(ex);
            return false;
         }
      }

		public bool SetSubscription(bool isDirector, bool IsUser)
		{
			try
			{
				if (!string.IsNullOrEmpty(SessionHandler.Use<SessionUser>().Email))
				{
					var request = new SetSubscriptionRequest
					{
						Email = SessionHandler.Use<SessionUser>().Email,
						isDirector = isDirector,
						isUser = IsUser
					};
					// Both flags are sent as given. The reply reuses UpdateSubscriptionResponse,
					// and only its SubscriptionSuccess is read.
					var response = CommsManager.SendAndReceive<UpdateSubscriptionResponse, SetSubscriptionRequest>(request);
					return response.SubscriptionSuccess;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				return false;
			}
		}
	}
}
