/*
 * Contract that asynchronously lists the active gateways as PaymentGatewayModel records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zaltavan.EC.Payments;

public interface IPaymentGatewayStore
{
    Task<List<PaymentGatewayModel>> GetActiveGatewaysAsync();
}
