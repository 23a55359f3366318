/*
 * Request for adding a file note, with every field required and checked by data annotation limits.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ReqSystemAddFileNoteRequest
    {
        /// <summary>
        /// Range starting at 1 rejects 0 and negative request numbers.
        /// </summary>
        [Range(1, Int32.MaxValue)]
        public Int32 RequestNo { get; set; }

        [Required]
        [StringLength(Int32.MaxValue, MinimumLength = 1)]
        public string Precis { get; set; }

        [Required]
        [StringLength(Int32.MaxValue, MinimumLength = 1)]
        public string UploadFileName { get; set; }

        [Required]
        [StringLength(Int32.MaxValue, MinimumLength = 1)]
        public string ValidationKey { get; set; }

        [Required]
        [StringLength(50, MinimumLength = 1)]
        public string ClientName { get; set; }

        /// <summary>
        /// ClientId must be 1 to 9 characters long, and ClientName 1 to 50.
        /// </summary>
        [Required]
        [StringLength(9, MinimumLength = 1)]
        public string ClientId { get; set; }
    }
}
