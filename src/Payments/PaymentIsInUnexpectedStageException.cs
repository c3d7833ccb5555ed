/*
 * Business exception for a subscription payment in an unexpected stage; the message carries its
 * id, with no error code and Warning logging.
 */
using System;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace Zaltavan.EC.Payments;

public class PaymentIsInUnexpectedStageException : BusinessException
{
    public PaymentIsInUnexpectedStageException(
        Guid id
    ) : base(
        code: null,
        message: $"Subscription Payment ({id}) is in unexpected stage.",
        innerException: null,
        logLevel: LogLevel.Warning
    )
    {
    }
}
