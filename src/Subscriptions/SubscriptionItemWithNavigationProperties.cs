/*
 * Groups a subscription item with its subscription, payment and resource, and the resource's
 * category and type, so one object carries all the related records.
 */
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;

namespace Zaltavan.EC.Subscriptions
{
    public class SubscriptionItemWithNavigationProperties
    {
        public SubscriptionItem SubscriptionItem { get; set; }

        public Subscription Subscription { get; set; }

        public SubscriptionPayment SubscriptionPayment { get; set; }

        public Resource Resource { get; set; }

        public ResourceCategory ResourceCategory { get; set; }

        public ResourceType ResourceType { get; set; }

    }
}
