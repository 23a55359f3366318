/*
 * Describes a bring-up item and its derived display values, with DataAnnotations limits that take
 * effect only when a caller runs validation over the object.
 */
using SolriVex.Service.Models.ValidationAttributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace SolriVex.Service.Models
{
    public class BringUp
    {
        public int? BringUpId { get; set; }

        /// <summary>
        /// Required with AllowEmptyStrings false rejects null, empty and whitespace-only text, and
        /// StringLength caps the user at 8 characters.
        /// </summary>
        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string DelegatedUser { get; set; }

        public int Priority { get; set; }

        public string Details { get; set; }

        [ValidSqlDate]
        public DateTime CompleteBy { get; set; }

        /// <summary>
        /// Without Required, null passes, but MinimumLength 1 rejects an empty string; "ABC" passes
        /// and a 21-character number fails.
        /// </summary>
        [StringLength(20, MinimumLength = 1)]
        public string FileNo { get; set; }

        /// <summary>
        /// Required plus a one-character cap means exactly one non-whitespace character is
        /// accepted.
        /// </summary>
        [StringLength(1)]
        [Required(AllowEmptyStrings = false)]
        public string FileInd { get; set; }

        [StringLength(8, MinimumLength = 1)]
        public string ChangeUser { get; set; }

        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string Owner { get; set; }

        public bool ReminderFlag { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? ReminderDateTime { get; set; }

        /// <summary>
        /// MinimumLength 0 adds nothing, so null, "" and up to 4 characters all pass;
        /// NextWorkflowTask below follows the same rule.
        /// </summary>
        [StringLength(4, MinimumLength = 0)]
        public string NextWorkflowEvent { get; set; }

        [StringLength(4, MinimumLength = 0)]
        public string NextWorkflowTask { get; set; }

        public decimal EstimatedTime { get; set; }

        [StringLength(8, MinimumLength = 1)]
        public string OriginalOfficer { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? OriginalCompleteBy { get; set; }

        /// <summary>
        /// AllowEmptyStrings true lets "" pass while null is rejected, so an unset template must be
        /// sent as an empty string rather than null.
        /// </summary>
        [StringLength(4)]
        [Required(AllowEmptyStrings = true)]
        public string OverrideWorkflowTemplate { get; set; }

        public bool ClientWebAccessFlag { get; set; }

        public BringUpDerivedValues DerivedValues { get; set; }
    }

    public class BringUpDerivedValues
    {
        public bool Actioned { get; set; }

        public string ReferenceType { get; set; }

        public string ReferenceName { get; set; }

        public string WorkType { get; set; }
    }
}
