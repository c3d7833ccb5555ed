/*
 * Declares queries for SubscriptionChange records over ABP's Guid-keyed repository, filtered by
 * change time range, remark, state and change reason. The navigation list and the count also take
 * subscriptionId, while the plain list does not.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Zaltavan.EC.Resources;

namespace Zaltavan.EC.Subscriptions;

public interface ISubscriptionChangeRepository : IRepository<SubscriptionChange, Guid>
{
    /// <summary>
    /// Returns the navigation-property wrapper for one change id instead of the bare entity.
    /// </summary>
    Task<SubscriptionChangeWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default
        );

    /// <summary>
    /// Pair with GetCountAsync using the same filters, including subscriptionId, to page one
    /// subscription's changes.
    /// </summary>
    Task<List<SubscriptionChangeWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string? remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        Guid? subscriptionId = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default
        );

    /// <summary>
    /// Has no subscriptionId parameter, so it cannot be limited to one subscription; use the
    /// navigation list for that.
    /// </summary>
    Task<List<SubscriptionChange>> GetListAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string? remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Leave subscriptionId null here when the count must describe a GetListAsync call, which
    /// cannot pass it.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        DateTime? changedTimeMin = null,
        DateTime? changedTimeMax = null,
        string? remark = null,
        SubscriptionStatus? state = null,
        SubscriptionChangeReason? changeReason = null,
        Guid? subscriptionId = null,
        CancellationToken cancellationToken = default);

}
