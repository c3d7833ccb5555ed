/*
 * Payment channels for subscription payments, including free and prepayment options.
 */
namespace Zaltavan.EC.Payments;

public enum SubscriptionPaymentGatewayType
{
    AliPay,
    WeChatPay,
    FaceToFacePay,
    FreePay,
    EasyAbpPrepaymentPay
}
