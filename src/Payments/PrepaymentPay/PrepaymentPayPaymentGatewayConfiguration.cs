/*
 * Reports whether the prepayment gateway is switched on, read from configuration under
 * Payments:PrepaymentPay, though its gateway type is EasyAbpPrepaymentPay. It never offers
 * recurring payments.
 */
using System;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Zaltavan.EC.Payments.PrepaymentPay;

public class PrepaymentPayPaymentGatewayConfiguration : IPaymentGatewayConfiguration, ITransientDependency
{
    private readonly IConfiguration Configuration;

    public PrepaymentPayPaymentGatewayConfiguration(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public SubscriptionPaymentGatewayType GatewayType => SubscriptionPaymentGatewayType.EasyAbpPrepaymentPay;

    /// <summary>
    /// A missing key yields null, so the gateway counts as inactive unless the setting is present
    /// and true.
    /// </summary>
    public bool IsActive => Configuration["Payments:PrepaymentPay:IsActive"]?.To<bool>() ?? false;

    public bool SupportsRecurringPayments => false;
}
