/*
 * Distributed event payload routed by its EventName string. It carries tenant, student, user and
 * resource identification; UserId is required, while the other ids and all names are nullable.
 */
using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions;

[EventName("EC.Subscription.SubscriptionPaymentTotalLessThanResourcePrice")]
public class SubscriptionPaymentTotalLessThanResourcePriceEto
{
    public Guid? TenantId { get; set; }
    public string? TenantName { get; set; }

    public Guid? StudentId { get; set; }

    public Guid UserId { get; set; }

    public string? StudentName { get; set; }
    public string? StudentNumber { get; set; }

    /// <summary>
    /// User.Name/User.UserName
    /// </summary>
    public string? UserName { get; set; }

    public string? ResourceName { get; set; }
}
