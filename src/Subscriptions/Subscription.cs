/*
 * Holds one user's subscription to a resource for a tenant: its period in UTC, payment amounts and
 * states, status, and the purchased and remaining counts. The constructor limits the lengths of
 * its text fields. UpdateSubscriptionByPayment moves the end date and adds to the counts according
 * to the kind of payment. The remaining methods compare the end date with the current UTC time,
 * and a null end date means no time limit.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions;

public class Subscription : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }

    public virtual string Name { get; set; }

    public virtual string DisplayName { get; set; }

    public virtual DateTime? SubscriptionBeginDateUtc { get; set; }

    public virtual DateTime? SubscriptionEndDateUtc { get; set; }

    public virtual bool IsInTrialPeriod { get; set; }

    public virtual Payments.SubscriptionPaymentType PaymentType { get; set; }

    public virtual SubscriptionStatus State { get; set; }

    public virtual bool IsActive { get; set; }

    public virtual decimal? Amount { get; set; }

    public virtual decimal? RefundedAmount { get; set; }

    public virtual string Remark { get; set; }

    public virtual Payments.SubscriptionPaymentStatus PaymentState { get; set; }

    public virtual bool IsAllowAmountNotEqual { get; set; }

    public virtual string AmountNotEqualReason { get; set; }

    public virtual decimal OriginalPaymentAmount { get; set; }

    public virtual decimal PaymentDiscount { get; set; }

    public virtual decimal ActualPaymentAmount { get; set; }

    public virtual decimal PendingRefundAmount { get; set; }

    public virtual DateTime? CompletionTime { get; set; }

    public virtual DateTime? CanceledTime { get; set; }

    public virtual string Currency { get; set; }

    public virtual SubscriptionType SubscriptionType { get; set; }

    public virtual int? Count { get; set; }

    public virtual int? RemainingCount { get; set; }

    public Guid ResourceId { get; set; }

    public Guid? ResourceTypeId { get; set; }

    public Guid AppUserId { get; set; }

    public Subscription()
    {
        
    }

    public Subscription(Guid id, Guid resourceId, Guid? resourceTypeId, Guid appUserId,
        string name, string displayName, bool isInTrialPeriod,
        Payments.SubscriptionPaymentType paymentType, SubscriptionStatus state, bool isActive,
        string remark, Payments.SubscriptionPaymentStatus paymentState,
        bool isAllowAmountNotEqual, string amountNotEqualReason,
        decimal originalPaymentAmount, decimal paymentDiscount, decimal actualPaymentAmount, decimal pendingRefundAmount,
        string currency, SubscriptionType subscriptionType,
        DateTime? subscriptionBeginDateUtc = null, DateTime? subscriptionEndDateUtc = null,
        decimal? amount = null, decimal? refundedAmount = null,
        DateTime? completionTime = null, DateTime? canceledTime = null, int? count = null, int? remainingCount = null) : base(id)
    {
        // Check.Length throws when a value exceeds its maximum: 128 characters for name and
        // display name, 256 for remark and 265 for the not-equal reason. Longer input stops
        // construction before any property is set.
        Check.Length(name, nameof(name), 128);
        Check.Length(displayName, nameof(displayName), 128);
        Check.Length(remark, nameof(remark), 256);
        Check.Length(amountNotEqualReason, nameof(amountNotEqualReason), 265);

        Name = name;
        DisplayName = displayName;
        IsInTrialPeriod = isInTrialPeriod;
        PaymentType = paymentType;
        State = state;
        IsActive = isActive;
        Remark = remark;
        PaymentState = paymentState;
        IsAllowAmountNotEqual = isAllowAmountNotEqual;
        AmountNotEqualReason = amountNotEqualReason;
        OriginalPaymentAmount = originalPaymentAmount;
        PaymentDiscount = paymentDiscount;
        ActualPaymentAmount = actualPaymentAmount;
        PendingRefundAmount = pendingRefundAmount;

        Currency = currency;

        SubscriptionType = subscriptionType;
        SubscriptionBeginDateUtc = subscriptionBeginDateUtc;
        SubscriptionEndDateUtc = subscriptionEndDateUtc;
        Amount = amount;
        RefundedAmount = refundedAmount;
        CompletionTime = completionTime;
        CanceledTime = canceledTime;
        Count = count;
        RemainingCount = remainingCount;
        ResourceId = resourceId;
        ResourceTypeId = resourceTypeId;
        AppUserId = appUserId;
    }

    /// <summary>
    /// Applies a payment of the given type to the period and the counts. Any resourcePaymentType
    /// other than the four handled cases throws ArgumentException before the counts change.
    /// </summary>
    public void UpdateSubscriptionByPayment(Payments.ResourcePaymentType resourcePaymentType, double days, int count)
    {
        switch (resourcePaymentType)
        {
            case Payments.ResourcePaymentType.Package:
            case Payments.ResourcePaymentType.Course:

                // Package and Course set the end from the begin date. With begin at midnight and
                // days 30, the end is 30 days later minus one second, which is 23:59:59 on the
                // 29th day after the begin day. Without a begin date, or with days of 0 or less,
                // the end stays as it was.
                if (SubscriptionBeginDateUtc.HasValue && days > 0)
                {
                    SubscriptionEndDateUtc = SubscriptionBeginDateUtc.Value.AddDays(days);
                    SubscriptionEndDateUtc = SubscriptionEndDateUtc.Value.AddSeconds(-1);
                }

                break;
            case Payments.ResourcePaymentType.DurationRenew:

                // A duration-based subscription with no end date throws here, before the counts
                // change; other types with no end date pass through unchanged.
                if (SubscriptionType == SubscriptionType.DurationBased)
                {
                    if (!SubscriptionEndDateUtc.HasValue)
                    {
                        throw new InvalidOperationException("Can not extend the duration type subscription's date while it's null!");
                    }
                }
                // Extends the existing end date by days with no one-second adjustment; days of 0
                // or less leave it as it is.
                if (SubscriptionEndDateUtc.HasValue && days > 0)
                {
                    SubscriptionEndDateUtc = SubscriptionEndDateUtc.Value.AddDays(days);
                }

                break;
            case Payments.ResourcePaymentType.CountRenew:

                // A subscription with no end date gets one counted from now when days are given,
                // which ends its unlimited time.
                if (HasUnlimitedTimeSubscription() && days > 0)
                {
                    // DateTime.Now is local time and is converted to UTC after the days are added;
                    // then one second is removed, as in the Package case.
                    SubscriptionEndDateUtc = DateTime.Now.AddDays(days).ToUniversalTime();
                    SubscriptionEndDateUtc = SubscriptionEndDateUtc.Value.AddSeconds(-1);
                }

                break;
            default:
                throw new ArgumentException();
        }

        // Count and RemainingCount are nullable, so a null stays null after the addition;
        // otherwise, for example, Count 10 with count 5 gives 15. This runs for every handled
        // payment type.
        Count = Count + count;
        RemainingCount = RemainingCount + count;
    }

    public bool IsSubscriptionEnded()
    {
        // A null end date makes this lifted comparison false, so an unlimited subscription never
        // counts as ended.
        return this.SubscriptionEndDateUtc < DateTime.Now.ToUniversalTime();
    }

    public int CalculateRemainingDayCount()
    {
        if (!SubscriptionEndDateUtc.HasValue)
        {
            return 0;
        }
        // TimeSpan.Days truncates toward zero: 36 hours left gives 1, 12 hours past the end gives
        // 0, and 36 hours past gives -1. A null end date also returns 0.
        return (SubscriptionEndDateUtc.Value - DateTime.Now.ToUniversalTime()).Days;
    }

    public bool HasUnlimitedTimeSubscription() 
    {
        return !SubscriptionEndDateUtc.HasValue;
    }
}
