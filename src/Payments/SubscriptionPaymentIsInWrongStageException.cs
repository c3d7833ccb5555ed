using System;
using Volo.Abp;

namespace Zaltavan.EC.Payments;

/// <summary>
/// Exception thrown when a subscription payment is in the wrong stage.
/// </summary>
public class SubscriptionPaymentIsInWrongStageException : BusinessException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionPaymentIsInWrongStageException"/> class.
    /// </summary>
    /// <param name="subscriptionPaymentId">The subscription payment identifier.</param>
    public SubscriptionPaymentIsInWrongStageException(Guid subscriptionPaymentId)
        : base(message: $"The subscription payment {subscriptionPaymentId} is in the wrong stage.")
    {
    }
}
