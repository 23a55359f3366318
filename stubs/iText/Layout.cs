// Stand-in for iText 7's iText.Layout (not served): only the members PDFLibrary calls. Paragraphs are
// wrapped at word breaks and measured with PDFsharp's font metrics, and drawn with its XGraphics.
using System;
using System.Collections.Generic;
using System.Linq;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Xobject;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Layout;
using iText.Layout.Minmax;
using iText.Layout.Properties;
using iText.Layout.Renderer;
using PdfSharp.Drawing;

namespace iText.Layout
{
    /// <summary>Lays elements out top to bottom inside 36-point margins, starting a new page when one is full.</summary>
    public class Document
    {
        private const float Margin = 36;
        internal const float DefaultFontSize = 12;
        private readonly PdfDocument _pdfDocument;
        private readonly PageSize _pageSize;
        private PdfPage _page;
        private float _top;

        public Document(PdfDocument pdfDoc) : this(pdfDoc, PageSize.A4) { }

        public Document(PdfDocument pdfDoc, PageSize pageSize)
        {
            _pdfDocument = pdfDoc;
            _pageSize = pageSize;
        }

        internal static PdfFont DefaultFont => PdfFontFactory.CreateFont("Helvetica");

        private XGraphics Room(float height)
        {
            if (_page == null || _top - height < Margin)
            {
                if (_page != null) _pdfDocument.ReleaseGraphics(_page.Page);
                _page = _pdfDocument.AddNewPage(_pageSize);
                _top = _pageSize.GetHeight() - Margin;
            }
            return _pdfDocument.Graphics(_page.Page);
        }

        public Document Add(IBlockElement element)
        {
            var paragraph = (Paragraph)element;
            var font = (paragraph.Font ?? DefaultFont).ToXFont(paragraph.FontSize ?? DefaultFontSize);
            var brush = new XSolidBrush(paragraph.FontColor?.Value ?? XColors.Black);
            var width = _pageSize.GetWidth() - 2 * Margin;
            var lineHeight = (float)font.GetHeight();
            foreach (var line in TextLines.Wrap(paragraph.Content, font, width))
            {
                var graphics = Room(lineHeight);
                graphics.DrawString(line, font, brush, new XRect(Margin, _pageSize.GetHeight() - _top, width, lineHeight), XStringFormats.TopLeft);
                _top -= lineHeight;
            }
            return this;
        }

        /// <summary>An image with a fixed position goes there on the current page; others follow the text.</summary>
        public Document Add(Image image)
        {
            if (image.Left.HasValue)
            {
                image.Draw(Room(0), _pageSize.GetHeight(), image.Left.Value, image.Bottom.Value);
                return this;
            }
            var graphics = Room(image.GetImageScaledHeight());
            image.Draw(graphics, _pageSize.GetHeight(), Margin, _top - image.GetImageScaledHeight());
            _top -= image.GetImageScaledHeight();
            return this;
        }

        public IRenderer GetRenderer() => new DocumentRenderer(DefaultFont, DefaultFontSize);

        /// <summary>Closes the PDF document too, which writes it.</summary>
        public void Close() => _pdfDocument.Close();
    }

    /// <summary>Draws on one page through a PdfCanvas, with the font settings given here.</summary>
    public class Canvas
    {
        private readonly iText.Kernel.Pdf.Canvas.PdfCanvas _canvas;
        private PdfFont _font;
        private Color _fontColor;
        private float? _fontSize;

        public Canvas(iText.Kernel.Pdf.Canvas.PdfCanvas pdfCanvas, Rectangle rootArea) { _canvas = pdfCanvas; }

        public Canvas SetFont(PdfFont font) { _font = font; return this; }
        public Canvas SetFontColor(Color fontColor) { _fontColor = fontColor; return this; }
        public Canvas SetFontSize(float fontSize) { _fontSize = fontSize; return this; }

        /// <summary>One line whose bottom is at y, starting at x (LEFT) or ending at x (RIGHT).</summary>
        public Canvas ShowTextAligned(Paragraph p, float x, float y, TextAlignment textAlign)
        {
            var font = (p.Font ?? _font ?? Document.DefaultFont).ToXFont(p.FontSize ?? _fontSize ?? Document.DefaultFontSize);
            var brush = new XSolidBrush((p.FontColor ?? _fontColor)?.Value ?? XColors.Black);
            var format = textAlign == TextAlignment.RIGHT ? XStringFormats.BottomRight : XStringFormats.BottomLeft;
            _canvas.Graphics.DrawString(p.Content, font, brush, x, _canvas.PageHeight - y, format);
            return this;
        }
    }
}

namespace iText.Layout.Element
{
    public interface IBlockElement { }

    public class Text
    {
        internal readonly string Value;
        public Text(string text) { Value = text; }
    }

    public class Paragraph : IBlockElement
    {
        internal string Content = "";
        internal PdfFont Font;
        internal Color FontColor;
        internal float? FontSize;
        internal Border Border;

        public Paragraph() { }
        public Paragraph(string text) { Content = text; }

        public Paragraph Add(string text) { Content += text; return this; }
        public Paragraph Add(Text text) { Content += text.Value; return this; }
        /// <summary>Paragraphs are drawn without a border; NO_BORDER keeps it so.</summary>
        public Paragraph SetBorder(Border border) { Border = border; return this; }
        public Paragraph SetFont(PdfFont font) { Font = font; return this; }
        public Paragraph SetFontColor(Color fontColor) { FontColor = fontColor; return this; }

        public IRenderer CreateRendererSubTree() => new ParagraphRenderer(this);
    }

    public class Image
    {
        private readonly ImageData _image;
        private readonly PdfFormXObject _form;
        private readonly float _width, _height;
        private float _scale = 1;
        internal float? Left, Bottom;

        public Image(ImageData img) { _image = img; _width = img.GetWidth(); _height = img.GetHeight(); }
        public Image(PdfFormXObject xObject) { _form = xObject; _width = xObject.BBox.GetWidth(); _height = xObject.BBox.GetHeight(); }

        /// <summary>Scales up or down, keeping the proportions, to just fit the box.</summary>
        public Image ScaleToFit(float fitWidth, float fitHeight) { _scale = Math.Min(fitWidth / _width, fitHeight / _height); return this; }
        public float GetImageScaledWidth() => _width * _scale;
        public float GetImageScaledHeight() => _height * _scale;
        public Image SetFixedPosition(float left, float bottom) { Left = left; Bottom = bottom; return this; }

        internal void Draw(XGraphics graphics, float pageHeight, float left, float bottom)
        {
            var picture = _image?.Image ?? _form.Picture?.Image;
            if (picture != null)
                graphics.DrawImage(picture, left, pageHeight - bottom - GetImageScaledHeight(), GetImageScaledWidth(), GetImageScaledHeight());
        }
    }
}

namespace iText.Layout.Borders
{
    public abstract class Border
    {
        public static readonly Border NO_BORDER = null;
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT, RIGHT }
}

namespace iText.Layout.Layout
{
    public class LayoutArea
    {
        private readonly int _pageNumber;
        private readonly Rectangle _bBox;
        public LayoutArea(int pageNumber, Rectangle bBox) { _pageNumber = pageNumber; _bBox = bBox; }
        public int GetPageNumber() => _pageNumber;
        public Rectangle GetBBox() => _bBox;
    }

    public class LayoutContext
    {
        private readonly LayoutArea _area;
        public LayoutContext(LayoutArea area) { _area = area; }
        public LayoutArea GetArea() => _area;
    }

    public class LayoutResult
    {
        private readonly LayoutArea _occupiedArea;
        internal LayoutResult(LayoutArea occupiedArea) { _occupiedArea = occupiedArea; }
        public LayoutArea GetOccupiedArea() => _occupiedArea;
    }
}

namespace iText.Layout.Minmax
{
    public class MinMaxWidth
    {
        private readonly float _minWidth, _maxWidth;
        internal MinMaxWidth(float minWidth, float maxWidth) { _minWidth = minWidth; _maxWidth = maxWidth; }
        /// <summary>The width the content takes when nothing is wrapped.</summary>
        public float GetMaxWidth() => _maxWidth;
    }
}

namespace iText.Layout.Renderer
{
    public interface IRenderer
    {
        IRenderer SetParent(IRenderer parent);
        LayoutResult Layout(LayoutContext layoutContext);
    }

    /// <summary>The document's root: it has no content of its own and hands its font on to its children.</summary>
    public class DocumentRenderer : IRenderer
    {
        internal readonly PdfFont Font;
        internal readonly float FontSize;
        internal DocumentRenderer(PdfFont font, float fontSize) { Font = font; FontSize = fontSize; }

        public IRenderer SetParent(IRenderer parent) => this;

        public LayoutResult Layout(LayoutContext layoutContext)
        {
            var box = layoutContext.GetArea().GetBBox();
            return new LayoutResult(new LayoutArea(layoutContext.GetArea().GetPageNumber(), new Rectangle(box.GetX(), box.GetY() + box.GetHeight(), box.GetWidth(), 0)));
        }
    }

    public class ParagraphRenderer : IRenderer
    {
        private readonly Paragraph _paragraph;
        private DocumentRenderer _parent;

        internal ParagraphRenderer(Paragraph paragraph) { _paragraph = paragraph; }

        public IRenderer SetParent(IRenderer parent) { _parent = parent as DocumentRenderer; return this; }

        private XFont Font => (_paragraph.Font ?? _parent?.Font ?? Document.DefaultFont).ToXFont(_paragraph.FontSize ?? _parent?.FontSize ?? Document.DefaultFontSize);

        /// <summary>Wraps the text at the area's width; the paragraph takes that width and its lines' height, from the top.</summary>
        public LayoutResult Layout(LayoutContext layoutContext)
        {
            var box = layoutContext.GetArea().GetBBox();
            var font = Font;
            var height = TextLines.Wrap(_paragraph.Content, font, box.GetWidth()).Count * (float)font.GetHeight();
            return new LayoutResult(new LayoutArea(layoutContext.GetArea().GetPageNumber(),
                new Rectangle(box.GetX(), box.GetY() + box.GetHeight() - height, box.GetWidth(), height)));
        }

        /// <summary>Least: the widest word; most: the whole text on one line.</summary>
        public MinMaxWidth GetMinMaxWidth()
        {
            var font = Font;
            var words = _paragraph.Content.Split(' ');
            return new MinMaxWidth(words.Max(w => TextLines.Width(w, font)), TextLines.Width(_paragraph.Content, font));
        }
    }

    internal static class TextLines
    {
        private static XGraphics Measure() => XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards);

        internal static float Width(string text, XFont font)
        {
            using (var graphics = Measure()) return (float)graphics.MeasureString(text, font).Width;
        }

        /// <summary>Lines no wider than width, broken at spaces (a longer word stands alone); empty text has none.</summary>
        internal static List<string> Wrap(string text, XFont font, float width)
        {
            var lines = new List<string>();
            if (text.Length == 0) return lines;
            using (var graphics = Measure())
            {
                var words = text.Split(' ');
                var line = words[0];
                foreach (var word in words.Skip(1))
                {
                    if (graphics.MeasureString(line + " " + word, font).Width <= width) line += " " + word;
                    else { lines.Add(line); line = word; }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
