/*
 * Reads and deletes SubscriptionItemChange rows through one shared set of optional filters, and
 * can pair each row with its SubscriptionItem. ApplyFilter is the single place where conditions
 * are defined. DeleteAllAsync, both list methods and the count all call it, so the same arguments
 * select the same rows whether they are listed, counted or deleted. The navigation variants
 * filter, sort, left-join SubscriptionItem through JoinNavigationProperties and then page.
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
public class EfCoreSubscriptionItemChangeRepository : EfCoreRepository<ECDbContext, SubscriptionItemChange, Guid>, ISubscriptionItemChangeRepository, ITransientDependency
{
    /// <summary>
    /// Newest CreationTime first when no sorting text is given.
    /// </summary>
    protected const string DefaultSorting = "CreationTime desc";

    public EfCoreSubscriptionItemChangeRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    /// <summary>
    /// Deletes every row matching the filters. With all arguments left null no condition applies
    /// and the whole table is targeted.
    /// </summary>
    public virtual async Task DeleteAllAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, changedTimeMin, changedTimeMax, plannedTimeMin, plannedTimeMax,
            replannedTimeMin, replannedTimeMax, state, changeReason, remark, subscriptionItemId);
        // The matches are loaded into memory and then handed to DeleteManyAsync, so each entity
        // goes through the repository's delete path instead of a set-based delete built from the
        // query. A large match means a large load.
        var entities = await query.ToListAsync(cancellationToken);
        await DeleteManyAsync(entities, cancellationToken: cancellationToken);
    }

    public virtual async Task<SubscriptionItemChangeWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        var query = dbContext.Set<SubscriptionItemChange>().Where(e => e.Id == id);
        // Returns null when no change has this id. SubscriptionItem is null when the change points
        // to no existing item.
        return await JoinNavigationProperties(dbContext, query).FirstOrDefaultAsync(cancellationToken);
    }

    public virtual async Task<List<SubscriptionItemChangeWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string remark = null,
        Guid? subscriptionItemId = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        // Taken straight from the DbContext, so the filtered set and the joined SubscriptionItem
        // set share one context and form one query.
        var query = ApplyFilter(dbContext.Set<SubscriptionItemChange>(), filterText, changedTimeMin, changedTimeMax, plannedTimeMin, plannedTimeMax,
            replannedTimeMin, replannedTimeMax, state, changeReason, remark, subscriptionItemId);
        // Applied before the join, so the sorting text names SubscriptionItemChange properties.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // Paging runs on the joined rows after sorting. skipCount 0 with the default int.MaxValue
        // returns everything that matched.
        return await JoinNavigationProperties(dbContext, query).PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<List<SubscriptionItemChange>> GetListAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string remark = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // There is no subscriptionItemId parameter here, so null is passed and that condition
        // never applies. The results hold bare entities without their SubscriptionItem.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, changedTimeMin, changedTimeMax, plannedTimeMin, plannedTimeMax,
            replannedTimeMin, replannedTimeMax, state, changeReason, remark, null);
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        return await query.PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, changedTimeMin, changedTimeMax, plannedTimeMin, plannedTimeMax,
            replannedTimeMin, replannedTimeMax, state, changeReason, remark, subscriptionItemId);
        // Counts matching rows in the database without paging or the join. Pass the same filters
        // as the list call to get the matching total.
        return await query.LongCountAsync(cancellationToken);
    }

    protected virtual IQueryable<SubscriptionItemChangeWithNavigationProperties> JoinNavigationProperties(
        ECDbContext dbContext,
        IQueryable<SubscriptionItemChange> query)
    {
        // DefaultIfEmpty makes this a left outer join on SubscriptionItemId, so every filtered
        // change yields a row even when no item matches.
        return from subscriptionItemChange in query
               from subscriptionItem in dbContext.Set<SubscriptionItem>().Where(r => r.Id == subscriptionItemChange.SubscriptionItemId).DefaultIfEmpty()
               select new SubscriptionItemChangeWithNavigationProperties
               {
                   SubscriptionItemChange = subscriptionItemChange,
                   SubscriptionItem = subscriptionItem
               };
    }

    protected virtual IQueryable<SubscriptionItemChange> ApplyFilter(
        IQueryable<SubscriptionItemChange> query,
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string remark = null,
        Guid? subscriptionItemId = null)
    {
        // The conditions are ANDed, and filterText and remark both search Remark. Each time pair
        // (changed, planned, replanned) forms an inclusive range, and either end may be set alone:
        // plannedTimeMin by itself keeps rows planned at or after it. Ranges on different times
        // are independent, so changedTimeMin plus replannedTimeMax keeps only rows that meet both.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Remark.Contains(filterText))
            .WhereIf(changedTimeMin.HasValue, e => e.ChangedTime >= changedTimeMin.Value)
            .WhereIf(changedTimeMax.HasValue, e => e.ChangedTime <= changedTimeMax.Value)
            .WhereIf(plannedTimeMin.HasValue, e => e.PlannedTime >= plannedTimeMin.Value)
            .WhereIf(plannedTimeMax.HasValue, e => e.PlannedTime <= plannedTimeMax.Value)
            .WhereIf(replannedTimeMin.HasValue, e => e.ReplannedTime >= replannedTimeMin.Value)
            .WhereIf(replannedTimeMax.HasValue, e => e.ReplannedTime <= replannedTimeMax.Value)
            .WhereIf(state.HasValue, e => e.State == state)
            .WhereIf(changeReason.HasValue, e => e.ChangeReason == changeReason)
            .WhereIf(!string.IsNullOrWhiteSpace(remark), e => e.Remark.Contains(remark))
            .WhereIf(subscriptionItemId.HasValue, e => e.SubscriptionItemId == subscriptionItemId);
    }
}
