/*
 * Defines a three-way outcome enum for a docx check, and a class pairing a folio id with a renamed
 * flag.
 */
namespace SolriVex.DocumentManagement.Models
{
    public enum FolioAttachmentDocxResult
    {
        NoAction,
        Renamed,
        NeedsRetry
    }

    public class FolioAttachmentDocxCheckResult
    {
        public int FolioId { get; set; }
        public bool Renamed { get; set; }
    }
}
