using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Payments;

namespace Zaltavan.EC.Subscriptions
{
    /// <summary>
    /// Domain service for subscription rules that span several aggregates: resources, payments and
    /// subscription changes.
    /// </summary>
    public interface ISubscriptionManager : IDomainService
    {
        /// <summary>
        /// 检查用户是否已经存在资源订阅
        /// </summary>
        Task<bool> IsExistingSubscriptionAsync(Guid? tenantId, Guid resourceId, Guid userId);

        /// <summary>
        /// A null resourceId is accepted here. The trial flag is passed in so that the check can
        /// depend on whether the subscription is in its trial period.
        /// </summary>
        Task CheckResourceAsync(Guid? resourceId, bool isInTrialPeriod);

        /// <summary>
        /// The remaining day count is an int, so partial days are dropped before this call.
        /// </summary>
        Task<decimal> GetUpgradePriceAsync(Resource currentResource, Resource targetResource, int remainingDaysCount);

        /// <summary>
        /// Days is a double while count is an int. A nullable trial flag or period type is
        /// allowed.
        /// </summary>
        Task<Subscription> UpdateSubscriptionAsync(
            Guid? tenantId,
            Guid subscriptionId,
            bool isActive,
            bool? isInTrialPeriod,
            PaymentPeriodType? paymentPeriodType,
            Guid resourceId,
            ResourcePaymentType resourcePaymentType,
            DateTime? resourceBeginDateUtc,
            DateTime? resourceEndDateUtc,
            Guid? creatorUserId,
            double days,
            int count
            );

        /// <summary>
        /// The caller supplies nowUtc rather than the method reading the clock, so the end time can
        /// be fixed for tests and repeated runs.
        /// </summary>
        Task<EndSubscriptionResult> EndSubscriptionAsync(
            Subscription subscription,
            Resource resource,
            DateTime nowUtc);

        Task<List<ResourceType>> GetUserNotSubscribedResourceTypesAsync(Guid? tenantId, Guid userId);

        /// <summary>
        /// Records a single state change with its reason and remark.
        /// </summary>
        Task CreateSubscriptionChangeAsync(
            Guid? tenantId,
            Guid subscriptionId,
            SubscriptionStatus state,
            SubscriptionChangeReason changeReason,
            Guid? creatorUserId,
            string remark
        );
    }
}
