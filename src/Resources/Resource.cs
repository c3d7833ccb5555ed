/*
 * Models a tenant-scoped, fully audited product that can be sold over several price periods, and
 * answers pricing questions from its nullable price fields. The constructor checks the name and
 * text lengths, then stores every value. IsFree, IsOneTimeSubscription and HasTrial derive status
 * only from which prices are null, and GetPaymentAmount relies on GetPaymentAmountOrNull to map a
 * payment period to a price.
 */
using System;
using JetBrains.Annotations;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Subscriptions;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Resources;

public class Resource : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }
    public virtual string Name { get; set; }    
    public virtual string DisplayName { get; set; }
    public virtual string Alias { get; set; }
    /// <summary>
    /// Each price is nullable, and null means the period has no price, which is distinct from 0: a
    /// price of 0 still makes IsFree false.
    /// </summary>
    public virtual decimal? Price { get; set; }
    public virtual decimal? AnnualPrice { get; set; }
    public virtual decimal? MonthlyPrice { get; set; }
    public virtual decimal? DailyPrice { get; set; }
    public virtual decimal? WeeklyPrice { get; set; }
    public virtual decimal? HourlyPrice { get; set; }
    public virtual decimal? PeriodicPrice { get; set; }
    public virtual int? PriceAllowedResourceQuantity { get; set; }
    public virtual Guid? ExpiringResourceId { get; set; }
    
    public virtual int? TrialDayCount { get; set; }
    public virtual int? WaitingDayAfterExpire { get; set; }
    public virtual int? OneTimeSubscriptionDefaultDayCount { get; set; }
    public virtual string Description { get; set; }
    public virtual bool IsCheckSubscriptionPaymentTotalEnabled { get; set; }
    public virtual int DisplayOrder { get; set; }
    public virtual double? PeriodicDayCount { get; set; }
    public virtual double? HourlyHourCount { get; set; }
    public virtual DateTime? DefaultResourceBeginDate { get; set; }
    public virtual SubscriptionType SubscriptionType { get; set; }
    public virtual bool IsActive { get; set; }
    
    public Guid ResourceTypeId { get; set; }
    
    public Guid? ResourceCategoryId { get; set; }
    
    public Guid? MeasureUnitId { get; set; }
    
    /// <summary>
    /// Sets nothing and runs none of the checks below, so an instance made this way can hold a null
    /// Name.
    /// </summary>
    public Resource()
    {
    }

    public Resource(
        Guid id,
        Guid resourceTypeId,
        Guid? resourceCategoryId,
        Guid? measureUnitId,
        string name,
        string displayName,
        string alias,
        string description,
        bool isCheckSubscriptionPaymentTotalEnabled,
        int displayOrder,
        SubscriptionType subscriptionType,
        bool isActive,
        decimal? price = null, 
        decimal? annualPrice = null, 
        decimal? monthlyPrice = null, 
        decimal? dailyPrice = null, 
        decimal? weeklyPrice = null, 
        decimal? hourlyPrice = null, 
        decimal? periodicPrice = null, 
        int? priceAllowedResourceQuantity = null, 
        Guid? expiringResourceId = null, 
        int? trialDayCount = null, 
        int? waitingDayAfterExpire = null, 
        int? oneTimeSubscriptionDefaultDayCount = null,
        double? periodicDayCount = null,
        double? hourlyHourCount = null,
        DateTime? defaultResourceBeginDate = null)
    {
        Id = id;
        // Only null is rejected here and whitespace-only names pass, while ResourceManager refuses
        // them. Null displayName, alias and description pass the length checks, which throw only
        // when a value exceeds 128 or 256 characters.
        Check.NotNull(name, nameof(name));
        Check.Length(name, nameof(name), 128);
        Check.Length(displayName, nameof(displayName), 128);
        Check.Length(alias, nameof(alias), 128);
        Check.Length(description, nameof(description), 256);
        Name = name;
        DisplayName = displayName;
        Alias = alias;
        Description = description;
        IsCheckSubscriptionPaymentTotalEnabled = isCheckSubscriptionPaymentTotalEnabled;
        DisplayOrder = displayOrder;
        SubscriptionType = subscriptionType;
        IsActive = isActive;
        Price = price;
        AnnualPrice = annualPrice;
        MonthlyPrice = monthlyPrice;
        DailyPrice = dailyPrice;
        WeeklyPrice = weeklyPrice;
        HourlyPrice = hourlyPrice;
        PeriodicPrice = periodicPrice;
        PriceAllowedResourceQuantity = priceAllowedResourceQuantity;
        ExpiringResourceId = expiringResourceId;
        TrialDayCount = trialDayCount;
        WaitingDayAfterExpire = waitingDayAfterExpire;
        OneTimeSubscriptionDefaultDayCount = oneTimeSubscriptionDefaultDayCount;
        PeriodicDayCount = periodicDayCount;
        HourlyHourCount = hourlyHourCount;
        DefaultResourceBeginDate = defaultResourceBeginDate;
        
        ResourceTypeId = resourceTypeId;
        ResourceCategoryId = resourceCategoryId;
        MeasureUnitId = measureUnitId;
    }
    
    /// <summary>
    /// True only when all seven price fields are null. For example, Price = 0 with the rest null
    /// gives false, because zero is a value.
    /// </summary>
    public bool IsFree
    {
        get
        {
            return MonthlyPrice == null && 
                   AnnualPrice == null && 
                   DailyPrice == null && 
                   WeeklyPrice == null && 
                   HourlyPrice == null && 
                   Price == null &&
                   PeriodicPrice == null;
        }
    }
    
    /// <summary>
    /// Same test as IsFree without Price. A resource with only Price set is therefore a one-time
    /// subscription but not free, and a free resource also counts as one-time.
    /// </summary>
    public bool IsOneTimeSubscription
    {
        get
        {
            return MonthlyPrice == null &&
                   AnnualPrice == null &&
                   WeeklyPrice == null &&
                   DailyPrice == null &&
                   HourlyPrice == null &&
                   PeriodicPrice == null;
        }
    }
    
    /// <summary>
    /// True only for a priced resource whose TrialDayCount is above zero; a null, 0 or negative
    /// count gives false.
    /// </summary>
    public bool HasTrial()
    {
        if (IsFree)
        {
            return false;
        }

        if (TrialDayCount == null)
        {
            return false;
        }

        return TrialDayCount > 0;
    }

    /// <summary>
    /// Throws a plain Exception naming DisplayName when the period has no price, including a null
    /// period or one the switch does not list.
    /// </summary>
    public decimal GetPaymentAmount(PaymentPeriodType? paymentPeriodType)
    {
        var amount = GetPaymentAmountOrNull(paymentPeriodType);
        
        if (amount == null)
        {
            throw new Exception($"No price information found for {DisplayName} resource!");
        }

        return amount.Value;
    }
    
    /// <summary>
    /// Multi-month periods scale MonthlyPrice with lifted decimal arithmetic: MonthlyPrice 10 with
    /// OneTimeWith3Month gives 30, while a null MonthlyPrice stays null. Unlisted periods and a
    /// null argument fall to the default arm and return null.
    /// </summary>
    public decimal? GetPaymentAmountOrNull(PaymentPeriodType? paymentPeriodType)
    {
        return paymentPeriodType switch
        {
            PaymentPeriodType.OneTime => Price,
            PaymentPeriodType.OneTimeWithHour => HourlyPrice,
            PaymentPeriodType.OneTimeWithDay => DailyPrice,
            PaymentPeriodType.OneTimeWithWeek => WeeklyPrice,
            PaymentPeriodType.OneTimeWithMonth => MonthlyPrice,
            PaymentPeriodType.OneTimeWith2Month => MonthlyPrice * 2,
            PaymentPeriodType.OneTimeWith3Month => MonthlyPrice * 3,
            PaymentPeriodType.OneTimeWith4Month => MonthlyPrice * 4,
            PaymentPeriodType.OneTimeWith5Month => MonthlyPrice * 5,
            PaymentPeriodType.OneTimeWith6Month => MonthlyPrice * 6,
            PaymentPeriodType.OneTimeWith7Month => MonthlyPrice * 7,
            PaymentPeriodType.OneTimeWith8Month => MonthlyPrice * 8,
            PaymentPeriodType.OneTimeWith9Month => MonthlyPrice * 9,
            
            PaymentPeriodType.OneTimeWithYear => AnnualPrice,
            
            PaymentPeriodType.OneTimeWithPeriodic => PeriodicPrice,

            _ => null
        };
    }

    /// <summary>
    /// Compares only MonthlyPrice and AnnualPrice, and two nulls count as equal, so resources
    /// priced only by DailyPrice match whatever their daily prices. A free instance returns false
    /// without reading the argument; otherwise the argument must not be null.
    /// </summary>
    public bool HasSamePrice(Resource resource)
    {
        if (IsFree)
        {
            return false;
        }
        
        return MonthlyPrice == resource.MonthlyPrice &&
               AnnualPrice == resource.AnnualPrice;
    }
}
