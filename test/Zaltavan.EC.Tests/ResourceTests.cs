/*
 * Covers creating and updating resources through ResourceManager with their type, category and
 * unit, and the pricing rules on the Resource entity. The first test reads back through
 * GetWithNavigationPropertiesAsync to check both stored fields and joined names. The second builds
 * entities in memory, without the database. It checks amounts per payment period, free and
 * one-time classification, trial eligibility and price comparison.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Tests;

public class ResourceTests : ECTestBase
{
    [Fact]
    public async Task Create_and_update_a_resource_with_its_type_category_and_unit()
    {
        var type = await InsertResourceTypeAsync("Course");
        var category = await Get<IResourceCategoryRepository>().InsertAsync(new ResourceCategory(Guid.NewGuid(), "Music", "Music", null, null, 1));
        var unit = await Get<IMeasureUnitRepository>().InsertAsync(new MeasureUnit(Guid.NewGuid(), "Lesson", "Lesson", null, null, 1));
        var manager = Get<ResourceManager>();

        // Links a stored type, category and unit, and sets monthly and annual prices.
        var resource = await manager.CreateAsync(type.Id, category.Id, unit.Id, "Piano", "Piano lessons", "P", null, true, 2,
            SubscriptionType.DurationBased, true, monthlyPrice: 30m, annualPrice: 300m);
        var stored = await Get<IResourceRepository>().GetWithNavigationPropertiesAsync(resource.Id);
        Assert.Equal("Piano lessons", stored.Resource.DisplayName);
        Assert.Equal(300m, stored.Resource.AnnualPrice);
        Assert.Equal("Course", stored.ResourceType.Name);
        Assert.Equal("Music", stored.ResourceCategory.Name);
        Assert.Equal("Lesson", stored.MeasureUnit.Name);

        // The update passes null for category and unit and omits annualPrice. The reread shows all
        // three cleared, so update replaces optional fields instead of keeping the old ones.
        await manager.UpdateAsync(resource.Id, type.Id, null, null, "Violin", "Violin lessons", null, null, false, 3,
            SubscriptionType.Extent, true, monthlyPrice: 40m);
        var updated = await Get<IResourceRepository>().GetWithNavigationPropertiesAsync(resource.Id);
        Assert.Equal("Violin", updated.Resource.Name);
        Assert.Equal(40m, updated.Resource.MonthlyPrice);
        Assert.Null(updated.Resource.AnnualPrice);
        Assert.Null(updated.ResourceCategory);
        Assert.Null(updated.MeasureUnit);

        // A name made only of spaces is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => manager.CreateAsync(type.Id, null, null, "  ", null, null, null, false, 0,
            SubscriptionType.DurationBased, true));
    }

    [Fact]
    public void Price_rules()
    {
        // Only a monthly price of 30 is set, with 7 trial days.
        var monthly = new Resource(Guid.NewGuid(), Guid.NewGuid(), null, null, "Monthly", "Monthly", null, null, false, 0,
            SubscriptionType.DurationBased, true, monthlyPrice: 30m, trialDayCount: 7);
        // The three-month one-time amount is 3 × 30 = 90, and one month is 30. Recurring monthly
        // and yearly give null here, while GetPaymentAmount throws a plain Exception for the same
        // yearly case.
        Assert.Equal(90m, monthly.GetPaymentAmountOrNull(PaymentPeriodType.OneTimeWith3Month));
        Assert.Equal(30m, monthly.GetPaymentAmount(PaymentPeriodType.OneTimeWithMonth));
        Assert.Null(monthly.GetPaymentAmountOrNull(PaymentPeriodType.Monthly));
        Assert.Null(monthly.GetPaymentAmountOrNull(PaymentPeriodType.OneTimeWithYear));
        Assert.Throws<Exception>(() => monthly.GetPaymentAmount(PaymentPeriodType.OneTimeWithYear));
        Assert.False(monthly.IsFree);
        Assert.False(monthly.IsOneTimeSubscription);
        Assert.True(monthly.HasTrial());

        // With no price at all the resource is free, the trial days alone don't give HasTrial, and
        // HasSamePrice is false even against itself.
        var free = new Resource(Guid.NewGuid(), Guid.NewGuid(), null, null, "Free", "Free", null, null, false, 0,
            SubscriptionType.DurationBased, true, trialDayCount: 7);
        Assert.True(free.IsFree);
        Assert.False(free.HasTrial());
        Assert.False(free.HasSamePrice(free));

        // An explicit price of 0 makes a one-time subscription that is not counted as free and has
        // no trial.
        var oneTime = new Resource(Guid.NewGuid(), Guid.NewGuid(), null, null, "Once", "Once", null, null, false, 0,
            SubscriptionType.DurationBased, true, price: 0m);
        Assert.False(oneTime.IsFree);
        Assert.True(oneTime.IsOneTimeSubscription);
        Assert.False(oneTime.HasTrial());

        // The daily price of 2 differs from monthly, yet HasSamePrice is still true. Adding an
        // annual price of 300 then makes it false, so the daily price is not compared but the
        // annual one is.
        var samePrices = new Resource(Guid.NewGuid(), Guid.NewGuid(), null, null, "Same", "Same", null, null, false, 0,
            SubscriptionType.DurationBased, true, monthlyPrice: 30m, dailyPrice: 2m);
        Assert.True(monthly.HasSamePrice(samePrices));
        samePrices.AnnualPrice = 300m;
        Assert.False(monthly.HasSamePrice(samePrices));
    }
}
