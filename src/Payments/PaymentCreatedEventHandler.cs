/*
 * Links newly created payments to the subscription payment orders they pay for. Under the
 * payment's tenant, each SubscriptionPaymentOrder item's key is parsed as an order id. The order
 * must be Confirmed and not yet linked, and the checker must accept the payment for it; then the
 * payment id is stored on the order. The handler runs in one transactional unit of work, so one
 * rejected item throws and leaves every order unlinked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IObjectMapper = Volo.Abp.ObjectMapping.IObjectMapper;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using EasyAbp.PaymentService.Payments;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace Zaltavan.EC.Payments;

public class PaymentCreatedEventHandler : IDistributedEventHandler<EntityCreatedEto<PaymentEto>>, ITransientDependency
{
    private readonly ICurrentTenant _currentTenant;
    private readonly ISubscriptionPaymentPaymentChecker _subscriptionPaymentPaymentChecker;
    private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;

    public PaymentCreatedEventHandler(
        ICurrentTenant currentTenant,
        ISubscriptionPaymentPaymentChecker subscriptionPaymentPaymentChecker,
        ISubscriptionPaymentRepository subscriptionPaymentRepository)
    {
        _currentTenant = currentTenant;
        _subscriptionPaymentPaymentChecker = subscriptionPaymentPaymentChecker;
        _subscriptionPaymentRepository = subscriptionPaymentRepository;
    }

    [UnitOfWork(true)]
    public virtual async Task HandleEventAsync(EntityCreatedEto<PaymentEto> eventData)
    {
        using (_currentTenant.Change(eventData.Entity.TenantId))
        {
            foreach (var item in eventData.Entity.PaymentItems.Where(item =>
                         item.ItemType == "SubscriptionPaymentOrder"))
            {
                var orderId = Guid.Parse(item.ItemKey);
                var subscriptionPayment =
                    await _subscriptionPaymentRepository.GetAsync(orderId);
                // An order already holding a PaymentId is rejected, so only one payment at a time
                // can be linked; PaymentCanceledEventHandler clears the id to allow another.
                if (subscriptionPayment.PaymentId != null ||
                    subscriptionPayment.PaymentState != SubscriptionPaymentStatus.Confirmed
                   )
                {
                    throw new SubscriptionPaymentIsInWrongStageException(subscriptionPayment.Id);
                }

                if (!await _subscriptionPaymentPaymentChecker.IsValidPaymentAsync(subscriptionPayment, eventData.Entity, item))
                {
                    throw new InvalidPaymentException(eventData.Entity.Id, orderId);
                }

                    // PaymentCompletedEventHandler later compares this stored id against the
                    // completing payment.
                    subscriptionPayment.SetPaymentId(eventData.Entity.Id);
                await _subscriptionPaymentRepository.UpdateAsync(subscriptionPayment);
            }
        }
    }
}
