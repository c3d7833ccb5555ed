/*
 * Marks subscription payment orders as paid when a payment completes, and announces each one with
 * a SubscriptionPaymentPaidEto once the data is committed. Payments without a completion time, or
 * with a cancel time, are ignored. For each SubscriptionPaymentOrder item it loads the order under
 * the payment's tenant. It requires the order to be linked to this payment, unpaid and Confirmed,
 * and asks the payment checker to validate it. All orders are updated in one transactional unit of
 * work, so a single bad item throws and no order is marked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using IObjectMapper = Volo.Abp.ObjectMapping.IObjectMapper;
using EasyAbp.PaymentService.Payments;

namespace Zaltavan.EC.Payments;

public class PaymentCompletedEventHandler : IDistributedEventHandler<PaymentCompletedEto>, ITransientDependency
{
    private readonly IClock _clock;
    private readonly ICurrentTenant _currentTenant;
    private readonly IObjectMapper _objectMapper;
    private readonly IUnitOfWorkManager _unitOfWorkManager;
    private readonly ISubscriptionPaymentPaymentChecker _subscriptionPaymentPaymentChecker;
    private readonly IDistributedEventBus _distributedEventBus;
    private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;

    public PaymentCompletedEventHandler(
        IClock clock,
        ICurrentTenant currentTenant,
        IObjectMapper objectMapper,
        IUnitOfWorkManager unitOfWorkManager,
        ISubscriptionPaymentPaymentChecker subscriptionPaymentPaymentChecker,
        IDistributedEventBus distributedEventBus,
        ISubscriptionPaymentRepository subscriptionPaymentRepository)
    {
        _clock = clock;
        _currentTenant = currentTenant;
        _objectMapper = objectMapper;
        _unitOfWorkManager = unitOfWorkManager;
        _subscriptionPaymentPaymentChecker = subscriptionPaymentPaymentChecker;
        _distributedEventBus = distributedEventBus;
        _subscriptionPaymentRepository = subscriptionPaymentRepository;
    }

    public virtual async Task HandleEventAsync(PaymentCompletedEto eventData)
    {
        var payment = eventData.Payment;
        // A canceled payment is skipped even if it also has a completion time, as is any payment
        // with no completion time.
        if (!payment.CompletionTime.HasValue || payment.CanceledTime.HasValue)
        {
            return;
        }

        // The unit of work is begun before the tenant switch and disposed after it. Publish
        // callbacks registered on it run only after CompleteAsync commits.
        using var uow = _unitOfWorkManager.Begin(isTransactional: true);

        using (_currentTenant.Change(payment.TenantId))
        {
            foreach (var item in payment.PaymentItems.Where(item =>
                         item.ItemType == "SubscriptionPaymentOrder"))
            {
                var orderId = Guid.Parse(item.ItemKey);
                var subscriptionPayment =
                    await _subscriptionPaymentRepository.GetAsync(orderId);
                // PaymentId must equal this payment, as stored by PaymentCreatedEventHandler; an
                // order already holding a PaidTime, or not Confirmed, is rejected rather than paid
                // twice.
                if (subscriptionPayment.PaymentId != payment.Id ||
                    subscriptionPayment.PaidTime.HasValue ||
                    subscriptionPayment.PaymentState != SubscriptionPaymentStatus.Confirmed
                   )
                {
                    throw new SubscriptionPaymentIsInWrongStageException(subscriptionPayment.Id);
                }

                if (!await _subscriptionPaymentPaymentChecker.IsValidPaymentAsync(subscriptionPayment, payment, item))
                {
                    throw new InvalidPaymentException(payment.Id, orderId);
                }

                // The paid time comes from IClock, so it follows the application's clock settings.
                subscriptionPayment.SetPaidTime(_clock.Now);
                subscriptionPayment.SetAsPaid();
                await _subscriptionPaymentRepository.UpdateAsync(subscriptionPayment);
                    
                // The event is queued rather than published here, so subscribers never see an
                // order that a later failing item rolls back; the lambda captures this iteration's
                // order and item.
                uow.OnCompleted(async () =>
                {
                    await _distributedEventBus.PublishAsync(
                        new SubscriptionPaymentPaidEto(
                            _objectMapper.Map<SubscriptionPayment, SubscriptionPaymentEto>(subscriptionPayment),
                            payment.Id, item.Id));
                });
            }

            // Commits every order update and then runs the queued publishes. If an exception is
            // thrown before this, the using disposes the unit of work uncommitted.
            await uow.CompleteAsync();
        }
    }
}
