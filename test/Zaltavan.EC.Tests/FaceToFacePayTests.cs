/*
 * Checks that building a FaceToFacePay rejects a missing number and an over-long currency. It then
 * checks that an order stored through the generic repository reads back with its number, amount,
 * payment method and app user unchanged.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Xunit;
using Zaltavan.EC.FaceToFacePays;

namespace Zaltavan.EC.Tests;

public class FaceToFacePayTests : ECTestBase
{
    [Fact]
    public async Task A_face_to_face_payment_order_is_checked_stored_and_read_back()
    {
        // A null number is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => new FaceToFacePay(Guid.NewGuid(), null, 10m, "CNY", default, null, null, null, null, null, null, null, null));
        // A currency of 33 characters is refused with ArgumentException, while "CNY" passes.
        Assert.Throws<ArgumentException>(() => new FaceToFacePay(Guid.NewGuid(), "F1", 10m, new string('C', 33), default, null, null, null, null, null, null, null, null));

        var repository = Get<IRepository<FaceToFacePay, Guid>>();
        // AppUserId is set through the initializer rather than the constructor, so the read-back
        // below also shows that the settable property is stored.
        var pay = await repository.InsertAsync(new FaceToFacePay(Guid.NewGuid(), "F1", 10m, "CNY", default, "Li Lei", "at the desk",
            "Cash", null, null, "Piano", null, null) { AppUserId = Guid.NewGuid() });

        var stored = await repository.GetAsync(pay.Id);
        Assert.Equal("F1", stored.Number);
        Assert.Equal(10m, stored.Amount);
        Assert.Equal("Cash", stored.PaymentMethodName);
        Assert.Equal(pay.AppUserId, stored.AppUserId);
    }
}
