/*
 * A concrete manager that only hands the observer repository to its base, which holds all the
 * create and update logic.
 */
namespace Zaltavan.EC.Subscriptions
{
    public class SubscriptionItemObserverManager : SubscriptionItemObserverManagerBase
    {
        public SubscriptionItemObserverManager(ISubscriptionItemObserverRepository subscriptionItemObserverRepository)
            : base(subscriptionItemObserverRepository)
        {
        }
    }
}
