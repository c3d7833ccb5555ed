/*
 * Distributed event payload routed by its EventName string. It names the tenant, student, user and
 * resource of a subscription together with SubscriptionRemainingDays, a plain int that stays 0
 * when unset.
 */
using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions;

[EventName("EC.Subscription.WillExpire")]
public class SubscriptionWillExpireEto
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
    public int SubscriptionRemainingDays { get; set; }
}
