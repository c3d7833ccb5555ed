/*
 * Declares the query contract for ResourceType records over ABP's generic Guid-keyed repository,
 * with a list read and a count that share text, display-order and isMustBeSubscribed filters.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Repositories;

namespace Zaltavan.EC.Resources;

public interface IResourceTypeRepository : IRepository<ResourceType, Guid>
{
    /// <summary>
    /// isMustBeSubscribed is a nullable bool, so true, false and null are three distinct argument
    /// values. Paging defaults to skipCount 0 and maxResultCount int.MaxValue.
    /// </summary>
    System.Threading.Tasks.Task<List<ResourceType>> GetListAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
        string? description = null,
        bool? isMustBeSubscribed = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        System.Threading.CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Mirror the GetListAsync filter arguments here, dropping sorting and paging, so the count
    /// matches the rows listed.
    /// </summary>
    System.Threading.Tasks.Task<long> GetCountAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
        string? description = null,
        bool? isMustBeSubscribed = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        System.Threading.CancellationToken cancellationToken = default
    );
}
