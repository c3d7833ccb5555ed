/*
 * Lists active payment gateways. It resolves every registered IPaymentGatewayConfiguration from
 * the service provider and projects each active one to a PaymentGatewayModel carrying its type and
 * recurring-payment support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Zaltavan.EC.Payments;

public class PaymentGatewayStore : IPaymentGatewayStore, ITransientDependency
{
    private readonly IServiceProvider _serviceProvider;
    
    public PaymentGatewayStore(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }
    
    public Task<List<PaymentGatewayModel>> GetActiveGatewaysAsync()
    {
        // If nothing is registered or nothing is active, the list is empty; the work is
        // synchronous and returned as an already completed task.
        return Task.FromResult(_serviceProvider.GetServices<IPaymentGatewayConfiguration>()
                .Where(gateway => gateway.IsActive)
                .Select(gateway => new PaymentGatewayModel
                {
                    GatewayType = gateway.GatewayType,
                    SupportsRecurringPayments = gateway.SupportsRecurringPayments
                })
                .ToList());
    }
}
