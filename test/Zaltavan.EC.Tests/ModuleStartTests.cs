/*
 * Checks that the test host's dependency-injection container can build every domain manager,
 * checker, gateway store, repository, the database context and the event handlers and updaters. A
 * missing registration fails this one fact before any behavior test needs that service. Each
 * lookup goes through Get from ECTestBase, and a null result fails the assertion.
 */
using System;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.SettingManagement;
using Volo.Abp.Settings;
using Xunit;
using Zaltavan.EC.EntityFrameworkCore;
using Zaltavan.EC.FaceToFacePays;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Storage;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

public class ModuleStartTests : ECTestBase
{
    [Fact]
    public void Every_manager_handler_and_store_resolves()
    {
        // The first group covers the domain services plus the framework services that other tests
        // rely on: data seeding, settings and the distributed bus.
        Assert.NotNull(Get<ResourceManager>());
        Assert.NotNull(Get<ISubscriptionManager>());
        Assert.NotNull(Get<ISubscriptionChangeManager>());
        Assert.NotNull(Get<SubscriptionItemManager>());
        Assert.NotNull(Get<SubscriptionItemChangeManager>());
        Assert.NotNull(Get<SubscriptionItemObserverManager>());
        Assert.NotNull(Get<ISubscriptionPaymentManager>());
        Assert.NotNull(Get<ISubscriptionPaymentPaymentChecker>());
        Assert.NotNull(Get<IPaymentGatewayStore>());
        Assert.NotNull(Get<ITempFileCacheManager>());
        Assert.NotNull(Get<IDataSeeder>());
        Assert.NotNull(Get<ISettingProvider>());
        Assert.NotNull(Get<ISettingManager>());
        Assert.NotNull(Get<IDistributedEventBus>());

        // Repositories include generic ones for FaceToFacePay and IdentityUser. Resolving
        // ECDbContext shows the EF Core module is wired into the test host.
        Assert.NotNull(Get<IResourceRepository>());
        Assert.NotNull(Get<IResourceTypeRepository>());
        Assert.NotNull(Get<IResourceCategoryRepository>());
        Assert.NotNull(Get<IMeasureUnitRepository>());
        Assert.NotNull(Get<ISubscriptionRepository>());
        Assert.NotNull(Get<ISubscriptionItemRepository>());
        Assert.NotNull(Get<ISubscriptionChangeRepository>());
        Assert.NotNull(Get<ISubscriptionItemChangeRepository>());
        Assert.NotNull(Get<ISubscriptionItemObserverRepository>());
        Assert.NotNull(Get<ISubscriptionPaymentRepository>());
        Assert.NotNull(Get<IRepository<FaceToFacePay, Guid>>());
        Assert.NotNull(Get<IRepository<IdentityUser, Guid>>());
        Assert.NotNull(Get<ECDbContext>());

        // Handlers and updaters are requested by their concrete class, so each must be registered
        // under its own type and not just under a handler interface.
        Assert.NotNull(Get<PaymentCreatedEventHandler>());
        Assert.NotNull(Get<PaymentCompletedEventHandler>());
        Assert.NotNull(Get<PaymentCanceledEventHandler>());
        Assert.NotNull(Get<SubscriptionUpdater>());
        Assert.NotNull(Get<SubscriptionChangeUpdater>());
        Assert.NotNull(Get<LeaveSchoolRelevanceUpdater>());
    }
}
