/*
 * Declares the PaymentStatus enum in the face-to-face payments namespace.
 */
namespace Zaltavan.EC.FaceToFacePays;

public enum PaymentStatus
{
}
