/*
 * Starts the module's application, builds the database straight from the EF Core model, runs the
 * registered seeders, then drives the payment gateway store and the resource and subscription
 * managers, printing what each returns. The steps chain together: the resource needs the inserted
 * resource type's Id, the subscription needs both Ids, and the last lookup asks about the
 * subscription just created.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Data;
using Zaltavan.EC;
using Zaltavan.EC.EntityFrameworkCore;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

// A short host: starts the application with the module on the SQLite file database named in
// appsettings.json, creates the schema, seeds, and calls a few jobs.
using var application = await AbpApplicationFactory.CreateAsync<ECDomainModule>(options =>
    options.Configuration.BasePath = AppContext.BaseDirectory);
await application.InitializeAsync();
var services = application.ServiceProvider;

// EnsureCreatedAsync makes the tables from the model and leaves an existing database as it is. It
// must run before seeding, because the seeders write into those tables.
await ECDbContext.Create(services, null).Database.EnsureCreatedAsync();
await services.GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext());
Console.WriteLine("Schema created and data seeded.");

foreach (var gateway in await services.GetRequiredService<IPaymentGatewayStore>().GetActiveGatewaysAsync())
{
    Console.WriteLine($"Active payment gateway: {gateway.GatewayType} (recurring: {gateway.SupportsRecurringPayments})");
}

var resourceType = await services.GetRequiredService<IResourceTypeRepository>()
    .InsertAsync(new ResourceType(Guid.NewGuid(), "Course", "Course", null, null, true, 1));
var resource = await services.GetRequiredService<ResourceManager>().CreateAsync(
    resourceType.Id, null, null, "Piano", "Piano lessons", null, null, true, 1, SubscriptionType.DurationBased, true,
    monthlyPrice: 300m, annualPrice: 3000m, trialDayCount: 7);
Console.WriteLine($"Resource: {resource.DisplayName}, 3 months cost {resource.GetPaymentAmountOrNull(PaymentPeriodType.OneTimeWith3Month)}, has trial: {resource.HasTrial()}");

var userId = Guid.NewGuid();
var subscriptionManager = services.GetRequiredService<SubscriptionManager>();
// The subscription covers a 30-day window from today's UTC date, with 8 of 8 uses remaining. The
// begin date, end date and remaining count printed next are read back from this call's result.
var subscription = await subscriptionManager.CreateAsync(
    resource.Id, resourceType.Id, userId, "piano", "Piano lessons", false, default, SubscriptionStatus.Renewal, true, null,
    SubscriptionPaymentStatus.PendingPayment, false, null, 300m, 0m, 300m, 0m, "CNY", SubscriptionType.DurationBased,
    DateTime.UtcNow.Date, DateTime.UtcNow.Date.AddDays(30), count: 8, remainingCount: 8);
Console.WriteLine($"Subscription: {subscription.DisplayName} from {subscription.SubscriptionBeginDateUtc:yyyy-MM-dd} to {subscription.SubscriptionEndDateUtc:yyyy-MM-dd}, remaining {subscription.RemainingCount}");

Console.WriteLine($"User holds the resource: {await subscriptionManager.IsExistingSubscriptionAsync(null, resource.Id, userId)}");

// Shuts the modules down before the using declaration disposes the application.
await application.ShutdownAsync();
