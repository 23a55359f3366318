/*
 * Describes a time entry against a matter; Required on Units, Scale and Matter never fails,
 * because value types are never null, so zero passes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SolriVex.Service.Models
{
    public class TimeCost
    {
        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string ActivityCode { get; set; }
        [Required]
        public decimal Units { get; set; }
        [Required]
        public decimal Scale { get; set; }
        [Required]
        public int Matter { get; set; }
        [StringLength(9)]
        [Required(AllowEmptyStrings = false)]
        public string Resource { get; set; }
        /// <summary>
        /// Narrative must be non-blank text of at most 4096 characters, while StartTime and EndTime
        /// are optional with no ordering check.
        /// </summary>
        [StringLength(4096)]
        [Required(AllowEmptyStrings = false)]
        public string Narrative { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
