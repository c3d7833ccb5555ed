/*
 * Pairs a change record with its subscription for combined query results.
 */
namespace Zaltavan.EC.Subscriptions;

public class SubscriptionChangeWithNavigationProperties
{
    public SubscriptionChange SubscriptionChange { get; set; }

    public Subscription Subscription { get; set; }
}
