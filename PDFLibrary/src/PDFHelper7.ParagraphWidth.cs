using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Renderer;

namespace PDFLibrary
{
    public partial class PDFHelper7
    {
        private static float GetParagraphWidth(PdfDocument pdfDoc, Paragraph paragraph)
        {
            // Measured like GetParagraphHeight, against the document's renderer: the width the
            // paragraph's text takes on one line.
            return ((ParagraphRenderer)paragraph.CreateRendererSubTree()
                             .SetParent(new Document(pdfDoc).GetRenderer()))
                             .GetMinMaxWidth().GetMaxWidth();
        }
    }
}
