/*
 * Queries resources with a large set of optional filters, returning them either as bare entities
 * or joined with their resource type, category and measure unit. One protected filter method turns
 * each supplied argument into a Where clause. The two list methods sort and page its result, and
 * the count method counts it. The navigation variants take the context and left-join the three
 * lookup tables onto the filtered resources, so a resource whose lookup is missing is still
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.EntityFrameworkCore;

/// <summary>
/// Registered as transient, so every resolution yields a new repository instance.
/// </summary>
public class EfCoreResourceRepository : EfCoreRepository<ECDbContext, Resource, Guid>, IResourceRepository, ITransientDependency
{
    /// <summary>
    /// The default System.Linq.Dynamic.Core ordering, by ascending display order, used when no
    /// sorting text is given.
    /// </summary>
    protected const string DefaultSorting = "DisplayOrder asc";

    public EfCoreResourceRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    /// <summary>
    /// Returns the one resource with this id together with its lookups, or null when no resource
    /// has that id. A missing type, category or unit leaves only that property null.
    /// </summary>
    public virtual async Task<ResourceWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // The context is taken here, not just a queryable, because the join reads the lookup
        // tables through this same context.
        var dbContext = await GetDbContextAsync();
        // The id condition is applied to the resource set first, so the joins work on at most that
        // one resource.
        var query = dbContext.Set<Resource>().Where(e => e.Id == id);
        // FirstOrDefaultAsync makes the result null when the id matches nothing.
        return await JoinNavigationProperties(dbContext, query).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Filters, sorts and pages resources and returns each one with its lookups. It is the only
    /// list method here that can filter by resource type, category and measure unit.
    /// </summary>
    public virtual async Task<List<ResourceWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        decimal? priceMin = null,
        decimal? priceMax = null,
        decimal? annualPriceMin = null,
        decimal? annualPriceMax = null,
        decimal? monthlyPriceMin = null,
        decimal? monthlyPriceMax = null,
        decimal? dailyPriceMin = null,
        decimal? dailyPriceMax = null,
        decimal? weeklyPriceMin = null,
        decimal? weeklyPriceMax = null,
        decimal? hourlyPriceMin = null,
        decimal? hourlyPriceMax = null,
        decimal? periodicPriceMin = null,
        decimal? periodicPriceMax = null,
        int? priceAllowedResourceQuantityMin = null,
        int? priceAllowedResourceQuantityMax = null,
        Guid? expiringResourceId = null,
        int? trialDayCountMin = null,
        int? trialDayCountMax = null,
        int? waitingDayAfterExpireMin = null,
        int? waitingDayAfterExpireMax = null,
        int? oneTimeSubscriptionDefaultDayCountMin = null,
        int? oneTimeSubscriptionDefaultDayCountMax = null,
        string description = null,
        bool? isCheckSubscriptionPaymentTotalEnabled = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        double? periodicDayCountMin = null,
        double? periodicDayCountMax = null,
        double? hourlyHourCountMin = null,
        double? hourlyHourCountMax = null,
        DateTime? defaultResourceBeginDateMin = null,
        DateTime? defaultResourceBeginDateMax = null,
        SubscriptionType? subscriptionType = null,
        bool? isActive = null,
        Guid? resourceTypeId = null,
        Guid? resourceCategoryId = null,
        Guid? measureUnitId = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // The same context supplies the resources here and the lookup tables in the join, so both
        // run as one query.
        var dbContext = await GetDbContextAsync();
        // All 42 filter arguments are passed by position in ApplyFilter's order. Many neighbours
        // share a type (decimal?, int?, double?), so a swapped pair still compiles. Adding or
        // reordering a parameter there means changing all three callers in the same way.
        var query = ApplyFilter(dbContext.Set<Resource>(), filterText, name, displayName, alias,
            priceMin, priceMax, annualPriceMin, annualPriceMax, monthlyPriceMin, monthlyPriceMax,
            dailyPriceMin, dailyPriceMax, weeklyPriceMin, weeklyPriceMax, hourlyPriceMin, hourlyPriceMax,
            periodicPriceMin, periodicPriceMax, priceAllowedResourceQuantityMin, priceAllowedResourceQuantityMax,
            expiringResourceId, trialDayCountMin, trialDayCountMax, waitingDayAfterExpireMin, waitingDayAfterExpireMax,
            oneTimeSubscriptionDefaultDayCountMin, oneTimeSubscriptionDefaultDayCountMax, description,
            isCheckSubscriptionPaymentTotalEnabled, displayOrderMin, displayOrderMax,
            periodicDayCountMin, periodicDayCountMax, hourlyHourCountMin, hourlyHourCountMax,
            defaultResourceBeginDateMin, defaultResourceBeginDateMax, subscriptionType, isActive,
            resourceTypeId, resourceCategoryId, measureUnitId);
        // Sorting is applied to resources before the join, so the text must name Resource
        // properties. A lookup's property, or any name Resource lacks, fails when the query is
        // built.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // Paging comes after the join. Each resource joins at most one row from each lookup table,
        // so a page still holds up to maxResultCount resources.
        return await JoinNavigationProperties(dbContext, query).PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns bare resources without lookups. Unlike the other two public query methods, it offers
    /// no filter by type, category or unit.
    /// </summary>
    public virtual async Task<List<Resource>> GetListAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        decimal? priceMin = null,
        decimal? priceMax = null,
        decimal? annualPriceMin = null,
        decimal? annualPriceMax = null,
        decimal? monthlyPriceMin = null,
        decimal? monthlyPriceMax = null,
        decimal? dailyPriceMin = null,
        decimal? dailyPriceMax = null,
        decimal? weeklyPriceMin = null,
        decimal? weeklyPriceMax = null,
        decimal? hourlyPriceMin = null,
        decimal? hourlyPriceMax = null,
        decimal? periodicPriceMin = null,
        decimal? periodicPriceMax = null,
        int? priceAllowedResourceQuantityMin = null,
        int? priceAllowedResourceQuantityMax = null,
        Guid? expiringResourceId = null,
        int? trialDayCountMin = null,
        int? trialDayCountMax = null,
        int? waitingDayAfterExpireMin = null,
        int? waitingDayAfterExpireMax = null,
        int? oneTimeSubscriptionDefaultDayCountMin = null,
        int? oneTimeSubscriptionDefaultDayCountMax = null,
        string description = null,
        bool? isCheckSubscriptionPaymentTotalEnabled = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        double? periodicDayCountMin = null,
        double? periodicDayCountMax = null,
        double? hourlyHourCountMin = null,
        double? hourlyHourCountMax = null,
        DateTime? defaultResourceBeginDateMin = null,
        DateTime? defaultResourceBeginDateMax = null,
        SubscriptionType? subscriptionType = null,
        bool? isActive = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // The three trailing nulls switch off the type, category and unit filters. For the same
        // other arguments, this list can therefore hold more rows than a count that was given
        // those ids.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, name, displayName, alias,
            priceMin, priceMax, annualPriceMin, annualPriceMax, monthlyPriceMin, monthlyPriceMax,
            dailyPriceMin, dailyPriceMax, weeklyPriceMin, weeklyPriceMax, hourlyPriceMin, hourlyPriceMax,
            periodicPriceMin, periodicPriceMax, priceAllowedResourceQuantityMin, priceAllowedResourceQuantityMax,
            expiringResourceId, trialDayCountMin, trialDayCountMax, waitingDayAfterExpireMin, waitingDayAfterExpireMax,
            oneTimeSubscriptionDefaultDayCountMin, oneTimeSubscriptionDefaultDayCountMax, description,
            isCheckSubscriptionPaymentTotalEnabled, displayOrderMin, displayOrderMax,
            periodicDayCountMin, periodicDayCountMax, hourlyHourCountMin, hourlyHourCountMax,
            defaultResourceBeginDateMin, defaultResourceBeginDateMax, subscriptionType, isActive,
            null, null, null);
        // Uses the same default ordering and the same run-time parsing as the navigation list.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // The defaults skip none and take int.MaxValue, so every match is returned when no paging
        // is asked for.
        return await query.PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Takes the same filters as the navigation list, including type, category and unit. Given the
    /// same arguments, its total matches the size of that list before paging.
    /// </summary>
    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        decimal? priceMin = null,
        decimal? priceMax = null,
        decimal? annualPriceMin = null,
        decimal? annualPriceMax = null,
        decimal? monthlyPriceMin = null,
        decimal? monthlyPriceMax = null,
        decimal? dailyPriceMin = null,
        decimal? dailyPriceMax = null,
        decimal? weeklyPriceMin = null,
        decimal? weeklyPriceMax = null,
        decimal? hourlyPriceMin = null,
        decimal? hourlyPriceMax = null,
        decimal? periodicPriceMin = null,
        decimal? periodicPriceMax = null,
        int? priceAllowedResourceQuantityMin = null,
        int? priceAllowedResourceQuantityMax = null,
        Guid? expiringResourceId = null,
        int? trialDayCountMin = null,
        int? trialDayCountMax = null,
        int? waitingDayAfterExpireMin = null,
        int? waitingDayAfterExpireMax = null,
        int? oneTimeSubscriptionDefaultDayCountMin = null,
        int? oneTimeSubscriptionDefaultDayCountMax = null,
        string description = null,
        bool? isCheckSubscriptionPaymentTotalEnabled = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        double? periodicDayCountMin = null,
        double? periodicDayCountMax = null,
        double? hourlyHourCountMin = null,
        double? hourlyHourCountMax = null,
        DateTime? defaultResourceBeginDateMin = null,
        DateTime? defaultResourceBeginDateMax = null,
        SubscriptionType? subscriptionType = null,
        bool? isActive = null,
        Guid? resourceTypeId = null,
        Guid? resourceCategoryId = null,
        Guid? measureUnitId = null,
        CancellationToken cancellationToken = default)
    {
        // Counts over the repository queryable without any join. The joins neither add resources
        // nor drop any, so this count does not need them.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, name, displayName, alias,
            priceMin, priceMax, annualPriceMin, annualPriceMax, monthlyPriceMin, monthlyPriceMax,
            dailyPriceMin, dailyPriceMax, weeklyPriceMin, weeklyPriceMax, hourlyPriceMin, hourlyPriceMax,
            periodicPriceMin, periodicPriceMax, priceAllowedResourceQuantityMin, priceAllowedResourceQuantityMax,
            expiringResourceId, trialDayCountMin, trialDayCountMax, waitingDayAfterExpireMin, waitingDayAfterExpireMax,
            oneTimeSubscriptionDefaultDayCountMin, oneTimeSubscriptionDefaultDayCountMax, description,
            isCheckSubscriptionPaymentTotalEnabled, displayOrderMin, displayOrderMax,
            periodicDayCountMin, periodicDayCountMax, hourlyHourCountMin, hourlyHourCountMax,
            defaultResourceBeginDateMin, defaultResourceBeginDateMax, subscriptionType, isActive,
            resourceTypeId, resourceCategoryId, measureUnitId);
        // LongCountAsync returns a long, so the total is not limited to the int range.
        return await query.LongCountAsync(cancellationToken);
    }

    /// <summary>
    /// Builds one left join per lookup. DefaultIfEmpty keeps the resource when its foreign key is
    /// null or names no existing row, and sets that lookup to null. Each key is matched against an
    /// Id, so a resource gains at most one row from each table.
    /// </summary>
    protected virtual IQueryable<ResourceWithNavigationProperties> JoinNavigationProperties(
        ECDbContext dbContext,
        IQueryable<Resource> query)
    {
        // EF Core translates each from…Where…DefaultIfEmpty clause into a LEFT JOIN in SQL.
        return from resource in query
               from resourceType in dbContext.Set<ResourceType>().Where(r => r.Id == resource.ResourceTypeId).DefaultIfEmpty()
               from resourceCategory in dbContext.Set<ResourceCategory>().Where(r => r.Id == resource.ResourceCategoryId).DefaultIfEmpty()
               from measureUnit in dbContext.Set<MeasureUnit>().Where(r => r.Id == resource.MeasureUnitId).DefaultIfEmpty()
               select new ResourceWithNavigationProperties
               {
                   // Whole entities are projected, so callers receive every column of each lookup,
                   // not just its name.
                   Resource = resource,
                   ResourceType = resourceType,
                   ResourceCategory = resourceCategory,
                   MeasureUnit = measureUnit
               };
    }

    /// <summary>
    /// Turns each supplied argument into one Where clause. Null or blank arguments add nothing, so
    /// calling it with only the query returns every resource.
    /// </summary>
    protected virtual IQueryable<Resource> ApplyFilter(
        IQueryable<Resource> query,
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        decimal? priceMin = null,
        decimal? priceMax = null,
        decimal? annualPriceMin = null,
        decimal? annualPriceMax = null,
        decimal? monthlyPriceMin = null,
        decimal? monthlyPriceMax = null,
        decimal? dailyPriceMin = null,
        decimal? dailyPriceMax = null,
        decimal? weeklyPriceMin = null,
        decimal? weeklyPriceMax = null,
        decimal? hourlyPriceMin = null,
        decimal? hourlyPriceMax = null,
        decimal? periodicPriceMin = null,
        decimal? periodicPriceMax = null,
        int? priceAllowedResourceQuantityMin = null,
        int? priceAllowedResourceQuantityMax = null,
        Guid? expiringResourceId = null,
        int? trialDayCountMin = null,
        int? trialDayCountMax = null,
        int? waitingDayAfterExpireMin = null,
        int? waitingDayAfterExpireMax = null,
        int? oneTimeSubscriptionDefaultDayCountMin = null,
        int? oneTimeSubscriptionDefaultDayCountMax = null,
        string description = null,
        bool? isCheckSubscriptionPaymentTotalEnabled = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        double? periodicDayCountMin = null,
        double? periodicDayCountMax = null,
        double? hourlyHourCountMin = null,
        double? hourlyHourCountMax = null,
        DateTime? defaultResourceBeginDateMin = null,
        DateTime? defaultResourceBeginDateMax = null,
        SubscriptionType? subscriptionType = null,
        bool? isActive = null,
        Guid? resourceTypeId = null,
        Guid? resourceCategoryId = null,
        Guid? measureUnitId = null)
    {
        // All clauses must hold together, except filterText, which matches if any of name, display
        // name, alias or description contains it. Min and max bounds are inclusive:
        // monthlyPriceMin 200 with monthlyPriceMax 300 keeps a monthly price of 300 but drops 301.
        // A min above its max, such as trialDayCountMin 10 with trialDayCountMax 5, yields
        // nothing. A begin-date max set to a midnight keeps a begin date at that exact midnight
        // but not one later that day. Ids, subscription type and the two flags are compared for
        // equality, so isActive false returns only inactive resources.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Name.Contains(filterText) || e.DisplayName.Contains(filterText) || e.Alias.Contains(filterText) || e.Description.Contains(filterText))
            .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name.Contains(name))
            .WhereIf(!string.IsNullOrWhiteSpace(displayName), e => e.DisplayName.Contains(displayName))
            .WhereIf(!string.IsNullOrWhiteSpace(alias), e => e.Alias.Contains(alias))
            .WhereIf(priceMin.HasValue, e => e.Price >= priceMin.Value)
            .WhereIf(priceMax.HasValue, e => e.Price <= priceMax.Value)
            .WhereIf(annualPriceMin.HasValue, e => e.AnnualPrice >= annualPriceMin.Value)
            .WhereIf(annualPriceMax.HasValue, e => e.AnnualPrice <= annualPriceMax.Value)
            .WhereIf(monthlyPriceMin.HasValue, e => e.MonthlyPrice >= monthlyPriceMin.Value)
            .WhereIf(monthlyPriceMax.HasValue, e => e.MonthlyPrice <= monthlyPriceMax.Value)
            .WhereIf(dailyPriceMin.HasValue, e => e.DailyPrice >= dailyPriceMin.Value)
            .WhereIf(dailyPriceMax.HasValue, e => e.DailyPrice <= dailyPriceMax.Value)
            .WhereIf(weeklyPriceMin.HasValue, e => e.WeeklyPrice >= weeklyPriceMin.Value)
            .WhereIf(weeklyPriceMax.HasValue, e => e.WeeklyPrice <= weeklyPriceMax.Value)
            .WhereIf(hourlyPriceMin.HasValue, e => e.HourlyPrice >= hourlyPriceMin.Value)
            .WhereIf(hourlyPriceMax.HasValue, e => e.HourlyPrice <= hourlyPriceMax.Value)
            .WhereIf(periodicPriceMin.HasValue, e => e.PeriodicPrice >= periodicPriceMin.Value)
            .WhereIf(periodicPriceMax.HasValue, e => e.PeriodicPrice <= periodicPriceMax.Value)
            .WhereIf(priceAllowedResourceQuantityMin.HasValue, e => e.PriceAllowedResourceQuantity >= priceAllowedResourceQuantityMin.Value)
            .WhereIf(priceAllowedResourceQuantityMax.HasValue, e => e.PriceAllowedResourceQuantity <= priceAllowedResourceQuantityMax.Value)
            .WhereIf(expiringResourceId.HasValue, e => e.ExpiringResourceId == expiringResourceId)
            .WhereIf(trialDayCountMin.HasValue, e => e.TrialDayCount >= trialDayCountMin.Value)
            .WhereIf(trialDayCountMax.HasValue, e => e.TrialDayCount <= trialDayCountMax.Value)
            .WhereIf(waitingDayAfterExpireMin.HasValue, e => e.WaitingDayAfterExpire >= waitingDayAfterExpireMin.Value)
            .WhereIf(waitingDayAfterExpireMax.HasValue, e => e.WaitingDayAfterExpire <= waitingDayAfterExpireMax.Value)
            .WhereIf(oneTimeSubscriptionDefaultDayCountMin.HasValue, e => e.OneTimeSubscriptionDefaultDayCount >= oneTimeSubscriptionDefaultDayCountMin.Value)
            .WhereIf(oneTimeSubscriptionDefaultDayCountMax.HasValue, e => e.OneTimeSubscriptionDefaultDayCount <= oneTimeSubscriptionDefaultDayCountMax.Value)
            .WhereIf(!string.IsNullOrWhiteSpace(description), e => e.Description.Contains(description))
            .WhereIf(isCheckSubscriptionPaymentTotalEnabled.HasValue, e => e.IsCheckSubscriptionPaymentTotalEnabled == isCheckSubscriptionPaymentTotalEnabled)
            .WhereIf(displayOrderMin.HasValue, e => e.DisplayOrder >= displayOrderMin.Value)
            .WhereIf(displayOrderMax.HasValue, e => e.DisplayOrder <= displayOrderMax.Value)
            .WhereIf(periodicDayCountMin.HasValue, e => e.PeriodicDayCount >= periodicDayCountMin.Value)
            .WhereIf(periodicDayCountMax.HasValue, e => e.PeriodicDayCount <= periodicDayCountMax.Value)
            .WhereIf(hourlyHourCountMin.HasValue, e => e.HourlyHourCount >= hourlyHourCountMin.Value)
            .WhereIf(hourlyHourCountMax.HasValue, e => e.HourlyHourCount <= hourlyHourCountMax.Value)
            .WhereIf(defaultResourceBeginDateMin.HasValue, e => e.DefaultResourceBeginDate >= defaultResourceBeginDateMin.Value)
            .WhereIf(defaultResourceBeginDateMax.HasValue, e => e.DefaultResourceBeginDate <= defaultResourceBeginDateMax.Value)
            .WhereIf(subscriptionType.HasValue, e => e.SubscriptionType == subscriptionType)
            .WhereIf(isActive.HasValue, e => e.IsActive == isActive)
            .WhereIf(resourceTypeId.HasValue, e => e.ResourceTypeId == resourceTypeId)
            .WhereIf(resourceCategoryId.HasValue, e => e.ResourceCategoryId == resourceCategoryId)
            .WhereIf(measureUnitId.HasValue, e => e.MeasureUnitId == measureUnitId);
    }
}
