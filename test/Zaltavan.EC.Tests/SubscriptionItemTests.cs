/*
 * Tests subscription items, their status change log and their observers through the domain
 * managers and repositories. CreateItemAsync makes Approved items in VERIFIED mode with equal
 * original and current price. Given a start time, the item gets a one-hour slot. The tests cover
 * amounts on consumption, whether a payment has already produced items, the change log with its
 * remark length limit, and observers with commission filters and bulk delete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

public class SubscriptionItemTests : ECTestBase
{
    /// <summary>
    /// Shared start time for items, payments and changes. Item end times are derived as one hour
    /// later.
    /// </summary>
    private static readonly DateTime Start = new(2024, 5, 1, 9, 0, 0);

    /// <summary>
    /// Without a start time the end time is null too, because the derivation uses the
    /// null-conditional operator.
    /// </summary>
    private Task<SubscriptionItem> CreateItemAsync(Guid subscriptionId, Guid? subscriptionPaymentId = null, DateTime? startTime = null,
        string name = "Lesson", decimal? price = 50m) =>
        Get<SubscriptionItemManager>().CreateAsync(subscriptionId, subscriptionPaymentId, null, null, null, Guid.NewGuid(),
            SubscriptionItemStatus.Approved, SubscriptionConsumingMode.VERIFIED, 0, false, false, false, false, false, true, default,
            name: name, startTime: startTime, endTime: startTime?.AddHours(1), originalPrice: price, price: price);

    [Fact]
    public async Task Items_are_created_updated_consumed_listed_and_counted()
    {
        var resource = await CreateResourceAsync("Piano");
        var subscriptionId = (await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), remainingCount: 5)).Id;
        var manager = Get<SubscriptionItemManager>();
        var item = await CreateItemAsync(subscriptionId, startTime: Start);
        await CreateItemAsync(subscriptionId, name: "Rehearsal", price: 80m);

        // Switches the mode to ASSIGNED, renames the item, and sets original price 60 and price
        // 55. It passes the current concurrency stamp of the loaded item.
        item = await manager.UpdateAsync(item.Id, subscriptionId, null, null, null, null, item.ConsumerId, SubscriptionItemStatus.Approved,
            SubscriptionConsumingMode.ASSIGNED, 0, false, false, false, false, false, true, default, name: "Lesson 1",
            startTime: Start, originalPrice: 60m, price: 55m, concurrencyStamp: item.ConcurrencyStamp);
        Assert.Equal("Lesson 1", item.Name);

        // With the flag true, the consumed amount comes out as the item price, 55, and the
        // trailing 1 and 2 are not used. The item is no longer refundable. The second call, with
        // the flag false, takes the trailing 35 instead.
        var consumed = await manager.ConsumeAsync(item.Id, SubscriptionItemStatus.Approved, SubscriptionConsumingMode.ASSIGNED, true,
            "Room 1", "done", Start, Start.AddHours(1), Start.AddHours(1), 1m, 2m);
        Assert.Equal(60m, consumed.OriginalPrice);
        Assert.Equal(55m, consumed.Price);
        Assert.Equal(55m, consumed.ConsumedAmount);
        Assert.False(consumed.Refundable);
        consumed = await manager.ConsumeAsync(item.Id, SubscriptionItemStatus.Approved, SubscriptionConsumingMode.ASSIGNED, false,
            "Room 2", null, Start, null, null, 40m, 35m);
        Assert.Equal(35m, consumed.ConsumedAmount);

        var repository = Get<ISubscriptionItemRepository>();
        Assert.Equal(2, await repository.GetCountAsync(subscriptionId: subscriptionId));
        // Only the consumed item has a location, so "Room" matches just it. Its amount of 35 is
        // the only one in the 35 to 35 range.
        Assert.Equal(1, await repository.GetCountAsync(filterText: "Room", subscriptionId: subscriptionId));
        Assert.Equal(1, await repository.GetCountAsync(consumedAmountMin: 35m, consumedAmountMax: 35m));
        // Price descending puts Rehearsal at 80 before Lesson 1 at 55.
        Assert.Equal(new[] { "Rehearsal", "Lesson 1" }, (await repository.GetListAsync(sorting: "Price desc")).Select(i => i.Name));
        var listed = Assert.Single(await repository.GetListWithNavigationPropertiesAsync(location: "Room 2"));
        Assert.Equal(item.Id, listed.SubscriptionItem.Id);
        // The item was made without a payment id, so its joined payment is null.
        Assert.Null(listed.SubscriptionPayment);
    }

    [Fact]
    public async Task Whether_a_payment_has_produced_items()
    {
        var subscriptionId = Guid.NewGuid();
        var manager = Get<SubscriptionItemManager>();
        // All three payments share one subscription. linked gets an item by id, sameStart's
        // resource window begins at Start where the second item starts, and unused begins five
        // days later.
        var linked = await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 10m);
        var sameStart = await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 10m, resourceBeginDateUtc: Start, resourceEndDateUtc: Start.AddDays(1));
        var unused = await CreatePaymentAsync(subscriptionId, Guid.NewGuid(), 10m, resourceBeginDateUtc: Start.AddDays(5), resourceEndDateUtc: Start.AddDays(6));
        await CreateItemAsync(subscriptionId, linked.Id);
        await CreateItemAsync(subscriptionId, startTime: Start);

        // Either a direct link or a matching start counts as existing. Another subscription id
        // gives false even for the linked payment.
        Assert.True(await manager.IsExistingAsync(subscriptionId, linked.Id));
        Assert.True(await manager.IsExistingAsync(subscriptionId, sameStart.Id));
        Assert.False(await manager.IsExistingAsync(subscriptionId, unused.Id));
        Assert.False(await manager.IsExistingAsync(Guid.NewGuid(), linked.Id));
    }

    [Fact]
    public async Task Item_status_changes_are_logged_listed_counted_and_deleted()
    {
        var manager = Get<SubscriptionItemChangeManager>();
        var itemId = Guid.NewGuid();
        var change = await manager.CreateAsync(itemId, Start, SubscriptionItemStatus.Published, default, remark: "planned");
        await manager.CreateAsync(itemId, Start.AddDays(1), SubscriptionItemStatus.Approved, default, remark: "approved");
        await manager.CreateAsync(Guid.NewGuid(), Start, SubscriptionItemStatus.Banned, default);
        // Gives the first change a later replanned time and the remark "moved", which the
        // replannedTimeMin filter then finds.
        await manager.UpdateAsync(change.Id, itemId, Start, SubscriptionItemStatus.Published, default, Start, Start.AddDays(2), "moved");
        // A remark one character over MaxRemarkLength is rejected, and nothing is stored, so the
        // count stays at 2.
        await Assert.ThrowsAsync<ArgumentException>(() => manager.CreateAsync(itemId, Start, SubscriptionItemStatus.Published, default,
            remark: new string('x', SubscriptionItemChangeConsts.MaxRemarkLength + 1)));

        var repository = Get<ISubscriptionItemChangeRepository>();
        Assert.Equal(2, await repository.GetCountAsync(subscriptionItemId: itemId));
        Assert.Equal(new[] { "moved" }, (await repository.GetListAsync(replannedTimeMin: Start.AddDays(2))).Select(c => c.Remark));
        Assert.Equal(new[] { "approved", "moved" }, (await repository.GetListWithNavigationPropertiesAsync(
            subscriptionItemId: itemId, sorting: "Remark")).Select(c => c.SubscriptionItemChange.Remark));

        // Deletes only changes that match both the text and the item id. That leaves "approved"
        // for this item and the other item's change, two in total.
        await repository.DeleteAllAsync(filterText: "mov", subscriptionItemId: itemId);
        Assert.Equal(1, await repository.GetCountAsync(subscriptionItemId: itemId));
        Assert.Equal(2, await repository.GetCountAsync());
    }

    [Fact]
    public async Task Item_observers_are_recorded_listed_counted_and_deleted()
    {
        var manager = Get<SubscriptionItemObserverManager>();
        var item = await CreateItemAsync(Guid.NewGuid(), startTime: Start);
        // Two observers belong to the item, and a third with commission 30 belongs to another
        // item.
        var teacher = await manager.CreateAsync(item.Id, Guid.NewGuid(), Start, true, false, item.ConsumerId, true, commission: 10m, remark: "teacher");
        await manager.CreateAsync(item.Id, Guid.NewGuid(), Start, false, true, item.ConsumerId, false, commission: 20m, remark: "assistant");
        await manager.CreateAsync(Guid.NewGuid(), Guid.NewGuid(), Start, false, true, Guid.NewGuid(), false, commission: 30m);
        // Raises the teacher's commission from 10 to 15 and renames its remark.
        await manager.UpdateAsync(teacher.Id, item.Id, teacher.ObserverId, Start, true, false, item.ConsumerId, true, commission: 15m,
            remark: "lead teacher", concurrencyStamp: teacher.ConcurrencyStamp);
        // A remark of 129 characters is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => manager.CreateAsync(item.Id, Guid.NewGuid(), Start, false, false, item.ConsumerId,
            false, remark: new string('x', 129)));

        var repository = Get<ISubscriptionItemObserverRepository>();
        Assert.Equal(2, await repository.GetCountAsync(subscriptionItemId: item.Id));
        // The range 15 to 20 matches the teacher at 15 and the assistant at 20, but not the 30.
        Assert.Equal(2, await repository.GetCountAsync(commissionMin: 15m, commissionMax: 20m));
        Assert.Equal(new[] { "lead teacher" }, (await repository.GetListAsync(isPrincipal: true)).Select(o => o.Remark));
        var listed = await repository.GetListWithNavigationPropertiesAsync(subscriptionItemId: item.Id, sorting: "Commission desc");
        // Commission descending gives 20 then 15, and every row joins back to the same item.
        Assert.Equal(new[] { 20m, 15m }, listed.Select(o => o.SubscriptionItemObserver.Commission.Value));
        Assert.All(listed, o => Assert.Equal(item.Id, o.SubscriptionItem.Id));

        // Removes both observers created with the assistant flag, leaving only the teacher.
        await repository.DeleteAllAsync(isAssistant: true);
        Assert.Equal(1, await repository.GetCountAsync());
    }
}
