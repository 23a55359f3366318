/*
 * Signing backend choices; DocuSign is zero, the default when unset.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum SigningProvider
    {
        DocuSign,
        InfoSign
    }
}
