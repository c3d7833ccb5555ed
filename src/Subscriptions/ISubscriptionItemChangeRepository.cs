/*
 * Declares reads, a count and a filtered delete for SubscriptionItemChange records over ABP's
 * Guid-keyed repository. Filters cover changed, planned and replanned time ranges, item status,
 * change reason and remark. The delete, the navigation list and the count also accept
 * subscriptionItemId, but the plain list does not. DeleteAllAsync and GetCountAsync take exactly
 * the same parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Zaltavan.EC.Resources;

namespace Zaltavan.EC.Subscriptions;

public interface ISubscriptionItemChangeRepository : IRepository<SubscriptionItemChange, Guid>
{
    /// <summary>
    /// Every parameter is optional, so a bare call supplies no filter at all. Calling GetCountAsync
    /// first with identical arguments shows how many rows those filters match.
    /// </summary>
    Task DeleteAllAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string? remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the navigation-property wrapper for one change id.
    /// </summary>
    Task<SubscriptionItemChangeWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default
        );

    /// <summary>
    /// Pass subscriptionItemId to list one item's changes. Reuse the filter arguments, without
    /// sorting and paging, in GetCountAsync for the total.
    /// </summary>
    Task<List<SubscriptionItemChangeWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string? remark = null,
        Guid? subscriptionItemId = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default
        );

    /// <summary>
    /// Lacks subscriptionItemId, so a count paired with this list should leave that argument null.
    /// </summary>
    Task<List<SubscriptionItemChange>> GetListAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string? remark = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Has the same parameter list as DeleteAllAsync, so one set of filter values can drive both a
    /// count and a delete.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        DateTime? plannedTimeMin = null,
        DateTime? plannedTimeMax = null,
        DateTime? replannedTimeMin = null,
        DateTime? replannedTimeMax = null,
        SubscriptionItemStatus? state = null,
        SubscriptionItemChangeReason? changeReason = null,
        string? remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default);
}
