/*
 * Reacts to a canceled payment by unlinking it from each subscription payment order it covered, so
 * those orders can take another payment. Only items of type SubscriptionPaymentOrder are
 * considered. Each item's key is parsed as the order id, the order is loaded and, if still linked
 * to this payment, saved with no PaymentId. All updates share one transactional unit of work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EasyAbp.PaymentService.Payments;
using IObjectMapper = Volo.Abp.ObjectMapping.IObjectMapper;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Payments;

public class PaymentCanceledEventHandler : IDistributedEventHandler<PaymentCanceledEto>, ITransientDependency
{
    private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;

    public PaymentCanceledEventHandler(ISubscriptionPaymentRepository subscriptionPaymentRepository)
    {
        _subscriptionPaymentRepository = subscriptionPaymentRepository;
    }

    [UnitOfWork(true)]
    public virtual async Task HandleEventAsync(PaymentCanceledEto eventData)
    {
        // Guid.Parse throws on a key that is not a GUID, and GetAsync throws when no order has
        // that id; either exception ends the transactional unit of work uncommitted, so earlier
        // unlinks in the loop are not saved.
        foreach (var item in eventData.Payment.PaymentItems.Where(item =>
                     item.ItemType == "SubscriptionPaymentOrder"))
        {
            var subscriptionPayment =
                await _subscriptionPaymentRepository.GetAsync(Guid.Parse(item.ItemKey));
            // Clearing PaymentId lets PaymentCreatedEventHandler accept a later payment, since it
            // rejects any order already holding one. An order already linked to a newer payment
            // keeps that link.
            if (subscriptionPayment.PaymentId != eventData.Payment.Id) continue;
            subscriptionPayment.SetPaymentId(null);

            await _subscriptionPaymentRepository.UpdateAsync(subscriptionPayment);
        }
    }
}
