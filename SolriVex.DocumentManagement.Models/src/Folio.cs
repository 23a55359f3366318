/*
 * Folio holds one document register entry, with register, retention, disclosure, workflow, version
 * and attachment properties, checked by data annotation attributes and ValidSqlDate. Both
 * constructors run SetDefaults first, so a new instance starts with values that pass the annotated
 * rules: for example, the date properties hold the current time instead of year 1, which
 * ValidSqlDate rejects. The second constructor then overwrites five identifying properties. The
 * class stores data only; it has no behaviour beyond assigning these defaults.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.DocumentManagement.Models.ValidationAttributes;

    /// <summary>
    /// Validation rules may be defined via attributes for simple consistency rules,
    /// or a Validate(ValidationContext) method for checks that span multiple properties
    /// </summary>
    public class Folio
    {
        /// <summary>
        /// An instance built with no arguments gets the SetDefaults values, including the current
        /// local time in ChangeDate, DateCreated and DateSentReceived.
        /// </summary>
        public Folio()
        {
            SetDefaults();
        }

        /// <summary>
        /// SetDefaults must run first, or these five values would be overwritten by its defaults.
        /// If no documentType is passed, "ZZLETTER" replaces the empty DocumentType that
        /// SetDefaults assigns.
        /// </summary>
        public Folio(string changeUser,
                     string author,
                     string fileInd,
                     int fileNo,
                     string documentType = "ZZLETTER")
        {
            SetDefaults();

            ChangeUser = changeUser;
            Author = author;
            FileInd = fileInd;
            FileNo = fileNo;
            DocumentType = documentType;
        }

        /// <summary>
        /// RetentionDate, BasedOnFolioId, AttachmentFileName, AttachmentFileExtension,
        /// AttachmentCheckSum and AttachmentMailSentOn are not assigned here. On a new instance
        /// they stay null. On a reused instance they keep their earlier values.
        /// </summary>
        public void SetDefaults()
        {
            Id = 0;
            // DateTime.Now lies inside the SQL date range, so ChangeDate passes [ValidSqlDate].
            // Left at default(DateTime), year 1, it would fail.
            ChangeDate = DateTime.Now;
            ChangeUser = "";
            Author = "";
            ClientWebAccess = false;
            Discoverable = false;
            FileInd = "M";
            FileNo = 0;
            Important = false;
            Privileged = false;
            // "I" satisfies the RegisterType rule that allows only I, O or X.
            RegisterType = "I";
            SecurityLevel = "";
            ToFrom = "";
            DocumentType = "";
            InfoType = "";
            DateCreated = DateTime.Now;
            DateSentReceived = DateTime.Now;
            Precis = "";
            Destroyed = false;
            DestroyedDate = null;
            DestroyedByUserId = "";
            Disclosed = false;
            DisclosedDate = null;
            // "U" has length 1, which the Required and StringLength(1, 1) rules on RetentionType
            // demand.
            RetentionType = "U";
            OriginalFolio = true;
            OriginalFolioId = 0;
            VersionNo = 1;
            ArchiveDirectory = string.Empty;
            DateLastMovement = null;
            WorkflowTemplate = string.Empty;
            WorkflowTask = string.Empty;
            WorkflowEvent = string.Empty;
            WorkflowMilestone = false;
            Location = string.Empty;
            MemoAmount = 0;
            PartNo = null;
            NoPrint = false;
            ReferenceNo = string.Empty;
            Status = string.Empty;
            TimeWorked = 0;
            HasAttachment = false;
            AttachmentClientWebAccessVisible = false;
            OverrideFileName = "";
            FileChunkNo = 0;
            // Chunk 0 is flagged as the last chunk, so by default the content is treated as a
            // single piece.
            FileChunkLast = true;
            LastWriteTimeUtc=null;
        }

        public int FileChunkNo { get; set; }

        public bool FileChunkLast { get; set; }

        public DateTime? LastWriteTimeUtc { get; set; }
        
        public int Id { get; set; }

        /// <summary>
        /// Without AllowNull, the attribute rejects any value outside the SQL datetime range,
        /// including an unassigned DateTime.
        /// </summary>
        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }

        public string ChangeUser { get; set; }

        [Required]
        [StringLength(1, MinimumLength = 1)]
        public string FileInd { get; set; }

        public int FileNo { get; set; }

        /// <summary>
        /// AllowEmptyStrings lets "" pass while null still fails validation.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string Precis { get; set; }

        public bool Discoverable { get; set; }

        public string DocumentType { get; set; }

        [Required(AllowEmptyStrings = true)]
        [StringLength(2)]
        public string InfoType { get; set; }

        /// <summary>
        /// RegularExpressionAttribute must match the whole value, and the length must be 1. Only
        /// "I", "O" or "X" pass: "IO" fails, and Required rejects the empty string.
        /// </summary>
        [Required]
        [StringLength(1, MinimumLength = 1)]
        [RegularExpression("[IOX]", ErrorMessage = "The register type field must be (I)nwards, (O)utwards or (X)-Internal")]
        public string RegisterType { get; set; }

        [Required(AllowEmptyStrings = true)]
        [StringLength(2)]
        public string SecurityLevel { get; set; }

        [ValidSqlDate]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// AllowNull lets an absent date pass; a date that is present must still fall in the SQL
        /// range.
        /// </summary>
        [ValidSqlDate(AllowNull = true)]
        public DateTime? DateSentReceived { get; set; }

        public string Author { get; set; }

        public bool ClientWebAccess { get; set; }

        [Required(AllowEmptyStrings = true)]
        public string ToFrom { get; set; }

        public bool Destroyed { get; set; }

        public DateTime? DestroyedDate { get; set; }

        [Required(AllowEmptyStrings = true)]
        [StringLength(8, MinimumLength = 0)]
        public string DestroyedByUserId { get; set; }

        public bool Disclosed { get; set; }

        public DateTime? DisclosedDate { get; set; }

        public bool Privileged { get; set; }

        [Required]
        [StringLength(1, MinimumLength = 1)]
        public string RetentionType { get; set; }

        public DateTime? RetentionDate { get; set; }

        public bool Important { get; set; }

        public int? BasedOnFolioId { get; set; }

        public bool OriginalFolio { get; set; }

        public int OriginalFolioId { get; set; }

        public int VersionNo { get; set; }

        [StringLength(maximumLength: 255, MinimumLength = 0)]
        public string ArchiveDirectory { get; set; }

        public DateTime? DateLastMovement { get; set; }

        [StringLength(maximumLength: 9, MinimumLength = 0)]
        public string WorkflowTemplate { get; set; }

        [StringLength(maximumLength: 4, MinimumLength = 0)]
        public string WorkflowTask { get; set; }

        [StringLength(maximumLength: 4, MinimumLength = 0)]
        public string WorkflowEvent { get; set; }

        public bool WorkflowMilestone { get; set; }

        [StringLength(maximumLength: 4, MinimumLength = 0)]
        public string Location { get; set; }

        public decimal MemoAmount { get; set; }

        public int? PartNo { get; set; }

        public bool NoPrint { get; set; }

        [StringLength(maximumLength: 256, MinimumLength = 0)]
        public string ReferenceNo { get; set; }

        [StringLength(maximumLength: 1, MinimumLength = 0)]
        public string Status { get; set; }

        public int TimeWorked { get; set; }

        public bool HasAttachment { get; set; }

        /// <summary>
        /// No Required attribute and no minimum length are set, so null passes and only values
        /// longer than 64 characters fail.
        /// </summary>
        [StringLength(maximumLength: 64)]
        public string AttachmentFileName { get; set; }

        [StringLength(maximumLength: 5)]
        public string AttachmentFileExtension { get; set; }

        public bool AttachmentClientWebAccessVisible { get; set; }

        [StringLength(maximumLength: 128)]
        public string AttachmentCheckSum { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? AttachmentMailSentOn { get; set; }

        [StringLength(maximumLength: 64)]
        public string OverrideFileName { get; set; }
    }
}
