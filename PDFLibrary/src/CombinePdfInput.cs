namespace PDFLibrary
{
    /// <summary>
    /// The variables that should be passed on to the PDFLibrary when combining
    /// multiple pdf's into a single pdf file.
    /// </summary>
    public class CombinePdfInput
    {
        /// <summary>
        /// Folio Number - used for uniquely identifying package
        /// </summary>
        public string FolioNo { get; set; }
        /// <summary>
        /// FileID - the unique row ID to prevent fetching same file multiple times
        /// </summary>
        public int FileId { get; set; }
        /// <summary>
        /// FileName - the full path to the file, including extension
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// NoOfPages - the count of (PDF) pages in this document
        /// </summary>
        public int NoOfpages { get; set; }
        /// <summary>
        /// ParentFileId - used to represent the relationships of linked forms
        /// </summary>
        public int ParentFileId { get; set; }
        /// <summary>
        /// OutlineText - The name that should be shown in the outline for the first
        /// page of this pdf.
        /// </summary>
        public string OutlineText { get; set; }
        /// <summary>
        /// Section - the section this pdf belongs to
        /// </summary>
        public string Section { get; set; }
        /// <summary>
        /// FileType - The type of content that this pdf is.
        /// Used for filtering when sending certain documents to some parties.
        /// </summary>
        public FileTypes FileType { get; set; }
        /// <summary>
        /// Used for printer trays/bins (capture &amp; others)
        /// </summary>
        public int PageLocation { get; set; }
        /// <summary>
        /// Whether the file has been converted to pdf
        /// </summary>
        public bool ConvertedToPdf { get; set; }
        /// <summary>
        /// Used for fetching page-locations in the bookmarks
        /// </summary>
        public int PageLocationForDisplay { get; set; }
        /// <summary>
        /// Mapped strings from InfoType structure to determine whether the PDF
        /// should be coloured (CMYK) or not (RGB)
        /// </summary>
        public string InfoType { get; set; }
    }
}
