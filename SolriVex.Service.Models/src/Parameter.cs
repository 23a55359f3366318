/*
 * Typed code entry keyed by Type and Code, both required and non-blank, with optional text,
 * numeric and date slots. The text slots accept empty strings but not null, and ParDate may be
 * null or a date in the SQL Server range.
 */
namespace SolriVex.Service.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.Service.Models.ValidationAttributes;

    public class Parameter
    {
        [StringLength(4)]
        [Required(AllowEmptyStrings = false)]
        public string Type { get; set; }

        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string Code { get; set; }

        [StringLength(512)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }

        public bool Visible { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? ParDate { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string ParAcct1 { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string ParDetails1 { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string ParDetails2 { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string ParDetails3 { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string ParDetails4 { get; set; }

        /// <summary>
        /// This is Required without StringLength, so any length is accepted but null still fails.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string ParDetails7 { get; set; }

        /// <summary>
        /// At most one character is allowed; an empty string passes, null does not.
        /// </summary>
        [StringLength(1)]
        [Required(AllowEmptyStrings = true)]
        public string ParFlag { get; set; }

        /// <summary>
        /// The three numbers are non-nullable and unvalidated, so unset values read as 0.
        /// </summary>
        public decimal ParNum1 { get; set; }

        public int ParNum2 { get; set; }

        public decimal ParNum3 { get; set; }

        [StringLength(256)]
        [Required(AllowEmptyStrings = true)]
        public string Parent { get; set; }

        [StringLength(9)]
        [Required(AllowEmptyStrings = true)]
        public string TreeParent { get; set; }
    }
}
