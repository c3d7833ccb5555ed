/*
 * Subscription kinds: duration-based, extent, and RESOURCE_SUBSCRIPTION.
 */
namespace Zaltavan.EC.Subscriptions;

public enum SubscriptionType
{
    DurationBased,
    Extent,
    RESOURCE_SUBSCRIPTION
}
