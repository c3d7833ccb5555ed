/*
 * Distributed event payload routed by its EventName string. It identifies a tenant, student and
 * user together with a ResourceTypeName; here StudentId is required, unlike the nullable StudentId
 * in the other subscription events.
 */
using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions;

[EventName("EC.Subscription.UserNotSubscribedResourceType")]
public class UserNotSubscribedResourceTypeEto
{
    public Guid? TenantId { get; set; }
    public string? TenantName { get; set; }
    public Guid StudentId { get; set; }
    public Guid UserId { get; set; }
    public string? StudentName { get; set; }
    public string? StudentNumber { get; set; }

    /// <summary>
    /// User.Name/User.UserName
    /// </summary>
    public string? UserName { get; set; }

    public string ResourceTypeName { get; set; }
}
