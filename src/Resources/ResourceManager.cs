/*
 * Creates and updates Resource aggregates through the injected repository after validating inputs.
 * CreateAsync checks arguments, takes a new id from the domain service's GuidGenerator, builds the
 * entity through its constructor and inserts it. UpdateAsync runs the same checks, loads the
 * existing entity and overwrites its fields before saving. Both return the entity the repository
 * hands back.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Resources;

public class ResourceManager : DomainService
{
    private readonly IResourceRepository _resourceRepository;

    public ResourceManager(IResourceRepository resourceRepository)
    {
        _resourceRepository = resourceRepository;
    }

    /// <summary>
    /// Parameters mirror the Resource constructor one for one and are passed in the same order, so
    /// adding a field means changing both signatures and the call below.
    /// </summary>
    public async Task<Resource> CreateAsync(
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
        Check.NotNull(resourceTypeId, nameof(resourceTypeId));
        // Stricter than the entity constructor, which only rejects null: an empty or whitespace
        // name is refused here before any entity is built.
        Check.NotNullOrWhiteSpace(name, nameof(name));
        Check.Length(name, nameof(name), maxLength: 128);
        Check.Length(displayName, nameof(displayName), maxLength: 128);
        Check.Length(alias, nameof(alias), maxLength: 128);
        Check.Length(description, nameof(description), maxLength: 256);
        Check.NotNull(subscriptionType, nameof(subscriptionType));

        // Only the generated id is new; every other value is forwarded unchanged, and the
        // constructor re-runs its own null and length checks.
        var resource = new Resource(
             GuidGenerator.Create(),
             resourceTypeId,
             resourceCategoryId,
             measureUnitId,
             name, 
             displayName,
             alias,
             description,
             isCheckSubscriptionPaymentTotalEnabled,
             displayOrder,
             subscriptionType,
             isActive,
             price,
             annualPrice,
             monthlyPrice,
             dailyPrice,
             weeklyPrice,
             hourlyPrice,
             periodicPrice,
             priceAllowedResourceQuantity,
             expiringResourceId,
             trialDayCount,
             waitingDayAfterExpire,
             oneTimeSubscriptionDefaultDayCount,
             periodicDayCount,
             hourlyHourCount,
             defaultResourceBeginDate
             );

        return await _resourceRepository.InsertAsync(resource);
    }

    /// <summary>
    /// A full replacement rather than a partial update: any optional argument left out defaults to
    /// null and clears the stored value, so callers must pass every price and setting they want
    /// kept.
    /// </summary>
    public async Task<Resource> UpdateAsync(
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
        // Checks run before loading, so invalid input fails without touching the repository.
        Check.NotNull(resourceTypeId, nameof(resourceTypeId));
        Check.NotNullOrWhiteSpace(name, nameof(name));
        Check.Length(name, nameof(name), maxLength: 128);
        Check.Length(displayName, nameof(displayName), maxLength: 128);
        Check.Length(alias, nameof(alias), maxLength: 128);
        Check.Length(description, nameof(description), maxLength: 256);
        Check.NotNull(subscriptionType, nameof(subscriptionType));

        // With ABP's GetAsync, a missing id raises an EntityNotFoundException rather than
        // returning null.
        var resource = await _resourceRepository.GetAsync(id);

        // Properties are assigned directly, so the Resource constructor checks do not run on
        // update and the checks above are the only ones. Id and TenantId are left as loaded.
        resource.ResourceTypeId = resourceTypeId;
        resource.ResourceCategoryId = resourceCategoryId;
        resource.MeasureUnitId = measureUnitId;
        resource.Name = name;
        resource.DisplayName = displayName;
        resource.Alias = alias;
        resource.Description = description;
        resource.IsCheckSubscriptionPaymentTotalEnabled = isCheckSubscriptionPaymentTotalEnabled;
        resource.DisplayOrder = displayOrder;
        resource.SubscriptionType = subscriptionType;
        resource.IsActive = isActive;
        resource.Price = price;
        resource.AnnualPrice = annualPrice;
        resource.MonthlyPrice = monthlyPrice;
        resource.DailyPrice = dailyPrice;
        resource.WeeklyPrice = weeklyPrice;
        resource.HourlyPrice = hourlyPrice;
        resource.PeriodicPrice = periodicPrice;
        resource.PriceAllowedResourceQuantity = priceAllowedResourceQuantity;
        resource.ExpiringResourceId = expiringResourceId;
        resource.TrialDayCount = trialDayCount;
        resource.WaitingDayAfterExpire = waitingDayAfterExpire;
        resource.OneTimeSubscriptionDefaultDayCount = oneTimeSubscriptionDefaultDayCount;
        resource.PeriodicDayCount = periodicDayCount;
        resource.HourlyHourCount = hourlyHourCount;
        resource.DefaultResourceBeginDate = defaultResourceBeginDate;

        return await _resourceRepository.UpdateAsync(resource);
    }
}
