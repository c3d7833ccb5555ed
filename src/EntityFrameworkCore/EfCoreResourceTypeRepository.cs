/*
 * Reads ResourceType rows with optional filters, sorting and paging. GetListAsync and
 * GetCountAsync both run the repository queryable through ApplyFilter, so a page and its total use
 * the same conditions. Only the list adds the dynamic sort and the skip/take.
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

namespace Zaltavan.EC.EntityFrameworkCore;

/// <summary>
/// Gets the generic Guid-keyed CRUD from EfCoreRepository, and ABP registers it as a transient
/// service through ITransientDependency.
/// </summary>
public class EfCoreResourceTypeRepository : EfCoreRepository<ECDbContext, ResourceType, Guid>, IResourceTypeRepository, ITransientDependency
{
    /// <summary>
    /// Used when sorting is null, empty or whitespace, and parsed by Dynamic LINQ against
    /// ResourceType properties.
    /// </summary>
    protected const string DefaultSorting = "DisplayOrder asc";

    public EfCoreResourceTypeRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    public virtual async Task<List<ResourceType>> GetListAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        string description = null,
        bool? isMustBeSubscribed = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, name, displayName, alias, description, isMustBeSubscribed, displayOrderMin, displayOrderMax);
        // The sorting text is parsed at run time, so a property name that ResourceType lacks fails
        // when the query is built rather than at compile time.
        query = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting);
        // PageBy skips and then takes. With skipCount 20 and maxResultCount 10 the sorted rows 21
        // to 30 come back, and the default int.MaxValue sets no upper limit.
        return await query.PageBy(skipCount, maxResultCount).ToListAsync(cancellationToken);
    }

    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        string description = null,
        bool? isMustBeSubscribed = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, name, displayName, alias, description, isMustBeSubscribed, displayOrderMin, displayOrderMax);
        // Counts in the database as a long and ignores paging, so the total matches the unpaged
        // size of GetListAsync for the same filters.
        return await query.LongCountAsync(cancellationToken);
    }

    protected virtual IQueryable<ResourceType> ApplyFilter(
        IQueryable<ResourceType> query,
        string filterText = null,
        string name = null,
        string displayName = null,
        string alias = null,
        string description = null,
        bool? isMustBeSubscribed = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null)
    {
        // The conditions are ANDed, and each is applied only when its argument is set. filterText
        // alone spans four columns and matches when any of them contains it. The display-order
        // bounds are inclusive: min 3 and max 5 keep 3, 4 and 5, and a min above the max returns
        // nothing.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Name.Contains(filterText) || e.DisplayName.Contains(filterText) || e.Alias.Contains(filterText) || e.Description.Contains(filterText))
            .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name.Contains(name))
            .WhereIf(!string.IsNullOrWhiteSpace(displayName), e => e.DisplayName.Contains(displayName))
            .WhereIf(!string.IsNullOrWhiteSpace(alias), e => e.Alias.Contains(alias))
            .WhereIf(!string.IsNullOrWhiteSpace(description), e => e.Description.Contains(description))
            .WhereIf(isMustBeSubscribed.HasValue, e => e.IsMustBeSubscribed == isMustBeSubscribed)
            .WhereIf(displayOrderMin.HasValue, e => e.DisplayOrder >= displayOrderMin.Value)
            .WhereIf(displayOrderMax.HasValue, e => e.DisplayOrder <= displayOrderMax.Value);
    }
}
