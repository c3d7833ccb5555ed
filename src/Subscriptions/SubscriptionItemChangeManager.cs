/*
 * Domain service that creates and edits SubscriptionItemChange rows through the injected
 * repository. CreateAsync validates its arguments, takes a new id from ABP's GuidGenerator and
 * inserts the row. UpdateAsync loads a row by id, overwrites every column with the arguments and
 * saves it. Neither method reads or changes the SubscriptionItem the record refers to.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace Zaltavan.EC.Subscriptions;

public abstract class SubscriptionItemChangeManagerBase : DomainService
{
    /// <summary>
    /// Protected so that subclasses of the base use the same repository instance.
    /// </summary>
    protected ISubscriptionItemChangeRepository _subscriptionItemChangeRepository;

    public SubscriptionItemChangeManagerBase(ISubscriptionItemChangeRepository subscriptionItemChangeRepository)
    {
        _subscriptionItemChangeRepository = subscriptionItemChangeRepository;
    }

    public virtual async Task<SubscriptionItemChange> CreateAsync(
        Guid subscriptionItemId, DateTime changedTime, SubscriptionItemStatus state,
        SubscriptionItemChangeReason changeReason, DateTime? plannedTime = null,
        DateTime? replannedTime = null, string? remark = null)
    {
        Check.NotNull(subscriptionItemId, nameof(subscriptionItemId));
        Check.NotNull(changedTime, nameof(changedTime));
        Check.NotNull(state, nameof(state));
        Check.NotNull(changeReason, nameof(changeReason));
        // The remark length is checked here and again in the entity constructor. An overlong
        // remark throws ArgumentException before any id is generated.
        Check.Length(remark, nameof(remark), SubscriptionItemChangeConsts.MaxRemarkLength);

        var subscriptionItemChange = new SubscriptionItemChange(
         GuidGenerator.Create(),
         subscriptionItemId, changedTime, state, changeReason, plannedTime, replannedTime, remark
        );

        // Called without autoSave, so with ABP repositories the row is written when the
        // surrounding unit of work completes.
        return await _subscriptionItemChangeRepository.InsertAsync(subscriptionItemChange);
    }

    public virtual async Task<SubscriptionItemChange> UpdateAsync(
        Guid id, Guid subscriptionItemId, DateTime changedTime, SubscriptionItemStatus state,
        SubscriptionItemChangeReason changeReason, DateTime? plannedTime = null,
        DateTime? replannedTime = null, string? remark = null)
    {
        Check.NotNull(subscriptionItemId, nameof(subscriptionItemId));
        Check.NotNull(changedTime, nameof(changedTime));
        Check.NotNull(state, nameof(state));
        Check.NotNull(changeReason, nameof(changeReason));
        Check.Length(remark, nameof(remark), SubscriptionItemChangeConsts.MaxRemarkLength);

        // GetAsync throws EntityNotFoundException for an unknown id, so a missing record surfaces
        // as an exception rather than a null.
        var subscriptionItemChange = await _subscriptionItemChangeRepository.GetAsync(id);
        subscriptionItemChange.SubscriptionItemId = subscriptionItemId;
        subscriptionItemChange.ChangedTime = changedTime;
        subscriptionItemChange.State = state;
        subscriptionItemChange.ChangeReason = changeReason;
        // These optional arguments default to null, so an update that omits plannedTime,
        // replannedTime or remark clears the stored values.
        subscriptionItemChange.PlannedTime = plannedTime;
        subscriptionItemChange.ReplannedTime = replannedTime;
        subscriptionItemChange.Remark = remark;

        return await _subscriptionItemChangeRepository.UpdateAsync(subscriptionItemChange);
    }
}

public class SubscriptionItemChangeManager : SubscriptionItemChangeManagerBase
{
    public SubscriptionItemChangeManager(ISubscriptionItemChangeRepository subscriptionItemChangeRepository)
        : base(subscriptionItemChangeRepository)
    {
    }
}
