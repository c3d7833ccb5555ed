/*
 * Pairs a face to face payment with its app user identity record.
 */
using Volo.Abp.Identity;

namespace Zaltavan.EC.FaceToFacePays;

public class FaceToFacePayWithNavigationProperties
{
    public FaceToFacePay FaceToFacePay { get; set; }

    public IdentityUser AppUser { get; set; }
}
