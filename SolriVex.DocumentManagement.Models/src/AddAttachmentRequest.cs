namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.DocumentManagement.Models.ValidationAttributes;

    /// <summary>
    /// Validation rules may be defined via attributes for simple consistency rules,
    /// or a Validate(ValidationContext) method for checks that span multiple properties
    /// </summary>
    public class AddAttachmentRequest
    {
        /// <summary>
        /// Required with AllowEmptyStrings rejects only null, so an empty file name passes while
        /// the extension below must have one to five characters.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [StringLength(maximumLength: 64, MinimumLength = 0)]
        public string AttachmentFileName { get; set; }

        [Required]
        [StringLength(maximumLength: 5, MinimumLength = 1)]
        public string AttachmentFileExtension { get; set; }

        public bool AttachmentClientWebAccessVisible { get; set; }

        [StringLength(maximumLength: 128, MinimumLength = 0)]
        public string AttachmenCheckSum { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? AttachmentMailSentOn { get; set; }

        public int FileChunkNo { get; set; }

        public bool FileChunkLast { get; set; }

        /// <summary>
        /// AllowNull is false, so a null LastWriteTimeUtc fails validation even though the type is
        /// nullable.
        /// </summary>
        [ValidSqlDate(AllowNull=false)]
        public DateTime? LastWriteTimeUtc { get; set; }
    }
}
