/*
 * Runs the module with host configuration that switches payment gateways on and off and sets two
 * EC settings. It then checks the services a host supplies: the active gateway list, the EC
 * setting definitions and where their values come from, edition seeding per tenant, and the
 * temporary file cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Volo.Abp.Settings;
using Volo.Saas.Editions;
using Xunit;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Storage;

namespace Zaltavan.EC.Tests;

public class HostServicesTests : ECTestBase
{
    /// <summary>
    /// The gateway test expects both "true" and "True" to turn a gateway on, so AliPay and FreePay
    /// are active while FaceToFacePay and WeChatPay are not.
    /// </summary>
    public HostServicesTests() : base(new Dictionary<string, string>
    {
        ["Payments:AliPay:IsActive"] = "true",
        ["Payments:FaceToFacePay:IsActive"] = "false",
        ["Payments:FreePay:IsActive"] = "True",
        ["Payments:WeChatPay:IsActive"] = "false",
        ["Settings:EC.Subscription.MinimumPaymentPlacementInterval"] = "60",
        ["Settings:EC.Subscription.SubscriptionExpireNotifyDayCount"] = "1"
    })
    {
    }

    [Fact]
    public async Task The_active_payment_gateways_come_from_configuration()
    {
        var gateways = await Get<IPaymentGatewayStore>().GetActiveGatewaysAsync();

        Assert.Equal(new[] { SubscriptionPaymentGatewayType.AliPay, SubscriptionPaymentGatewayType.FreePay },
            gateways.Select(g => g.GatewayType).OrderBy(g => g));
        // None of the gateways that configuration turns on reports support for recurring payments.
        Assert.All(gateways, g => Assert.False(g.SupportsRecurringPayments));
    }

    [Fact]
    public async Task The_EC_settings_give_their_defaults_and_a_tenant_its_own_value()
    {
        // The host's configuration counts only where the definition names no providers.
        Clock.FixedNow = new DateTime(2024, 5, 1, 10, 0, 0);
        var userId = Guid.NewGuid();
        await CreatePaymentAsync(Guid.NewGuid(), userId, 1m);
        // Thirty seconds after the first payment by the same user, a new one is refused under the
        // configured interval of 60.
        Clock.FixedNow = new DateTime(2024, 5, 1, 10, 0, 30);
        Assert.False(await Get<ISubscriptionPaymentManager>().IsMinimumPaymentPlacementIntervalValidAsync(null, userId));

        var tenantId = Guid.NewGuid();
        var provider = Get<ISettingProvider>();
        await Get<ISettingManager>().SetForTenantAsync(tenantId, "EC.Subscription.SubscriptionExpireNotifyDayCount", "3");

        // Outside any tenant, the tenant value 3 is never asked and the configured 1 is ignored,
        // so the definition's default of 7 is read.
        Assert.Equal("7", await provider.GetOrNullAsync("EC.Subscription.SubscriptionExpireNotifyDayCount"));
        Assert.Equal("10", await provider.GetOrNullAsync("EC.Subscription.SubscriptionChargingMode"));
        // This 60 is the definition's default; configuration sets no value for this name.
        Assert.Equal("60", await provider.GetOrNullAsync("EC.Subscription.RegeneratePaymentGuidInterval"));
        // While the tenant is changed, the provider finds the tenant's stored 3 first;
        // SubscriptionChargingMode has no tenant value, so it falls back to its default of 10.
        using (Get<ICurrentTenant>().Change(tenantId))
        {
            Assert.Equal("3", await provider.GetOrNullAsync("EC.Subscription.SubscriptionExpireNotifyDayCount"));
            Assert.Equal("10", await provider.GetOrNullAsync("EC.Subscription.SubscriptionChargingMode"));
        }

        // With fallback off, only a tenant value is asked, and none is stored for this name.
        Assert.Null(await Get<ISettingManager>().GetOrNullForTenantAsync("EC.Subscription.SubscriptionChargingMode", tenantId, false));
        // A name that no definition provider declares throws instead of returning null.
        await Assert.ThrowsAsync<AbpException>(() => provider.GetOrNullAsync("EC.Unknown"));
    }

    [Fact]
    public async Task Seeding_twice_gives_one_standard_edition_per_tenant()
    {
        var tenantId = Guid.NewGuid();
        var seeder = Get<IDataSeeder>();

        // The editions are kept per tenant and name, so the second seeding for this tenant adds
        // nothing, and the host seeding (null tenant) gets an entry of its own.
        await seeder.SeedAsync(new DataSeedContext(tenantId));
        await seeder.SeedAsync(new DataSeedContext(tenantId));
        await seeder.SeedAsync(new DataSeedContext());

        Assert.Equal(new[] { "Standard" }, Get<EditionStore>().GetDisplayNames(tenantId));
        Assert.Equal(new[] { "Standard" }, Get<EditionStore>().GetDisplayNames(null));
    }

    [Fact]
    public async Task File_bytes_are_kept_under_a_token_for_every_instance()
    {
        // Each call resolves the cache again; the bytes are still found under the token, and an
        // unknown token gives null.
        await Get<ITempFileCacheManager>().SetFileAsync("token", new byte[] { 1, 2, 3 });

        Assert.Equal(new byte[] { 1, 2, 3 }, await Get<ITempFileCacheManager>().GetFileAsync("token"));
        Assert.Null(await Get<ITempFileCacheManager>().GetFileAsync("unknown"));
    }
}
