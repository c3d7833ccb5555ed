/*
 * Declares reads, a count and a filtered delete for SubscriptionItemObserver records over ABP's
 * Guid-keyed repository. Filters span observer and consumer ids, attended, start and end time
 * ranges, principal and assistant flags, and a commission range with its percentage flag. They
 * also cover payment, subscription, resource and subscription-item ids. DeleteAllAsync and
 * GetCountAsync share one parameter list, and the plain GetListAsync is the only filtered method
 * without subscriptionItemId.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Zaltavan.EC.Resources;

namespace Zaltavan.EC.Subscriptions;

public interface ISubscriptionItemObserverRepository : IRepository<SubscriptionItemObserver, Guid>
{
    /// <summary>
    /// With every argument at its default, no filter value is supplied, so narrow the call with at
    /// least one id or range. Run GetCountAsync with identical arguments first to see how many rows
    /// match.
    /// </summary>
    Task DeleteAllAsync(
        string? filterText = null,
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
        string? remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the navigation-property wrapper for one observer record by id.
    /// </summary>
    Task<SubscriptionItemObserverWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default
        );

    /// <summary>
    /// The only list that takes subscriptionItemId, so use it when results must be limited to one
    /// subscription item. Pair it with GetCountAsync and the same filters for paged views.
    /// </summary>
    Task<List<SubscriptionItemObserverWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string? filterText = null,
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
        string? remark = null,
        Guid? subscriptionItemId = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default
        );

    /// <summary>
    /// Returns bare entities and has no subscriptionItemId, though it still accepts subscriptionId,
    /// resourceId and subscriptionPaymentId. With the defaults skipCount 0 and maxResultCount
    /// int.MaxValue, the caller applies no paging values.
    /// </summary>
    Task<List<SubscriptionItemObserver>> GetListAsync(
        string? filterText = null,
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
        string? remark = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Shares its parameter list with DeleteAllAsync. To mirror a GetListAsync call, leave
    /// subscriptionItemId null.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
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
        string? remark = null,
        Guid? subscriptionItemId = null,
        CancellationToken cancellationToken = default);
}
