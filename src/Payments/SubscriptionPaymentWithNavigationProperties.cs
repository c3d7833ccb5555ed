/*
 * Groups a subscription payment with its subscription, resource and app user for reads that need
 * all of them together.
 */
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;
using Volo.Abp.Identity;

namespace Zaltavan.EC.Payments
{
    public class SubscriptionPaymentWithNavigationProperties
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings, so these stay null until whoever
        /// fills the object assigns them.
        /// </summary>
        public SubscriptionPayment SubscriptionPayment { get; set; } = null!;
        public Subscription Subscription { get; set; } = null!;
        public Resource Resource { get; set; } = null!;

        public IdentityUser AppUser { get; set; } = null!;
    }
}
