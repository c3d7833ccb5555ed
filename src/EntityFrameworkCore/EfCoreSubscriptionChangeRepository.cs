/*
 * Queries SubscriptionChange rows and can pair each one with its Subscription. ApplyFilter holds
 * every filter rule. The plain list and the count start from the repository queryable. The
 * navigation methods start from the context's set and pass the filtered query to
 * JoinNavigationProperties, which wraps each change together with its matching Subscription.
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
public class EfCoreSubscriptionChangeRepository : EfCoreRepository<ECDbContext, SubscriptionChange, Guid>, ISubscriptionChangeRepository, ITransientDependency
{
    /// <summary>
    /// Puts the newest changes first when the caller gives no sorting text.
    /// </summary>
    protected const string DefaultSorting = "CreationTime desc";

    public EfCoreSubscriptionChangeRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    public virtual async Task<SubscriptionChangeWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        // Narrowing to the id before the join keeps the join to that one change.
        var query = dbContext.Set<SubscriptionChange>().Where(e => e.Id == id);
        // Returns null when no change has this id. A change whose SubscriptionId matches no
        // Subscription still comes back, with Subscription set to null.
        return await JoinNavigationProperties(dbContext, query).FirstOrDefaultAsync(cancellationToken);
    }

    public virtual async Task<List<SubscriptionChangeWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        Guid? subscriptionId = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        var dbContext = await GetDbContextAsync();
        // The same context supplies the filtered set here and the Subscription set joined below,
        // so both translate into one query.
        var query = ApplyFilter(dbContext.Set<SubscriptionChange>(), filterText, changedTimeMin, changedTimeMax, remark, state, changeReason, subscriptionId);
        // Sorting is applied before the join, so the sorting text names SubscriptionChange
        // properties such as CreationTime, not properties of the wrapper type.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // Skip and take run on the joined rows in sorted order, and nothing reaches the database
        // until ToListAsync.
        return await JoinNavigationProperties(dbContext, query).PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<List<SubscriptionChange>> GetListAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // This overload has no subscriptionId parameter, so null fills that slot and the condition
        // never applies. The results are bare entities without their Subscription.
        var query = ApplyFilter(await GetQueryableAsync(), filterText, changedTimeMin, changedTimeMax, remark, state, changeReason, null);
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        return await query.PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        Guid? subscriptionId = null,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, changedTimeMin, changedTimeMax, remark, state, changeReason, subscriptionId);
        // Uses the same filters as the navigation list, including subscriptionId, but counts
        // change rows directly without the join or paging.
        return await query.LongCountAsync(cancellationToken);
    }

    protected virtual IQueryable<SubscriptionChangeWithNavigationProperties> JoinNavigationProperties(
        ECDbContext dbContext,
        IQueryable<SubscriptionChange> query)
    {
        // The inner from with DefaultIfEmpty is a left outer join. Every filtered change is kept,
        // and Subscription is null when no row has its SubscriptionId.
        return from subscriptionChange in query
               from subscription in dbContext.Set<Subscription>().Where(r => r.Id == subscriptionChange.SubscriptionId).DefaultIfEmpty()
               select new SubscriptionChangeWithNavigationProperties
               {
                   SubscriptionChange = subscriptionChange,
                   Subscription = subscription
               };
    }

    protected virtual IQueryable<SubscriptionChange> ApplyFilter(
        IQueryable<SubscriptionChange> query,
        string filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        Guid? subscriptionId = null)
    {
        // The conditions are ANDed. filterText and remark both test Remark, so when both are given
        // a row must contain each. The time bounds are inclusive, so a min and max on the same
        // instant keep only changes made exactly then. state, changeReason and subscriptionId
        // match exactly, and only when set.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Remark.Contains(filterText))
            .WhereIf(changedTimeMin.HasValue, e => e.ChangedTime >= changedTimeMin.Value)
            .WhereIf(changedTimeMax.HasValue, e => e.ChangedTime <= changedTimeMax.Value)
            .WhereIf(!string.IsNullOrWhiteSpace(remark), e => e.Remark.Contains(remark))
            .WhereIf(state.HasValue, e => e.State == state)
            .WhereIf(changeReason.HasValue, e => e.ChangeReason == changeReason)
            .WhereIf(subscriptionId.HasValue, e => e.SubscriptionId == subscriptionId);
    }
}
