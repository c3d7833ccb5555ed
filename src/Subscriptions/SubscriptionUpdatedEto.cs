/*
 * Distributed event payload routed by its EventName string. It identifies a subscription by
 * SubscriptionId with tenant, student and resource details, plus nullable begin and end dates
 * whose names mark them as UTC.
 */
using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions;

[EventName("EC.Subscription.Updated")]
public class SubscriptionUpdatedEto
{
    public Guid? TenantId { get; set; }

    public Guid? StudentId { get; set; }

    public Guid UserId { get; set; }

    public string? StudentName { get; set; }
    public string? StudentNumber { get; set; }

    public string? ResourceName { get; set; }
    public Guid SubscriptionId { get; set; }
    public DateTime? ResourceBeginDateUtc { get; set; }
    public DateTime? ResourceEndDateUtc { get; set; }
}
