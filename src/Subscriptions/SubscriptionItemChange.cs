/*
 * Audited, multi-tenant record of one status change of a subscription item. It stores when the
 * change happened, the planned and replanned times, the new status, a reason and an optional
 * remark. The abstract base carries all columns and constructors; the concrete
 * SubscriptionItemChange only forwards to it. SubscriptionItemChangeManager builds and edits these
 * records.
 */
using System;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions;

/// <summary>
/// Derives from AuditedEntity, so unlike SubscriptionItem it has no soft-delete fields.
/// </summary>
public abstract class SubscriptionItemChangeBase : AuditedEntity<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }
    public virtual DateTime ChangedTime { get; set; }
    public virtual DateTime? PlannedTime { get; set; }
    public virtual DateTime? ReplannedTime { get; set; }
    public virtual SubscriptionItemStatus State { get; set; }
    public virtual SubscriptionItemChangeReason ChangeReason { get; set; }
    public virtual string? Remark { get; set; }
    public Guid SubscriptionItemId { get; set; }

    protected SubscriptionItemChangeBase()
    {
    }

    public SubscriptionItemChangeBase(Guid id, Guid subscriptionItemId, DateTime changedTime, SubscriptionItemStatus state, SubscriptionItemChangeReason changeReason, DateTime? plannedTime = null, DateTime? replannedTime = null, string remark = null) : base(id)
    {
        // A remark longer than SubscriptionItemChangeConsts.MaxRemarkLength throws here, and null
        // passes. TenantId is left unset by this constructor.
        Check.Length(remark, nameof(remark), SubscriptionItemChangeConsts.MaxRemarkLength);
        ChangedTime = changedTime;
        State = state;
        ChangeReason = changeReason;
        PlannedTime = plannedTime;
        ReplannedTime = replannedTime;
        Remark = remark;
        SubscriptionItemId = subscriptionItemId;
    }
}

public class SubscriptionItemChange : SubscriptionItemChangeBase
{
    protected SubscriptionItemChange()
    {
    }

    public SubscriptionItemChange(Guid id, Guid subscriptionItemId, DateTime changedTime, SubscriptionItemStatus state, SubscriptionItemChangeReason changeReason, DateTime? plannedTime = null, DateTime? replannedTime = null, string remark = null)
        : base(id, subscriptionItemId, changedTime, state, changeReason, plannedTime, replannedTime, remark)
    {
    }
}
