/*
 * Reports whether the AliPay gateway is switched on, read from configuration under
 * Payments:AliPay. It never offers recurring payments.
 */
using System;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Zaltavan.EC.Payments.AliPay;

public class AliPayPaymentGatewayConfiguration : IPaymentGatewayConfiguration, ITransientDependency
{
    private readonly IConfiguration Configuration;

    public AliPayPaymentGatewayConfiguration(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public SubscriptionPaymentGatewayType GatewayType => SubscriptionPaymentGatewayType.AliPay;

    /// <summary>
    /// A missing key yields null, so the gateway counts as inactive unless the setting is present
    /// and true.
    /// </summary>
    public bool IsActive => Configuration["Payments:AliPay:IsActive"]?.To<bool>() ?? false;

    public bool SupportsRecurringPayments => false;
}
