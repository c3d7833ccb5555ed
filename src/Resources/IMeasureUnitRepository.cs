/*
 * Declares the query contract for MeasureUnit records on top of ABP's generic Guid-keyed
 * repository, adding a filtered list read and a count that take the same text and display-order
 * filters.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Repositories;

namespace Zaltavan.EC.Resources;

public interface IMeasureUnitRepository : IRepository<MeasureUnit, Guid>
{
    System.Threading.Tasks.Task<List<MeasureUnit>> GetListAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
        string? description = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        System.Threading.CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Pass the same filter arguments used for GetListAsync so the total agrees with the listed
    /// rows.
    /// </summary>
    System.Threading.Tasks.Task<long> GetCountAsync(
        string? filterText = null,
        string? name = null,
        string? displayName = null,
        string? @alias = null,
        string? description = null,
        int? displayOrderMin = null,
        int? displayOrderMax = null,
        System.Threading.CancellationToken cancellationToken = default
    );
}
