/*
 * Declares the SubscriptionItemChangeReason enum for subscriptions.
 */
namespace Zaltavan.EC.Subscriptions;

public enum SubscriptionItemChangeReason
{
}
