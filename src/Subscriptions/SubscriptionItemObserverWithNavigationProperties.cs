/*
 * A concrete result type pairing an observer with its subscription item.
 */
namespace Zaltavan.EC.Subscriptions
{
    public class SubscriptionItemObserverWithNavigationProperties : SubscriptionItemObserverWithNavigationPropertiesBase
    {
        
    }
}
