// Stand-ins for contracts of services outside this module, which no registry here serves:
// EasyAbp.PaymentService's payment Etos, Volo.Saas's edition seeder and Zaltavan.School's
// leave-school Etos. Written from how src/ uses them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace EasyAbp.PaymentService.Payments
{
    public class PaymentItemEto
    {
        public Guid Id { get; set; }
        public string ItemType { get; set; }
        public string ItemKey { get; set; }
        public decimal OriginalPaymentAmount { get; set; }
    }

    public class PaymentEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public Guid UserId { get; set; }
        public DateTime? CompletionTime { get; set; }
        public DateTime? CanceledTime { get; set; }
        public List<PaymentItemEto> PaymentItems { get; set; } = new();
    }

    public class PaymentCompletedEto
    {
        public PaymentEto Payment { get; set; }

        public PaymentCompletedEto(PaymentEto payment)
        {
            Payment = payment;
        }
    }

    public class PaymentCanceledEto
    {
        public PaymentEto Payment { get; set; }

        public PaymentCanceledEto(PaymentEto payment)
        {
            Payment = payment;
        }
    }
}

namespace Volo.Saas.Editions
{
    public interface IEditionDataSeeder
    {
        /// <summary>Creates the standard edition for the current tenant unless it has one.</summary>
        Task CreateStandardEditionsAsync();
    }

    /// <summary>The editions seeded so far, per tenant; kept in memory.</summary>
    public class EditionStore : ISingletonDependency
    {
        private readonly ConcurrentDictionary<(Guid? TenantId, string DisplayName), bool> _editions = new();

        public bool TryAdd(Guid? tenantId, string displayName) => _editions.TryAdd((tenantId, displayName), true);

        public List<string> GetDisplayNames(Guid? tenantId) =>
            _editions.Keys.Where(edition => edition.TenantId == tenantId).Select(edition => edition.DisplayName).ToList();
    }

    public class EditionDataSeeder : IEditionDataSeeder, ITransientDependency
    {
        public const string StandardEditionName = "Standard";

        private readonly EditionStore _store;
        private readonly ICurrentTenant _currentTenant;

        public EditionDataSeeder(EditionStore store, ICurrentTenant currentTenant)
        {
            _store = store;
            _currentTenant = currentTenant;
        }

        public Task CreateStandardEditionsAsync()
        {
            _store.TryAdd(_currentTenant.Id, StandardEditionName);
            return Task.CompletedTask;
        }
    }
}

namespace Zaltavan.School.Approvals
{
    public class LeaveSchoolCreatedEto
    {
        public Guid? TenantId { get; set; }
        public Guid? UserId { get; set; }
        public bool IsCloseSubscription { get; set; }
        public string StudentFullName { get; set; }
    }

    public class LeaveSchoolUpdatedEto
    {
        public Guid? TenantId { get; set; }
        public Guid? UserId { get; set; }
        public bool IsCloseSubscription { get; set; }
        public string StudentFullName { get; set; }
    }
}
