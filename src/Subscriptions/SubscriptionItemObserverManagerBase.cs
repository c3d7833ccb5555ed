/*
 * A domain service that creates and updates observer entities through the injected repository.
 * CreateAsync validates the remark, builds a new entity with an id from the service's
 * GuidGenerator, and inserts it. UpdateAsync loads an existing entity by id, overwrites every
 * editable field, applies an optional concurrency stamp, and saves it. Neither method sets
 * TenantId.
 */
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions
{
    public abstract class SubscriptionItemObserverManagerBase : DomainService
    {
        protected ISubscriptionItemObserverRepository _subscriptionItemObserverRepository;

        public SubscriptionItemObserverManagerBase(ISubscriptionItemObserverRepository subscriptionItemObserverRepository)
        {
            _subscriptionItemObserverRepository = subscriptionItemObserverRepository;
        }

        public virtual async Task<SubscriptionItemObserver> CreateAsync(
        System.Guid subscriptionItemId, System.Guid observerId, System.DateTime attendedDateTime, bool isPrincipal, bool isAssistant, System.Guid consumerId, bool commissionByPercentage, System.DateTime? startTime = null, System.DateTime? endTime = null, decimal? commission = null, System.Guid? subscriptionPaymentId = null, System.Guid? subscriptionId = null, System.Guid? resourceId = null, string remark = null)
        {
            // Guid and DateTime are value types, so these NotNull checks always pass. Guid.Empty
            // or a default date is accepted.
            Check.NotNull(subscriptionItemId, nameof(subscriptionItemId));
            Check.NotNull(attendedDateTime, nameof(attendedDateTime));
            // Applies the same 128-character limit as the entity constructor, so an over-long
            // remark fails before any id is generated.
            Check.Length(remark, nameof(remark), 128, 0);

            var subscriptionItemObserver = new SubscriptionItemObserver(
             GuidGenerator.Create(),
             subscriptionItemId, observerId, attendedDateTime, isPrincipal, isAssistant, consumerId, commissionByPercentage, startTime, endTime, commission, subscriptionPaymentId, subscriptionId, resourceId, remark
             );

            return await _subscriptionItemObserverRepository.InsertAsync(subscriptionItemObserver);
        }

        public virtual async Task<SubscriptionItemObserver> UpdateAsync(
            System.Guid id, System.Guid subscriptionItemId, System.Guid observerId, System.DateTime attendedDateTime, bool isPrincipal, bool isAssistant, System.Guid consumerId, bool commissionByPercentage, System.DateTime? startTime = null, System.DateTime? endTime = null, decimal? commission = null, System.Guid? subscriptionPaymentId = null, System.Guid? subscriptionId = null, System.Guid? resourceId = null, string remark = null, string concurrencyStamp = null)
        {
            Check.NotNull(subscriptionItemId, nameof(subscriptionItemId));
            Check.NotNull(attendedDateTime, nameof(attendedDateTime));
            // The entity constructor is not called on update, so this check is the only remark
            // length guard on this path.
            Check.Length(remark, nameof(remark), 128, 0);

            // GetAsync throws when no entity has this id instead of returning null.
            var subscriptionItemObserver = await _subscriptionItemObserverRepository.GetAsync(id);

            // All fields are replaced, not merged. A caller that omits an optional argument, such
            // as commission, stores null over the previous value, for example 15.5 becomes null.
            subscriptionItemObserver.SubscriptionItemId = subscriptionItemId;
            subscriptionItemObserver.ObserverId = observerId;
            subscriptionItemObserver.AttendedDateTime = attendedDateTime;
            subscriptionItemObserver.IsPrincipal = isPrincipal;
            subscriptionItemObserver.IsAssistant = isAssistant;
            subscriptionItemObserver.ConsumerId = consumerId;
            subscriptionItemObserver.CommissionByPercentage = commissionByPercentage;
            subscriptionItemObserver.StartTime = startTime;
            subscriptionItemObserver.EndTime = endTime;
            subscriptionItemObserver.Commission = commission;
            subscriptionItemObserver.SubscriptionPaymentId = subscriptionPaymentId;
            subscriptionItemObserver.SubscriptionId = subscriptionId;
            subscriptionItemObserver.ResourceId = resourceId;
            subscriptionItemObserver.Remark = remark;

            // With a null stamp, the loaded entity keeps its own stamp, so the save is not checked
            // against the caller's copy. A supplied stamp that no longer matches the stored row
            // makes the update fail.
            subscriptionItemObserver.SetConcurrencyStampIfNotNull(concurrencyStamp);
            return await _subscriptionItemObserverRepository.UpdateAsync(subscriptionItemObserver);
        }

    }
}
