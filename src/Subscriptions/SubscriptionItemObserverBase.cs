/*
 * Holds the stored fields of one observer record tied to a subscription item: who observed, when,
 * in which role, and an optional commission with its percentage flag. It is audited, scoped to a
 * tenant through TenantId, and carries a concurrency stamp. The public constructor fills every
 * field except TenantId, which stays null until other code sets it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions
{
    public abstract class SubscriptionItemObserverBase : AuditedEntity<System.Guid>, IMultiTenant, IHasConcurrencyStamp
    {
        public virtual Guid? TenantId { get; set; }
        public virtual Guid ObserverId { get; set; }
        public virtual DateTime AttendedDateTime { get; set; }
        public virtual bool IsPrincipal { get; set; }
        public virtual bool IsAssistant { get; set; }
        public virtual Guid ConsumerId { get; set; }
        public virtual DateTime? StartTime { get; set; }
        public virtual DateTime? EndTime { get; set; }
        public virtual decimal? Commission { get; set; }
        public virtual bool CommissionByPercentage { get; set; }
        public virtual Guid? SubscriptionPaymentId { get; set; }
        public virtual Guid? SubscriptionId { get; set; }
        public virtual Guid? ResourceId { get; set; }
        public virtual string Remark { get; set; }
        public Guid SubscriptionItemId { get; set; }
        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// Creates an empty instance with no stamp and no checks, for subclasses and for code that
        /// fills the properties afterwards.
        /// </summary>
        protected SubscriptionItemObserverBase()
        {

        }

        public SubscriptionItemObserverBase(
            Guid id,
            Guid subscriptionItemId
            , Guid observerId
            , DateTime attendedDateTime
            , bool isPrincipal
            , bool isAssistant
            , Guid consumerId
            , bool commissionByPercentage
            , DateTime? startTime = default
            , DateTime? endTime = default
            , decimal? commission = default
            , Guid? subscriptionPaymentId = default
            , Guid? subscriptionId = default
            , Guid? resourceId = default
            , string remark = null)
        {

            // Each new instance starts with a fresh 32-character hex stamp, because format N drops
            // the hyphens. Later updates are compared against this stamp.
            ConcurrencyStamp = Guid.NewGuid().ToString("N");
            Id = id;
            // Throws if remark is longer than 128 characters. Null or empty passes because the
            // minimum is 0. The check runs before the remaining fields are assigned, so a rejected
            // remark never yields a usable half-filled entity.
            Check.Length(remark, nameof(remark), 128, 0);
            ObserverId = observerId;
            AttendedDateTime = attendedDateTime;
            IsPrincipal = isPrincipal;
            IsAssistant = isAssistant;
            ConsumerId = consumerId;
            CommissionByPercentage = commissionByPercentage;
            StartTime = startTime;
            EndTime = endTime;
            Commission = commission;
            SubscriptionPaymentId = subscriptionPaymentId;
            SubscriptionId = subscriptionId;
            ResourceId = resourceId;
            Remark = remark;
            SubscriptionItemId = subscriptionItemId;
        }

    }
}
