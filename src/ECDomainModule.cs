using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;
using Zaltavan.EC.EntityFrameworkCore;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC;

/// <summary>
/// The module class: the host names the SQLite connection as ConnectionStrings:Default.
/// </summary>
[DependsOn(typeof(AbpStandInsModule))]
public class ECDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpDbContext<ECDbContext>(context.Services.GetConfiguration().GetConnectionString("Default"));

        // SubscriptionUpdater listens to the updated and deleted events of subscription items.
        context.Services.Configure<AbpDistributedEntityEventOptions>(options => options.Map<SubscriptionItem, SubscriptionItemEto>());
    }
}
