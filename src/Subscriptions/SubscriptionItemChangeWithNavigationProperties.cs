/*
 * Read model pairing a SubscriptionItemChange with the SubscriptionItem it refers to. The
 * null-forgiving initializers only silence warnings, so whatever builds this object must fill both
 * properties.
 */
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Subscriptions;

public abstract class SubscriptionItemChangeWithNavigationPropertiesBase
{
    public SubscriptionItemChange SubscriptionItemChange { get; set; } = null!;
    public SubscriptionItem SubscriptionItem { get; set; } = null!;

    protected SubscriptionItemChangeWithNavigationPropertiesBase()
    {
    }
}

public class SubscriptionItemChangeWithNavigationProperties : SubscriptionItemChangeWithNavigationPropertiesBase
{
}
