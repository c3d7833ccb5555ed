/*
 * Payload for the distributed event named EC.Subscription.AssignedToAnotherResource, carrying
 * tenant, student, user and resource details plus an IsSendSms flag.
 */
using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions;

[EventName("EC.Subscription.AssignedToAnotherResource")]
public class SubscriptionAssignedToAnotherResourceEto
{
    public Guid? TenantId { get; set; }

    public string TenantName { get; set; }

    public Guid? StudentId { get; set; }

    public Guid UserId { get; set; }

    public string StudentName { get; set; }

    public string StudentNumber { get; set; }

    public string UserName { get; set; }

    public string ResourceName { get; set; }

    public bool IsSendSms { get; set; }
}
