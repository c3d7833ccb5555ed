/*
 * A concrete observer entity that adds nothing to its abstract base. It only forwards
 * construction, so the manager and persistence code can create a non-abstract type.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions
{
    public class SubscriptionItemObserver : SubscriptionItemObserverBase
    {
        /// <summary>
        /// The parameterless protected constructor leaves every property at its default and skips
        /// the remark length check done by the base constructor.
        /// </summary>
        protected SubscriptionItemObserver()
        {

        }

        /// <summary>
        /// Passes every argument to the base in the same order. Optional values default to null, so
        /// any that are omitted stay null.
        /// </summary>
        public SubscriptionItemObserver(
            Guid id,
            Guid subscriptionItemId
            , Guid observerId
            , System.DateTime attendedDateTime
            , bool isPrincipal
            , bool isAssistant
            , Guid consumerId
            , bool commissionByPercentage
            , System.DateTime? startTime = default
            , System.DateTime? endTime = default
            , decimal? commission = default
            , Guid? subscriptionPaymentId = default
            , Guid? subscriptionId = default
            , Guid? resourceId = default
            , string remark = null) : base
            (
                id
            , subscriptionItemId
            , observerId
             , attendedDateTime
             , isPrincipal
             , isAssistant
             , consumerId
             , commissionByPercentage
             , startTime
             , endTime
             , commission
             , subscriptionPaymentId
             , subscriptionId
             , resourceId
             , remark
            )
        {

        }

    }
}
