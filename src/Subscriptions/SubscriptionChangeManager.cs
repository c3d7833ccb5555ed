/*
 * Domain service over subscription change records, with one lookup: the newest change of a
 * subscription within a given tenant. The constructor takes repository, settings, localization,
 * clock, GUID and event bus services. The lookup itself uses only the change repository together
 * with the CurrentTenant and AsyncExecuter properties of the DomainService base class. The
 * leave-school handlers run the same newest-first query inline.
 */
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;
using Zaltavan.EC.Localization;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Guids;
using Volo.Abp.Identity;
using Volo.Abp.Linq;
using Volo.Abp.SettingManagement;
using Volo.Abp.Settings;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.MultiTenancy;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Zaltavan.EC.Subscriptions;

public class SubscriptionChangeManager : DomainService, ISubscriptionChangeManager
{
    private readonly ISubscriptionRepository _subscriptionRepository;
    private readonly IRepository<Resource, Guid> _resourceRepository;
    private readonly IRepository<ResourceType, Guid> _resourceTypeRepository;
    private readonly IRepository<IdentityUser, Guid> _appUserRepository;
    private readonly IRepository<SubscriptionChange, Guid> _subscriptionChangeRepository;
    private readonly IUnitOfWorkManager _unitOfWorkManager;
    private readonly IStringLocalizer<ECResource> _localizer;
    private readonly ICurrentTenant _currentTenant;
    private readonly IGuidGenerator _guidGenerator;
    private readonly IClock _clock;
    private readonly IAsyncQueryableExecuter _asyncExecuter;
    private readonly ISettingProvider _settingProvider;
    private readonly ISettingManager _settingManager;
    private readonly IDistributedEventBus _distributedEventBus;

    public SubscriptionChangeManager(
        ISubscriptionRepository subscriptionRepository,
        IRepository<Resource, Guid> resourceRepository,
        IRepository<ResourceType, Guid> resourceTypeRepository,
        IRepository<SubscriptionChange, Guid> subscriptionChangeRepository,
        IStringLocalizer<ECResource> localizer,
        ICurrentTenant currentTenant,
        IGuidGenerator guidGenerator,
        IClock clock,
        IAsyncQueryableExecuter asyncExecuter,
        IUnitOfWorkManager unitOfWorkManager,
        ISettingProvider settingProvider,
        ISettingManager settingManager,
        IDistributedEventBus distributedEventBus)
    {
        _subscriptionRepository = subscriptionRepository;
        _resourceRepository = resourceRepository;
        _resourceTypeRepository = resourceTypeRepository;
        _subscriptionChangeRepository = subscriptionChangeRepository;
        _localizer = localizer;
        _currentTenant = currentTenant;
        _guidGenerator = guidGenerator;
        _clock = clock;
        _asyncExecuter = asyncExecuter;
        _unitOfWorkManager = unitOfWorkManager;
        _settingProvider = settingProvider;
        _settingManager = settingManager;
        _distributedEventBus = distributedEventBus;
    }

    /// <summary>
    /// [UnitOfWork] wraps the call in a unit of work when none is active. Inside the tenant scope,
    /// the subscription's change records are ordered by CreationTime with the newest first, and the
    /// first is returned. The result is null when the subscription has none. The caller's tenant is
    /// restored when the scope ends.
    /// </summary>
    [UnitOfWork]
    public virtual async Task<SubscriptionChange> GetLatestSubscriptionChangeAsync(Guid? tenantId, Guid subscriptionId)
    {
        using (CurrentTenant.Change(tenantId))
        {
            var queryable = (await _subscriptionChangeRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == subscriptionId);
            queryable = queryable.OrderByDescending(x => x.CreationTime);

            return await AsyncExecuter.FirstOrDefaultAsync(queryable);
        }
    }
}
