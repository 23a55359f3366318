/*
 * Defines search criteria: required text, optional register types, date bounds, file indicator and
 * number, precedent type, and a record cap.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class FolioSearchRequest
    {
        /// <summary>
        /// Required together with MinimumLength 1 rejects both null and empty text. The
        /// Int32.MaxValue upper bound sets no real limit.
        /// </summary>
        [Required]
        [StringLength(Int32.MaxValue, MinimumLength = 1)]
        public string SearchText { get; set; }

        public List<string> RegisterTypes { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public string FileInd { get; set; }

        public int? FileNo { get; set; }

        public string PrecedentType { get; set; }

        public int MaxRecords { get; set; }
    }
}
