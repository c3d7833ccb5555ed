/*
 * Declares the SubscriptionPaymentType enum in the Payments namespace.
 */
namespace Zaltavan.EC.Payments;

public enum SubscriptionPaymentType
{
}
