using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Payments;

/// <summary>
/// Published after the unit of work that marked the subscription payment paid has committed.
/// </summary>
[EventName("EC.SubscriptionPayment.Paid")]
public class SubscriptionPaymentPaidEto
{
    public SubscriptionPaymentEto SubscriptionPayment { get; set; }

    public Guid PaymentId { get; set; }

    public Guid PaymentItemId { get; set; }

    public SubscriptionPaymentPaidEto(SubscriptionPaymentEto subscriptionPayment, Guid paymentId, Guid paymentItemId)
    {
        SubscriptionPayment = subscriptionPayment;
        PaymentId = paymentId;
        PaymentItemId = paymentItemId;
    }
}
