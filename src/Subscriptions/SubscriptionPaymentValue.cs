/*
 * Holds one subscription payment's amounts, date and refundable flag as an ABP value object, with
 * no behavior of its own.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Values;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionPaymentValue : ValueObject
{
    public Guid SubscriptionId { get; set; }
    
    public Guid? TenantId { get; set; }
    
    public decimal Amount { get; set; }
    
    public decimal ActualAmount { get; set; }
    
    public decimal? DailyAmount { get; set; }
    
    public DateTime? Date { get; set; }
    
    public bool Refundable { get; set; }
    
    public SubscriptionPaymentValue()
    {

    }

    /// <summary>
    /// Lists all seven properties, so value comparison covers every one; a new property counts only
    /// once it is added here.
    /// </summary>
    protected override IEnumerable<object> GetAtomicValues()
    {
        yield return SubscriptionId;
        yield return TenantId;
        yield return Amount;
        yield return ActualAmount;
        yield return DailyAmount;
        yield return Date;
        yield return Refundable;
    }
}
