/*
 * Exercises the subscription domain service against a test database. It covers updates guarded by
 * a concurrency stamp, tenant-scoped existence checks, the flagged resource types a user lacks,
 * trial refusal for free resources and upgrade pricing. It also covers how each payment type
 * rewrites dates, counts, state and resource, the outcome of ending a term, and the change log.
 * Each test builds its own resources and subscriptions through the base-class helpers, calls the
 * manager, then reads rows back through the repositories so the assertions see what was persisted.
 * Several tests pin the clock before writing change records, because the latest change is chosen
 * by its recorded time and not by insertion order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.Localization;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Xunit;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

/// <summary>
/// Get, Clock and the Create/Insert helpers used below are inherited from ECTestBase.
/// </summary>
public class SubscriptionManagerTests : ECTestBase
{
    /// <summary>
    /// A fixed UTC start shared by the tests, so end dates such as Begin.AddDays(60) can be
    /// compared exactly with what is stored.
    /// </summary>
    private static readonly DateTime Begin = new(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task Create_and_update_a_subscription_refusing_a_stale_stamp()
    {
        var resource = await CreateResourceAsync("Piano", monthlyPrice: 30m);
        var subscription = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), Begin, Begin.AddDays(30), 8, 8);
        var manager = Get<SubscriptionManager>();

        // The update carries the stamp read at creation. On success the stored row takes a new
        // stamp, which is why the same stamp is stale on the next call.
        var updated = await manager.UpdateAsync(subscription.Id, resource.Id, null, subscription.AppUserId, "renamed", "Renamed",
            false, default, SubscriptionStatus.Renewal, true, "note", SubscriptionPaymentStatus.PAID, false, null, 1m, 0m, 1m, 0m,
            "CNY", SubscriptionType.DurationBased, Begin, Begin.AddDays(60), remainingCount: 4, concurrencyStamp: subscription.ConcurrencyStamp);
        var stored = await Get<ISubscriptionRepository>().GetAsync(subscription.Id);
        Assert.Equal("Renamed", stored.DisplayName);
        Assert.Equal(Begin.AddDays(60), stored.SubscriptionEndDateUtc);
        Assert.Equal(4, stored.RemainingCount);
        Assert.NotEqual(subscription.ConcurrencyStamp, stored.ConcurrencyStamp);

        // Reusing the original stamp must fail with EF Core's concurrency exception, and the
        // earlier rename must survive untouched.
        await Assert.ThrowsAsync<DbUpdateConcurrencyException>(() => manager.UpdateAsync(subscription.Id, resource.Id, null,
            subscription.AppUserId, "stale", "Stale", false, default, SubscriptionStatus.Renewal, true, null,
            SubscriptionPaymentStatus.PAID, false, null, 1m, 0m, 1m, 0m, "CNY", SubscriptionType.DurationBased,
            concurrencyStamp: subscription.ConcurrencyStamp));
        Assert.Equal("Renamed", (await Get<ISubscriptionRepository>().GetAsync(subscription.Id)).DisplayName);
    }

    [Fact]
    public async Task Whether_the_user_holds_a_subscription_is_answered_within_the_given_tenant()
    {
        var tenantId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        var manager = Get<ISubscriptionManager>();
        Resource resource;
        // The resource and subscription are created inside this tenant scope, so they belong to
        // tenantId. The manager is then asked from outside the scope with an explicit tenant id.
        using (Get<ICurrentTenant>().Change(tenantId))
        {
            resource = await CreateResourceAsync("Piano");
            await CreateSubscriptionAsync(resource.Id, userId);
        }

        Assert.True(await manager.IsExistingSubscriptionAsync(tenantId, resource.Id, userId));
        // A null tenant means the host, where nothing was created, so the same resource and user
        // give false.
        Assert.False(await manager.IsExistingSubscriptionAsync(null, resource.Id, userId));
        Assert.False(await manager.IsExistingSubscriptionAsync(tenantId, resource.Id, Guid.NewGuid()));
    }

    [Fact]
    public async Task The_must_subscribe_resource_types_that_the_user_lacks()
    {
        // The two types created with true are the ones that can appear in the results. Books,
        // created without it, is never returned, not even for a user with no subscriptions.
        var lessons = await InsertResourceTypeAsync("Lessons", true);
        var meals = await InsertResourceTypeAsync("Meals", true);
        await InsertResourceTypeAsync("Books");
        var resource = await CreateResourceAsync("Piano", resourceTypeId: lessons.Id);
        var userId = Guid.NewGuid();
        await CreateSubscriptionAsync(resource.Id, userId, resourceTypeId: lessons.Id);
        var manager = Get<ISubscriptionManager>();

        // The user holds a Lessons subscription, so only Meals is missing. A fresh user lacks
        // both, and that list is sorted here because result order is not asserted.
        Assert.Equal(new[] { "Meals" }, (await manager.GetUserNotSubscribedResourceTypesAsync(null, userId)).Select(t => t.Name));
        Assert.Equal(new[] { "Lessons", "Meals" },
            (await manager.GetUserNotSubscribedResourceTypesAsync(null, Guid.NewGuid())).Select(t => t.Name).OrderBy(n => n));
    }

    [Fact]
    public async Task A_trial_of_a_free_resource_is_refused_with_the_localized_message()
    {
        var free = await CreateResourceAsync("Free");
        var priced = await CreateResourceAsync("Priced", monthlyPrice: 30m);
        var manager = Get<ISubscriptionManager>();

        // A trial on a resource without a price is refused with a localized message, read first in
        // the default culture.
        var exception = await Assert.ThrowsAsync<UserFriendlyException>(() => manager.CheckResourceAsync(free.Id, true));
        Assert.Equal("免费资源不能有试用版本。", exception.Message);
        // A priced resource with a trial, a free resource without one, and no resource at all each
        // pass without throwing.
        await manager.CheckResourceAsync(priced.Id, true);
        await manager.CheckResourceAsync(free.Id, false);
        await manager.CheckResourceAsync(null, true);

        // After the global default-language setting changes, the same refusal comes back with its
        // English text, so the message is resolved when it is thrown.
        await Get<ISettingManager>().SetGlobalAsync(LocalizationSettingNames.DefaultLanguage, "en;en");
        exception = await Assert.ThrowsAsync<UserFriendlyException>(() => manager.CheckResourceAsync(free.Id, true));
        Assert.Equal("Free resources cannot have trial versions.", exception.Message);
    }

    [Fact]
    public async Task Upgrade_price_splits_full_years_from_the_days_left()
    {
        var current = new Resource { MonthlyPrice = 30m, AnnualPrice = 300m };
        var target = new Resource { MonthlyPrice = 60m, AnnualPrice = 600m };
        var manager = Get<ISubscriptionManager>();

        // With monthly prices 30 and 60 and annual prices 300 and 600, 400 days cost 335 while
        // exactly 365 days cost 365. Swapping current and target for 10 days gives a negative
        // price of -10.
        Assert.Equal(335m, await manager.GetUpgradePriceAsync(current, target, 400));
        Assert.Equal(365m, await manager.GetUpgradePriceAsync(current, target, 365));
        Assert.Equal(-10m, await manager.GetUpgradePriceAsync(target, current, 10));
    }

    [Fact]
    public async Task A_cycle_payment_replaces_the_end_date_adds_the_count_records_a_renewal_and_announces_it()
    {
        var resource = await CreateResourceAsync("Piano");
        // The arguments 5 and 3 are count and remaining count. The Expired state lets the test see
        // the renewal set it back to Renewal.
        var subscription = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), Begin, Begin.AddDays(30), 5, 3,
            state: SubscriptionStatus.Expired);

        // A Cycle payment with an explicit end date and 4 added counts replaces the end with
        // Begin+90 instead of extending it. Count becomes 5+4 = 9 and remaining becomes 3+4 = 7.
        await Get<ISubscriptionManager>().UpdateSubscriptionAsync(null, subscription.Id, true, null, PaymentPeriodType.Cycle,
            resource.Id, ResourcePaymentType.Buy, null, Begin.AddDays(90), null, 0, 4);

        var stored = await Get<ISubscriptionRepository>().GetAsync(subscription.Id);
        Assert.Equal(Begin.AddDays(90), stored.SubscriptionEndDateUtc);
        Assert.Equal(9, stored.Count);
        Assert.Equal(7, stored.RemainingCount);
        Assert.Equal(SubscriptionStatus.Renewal, stored.State);
        var change = await Get<ISubscriptionChangeManager>().GetLatestSubscriptionChangeAsync(null, subscription.Id);
        Assert.Equal(SubscriptionChangeReason.Renewal, change.ChangeReason);
        // Exactly one SubscriptionUpdatedEto is published. Its resource window starts one second
        // after the old end (Begin+30 plus 1 s) and runs to the new end.
        var announced = Assert.IsType<SubscriptionUpdatedEto>(Assert.Single(Get<EventRecorder>().Events));
        Assert.Equal(subscription.Id, announced.SubscriptionId);
        Assert.Equal("Piano", announced.ResourceName);
        Assert.Equal(Begin.AddDays(30).AddSeconds(1), announced.ResourceBeginDateUtc);
        Assert.Equal(Begin.AddDays(90), announced.ResourceEndDateUtc);
    }

    [Fact]
    public async Task A_duration_renewal_extends_the_end_date_and_needs_one()
    {
        var resource = await CreateResourceAsync("Piano");
        var dated = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), Begin, Begin.AddDays(30), 5, 5);
        var open = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), Begin, null, 5, 5);
        var manager = Get<ISubscriptionManager>();

        // DurationRenew with 10 days and 2 counts moves the end from Begin+30 to Begin+40 and
        // raises remaining from 5 to 7.
        await manager.UpdateSubscriptionAsync(null, dated.Id, true, false, PaymentPeriodType.Monthly, resource.Id,
            ResourcePaymentType.DurationRenew, null, null, null, 10, 2);
        var stored = await Get<ISubscriptionRepository>().GetAsync(dated.Id);
        Assert.Equal(Begin.AddDays(40), stored.SubscriptionEndDateUtc);
        Assert.Equal(7, stored.RemainingCount);

        // The same renewal on a subscription with no end date has nothing to extend and throws
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.UpdateSubscriptionAsync(null, open.Id, true, false,
            PaymentPeriodType.Monthly, resource.Id, ResourcePaymentType.DurationRenew, null, null, null, 10, 2));
    }

    [Fact]
    public async Task A_count_renewal_without_days_adds_the_count_and_keeps_an_open_end()
    {
        var resource = await CreateResourceAsync("Piano");
        var open = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), Begin, null, 5, 5);

        // CountRenew with 0 days only adds 2 to the remaining count (5 to 7). The null end date
        // stays null, and the subscription is not treated as ended.
        await Get<ISubscriptionManager>().UpdateSubscriptionAsync(null, open.Id, true, false, PaymentPeriodType.Monthly,
            resource.Id, ResourcePaymentType.CountRenew, null, null, null, 0, 2);
        var stored = await Get<ISubscriptionRepository>().GetAsync(open.Id);
        Assert.Null(stored.SubscriptionEndDateUtc);
        Assert.False(stored.IsSubscriptionEnded());
        Assert.Equal(7, stored.RemainingCount);
    }

    [Fact]
    public async Task An_exchange_moves_to_the_target_resource_and_records_an_upgrade_and_a_grant_a_renewal()
    {
        var resource = await CreateResourceAsync("Piano");
        var target = await CreateResourceAsync("Violin");
        var subscription = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), Begin, Begin.AddDays(30));
        var manager = Get<ISubscriptionManager>();

        // Exchange moves the subscription onto the target resource and is logged as an Upgrade.
        await manager.UpdateSubscriptionAsync(null, subscription.Id, true, null, null, target.Id, ResourcePaymentType.Exchange,
            null, null, null, 0, 0);
        Assert.Equal(target.Id, (await Get<ISubscriptionRepository>().GetAsync(subscription.Id)).ResourceId);
        Assert.Equal(SubscriptionChangeReason.Upgrade,
            (await Get<ISubscriptionChangeManager>().GetLatestSubscriptionChangeAsync(null, subscription.Id)).ChangeReason);

        // Moving the clock a minute ahead makes the Grant's change record later than the
        // Exchange's, so it is the one read back as latest.
        Clock.FixedNow = DateTime.Now.AddMinutes(1);
        await manager.UpdateSubscriptionAsync(null, subscription.Id, true, null, null, target.Id, ResourcePaymentType.Grant,
            null, null, null, 0, 0);
        Assert.Equal(SubscriptionChangeReason.Renewal,
            (await Get<ISubscriptionChangeManager>().GetLatestSubscriptionChangeAsync(null, subscription.Id)).ChangeReason);
    }

    [Fact]
    public async Task An_expired_subscription_ends_or_moves_to_its_expiring_resource()
    {
        var successor = await CreateResourceAsync("Successor");
        // Both resources wait 3 days after expiry; only this one names a successor resource to
        // move to.
        var withSuccessor = await CreateResourceAsync("Piano", waitingDayAfterExpire: 3, expiringResourceId: successor.Id);
        var plain = await CreateResourceAsync("Violin", waitingDayAfterExpire: 3);
        var end = Begin.AddDays(30);
        var manager = Get<ISubscriptionManager>();

        var moving = await CreateSubscriptionAsync(withSuccessor.Id, Guid.NewGuid(), Begin, end);
        // With a 3-day wait, ending at exactly end+3 days throws. At end+4 the subscription moves
        // to the successor with an open end date, and the caller is told to recreate or update.
        await Assert.ThrowsAsync<Exception>(() => manager.EndSubscriptionAsync(moving, withSuccessor, end.AddDays(3)));
        Assert.Equal(EndSubscriptionResult.ReCreateOrUpdateSubscription, await manager.EndSubscriptionAsync(moving, withSuccessor, end.AddDays(4)));
        var moved = await Get<ISubscriptionRepository>().GetAsync(moving.Id);
        Assert.Equal(successor.Id, moved.ResourceId);
        Assert.Null(moved.SubscriptionEndDateUtc);

        // A trial subscription ends just one second past its end, without the waiting days. It
        // comes back inactive, no longer in trial, and Expired.
        var trial = await CreateSubscriptionAsync(withSuccessor.Id, Guid.NewGuid(), Begin, end, isInTrialPeriod: true);
        Assert.Equal(EndSubscriptionResult.EndOnly, await manager.EndSubscriptionAsync(trial, withSuccessor, end.AddSeconds(1)));
        var ended = await Get<ISubscriptionRepository>().GetAsync(trial.Id);
        Assert.False(ended.IsActive);
        Assert.False(ended.IsInTrialPeriod);
        Assert.Equal(SubscriptionStatus.Expired, ended.State);

        // A cancelled subscription on a resource with no successor just ends. Its Cancellation
        // state is kept and is not replaced by Expired.
        var cancelled = await CreateSubscriptionAsync(plain.Id, Guid.NewGuid(), Begin, end, state: SubscriptionStatus.Cancellation);
        Assert.Equal(EndSubscriptionResult.EndOnly, await manager.EndSubscriptionAsync(cancelled, plain, end.AddDays(4)));
        Assert.Equal(SubscriptionStatus.Cancellation, (await Get<ISubscriptionRepository>().GetAsync(cancelled.Id)).State);

        // The moved subscription now has no end date, so ending it throws even 100 days later.
        await Assert.ThrowsAsync<Exception>(() => manager.EndSubscriptionAsync(moved, successor, end.AddDays(100)));
    }

    [Fact]
    public async Task Subscription_changes_are_recorded_and_the_latest_is_read_back()
    {
        var subscriptionId = Guid.NewGuid();
        var manager = Get<ISubscriptionManager>();
        // Before any record exists, the latest change is null.
        Assert.Null(await Get<ISubscriptionChangeManager>().GetLatestSubscriptionChangeAsync(null, subscriptionId));

        // The day-2 record is written first and the day-1 record second, so the latest must be
        // picked by ChangedTime, not by insertion order.
        Clock.FixedNow = new DateTime(2024, 5, 2);
        await manager.CreateSubscriptionChangeAsync(null, subscriptionId, SubscriptionStatus.Closed, SubscriptionChangeReason.CloseDueToClassLeaving, null, "left");
        Clock.FixedNow = new DateTime(2024, 5, 1);
        await manager.CreateSubscriptionChangeAsync(null, subscriptionId, SubscriptionStatus.Renewal, SubscriptionChangeReason.Renewal, null, "bought");
        // A record for another subscription, which must not affect that subscription's latest
        // change or per-subscription count.
        await manager.CreateSubscriptionChangeAsync(null, Guid.NewGuid(), SubscriptionStatus.Expired, SubscriptionChangeReason.TimeReached, null, "other");

        var latest = await Get<ISubscriptionChangeManager>().GetLatestSubscriptionChangeAsync(null, subscriptionId);
        Assert.Equal("left", latest.Remark);
        Assert.Equal(new DateTime(2024, 5, 2), latest.ChangedTime);

        var repository = Get<ISubscriptionChangeRepository>();
        // The subscriptionId filter matches both of its records and filterText matches a partial
        // remark. A min and max on the same instant include it, so both bounds are inclusive.
        Assert.Equal(2, await repository.GetCountAsync(subscriptionId: subscriptionId));
        Assert.Equal(1, await repository.GetCountAsync(filterText: "bough"));
        Assert.Equal(1, await repository.GetCountAsync(changedTimeMin: new DateTime(2024, 5, 2), changedTimeMax: new DateTime(2024, 5, 2)));
        // Sorting takes a field-and-direction string and spans all three records across
        // subscriptions.
        Assert.Equal(new[] { "bought", "left", "other" },
            (await repository.GetListAsync(sorting: "Remark asc")).Select(c => c.Remark));
        // The navigation-property listing combines the subscription and state filters, leaving
        // only the Closed record.
        Assert.Equal(new[] { "left" }, (await repository.GetListWithNavigationPropertiesAsync(
            subscriptionId: subscriptionId, state: SubscriptionStatus.Closed)).Select(c => c.SubscriptionChange.Remark));
    }
}
