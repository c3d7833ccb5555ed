/*
 * Pairs an observer entity with its related subscription item in one object.
 */
namespace Zaltavan.EC.Subscriptions
{
    public abstract class SubscriptionItemObserverWithNavigationPropertiesBase
    {
        public SubscriptionItemObserver SubscriptionItemObserver { get; set; }
        public SubscriptionItem SubscriptionItem { get; set; }
        
    }
}
