/*
 * Checks how a subscription's remaining count and its change history react to distributed events
 * and to item state changes. Items are created and restated through SubscriptionItemManager, and
 * RemainingCountAsync reads the stored subscription after each step. Leaving-school events from
 * the school module close the user's open subscriptions and log one change each. An expiry event
 * records an expiry change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.EventBus.Distributed;
using Xunit;
using Zaltavan.EC.Subscriptions;
using Zaltavan.School.Approvals;

namespace Zaltavan.EC.Tests;

public class SubscriptionEventTests : ECTestBase
{
    private IDistributedEventBus Bus => Get<IDistributedEventBus>();

    /// <summary>
    /// New items are UnApproved unless a state is given, use VERIFIED mode and cost 50.
    /// </summary>
    private Task<SubscriptionItem> CreateItemAsync(Guid subscriptionId, SubscriptionItemStatus state = SubscriptionItemStatus.UnApproved) =>
        Get<SubscriptionItemManager>().CreateAsync(subscriptionId, null, null, null, null, Guid.NewGuid(), state,
            SubscriptionConsumingMode.VERIFIED, 0, false, false, false, false, false, false, default, price: 50m);

    /// <summary>
    /// Passes the item's own subscription, consumer, mode and price back, so only the state changes
    /// between calls.
    /// </summary>
    private Task<SubscriptionItem> UpdateStateAsync(SubscriptionItem item, SubscriptionItemStatus state) =>
        Get<SubscriptionItemManager>().UpdateAsync(item.Id, item.SubscriptionId, null, null, null, null, item.ConsumerId, state,
            item.ConsumingMode, 0, false, false, false, false, false, false, default, price: item.Price);

    private async Task<int?> RemainingCountAsync(Guid subscriptionId) =>
        (await Get<ISubscriptionRepository>().GetAsync(subscriptionId)).RemainingCount;

    [Fact]
    public async Task The_remaining_count_follows_the_items()
    {
        var resource = await CreateResourceAsync("Piano");
        var subscription = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), count: 10, remainingCount: 5);
        var item = await CreateItemAsync(subscription.Id);
        // Creating an UnApproved item leaves the count at 5.
        Assert.Equal(5, await RemainingCountAsync(subscription.Id));

        // A consumed event lowers the count from 5 to 4.
        await Bus.PublishAsync(new SubscriptionItemConsumedEto { SubscriptionId = subscription.Id, SubscriptionItemId = item.Id });
        Assert.Equal(4, await RemainingCountAsync(subscription.Id));

        // Moving to Published lowers it to 3. Repeating the same state leaves 3, so only a real
        // transition counts.
        item = await UpdateStateAsync(item, SubscriptionItemStatus.Published);
        Assert.Equal(3, await RemainingCountAsync(subscription.Id));
        item = await UpdateStateAsync(item, SubscriptionItemStatus.Published);
        Assert.Equal(3, await RemainingCountAsync(subscription.Id));

        // An observer is attached first so that removal of observers on banning can be seen.
        await Get<SubscriptionItemObserverManager>().CreateAsync(item.Id, Guid.NewGuid(), DateTime.UtcNow, true, false, item.ConsumerId, false);
        // Banning gives one unit back, from 3 to 4, and a repeated ban changes nothing. The item's
        // observers are gone afterwards.
        item = await UpdateStateAsync(item, SubscriptionItemStatus.Banned);
        Assert.Equal(4, await RemainingCountAsync(subscription.Id));
        item = await UpdateStateAsync(item, SubscriptionItemStatus.Banned);
        Assert.Equal(4, await RemainingCountAsync(subscription.Id));
        Assert.Equal(0, await Get<ISubscriptionItemObserverRepository>().GetCountAsync(subscriptionItemId: item.Id));

        // Deleting the banned item lowers the count from 4 to 3 and removes the item from the
        // subscription.
        await Get<ISubscriptionItemRepository>().DeleteAsync(await Get<ISubscriptionItemRepository>().GetAsync(item.Id));
        Assert.Equal(3, await RemainingCountAsync(subscription.Id));
        Assert.Equal(0, await Get<ISubscriptionItemRepository>().GetCountAsync(subscriptionId: subscription.Id));
    }

    [Fact]
    public async Task An_expired_subscription_records_an_expiry_change()
    {
        // No subscription row exists for this id, yet a change with state Expired and reason
        // TimeReached is still recorded.
        var subscriptionId = Guid.NewGuid();
        await Bus.PublishAsync(new SubscriptionExpiredEto { SubscriptionId = subscriptionId });

        var change = await Get<ISubscriptionChangeManager>().GetLatestSubscriptionChangeAsync(null, subscriptionId);
        Assert.Equal(SubscriptionStatus.Expired, change.State);
        Assert.Equal(SubscriptionChangeReason.TimeReached, change.ChangeReason);
    }

    [Fact]
    public async Task A_student_leaving_school_closes_the_open_subscriptions()
    {
        var resource = await CreateResourceAsync("Piano");
        var userId = Guid.NewGuid();
        var open = await CreateSubscriptionAsync(resource.Id, userId);
        var closed = await CreateSubscriptionAsync(resource.Id, userId, state: SubscriptionStatus.Closed);
        var changes = Get<ISubscriptionChangeRepository>();

        // Neither event closes anything: the first has IsCloseSubscription false, and the second
        // has no user id. The open subscription stays in Renewal.
        await Bus.PublishAsync(new LeaveSchoolCreatedEto { UserId = userId, IsCloseSubscription = false });
        await Bus.PublishAsync(new LeaveSchoolUpdatedEto { UserId = null, IsCloseSubscription = true });
        Assert.Equal(SubscriptionStatus.Renewal, (await Get<ISubscriptionRepository>().GetAsync(open.Id)).State);

        // This closes the open subscription and logs one change with reason
        // CloseDueToClassLeaving. The already-closed one gets no change.
        await Bus.PublishAsync(new LeaveSchoolCreatedEto { UserId = userId, IsCloseSubscription = true, StudentFullName = "Li Lei" });
        Assert.Equal(SubscriptionStatus.Closed, (await Get<ISubscriptionRepository>().GetAsync(open.Id)).State);
        var change = Assert.Single(await changes.GetListWithNavigationPropertiesAsync(subscriptionId: open.Id));
        Assert.Equal(SubscriptionChangeReason.CloseDueToClassLeaving, change.SubscriptionChange.ChangeReason);
        Assert.Equal(0, await changes.GetCountAsync(subscriptionId: closed.Id));

        var reopened = await CreateSubscriptionAsync(resource.Id, userId);
        // An updated event closes too. The earlier subscription still has just one change, so
        // closed subscriptions are not logged again.
        await Bus.PublishAsync(new LeaveSchoolUpdatedEto { UserId = userId, IsCloseSubscription = true });
        Assert.Equal(SubscriptionStatus.Closed, (await Get<ISubscriptionRepository>().GetAsync(reopened.Id)).State);
        Assert.Equal(1, await changes.GetCountAsync(subscriptionId: reopened.Id));
        Assert.Equal(1, await changes.GetCountAsync(subscriptionId: open.Id));
    }
}
