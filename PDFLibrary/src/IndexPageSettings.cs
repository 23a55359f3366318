namespace PDFLibrary
{
    /// <summary>
    /// Deals with the positional settings for where an added index page should be inserted in a PDF document
    /// </summary>
    public class IndexPageSettings
    {
        /// <summary>
        /// Set the page to be first page of the PDF document
        /// </summary>
        public bool showAtFront { get; set; }
        /// <summary>
        /// Set the page to be the last page of the PDF document
        /// </summary>
        public bool showAtEnd { get; set; }
        /// <summary>
        /// Set the page to be before an item - used for injecting blank pages
        /// </summary>
        public bool showBeforeItem { get; set; }
        /// <summary>
        /// The position of the page to show before (index: zero-based) - used for inserting blank pages
        /// </summary>
        public int addBeforeItem { get; set; }
        /// <summary>
        /// The page to use as the index page in the merged PDF document
        /// </summary>
        public int pageNum { get; set; }

        /// <summary>
        /// The default values used for inserting a Blank Page when no information is supplied
        /// </summary>
        public static readonly IndexPageSettings Default = new IndexPageSettings()
        {
            showAtFront = true,
            showAtEnd = false,
            addBeforeItem = 1
        };
    }
}
