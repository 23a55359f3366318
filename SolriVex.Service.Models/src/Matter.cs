/*
 * Models a matter with its client, staff, billing and limit settings, plus derived display values;
 * the DataAnnotations limits take effect only when a caller validates the object.
 */
using SolriVex.Service.Models.ValidationAttributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace SolriVex.Service.Models
{
    public class Matter
    {
        /// <summary>
        /// Nullable and unannotated, so validation accepts a matter that has no number yet.
        /// </summary>
        public int? MatterNo { get; set; }

        /// <summary>
        /// Up to 1024 characters; null fails but "" passes, and Details below follows the same
        /// rule.
        /// </summary>
        [StringLength(1024)]
        [Required(AllowEmptyStrings = true)]
        public string MatterDescription { get; set; }

        [StringLength(9)]
        [Required(AllowEmptyStrings = true)]
        public string ReferredBy { get; set; }

        /// <summary>
        /// Null, "" and whitespace-only ids fail, and ids are at most 9 characters, like ReferredBy
        /// above.
        /// </summary>
        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string ClientId { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? DateOpened { get; set; }

        /// <summary>
        /// EstimatedFee, DisbursementLimit and WIPLimit are plain decimals with no range attribute,
        /// so zero and negative values pass.
        /// </summary>
        public decimal EstimatedFee { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string Lawyer { get; set; }

        [StringLength(4)]
        [Required(AllowEmptyStrings = false)]
        public string WorkType { get; set; }

        public decimal DisbursementLimit { get; set; }

        /// <summary>
        /// Null passes, "" fails the one-character minimum, and more than 8 characters fail.
        /// </summary>
        [StringLength(8, MinimumLength = 1)]
        public string ChangeUser { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? DateClosed { get; set; }

        /// <summary>
        /// Required with a one-character cap, so exactly one non-whitespace character passes.
        /// </summary>
        [StringLength(1)]
        [Required(AllowEmptyStrings = false)]
        public string ChargeType { get; set; }

        /// <summary>
        /// WorkUnit, TrustBankAccount, Scale and Partner each reject null, empty and whitespace,
        /// capped at 4, 2, 4 and 8 characters.
        /// </summary>
        [StringLength(4)]
        [Required(AllowEmptyStrings = false)]
        public string WorkUnit { get; set; }

        [StringLength(2)]
        [Required(AllowEmptyStrings = false)]
        public string TrustBankAccount { get; set; }

        [StringLength(4)]
        [Required(AllowEmptyStrings = false)]
        public string Scale { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string Partner { get; set; }

        public decimal WIPLimit { get; set; }

        /// <summary>
        /// From ContactId on, most strings have StringLength only, so null and "" pass while
        /// over-length text fails.
        /// </summary>
        [StringLength(9)]
        public string ContactId { get; set; }

        [StringLength(2)]
        public string SecurityLevel { get; set; }

        [StringLength(9)]
        public string BillingEntity { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? LimitDate { get; set; }

        [StringLength(1024)]
        [Required(AllowEmptyStrings = true)]
        public string Details { get; set; }

        [StringLength(9)]
        public string BillingEntitySystem { get; set; }

        [StringLength(50)]
        public string ClientReference { get; set; }

        [StringLength(4)]
        public string BillingType { get; set; }

        [ValidSqlDate(AllowNull = true)]
        public DateTime? ExpectedBillDate { get; set; }

        [StringLength(2)]
        public string MatterSubStatus { get; set; }

        [StringLength(9)]
        public string AccountTo { get; set; }

        [StringLength(1)]
        public string GSTExempt { get; set; }

        [StringLength(1)]
        public string AlertFlag { get; set; }

        /// <summary>
        /// Non-nullable int, so an unset master matter reads 0.
        /// </summary>
        public int MasterMatterNo { get; set; }

        /// <summary>
        /// Unlike the nullable dates above, ChangeDate has no AllowNull and is DateTime.MinValue
        /// when unset.
        /// </summary>
        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }

        [StringLength(1)]
        public string ReferredByType { get; set; }

        public decimal? Quantum { get; set; }

        [StringLength(8)]
        public string Paralegal { get; set; }

        [StringLength(3)]
        public string SecurityType { get; set; }

        [StringLength(3)]
        public string FeeBasis { get; set; }

        [StringLength(1)]
        public string BillingFrequency { get; set; }

        /// <summary>
        /// Both MatterSubStatus and SubStatus take two characters, and MatterDerivedValues carries
        /// a third, unconstrained SubStatus.
        /// </summary>
        [StringLength(2)]
        public string SubStatus { get; set; }

        public MatterDerivedValues DerivedValues { get; set; }
    }

    public class MatterDerivedValues
    {
        /// <summary>
        /// Lawyer and WorkType repeat names from Matter but carry no attributes here.
        /// </summary>
        public string Lawyer { get; set; }
        public string WorkType { get; set; }

        public string ClientName { get; set; }

        public string SubStatus { get; set; }
    }
}
