using JetBrains.Annotations;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zaltavan.EC.Localization;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Settings;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Linq;
using Volo.Abp.Localization;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Settings;
using Volo.Abp.SettingManagement;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Guids;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Zaltavan.EC.Subscriptions;

/// <summary>
/// Domain service that creates, edits, renews, prices and ends subscriptions, and records each
/// renewal or upgrade as a SubscriptionChange row; every dependency arrives through the primary
/// constructor and is copied into a readonly field, though some methods use the DomainService base
/// properties (GuidGenerator, CurrentTenant, Clock, AsyncExecuter, Logger) instead.
/// </summary>
public class SubscriptionManager(ISubscriptionRepository subscriptionRepository,
    IRepository<Resource, Guid> resourceRepository,
    IRepository<ResourceType, Guid> resourceTypeRepository,
    IRepository<SubscriptionChange, Guid> subscriptionChangeRepository,
    IStringLocalizer<ECResource> localizer,
    ICurrentTenant currentTenant,
    IGuidGenerator guidGenerator,
    IClock clock,
    IAsyncQueryableExecuter asyncExecuter,
    IUnitOfWorkManager unitOfWorkManager,
    ISettingProvider settingProvider,
    ISettingManager settingManager,
    IDistributedEventBus distributedEventBus) :
    DomainService,
    ISubscriptionManager
{
    private readonly ISubscriptionRepository _subscriptionRepository = subscriptionRepository;
    private readonly IRepository<Resource, Guid> _resourceRepository = resourceRepository;
    private readonly IRepository<ResourceType, Guid> _resourceTypeRepository = resourceTypeRepository;
    private readonly IRepository<IdentityUser, Guid> _appUserRepository;
    private readonly IRepository<SubscriptionChange, Guid> _subscriptionChangeRepository = subscriptionChangeRepository;
    private readonly IUnitOfWorkManager _unitOfWorkManager = unitOfWorkManager;
    private readonly IStringLocalizer<ECResource> _localizer = localizer;
    private readonly ICurrentTenant _currentTenant = currentTenant;
    private readonly IGuidGenerator _guidGenerator = guidGenerator;
    private readonly IClock _clock = clock;
    private readonly IAsyncQueryableExecuter _asyncExecuter = asyncExecuter;
    private readonly ISettingProvider _settingProvider=settingProvider;
    private readonly ISettingManager _settingManager=settingManager;
    private readonly IDistributedEventBus _distributedEventBus=distributedEventBus;

    /// <summary>
    /// Builds a new Subscription from the caller's values without looking up the resource or user,
    /// so the ids are stored as given; the new id comes from the base GuidGenerator.
    /// </summary>
    public async Task<Subscription> CreateAsync(
        Guid resourceId,
        Guid? resourceTypeId,
        Guid appUserId,
        string name,
        string displayName,
        bool isInTrialPeriod,
        SubscriptionPaymentType paymentType,
        SubscriptionStatus state,
        bool isActive,
        string? remark,
        SubscriptionPaymentStatus paymentState,
        bool isAllowAmountNotEqual,
        string? amountNotEqualReason,
        decimal originalPaymentAmount,
        decimal paymentDiscount,
        decimal actualPaymentAmount,
        decimal pendingRefundAmount,
        string currency,
        SubscriptionType subscriptionType,
        DateTime? subscriptionBeginDateUtc = null,
        DateTime? subscriptionEndDateUtc = null,
        decimal? amount = null,
        decimal? refundedAmount = null,
        DateTime? completionTime = null,
        DateTime? canceledTime = null,
        int? count = null,
        int? remainingCount = null)
    {
        Check.NotNull(resourceId, nameof(resourceId));
        Check.NotNull(appUserId, nameof(appUserId));
        // Check.Length throws ArgumentException when a string is longer than the limit; a longer
        // name, display name, remark or reason is rejected before any entity is built.
        Check.Length(name, nameof(name), 128);
        Check.Length(displayName, nameof(displayName), 128);
        Check.NotNull(paymentType, nameof(paymentType));
        Check.NotNull(state, nameof(state));
        Check.Length(remark, nameof(remark), 256);
        Check.NotNull(paymentState, nameof(paymentState));
        Check.Length(amountNotEqualReason, nameof(amountNotEqualReason), 265);
        Check.NotNull(subscriptionType, nameof(subscriptionType));

        var subscription = new Subscription(
            GuidGenerator.Create(),
            resourceId,
            resourceTypeId,
            appUserId,
            name,
            displayName,
            isInTrialPeriod,
            paymentType,
            state,
            isActive,
            remark,
            paymentState,
            isAllowAmountNotEqual,
            amountNotEqualReason,
            originalPaymentAmount,
            paymentDiscount,
            actualPaymentAmount,
            pendingRefundAmount,
            currency,
            subscriptionType,
            subscriptionBeginDateUtc,
            subscriptionEndDateUtc,
            amount,
            refundedAmount,
            completionTime,
            canceledTime,
            count,
            remainingCount);

        // Inserted without autoSave, so the row is written when the surrounding unit of work
        // completes, not at this call.
        return await _subscriptionRepository.InsertAsync(subscription);
    }

    /// <summary>
    /// Full overwrite of an existing subscription: every field is replaced by the argument, so a
    /// null optional argument clears the stored value rather than keeping it.
    /// </summary>
    public async Task<Subscription> UpdateAsync(
        Guid id,
        Guid resourceId,
        Guid? resourceTypeId,
        Guid appUserId,
        string name,
        string displayName,
        bool isInTrialPeriod,
        SubscriptionPaymentType paymentType,
        SubscriptionStatus state,
        bool isActive,
        string? remark,
        SubscriptionPaymentStatus paymentState,
        bool isAllowAmountNotEqual,
        string? amountNotEqualReason,
        decimal originalPaymentAmount,
        decimal paymentDiscount,
        decimal actualPaymentAmount,
        decimal pendingRefundAmount,
        string currency,
        SubscriptionType subscriptionType,
        DateTime? subscriptionBeginDateUtc = null,
        DateTime? subscriptionEndDateUtc = null,
        decimal? amount = null,
        decimal? refundedAmount = null,
        DateTime? completionTime = null,
        DateTime? canceledTime = null,
        int? count = null,
        int? remainingCount = null,
        [CanBeNull] string concurrencyStamp = null)
    {
        Check.NotNull(resourceId, nameof(resourceId));
        Check.NotNull(appUserId, nameof(appUserId));
        Check.Length(name, nameof(name), 128);
        Check.Length(displayName, nameof(displayName), 128);
        Check.NotNull(paymentType, nameof(paymentType));
        Check.NotNull(state, nameof(state));
        Check.Length(remark, nameof(remark), 256);
        Check.NotNull(paymentState, nameof(paymentState));
        Check.Length(amountNotEqualReason, nameof(amountNotEqualReason), 265);
        Check.NotNull(subscriptionType, nameof(subscriptionType));

        // GetAsync throws an entity-not-found exception when the id does not exist, so a missing
        // subscription never reaches the assignments below.
        var subscription = await _subscriptionRepository.GetAsync(id);

        subscription.ResourceId = resourceId;
        subscription.ResourceTypeId = resourceTypeId;
        subscription.AppUserId = appUserId;
        subscription.Name = name;
        subscription.DisplayName = displayName;
        subscription.IsInTrialPeriod = isInTrialPeriod;
        subscription.PaymentType = paymentType;
        subscription.State = state;
        subscription.IsActive = isActive;
        subscription.Remark = remark;
        subscription.PaymentState = paymentState;
        subscription.IsAllowAmountNotEqual = isAllowAmountNotEqual;
        subscription.AmountNotEqualReason = amountNotEqualReason;
        subscription.OriginalPaymentAmount = originalPaymentAmount;
        subscription.PaymentDiscount = paymentDiscount;
        subscription.ActualPaymentAmount = actualPaymentAmount;
        subscription.PendingRefundAmount = pendingRefundAmount;
        subscription.Currency = currency;
        subscription.SubscriptionType = subscriptionType;
        subscription.SubscriptionBeginDateUtc = subscriptionBeginDateUtc;
        subscription.SubscriptionEndDateUtc = subscriptionEndDateUtc;
        subscription.Amount = amount;
        subscription.RefundedAmount = refundedAmount;
        subscription.CompletionTime = completionTime;
        subscription.CanceledTime = canceledTime;
        subscription.Count = count;
        subscription.RemainingCount = remainingCount;

        // The stamp is applied only when one is passed; if it differs from the stored stamp,
        // saving fails with a concurrency exception, and with no stamp the update overwrites
        // whatever is stored.
        subscription.SetConcurrencyStampIfNotNull(concurrencyStamp);
        return await _subscriptionRepository.UpdateAsync(subscription);
    }

    /// <summary>
    /// Virtual so the unit-of-work interceptor can wrap it; the tenant switch below scopes the
    /// repository's data filter to the given tenant for the query.
    /// </summary>
    [UnitOfWork]
    public virtual async Task<bool> IsExistingSubscriptionAsync(Guid? tenantId, Guid resourceId, Guid userId)
    {
        using (_currentTenant.Change(tenantId))
        {
            // True when the user has one or more subscriptions to the resource in that tenant;
            // duplicates still count as existing.
            var subscriptionCount = await _subscriptionRepository.GetCountAsync(resourceId: resourceId, appUserId: userId);

            if (subscriptionCount > 0)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Guard used before granting a trial: it returns quietly unless a trial is requested for a
    /// resource that is marked free, and in that one case it throws a localized error.
    /// </summary>
    public async Task CheckResourceAsync(Guid? resourceId, bool isInTrialPeriod)
    {
        if (resourceId is null || !isInTrialPeriod)
        {
            return;
        }

        // GetAsync throws if the resource id is unknown, so an invalid id fails here instead of
        // passing the check.
        var resource = await _resourceRepository.GetAsync(resourceId.Value);
        if (!resource.IsFree)
        {
            return;
        }

        // The current culture is switched to the default-language setting so the localized message
        // is produced in that language rather than the caller's.
        var defaultLanguage = await _settingProvider.GetOrNullAsync(LocalizationSettingNames.DefaultLanguage);
        if (defaultLanguage == null)
        {
            defaultLanguage = "zh-Hans;zh-Hans";
        }

        // The setting value must hold a culture and a UI culture separated by ";"; a value without
        // a semicolon makes index 1 out of range and throws before the intended error.
        var cultureString = defaultLanguage.Split(";")[0];
        var uiCultureString = defaultLanguage.Split(";")[1];
        CultureHelper.Use(cultureString, uiCultureString);

        throw new UserFriendlyException(_localizer["FreeResourcesCannotHaveTrialVersions"]);
    }

    /// <summary>
    /// Price difference for upgrading for the remaining days: whole years beyond 365 days are
    /// priced at annual rates and the rest at daily rates derived from monthly prices. Example: 400
    /// days with monthly prices 30 and 60 and annual prices 300 and 600 gives 1 year plus 35 days,
    /// so (600-300)*1 + (2-1)*35 = 335. A cheaper target yields a negative value.
    /// </summary>
    public Task<decimal> GetUpgradePriceAsync(Resource currentResource, Resource targetResource, int remainingDaysCount)
    {
        decimal totalDifference;
        // Strictly greater: exactly 365 days stays on the monthly path and is priced as 365 daily
        // units, not one annual price.
        if (remainingDaysCount > 365)
        {
            int fullYears = remainingDaysCount / 365;
            remainingDaysCount %= 365;
            var calculatedMonthlyPrice = GetMonthlyCalculatedPrice(currentResource, targetResource, remainingDaysCount);
            var calculatedAnnualPrice = GetAnnualCalculatedPrice(currentResource, targetResource, fullYears);
            totalDifference = calculatedMonthlyPrice + calculatedAnnualPrice;
        }
        else
        {
            totalDifference = GetMonthlyCalculatedPrice(currentResource, targetResource, remainingDaysCount);
        }

        return Task.FromResult(totalDifference);
    }

    /// <summary>
    /// Applies a payment, grant or exchange to an existing subscription inside the given tenant: it
    /// sets the begin and end dates, counts, resource and state, logs a change row, saves with
    /// immediate flush, then publishes SubscriptionUpdatedEto.
    /// </summary>
    public async Task<Subscription> UpdateSubscriptionAsync(
        Guid? tenantId,
        Guid subscriptionId,
        bool isActive,
        bool? isInTrialPeriod,
        PaymentPeriodType? paymentPeriodType,
        Guid resourceId,
        ResourcePaymentType resourcePaymentType,
        DateTime? beginDateUtc,
        DateTime? endDateUtc,
        Guid? creatorUserId,
        double days,
        int count)
    {
        // The tenant scope lasts until the method returns, so the lookups, the change row, the
        // save and the event all run in that tenant.
        using var _ = CurrentTenant.Change(tenantId);
        var subscription = await _subscriptionRepository.GetAsync(subscriptionId);
        subscription.IsActive = isActive;

        // 确定订阅开始时间
        if (beginDateUtc != null)
        {
            // An explicit begin date is stored only for Grant and Buy; for other payment types it
            // is not stored but is still carried into the published event.
            if (resourcePaymentType == ResourcePaymentType.Grant ||
                resourcePaymentType == ResourcePaymentType.Buy)
            {
                // 外部传参的开始时间优先
                subscription.SubscriptionBeginDateUtc = beginDateUtc;
            }
        }
        else
        {
            // 计算默认的开始时间
            beginDateUtc = subscription.SubscriptionEndDateUtc?.AddSeconds(1)
                ?? Clock.Now.Date.ToUniversalTime();

            // 如果是无限时间的资源，则清空开始时间
            if (subscription.SubscriptionType == SubscriptionType.Extent)
            {
                // Extent subscriptions carry no begin date, so the event is published with a null
                // begin date for them.
                beginDateUtc = null;
            }

            // A cycle renewal whose new end is earlier than the current end moves the computed
            // begin back one second, which puts it exactly on the old end date (old end E gives E
            // + 1s, then E).
            if (paymentPeriodType == PaymentPeriodType.Cycle &&
                endDateUtc != null &&
                endDateUtc < subscription.SubscriptionEndDateUtc &&
                beginDateUtc != null)
            {
                beginDateUtc = beginDateUtc.Value.AddSeconds(-1);
            }
        }

        // 更新试用期标志
        if (isInTrialPeriod != null)
        {
            // A null flag leaves the trial state as it was.
            subscription.IsInTrialPeriod = isInTrialPeriod.Value;
        }
        // The resource is always replaced, which is how exchanges move the subscription onto
        // another resource.
        subscription.ResourceId = resourceId;

        // 更新截止日期相关信息
        if (paymentPeriodType != null)
        {
            if (paymentPeriodType == PaymentPeriodType.Cycle)
            {
                // Cycle periods take the caller's end date directly, even when it is null.
                subscription.SubscriptionEndDateUtc = endDateUtc;
                // Lifted nullable addition: when Count or RemainingCount is null the result stays
                // null instead of starting from the added count.
                subscription.Count = subscription.Count + count;
                subscription.RemainingCount = subscription.RemainingCount + count;
            }
            else
            {
                var chargingModeSetting = tenantId != null 
                    ? await _settingManager
                    .GetOrNullForTenantAsync(ECSettings.Subscription.SubscriptionChargingMode, tenantId.Value, true)
                    : await _settingProvider
                    .GetOrNullAsync(ECSettings.Subscription.SubscriptionChargingMode);

                int? chargeMode = chargingModeSetting != null ? chargingModeSetting.To<int>() : null;

                // Non-cycle periods delegate the date and count changes to the entity, which gets
                // the payment type, the days and the count.
                subscription.UpdateSubscriptionByPayment(resourcePaymentType, days, count);
            }
        }

        // Buy and Grant log a Renewal reason and Exchange logs an Upgrade reason; all three set
        // the state to Renewal, while any other payment type leaves the state unchanged and logs
        // nothing.
        switch (resourcePaymentType)
        {
            case Payments.ResourcePaymentType.Buy:
            case Payments.ResourcePaymentType.Grant:
                // The change row is inserted and flushed before the subscription itself is saved.
                await CreateSubscriptionChangeAsync(subscription.TenantId, subscription.Id, SubscriptionStatus.Renewal, SubscriptionChangeReason.Renewal, creatorUserId, string.Empty);
                subscription.State = SubscriptionStatus.Renewal;
                break;
            case Payments.ResourcePaymentType.Exchange:
                await CreateSubscriptionChangeAsync(subscription.TenantId, subscription.Id, SubscriptionStatus.Renewal, SubscriptionChangeReason.Upgrade, creatorUserId, string.Empty);
                subscription.State = SubscriptionStatus.Renewal;
                break;
            default:
                break;
        }

        // autoSave true flushes the change now, so the subscription is written before the event
        // below is published.
        await _subscriptionRepository.UpdateAsync(subscription, true);

        // GetAsync throws if the resource id is unknown, which happens after the subscription has
        // already been saved.
        var targetResource = await _resourceRepository.GetAsync(resourceId);

        // The event carries the computed begin date and the end date that was passed in, not the
        // end date stored on the subscription, which can differ on the non-cycle path.
        await _distributedEventBus.PublishAsync(new SubscriptionUpdatedEto
        {
            TenantId = tenantId,
            UserId = subscription.AppUserId,
            ResourceName = targetResource?.DisplayName,
            SubscriptionId = subscription.Id,
            ResourceBeginDateUtc = beginDateUtc,
            ResourceEndDateUtc = endDateUtc
        });

        return subscription;
    }

    /// <summary>
    /// Ends an expired subscription: either switches it to the resource's follow-on expiring
    /// resource and keeps it active, or deactivates it; the result tells the caller which path ran.
    /// </summary>
    public async Task<EndSubscriptionResult> EndSubscriptionAsync(Subscription subscription, Resource resource, DateTime nowUtc)
    {
        if (subscription.ResourceId == Guid.Empty || subscription.HasUnlimitedTimeSubscription())
        {
            throw new Exception($"Can not end Subscription {subscription.DisplayName} subscription for {resource.DisplayName} Subscription has unlimited time subscription!");                        
        }

        // Requires an end date; a null SubscriptionEndDateUtc throws InvalidOperationException at
        // this point.
        var subscriptionDeadlineUtc = subscription.SubscriptionEndDateUtc!.Value;
        if (!subscription.IsInTrialPeriod)
        {
            // Paid subscriptions get the resource's waiting days as grace after expiry, and a null
            // value counts as zero days; trials end exactly at their end date. Example: an end
            // date with 3 waiting days gives a deadline 3 days later.
            subscriptionDeadlineUtc = subscription.SubscriptionEndDateUtc!.Value.AddDays(resource.WaitingDayAfterExpire.GetValueOrDefault());
        }
        // The deadline must lie strictly before nowUtc; a deadline equal to now still counts as
        // not expired.
        if (subscriptionDeadlineUtc >= nowUtc)
        {
            throw new Exception($"Can not end UserSubscription {subscription.DisplayName} subscription for {resource.DisplayName} since subscription has not expired yet!");
        }

        if (!subscription.IsInTrialPeriod)
        {
            if (resource.ExpiringResourceId.HasValue)
            {
                // Moves the subscription to the follow-on resource and clears its end date while
                // leaving IsActive and State as they are, then returns early.
                subscription.ResourceId = resource.ExpiringResourceId.Value;
                subscription.SubscriptionEndDateUtc = null;
                await _subscriptionRepository.UpdateAsync(subscription);
                return EndSubscriptionResult.ReCreateOrUpdateSubscription;
            }
        }

        subscription.IsActive = false;
        subscription.IsInTrialPeriod = false;

        // Relies on the enum's numeric order: only states below Cancellation become Expired, so
        // cancellation-or-later states are kept.
        if (subscription.State < SubscriptionStatus.Cancellation)
        {
            subscription.State = SubscriptionStatus.Expired;
        }

        // Saved without autoSave, so the write happens when the unit of work completes.
        await _subscriptionRepository.UpdateAsync(subscription);
        return EndSubscriptionResult.EndOnly;
    }

    /// <summary>
    /// Lists the mandatory resource types that the user has no subscription for, within the given
    /// tenant.
    /// </summary>
    [UnitOfWork]
    public async Task<List<ResourceType>> GetUserNotSubscribedResourceTypesAsync(Guid? tenantId, Guid userId)
    {
        using (_currentTenant.Change(tenantId))
        {
            var userNotSubscribedResourceTypes = new List<ResourceType>();  //用户当前未订阅的

            var mustBeSubscribedResourceTypes = await _resourceTypeRepository.GetListAsync(rt => rt.IsMustBeSubscribed == true); //必须订阅的资源类别

                // Loads every subscription the user has in the tenant into memory, and each
                // mandatory type is then matched against this list.
                var userSubscriptions = await AsyncExecuter.ToListAsync((await _subscriptionRepository.GetQueryableAsync())
                    .Where(s => s.AppUserId == userId));

                if (userSubscriptions.Count > 0)
                {
                    foreach (var item in mustBeSubscribedResourceTypes)
                    {
                        // A subscription with a null ResourceTypeId matches no type, so such a
                        // subscription never satisfies a mandatory type.
                        var userSubscribeCount = userSubscriptions.Where(us => us.ResourceTypeId == item.Id).Count();
                        if (userSubscribeCount < 1)
                        {
                            userNotSubscribedResourceTypes.Add(item);   //添加到未订阅的资源类型中
                        }
                    }
                }                
                else
                {
                    // With no subscriptions at all, every mandatory type is missing, so the
                    // repository's list is returned as is.
                    userNotSubscribedResourceTypes = mustBeSubscribedResourceTypes;
                }
            

            return userNotSubscribedResourceTypes;
        }

    }

    /// <summary>
    /// Converts each monthly price to a daily rate by dividing by 30 and scales it by the day
    /// count; a missing monthly price counts as zero. Example: monthly prices 90 and 150 over 10
    /// days give 50 - 30 = 20.
    /// </summary>
    private static decimal GetMonthlyCalculatedPrice(Resource currentResource, Resource upgradeResource, int remainingDaysCount)
    {
        decimal currentPrice = 0;
        decimal upPrice = 0;

        if (currentResource.MonthlyPrice != null)
        {
            currentPrice = (currentResource.MonthlyPrice.Value / 30) * remainingDaysCount;
        }

        if (upgradeResource.MonthlyPrice != null)
        {
            upPrice = (upgradeResource.MonthlyPrice.Value / 30) * remainingDaysCount;
        }

        return upPrice - currentPrice;
    }

    /// <summary>
    /// Whole-year difference at annual rates; a missing annual price counts as zero, so a target
    /// with no annual price makes the year portion negative.
    /// </summary>
    private static decimal GetAnnualCalculatedPrice(Resource currentResource, Resource upgradeResource, int remainingYearsCount)
    {
        decimal currentPrice = currentResource.AnnualPrice.GetValueOrDefault() * remainingYearsCount;
        decimal upPrice = upgradeResource.AnnualPrice.GetValueOrDefault() * remainingYearsCount;

        return upPrice - currentPrice;
    }

    /// <summary>
    /// Writes one history row for a subscription state change in the given tenant and logs it;
    /// virtual so the unit-of-work interceptor can wrap it.
    /// </summary>
    [UnitOfWork]
    public virtual async Task CreateSubscriptionChangeAsync(Guid? tenantId ,Guid subscriptionId, SubscriptionStatus state, SubscriptionChangeReason changeReason, Guid? creatorUserId,string remark)
    {
        using (_currentTenant.Change(tenantId))
        {
            // ChangedTime takes the Clock's current time, whose kind follows the configured clock,
            // and no id is assigned here.
            var subscriptionChange = new SubscriptionChange
            {
                TenantId = tenantId,
                SubscriptionId = subscriptionId,
                State = state,
                ChangeReason = changeReason,
                ChangedTime = Clock.Now,
                Remark = remark
            };

            // autoSave true writes the row at once instead of waiting for the unit of work to
            // complete.
            await _subscriptionChangeRepository.InsertAsync(subscriptionChange, true);

            Logger.LogInformation($"Subscription with Id {subscriptionId} generated a change with reason {subscriptionChange.ChangeReason}");
        }
    }
}
