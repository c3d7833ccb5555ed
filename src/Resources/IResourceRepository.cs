/*
 * Declares the query contract for Resource records, the largest filter set among these
 * repositories. Besides ABP's generic Guid-keyed members, it offers a single read with navigation
 * properties, a navigation-property list, a plain entity list and a count. Every numeric and date
 * filter comes as a Min/Max pair, covering prices, quantities, day and hour counts, display order
 * and default begin date. SubscriptionType comes from the Subscriptions namespace imported above.
 * The navigation list and the count take the same filters, so they are the pair to use for a paged
 * view.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Repositories;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Resources;

/// <summary>
/// Inherits ABP's IRepository for Resource keyed by Guid, so plain get, insert, update and delete
/// come from there and are not redeclared.
/// </summary>
public interface IResourceRepository : IRepository<Resource, Guid>
{
    /// <summary>
    /// Returns a ResourceWithNavigationProperties for one id rather than the bare entity that the
    /// inherited get-by-id returns.
    /// </summary>
    System.Threading.Tasks.Task<ResourceWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        System.Threading.CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Only this list and GetCountAsync accept resourceTypeId, resourceCategoryId and
    /// measureUnitId, so filtering by those ids needs this method. Each of the three is a single
    /// Guid, one value per call. Pass the same filter arguments, without sorting and paging, to
    /// GetCountAsync for the total. With the defaults skipCount 0 and maxResultCount int.MaxValue,
    /// the caller asks for no skipping and no practical cap.
    /// </summary>
    System.Threading.Tasks.Task<List<ResourceWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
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
        string? description = null,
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
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        System.Threading.CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Returns bare Resource entities and takes every filter of the navigation list except
    /// resourceTypeId, resourceCategoryId and measureUnitId. Keep those three out of the
    /// GetCountAsync call when the count must describe this list's filters. In the usual skip/take
    /// reading, skipCount 20 with maxResultCount 10 asks for the third page of ten.
    /// </summary>
    System.Threading.Tasks.Task<List<Resource>> GetListAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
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
        string? description = null,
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
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        System.Threading.CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Counts with the navigation list's filters minus sorting and paging; cancellationToken is the
    /// only other parameter. Every filter is optional, so a bare call supplies no narrowing value.
    /// </summary>
    System.Threading.Tasks.Task<long> GetCountAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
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
        string? description = null,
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
        System.Threading.CancellationToken cancellationToken = default
    );
}
