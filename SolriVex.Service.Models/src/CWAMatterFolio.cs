/*
 * Carries a folio version's identity, change stamp, precis and attachment details with no
 * validation attributes, so any value, including null strings, passes through.
 */
using System;

namespace SolriVex.Service.Models
{
    public class CWAMatterFolio
    {
        public int Id { get; set; }
        public DateTime ChangeDate { get; set; }
        public string ChangeUser { get; set; }
        public DateTime DateCreated { get; set; }
        public int OriginalVersionId { get; set; }
        public string Precis { get; set; }
        public int VersionNo { get; set; }

        //Attachments
        public bool HasAttachment { get; set; }
        /// <summary>
        /// Nullable here, unlike the non-nullable AttachmentSize in FolioDerivedValues, so a
        /// missing size stays null rather than reading as zero.
        /// </summary>
        public long? AttachmentSize { get; set; }
        public string AttachmentServer { get; set; }
        public string AttachmentServerAddress { get; set; }
        public string AttachmentFileExtension { get; set; }
        public string AttachmentFileNameOverride { get; set; }
    }
}
