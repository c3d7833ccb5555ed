// The module of the stand-ins in stubs/: the framework modules that the real host would bring.
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Volo.Abp
{
    public class AbpStandInsModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddLogging();
            context.Services.AddLocalization();
            context.Services.AddMemoryCache();
        }

        /// <summary>
        /// Microsoft's container runs no OnRegistered callback and does no property injection, so the
        /// event handlers are found, and the domain services handed their provider, from the
        /// service collection once every module has registered its services.
        /// </summary>
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            var handlerTypes = services
                .Select(descriptor => descriptor.ImplementationType)
                .Where(type => type != null && type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDistributedEventHandler<>)))
                .Distinct()
                .ToList();
            services.Configure<AbpDistributedEventBusOptions>(options => options.Handlers.AddRange(handlerTypes));

            foreach (var descriptor in services.Where(d => d.ImplementationType?.IsSubclassOf(typeof(DomainService)) == true).ToList())
            {
                var implementationType = descriptor.ImplementationType!;
                services[services.IndexOf(descriptor)] = new ServiceDescriptor(descriptor.ServiceType, provider =>
                {
                    var domainService = (DomainService)ActivatorUtilities.CreateInstance(provider, implementationType);
                    domainService.ServiceProvider = provider;
                    return domainService;
                }, descriptor.Lifetime);
            }
        }
    }
}
