/*
 * Envelope kinds; Standard is value zero, so an unset field holds Standard.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum EnvelopeType
    {
        Standard,
        SeeAndSign
    }
}
