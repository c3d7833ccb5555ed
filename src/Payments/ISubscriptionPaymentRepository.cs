using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Zaltavan.EC.Payments;

public interface ISubscriptionPaymentRepository : IRepository<SubscriptionPayment, Guid>
{
    /// <summary>
    /// filterText matches any of the payment's text columns; number matches the number exactly. A
    /// null filter adds no condition.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        string? number = null,
        CancellationToken cancellationToken = default);
}
