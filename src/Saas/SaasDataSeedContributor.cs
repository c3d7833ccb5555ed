/*
 * Seeds the standard SaaS editions. The seeding pipeline calls this contributor with a seed
 * context, and it switches the ambient tenant to that context's tenant. It then runs the edition
 * seeder inside a unit of work.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Saas.Editions;

namespace Zaltavan.EC.Saas;

public class SaasDataSeedContributor : IDataSeedContributor, ITransientDependency
{
    private readonly IEditionDataSeeder _editionDataSeeder;
    private readonly ICurrentTenant _currentTenant;

    public SaasDataSeedContributor(IEditionDataSeeder editionDataSeeder, ICurrentTenant currentTenant)
    {
        _editionDataSeeder = editionDataSeeder;
        _currentTenant = currentTenant;
    }

    /// <summary>
    /// The method is virtual so ABP's interceptor can wrap it in the unit of work.
    /// </summary>
    [UnitOfWork]
    public virtual async Task SeedAsync(DataSeedContext context)
    {
        // A null context or a null TenantId seeds on the host side. Disposing the scope restores
        // the tenant that was current before.
        using (_currentTenant.Change(context?.TenantId))
        {
            await _editionDataSeeder.CreateStandardEditionsAsync();
        }
    }
}
