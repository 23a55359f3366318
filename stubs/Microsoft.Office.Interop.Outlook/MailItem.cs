// Stand-in for the mail item of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook),
// which no registry serves. Outlook is a whole host program; this plain stand-in only lets the calling code run:
// the item keeps its user properties, recipients and attached files in memory; a new mail is saved to Drafts, and
// sending it raises the application's ItemSend and then files it, sent, in Sent Items. The stand-in has no mail
// server: Outlook's part (a script, a test) delivers a received mail into the Inbox. Saved as a file, the mail is
// written as Outlook writes it, an Outlook message (.msg), by the served MsgKit package. Only the members the callers
// use.
using System;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlSaveAsType { olMSG = 3 }

    public class MailItem : OutlookItem
    {
        private string _body;

        internal override OlDefaultFolders DefaultFolder => Sent ? OlDefaultFolders.olFolderSentMail : OlDefaultFolders.olFolderDrafts;

        public bool Sent { get; private set; }

        /// <summary>The display names of the recipients, separated by semicolons.</summary>
        public string To { get; set; }

        /// <summary>Who sent the mail (set on a mail that arrives: Deliver).</summary>
        public string SenderName { get; set; }

        /// <summary>The mail's text (plain).</summary>
        public string Body { get => _body; set { _body = value; Saved = false; } }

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

        /// <summary>Stand-in only: the mail arrives now from its sender (SenderName) and is filed in the Inbox.</summary>
        public void Deliver()
        {
            Sent = true;
            ReceivedTime = DateTime.Now;
            Delete();
            Folder = Application.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            Save();
        }

        /// <summary>Writes the mail to the file as an Outlook message: its subject, sender, recipients, body and attached files.</summary>
        public void SaveAs(string Path, object Type = null)
        {
            if (Type != null && (OlSaveAsType)Type != OlSaveAsType.olMSG)
                throw new NotSupportedException("The stand-in saves mail only as an Outlook message (olMSG).");
            using (var message = new MsgKit.Email(new MsgKit.Sender("", SenderName ?? ""), Subject ?? "", !Sent))
            {
                foreach (var recipient in (To ?? "").Split(';').Select(r => r.Trim()).Where(r => r.Length > 0))
                    message.Recipients.AddTo(recipient.Contains("@") ? recipient : "", recipient);
                if (Sent) message.SentOn = ReceivedTime.ToUniversalTime();
                message.BodyText = Body ?? "";
                foreach (var file in Attachments.Files)
                    message.Attachments.Add(file);
                message.Save(Path);
            }
        }
    }

    /// <summary>The files attached to a mail (their paths).</summary>
    public class Attachments : MarshalByRefObject
    {
        internal System.Collections.Generic.List<string> Files { get; } = new System.Collections.Generic.List<string>();

        public int Count => Files.Count;

        /// <summary>Attaches the file of that path.</summary>
        public void Add(object Source)
        {
            Files.Add((string)Source);
        }
    }
}
