/*
 * Holds a source folio id that must be zero or greater.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class CopyAttachmentRequest
    {
        [Range(0, Int32.MaxValue)]
        public Int32 FromFolioId { get; set; }
    }
}
