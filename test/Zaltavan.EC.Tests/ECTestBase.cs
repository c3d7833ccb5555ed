/*
 * Starts the EC domain module through ABP for each test, on an in-memory SQLite database and a
 * configuration held in memory, and swaps in a clock that tests can stop. The constructor lays the
 * test's own configuration over the defaults, initializes the application and only then creates
 * the schema. The helpers resolve services and build resource types, resources, subscriptions and
 * payments through the module's own managers, so their checks run as they would in a host. Dispose
 * shuts the application down before disposing it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp;
using Volo.Abp.Modularity;
using Volo.Abp.Timing;
using Zaltavan.EC.EntityFrameworkCore;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

/// <summary>A clock that tests can stop at a given time.</summary>
public class TestClock : IClock
{
    public DateTime? FixedNow { get; set; }

    /// <summary>
    /// While FixedNow is null the clock follows the machine's local time; once it is set, Now stays
    /// at that instant until a test sets it again, so tests can place two actions exactly thirty
    /// seconds apart.
    /// </summary>
    public DateTime Now => FixedNow ?? DateTime.Now;
}

[DependsOn(typeof(ECDomainModule))]
public class ECTestModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Replace removes the module's own IClock registration, and the singleton lifetime means
        // the module and the tests share one TestClock instance.
        context.Services.Replace(ServiceDescriptor.Singleton<IClock, TestClock>());
    }
}

/// <summary>
/// Starts the module as a host does, on its own in-memory SQLite database, for each test.
/// </summary>
public abstract class ECTestBase : IDisposable
{
    protected IAbpApplicationWithInternalServiceProvider Application { get; }

    protected IServiceProvider Services => Application.ServiceProvider;

    /// <summary>
    /// The cast holds only because ECTestModule registered TestClock for IClock; any other
    /// registration would throw InvalidCastException here.
    /// </summary>
    protected TestClock Clock => (TestClock)Services.GetRequiredService<IClock>();

    protected ECTestBase(Dictionary<string, string> configuration = null)
    {
        // These are defaults: the loop below writes the caller's pairs afterwards, so a test that
        // passes ConnectionStrings:Default replaces the in-memory database.
        var values = new Dictionary<string, string>
        {
            ["ConnectionStrings:Default"] = "Data Source=:memory:",
            ["Abp:Telemetry:IsEnabled"] = "false"
        };
        // A null dictionary means no overrides, not an error.
        foreach (var pair in configuration ?? new Dictionary<string, string>())
        {
            values[pair.Key] = pair.Value;
        }

        Application = AbpApplicationFactory.Create<ECTestModule>(options =>
            options.Services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(values).Build()));
        // The modules must be initialized before Services is used, and before the schema is
        // created on the next line.
        Application.Initialize();
        // Builds the tables from the context's model before any test touches a repository.
        ECDbContext.Create(Services, null).Database.EnsureCreated();
    }

    protected T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// Each call inserts a new type under a fresh Guid, using the name for both of its first two
    /// text values.
    /// </summary>
    protected Task<ResourceType> InsertResourceTypeAsync(string name, bool isMustBeSubscribed = false) =>
        Get<IResourceTypeRepository>().InsertAsync(new ResourceType(Guid.NewGuid(), name, name, null, null, isMustBeSubscribed, 0));

    protected async Task<Resource> CreateResourceAsync(string name, decimal? monthlyPrice = null, decimal? annualPrice = null,
        decimal? dailyPrice = null, int? waitingDayAfterExpire = null, Guid? expiringResourceId = null, Guid? resourceTypeId = null)
    {
        // Without a type id, a type named after the resource is inserted first; for example,
        // CreateResourceAsync("Piano") inserts "Piano type" and uses its id.
        resourceTypeId ??= (await InsertResourceTypeAsync(name + " type")).Id;
        return await Get<ResourceManager>().CreateAsync(resourceTypeId.Value, null, null, name, name, null, null, false, 0,
            SubscriptionType.DurationBased, true, monthlyPrice: monthlyPrice, annualPrice: annualPrice, dailyPrice: dailyPrice,
            waitingDayAfterExpire: waitingDayAfterExpire, expiringResourceId: expiringResourceId);
    }

    /// <summary>
    /// By default the subscription is created in Renewal state, already PAID, in CNY and with zero
    /// amounts, through SubscriptionManager so the manager's own checks apply.
    /// </summary>
    protected Task<Subscription> CreateSubscriptionAsync(Guid resourceId, Guid userId, DateTime? beginDateUtc = null,
        DateTime? endDateUtc = null, int? count = null, int? remainingCount = null, Guid? resourceTypeId = null,
        SubscriptionStatus state = SubscriptionStatus.Renewal, bool isInTrialPeriod = false,
        SubscriptionType subscriptionType = SubscriptionType.DurationBased) =>
        Get<SubscriptionManager>().CreateAsync(resourceId, resourceTypeId, userId, "subscription", "Subscription", isInTrialPeriod,
            default, state, true, null, SubscriptionPaymentStatus.PAID, false, null, 0m, 0m, 0m, 0m, "CNY",
            subscriptionType, beginDateUtc, endDateUtc, count: count, remainingCount: remainingCount);

    /// <summary>
    /// Always records an AliPay, monthly, CNY purchase (ResourcePaymentType.Buy) through the
    /// module's payment manager; the caller chooses the amount, state, number, refundability and
    /// the resource dates.
    /// </summary>
    protected Task<SubscriptionPayment> CreatePaymentAsync(Guid subscriptionId, Guid userId, decimal actualAmount,
        SubscriptionPaymentStatus paymentState = SubscriptionPaymentStatus.PAID, string number = null,
        DateTime? resourceBeginDateUtc = null, DateTime? resourceEndDateUtc = null, bool refundable = false,
        DateTime? negativeResourceBeginDateUtc = null, DateTime? negativeResourceEndDateUtc = null) =>
        Get<ISubscriptionPaymentManager>().CreateAsync(subscriptionId, null, userId, number, "order", SubscriptionPaymentGatewayType.AliPay,
            paymentState, PaymentPeriodType.Monthly, actualAmount, null, null, false, null, "CNY", 0m, actualAmount, 0m, null, null,
            ResourcePaymentType.Buy, refundable, null, resourceBeginDateUtc, resourceEndDateUtc,
            negativeResourceBeginDateUtc: negativeResourceBeginDateUtc, negativeResourceEndDateUtc: negativeResourceEndDateUtc);

    /// <summary>
    /// Shutdown runs the modules' shutdown steps while the container is still alive; Dispose then
    /// releases the container.
    /// </summary>
    public void Dispose()
    {
        Application.Shutdown();
        Application.Dispose();
    }
}
