/*
 * Reacts to two distributed leave-school events by closing every subscription of the leaving user
 * that is not already closed, when the event asks for it. Both handlers run the same steps in
 * their own new unit of work under the event's tenant. They load the user's subscriptions newest
 * first and set each open one to Closed. For each one they read its newest change record, which
 * decides whether to append a CloseDueToClassLeaving change through the subscription manager or to
 * clear the remark on an earlier record. Nothing is committed until the unit of work completes at
 * the end of a handler.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Zaltavan.School.Approvals;

namespace Zaltavan.EC.Subscriptions;

/// <summary>
/// Registered as transient through ITransientDependency and subscribed to both the created and the
/// updated leave-school events; it keeps no state between events beyond its injected services.
/// </summary>
public class LeaveSchoolRelevanceUpdater :
    IDistributedEventHandler<LeaveSchoolCreatedEto>,
    IDistributedEventHandler<LeaveSchoolUpdatedEto>,
    ITransientDependency
{
    private readonly ISubscriptionRepository _subscriptionRepository;
    private readonly ISubscriptionChangeRepository _subscriptionChangeRepository;
    private readonly ISubscriptionManager _subscriptionManager;
    private readonly IUnitOfWorkManager _unitOfWorkManager;
    private readonly IAsyncQueryableExecuter _asyncExecuter;
    private readonly ICurrentTenant _currentTenant;
    private readonly ILogger _logger;

    public LeaveSchoolRelevanceUpdater(
        ISubscriptionRepository subscriptionRepository,
        ISubscriptionChangeRepository subscriptionChangeRepository,
        ISubscriptionManager subscriptionManager,
        IUnitOfWorkManager unitOfWorkManager,
        ICurrentTenant currentTenant,
        IAsyncQueryableExecuter asyncExecuter,
        ILogger<LeaveSchoolRelevanceUpdater> logger)
    {
        _subscriptionRepository = subscriptionRepository;
        _subscriptionChangeRepository = subscriptionChangeRepository;
        _subscriptionManager = subscriptionManager;
        _unitOfWorkManager = unitOfWorkManager;
        _currentTenant = currentTenant;
        _asyncExecuter = asyncExecuter;
        _logger = logger;
    }

    /// <summary>
    /// Handles a new leave-school record. The event's UserId and IsCloseSubscription decide whether
    /// any subscription is touched; the first log line is written either way.
    /// </summary>
    public virtual async Task HandleEventAsync(LeaveSchoolCreatedEto eventData)
    {
        // requiresNew starts a unit of work separate from any ambient one, so this handler's
        // writes commit or are dropped on their own, at CompleteAsync.
        using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
        {
            // Switching to the event's tenant makes the repository queries below see that tenant's
            // subscriptions and change records; the previous tenant returns when the scope is
            // disposed.
            using (_currentTenant.Change(eventData.TenantId))
            {
                _logger.LogInformation($"{nameof(LeaveSchoolCreatedEto)} Tenant {eventData.TenantId}, close subscription is {eventData.IsCloseSubscription} with student {eventData.StudentFullName} on {DateTime.Now}");

                // A null UserId or a false IsCloseSubscription skips all work, but the unit of
                // work below still completes with nothing to save.
                if (eventData.UserId != null && eventData.IsCloseSubscription)
                {
                    var subscriptionQuery = (await _subscriptionRepository.GetQueryableAsync()).Where(x => x.AppUserId == eventData.UserId.Value);
                    subscriptionQuery = subscriptionQuery.OrderByDescending(x => x.CreationTime);

                    // Holds all subscriptions of the user, newest CreationTime first; an empty
                    // list ends the loop with no writes.
                    var subscriptions = await _asyncExecuter.ToListAsync(subscriptionQuery);

                    foreach (var s in subscriptions)
                    {
                        if (s.State != SubscriptionStatus.Closed)
                        {
                            // The state before closing is kept because the remark-clearing query
                            // below looks for change records with that state.
                            var originalSubscriptionState = s.State;

                            s.State = SubscriptionStatus.Closed;

                            await _subscriptionRepository.UpdateAsync(s);

                            // Flushes the Closed state inside the still-open unit of work before
                            // the change records are read and written; the commit still waits for
                            // CompleteAsync.
                            await _unitOfWorkManager.Current.SaveChangesAsync();

                            _logger.LogInformation($"{nameof(LeaveSchoolCreatedEto)} Tenant {eventData.TenantId}, close subscription {s.Name} with student {eventData.StudentFullName} on {DateTime.Now}");

                            var subscriptionChangeQuery = (await _subscriptionChangeRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == s.Id);
                            subscriptionChangeQuery = subscriptionChangeQuery.OrderByDescending(x => x.CreationTime);

                            // latestChange and allChangeCount come from the same query, so
                            // allChangeCount is 0 exactly when latestChange is null.
                            var latestChange = await _asyncExecuter.FirstOrDefaultAsync(subscriptionChangeQuery);

                            var allChangeCount = await _asyncExecuter.CountAsync(subscriptionChangeQuery);

                            // Taken together, these clauses append a Closed/CloseDueToClassLeaving
                            // change when the subscription has no change records or when its
                            // newest record has any other reason. For example, a newest record of
                            // Expired with TimeReached leads to a new close record, while a newest
                            // record that already carries CloseDueToClassLeaving adds none,
                            // whatever its state.
                            if ((latestChange != null && latestChange.ChangeReason != SubscriptionChangeReason.CloseDueToClassLeaving) || 
                                (latestChange != null && latestChange.State != SubscriptionStatus.Closed && latestChange.ChangeReason != SubscriptionChangeReason.CloseDueToClassLeaving) ||
                                allChangeCount == 0)
                            {
                                await _subscriptionManager.CreateSubscriptionChangeAsync(
                                    s.TenantId, s.Id, SubscriptionStatus.Closed,
                                    SubscriptionChangeReason.CloseDueToClassLeaving, null, string.Empty);
                            }

                            // Runs only when the newest record is already a Closed
                            // close-due-to-leaving entry with a non-null Remark, so it never runs
                            // in the same pass as the append above, which needs a different newest
                            // reason.
                            if (latestChange != null && latestChange.State == SubscriptionStatus.Closed && latestChange.ChangeReason == SubscriptionChangeReason.CloseDueToClassLeaving 
                                && latestChange.Remark != null)
                            {
                                // Looks for a record of this subscription whose State equals the
                                // state from before this close and whose reason is
                                // CloseDueToClassLeaving; for a subscription that was Expired,
                                // that is an Expired record with that reason. No ordering is
                                // applied, so with several matches the first one the query returns
                                // is taken.
                                var queryable = (await _subscriptionChangeRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == s.Id 
                                                                                                                  && x.State == originalSubscriptionState 
                                                                                                                  && x.ChangeReason == latestChange.ChangeReason);

                                var originalSubscriptionChange = await _asyncExecuter.FirstOrDefaultAsync(queryable);

                                if (originalSubscriptionChange != null)
                                {
                                    // Clears that record's Remark to an empty string; if no record
                                    // matches, nothing changes.
                                    originalSubscriptionChange.Remark= string.Empty;

                                    await _subscriptionChangeRepository.UpdateAsync(originalSubscriptionChange);
                                }
                            }
                        }
                    }
                }
            }

            // Commits everything saved or updated in this handler's unit of work.
            await uow.CompleteAsync();
        }
    }

    /// <summary>
    /// Handles an updated leave-school record with exactly the same steps as the created-event
    /// handler, so a change to the closing rules has to be made in both handlers.
    /// </summary>
    public virtual async Task HandleEventAsync(LeaveSchoolUpdatedEto eventData)
    {
        using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
        {
            using (_currentTenant.Change(eventData.TenantId))
            {
                _logger.LogInformation($"{nameof(LeaveSchoolUpdatedEto)} Tenant {eventData.TenantId}, close subscription is {eventData.IsCloseSubscription} with student {eventData.StudentFullName} on {DateTime.Now}");

                if (eventData.UserId != null && eventData.IsCloseSubscription)
                {
                    var subscriptionQuery = (await _subscriptionRepository.GetQueryableAsync()).Where(x => x.AppUserId == eventData.UserId.Value);
                    subscriptionQuery = subscriptionQuery.OrderByDescending(x => x.CreationTime);

                    var subscriptions = await _asyncExecuter.ToListAsync(subscriptionQuery);

                    foreach (var s in subscriptions)
                    {
                        if (s.State != SubscriptionStatus.Closed)
                        {
                            var originalSubscriptionState = s.State;

                            s.State = SubscriptionStatus.Closed;

                            await _subscriptionRepository.UpdateAsync(s);

                            await _unitOfWorkManager.Current.SaveChangesAsync();

                            _logger.LogInformation($"{nameof(LeaveSchoolUpdatedEto)} Tenant {eventData.TenantId}, close subscription {s.Name} with student {eventData.StudentFullName} on {DateTime.Now}");

                            var subscriptionChangeQuery = (await _subscriptionChangeRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == s.Id);
                            subscriptionChangeQuery = subscriptionChangeQuery.OrderByDescending(x => x.CreationTime);

                            var latestChange = await _asyncExecuter.FirstOrDefaultAsync(subscriptionChangeQuery);

                            var allChangeCount = await _asyncExecuter.CountAsync(subscriptionChangeQuery);

                            if ((latestChange != null && latestChange.ChangeReason != SubscriptionChangeReason.CloseDueToClassLeaving) ||
                                (latestChange != null && latestChange.State != SubscriptionStatus.Closed && latestChange.ChangeReason != SubscriptionChangeReason.CloseDueToClassLeaving) ||
                                allChangeCount == 0)
                            {
                                await _subscriptionManager.CreateSubscriptionChangeAsync(
                                    s.TenantId, s.Id, SubscriptionStatus.Closed,
                                    SubscriptionChangeReason.CloseDueToClassLeaving, null, string.Empty);
                            }

                            if (latestChange != null && latestChange.State == SubscriptionStatus.Closed && latestChange.ChangeReason == SubscriptionChangeReason.CloseDueToClassLeaving
                                && latestChange.Remark != null)
                            {
                                var queryable = (await _subscriptionChangeRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == s.Id
                                                                                                                  && x.State == originalSubscriptionState
                                                                                                                  && x.ChangeReason == latestChange.ChangeReason);

                                var originalSubscriptionChange = await _asyncExecuter.FirstOrDefaultAsync(queryable);

                                if (originalSubscriptionChange != null)
                                {
                                    originalSubscriptionChange.Remark = string.Empty;

                                    await _subscriptionChangeRepository.UpdateAsync(originalSubscriptionChange);
                                }
                            }
                        }
                    }
                }
            }

            await uow.CompleteAsync();
        }
    }
}
