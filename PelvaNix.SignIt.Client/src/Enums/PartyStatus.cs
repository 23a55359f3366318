/*
 * Party states, from Pending at zero through Voided at eight.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum PartyStatus
    {
        Pending,
        Delivered,
        Signed,
        Declined,
        None,
        AuthenticationFailed,
        NoTagSetUp,
        Skipped,
        Voided
    }
}
