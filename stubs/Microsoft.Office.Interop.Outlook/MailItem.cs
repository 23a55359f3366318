// Stand-in for the mail item of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook),
// which no registry serves. Outlook is a whole host program; this plain stand-in only lets the calling code run:
// the item keeps its user properties in memory; a new mail is saved to Drafts, and sending it raises the
// application's ItemSend and then files it, sent, in Sent Items. Only the members the callers use.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem : OutlookItem
    {
        internal override OlDefaultFolders DefaultFolder => Sent ? OlDefaultFolders.olFolderSentMail : OlDefaultFolders.olFolderDrafts;

        public bool Sent { get; private set; }

        public DateTime ReceivedTime { get; private set; } = None;

        /// <summary>Sends the mail unless an ItemSend handler cancels it.</summary>
        public void Send()
        {
            if (Application != null && !Application.OnItemSend(this)) return;
            Sent = true;
            ReceivedTime = DateTime.Now;
            Delete();
            Save();
        }
    }
}
