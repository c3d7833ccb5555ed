/*
 * Declares an ABP domain service that returns a SubscriptionChange for a subscription id and a
 * nullable tenant id.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Zaltavan.EC.Subscriptions;

public interface ISubscriptionChangeManager : IDomainService
{
    Task<SubscriptionChange> GetLatestSubscriptionChangeAsync(Guid? tenantId, Guid subscriptionId);
}
