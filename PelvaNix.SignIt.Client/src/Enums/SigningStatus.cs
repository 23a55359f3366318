/*
 * Signing states; AuthenticationFailed is fixed at 51, while the others run from zero.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum SigningStatus
    {
        Pending,
        Delivered,
        Signed,
        Declined,
        None,
        AuthenticationFailed = 51
    }
}
