/*
 * Business exception thrown when the payment checker rejects a payment for a subscription payment
 * order; its message names both ids, it has no error code and it logs at Warning level.
 */
using System;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace Zaltavan.EC.Payments;

public class InvalidPaymentException : BusinessException
{
    public InvalidPaymentException(
        Guid paymentId,
        Guid subscriptionPaymentId
    ) : base(
        code: null,
        message: $"The payment {paymentId} has invalid configurations for the subscription payment {subscriptionPaymentId}.",
        innerException: null,
        logLevel: LogLevel.Warning
    )
    {
    }
}
