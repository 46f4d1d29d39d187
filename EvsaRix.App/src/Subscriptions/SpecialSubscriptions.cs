/*
 * Treats the special subscription as verified whenever SubscriptionSessionHelper.SpecialIsActive
 * says so, without any store call.
 */
using static EvsaRix.App.Enigne.Helpers.SessionHandler;
using System.Threading.Tasks;

namespace EvsaRix.App.Subscriptions
{
    class SpecialSubscriptions
    {
        public async Task<bool> VerifySubscription()
        {

            return SubscriptionSessionHelper.SpecialIsActive();
        }
    }
}
