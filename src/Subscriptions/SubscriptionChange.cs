/*
 * One entry in a subscription's state history: the state it moved to, the reason, when the change
 * happened and a remark, linked by SubscriptionId and kept per tenant.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionChange: FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }

    public virtual DateTime ChangedTime { get; set; }

    public virtual string Remark { get; set; }

    public virtual SubscriptionStatus State { get; set; }

    public virtual SubscriptionChangeReason ChangeReason { get; set; }

    public Guid SubscriptionId { get; set; }

    public SubscriptionChange()
    {
        
    }

    public SubscriptionChange(Guid id, DateTime changedTime, string remark, SubscriptionStatus state, SubscriptionChangeReason changeReason) : base(id)
    {
        // Remark is limited to 128 characters; SubscriptionId and TenantId are left at their
        // defaults by this constructor.
        Check.Length(remark, nameof(remark), 128);
        ChangedTime = changedTime;
        Remark = remark;
        State = state;
        ChangeReason = changeReason;
    }
}
