/*
 * Links a parent and a child entity by a reason code; each of the three ids must be non-empty and
 * at most 9 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SolriVex.Service.Models
{
    public class EntityRelationship
    {
        public int? RelationshipId { get; set; }
        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string ParentId { get; set; }
        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string ChildId { get; set; }
        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string ReasonId { get; set; }
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string Remarks { get; set; }
        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string ChangeUser { get; set; }
        /// <summary>
        /// ChangeDate is nullable and unannotated, unlike the ValidSqlDate-checked ChangeDate on
        /// Entity.
        /// </summary>
        public DateTime? ChangeDate { get; set; }
    }
}
