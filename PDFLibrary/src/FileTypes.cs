/*
 * Six named file kinds, as enum values, for use across the library.
 */
namespace PDFLibrary
{
    public enum FileTypes { Title, Index, Folio, FileNote, EmailAttachment, IF }
}
