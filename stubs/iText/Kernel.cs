// Stand-in for iText 7's smaller iText.Kernel namespaces (not served): only the members PDFLibrary calls.
// Pages are drawn on with PDFsharp's XGraphics; annotations and embedded files are PDFsharp dictionaries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText.IO.Image;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Wmf;
using iText.Kernel.Pdf.Filespec;
using iText.Kernel.Pdf.Xobject;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Sharp = PdfSharp.Pdf;

namespace iText.Kernel.Geom
{
    /// <summary>x, y is the lower left corner, in points, as PDF counts them.</summary>
    public class Rectangle
    {
        private readonly float _x, _y, _width, _height;
        public Rectangle(float x, float y, float width, float height) { _x = x; _y = y; _width = width; _height = height; }
        public Rectangle(float width, float height) : this(0, 0, width, height) { }
        public float GetX() => _x;
        public float GetY() => _y;
        public float GetWidth() => _width;
        public float GetHeight() => _height;
    }

    public class PageSize : Rectangle
    {
        public static readonly PageSize A4 = new PageSize(595, 842);
        public PageSize(float width, float height) : base(width, height) { }
        public PageSize(Rectangle box) : base(box.GetX(), box.GetY(), box.GetWidth(), box.GetHeight()) { }
        /// <summary>The same size turned a quarter (landscape for portrait).</summary>
        public PageSize Rotate() => new PageSize(GetHeight(), GetWidth());
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal readonly XColor Value;
        internal Color(XColor value) { Value = value; }
    }

    public class DeviceRgb : Color
    {
        public DeviceRgb(System.Drawing.Color color) : base(XColor.FromArgb(color.R, color.G, color.B)) { }
    }
}

namespace iText.Kernel.Font
{
    /// <summary>A TrueType font file; PDFsharp embeds it (with Unicode, so any encoding asked for is covered) where text is drawn with it.</summary>
    public class PdfFont
    {
        internal readonly string FontFile;
        internal PdfFont(string fontFile) { FontFile = fontFile; }
        internal XFont ToXFont(float size) => FontFiles.Font(FontFile, size);
    }

    public static class PdfFontFactory
    {
        /// <summary>A standard font by name, drawn with an installed font file of the same kind.</summary>
        public static PdfFont CreateFont(string fontProgram) => new PdfFont(FontFiles.Standard(fontProgram));

        public static PdfFont CreateFont(string fontProgram, string encoding)
        {
            if (!File.Exists(fontProgram)) throw new IOException("Font file " + fontProgram + " not found.");
            return new PdfFont(fontProgram);
        }
    }

    /// <summary>Hands PDFsharp font files by path: a font's family name here is its file's path.</summary>
    internal sealed class FontFiles : IFontResolver
    {
        private static readonly Dictionary<string, string[]> StandardFiles = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Helvetica", new[] { "arial.ttf", "LiberationSans-Regular.ttf", "DejaVuSans.ttf" } },
            { "Times-Roman", new[] { "times.ttf", "LiberationSerif-Regular.ttf", "DejaVuSerif.ttf" } },
        };

        /// <summary>Done before PDFsharp opens or makes a document, as form fields can ask it for fonts.</summary>
        internal static void Register()
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FontFiles();
        }

        internal static XFont Font(string file, float size)
        {
            Register();
            return new XFont(file, size);
        }

        private static readonly Dictionary<string, string> Found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal static string Standard(string name)
        {
            lock (Found)
            {
                if (!Found.TryGetValue(name, out var file)) Found[name] = file = Find(name);
                return file;
            }
        }

        private static string Find(string name)
        {
            if (!StandardFiles.TryGetValue(name, out var candidates)) throw new ArgumentException("Unknown standard font " + name);
            var dirs = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }.Where(Directory.Exists);
            var files = dirs.SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories)).ToList();
            foreach (var candidate in candidates)
            {
                var file = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), candidate, StringComparison.OrdinalIgnoreCase));
                if (file != null) return file;
            }
            throw new IOException("No installed font file stands in for " + name);
        }

        /// <summary>A family that is no font file (say a form field's default font) is drawn with the Helvetica stand-in.</summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            => new FontResolverInfo(File.Exists(familyName) ? familyName : Standard("Helvetica"));
        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
    }
}

namespace iText.Kernel.Pdf.Navigation
{
    public abstract class PdfDestination
    {
        internal readonly PdfPage Page;
        protected PdfDestination(PdfPage page) { Page = page; }
    }

    public class PdfExplicitDestination : PdfDestination
    {
        private PdfExplicitDestination(PdfPage page) : base(page) { }
        /// <summary>Shows the whole page.</summary>
        public static PdfExplicitDestination CreateFit(PdfPage page) => new PdfExplicitDestination(page);
    }
}

namespace iText.Kernel.Pdf.Annot
{
    public class PdfAnnotation
    {
        internal readonly Sharp.PdfDictionary Dict;
        internal PdfAnnotation(Sharp.PdfDictionary dict) { Dict = dict; }

        public PdfName GetSubtype() => PdfObject.Wrap(Dict.Elements["/Subtype"]) as PdfName;

        public PdfAnnotation SetContents(string contents)
        {
            Dict.Elements["/Contents"] = new Sharp.PdfString(contents);
            return this;
        }
    }

    public class PdfLinkAnnotation : PdfAnnotation
    {
        internal PdfLinkAnnotation(Sharp.PdfDictionary dict) : base(dict) { }
        public PdfDictionary GetAction() => PdfObject.Wrap(Dict.Elements["/A"]) as PdfDictionary;
    }

    public class PdfFileAttachmentAnnotation : PdfAnnotation
    {
        public PdfFileAttachmentAnnotation(Rectangle rect, PdfFileSpec file) : base(new Sharp.PdfDictionary(file.Document))
        {
            Dict.Elements["/Type"] = new Sharp.PdfName("/Annot");
            Dict.Elements["/Subtype"] = new Sharp.PdfName("/FileAttachment");
            Dict.Elements["/Rect"] = new Sharp.PdfArray(file.Document, new Sharp.PdfReal(rect.GetX()), new Sharp.PdfReal(rect.GetY()),
                new Sharp.PdfReal(rect.GetX() + rect.GetWidth()), new Sharp.PdfReal(rect.GetY() + rect.GetHeight()));
            Dict.Elements["/FS"] = file.Spec.Reference;
        }

        public PdfFileAttachmentAnnotation SetIconName(PdfName name)
        {
            Dict.Elements["/Name"] = new Sharp.PdfName(name.Value);
            return this;
        }
    }
}

namespace iText.Kernel.Pdf.Filespec
{
    public class PdfFileSpec
    {
        internal readonly Sharp.PdfDocument Document;
        internal readonly Sharp.PdfDictionary Spec;

        private PdfFileSpec(Sharp.PdfDocument document, Sharp.PdfDictionary spec) { Document = document; Spec = spec; }

        /// <summary>A file specification carrying the file's bytes as an embedded file stream.</summary>
        public static PdfFileSpec CreateEmbeddedFileSpec(PdfDocument doc, string filePath, string description, string fileDisplay, PdfName mimeType, PdfName afRelationshipValue)
        {
            var document = doc.Doc;
            var stream = new Sharp.PdfDictionary(document);
            stream.Elements["/Type"] = new Sharp.PdfName("/EmbeddedFile");
            if (mimeType != null) stream.Elements["/Subtype"] = new Sharp.PdfName(mimeType.Value);
            stream.CreateStream(File.ReadAllBytes(filePath));
            document.Internals.AddObject(stream);

            var embedded = new Sharp.PdfDictionary(document);
            embedded.Elements["/F"] = stream.Reference;
            var spec = new Sharp.PdfDictionary(document);
            spec.Elements["/Type"] = new Sharp.PdfName("/Filespec");
            spec.Elements["/F"] = new Sharp.PdfString(fileDisplay);
            spec.Elements["/UF"] = new Sharp.PdfString(fileDisplay);
            if (description != null) spec.Elements["/Desc"] = new Sharp.PdfString(description);
            if (afRelationshipValue != null) spec.Elements["/AFRelationship"] = new Sharp.PdfName(afRelationshipValue.Value);
            spec.Elements["/EF"] = embedded;
            document.Internals.AddObject(spec);
            return new PdfFileSpec(document, spec);
        }
    }
}

namespace iText.Kernel.Pdf.Xobject
{
    /// <summary>A form: either an empty box or a metafile's picture.</summary>
    public class PdfFormXObject
    {
        internal readonly Rectangle BBox;
        internal readonly WmfImageData Picture;

        public PdfFormXObject(Rectangle bBox) { BBox = bBox; }

        public PdfFormXObject(WmfImageData image, PdfDocument pdfDocument)
        {
            Picture = image;
            BBox = new Rectangle(image.GetWidth(), image.GetHeight());
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    /// <summary>Draws over (after) a page's content through the page's PDFsharp XGraphics.</summary>
    public class PdfCanvas
    {
        internal readonly PdfPage Page;

        public PdfCanvas(PdfPage page) : this(page, false) { }

        public PdfCanvas(PdfPage page, bool wrapOldContent) { Page = page; }

        internal XGraphics Graphics => Page.Document.Graphics(Page.Page);

        internal double PageHeight => Page.Page.Height.Point;

        /// <summary>Places the form with its lower left corner at x, y; an empty form leaves no mark.</summary>
        public PdfCanvas AddXObjectAt(PdfFormXObject form, float x, float y)
        {
            if (form.Picture != null)
                Graphics.DrawImage(form.Picture.Image, x, PageHeight - y - form.BBox.GetHeight(), form.BBox.GetWidth(), form.BBox.GetHeight());
            return this;
        }

        /// <summary>Scales the image to fit the rectangle, keeping its proportions.</summary>
        public PdfCanvas AddImageFittedIntoRectangle(ImageData image, Rectangle rect, bool asInline)
        {
            var scale = Math.Min(rect.GetWidth() / image.GetWidth(), rect.GetHeight() / image.GetHeight());
            double width = image.GetWidth() * scale, height = image.GetHeight() * scale;
            Graphics.DrawImage(image.Image, rect.GetX(), PageHeight - rect.GetY() - height, width, height);
            return this;
        }

        public void Release() => Page.Document.ReleaseGraphics(Page.Page);
    }
}

namespace iText.Kernel.Pdf.Canvas.Wmf
{
    /// <summary>A Windows metafile, played into a picture by System.Drawing.</summary>
    public class WmfImageData : ImageData
    {
        public WmfImageData(string fileName) : base(Render(fileName)) { }

        private static byte[] Render(string fileName)
        {
            using (var metafile = new System.Drawing.Imaging.Metafile(fileName))
            using (var bitmap = new System.Drawing.Bitmap(metafile.Width, metafile.Height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.Clear(System.Drawing.Color.White);
                    graphics.DrawImage(metafile, 0, 0, metafile.Width, metafile.Height);
                }
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}

namespace iText.Kernel.Utils
{
    public class PdfMerger
    {
        private readonly PdfDocument _destination;
        public PdfMerger(PdfDocument pdfDocument) { _destination = pdfDocument; }

        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage)
        {
            from.CopyPagesTo(fromPage, toPage, _destination);
            return this;
        }
    }
}
