/*
 * Decides whether an incoming payment may settle a subscription payment. The paid amount must
 * match the subscription payment's actual amount, and the paying user must match its app user.
 * Both checks are virtual, so subclasses can change either rule.
 */
using System;
using System.Threading.Tasks;
using EasyAbp.PaymentService.Payments;
using Volo.Abp.DependencyInjection;

namespace Zaltavan.EC.Payments;

public class SubscriptionPaymentPaymentChecker : ISubscriptionPaymentPaymentChecker, ITransientDependency
{
    public virtual async Task<bool> IsValidPaymentAsync(SubscriptionPayment subscriptionPayment, PaymentEto payment,
        PaymentItemEto paymentItem)
    {
        var result = await IsPaymentPriceCorrectAsync(subscriptionPayment, paymentItem);
        // The user check runs only after the price check passes, so a wrong price returns false
        // without the user being compared.
        if (result) result = await IsUserAllowedToPayAsync(subscriptionPayment, payment);

        return result;
    }

    protected virtual Task<bool> IsPaymentPriceCorrectAsync(SubscriptionPayment subscriptionPayment,
        PaymentItemEto paymentItem)
    {
        // The values must be exactly equal, sign included.
        return Task.FromResult(subscriptionPayment.ActualAmount == paymentItem.OriginalPaymentAmount);
    }

    protected virtual Task<bool> IsUserAllowedToPayAsync(SubscriptionPayment subscriptionPayment,
        PaymentEto payment)
    {
        // Passes only when the subscription payment's app user and the payment's user are equal.
        return Task.FromResult(subscriptionPayment.AppUserId == payment.UserId);
    }
}
