/*
 * Declares the query contract for subscriptions over the ABP generic repository keyed by Guid. It
 * follows the same three-method pattern of a navigation-property list, a bare entity list and a
 * count. All three are driven by one set of nullable filters covering dates, trial and active
 * flags, payment and status enums, several amount ranges, currency, type and count ranges. The
 * navigation list and the count also accept resourceId, resourceTypeId and appUserId; the bare
 * list does not. Being partial, the interface can gain members from other declarations.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Zaltavan.EC.Payments;

namespace Zaltavan.EC.Subscriptions
{
    public partial interface ISubscriptionRepository : IRepository<Subscription, Guid>
    {
        /// <summary>
        /// Fetches one subscription by its Guid key together with its navigation properties as a
        /// SubscriptionWithNavigationProperties. Cancellation defaults to none.
        /// </summary>
        Task<SubscriptionWithNavigationProperties> GetWithNavigationPropertiesAsync(
            Guid id,
            CancellationToken cancellationToken = default
        );

        /// <summary>
        /// Returns a filtered, sorted and paged list of subscriptions with navigation properties.
        /// Money filters are decimal Min/Max pairs (amount, refunded, original payment, discount,
        /// actual payment, pending refund), count filters are int pairs, and date filters are
        /// DateTime pairs, some of them named with a Utc suffix. paymentState takes
        /// SubscriptionPaymentStatus while state takes SubscriptionStatus, which are two separate
        /// enums and must not be swapped. The defaults of int.MaxValue for maxResultCount and 0 for
        /// skipCount ask for every row from the first.
        /// </summary>
        Task<List<SubscriptionWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
            string filterText = null,
            string name = null,
            string displayName = null,
            DateTime? subscriptionBeginDateUtcMin = null,
            DateTime? subscriptionBeginDateUtcMax = null,
            DateTime? subscriptionEndDateUtcMin = null,
            DateTime? subscriptionEndDateUtcMax = null,
            bool? isInTrialPeriod = null,
            SubscriptionPaymentType? paymentType = null,
            SubscriptionStatus? state = null,
            bool? isActive = null,
            decimal? amountMin = null,
            decimal? amountMax = null,
            decimal? refundedAmountMin = null,
            decimal? refundedAmountMax = null,
            string remark = null,
            SubscriptionPaymentStatus? paymentState = null,
            bool? isAllowAmountNotEqual = null,
            string amountNotEqualReason = null,
            decimal? originalPaymentAmountMin = null,
            decimal? originalPaymentAmountMax = null,
            decimal? paymentDiscountMin = null,
            decimal? paymentDiscountMax = null,
            decimal? actualPaymentAmountMin = null,
            decimal? actualPaymentAmountMax = null,
            decimal? pendingRefundAmountMin = null,
            decimal? pendingRefundAmountMax = null,
            DateTime? completionTimeMin = null,
            DateTime? completionTimeMax = null,
            DateTime? canceledTimeMin = null,
            DateTime? canceledTimeMax = null,
            string currency = null,
            SubscriptionType? subscriptionType = null,
            int? countMin = null,
            int? countMax = null,
            int? remainingCountMin = null,
            int? remainingCountMax = null,
            Guid? resourceId = null,
            Guid? resourceTypeId = null,
            Guid? appUserId = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns bare Subscription entities with the same scalar filters, sorting and paging as
        /// the navigation list, but without resourceId, resourceTypeId and appUserId. A query by
        /// resource, resource type or user therefore has to go through
        /// GetListWithNavigationPropertiesAsync.
        /// </summary>
        Task<List<Subscription>> GetListAsync(
            string filterText = null,
            string name = null,
            string displayName = null,
            DateTime? subscriptionBeginDateUtcMin = null,
            DateTime? subscriptionBeginDateUtcMax = null,
            DateTime? subscriptionEndDateUtcMin = null,
            DateTime? subscriptionEndDateUtcMax = null,
            bool? isInTrialPeriod = null,
            SubscriptionPaymentType? paymentType = null,
            SubscriptionStatus? state = null,
            bool? isActive = null,
            decimal? amountMin = null,
            decimal? amountMax = null,
            decimal? refundedAmountMin = null,
            decimal? refundedAmountMax = null,
            string remark = null,
            SubscriptionPaymentStatus? paymentState = null,
            bool? isAllowAmountNotEqual = null,
            string amountNotEqualReason = null,
            decimal? originalPaymentAmountMin = null,
            decimal? originalPaymentAmountMax = null,
            decimal? paymentDiscountMin = null,
            decimal? paymentDiscountMax = null,
            decimal? actualPaymentAmountMin = null,
            decimal? actualPaymentAmountMax = null,
            decimal? pendingRefundAmountMin = null,
            decimal? pendingRefundAmountMax = null,
            DateTime? completionTimeMin = null,
            DateTime? completionTimeMax = null,
            DateTime? canceledTimeMin = null,
            DateTime? canceledTimeMax = null,
            string currency = null,
            SubscriptionType? subscriptionType = null,
            int? countMin = null,
            int? countMax = null,
            int? remainingCountMin = null,
            int? remainingCountMax = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Counts subscriptions as a long using the navigation list's filters, including
        /// resourceId, resourceTypeId and appUserId, without sorting or paging. Example: a pager
        /// showing 25 rows per page calls the list with skipCount 50 and maxResultCount 25 for page
        /// three, and calls this method with the same filter values for the total.
        /// </summary>
        Task<long> GetCountAsync(
            string filterText = null,
            string name = null,
            string displayName = null,
            DateTime? subscriptionBeginDateUtcMin = null,
            DateTime? subscriptionBeginDateUtcMax = null,
            DateTime? subscriptionEndDateUtcMin = null,
            DateTime? subscriptionEndDateUtcMax = null,
            bool? isInTrialPeriod = null,
            SubscriptionPaymentType? paymentType = null,
            SubscriptionStatus? state = null,
            bool? isActive = null,
            decimal? amountMin = null,
            decimal? amountMax = null,
            decimal? refundedAmountMin = null,
            decimal? refundedAmountMax = null,
            string remark = null,
            SubscriptionPaymentStatus? paymentState = null,
            bool? isAllowAmountNotEqual = null,
            string amountNotEqualReason = null,
            decimal? originalPaymentAmountMin = null,
            decimal? originalPaymentAmountMax = null,
            decimal? paymentDiscountMin = null,
            decimal? paymentDiscountMax = null,
            decimal? actualPaymentAmountMin = null,
            decimal? actualPaymentAmountMax = null,
            decimal? pendingRefundAmountMin = null,
            decimal? pendingRefundAmountMax = null,
            DateTime? completionTimeMin = null,
            DateTime? completionTimeMax = null,
            DateTime? canceledTimeMin = null,
            DateTime? canceledTimeMax = null,
            string currency = null,
            SubscriptionType? subscriptionType = null,
            int? countMin = null,
            int? countMax = null,
            int? remainingCountMin = null,
            int? remainingCountMax = null,
            Guid? resourceId = null,
            Guid? resourceTypeId = null,
            Guid? appUserId = null,
            CancellationToken cancellationToken = default);
    }
}
