/*
 * Why a subscription changed: renewal, upgrade, time reached, or class leaving.
 */
namespace Zaltavan.EC.Subscriptions;

public enum SubscriptionChangeReason
{
    Renewal,
    Upgrade,
    TimeReached,
    CloseDueToClassLeaving
}
