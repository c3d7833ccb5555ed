/*
 * Declares the SubscriptionItemType enum for subscription items.
 */
namespace Zaltavan.EC.Subscriptions;

public enum SubscriptionItemType
{
}
