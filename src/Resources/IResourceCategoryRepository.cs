/*
 * Declares the query contract for ResourceCategory records over ABP's generic Guid-keyed
 * repository; it follows the measure-unit contract and adds a nullable parentId filter to both the
 * list read and the count.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Repositories;

namespace Zaltavan.EC.Resources;

public interface IResourceCategoryRepository : IRepository<ResourceCategory, Guid>
{
    /// <summary>
    /// parentId is a single Guid, so one call can name at most one parent. Paging defaults are
    /// skipCount 0 and maxResultCount int.MaxValue.
    /// </summary>
    System.Threading.Tasks.Task<List<ResourceCategory>> GetListAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
        string? description = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        Guid? parentId = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        System.Threading.CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Takes the list filters, including parentId, without sorting and paging, so one call gives
    /// the total for a paged grid.
    /// </summary>
    System.Threading.Tasks.Task<long> GetCountAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
        string? description = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        Guid? parentId = null,
        System.Threading.CancellationToken cancellationToken = default
    );
}
