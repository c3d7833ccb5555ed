/*
 * Contract that checks a subscription payment against an EasyAbp PaymentService payment and one of
 * its items.
 */
using System.Threading.Tasks;
using EasyAbp.PaymentService.Payments;

namespace Zaltavan.EC.Payments;

public interface ISubscriptionPaymentPaymentChecker
{
    Task<bool> IsValidPaymentAsync(SubscriptionPayment subscriptionPayment, PaymentEto payment, PaymentItemEto paymentItem);
}
