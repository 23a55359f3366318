// Stand-in for the mail item of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook),
// which no registry serves. Outlook is a whole host program; this plain stand-in only lets the calling code run:
// the item keeps its user properties in memory and Save() stores nothing anywhere. Only the members the callers use.
namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem
    {
        public UserProperties UserProperties { get; } = new UserProperties();

        public void Save()
        {
        }
    }
}
