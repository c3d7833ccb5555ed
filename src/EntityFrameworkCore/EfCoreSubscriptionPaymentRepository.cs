/*
 * Counts subscription payments in the EF Core store, narrowed by an optional free-text search and
 * an optional exact number. GetCountAsync takes the base queryable from the ABP repository, passes
 * it through ApplyFilter and runs LongCountAsync, so the filtering and counting happen in the
 * database.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Zaltavan.EC.Payments;

namespace Zaltavan.EC.EntityFrameworkCore;

public class EfCoreSubscriptionPaymentRepository : EfCoreRepository<ECDbContext, SubscriptionPayment, Guid>, ISubscriptionPaymentRepository, ITransientDependency
{
    public EfCoreSubscriptionPaymentRepository(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    public virtual async Task<long> GetCountAsync(
        string filterText = null,
        string number = null,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyFilter(await GetQueryableAsync(), filterText, number);
        return await query.LongCountAsync(cancellationToken);
    }

    /// <summary>
    /// Each WhereIf adds its predicate only when its condition holds, so with both arguments null
    /// every payment is counted. Blank filterText is skipped, but any non-null number, even an
    /// empty one, still forces an exact match.
    /// </summary>
    protected virtual IQueryable<SubscriptionPayment> ApplyFilter(
        IQueryable<SubscriptionPayment> query,
        string filterText = null,
        string number = null)
    {
        // number is matched exactly: the count is used to detect duplicate serial numbers.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Number.Contains(filterText) || e.Description.Contains(filterText) || e.TransactionNumber.Contains(filterText) || e.BillNumber.Contains(filterText) || e.Currency.Contains(filterText) || e.CustomerRemark.Contains(filterText) || e.StaffRemark.Contains(filterText))
            .WhereIf(number != null, e => e.Number == number);
    }
}
