/*
 * Exercises the payment domain service: create and update with currency and concurrency checks,
 * monthly serial-number generation, paid totals, valid-day and refund figures for a subscription,
 * and the minimum wait between a user's payment orders. Tests pin the shared Clock before each
 * insert, because serial numbers, order placement and interval checks all read the current time.
 * They then assert on what the manager or the payment repository returns. The last test layers
 * tenant and global values of one setting to show which value each tenant reads.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Xunit;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

public class SubscriptionPaymentManagerTests : ECTestBase
{
    /// <summary>
    /// The setting name for the minimum number of seconds between a user's payment orders, written
    /// directly through the setting manager.
    /// </summary>
    private const string MinimumPaymentPlacementInterval = "EC.Subscription.MinimumPaymentPlacementInterval";

    [Fact]
    public async Task Create_and_update_a_payment_refusing_a_blank_currency_and_a_stale_stamp()
    {
        var manager = Get<ISubscriptionPaymentManager>();
        var subscriptionId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        var payment = await CreatePaymentAsync(subscriptionId, userId, 100m, SubscriptionPaymentStatus.PendingPayment, "2024050000001");

        // Updating with the creation stamp succeeds, and the stored row takes the new description,
        // actual amount and paid state.
        var updated = await manager.UpdateAsync(payment.Id, subscriptionId, null, userId, "2024050000001", "changed",
            SubscriptionPaymentGatewayType.WeChatPay, SubscriptionPaymentStatus.PAID, PaymentPeriodType.Yearly, 120m, "T1", null,
            false, null, "CNY", 0m, 120m, 0m, null, "staff", ResourcePaymentType.Buy, true, null, concurrencyStamp: payment.ConcurrencyStamp);
        var stored = await Get<ISubscriptionPaymentRepository>().GetAsync(payment.Id);
        Assert.Equal("changed", stored.Description);
        Assert.Equal(120m, stored.ActualAmount);
        Assert.Equal(SubscriptionPaymentStatus.Paid, stored.PaymentState);

        // Reusing the stamp already consumed by the first update fails with EF Core's concurrency
        // exception.
        await Assert.ThrowsAsync<DbUpdateConcurrencyException>(() => manager.UpdateAsync(payment.Id, subscriptionId, null, userId,
            null, "stale", SubscriptionPaymentGatewayType.AliPay, SubscriptionPaymentStatus.PAID, PaymentPeriodType.Yearly, 1m, null,
            null, false, null, "CNY", 0m, 1m, 0m, null, null, ResourcePaymentType.Buy, false, null, concurrencyStamp: payment.ConcurrencyStamp));
        // A currency made only of whitespace is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => manager.CreateAsync(subscriptionId, null, userId, null, "order",
            SubscriptionPaymentGatewayType.AliPay, SubscriptionPaymentStatus.PendingPayment, PaymentPeriodType.Monthly, 1m, null, null,
            false, null, " ", 0m, 1m, 0m, null, null, ResourcePaymentType.Buy, false, null));
    }

    [Fact]
    public async Task Serial_numbers_count_up_within_the_month_and_step_over_existing_ones()
    {
        var manager = Get<ISubscriptionPaymentManager>();
        var subscriptionId = Guid.NewGuid();
        Clock.FixedNow = new DateTime(2024, 5, 20, 10, 0, 0);
        // With no payments yet, May 2024 yields sequence 1 under the 202405 prefix.
        Assert.Equal("2024050000001", await manager.GetNewSerialNumberAsync(null));

        Clock.FixedNow = new DateTime(2024, 4, 30, 10, 0, 0);
        // An April number does not carry into May; numbering starts again at 1 for the new month.
        await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 1m, number: "2024040000041");
        Clock.FixedNow = new DateTime(2024, 5, 20, 10, 0, 0);
        Assert.Equal("2024050000001", await manager.GetNewSerialNumberAsync(null));

        // 43 is created at 10:00 and 41 at 11:00, and the next number is 42. It follows the most
        // recently created number of the month, not the highest one.
        await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 1m, number: "2024050000043");
        Clock.FixedNow = new DateTime(2024, 5, 20, 11, 0, 0);
        await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 1m, number: "2024050000041");
        Assert.Equal("2024050000042", await manager.GetNewSerialNumberAsync(null));

        Clock.FixedNow = new DateTime(2024, 5, 20, 12, 0, 0);
        // Once 42 exists, the next candidate 43 is already taken, so generation steps over it to
        // 44.
        await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 1m, number: "2024050000042");
        Assert.Equal("2024050000044", await manager.GetNewSerialNumberAsync(null));

        // The lookup is per tenant: the same number under another tenant id is not found.
        Assert.True(await manager.IsExistingSerialNumberAsync(null, "2024050000042"));
        Assert.False(await manager.IsExistingSerialNumberAsync(null, "2024050000044"));
        Assert.False(await manager.IsExistingSerialNumberAsync(Guid.NewGuid(), "2024050000042"));
        // filterText matches partially, so all three May numbers count. The number filter needs an
        // exact value and finds none.
        Assert.Equal(3, await Get<ISubscriptionPaymentRepository>().GetCountAsync(filterText: "202405"));
        Assert.Equal(0, await Get<ISubscriptionPaymentRepository>().GetCountAsync(number: "202405"));
    }

    [Fact]
    public async Task Totals_count_paid_payments_and_the_cumulative_one_only_dated_refunds()
    {
        var manager = Get<ISubscriptionPaymentManager>();
        var subscriptionId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        var day = new DateTime(2024, 5, 1);
        // For the total, 300 − 50 − 20 = 230. The pending 1000 and the 1000 on another
        // subscription are left out.
        await CreatePaymentAsync(subscriptionId, userId, 300m);
        await CreatePaymentAsync(subscriptionId, userId, -50m, negativeResourceBeginDateUtc: day, negativeResourceEndDateUtc: day);
        await CreatePaymentAsync(subscriptionId, userId, -20m);
        await CreatePaymentAsync(subscriptionId, userId, 1000m, SubscriptionPaymentStatus.PendingPayment);
        await CreatePaymentAsync(Guid.NewGuid(), userId, 1000m);

        // The cumulative figure counts only the refund that carries negative resource dates, so
        // 300 − 50 = 250. An unknown subscription totals 0.
        Assert.Equal(230m, await manager.GetSubscriptionTotalPaymentAmountAsync(null, subscriptionId));
        Assert.Equal(250m, await manager.GetSubscriptionCumulativePaymentAmountAsync(null, subscriptionId));
        Assert.Equal(0m, await manager.GetSubscriptionTotalPaymentAmountAsync(null, Guid.NewGuid()));
    }

    [Fact]
    public async Task Valid_days_average_daily_price_and_refundable_figures_with_and_without_a_window()
    {
        var manager = Get<ISubscriptionPaymentManager>();
        var resource = await CreateResourceAsync("Piano", dailyPrice: 5m);
        var begin = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
        // The subscription runs 29.5 days, the payment covers day 0 to day 29, and the resource's
        // own daily price is 5.
        var subscription = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), begin, begin.AddDays(29.5));
        await CreatePaymentAsync(subscription.Id, subscription.AppUserId, 300m, resourceBeginDateUtc: begin,
            resourceEndDateUtc: begin.AddDays(29), refundable: true);
        // One refundable ASSIGNED item worth 10 on day 11, which falls inside the later window.
        await Get<SubscriptionItemManager>().CreateAsync(subscription.Id, null, resource.Id, null, null, Guid.NewGuid(),
            SubscriptionItemStatus.Published, SubscriptionConsumingMode.ASSIGNED, 0, false, false, false, false, false, true,
            default, startTime: begin.AddDays(11), belongDate: begin.AddDays(11), amount: 10m);

        // Without a window the whole paid period counts: 30 valid days, so the daily price is 300
        // / 30 = 10, regardless of the resource's stored 5.
        var whole = await manager.GetSubscriptionCurrentCumulativePaymentAmountAsync(null, subscription.Id, null, null);
        Assert.Equal(300m, whole.Amount);
        Assert.Equal(30, whole.SpanDays);
        Assert.Equal(30, whole.ValidDays);
        Assert.Equal(30, whole.TotalValidDays);
        Assert.Equal(30, whole.CumulativeValidDays);
        Assert.Equal(10.0000m, whole.ResourceDailyPrice);

        // For the window from day 10 to day 19, SpanDays is the plain difference 9, while
        // ValidDays counts both ends as 10, giving 10 × 10 = 100. The day-11 item adds 10 over 1
        // day.
        var window = await manager.GetSubscriptionCurrentCumulativePaymentAmountAsync(null, subscription.Id, begin.AddDays(10), begin.AddDays(19));
        Assert.Equal(100m, window.Amount);
        Assert.Equal(9, window.SpanDays);
        Assert.Equal(10, window.ValidDays);
        Assert.Equal(10, window.RefundableDays);
        Assert.Equal(10m, window.AmountBySubscriptionItems);
        Assert.Equal(1, window.ValidDaysBySubscriptionItems);
        Assert.Equal(1, window.RefundableDaysBySubscriptionItems);
        Assert.Equal(10m, window.RefundableAmountBySubscriptionItems);

        // Computing these figures leaves the resource's stored daily price unchanged.
        Assert.Equal(5m, (await Get<IResourceRepository>().GetAsync(resource.Id)).DailyPrice);
    }

    [Fact]
    public async Task Every_session_of_a_resource_subscription_counts_in_the_window_and_with_one_bound()
    {
        var manager = Get<ISubscriptionPaymentManager>();
        var resource = await CreateResourceAsync("Violin", dailyPrice: 13m);
        var begin = new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc);
        // A RESOURCE_SUBSCRIPTION with no end date and no payment, so the item figures come from
        // its sessions alone.
        var subscription = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), begin,
            subscriptionType: SubscriptionType.RESOURCE_SUBSCRIPTION);
        // Two ASSIGNED sessions of 13 on days 2 and 3, only the first refundable, plus a
        // refundable VERIFIED session of 40 on day 4.
        foreach (var (mode, day, amount, refundable) in new[] { (SubscriptionConsumingMode.ASSIGNED, 2, 13m, true),
            (SubscriptionConsumingMode.ASSIGNED, 3, 13m, false), (SubscriptionConsumingMode.VERIFIED, 4, 40m, true) })
        {
            await Get<SubscriptionItemManager>().CreateAsync(subscription.Id, null, resource.Id, null, null, Guid.NewGuid(),
                SubscriptionItemStatus.Published, mode, 0, false, false, false, false, false, refundable, default,
                startTime: begin.AddDays(day), belongDate: begin.AddDays(day), amount: amount);
        }

        // Within the window the ASSIGNED sessions give 26 over 2 days with 1 refundable day. The
        // refundable amount, 53, is the refundable 13 plus the verified 40.
        var window = await manager.GetSubscriptionCurrentCumulativePaymentAmountAsync(null, subscription.Id, begin, begin.AddDays(9));
        Assert.Equal(26m, window.AmountBySubscriptionItems);
        Assert.Equal(2, window.ValidDaysBySubscriptionItems);
        Assert.Equal(1, window.RefundableDaysBySubscriptionItems);
        Assert.Equal(53m, window.RefundableAmountBySubscriptionItems);

        // With only a begin bound, the refundable amount falls to the verified 40.
        var oneBound = await manager.GetSubscriptionCurrentCumulativePaymentAmountAsync(null, subscription.Id, begin, null);
        Assert.Equal(40m, oneBound.RefundableAmountBySubscriptionItems);
    }

    [Fact]
    public async Task A_user_waits_the_minimum_interval_between_payment_orders()
    {
        var manager = Get<ISubscriptionPaymentManager>();
        var settings = Get<ISettingManager>();
        var tenantId = Guid.NewGuid();
        var otherTenantId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        // Every order below is placed at this instant, and the later checks move the clock
        // relative to it.
        var placed = new DateTime(2024, 5, 1, 10, 0, 0);
        Clock.FixedNow = placed;
        // A user with no orders is allowed to place one.
        Assert.True(await manager.IsMinimumPaymentPlacementIntervalValidAsync(null, userId));
        // A cancelled order in the host, followed by one order in each of two tenants, all for the
        // same user.
        await CreatePaymentAsync(Guid.NewGuid(), userId, 1m, SubscriptionPaymentStatus.Cancelled);
        using (Get<ICurrentTenant>().Change(tenantId))
        {
            await CreatePaymentAsync(Guid.NewGuid(), userId, 1m);
        }

        using (Get<ICurrentTenant>().Change(otherTenantId))
        {
            await CreatePaymentAsync(Guid.NewGuid(), userId, 1m);
        }

        // The host reads the default of 10 seconds; exactly 10 seconds is still too soon.
        Clock.FixedNow = placed.AddSeconds(10);
        Assert.False(await manager.IsMinimumPaymentPlacementIntervalValidAsync(null, userId));
        // Another user is not held back by this user's orders.
        Assert.True(await manager.IsMinimumPaymentPlacementIntervalValidAsync(null, Guid.NewGuid()));
        Clock.FixedNow = placed.AddSeconds(11);
        Assert.True(await manager.IsMinimumPaymentPlacementIntervalValidAsync(null, userId));

        // A tenant reads its own value, else through the fallback the global value, else the default.
        await settings.SetForTenantAsync(tenantId, MinimumPaymentPlacementInterval, "60");
        // With the tenant's value of 60, 11 seconds is too soon for tenantId. otherTenantId has no
        // value of its own, still uses 10, and passes.
        Assert.False(await manager.IsMinimumPaymentPlacementIntervalValidAsync(tenantId, userId));
        Assert.True(await manager.IsMinimumPaymentPlacementIntervalValidAsync(otherTenantId, userId));
        await settings.SetGlobalAsync(MinimumPaymentPlacementInterval, "30");
        // A global 30 now reaches both otherTenantId and the host, so 11 seconds is too soon for
        // each.
        Assert.False(await manager.IsMinimumPaymentPlacementIntervalValidAsync(otherTenantId, userId));
        Assert.False(await manager.IsMinimumPaymentPlacementIntervalValidAsync(null, userId));

        // 0 means no limit.
        await settings.SetForTenantAsync(tenantId, MinimumPaymentPlacementInterval, "0");
        // The tenant's own 0 overrides the global 30 for tenantId.
        Assert.True(await manager.IsMinimumPaymentPlacementIntervalValidAsync(tenantId, userId));
    }
}
