/*
 * Kinds of resource acquisition: buying, granting, exchange, bundles, courses and renewals.
 */
namespace Zaltavan.EC.Payments;

public enum ResourcePaymentType
{
    Buy,
    Grant,
    Exchange,
    Package,
    Course,
    DurationRenew,
    CountRenew
}
