// Stand-in for the user-property type enumeration of the Microsoft Outlook COM interop assembly
// (Microsoft.Office.Interop.Outlook). Only the value the callers use.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlUserPropertyType
    {
        olText = 1
    }
}
