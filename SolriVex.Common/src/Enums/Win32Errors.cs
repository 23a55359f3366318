/*
 * Names one Win32 error value as a signed 32-bit enum member.
 */
namespace SolriVex.Common.Enums
{
    public enum Win32Errors
    {
        STG_E_SHAREVIOLATION = -2147287008
    }
}
