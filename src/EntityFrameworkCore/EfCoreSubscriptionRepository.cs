/*
 * Reads subscriptions from the EF Core context through a filter of about forty optional criteria,
 * for list, count and single-item lookups. ApplyFilter is the shared step: every public query
 * builds its base IQueryable, passes it through ApplyFilter, and only then sorts, joins, pages or
 * counts, so the same arguments select the same subscriptions in every method. The list methods
 * sort with a Dynamic LINQ string and page with PageBy. The navigation variants also send the
 * query through JoinNavigationProperties, which attaches the related resource, resource type and
 * identity user. Each call composes and runs a single query; nothing is held between calls.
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
using Volo.Abp.Identity;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.EntityFrameworkCore;

/// <summary>
/// Implements ISubscriptionRepository over ECDbContext; ITransientDependency makes ABP register a
/// new instance for each resolution.
/// </summary>
public class EfCoreSubscriptionRepository : EfCoreRepository<ECDbContext, Subscription, Guid>, ISubscriptionRepository, ITransientDependency
{
    /// <summary>
    /// Dynamic LINQ sort string, parsed at run time by System.Linq.Dynamic.Core's OrderBy, that
    /// puts the newest subscriptions first; the list methods use it whenever the caller's sorting
    /// is null or whitespace.
    /// </summary>
    protected const string DefaultSorting = "CreationTime desc";

    public EfCoreSubscriptionRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    /// <summary>
    /// Returns null when no subscription has this id, because the query ends in
    /// FirstOrDefaultAsync. When the subscription exists but a related row is missing, only that
    /// navigation member is null.
    /// </summary>
    public virtual async Task<SubscriptionWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // Uses the DbContext itself rather than GetQueryableAsync, because the joins need the
        // Resource, ResourceType and IdentityUser sets from the same context so they can become
        // part of one query.
        var dbContext = await GetDbContextAsync();
        // The id restriction sits on the base set before the joins, so the joins only run for the
        // one matching subscription.
        var query = dbContext.Set<Subscription>().Where(e => e.Id == id);
        return await JoinNavigationProperties(dbContext, query).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Filters, sorts, left-joins the related entities and pages. Min and Max arguments are
    /// inclusive bounds and null leaves that side open. With the default maxResultCount of
    /// int.MaxValue and skipCount of 0, every match is returned.
    /// </summary>
    public virtual async Task<List<SubscriptionWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        DateTime? subscriptionBeginDateUtcMin = null,
        DateTime? subscriptionBeginDateUtcMax = null,
        DateTime? subscriptionEndDateUtcMin = null,
        DateTime? subscriptionEndDateUtcMax = null,
        bool? isInTrialPeriod = null,
        SubscriptionPaymentType? paymentType = null,
        SubscriptionStatus? state = null,
        bool? isActive = null,
        decimal? amountMin = null,
        decimal? amountMax = null,
        decimal? refundedAmountMin = null,
        decimal? refundedAmountMax = null,
        string remark = null,
        SubscriptionPaymentStatus? paymentState = null,
        bool? isAllowAmountNotEqual = null,
        string amountNotEqualReason = null,
        decimal? originalPaymentAmountMin = null,
        decimal? originalPaymentAmountMax = null,
        decimal? paymentDiscountMin = null,
        decimal? paymentDiscountMax = null,
        decimal? actualPaymentAmountMin = null,
        decimal? actualPaymentAmountMax = null,
        decimal? pendingRefundAmountMin = null,
        decimal? pendingRefundAmountMax = null,
        DateTime? completionTimeMin = null,
        DateTime? completionTimeMax = null,
        DateTime? canceledTimeMin = null,
        DateTime? canceledTimeMax = null,
        string currency = null,
        SubscriptionType? subscriptionType = null,
        int? countMin = null,
        int? countMax = null,
        int? remainingCountMin = null,
        int? remainingCountMax = null,
        Guid? resourceId = null,
        Guid? resourceTypeId = null,
        Guid? appUserId = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        // Uses the same ApplyFilter call and the same argument order as GetCountAsync, so a count
        // and a page built from the same arguments describe the same set of subscriptions.
        var query = ApplyFilter(dbContext.Set<Subscription>(), filterText, name, displayName,
            subscriptionBeginDateUtcMin, subscriptionBeginDateUtcMax, subscriptionEndDateUtcMin, subscriptionEndDateUtcMax,
            isInTrialPeriod, paymentType, state, isActive, amountMin, amountMax, refundedAmountMin, refundedAmountMax,
            remark, paymentState, isAllowAmountNotEqual, amountNotEqualReason,
            originalPaymentAmountMin, originalPaymentAmountMax, paymentDiscountMin, paymentDiscountMax,
            actualPaymentAmountMin, actualPaymentAmountMax, pendingRefundAmountMin, pendingRefundAmountMax,
            completionTimeMin, completionTimeMax, canceledTimeMin, canceledTimeMax, currency, subscriptionType,
            countMin, countMax, remainingCountMin, remainingCountMax, resourceId, resourceTypeId, appUserId);
        // Sorting is applied to IQueryable<Subscription> before the join, so the sort string may
        // only name Subscription members such as CreationTime. A name of a joined entity, or any
        // unknown member, makes the Dynamic LINQ parse throw at run time.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // Paging comes after the join, which is correct as long as Id is unique in each joined
        // set, because each subscription then yields exactly one row. For example, skipCount 20
        // with maxResultCount 10 returns the 21st to 30th subscriptions in sorted order.
        return await JoinNavigationProperties(dbContext, query).PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same filters, sorting and paging as GetListWithNavigationPropertiesAsync, but it returns
    /// bare Subscription entities with no joins. The resource, resource type and user id filters
    /// are not offered here.
    /// </summary>
    public virtual async Task<List<Subscription>> GetListAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        DateTime? subscriptionBeginDateUtcMin = null,
        DateTime? subscriptionBeginDateUtcMax = null,
        DateTime? subscriptionEndDateUtcMin = null,
        DateTime? subscriptionEndDateUtcMax = null,
        bool? isInTrialPeriod = null,
        SubscriptionPaymentType? paymentType = null,
        SubscriptionStatus? state = null,
        bool? isActive = null,
        decimal? amountMin = null,
        decimal? amountMax = null,
        decimal? refundedAmountMin = null,
        decimal? refundedAmountMax = null,
        string remark = null,
        SubscriptionPaymentStatus? paymentState = null,
        bool? isAllowAmountNotEqual = null,
        string amountNotEqualReason = null,
        decimal? originalPaymentAmountMin = null,
        decimal? originalPaymentAmountMax = null,
        decimal? paymentDiscountMin = null,
        decimal? paymentDiscountMax = null,
        decimal? actualPaymentAmountMin = null,
        decimal? actualPaymentAmountMax = null,
        decimal? pendingRefundAmountMin = null,
        decimal? pendingRefundAmountMax = null,
        DateTime? completionTimeMin = null,
        DateTime? completionTimeMax = null,
        DateTime? canceledTimeMin = null,
        DateTime? canceledTimeMax = null,
        string currency = null,
        SubscriptionType? subscriptionType = null,
        int? countMin = null,
        int? countMax = null,
        int? remainingCountMin = null,
        int? remainingCountMax = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // The three trailing nulls switch off the resourceId, resourceTypeId and appUserId
        // filters, so results can't be narrowed by those keys through this method.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, name, displayName,
            subscriptionBeginDateUtcMin, subscriptionBeginDateUtcMax, subscriptionEndDateUtcMin, subscriptionEndDateUtcMax,
            isInTrialPeriod, paymentType, state, isActive, amountMin, amountMax, refundedAmountMin, refundedAmountMax,
            remark, paymentState, isAllowAmountNotEqual, amountNotEqualReason,
            originalPaymentAmountMin, originalPaymentAmountMax, paymentDiscountMin, paymentDiscountMax,
            actualPaymentAmountMin, actualPaymentAmountMax, pendingRefundAmountMin, pendingRefundAmountMax,
            completionTimeMin, completionTimeMax, canceledTimeMin, canceledTimeMax, currency, subscriptionType,
            countMin, countMax, remainingCountMin, remainingCountMax, null, null, null);
        // Same rule as the navigation list: the sort string must name Subscription members, and a
        // blank value falls back to newest first.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // PageBy applies skip and then take. With the defaults it returns every filtered row in
        // sorted order.
        return await query.PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Counts with the full filter set, including the three key filters, and with no sorting or
    /// paging. For the same arguments it gives the total behind a paged
    /// GetListWithNavigationPropertiesAsync result, because the left joins in that method never
    /// drop a subscription.
    /// </summary>
    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        DateTime? subscriptionBeginDateUtcMin = null,
        DateTime? subscriptionBeginDateUtcMax = null,
        DateTime? subscriptionEndDateUtcMin = null,
        DateTime? subscriptionEndDateUtcMax = null,
        bool? isInTrialPeriod = null,
        SubscriptionPaymentType? paymentType = null,
        SubscriptionStatus? state = null,
        bool? isActive = null,
        decimal? amountMin = null,
        decimal? amountMax = null,
        decimal? refundedAmountMin = null,
        decimal? refundedAmountMax = null,
        string remark = null,
        SubscriptionPaymentStatus? paymentState = null,
        bool? isAllowAmountNotEqual = null,
        string amountNotEqualReason = null,
        decimal? originalPaymentAmountMin = null,
        decimal? originalPaymentAmountMax = null,
        decimal? paymentDiscountMin = null,
        decimal? paymentDiscountMax = null,
        decimal? actualPaymentAmountMin = null,
        decimal? actualPaymentAmountMax = null,
        decimal? pendingRefundAmountMin = null,
        decimal? pendingRefundAmountMax = null,
        DateTime? completionTimeMin = null,
        DateTime? completionTimeMax = null,
        DateTime? canceledTimeMin = null,
        DateTime? canceledTimeMax = null,
        string currency = null,
        SubscriptionType? subscriptionType = null,
        int? countMin = null,
        int? countMax = null,
        int? remainingCountMin = null,
        int? remainingCountMax = null,
        Guid? resourceId = null,
        Guid? resourceTypeId = null,
        Guid? appUserId = null,
        CancellationToken cancellationToken = default)
    {
        // Counting needs no joined sets, so the plain repository queryable is enough here.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, name, displayName,
            subscriptionBeginDateUtcMin, subscriptionBeginDateUtcMax, subscriptionEndDateUtcMin, subscriptionEndDateUtcMax,
            isInTrialPeriod, paymentType, state, isActive, amountMin, amountMax, refundedAmountMin, refundedAmountMax,
            remark, paymentState, isAllowAmountNotEqual, amountNotEqualReason,
            originalPaymentAmountMin, originalPaymentAmountMax, paymentDiscountMin, paymentDiscountMax,
            actualPaymentAmountMin, actualPaymentAmountMax, pendingRefundAmountMin, pendingRefundAmountMax,
            completionTimeMin, completionTimeMax, canceledTimeMin, canceledTimeMax, currency, subscriptionType,
            countMin, countMax, remainingCountMin, remainingCountMax, resourceId, resourceTypeId, appUserId);
        // LongCountAsync returns a long, so the count stays correct even past int.MaxValue rows.
        return await query.LongCountAsync(cancellationToken);
    }

    /// <summary>
    /// Each from clause with a Where on Id followed by DefaultIfEmpty is translated by EF Core into
    /// a LEFT JOIN. A subscription whose ResourceId, ResourceTypeId or AppUserId matches no row is
    /// still returned, with that member set to null.
    /// </summary>
    protected virtual IQueryable<SubscriptionWithNavigationProperties> JoinNavigationProperties(
        ECDbContext dbContext,
        IQueryable<Subscription> query)
    {
        return from subscription in query
               from resource in dbContext.Set<Resource>().Where(r => r.Id == subscription.ResourceId).DefaultIfEmpty()
               from resourceType in dbContext.Set<ResourceType>().Where(r => r.Id == subscription.ResourceTypeId).DefaultIfEmpty()
               from appUser in dbContext.Set<IdentityUser>().Where(r => r.Id == subscription.AppUserId).DefaultIfEmpty()
               select new SubscriptionWithNavigationProperties
               {
                   // Builds the result entirely inside the query, so EF Core selects the
                   // subscription and its three related rows in one statement instead of loading
                   // them one by one afterwards.
                   Subscription = subscription,
                   Resource = resource,
                   ResourceType = resourceType,
                   AppUser = appUser
               };
    }

    /// <summary>
    /// All active filters are combined with AND. Each is skipped when its argument is null, and for
    /// strings also when it is empty or whitespace, so calling it with no arguments returns the
    /// query unchanged. Range bounds are inclusive: amountMin 10 and amountMax 20 keep amounts 10,
    /// 15 and 20 but drop 9.99. If a Min is greater than its Max, nothing matches.
    /// </summary>
    protected virtual IQueryable<Subscription> ApplyFilter(
        IQueryable<Subscription> query,
        string filterText = null,
        string name = null,
        string displayName = null,
        DateTime? subscriptionBeginDateUtcMin = null,
        DateTime? subscriptionBeginDateUtcMax = null,
        DateTime? subscriptionEndDateUtcMin = null,
        DateTime? subscriptionEndDateUtcMax = null,
        bool? isInTrialPeriod = null,
        SubscriptionPaymentType? paymentType = null,
        SubscriptionStatus? state = null,
        bool? isActive = null,
        decimal? amountMin = null,
        decimal? amountMax = null,
        decimal? refundedAmountMin = null,
        decimal? refundedAmountMax = null,
        string remark = null,
        SubscriptionPaymentStatus? paymentState = null,
        bool? isAllowAmountNotEqual = null,
        string amountNotEqualReason = null,
        decimal? originalPaymentAmountMin = null,
        decimal? originalPaymentAmountMax = null,
        decimal? paymentDiscountMin = null,
        decimal? paymentDiscountMax = null,
        decimal? actualPaymentAmountMin = null,
        decimal? actualPaymentAmountMax = null,
        decimal? pendingRefundAmountMin = null,
        decimal? pendingRefundAmountMax = null,
        DateTime? completionTimeMin = null,
        DateTime? completionTimeMax = null,
        DateTime? canceledTimeMin = null,
        DateTime? canceledTimeMax = null,
        string currency = null,
        SubscriptionType? subscriptionType = null,
        int? countMin = null,
        int? countMax = null,
        int? remainingCountMin = null,
        int? remainingCountMax = null,
        Guid? resourceId = null,
        Guid? resourceTypeId = null,
        Guid? appUserId = null)
    {
        // filterText ORs substring matches over five text columns, while the name, displayName,
        // remark, amountNotEqualReason and currency arguments each add a separate substring match
        // on their own column. The enum, bool and Guid arguments stay nullable in the comparisons,
        // but WhereIf only adds them when they have a value, so each acts as an exact match. The
        // DateTime bounds compare full timestamps, so a Max value with no time part excludes
        // anything later on that day.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Name.Contains(filterText) || e.DisplayName.Contains(filterText) || e.Remark.Contains(filterText) || e.AmountNotEqualReason.Contains(filterText) || e.Currency.Contains(filterText))
            .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name.Contains(name))
            .WhereIf(!string.IsNullOrWhiteSpace(displayName), e => e.DisplayName.Contains(displayName))
            .WhereIf(subscriptionBeginDateUtcMin.HasValue, e => e.SubscriptionBeginDateUtc >= subscriptionBeginDateUtcMin.Value)
            .WhereIf(subscriptionBeginDateUtcMax.HasValue, e => e.SubscriptionBeginDateUtc <= subscriptionBeginDateUtcMax.Value)
            .WhereIf(subscriptionEndDateUtcMin.HasValue, e => e.SubscriptionEndDateUtc >= subscriptionEndDateUtcMin.Value)
            .WhereIf(subscriptionEndDateUtcMax.HasValue, e => e.SubscriptionEndDateUtc <= subscriptionEndDateUtcMax.Value)
            .WhereIf(isInTrialPeriod.HasValue, e => e.IsInTrialPeriod == isInTrialPeriod)
            .WhereIf(paymentType.HasValue, e => e.PaymentType == paymentType)
            .WhereIf(state.HasValue, e => e.State == state)
            .WhereIf(isActive.HasValue, e => e.IsActive == isActive)
            .WhereIf(amountMin.HasValue, e => e.Amount >= amountMin.Value)
            .WhereIf(amountMax.HasValue, e => e.Amount <= amountMax.Value)
            .WhereIf(refundedAmountMin.HasValue, e => e.RefundedAmount >= refundedAmountMin.Value)
            .WhereIf(refundedAmountMax.HasValue, e => e.RefundedAmount <= refundedAmountMax.Value)
            .WhereIf(!string.IsNullOrWhiteSpace(remark), e => e.Remark.Contains(remark))
            .WhereIf(paymentState.HasValue, e => e.PaymentState == paymentState)
            .WhereIf(isAllowAmountNotEqual.HasValue, e => e.IsAllowAmountNotEqual == isAllowAmountNotEqual)
            .WhereIf(!string.IsNullOrWhiteSpace(amountNotEqualReason), e => e.AmountNotEqualReason.Contains(amountNotEqualReason))
            .WhereIf(originalPaymentAmountMin.HasValue, e => e.OriginalPaymentAmount >= originalPaymentAmountMin.Value)
            .WhereIf(originalPaymentAmountMax.HasValue, e => e.OriginalPaymentAmount <= originalPaymentAmountMax.Value)
            .WhereIf(paymentDiscountMin.HasValue, e => e.PaymentDiscount >= paymentDiscountMin.Value)
            .WhereIf(paymentDiscountMax.HasValue, e => e.PaymentDiscount <= paymentDiscountMax.Value)
            .WhereIf(actualPaymentAmountMin.HasValue, e => e.ActualPaymentAmount >= actualPaymentAmountMin.Value)
            .WhereIf(actualPaymentAmountMax.HasValue, e => e.ActualPaymentAmount <= actualPaymentAmountMax.Value)
            .WhereIf(pendingRefundAmountMin.HasValue, e => e.PendingRefundAmount >= pendingRefundAmountMin.Value)
            .WhereIf(pendingRefundAmountMax.HasValue, e => e.PendingRefundAmount <= pendingRefundAmountMax.Value)
            .WhereIf(completionTimeMin.HasValue, e => e.CompletionTime >= completionTimeMin.Value)
            .WhereIf(completionTimeMax.HasValue, e => e.CompletionTime <= completionTimeMax.Value)
            .WhereIf(canceledTimeMin.HasValue, e => e.CanceledTime >= canceledTimeMin.Value)
            .WhereIf(canceledTimeMax.HasValue, e => e.CanceledTime <= canceledTimeMax.Value)
            .WhereIf(!string.IsNullOrWhiteSpace(currency), e => e.Currency.Contains(currency))
            .WhereIf(subscriptionType.HasValue, e => e.SubscriptionType == subscriptionType)
            .WhereIf(countMin.HasValue, e => e.Count >= countMin.Value)
            .WhereIf(countMax.HasValue, e => e.Count <= countMax.Value)
            .WhereIf(remainingCountMin.HasValue, e => e.RemainingCount >= remainingCountMin.Value)
            .WhereIf(remainingCountMax.HasValue, e => e.RemainingCount <= remainingCountMax.Value)
            .WhereIf(resourceId.HasValue, e => e.ResourceId == resourceId)
            .WhereIf(resourceTypeId.HasValue, e => e.ResourceTypeId == resourceTypeId)
            .WhereIf(appUserId.HasValue, e => e.AppUserId == appUserId);
    }
}
