namespace Zaltavan.EC.Subscriptions;

/// <summary>
/// The order matters: EndSubscriptionAsync keeps every state at or after Cancellation.
/// </summary>
public enum SubscriptionStatus
{
    Renewal = 0,
    Expired = 1,
    Cancellation = 2,
    Closed = 3
}
