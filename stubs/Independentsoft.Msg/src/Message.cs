// Stand-in for the Independentsoft.Msg library (not served by any registry): reads an Outlook .msg file
// through the served MsgReader package, with only the members this build's callers use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Storage = MsgReader.Outlook.Storage;
using MsgRecipientType = MsgReader.Outlook.RecipientType;

namespace Independentsoft.Msg
{
    public enum RecipientType { To, Cc, Bcc }

    public class Recipient
    {
        public RecipientType RecipientType { get; internal set; }
        public string SmtpAddress { get; internal set; }
    }

    public class Attachment
    {
        private readonly Storage.Attachment attachment;
        private readonly Storage.Message embedded;

        internal Attachment(object item)
        {
            attachment = item as Storage.Attachment;
            embedded = item as Storage.Message;
        }

        public string FileName
        {
            get { return attachment != null ? attachment.FileName : embedded.FileName; }
        }

        public string LongFileName
        {
            get { return FileName; }
        }

        public string DisplayName
        {
            get { return FileName; }
        }

        public void Save(string path, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                throw new IOException("File already exists: " + path);
            }
            if (attachment != null)
            {
                File.WriteAllBytes(path, attachment.Data);
            }
            else
            {
                embedded.Save(path);
            }
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    public class Message
    {
        private readonly Storage.Message message;

        public Message(string path)
        {
            message = new Storage.Message(path, FileAccess.Read);
        }

        public string SenderName
        {
            get { return message.Sender == null ? null : message.Sender.DisplayName; }
        }

        public DateTime ClientSubmitTime
        {
            get { return message.SentOn.HasValue ? message.SentOn.Value.DateTime : DateTime.MinValue; }
        }

        public string DisplayTo
        {
            get { return Display(MsgRecipientType.To); }
        }

        public string DisplayCc
        {
            get { return Display(MsgRecipientType.Cc); }
        }

        public string DisplayBcc
        {
            get { return Display(MsgRecipientType.Bcc); }
        }

        public string Subject
        {
            get { return message.Subject; }
        }

        public string BodyHtmlText
        {
            get { return message.BodyHtml; }
        }

        public string TransportMessageHeaders
        {
            get { return message.TransportMessageHeaders; }
        }

        public bool HasAttachment
        {
            get { return message.Attachments.Count > 0; }
        }

        public AttachmentCollection Attachments
        {
            get
            {
                var list = new AttachmentCollection();
                list.AddRange(message.Attachments.Select(a => new Attachment(a)));
                return list;
            }
        }

        public IList<Recipient> Recipients
        {
            get
            {
                return message.Recipients
                    .Where(r => r.Type == MsgRecipientType.To || r.Type == MsgRecipientType.Cc || r.Type == MsgRecipientType.Bcc)
                    .Select(r => new Recipient
                    {
                        RecipientType = r.Type == MsgRecipientType.To ? RecipientType.To : r.Type == MsgRecipientType.Cc ? RecipientType.Cc : RecipientType.Bcc,
                        SmtpAddress = r.Email
                    })
                    .ToList();
            }
        }

        private string Display(MsgRecipientType type)
        {
            return string.Join("; ", message.Recipients.Where(r => r.Type == type).Select(r => r.DisplayName ?? r.Email));
        }
    }
}
