/*
 * Records the expiry of a subscription when a SubscriptionExpiredEto arrives. In a new unit of
 * work under the event's tenant, it asks the subscription manager to add an Expired change with
 * reason TimeReached and an empty remark, then logs it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionChangeUpdater :
    IDistributedEventHandler<SubscriptionExpiredEto>,
    ITransientDependency
{
    private readonly ISubscriptionRepository _subscriptionRepository;
    private readonly ISubscriptionChangeRepository _subscriptionChangeRepository;
    private readonly ISubscriptionManager _subscriptionManager;
    private readonly IUnitOfWorkManager _unitOfWorkManager;
    private readonly IAsyncQueryableExecuter _asyncExecuter;
    private readonly ICurrentTenant _currentTenant;
    private readonly ILogger _logger;

    public SubscriptionChangeUpdater(
        ISubscriptionRepository subscriptionRepository,
        ISubscriptionChangeRepository subscriptionChangeRepository,
        ISubscriptionManager subscriptionManager,
        IUnitOfWorkManager unitOfWorkManager,
        ICurrentTenant currentTenant,
        IAsyncQueryableExecuter asyncExecuter,
        ILogger<SubscriptionExpiredEto> logger)
    {
        _subscriptionRepository = subscriptionRepository;
        _subscriptionChangeRepository = subscriptionChangeRepository;
        _subscriptionManager = subscriptionManager;
        _unitOfWorkManager = unitOfWorkManager;
        _currentTenant = currentTenant;
        _asyncExecuter = asyncExecuter;
        _logger = logger;
    }

    public virtual async Task HandleEventAsync(SubscriptionExpiredEto eventData)
    {
        // A separate unit of work keeps this write apart from any ambient one. If
        // CreateSubscriptionChangeAsync throws, CompleteAsync is never reached and nothing from
        // this handler is committed.
        using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
        {
            using (_currentTenant.Change(eventData.TenantId))
            {
                await _subscriptionManager.CreateSubscriptionChangeAsync(eventData.TenantId, eventData.SubscriptionId,
                    SubscriptionStatus.Expired,
                    SubscriptionChangeReason.TimeReached, null, string.Empty);

                // Written only after the change call returns, so a failed call leaves no log line;
                // the time shown is the local DateTime.Now.
                _logger.LogInformation($"Tenant {eventData.TenantId} with subscription id {eventData.SubscriptionId}, the state changed to {SubscriptionStatus.Expired} because of {SubscriptionChangeReason.TimeReached} {DateTime.Now}");
            }

            await uow.CompleteAsync();
        }
    }
}
