using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using Xunit;
using Zaltavan.EC.EntityFrameworkCore;
using Zaltavan.EC.Resources;

namespace Zaltavan.EC.Tests;

public class PersistenceTests : ECTestBase
{
    [Fact]
    public async Task A_tenant_sees_only_its_own_records_which_are_stamped_on_insert()
    {
        var tenantId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        Clock.FixedNow = new DateTime(2024, 5, 1, 8, 0, 0);
        ResourceType tenantType;
        using (Get<ICurrentTenant>().Change(tenantId))
        using (Get<ICurrentUser>().Change(userId))
        {
            tenantType = await InsertResourceTypeAsync("Tenant type");
            Assert.Equal(new[] { "Tenant type" }, (await Get<IResourceTypeRepository>().GetListAsync()).Select(t => t.Name));
        }

        await InsertResourceTypeAsync("Host type");

        Assert.Equal(new[] { "Host type" }, (await Get<IResourceTypeRepository>().GetListAsync()).Select(t => t.Name));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Get<IResourceTypeRepository>().GetAsync(tenantType.Id));
        using (Get<ICurrentTenant>().Change(tenantId))
        {
            var stored = await Get<IResourceTypeRepository>().GetAsync(tenantType.Id);
            Assert.Equal(tenantId, stored.TenantId);
            Assert.Equal(userId, stored.CreatorId);
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0), stored.CreationTime);
        }
    }

    [Fact]
    public async Task A_deleted_resource_is_kept_marked_as_deleted_and_no_longer_seen()
    {
        var resource = await CreateResourceAsync("Piano");
        Clock.FixedNow = new DateTime(2024, 5, 1, 8, 0, 0);

        await Get<IResourceRepository>().DeleteAsync(resource);

        Assert.Equal(0, await Get<IResourceRepository>().GetCountAsync());
        var row = await ECDbContext.Create(Services, null).Resources.IgnoreQueryFilters().SingleAsync();
        Assert.True(row.IsDeleted);
        Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0), row.DeletionTime);
    }

    [Fact]
    public async Task A_transactional_unit_of_work_keeps_its_writes_only_when_completed()
    {
        var unitOfWorkManager = Get<IUnitOfWorkManager>();
        using (unitOfWorkManager.Begin(isTransactional: true))
        {
            await InsertResourceTypeAsync("Dropped");
            await unitOfWorkManager.Current.SaveChangesAsync();
            Assert.Equal(1, await Get<IResourceTypeRepository>().GetCountAsync());
        }

        Assert.Equal(0, await Get<IResourceTypeRepository>().GetCountAsync());

        using (var unitOfWork = unitOfWorkManager.Begin(isTransactional: true))
        {
            await InsertResourceTypeAsync("Kept");
            await unitOfWork.CompleteAsync();
        }

        Assert.Equal(1, await Get<IResourceTypeRepository>().GetCountAsync());
    }
}
