/*
 * Declares the query contract for subscription items on top of the ABP generic repository keyed by
 * Guid. Three search methods share one long list of optional filters. One returns items wrapped
 * with their navigation properties, one returns bare entities, and one returns a count. The
 * wrapped list and the count accept the same filters, including five navigation id filters, so
 * passing identical arguments to both gives a page and a total for one query. The bare list omits
 * those id filters but keeps the same sorting and paging as the wrapped list. The interface is
 * partial, so other declarations may add members.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Zaltavan.EC.Subscriptions
{
    public partial interface ISubscriptionItemRepository : IRepository<SubscriptionItem, Guid>
    {
        /// <summary>
        /// Loads a single item by its Guid key together with its navigation properties in one
        /// SubscriptionItemWithNavigationProperties result. The cancellation token defaults to
        /// none, so callers that do not cancel can omit it.
        /// </summary>
        Task<SubscriptionItemWithNavigationProperties> GetWithNavigationPropertiesAsync(
            Guid id,
            CancellationToken cancellationToken = default
        );

        /// <summary>
        /// Returns a filtered, sorted and paged list of items with navigation properties. Every
        /// filter is nullable with a null default, so a caller names only the ones it uses. Range
        /// filters come as Min/Max pairs over dates, prices, amounts and remindTimeSpan, which is a
        /// long. The last five Guid filters (subscription, payment, resource, resource category,
        /// resource type) match those of GetCountAsync. With the defaults, maxResultCount is
        /// int.MaxValue and skipCount is 0, so the call asks for every row from the first.
        /// </summary>
        Task<List<SubscriptionItemWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
            string filterText = null,
            string name = null,
            Guid? consumerId = null,
            SubscriptionItemStatus? state = null,
            SubscriptionConsumingMode? consumingMode = null,
            DateTime? plannedDateTimeMin = null,
            DateTime? plannedDateTimeMax = null,
            DateTime? consumedDateTimeMin = null,
            DateTime? consumedDateTimeMax = null,
            long? remindTimeSpanMin = null,
            long? remindTimeSpanMax = null,
            DateTime? startTimeMin = null,
            DateTime? startTimeMax = null,
            DateTime? endTimeMin = null,
            DateTime? endTimeMax = null,
            bool? isAllDayEvent = null,
            string location = null,
            string description = null,
            string group = null,
            decimal? originalPriceMin = null,
            decimal? originalPriceMax = null,
            decimal? priceMin = null,
            decimal? priceMax = null,
            string title = null,
            string url = null,
            string startTimeStr = null,
            string endTimeStr = null,
            string classNames = null,
            bool? editable = null,
            bool? startEditable = null,
            bool? durationEditable = null,
            bool? resourceEditable = null,
            bool? refundable = null,
            DateTime? belongDateMin = null,
            DateTime? belongDateMax = null,
            DateTime? negativeBelongDateMin = null,
            DateTime? negativeBelongDateMax = null,
            decimal? initialPriceMin = null,
            decimal? initialPriceMax = null,
            decimal? amountMin = null,
            decimal? amountMax = null,
            decimal? refundAmountMin = null,
            decimal? refundAmountMax = null,
            decimal? consumedAmountMin = null,
            decimal? consumedAmountMax = null,
            SubscriptionItemType? subscriptionItemType = null,
            DateTime? validDateMin = null,
            DateTime? validDateMax = null,
            Guid? subscriptionId = null,
            Guid? subscriptionPaymentId = null,
            Guid? resourceId = null,
            Guid? resourceCategoryId = null,
            Guid? resourceTypeId = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same filters as GetListWithNavigationPropertiesAsync up to validDateMax, then
        /// sorting and paging, but returns bare SubscriptionItem entities and accepts none of the
        /// five navigation Guid filters. A caller that must filter by subscription, payment or
        /// resource has to use the navigation-property list instead. Pairing this method with
        /// GetCountAsync while passing those ids only to the count would give a total for a
        /// different filter than the page.
        /// </summary>
        Task<List<SubscriptionItem>> GetListAsync(
            string filterText = null,
            string name = null,
            Guid? consumerId = null,
            SubscriptionItemStatus? state = null,
            SubscriptionConsumingMode? consumingMode = null,
            DateTime? plannedDateTimeMin = null,
            DateTime? plannedDateTimeMax = null,
            DateTime? consumedDateTimeMin = null,
            DateTime? consumedDateTimeMax = null,
            long? remindTimeSpanMin = null,
            long? remindTimeSpanMax = null,
            DateTime? startTimeMin = null,
            DateTime? startTimeMax = null,
            DateTime? endTimeMin = null,
            DateTime? endTimeMax = null,
            bool? isAllDayEvent = null,
            string location = null,
            string description = null,
            string group = null,
            decimal? originalPriceMin = null,
            decimal? originalPriceMax = null,
            decimal? priceMin = null,
            decimal? priceMax = null,
            string title = null,
            string url = null,
            string startTimeStr = null,
            string endTimeStr = null,
            string classNames = null,
            bool? editable = null,
            bool? startEditable = null,
            bool? durationEditable = null,
            bool? resourceEditable = null,
            bool? refundable = null,
            DateTime? belongDateMin = null,
            DateTime? belongDateMax = null,
            DateTime? negativeBelongDateMin = null,
            DateTime? negativeBelongDateMax = null,
            decimal? initialPriceMin = null,
            decimal? initialPriceMax = null,
            decimal? amountMin = null,
            decimal? amountMax = null,
            decimal? refundAmountMin = null,
            decimal? refundAmountMax = null,
            decimal? consumedAmountMin = null,
            decimal? consumedAmountMax = null,
            SubscriptionItemType? subscriptionItemType = null,
            DateTime? validDateMin = null,
            DateTime? validDateMax = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the number of items matching the filters as a long. It takes the same parameters
        /// as GetListWithNavigationPropertiesAsync minus sorting, maxResultCount and skipCount,
        /// because ordering and paging do not change a total. Example: for a page of 10 rows
        /// starting at row 20, call the list with skipCount 20 and maxResultCount 10, and call this
        /// method with the same filter values to get the overall total for the pager.
        /// </summary>
        Task<long> GetCountAsync(
            string filterText = null,
            string name = null,
            Guid? consumerId = null,
            SubscriptionItemStatus? state = null,
            SubscriptionConsumingMode? consumingMode = null,
            DateTime? plannedDateTimeMin = null,
            DateTime? plannedDateTimeMax = null,
            DateTime? consumedDateTimeMin = null,
            DateTime? consumedDateTimeMax = null,
            long? remindTimeSpanMin = null,
            long? remindTimeSpanMax = null,
            DateTime? startTimeMin = null,
            DateTime? startTimeMax = null,
            DateTime? endTimeMin = null,
            DateTime? endTimeMax = null,
            bool? isAllDayEvent = null,
            string location = null,
            string description = null,
            string group = null,
            decimal? originalPriceMin = null,
            decimal? originalPriceMax = null,
            decimal? priceMin = null,
            decimal? priceMax = null,
            string title = null,
            string url = null,
            string startTimeStr = null,
            string endTimeStr = null,
            string classNames = null,
            bool? editable = null,
            bool? startEditable = null,
            bool? durationEditable = null,
            bool? resourceEditable = null,
            bool? refundable = null,
            DateTime? belongDateMin = null,
            DateTime? belongDateMax = null,
            DateTime? negativeBelongDateMin = null,
            DateTime? negativeBelongDateMax = null,
            decimal? initialPriceMin = null,
            decimal? initialPriceMax = null,
            decimal? amountMin = null,
            decimal? amountMax = null,
            decimal? refundAmountMin = null,
            decimal? refundAmountMax = null,
            decimal? consumedAmountMin = null,
            decimal? consumedAmountMax = null,
            SubscriptionItemType? subscriptionItemType = null,
            DateTime? validDateMin = null,
            DateTime? validDateMax = null,
            Guid? subscriptionId = null,
            Guid? subscriptionPaymentId = null,
            Guid? resourceId = null,
            Guid? resourceCategoryId = null,
            Guid? resourceTypeId = null,
            CancellationToken cancellationToken = default);
    }
}
