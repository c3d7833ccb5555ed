/*
 * Collects every SubscriptionUpdatedEto and SubscriptionPaymentPaidEto that the distributed event
 * bus delivers, in the order they arrive, so tests can assert which events the module published.
 * Because it is registered as a singleton, the instance a test resolves is the same one the bus
 * resolves.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

/// <summary>Records the events that the module announces, for the tests to read.</summary>
public class EventRecorder :
    IDistributedEventHandler<SubscriptionUpdatedEto>,
    IDistributedEventHandler<SubscriptionPaymentPaidEto>,
    ISingletonDependency
{
    /// <summary>
    /// Events of both types share this one list, so tests filter by type.
    /// </summary>
    public List<object> Events { get; } = new();

    public Task HandleEventAsync(SubscriptionUpdatedEto eventData)
    {
        Events.Add(eventData);
        return Task.CompletedTask;
    }

    public Task HandleEventAsync(SubscriptionPaymentPaidEto eventData)
    {
        Events.Add(eventData);
        return Task.CompletedTask;
    }
}
