/*
 * Describes a folio entry on a file plus derived version and attachment details; the annotations
 * take effect only when a caller validates the object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SolriVex.Service.Models.ValidationAttributes;

namespace SolriVex.Service.Models
{
    public class Folio
    {
        public int? FolioNo { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string ChangeUser { get; set; }

        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Required plus a one-character cap accepts exactly one non-whitespace character.
        /// </summary>
        [StringLength(1)]
        [Required(AllowEmptyStrings = false)]
        public string FileInd { get; set; }

        public int FileNo { get; set; }

        [ValidSqlDate]
        public DateTime DateOfWriting { get; set; }

        /// <summary>
        /// Null fails, but "" and any length pass, since there is no StringLength.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string Precis { get; set; }

        public bool ClientWebAccessFlag { get; set; }

        public bool ClientWebAccessFlagAttachment { get; set; }

        /// <summary>
        /// No Required, so null passes; a supplied name may be at most 64 characters.
        /// </summary>
        [StringLength(64)]
        public string AttachmentFileNameOverride { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string Author { get; set; }

        /// <summary>
        /// Null, "" and whitespace fail, and a template name over 32 characters fails too.
        /// </summary>
        [StringLength(32)]
        [Required(AllowEmptyStrings = false)]
        public string DocumentTemplate { get; set; }

        public FolioDerivedValues DerivedValues { get; set; }
    }

    public class FolioDerivedValues
    {
        public int VersionNo { get; set; }
        public int OriginalVersionNo { get; set; }

        //Attachments
        public bool HasAttachment { get; set; }
        /// <summary>
        /// Non-nullable, so an unset size reads 0, unlike CWAMatterFolio's nullable AttachmentSize.
        /// </summary>
        public long AttachmentSize { get; set; }
        public string AttachmentFileExtension { get; set; }
        public string AttachmentServer { get; set; }
        public string AttachmentServerAddress { get; set; }
    }
}
