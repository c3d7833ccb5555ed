/*
 * Deletes, lists and counts SubscriptionItemObserver rows through one filter routine, and can pair
 * each observer with the SubscriptionItem it refers to. Every public method builds its query with
 * ApplyFilter from the same long argument list. A filter set that counts N rows therefore lists
 * and deletes those same N rows, except in GetListAsync, which has no subscriptionItemId argument.
 * The navigation methods take the DbContext once, filter and sort the observer set, left-join
 * SubscriptionItem in JoinNavigationProperties and page the joined rows.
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
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.EntityFrameworkCore;

/// <summary>
/// Registered by ABP as a transient service through ITransientDependency, and inherits the
/// Guid-keyed CRUD from EfCoreRepository.
/// </summary>
public class EfCoreSubscriptionItemObserverRepository : EfCoreRepository<ECDbContext, SubscriptionItemObserver, Guid>, ISubscriptionItemObserverRepository, ITransientDependency
{
    /// <summary>
    /// Default order when no sorting text is given: newest CreationTime first.
    /// </summary>
    protected const string DefaultSorting = "CreationTime desc";

    public EfCoreSubscriptionItemObserverRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    /// <summary>
    /// Deletes all observers matching the filters. With every argument null nothing narrows the
    /// query and every row is removed.
    /// </summary>
    public virtual async Task DeleteAllAsync(
        string filterText = null,
        Guid? observerId = null,
        DateTime? attendedDateTimeMin = null,
        DateTime? attendedDateTimeMax = null,
        bool? isPrincipal = null,
        bool? isAssistant = null,
        Guid? consumerId = null,
        DateTime? startTimeMin = null,
        DateTime? startTimeMax = null,
        DateTime? endTimeMin = null,
        DateTime? endTimeMax = null,
        decimal? commissionMin = null,
        decimal? commissionMax = null,
        bool? commissionByPercentage = null,
        Guid? subscriptionPaymentId = null,
        Guid? subscriptionId = null,
        Guid? resourceId = null,
        string remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, observerId, attendedDateTimeMin, attendedDateTimeMax,
            isPrincipal, isAssistant, consumerId, startTimeMin, startTimeMax, endTimeMin, endTimeMax,
            commissionMin, commissionMax, commissionByPercentage, subscriptionPaymentId, subscriptionId, resourceId,
            remark, subscriptionItemId);
        // The matches are loaded into memory before deletion, so each entity passes through
        // DeleteManyAsync instead of a single set-based delete. The load grows with the number of
        // matches.
        var entities = await query.ToListAsync(cancellationToken);
        await DeleteManyAsync(entities, cancellationToken: cancellationToken);
    }

    public virtual async Task<SubscriptionItemObserverWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        var query = dbContext.Set<SubscriptionItemObserver>().Where(e => e.Id == id);
        // Returns null for an unknown id. For a known id whose SubscriptionItemId matches no item,
        // the observer is still returned with SubscriptionItem set to null.
        return await JoinNavigationProperties(dbContext, query).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Takes every ApplyFilter argument plus sorting and paging. All default to null or no limit,
    /// so an empty call returns every observer.
    /// </summary>
    public virtual async Task<List<SubscriptionItemObserverWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string filterText = null,
        Guid? observerId = null,
        DateTime? attendedDateTimeMin = null,
        DateTime? attendedDateTimeMax = null,
        bool? isPrincipal = null,
        bool? isAssistant = null,
        Guid? consumerId = null,
        DateTime? startTimeMin = null,
        DateTime? startTimeMax = null,
        DateTime? endTimeMin = null,
        DateTime? endTimeMax = null,
        decimal? commissionMin = null,
        decimal? commissionMax = null,
        bool? commissionByPercentage = null,
        Guid? subscriptionPaymentId = null,
        Guid? subscriptionId = null,
        Guid? resourceId = null,
        string remark = null,
        Guid? subscriptionItemId = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        // Filtering starts from the context's own set, so the later join uses the same context and
        // the whole read is one query.
        var query = ApplyFilter(dbContext.Set<SubscriptionItemObserver>(), filterText, observerId, attendedDateTimeMin, attendedDateTimeMax,
            isPrincipal, isAssistant, consumerId, startTimeMin, startTimeMax, endTimeMin, endTimeMax,
            commissionMin, commissionMax, commissionByPercentage, subscriptionPaymentId, subscriptionId, resourceId,
            remark, subscriptionItemId);
        // The sorting string is parsed at run time against SubscriptionItemObserver properties,
        // because it is applied before the join wraps each row.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // Skip and take act on the joined rows in sorted order. With skipCount 40 and
        // maxResultCount 20, rows 41 to 60 are returned.
        return await JoinNavigationProperties(dbContext, query).PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<List<SubscriptionItemObserver>> GetListAsync(
        string filterText = null,
        Guid? observerId = null,
        DateTime? attendedDateTimeMin = null,
        DateTime? attendedDateTimeMax = null,
        bool? isPrincipal = null,
        bool? isAssistant = null,
        Guid? consumerId = null,
        DateTime? startTimeMin = null,
        DateTime? startTimeMax = null,
        DateTime? endTimeMin = null,
        DateTime? endTimeMax = null,
        decimal? commissionMin = null,
        decimal? commissionMax = null,
        bool? commissionByPercentage = null,
        Guid? subscriptionPaymentId = null,
        Guid? subscriptionId = null,
        Guid? resourceId = null,
        string remark = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // With no subscriptionItemId parameter, null fills that last slot, so results here cannot
        // be narrowed by item. They are plain observers with no joined SubscriptionItem.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, observerId, attendedDateTimeMin, attendedDateTimeMax,
            isPrincipal, isAssistant, consumerId, startTimeMin, startTimeMax, endTimeMin, endTimeMax,
            commissionMin, commissionMax, commissionByPercentage, subscriptionPaymentId, subscriptionId, resourceId,
            remark, null);
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        return await query.PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        Guid? observerId = null,
        DateTime? attendedDateTimeMin = null,
        DateTime? attendedDateTimeMax = null,
        bool? isPrincipal = null,
        bool? isAssistant = null,
        Guid? consumerId = null,
        DateTime? startTimeMin = null,
        DateTime? startTimeMax = null,
        DateTime? endTimeMin = null,
        DateTime? endTimeMax = null,
        decimal? commissionMin = null,
        decimal? commissionMax = null,
        bool? commissionByPercentage = null,
        Guid? subscriptionPaymentId = null,
        Guid? subscriptionId = null,
        Guid? resourceId = null,
        string remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default)
    {
        // Passes the same arguments in the same order as the navigation list, so a page and its
        // total agree.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, observerId, attendedDateTimeMin, attendedDateTimeMax,
            isPrincipal, isAssistant, consumerId, startTimeMin, startTimeMax, endTimeMin, endTimeMax,
            commissionMin, commissionMax, commissionByPercentage, subscriptionPaymentId, subscriptionId, resourceId,
            remark, subscriptionItemId);
        // LongCountAsync counts in the database and ignores sorting and paging.
        return await query.LongCountAsync(cancellationToken);
    }

    protected virtual IQueryable<SubscriptionItemObserverWithNavigationProperties> JoinNavigationProperties(
        ECDbContext dbContext,
        IQueryable<SubscriptionItemObserver> query)
    {
        // The inner from with DefaultIfEmpty is a left outer join on SubscriptionItemId. Observers
        // without a matching item are kept, with a null SubscriptionItem.
        return from subscriptionItemObserver in query
               from subscriptionItem in dbContext.Set<SubscriptionItem>().Where(r => r.Id == subscriptionItemObserver.SubscriptionItemId).DefaultIfEmpty()
               select new SubscriptionItemObserverWithNavigationProperties
               {
                   SubscriptionItemObserver = subscriptionItemObserver,
                   SubscriptionItem = subscriptionItem
               };
    }

    protected virtual IQueryable<SubscriptionItemObserver> ApplyFilter(
        IQueryable<SubscriptionItemObserver> query,
        string filterText = null,
        Guid? observerId = null,
        DateTime? attendedDateTimeMin = null,
        DateTime? attendedDateTimeMax = null,
        bool? isPrincipal = null,
        bool? isAssistant = null,
        Guid? consumerId = null,
        DateTime? startTimeMin = null,
        DateTime? startTimeMax = null,
        DateTime? endTimeMin = null,
        DateTime? endTimeMax = null,
        decimal? commissionMin = null,
        decimal? commissionMax = null,
        bool? commissionByPercentage = null,
        Guid? subscriptionPaymentId = null,
        Guid? subscriptionId = null,
        Guid? resourceId = null,
        string remark = null,
        Guid? subscriptionItemId = null)
    {
        // Each applied condition narrows the result further, and filterText and remark both search
        // Remark by substring. The id arguments (observer, consumer, payment, subscription,
        // resource, item) match exactly. Times and commission have inclusive bounds: commissionMin
        // 5 with commissionMax 10 keeps 5, 7.5 and 10 but not 10.01. isPrincipal, isAssistant and
        // commissionByPercentage filter only when set, so null lets both true and false rows
        // through.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Remark.Contains(filterText))
            .WhereIf(observerId.HasValue, e => e.ObserverId == observerId)
            .WhereIf(attendedDateTimeMin.HasValue, e => e.AttendedDateTime >= attendedDateTimeMin.Value)
            .WhereIf(attendedDateTimeMax.HasValue, e => e.AttendedDateTime <= attendedDateTimeMax.Value)
            .WhereIf(isPrincipal.HasValue, e => e.IsPrincipal == isPrincipal)
            .WhereIf(isAssistant.HasValue, e => e.IsAssistant == isAssistant)
            .WhereIf(consumerId.HasValue, e => e.ConsumerId == consumerId)
            .WhereIf(startTimeMin.HasValue, e => e.StartTime >= startTimeMin.Value)
            .WhereIf(startTimeMax.HasValue, e => e.StartTime <= startTimeMax.Value)
            .WhereIf(endTimeMin.HasValue, e => e.EndTime >= endTimeMin.Value)
            .WhereIf(endTimeMax.HasValue, e => e.EndTime <= endTimeMax.Value)
            .WhereIf(commissionMin.HasValue, e => e.Commission >= commissionMin.Value)
            .WhereIf(commissionMax.HasValue, e => e.Commission <= commissionMax.Value)
            .WhereIf(commissionByPercentage.HasValue, e => e.CommissionByPercentage == commissionByPercentage)
            .WhereIf(subscriptionPaymentId.HasValue, e => e.SubscriptionPaymentId == subscriptionPaymentId)
            .WhereIf(subscriptionId.HasValue, e => e.SubscriptionId == subscriptionId)
            .WhereIf(resourceId.HasValue, e => e.ResourceId == resourceId)
            .WhereIf(!string.IsNullOrWhiteSpace(remark), e => e.Remark.Contains(remark))
            .WhereIf(subscriptionItemId.HasValue, e => e.SubscriptionItemId == subscriptionItemId);
    }
}
