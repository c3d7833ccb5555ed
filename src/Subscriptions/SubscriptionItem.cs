/*
 * Persisted subscription item: one consumable unit of a subscription, tied to a consumer and
 * optionally to a payment and a resource. It holds a status, a schedule, calendar display flags
 * and several money amounts. It is multi-tenant and fully audited, including soft delete, and
 * carries an optimistic concurrency stamp and an extensible property bag. SubscriptionItemManager
 * creates it through the public constructor, rewrites it in UpdateAsync and ConsumeAsync, and
 * looks it up by SubscriptionId in IsExistingAsync. SubscriptionItemChange rows point back to it
 * by id.
 */
using System;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionItem : FullAuditedEntity<Guid>, IMultiTenant, IHasConcurrencyStamp, IHasExtraProperties
{
    /// <summary>
    /// Neither the public constructor nor the manager methods set this; ABP's multi-tenancy data
    /// filter uses it to limit queries to the current tenant.
    /// </summary>
    public virtual Guid? TenantId { get; set; }
    public virtual string Name { get; set; }
    public virtual Guid ConsumerId { get; set; }
    /// <summary>
    /// ConsumeAsync overwrites this with whatever status its caller passes, with no check against
    /// the current value.
    /// </summary>
    public virtual SubscriptionItemStatus State { get; set; }
    /// <summary>
    /// The state before the change being saved; set by the DbContext on update and not stored.
    /// </summary>
    public virtual SubscriptionItemStatus? PreviousState { get; set; }
    public virtual SubscriptionConsumingMode ConsumingMode { get; set; }
    public virtual DateTime? PlannedDateTime { get; set; }
    public virtual DateTime? ConsumedDateTime { get; set; }
    public virtual long RemindTimeSpan { get; set; }
    public virtual DateTime? StartTime { get; set; }
    public virtual DateTime? EndTime { get; set; }
    public virtual bool IsAllDayEvent { get; set; }
    public virtual string Location { get; set; }
    public virtual string Description { get; set; }

    /// <summary>
    /// Group through ClassNames, and the editable flags below, are stored exactly as passed.
    /// Nothing here derives StartTimeStr or EndTimeStr from StartTime or EndTime, so the two pairs
    /// can disagree.
    /// </summary>
    public virtual string Group { get; set; }
    public virtual decimal? OriginalPrice { get; set; }
    public virtual decimal? Price { get; set; }
    public virtual string Title { get; set; }
    public virtual string Url { get; set; }
    /// <summary>
    /// The null-forgiving initializers only quiet nullable warnings. The public constructor assigns
    /// these three from optional parameters that default to null, so they can still hold null.
    /// </summary>
    public virtual string StartTimeStr { get; set; } = null!;
    public virtual string EndTimeStr { get; set; } = null!;
    public virtual string ClassNames { get; set; } = null!;

    public virtual bool Editable { get; set; }
    public virtual bool StartEditable { get; set; }
    public virtual bool DurationEditable { get; set; }
    public virtual bool ResourceEditable { get; set; }
    /// <summary>
    /// ConsumeAsync always sets this to false, whatever the item was created with.
    /// </summary>
    public virtual bool Refundable { get; set; }
    public virtual DateTime? BelongDate { get; set; }

    /// <summary>
    /// 负净值归属日期，根据业务学员必须在支付后至该日期前确认开通，否则该项目被认为作废
    /// </summary>
    public virtual DateTime? NegativeBelongDate { get; set; }

    /// <summary>
    /// 当初支付时的价格
    /// </summary>
    public virtual decimal? InitialPrice { get; set; }

    /// <summary>
    /// 实际实际应付的价格
    /// </summary>
    public virtual decimal? Amount { get; set; }

    /// <summary>
    /// 退款金额不能大于应付实付的金额
    /// </summary>
    public virtual decimal? RefundAmount { get; set; }

    /// <summary>
    /// 消费金额
    /// </summary>
    public virtual decimal? ConsumedAmount { get; set; }
    public virtual SubscriptionItemType SubscriptionItemType { get; set; }
    public virtual DateTime? ValidDate { get; set; }
    /// <summary>
    /// IsExistingAsync first matches on SubscriptionId together with SubscriptionPaymentId, so an
    /// item whose payment id is null never matches that test.
    /// </summary>
    public Guid SubscriptionId { get; set; }
    public Guid? SubscriptionPaymentId { get; set; }
    public Guid? ResourceId { get; set; }
    public Guid? ResourceCategoryId { get; set; }
    public Guid? ResourceTypeId { get; set; }

    /// <summary>
    /// The constructor seeds this with a fresh 32-character hex string.
    /// SubscriptionItemManager.UpdateAsync replaces it with the caller's stamp when one is given,
    /// which lets a save based on a stale read be rejected.
    /// </summary>
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Both constructors start the bag empty and then fill in any defaults configured for this
    /// entity type.
    /// </summary>
    public virtual ExtraPropertyDictionary ExtraProperties { get; protected set; }

    /// <summary>
    /// Parameterless constructor used when the ORM materializes rows; apart from the property bag,
    /// it sets no field.
    /// </summary>
    protected SubscriptionItem()
    {
        ExtraProperties = [];
        this.SetDefaultsForExtraProperties();
    }

    /// <summary>
    /// Takes every column except TenantId and the audit fields, with the id supplied by the caller;
    /// the manager passes GuidGenerator.Create(). All optional parameters default to null, so
    /// omitted values are stored as null.
    /// </summary>
    public SubscriptionItem(
        Guid id,
        Guid subscriptionId,
        Guid? subscriptionPaymentId,
        Guid? resourceId,
        Guid? resourceCategoryId,
        Guid? resourceTypeId,
        Guid consumerId,
        SubscriptionItemStatus state,
        SubscriptionConsumingMode consumingMode,
        long remindTimeSpan,
        bool isAllDayEvent,
        bool editable,
        bool startEditable,
        bool durationEditable,
        bool resourceEditable,
        bool refundable,
        SubscriptionItemType subscriptionItemType,
        string? name = null,
        DateTime? plannedDateTime = null,
        DateTime? consumedDateTime = null,
        DateTime? startTime = null,
        DateTime? endTime = null,
        string? location = null,
        string? description = null,
        string? group = null,
        decimal? originalPrice = null,
        decimal? price = null,
        string? title = null,
        string? url = null,
        string? startTimeStr = null,
        string? endTimeStr = null,
        string? classNames = null,
        DateTime? belongDate = null,
        DateTime? negativeBelongDate = null,
        decimal? initialPrice = null,
        decimal? amount = null,
        decimal? refundAmount = null,
        decimal? consumedAmount = null,
        DateTime? validDate = null) : base(id)
    {
        ConcurrencyStamp = Guid.NewGuid().ToString("N");
        // Each Check.Length throws an ArgumentException when a string exceeds its
        // SubscriptionItemConsts limit, and lets null pass. An overlong value fails construction
        // before any field below is assigned.
        Check.Length(name, nameof(name), SubscriptionItemConsts.MaxNameLength);
        Check.Length(location, nameof(location), SubscriptionItemConsts.MaxLocationLength);
        Check.Length(description, nameof(description), SubscriptionItemConsts.MaxDescriptionLength);
        Check.Length(group, nameof(group), SubscriptionItemConsts.MaxGroupLength);
        Check.Length(title, nameof(title), SubscriptionItemConsts.MaxTitleLength);
        Check.Length(url, nameof(url), SubscriptionItemConsts.MaxUrlLength);
        Check.Length(startTimeStr, nameof(startTimeStr), SubscriptionItemConsts.MaxStartTimeStrLength);
        Check.Length(endTimeStr, nameof(endTimeStr), SubscriptionItemConsts.MaxEndTimeStrLength);
        Check.Length(classNames, nameof(classNames), SubscriptionItemConsts.MaxClassNamesLength);
        ConsumerId = consumerId;
        State = state;
        ConsumingMode = consumingMode;
        RemindTimeSpan = remindTimeSpan;
        IsAllDayEvent = isAllDayEvent;
        Editable = editable;
        StartEditable = startEditable;
        DurationEditable = durationEditable;
        ResourceEditable = resourceEditable;
        Refundable = refundable;
        SubscriptionItemType = subscriptionItemType;
        Name = name;
        PlannedDateTime = plannedDateTime;
        ConsumedDateTime = consumedDateTime;
        StartTime = startTime;
        EndTime = endTime;
        Location = location;
        Description = description;
        Group = group;
        OriginalPrice = originalPrice;
        Price = price;
        Title = title;
        Url = url;
        StartTimeStr = startTimeStr;
        EndTimeStr = endTimeStr;
        ClassNames = classNames;
        BelongDate = belongDate;
        NegativeBelongDate = negativeBelongDate;
        InitialPrice = initialPrice;
        Amount = amount;
        RefundAmount = refundAmount;
        ConsumedAmount = consumedAmount;
        ValidDate = validDate;

        SubscriptionId = subscriptionId;
        SubscriptionPaymentId = subscriptionPaymentId;
        ResourceId = resourceId;
        ResourceCategoryId = resourceCategoryId;
        ResourceTypeId = resourceTypeId;
        ExtraProperties = [];
        this.SetDefaultsForExtraProperties();
    }
}
