/*
 * Reference entry for a matter; its validation attributes cap string lengths and check the change
 * date against the SQL Server date range.
 */
namespace SolriVex.Service.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.Service.Models.ValidationAttributes;

    public class MatterReference
    {
        public int? MatterRefID { get; set; }

        public int? MatterNo { get; set; }

        /// <summary>
        /// This has no Required attribute, so null passes because StringLength skips nulls, while
        /// an empty string fails the minimum length of 1.
        /// </summary>
        [StringLength(9, MinimumLength = 1)]
        public string ReferenceType { get; set; }

        [StringLength(20, MinimumLength = 1)]
        public string ReferenceCode { get; set; }

        [StringLength(8, MinimumLength = 1)]
        public string ChangeUser { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string Remarks { get; set; }

        [StringLength(400)]
        [Required(AllowEmptyStrings = true)]
        public string Details { get; set; }

        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }
    }
}
