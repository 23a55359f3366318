/*
 * Party entry for a matter, held as properties whose data-annotation attributes set the limits a
 * validator checks: required non-blank codes, length caps, and a change date within the SQL Server
 * date range.
 */
namespace SolriVex.Service.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.Service.Models.ValidationAttributes;

    public class MatterParty
    {
        public int? MatterPartyID { get; set; }

        public int? MatterNo { get; set; }

        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string PartyType { get; set; }

        [StringLength(9, MinimumLength = 1)]
        [Required(AllowEmptyStrings = false)]
        public string EntityId { get; set; }

        [StringLength(8, MinimumLength = 1)]
        [Required(AllowEmptyStrings = false)]
        public string ChangeUser { get; set; }

        /// <summary>
        /// A null value fails here, but an empty string passes, up to 40 characters.
        /// </summary>
        [StringLength(40)]
        [Required(AllowEmptyStrings = true)]
        public string Remarks { get; set; }

        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }
    }
}
