/*
 * Resource record with validation attributes. ResourceNo must be a non-blank code of up to 8
 * characters, the other strings accept empty but not null, and ChangeDate must lie within the SQL
 * Server date range.
 */
namespace SolriVex.Service.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.Service.Models.ValidationAttributes;

    public class Resource
    {
        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string ResourceNo { get; set; }

        /// <summary>
        /// Required rejects only a null list; an empty list passes, and the entries themselves are
        /// not length-checked.
        /// </summary>
        [Required]
        public List<string> SystemAccessTypes { get; set; }

        [StringLength(2)]
        [Required(AllowEmptyStrings = true)]
        public string ResourceType { get; set; }

        [StringLength(3)]
        [Required(AllowEmptyStrings = true)]
        public string WorkUnit { get; set; }

        [StringLength(4)]
        [Required(AllowEmptyStrings = true)]
        public string Location { get; set; }

        [StringLength(9)]
        [Required(AllowEmptyStrings = true)]
        public string ClientForClientWebAccess { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = true)]
        public string ReportingTo { get; set; }

        /// <summary>
        /// This has no attributes, so null, empty or any length passes validation.
        /// </summary>
        public string Password { get; set; }

        [StringLength(30)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }

        /// <summary>
        /// This is non-nullable, so a value left at default(DateTime) falls below
        /// SqlDateTime.MinValue and fails.
        /// </summary>
        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }

        [StringLength(16)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneWork { get; set; }

        [StringLength(5)]
        [Required(AllowEmptyStrings = true)]
        public string Extension { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string EmailAddress { get; set; }

        [StringLength(60)]
        [Required(AllowEmptyStrings = true)]
        public string Position { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string Remarks { get; set; }

        /// <summary>
        /// This is an unvalidated decimal that reads 0 when unset.
        /// </summary>
        public decimal ChargeRate { get; set; }
    }
}
