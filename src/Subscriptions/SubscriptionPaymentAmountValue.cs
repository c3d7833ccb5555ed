/*
 * Carries a per-subscription payment calculation result as a value object: amounts, day counts,
 * dates and remarks, each held both overall and by subscription items. It has no logic beyond
 * listing its values for ABP's value comparison.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Values;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionPaymentAmountValue : ValueObject
{
    public Guid SubscriptionId { get; set; }
    
    public Guid? TenantId { get; set; }
    
    public decimal Amount { get; set; }
    
    /// <summary>
    /// Nullable, unlike Amount, so it can record that there is no daily price, which matches the
    /// type of Resource.DailyPrice.
    /// </summary>
    public decimal? ResourceDailyPrice { get; set; }
    
    public int ValidDays { get; set; }
    
    public int SpanDays { get; set; }
    
    public int CumulativeValidDays { get; set; }
    
    public int TotalValidDays { get; set; }

    public DateTime? BeginDate { get; set; }

    public DateTime? EndDate { get; set; }
    
    public string Remark { get; set; }
    
    public string ValidDaysRemark { get; set; }
    
    public int RefundableDays { get; set; }
    
    public string RefundableDaysRemark { get; set; }

    public int ValidDaysBySubscriptionItems { get; set; }
    
    public int RefundableDaysBySubscriptionItems { get; set; }
    
    public string ValidDaysRemarkBySubscriptionItems { get; set; }
    
    public string RefundableDaysRemarkBySubscriptionItems { get; set; }
    
    public decimal AmountBySubscriptionItems { get; set; }
    
    public decimal RefundableAmountBySubscriptionItems { get; set; }
    
    public SubscriptionPaymentAmountValue()
    {

    }

    /// <summary>
    /// Yields all twenty properties in declaration order. Value comparison walks these sequences
    /// pairwise, so two instances match only when every value matches in the same position. A
    /// property added to the class but not listed here is ignored by that comparison.
    /// </summary>
    protected override IEnumerable<object> GetAtomicValues()
    {
        yield return SubscriptionId;
        yield return TenantId;
        yield return Amount;
        yield return ResourceDailyPrice;
        yield return ValidDays;
        yield return SpanDays;
        yield return CumulativeValidDays;
        yield return TotalValidDays;
        yield return BeginDate;
        yield return EndDate;
        yield return Remark;
        yield return ValidDaysRemark;
        yield return RefundableDays;
        yield return RefundableDaysRemark;
        yield return ValidDaysBySubscriptionItems;
        yield return RefundableDaysBySubscriptionItems;
        yield return ValidDaysRemarkBySubscriptionItems;
        yield return RefundableDaysRemarkBySubscriptionItems;
        yield return AmountBySubscriptionItems;
        yield return RefundableAmountBySubscriptionItems;
    }
}
