/*
 * Drives subscription payment orders through the payment service's created, completed and canceled
 * events on the distributed bus, and checks what the handlers write back. CreateOrderAsync makes
 * orders through ISubscriptionPaymentManager. Payment builds payment messages whose items point at
 * orders by id. ReloadAsync reads an order back from the repository to see the stored result.
 * Handlers run inside PublishAsync, so a rejection surfaces as the exception thrown by the publish
 * call. EventRecorder collects the events the handlers announce.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EasyAbp.PaymentService.Payments;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EventBus.Distributed;
using Xunit;
using Zaltavan.EC.Payments;

namespace Zaltavan.EC.Tests;

public class PaymentEventTests : ECTestBase
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so each test gets fresh user and subscription
    /// ids and never sees another test's orders.
    /// </summary>
    private readonly Guid _userId = Guid.NewGuid();
    private readonly Guid _subscriptionId = Guid.NewGuid();

    private IDistributedEventBus Bus => Get<IDistributedEventBus>();

    /// <summary>
    /// The default state Confirmed with no payment id is the shape the created handler accepts. The
    /// amount argument is passed in two positions, and a negative value makes a refund-like order.
    /// </summary>
    private Task<SubscriptionPayment> CreateOrderAsync(decimal amount = 100m, Guid? paymentId = null,
        SubscriptionPaymentStatus state = SubscriptionPaymentStatus.Confirmed) =>
        Get<ISubscriptionPaymentManager>().CreateAsync(_subscriptionId, null, _userId, null, "order", SubscriptionPaymentGatewayType.AliPay,
            state, PaymentPeriodType.Monthly, amount, null, null, false, null, "CNY", 0m, amount, 0m, null, null,
            ResourcePaymentType.Buy, false, null, paymentId: paymentId);

    /// <summary>
    /// Each item has the type "SubscriptionPaymentOrder" and the order id as its key, which ties it
    /// to an order. OriginalPaymentAmount is compared with the order amount. A null userId falls
    /// back to the order owner. With no items, the result is an empty list, which lets a test learn
    /// the payment id before creating its order.
    /// </summary>
    private PaymentEto Payment(Guid? userId, params (SubscriptionPayment Order, decimal Amount)[] items) => new()
    {
        Id = Guid.NewGuid(),
        UserId = userId ?? _userId,
        PaymentItems = items.Select(item => new PaymentItemEto
        {
            Id = Guid.NewGuid(),
            ItemType = "SubscriptionPaymentOrder",
            ItemKey = item.Order.Id.ToString(),
            OriginalPaymentAmount = item.Amount
        }).ToList()
    };

    /// <summary>
    /// Reads a fresh copy instead of reusing the returned instance, so assertions see what the
    /// handlers stored.
    /// </summary>
    private async Task<SubscriptionPayment> ReloadAsync(SubscriptionPayment order) =>
        await Get<ISubscriptionPaymentRepository>().GetAsync(order.Id);

    [Fact]
    public async Task A_created_payment_links_its_confirmed_orders()
    {
        var order = await CreateOrderAsync();
        var payment = Payment(null, (order, 100m));

        await Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(payment));

        Assert.Equal(payment.Id, (await ReloadAsync(order)).PaymentId);
    }

    [Fact]
    public async Task A_created_payment_is_refused_for_a_linked_or_unconfirmed_order_another_amount_or_another_user()
    {
        // Each order breaks one rule: linked already has a payment, paid is not Confirmed, first
        // is later paid by a stranger, first with second carries 99 against an order of 100, and
        // refund is -100 while its item says 100.
        var linked = await CreateOrderAsync(paymentId: Guid.NewGuid());
        var paid = await CreateOrderAsync(state: SubscriptionPaymentStatus.Paid);
        var first = await CreateOrderAsync();
        var second = await CreateOrderAsync();
        var refund = await CreateOrderAsync(-100m);

        await Assert.ThrowsAsync<SubscriptionPaymentIsInWrongStageException>(() => Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(Payment(null, (linked, 100m)))));
        await Assert.ThrowsAsync<SubscriptionPaymentIsInWrongStageException>(() => Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(Payment(null, (paid, 100m)))));
        await Assert.ThrowsAsync<InvalidPaymentException>(() => Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(Payment(Guid.NewGuid(), (first, 100m)))));
        // First matches at 100, but second's mismatch at 99 rejects the whole payment. The null
        // checks below show that first was not linked either.
        await Assert.ThrowsAsync<InvalidPaymentException>(() => Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(Payment(null, (first, 100m), (second, 99m)))));
        await Assert.ThrowsAsync<InvalidPaymentException>(() => Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(Payment(null, (refund, 100m)))));

        Assert.Null((await ReloadAsync(first)).PaymentId);
        Assert.Null((await ReloadAsync(second)).PaymentId);
    }

    [Fact]
    public async Task A_completed_payment_marks_its_orders_paid_and_announces_each_after_commit()
    {
        // The payment starts with no items so its id can be stored on the order. Its items are
        // then copied from a second Payment built for that order.
        var payment = Payment(null);
        var order = await CreateOrderAsync(paymentId: payment.Id);
        payment.PaymentItems = Payment(null, (order, 100m)).PaymentItems;
        payment.CompletionTime = DateTime.UtcNow;
        // PaidTime is expected to come from the fixed clock, not from CompletionTime.
        Clock.FixedNow = new DateTime(2024, 5, 1, 9, 30, 0);

        await Bus.PublishAsync(new PaymentCompletedEto(payment));

        var stored = await ReloadAsync(order);
        Assert.Equal(new DateTime(2024, 5, 1, 9, 30, 0), stored.PaidTime);
        Assert.Equal(SubscriptionPaymentStatus.Paid, stored.PaymentState);
        // The subscription's paid total now equals the single order of 100.
        Assert.Equal(100m, await Get<ISubscriptionPaymentManager>().GetSubscriptionTotalPaymentAmountAsync(null, _subscriptionId));
        // Exactly one paid event is announced. It names the order, the payment and the item that
        // referenced it.
        var paid = Assert.IsType<SubscriptionPaymentPaidEto>(Assert.Single(Get<EventRecorder>().Events));
        Assert.Equal(order.Id, paid.SubscriptionPayment.Id);
        Assert.Equal(SubscriptionPaymentStatus.Paid, paid.SubscriptionPayment.PaymentState);
        Assert.Equal(payment.Id, paid.PaymentId);
        Assert.Equal(payment.PaymentItems[0].Id, paid.PaymentItemId);
    }

    [Fact]
    public async Task A_completed_payment_changes_nothing_unless_complete_in_stage_and_valid()
    {
        var payment = Payment(null);
        var first = await CreateOrderAsync(paymentId: payment.Id);
        var second = await CreateOrderAsync(paymentId: payment.Id);
        payment.PaymentItems = Payment(null, (first, 100m), (second, 99m)).PaymentItems;

        // The first publish has no CompletionTime, and the second also has CanceledTime set. Both
        // return quietly without changing anything.
        await Bus.PublishAsync(new PaymentCompletedEto(payment));
        payment.CompletionTime = DateTime.UtcNow;
        payment.CanceledTime = DateTime.UtcNow;
        await Bus.PublishAsync(new PaymentCompletedEto(payment));
        payment.CanceledTime = null;
        // With only CompletionTime set, the 99 item against the 100 order throws
        // InvalidPaymentException.
        await Assert.ThrowsAsync<InvalidPaymentException>(() => Bus.PublishAsync(new PaymentCompletedEto(payment)));
        // otherPayment has a new id that differs from the payment stored on first, so first is in
        // the wrong stage for it.
        var otherPayment = Payment(null, (first, 100m));
        otherPayment.CompletionTime = DateTime.UtcNow;
        await Assert.ThrowsAsync<SubscriptionPaymentIsInWrongStageException>(() => Bus.PublishAsync(new PaymentCompletedEto(otherPayment)));

        // Across all four publishes, nothing was paid and no event was recorded.
        var stored = await ReloadAsync(first);
        Assert.Null(stored.PaidTime);
        Assert.Equal(SubscriptionPaymentStatus.Confirmed, stored.PaymentState);
        Assert.Empty(Get<EventRecorder>().Events);
    }

    [Fact]
    public async Task A_canceled_payment_releases_its_orders_for_a_new_payment()
    {
        var payment = Payment(null);
        var order = await CreateOrderAsync(paymentId: payment.Id);
        payment.PaymentItems = Payment(null, (order, 100m)).PaymentItems;

        await Bus.PublishAsync(new PaymentCanceledEto(payment));
        Assert.Null((await ReloadAsync(order)).PaymentId);

        var next = Payment(null, (order, 100m));
        // After the cancel released the order, a new payment can link it again.
        await Bus.PublishAsync(new EntityCreatedEto<PaymentEto>(next));
        Assert.Equal(next.Id, (await ReloadAsync(order)).PaymentId);

        // Repeating the old cancel leaves the link to next in place. Only orders still pointing at
        // the canceled payment are released.
        await Bus.PublishAsync(new PaymentCanceledEto(payment));
        Assert.Equal(next.Id, (await ReloadAsync(order)).PaymentId);
    }
}
