/*
 * Flat copy of a subscription payment, made to travel on ABP's distributed event bus, with one
 * plain auto-property per field and no logic. Where an entity type is registered with
 * AbpDistributedEntityEventOptions.Map against this type, the DbContext turns each saved change
 * into this object through IObjectMapper and wraps it in EntityCreatedEto, EntityUpdatedEto or
 * EntityDeletedEto. Subscribers therefore see only what these properties carry.
 */
using System;
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace Zaltavan.EC.Payments;

/// <summary>
/// Distributed mirror of SubscriptionPayment. A field added to the entity must be added here too,
/// or it is dropped from published events.
/// </summary>
public class SubscriptionPaymentEto : EntityEto<Guid>
{
    public virtual Guid? TenantId { get; set; }
    /// <summary>
    /// SubscriptionId and AppUserId are non-nullable Guids, so an unset value reaches subscribers
    /// as Guid.Empty rather than null.
    /// </summary>
    public virtual Guid SubscriptionId { get; set; }
    public virtual Guid? ResourceId { get; set; }
    public virtual Guid AppUserId { get; set; }
    public virtual string? Number { get; set; }
    public virtual string Description { get; set; }
    public virtual SubscriptionPaymentGatewayType GatewayType { get; set; }
    public virtual SubscriptionPaymentStatus PaymentState { get; set; }
    public virtual PaymentPeriodType PaymentPeriodType { get; set; }
    /// <summary>
    /// Amount, Discount, ActualAmount and RefundAmount are separate decimals; nothing here derives
    /// one from another, so each arrives exactly as the entity held it.
    /// </summary>
    public virtual decimal Amount { get; set; }
    public virtual DateTime? ResourceBeginDateUtc { get; set; }
    public virtual DateTime? ResourceEndDateUtc { get; set; }
    public virtual int? HourCount { get; set; }
    public virtual int? DayCount { get; set; }
    public virtual string? TransactionNumber { get; set; }
    public virtual string? BillNumber { get; set; }
    public virtual bool IsRecurring { get; set; }
    public virtual Guid? PaymentId { get; set; }
    public virtual DateTime? PaidTime { get; set; }
    public virtual DateTime? CompletionTime { get; set; }
    public virtual DateTime? CanceledTime { get; set; }
    public virtual string? CancellationReason { get; set; }
    public virtual string Currency { get; set; }
    public virtual decimal Discount { get; set; }
    public virtual decimal ActualAmount { get; set; }
    public virtual decimal RefundAmount { get; set; }
    public virtual string? CustomerRemark { get; set; }
    public virtual string? StaffRemark { get; set; }
    public virtual ResourcePaymentType ResourcePaymentType { get; set; }
    /// <summary>
    /// These doubles can hold fractional counts, unlike the int HourCount and DayCount.
    /// </summary>
    public virtual double? HourlyCount { get; set; }
    public virtual double? DailyCount { get; set; }
    public virtual double? WeeklyCount { get; set; }
    public virtual double? MonthlyCount { get; set; }
    public virtual double? YearlyCount { get; set; }
    public virtual bool Refundable { get; set; }
    public virtual string? RefundableReason { get; set; }
    public virtual DateTime? NegativeResourceBeginDateUtc { get; set; }
    public virtual DateTime? NegativeResourceEndDateUtc { get; set; }
    public virtual int? SubscriptionCount { get; set; }
}
