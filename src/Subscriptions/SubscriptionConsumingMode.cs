/*
 * Consuming modes of a subscription, ASSIGNED or VERIFIED, numbered 0 and 1.
 */
namespace Zaltavan.EC.Subscriptions;

public enum SubscriptionConsumingMode
{
    ASSIGNED,
    VERIFIED
}
