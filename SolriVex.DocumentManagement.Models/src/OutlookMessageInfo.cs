/*
 * Describes a message file: its file name, a list of numbered attachments with file and display
 * names, and flags for signing and for removed attachments.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System.Collections.Generic;

    public class OutlookMessageAttachmentInfo
    {
        public int AttachmentNumber { get; set; }
        public string FileName { get; set; }
        public string DisplayName { get; set; }
    }

    public class OutlookMessageInfo
    {
        public string FileName { get; set; }
        public List<OutlookMessageAttachmentInfo> Attachments { get; set; }
        public bool IsSigned { get; set; }
        public bool AttachmentsRemoved { get; set; }
    }
}
