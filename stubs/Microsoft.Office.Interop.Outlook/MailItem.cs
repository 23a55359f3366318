// Stand-in for the mail item of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook),
// which no registry serves. Outlook is a whole host program; this plain stand-in only lets the calling code run:
// the item keeps its user properties, recipients and attached files in memory; a new mail is saved to Drafts, and
// sending it raises the application's ItemSend and then files it, sent, in Sent Items. Only the members the callers
// use.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem : OutlookItem
    {
        internal override OlDefaultFolders DefaultFolder => Sent ? OlDefaultFolders.olFolderSentMail : OlDefaultFolders.olFolderDrafts;

        public bool Sent { get; private set; }

        /// <summary>The display names of the recipients, separated by semicolons.</summary>
        public string To { get; set; }

        /// <summary>Who sent the mail (set on a mail that arrived; the stand-in receives none by itself).</summary>
        public string SenderName { get; set; }

        public DateTime ReceivedTime { get; private set; } = None;

        public Attachments Attachments { get; } = new Attachments();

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

    /// <summary>The files attached to a mail (their paths).</summary>
    public class Attachments : MarshalByRefObject
    {
        private readonly System.Collections.Generic.List<string> _files = new System.Collections.Generic.List<string>();

        public int Count => _files.Count;

        /// <summary>Attaches the file of that path.</summary>
        public void Add(object Source)
        {
            _files.Add((string)Source);
        }
    }
}
