/*
 * Exercises the custom query methods of the resource, resource type, category, measure unit and
 * subscription repositories, using data inserted through ECTestBase helpers. Each test seeds a
 * small known set, then checks counts and lists for each filter argument. These cover text match,
 * min and max ranges, sorting strings, paging, and navigation-property joins. A missing related
 * row comes back as null on the joined result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Identity;
using Volo.Abp.Domain.Repositories;
using Xunit;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

public class RepositoryTests : ECTestBase
{
    [Fact]
    public async Task Resources_are_listed_and_counted_through_their_filters_sorting_and_paging()
    {
        // Three courses priced 10, 20 and 30 plus one meal at 20 give results that can be counted
        // by hand.
        var course = await InsertResourceTypeAsync("Course");
        var meal = await InsertResourceTypeAsync("Meal");
        await CreateResourceAsync("Cello", monthlyPrice: 10m, resourceTypeId: course.Id);
        await CreateResourceAsync("Piano", monthlyPrice: 20m, resourceTypeId: course.Id);
        await CreateResourceAsync("Violin", monthlyPrice: 30m, resourceTypeId: course.Id);
        await CreateResourceAsync("Lunch", monthlyPrice: 20m, resourceTypeId: meal.Id);
        var repository = Get<IResourceRepository>();

        Assert.Equal(4, await repository.GetCountAsync());
        // The range 20 to 30 matches Piano, Violin and Lunch, which is 3, so both bounds are
        // inclusive.
        Assert.Equal(3, await repository.GetCountAsync(monthlyPriceMin: 20m, monthlyPriceMax: 30m));
        Assert.Equal(3, await repository.GetCountAsync(resourceTypeId: course.Id));
        // Among courses, "l" occurs in Cello and Violin but not Piano, which gives 2. Lunch is
        // excluded by its type.
        Assert.Equal(2, await repository.GetCountAsync(filterText: "l", resourceTypeId: course.Id));
        // No resource counts as inactive, so the helper creates active resources.
        Assert.Equal(0, await repository.GetCountAsync(isActive: false));
        // Name descending is Violin, Piano, Lunch, Cello. Skipping one and taking two leaves Piano
        // and Lunch.
        Assert.Equal(new[] { "Piano", "Lunch" },
            (await repository.GetListAsync(sorting: "Name desc", maxResultCount: 2, skipCount: 1)).Select(r => r.Name));
        // A price range of exactly 20 picks Piano and Lunch, and ascending name puts Lunch first.
        Assert.Equal(new[] { "Lunch", "Piano" }, (await repository.GetListWithNavigationPropertiesAsync(
            monthlyPriceMin: 20m, monthlyPriceMax: 20m, sorting: "Name")).Select(r => r.Resource.Name));
        Assert.All(await repository.GetListWithNavigationPropertiesAsync(resourceTypeId: meal.Id), r =>
        {
            Assert.Equal("Meal", r.ResourceType.Name);
            // Resources made without a category return a null ResourceCategory rather than being
            // dropped from the join.
            Assert.Null(r.ResourceCategory);
        });
    }

    [Fact]
    public async Task Resource_types_categories_by_parent_and_measure_units_are_listed_and_counted()
    {
        // Only Course is given true, the flag that the isMustBeSubscribed filter matches.
        await InsertResourceTypeAsync("Course", true);
        await InsertResourceTypeAsync("Meal");
        var categories = Get<IResourceCategoryRepository>();
        // Music has no parent, and Strings and Keys, with display orders 2 and 3, are its
        // children.
        var music = await categories.InsertAsync(new ResourceCategory(Guid.NewGuid(), "Music", "Music", null, null, 1));
        await categories.InsertAsync(new ResourceCategory(Guid.NewGuid(), "Strings", "Strings", null, null, 2, music.Id));
        await categories.InsertAsync(new ResourceCategory(Guid.NewGuid(), "Keys", "Keys", null, null, 3, music.Id));
        var units = Get<IMeasureUnitRepository>();
        await units.InsertAsync(new MeasureUnit(Guid.NewGuid(), "Lesson", "Lesson", "L", null, 1));
        await units.InsertAsync(new MeasureUnit(Guid.NewGuid(), "Hour", "Hour", "H", null, 2));

        Assert.Equal(new[] { "Course" }, (await Get<IResourceTypeRepository>().GetListAsync(isMustBeSubscribed: true)).Select(t => t.Name));
        Assert.Equal(1, await Get<IResourceTypeRepository>().GetCountAsync(filterText: "Mea"));
        Assert.Equal(new[] { "Strings", "Keys" }, (await categories.GetListAsync(parentId: music.Id)).Select(c => c.Name));
        Assert.Equal(2, await categories.GetCountAsync(parentId: music.Id));
        // A minimum display order of 3 keeps only Keys, so the minimum is inclusive.
        Assert.Equal(1, await categories.GetCountAsync(parentId: music.Id, displayOrderMin: 3));
        Assert.Equal(new[] { "Hour" }, (await units.GetListAsync(displayOrderMin: 2, displayOrderMax: 2)).Select(u => u.Name));
        Assert.Equal(1, await units.GetCountAsync(alias: "L"));
    }

    [Fact]
    public async Task Subscriptions_are_listed_counted_and_got_with_resource_type_and_user()
    {
        var type = await InsertResourceTypeAsync("Course");
        var resource = await CreateResourceAsync("Piano", resourceTypeId: type.Id);
        // Only withUser has a stored IdentityUser and a resource type. withoutUser points at a
        // random user id with no row, so its AppUser and ResourceType join as null.
        var user = await Get<IRepository<IdentityUser, Guid>>().InsertAsync(new IdentityUser(Guid.NewGuid(), "lilei", "lilei@example.com"));
        var withUser = await CreateSubscriptionAsync(resource.Id, user.Id, remainingCount: 3, resourceTypeId: type.Id);
        var withoutUser = await CreateSubscriptionAsync(resource.Id, Guid.NewGuid(), remainingCount: 8);
        var repository = Get<ISubscriptionRepository>();

        var found = await repository.GetWithNavigationPropertiesAsync(withUser.Id);
        Assert.Equal("Piano", found.Resource.Name);
        Assert.Equal("Course", found.ResourceType.Name);
        Assert.Equal("lilei", found.AppUser.UserName);
        var other = await repository.GetWithNavigationPropertiesAsync(withoutUser.Id);
        Assert.Null(other.AppUser);
        Assert.Null(other.ResourceType);

        Assert.Equal(2, await repository.GetCountAsync(resourceId: resource.Id));
        Assert.Equal(1, await repository.GetCountAsync(appUserId: user.Id));
        // A remaining count of exactly 3 matches withUser only. A minimum of 4 matches only
        // withoutUser, which has 8.
        Assert.Equal(1, await repository.GetCountAsync(remainingCountMin: 3, remainingCountMax: 3));
        Assert.Equal(withoutUser.Id, Assert.Single(await repository.GetListWithNavigationPropertiesAsync(remainingCountMin: 4)).Subscription.Id);
        // Ascending RemainingCount puts 3 before 8, and a page size of one keeps withUser.
        Assert.Equal(new[] { withUser.Id }, (await repository.GetListAsync(sorting: "RemainingCount", maxResultCount: 1)).Select(s => s.Id));
    }
}
