// Stand-in for ABP's Volo.Abp.Settings, Volo.Abp.SettingManagement and the setting names of
// Volo.Abp.Localization, which no registry here serves. Stored values live in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Settings;

namespace Volo.Abp.Settings
{
    public class SettingDefinition
    {
        public string Name { get; }
        public string DefaultValue { get; set; }
        public LocalizableString DisplayName { get; set; }
        public LocalizableString Description { get; set; }
        public List<string> Providers { get; } = new();

        public SettingDefinition(string name, string defaultValue = null, LocalizableString displayName = null, LocalizableString description = null)
        {
            Name = name;
            DefaultValue = defaultValue;
            DisplayName = displayName;
            Description = description;
        }

        /// <summary>Limits the value providers that are asked for this setting to the ones named.</summary>
        public SettingDefinition WithProviders(params string[] providers)
        {
            Providers.AddRange(providers);
            return this;
        }
    }

    public interface ISettingDefinitionContext
    {
        void Add(params SettingDefinition[] definitions);
    }

    public interface ISettingDefinitionProvider
    {
        void Define(ISettingDefinitionContext context);
    }

    public abstract class SettingDefinitionProvider : ISettingDefinitionProvider, ITransientDependency
    {
        public abstract void Define(ISettingDefinitionContext context);
    }

    public static class TenantSettingValueProvider
    {
        public const string ProviderName = "T";
    }

    public static class GlobalSettingValueProvider
    {
        public const string ProviderName = "G";
    }

    /// <summary>Reads the value from the host's configuration, under "Settings:{name}".</summary>
    public static class ConfigurationSettingValueProvider
    {
        public const string ProviderName = "C";
    }

    public static class DefaultValueSettingValueProvider
    {
        public const string ProviderName = "D";
    }

    public interface ISettingProvider
    {
        /// <summary>The current tenant's stored value, else the global one, else the default.</summary>
        Task<string> GetOrNullAsync(string name);
    }

    /// <summary>The setting definitions that the container's providers give, and the stored values.</summary>
    public class SettingStore : ISingletonDependency, ISettingDefinitionContext
    {
        private readonly ConcurrentDictionary<(string Name, string ProviderName, Guid? TenantId), string> _values = new();
        private readonly Lazy<Dictionary<string, SettingDefinition>> _definitions;
        private readonly IConfiguration _configuration;

        public SettingStore(IServiceProvider serviceProvider, IConfiguration configuration)
        {
            _configuration = configuration;
            _definitions = new Lazy<Dictionary<string, SettingDefinition>>(() =>
            {
                var definitions = new Dictionary<string, SettingDefinition>();
                Definitions = definitions;
                foreach (var provider in serviceProvider.GetServices<ISettingDefinitionProvider>())
                {
                    provider.Define(this);
                }

                return definitions;
            });
        }

        private Dictionary<string, SettingDefinition> Definitions { get; set; }

        void ISettingDefinitionContext.Add(params SettingDefinition[] definitions)
        {
            foreach (var definition in definitions)
            {
                Definitions[definition.Name] = definition;
            }
        }

        public void SetValue(string name, string providerName, Guid? tenantId, string value) => _values[(name, providerName, tenantId)] = value;

        /// <summary>
        /// Asks the tenant value (when a tenant is given), then, with fallback, the global value, the
        /// configured value and the default, each only where the definition allows that provider.
        /// </summary>
        public string GetOrNull(string name, Guid? tenantId, bool fallback)
        {
            if (!_definitions.Value.TryGetValue(name, out var definition))
            {
                throw new AbpException($"Undefined setting: {name}");
            }

            bool Allows(string providerName) => definition.Providers.Count == 0 || definition.Providers.Contains(providerName);

            if (tenantId.HasValue && Allows(TenantSettingValueProvider.ProviderName) &&
                _values.TryGetValue((name, TenantSettingValueProvider.ProviderName, tenantId), out var tenantValue))
            {
                return tenantValue;
            }

            if (!fallback)
            {
                return null;
            }

            if (Allows(GlobalSettingValueProvider.ProviderName) &&
                _values.TryGetValue((name, GlobalSettingValueProvider.ProviderName, null), out var globalValue))
            {
                return globalValue;
            }

            if (Allows(ConfigurationSettingValueProvider.ProviderName) && _configuration["Settings:" + name] is { } configuredValue)
            {
                return configuredValue;
            }

            return Allows(DefaultValueSettingValueProvider.ProviderName) ? definition.DefaultValue : null;
        }
    }

    public class SettingProvider : ISettingProvider, ITransientDependency
    {
        private readonly SettingStore _store;
        private readonly ICurrentTenant _currentTenant;

        public SettingProvider(SettingStore store, ICurrentTenant currentTenant)
        {
            _store = store;
            _currentTenant = currentTenant;
        }

        /// <summary>
        /// The current user's own value is never asked here, unlike ABP, whose setting provider
        /// checks the user value before the tenant one.
        /// </summary>
        public Task<string> GetOrNullAsync(string name) => Task.FromResult(_store.GetOrNull(name, _currentTenant.Id, true));
    }
}

namespace Volo.Abp.SettingManagement
{
    public interface ISettingManager
    {
        Task<string> GetOrNullForTenantAsync(string name, Guid tenantId, bool fallback = true);

        Task SetGlobalAsync(string name, string value);

        Task SetForTenantAsync(Guid tenantId, string name, string value);
    }

    public class SettingManager : ISettingManager, ITransientDependency
    {
        private readonly SettingStore _store;

        public SettingManager(SettingStore store)
        {
            _store = store;
        }

        public Task<string> GetOrNullForTenantAsync(string name, Guid tenantId, bool fallback = true) =>
            Task.FromResult(_store.GetOrNull(name, tenantId, fallback));

        public Task SetGlobalAsync(string name, string value)
        {
            _store.SetValue(name, GlobalSettingValueProvider.ProviderName, null, value);
            return Task.CompletedTask;
        }

        public Task SetForTenantAsync(Guid tenantId, string name, string value)
        {
            _store.SetValue(name, TenantSettingValueProvider.ProviderName, tenantId, value);
            return Task.CompletedTask;
        }
    }
}

namespace Volo.Abp.Localization
{
    public class LocalizableString
    {
        public Type ResourceType { get; }
        public string Name { get; }

        public LocalizableString(Type resourceType, string name)
        {
            ResourceType = resourceType;
            Name = name;
        }

        public static LocalizableString Create<TResource>(string name) => new(typeof(TResource), name);
    }

    public static class LocalizationSettingNames
    {
        /// <summary>"culture;uiCulture", such as "zh-Hans;zh-Hans".</summary>
        public const string DefaultLanguage = "Abp.Localization.DefaultLanguage";
    }

    public class LocalizationSettingDefinitionProvider : SettingDefinitionProvider
    {
        public override void Define(ISettingDefinitionContext context)
        {
            // No default value is defined here, so the language reads as null unless one is stored
            // or configured; ABP defines this setting with the default "en".
            context.Add(new SettingDefinition(LocalizationSettingNames.DefaultLanguage));
        }
    }
}
