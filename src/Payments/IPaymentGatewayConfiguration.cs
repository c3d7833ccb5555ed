/*
 * Read-only contract for one payment gateway: its type, active flag and recurring support.
 */
namespace Zaltavan.EC.Payments;

public interface IPaymentGatewayConfiguration
{
    SubscriptionPaymentGatewayType GatewayType { get; }

    bool IsActive { get; }

    bool SupportsRecurringPayments { get; }
}
