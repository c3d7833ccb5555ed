/*
 * Holds the 256-character upper limit for a subscription item change remark.
 */
namespace Zaltavan.EC.Subscriptions;

public static class SubscriptionItemChangeConsts
{
    public const int MaxRemarkLength = 256;
}
