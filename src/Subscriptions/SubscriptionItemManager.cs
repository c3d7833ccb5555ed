/*
 * Domain service that handles SubscriptionItem writes and one existence check. It creates items
 * with a generated id, rewrites every column of an existing item, records the consumption of an
 * item, and checks whether a subscription already has an item for a given payment. CreateAsync and
 * UpdateAsync validate string lengths before touching the repository; ConsumeAsync and
 * IsExistingAsync validate nothing. Only IsExistingAsync uses the payment repository, and only for
 * the payment's resource begin and end dates.
 */
using System.Threading.Tasks;
using System;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Zaltavan.EC.Payments;
using Volo.Abp.Data;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionItemManager : DomainService
{
    /// <summary>
    /// Protected fields set once by the constructor and shared with subclasses.
    /// </summary>
    protected ISubscriptionItemRepository _subscriptionItemRepository;
    protected ISubscriptionPaymentRepository _subscriptionPaymentRepository;

    public SubscriptionItemManager(ISubscriptionItemRepository subscriptionItemRepository, ISubscriptionPaymentRepository subscriptionPaymentRepository)
    {
        _subscriptionItemRepository = subscriptionItemRepository;
        _subscriptionPaymentRepository = subscriptionPaymentRepository;
    }

    /// <summary>
    /// 组织订阅项目
    /// </summary>
    public virtual async Task<SubscriptionItem> CreateAsync(
        Guid subscriptionId, Guid? subscriptionPaymentId, Guid? resourceId,
        Guid? resourceCategoryId, Guid? resourceTypeId, Guid consumerId,
        SubscriptionItemStatus state, SubscriptionConsumingMode consumingMode,
        long remindTimeSpan, bool isAllDayEvent, bool editable, bool startEditable,
        bool durationEditable, bool resourceEditable, bool refundable,
        SubscriptionItemType subscriptionItemType, string? name = null,
        DateTime? plannedDateTime = null, DateTime? consumedDateTime = null,
        DateTime? startTime = null, DateTime? endTime = null, string? location = null,
        string? description = null, string? group = null, decimal? originalPrice = null,
        decimal? price = null, string? title = null, string? url = null,
        string? startTimeStr = null, string? endTimeStr = null, string? classNames = null,
        DateTime? belongDate = null, DateTime? negativeBelongDate = null,
        decimal? initialPrice = null, decimal? amount = null, decimal? refundAmount = null,
        decimal? consumedAmount = null, DateTime? validDate = null)
    {
        Check.NotNull(subscriptionId, nameof(subscriptionId));
        Check.NotNull(state, nameof(state));
        Check.NotNull(consumingMode, nameof(consumingMode));
        Check.NotNull(subscriptionItemType, nameof(subscriptionItemType));
        // Length checks throw ArgumentException for strings over their limits and accept null. The
        // SubscriptionItem constructor repeats the same checks.
        Check.Length(name, nameof(name), SubscriptionItemConsts.MaxNameLength);
        Check.Length(location, nameof(location), SubscriptionItemConsts.MaxLocationLength);
        Check.Length(description, nameof(description), SubscriptionItemConsts.MaxDescriptionLength);
        Check.Length(group, nameof(group), SubscriptionItemConsts.MaxGroupLength);
        Check.Length(title, nameof(title), SubscriptionItemConsts.MaxTitleLength);
        Check.Length(url, nameof(url), SubscriptionItemConsts.MaxUrlLength);
        Check.Length(startTimeStr, nameof(startTimeStr), SubscriptionItemConsts.MaxStartTimeStrLength);
        Check.Length(endTimeStr, nameof(endTimeStr), SubscriptionItemConsts.MaxEndTimeStrLength);
        Check.Length(classNames, nameof(classNames), SubscriptionItemConsts.MaxClassNamesLength);

        // Arguments are passed positionally in the constructor's order, so any change to either
        // parameter list must be mirrored here.
        var subscriptionItem = new SubscriptionItem(
         GuidGenerator.Create(),
         subscriptionId, subscriptionPaymentId, resourceId, resourceCategoryId, resourceTypeId, consumerId, state, consumingMode, remindTimeSpan, isAllDayEvent, editable, startEditable, durationEditable, resourceEditable, refundable, subscriptionItemType, name, plannedDateTime, consumedDateTime, startTime, endTime, location, description, group, originalPrice, price, title, url, startTimeStr, endTimeStr, classNames, belongDate, negativeBelongDate, initialPrice, amount, refundAmount, consumedAmount, validDate
        );

        // Inserted without autoSave, so the row is written when the surrounding unit of work
        // completes.
        return await _subscriptionItemRepository.InsertAsync(subscriptionItem);
    }

    /// <summary>
    /// 更新订阅项目，基本不会发生
    /// </summary>
    public virtual async Task<SubscriptionItem> UpdateAsync(
        Guid id, Guid subscriptionId, Guid? subscriptionPaymentId, Guid? resourceId,
        Guid? resourceCategoryId, Guid? resourceTypeId, Guid consumerId,
        SubscriptionItemStatus state, SubscriptionConsumingMode consumingMode,
        long remindTimeSpan, bool isAllDayEvent, bool editable, bool startEditable,
        bool durationEditable, bool resourceEditable, bool refundable,
        SubscriptionItemType subscriptionItemType, string? name = null,
        DateTime? plannedDateTime = null, DateTime? consumedDateTime = null,
        DateTime? startTime = null, DateTime? endTime = null, string? location = null,
        string? description = null, string? group = null, decimal? originalPrice = null,
        decimal? price = null, string? title = null, string? url = null,
        string? startTimeStr = null, string? endTimeStr = null, string? classNames = null,
        DateTime? belongDate = null, DateTime? negativeBelongDate = null,
        decimal? initialPrice = null, decimal? amount = null, decimal? refundAmount = null,
        decimal? consumedAmount = null, DateTime? validDate = null,
        string? concurrencyStamp = null)
    {
        Check.NotNull(subscriptionId, nameof(subscriptionId));
        Check.NotNull(state, nameof(state));
        Check.NotNull(consumingMode, nameof(consumingMode));
        Check.NotNull(subscriptionItemType, nameof(subscriptionItemType));
        Check.Length(name, nameof(name), SubscriptionItemConsts.MaxNameLength);
        Check.Length(location, nameof(location), SubscriptionItemConsts.MaxLocationLength);
        Check.Length(description, nameof(description), SubscriptionItemConsts.MaxDescriptionLength);
        Check.Length(group, nameof(group), SubscriptionItemConsts.MaxGroupLength);
        Check.Length(title, nameof(title), SubscriptionItemConsts.MaxTitleLength);
        Check.Length(url, nameof(url), SubscriptionItemConsts.MaxUrlLength);
        Check.Length(startTimeStr, nameof(startTimeStr), SubscriptionItemConsts.MaxStartTimeStrLength);
        Check.Length(endTimeStr, nameof(endTimeStr), SubscriptionItemConsts.MaxEndTimeStrLength);
        Check.Length(classNames, nameof(classNames), SubscriptionItemConsts.MaxClassNamesLength);

        // GetAsync throws EntityNotFoundException for an unknown id, before any field is changed.
        var subscriptionItem = await _subscriptionItemRepository.GetAsync(id);
        // Every column is overwritten, even with null defaults: a caller that omits an optional
        // argument such as price clears the stored value instead of keeping it.
        subscriptionItem.SubscriptionId = subscriptionId;
        subscriptionItem.SubscriptionPaymentId = subscriptionPaymentId;
        subscriptionItem.ResourceId = resourceId;
        subscriptionItem.ResourceCategoryId = resourceCategoryId;
        subscriptionItem.ResourceTypeId = resourceTypeId;
        subscriptionItem.ConsumerId = consumerId;
        subscriptionItem.State = state;
        subscriptionItem.ConsumingMode = consumingMode;
        subscriptionItem.RemindTimeSpan = remindTimeSpan;
        subscriptionItem.IsAllDayEvent = isAllDayEvent;
        subscriptionItem.Editable = editable;
        subscriptionItem.StartEditable = startEditable;
        subscriptionItem.DurationEditable = durationEditable;
        subscriptionItem.ResourceEditable = resourceEditable;
        subscriptionItem.Refundable = refundable;
        subscriptionItem.SubscriptionItemType = subscriptionItemType;
        subscriptionItem.Name = name;
        subscriptionItem.PlannedDateTime = plannedDateTime;
        subscriptionItem.ConsumedDateTime = consumedDateTime;
        subscriptionItem.StartTime = startTime;
        subscriptionItem.EndTime = endTime;
        subscriptionItem.Location = location;
        subscriptionItem.Description = description;
        subscriptionItem.Group = group;
        subscriptionItem.OriginalPrice = originalPrice;
        subscriptionItem.Price = price;
        subscriptionItem.Title = title;
        subscriptionItem.Url = url;
        subscriptionItem.StartTimeStr = startTimeStr;
        subscriptionItem.EndTimeStr = endTimeStr;
        subscriptionItem.ClassNames = classNames;
        subscriptionItem.BelongDate = belongDate;
        subscriptionItem.NegativeBelongDate = negativeBelongDate;
        subscriptionItem.InitialPrice = initialPrice;
        subscriptionItem.Amount = amount;
        subscriptionItem.RefundAmount = refundAmount;
        subscriptionItem.ConsumedAmount = consumedAmount;
        subscriptionItem.ValidDate = validDate;

        // A non-null stamp replaces the loaded one. ABP then compares that stamp with the row on
        // save and rejects the update if another write has happened since the caller read it. A
        // null stamp keeps the loaded one, so no such comparison against the caller's copy takes
        // place.
        subscriptionItem.SetConcurrencyStampIfNotNull(concurrencyStamp);
        return await _subscriptionItemRepository.UpdateAsync(subscriptionItem);
    }

    /// <summary>
    /// 实际消费订阅项目（已完成的订阅项目）
    /// </summary>
    public async Task<SubscriptionItem> ConsumeAsync(Guid id,
        SubscriptionItemStatus state, SubscriptionConsumingMode consumingMode, bool ignoreInputPrice,
        string location, string description,
        DateTime? startTime = null, DateTime? endTime = null, DateTime? consumedDateTime = null,
        decimal? originalPrice = null, decimal? price = null)
    {
        // Loads the item, throwing if the id is unknown, and writes only the consumption fields.
        // Name, BelongDate, Amount and the other fields keep their values.
        var subscriptionItem = await _subscriptionItemRepository.GetAsync(id);

        // 如果是现行订阅模式下则价格由计算方案决定，不予变更，
        // 可调价的模式下则由用户输入价格
        if (ignoreInputPrice)
        {
            // Example: the stored Price is 100 and the input price is 80. With ignoreInputPrice
            // true, Price stays 100 and ConsumedAmount becomes 100; with it false, both become 80.
            // OriginalPrice follows the same rule.
            originalPrice = subscriptionItem.OriginalPrice;
            price = subscriptionItem.Price;
        }
        subscriptionItem.State = state;
        subscriptionItem.ConsumingMode = consumingMode;
        // These values are assigned unconditionally and the optional time arguments default to
        // null, so omitting them clears StartTime, EndTime and ConsumedDateTime.
        subscriptionItem.StartTime = startTime;
        subscriptionItem.EndTime = endTime;
        subscriptionItem.Location = location;
        subscriptionItem.Description = description;
        subscriptionItem.ConsumedDateTime = consumedDateTime;
        subscriptionItem.OriginalPrice = originalPrice;
        subscriptionItem.Price = price;
        // ConsumedAmount always equals the price just written, so it is null when no price was
        // passed and none was stored.
        subscriptionItem.ConsumedAmount = price;
        // Consumption always clears Refundable, whatever flag the item carried.
        subscriptionItem.Refundable = false;
        return await _subscriptionItemRepository.UpdateAsync(subscriptionItem);
    }

    /// <summary>
    /// Returns true when either of two tests finds an item, run in this order. The first looks for
    /// an item with the same subscription and payment id. The second looks for an item of the same
    /// subscription whose StartTime equals the payment's ResourceBeginDateUtc or whose EndTime
    /// equals its ResourceEndDateUtc.
    /// </summary>
    public async Task<bool> IsExistingAsync(Guid subscriptionId, Guid subscriptionPaymentId)
    {
        var isExisting = false;
        var query1 = (await _subscriptionItemRepository.GetQueryableAsync())
            .Where(x => x.SubscriptionId == subscriptionId && x.SubscriptionPaymentId == subscriptionPaymentId);
        // A match returns at once, without loading the payment.
        if (await AsyncExecuter.CountAsync(query1) > 0)
        {
            isExisting = true;
            return isExisting;
        }

        // ABP's GetAsync throws EntityNotFoundException for an unknown payment id, so the call
        // ends with an exception rather than returning false.
        var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(subscriptionPaymentId);
        if (subscriptionPayment != null)
        {
            // This test ignores the item's own payment id, and one matching boundary is enough. An
            // item of this subscription that starts on the payment's begin date counts even if its
            // EndTime differs or it belongs to another payment.
            var query2 = (await _subscriptionItemRepository.GetQueryableAsync())
                .Where(x => x.SubscriptionId == subscriptionId && 
                    (x.StartTime == subscriptionPayment.ResourceBeginDateUtc || 
                    x.EndTime == subscriptionPayment.ResourceEndDateUtc));
            if (await AsyncExecuter.CountAsync(query2) > 0)
            {
                isExisting = true;
                return isExisting;
            }
        }
        // False only when both tests find no item.
        return isExisting;
    }
}
