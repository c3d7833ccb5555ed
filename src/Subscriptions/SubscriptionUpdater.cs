/*
 * Keeps each subscription's RemainingCount in step with events about its subscription items:
 * consumption, updates and deletions. Every handler opens its own transactional unit of work,
 * switches to the event's tenant, loads the subscription by id, adjusts the count, saves, logs the
 * new value and commits. A consumed item, or an update into Published, Approved or UnApproved,
 * takes one off the count. An update into Banned adds one back and deletes the item's observers.
 * Deleting an item that was Banned takes one off.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Settings;
using Volo.Abp.Uow;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionUpdater :
    IDistributedEventHandler<SubscriptionItemConsumedEto>,
    IDistributedEventHandler<EntityUpdatedEto<SubscriptionItemEto>>,
    IDistributedEventHandler<EntityDeletedEto<SubscriptionItemEto>>,
    ITransientDependency
{
    private readonly ISubscriptionRepository _subscriptionRepository;
    private readonly ISubscriptionItemObserverRepository _subscriptionItemObserverRepository;
    private readonly ISubscriptionManager _subscriptionManager;
    private readonly IUnitOfWorkManager _unitOfWorkManager;
    private readonly IAsyncQueryableExecuter _asyncExecuter;
    private readonly ICurrentTenant _currentTenant;
    private readonly ILogger<SubscriptionExpiredEto> _logger;

    public SubscriptionUpdater(ISubscriptionRepository subscriptionRepository,
        ISubscriptionItemObserverRepository subscriptionItemObserverRepository,
        ISubscriptionManager subscriptionManager,
        IUnitOfWorkManager unitOfWorkManager,
        ICurrentTenant currentTenant,
        IAsyncQueryableExecuter asyncExecuter,
        ILogger<SubscriptionExpiredEto> logger)
    {
        _subscriptionRepository = subscriptionRepository;
        _subscriptionItemObserverRepository = subscriptionItemObserverRepository;
        _subscriptionManager = subscriptionManager;
        _unitOfWorkManager = unitOfWorkManager;
        _currentTenant = currentTenant;
        _asyncExecuter = asyncExecuter;
        _logger = logger;
    }

    /// <summary>
    /// Each delivery of this event takes one off the count; the event carries only the tenant and
    /// subscription ids, not the item.
    /// </summary>
    public virtual async Task HandleEventAsync(SubscriptionItemConsumedEto eventData)
    {
        // Begun before the tenant change and completed after its scope closes, so the save commits
        // only if the load and update succeed.
        using var uow = _unitOfWorkManager.Begin(true);

        using (_currentTenant.Change(eventData.TenantId))
        {
            var subscription = await _subscriptionRepository.GetAsync(eventData.SubscriptionId);

            if (subscription != null)
            {
                // No floor is applied here: a RemainingCount of 0 becomes -1.
                subscription.RemainingCount = subscription.RemainingCount - 1;
                await _subscriptionRepository.UpdateAsync(subscription);
                _logger.LogInformation($"Tenant {eventData.TenantId} with subscription id {eventData.SubscriptionId}, the remaining count changed to {subscription.RemainingCount} at {DateTime.Now}");
            }
        }

        await uow.CompleteAsync();
    }

    /// <summary>
    /// The adjustment depends on State and PreviousState, which both come in the event payload, so
    /// no item lookup is needed.
    /// </summary>
    public virtual async Task HandleEventAsync(EntityUpdatedEto<SubscriptionItemEto> eventData)
    {
        using var uow = _unitOfWorkManager.Begin(true);

        using (_currentTenant.Change(eventData.Entity.TenantId))
        {
            if (eventData.Entity != null)
            {
                var subscription = await _subscriptionRepository.GetAsync(eventData.Entity.SubscriptionId);

                if (subscription != null)
                {
                    // An update that changes the state to Published, Approved or UnApproved takes
                    // one slot off the count; one that leaves the state as it was, or any other
                    // state besides Banned, leaves the count unchanged but still updates and logs.
                    var stateChanged = eventData.Entity.State != eventData.Entity.PreviousState;
                    if (stateChanged && (eventData.Entity.State == SubscriptionItemStatus.Published
                        || eventData.Entity.State == SubscriptionItemStatus.Approved
                        || eventData.Entity.State == SubscriptionItemStatus.UnApproved))
                    {
                        subscription.RemainingCount = subscription.RemainingCount - 1;
                    }
                    else if (stateChanged && eventData.Entity.State == SubscriptionItemStatus.Banned)
                    {
                        // Banning returns the slot and detaches everyone watching the item. For
                        // example, RemainingCount 2 with an item moving from Published to Banned
                        // becomes 3, and its observer rows are deleted in the same unit of work.
                        subscription.RemainingCount = subscription.RemainingCount + 1;

                        // Observers are matched by SubscriptionItemId and loaded into a list
                        // before DeleteManyAsync removes them as entities.
                        var observers = await (await _subscriptionItemObserverRepository.GetQueryableAsync())
                            .Where(x => x.SubscriptionItemId == eventData.Entity.Id).ToDynamicListAsync<SubscriptionItemObserver>();
                        await _subscriptionItemObserverRepository.DeleteManyAsync(observers);
                    }
                    // Saved even when the count did not change, so the log line below is written
                    // for every update event.
                    await _subscriptionRepository.UpdateAsync(subscription);
                    _logger.LogInformation($"Tenant {eventData.Entity.TenantId} with subscription id {eventData.Entity.SubscriptionId}, the remaining count changed to {subscription.RemainingCount} at {DateTime.Now}, by subscription item entity updated event");
                }
            }
        }

        await uow.CompleteAsync();
    }

    /// <summary>
    /// On deletion only the item's final State is checked; there is no PreviousState comparison.
    /// </summary>
    public virtual async Task HandleEventAsync(EntityDeletedEto<SubscriptionItemEto> eventData)
    {
        using var uow = _unitOfWorkManager.Begin(true);

        using (_currentTenant.Change(eventData.Entity.TenantId))
        {
            if (eventData.Entity != null)
            {
                var subscription = await _subscriptionRepository.GetAsync(eventData.Entity.SubscriptionId);

                if (subscription != null)
                {
                    // Deleting a Banned item lowers the count by one. An item in any other state
                    // saves the subscription unchanged; for example, RemainingCount 3 stays 3 for
                    // a deleted Published item.
                    if (eventData.Entity.State == SubscriptionItemStatus.Banned)
                    {
                        subscription.RemainingCount = subscription.RemainingCount - 1;
                    }
                    await _subscriptionRepository.UpdateAsync(subscription);
                    _logger.LogInformation($"Tenant {eventData.Entity.TenantId} with subscription id {eventData.Entity.SubscriptionId}, the remaining count changed to {subscription.RemainingCount} at {DateTime.Now}, by subscription item entity deleted event");
                }
            }
        }

        await uow.CompleteAsync();
    }
}
