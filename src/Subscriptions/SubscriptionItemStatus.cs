/*
 * Moderation states of a subscription item: published, approved, unapproved, banned.
 */
namespace Zaltavan.EC.Subscriptions;

public enum SubscriptionItemStatus
{
    Published,
    Approved,
    UnApproved,
    Banned
}
