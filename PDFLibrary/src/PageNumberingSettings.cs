using System.Drawing;

namespace PDFLibrary
{
    /// <summary>
    /// The variables that are necessary to enable page numbering with <see cref="MergePDF.WritePageNumbering(string, string, string, bool, string, bool, bool, PageNumberingPosition, int, int, Color, string)"/>
    /// </summary>
    public class PageNumberingSettings
    {
        /// <summary>
        /// The default <see cref="PageNumberingSettings"/>, as they would normally be set when MergePDF.WritePageNumbering is called directly
        /// </summary>
        public static readonly PageNumberingSettings Default = new PageNumberingSettings()
        {
            Font = "Arial",
            FontColor = Color.Black,
            Size = 12,
            Bold = false,
            Italic = false,
            Position = PageNumberingPosition.LowerLeft,
            HorizontalOffset = 12,
            VerticalOffset = 16,
            TextTemplate = "Page [page] of [total]",
            ExcludeIndexPage = false,
        };

        /// <summary>
        /// The name of the font to use (eg: "Arial")
        /// </summary>
        public string Font { get; set; }

        /// <summary>
        /// The color of the page numbering
        /// </summary>
        public Color FontColor { get; set; }

        /// <summary>
        /// The size of the page numbering
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Whether or not the page numbering should be bold
        /// </summary>
        public bool Bold { get; set; }

        /// <summary>
        /// Whether or not the page numbering should be italic
        /// </summary>
        public bool Italic { get; set; }

        /// <summary>
        /// The (virtual) position of the page numbering, this will be mapped to a real spot on the page
        /// </summary>
        public PageNumberingPosition Position { get; set; }

        /// <summary>
        /// An added offset to the page number on the horizontal axis
        /// </summary>
        public int HorizontalOffset { get; set; }

        /// <summary>
        /// An added offset to the page number on the vertical axis
        /// </summary>
        public int VerticalOffset { get; set; }

        /// <summary>
        /// Format of the page numbering, there are two special values: [page], which is replaced with the current page number, and [total],
        /// which is replaced with the total number of pages in the document
        /// </summary>
        public string TextTemplate { get; set; }

        /// <summary>
        /// Determines if the index page should be excluded from page numbering, or not
        /// </summary>
        public bool ExcludeIndexPage { get; set; }
    }
}
