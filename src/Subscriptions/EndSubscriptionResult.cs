/*
 * Outcome of ending a subscription: stop there, or re-create or update one.
 */
namespace Zaltavan.EC.Subscriptions;

public enum EndSubscriptionResult
{
    EndOnly,
    ReCreateOrUpdateSubscription
}
