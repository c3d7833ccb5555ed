/*
 * Holds a Subscription alongside a Resource, ResourceType and IdentityUser as one object; every
 * property is settable and may be left unset.
 */
using Zaltavan.EC.Resources;
using Volo.Abp.Identity;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionWithNavigationProperties
{
    public Subscription Subscription { get; set; }
    public Resource Resource { get; set; }
    public ResourceType ResourceType { get; set; }
    public IdentityUser AppUser { get; set; }
}
