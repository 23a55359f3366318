// Stand-in for iText 7's iText.Kernel.Pdf (not served): only the members PDFLibrary calls. Documents are
// read, changed and written by PDFsharp; PdfObject and its kinds wrap PDFsharp's low-level objects.
using System;
using System.Collections.Generic;
using System.Linq;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Annot;
using iText.Kernel.Pdf.Navigation;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using Sharp = PdfSharp.Pdf;

namespace iText.Kernel.Pdf
{
    /// <summary>Names the file a document is written to when it is closed.</summary>
    public class PdfWriter : IDisposable
    {
        internal readonly string FileName;
        public PdfWriter(string filename) { FileName = filename; }
        public void Dispose() { }
    }

    /// <summary>Names the file a document is read from; PDFsharp reads it whole when the document opens.</summary>
    public class PdfReader : IDisposable
    {
        internal readonly string FileName;
        public PdfReader(string filename) { FileName = filename; }
        /// <summary>No effect: PDFsharp has no such switch; it opens what its reader can open.</summary>
        public PdfReader SetUnethicalReading(bool unethicalReading) => this;
        public void Dispose() { }
    }

    public class PdfDocument : IDisposable
    {
        internal readonly Sharp.PdfDocument Doc;
        private readonly PdfWriter _writer;
        private readonly Dictionary<Sharp.PdfPage, PdfPage> _pages = new Dictionary<Sharp.PdfPage, PdfPage>();
        private readonly Dictionary<Sharp.PdfPage, XGraphics> _graphics = new Dictionary<Sharp.PdfPage, XGraphics>();
        private bool _closed;

        public PdfDocument(PdfWriter writer)
        {
            FontFiles.Register();
            _writer = writer;
            Doc = new Sharp.PdfDocument();
        }

        /// <summary>Read only: its pages can be copied into other documents.</summary>
        public PdfDocument(PdfReader reader)
        {
            FontFiles.Register();
            Doc = PdfSharp.Pdf.IO.PdfReader.Open(reader.FileName, PdfDocumentOpenMode.Import);
        }

        /// <summary>Changed in place and written to the writer's file on Close.</summary>
        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            FontFiles.Register();
            _writer = writer;
            Doc = PdfSharp.Pdf.IO.PdfReader.Open(reader.FileName, PdfDocumentOpenMode.Modify);
        }

        public int GetNumberOfPages() => Doc.PageCount;

        public PdfPage GetPage(int pageNum) => Wrap(Doc.Pages[pageNum - 1]);

        public PdfPage GetFirstPage() => GetPage(1);

        public PdfPage AddNewPage(PageSize pageSize)
        {
            var page = Doc.AddPage();
            page.Width = XUnit.FromPoint(pageSize.GetWidth());
            page.Height = XUnit.FromPoint(pageSize.GetHeight());
            return Wrap(page);
        }

        private PdfPage Wrap(Sharp.PdfPage page)
        {
            if (!_pages.TryGetValue(page, out var wrapped)) _pages[page] = wrapped = new PdfPage(this, page);
            return wrapped;
        }

        /// <summary>Appends pages pageFrom..pageTo (1-based, inclusive) to toDocument.</summary>
        public void CopyPagesTo(int pageFrom, int pageTo, PdfDocument toDocument)
        {
            for (var i = pageFrom; i <= pageTo; i++) toDocument.Doc.AddPage(Doc.Pages[i - 1]);
        }

        public PdfOutline GetOutlines(bool updateOutlines) => new PdfOutline(Doc.Outlines, null);

        public PdfCatalog GetCatalog() => new PdfCatalog(Doc.Internals.Catalog);

        /// <summary>A trailer holding the document information dictionary under /Info.</summary>
        public PdfDictionary GetTrailer()
        {
            var trailer = new Sharp.PdfDictionary();
            trailer.Elements["/Info"] = Doc.Info;
            return new PdfDictionary(trailer);
        }

        public PdfVersion GetPdfVersion() => new PdfVersion(Doc.Version);

        /// <summary>The one drawing surface of a page, opened over its content until released.</summary>
        internal XGraphics Graphics(Sharp.PdfPage page)
        {
            if (!_graphics.TryGetValue(page, out var graphics))
                _graphics[page] = graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            return graphics;
        }

        internal void ReleaseGraphics(Sharp.PdfPage page)
        {
            if (_graphics.TryGetValue(page, out var graphics)) { graphics.Dispose(); _graphics.Remove(page); }
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            foreach (var page in _graphics.Keys.ToList()) ReleaseGraphics(page);
            if (_writer != null) Doc.Save(_writer.FileName);
            Doc.Close();
        }

        public void Dispose() => Close();
    }

    public class PdfVersion
    {
        private readonly int _version;
        internal PdfVersion(int version) { _version = version; }
        public override string ToString() => $"PDF-{_version / 10}.{_version % 10}";
    }

    public class PdfCatalog
    {
        private readonly Sharp.PdfDictionary _catalog;
        internal PdfCatalog(Sharp.PdfDictionary catalog) { _catalog = catalog; }
        public PdfDictionary GetPdfObject() => new PdfDictionary(_catalog);
    }

    public class PdfPage
    {
        internal readonly PdfDocument Document;
        internal readonly Sharp.PdfPage Page;

        internal PdfPage(PdfDocument document, Sharp.PdfPage page) { Document = document; Page = page; }

        /// <summary>The media box, width and height swapped when the page is turned a quarter.</summary>
        public Rectangle GetPageSizeWithRotation()
        {
            var box = Page.MediaBox;
            var turned = Math.Abs(Page.Rotate) % 180 == 90;
            return new Rectangle((float)box.X1, (float)box.Y1, (float)(turned ? box.Height : box.Width), (float)(turned ? box.Width : box.Height));
        }

        /// <summary>Not applied: the stand-in draws in the page's unrotated coordinates.</summary>
        public PdfPage SetIgnorePageRotationForContent(bool ignorePageRotationForContent) => this;

        public IList<PdfAnnotation> GetAnnotations()
        {
            var annots = Page.Elements.GetArray("/Annots");
            if (annots == null) return new List<PdfAnnotation>();
            return annots.Elements.Select(e => (e as Sharp.Advanced.PdfReference)?.Value ?? e).OfType<Sharp.PdfDictionary>()
                .Select(d => d.Elements.GetName("/Subtype") == "/Link" ? new PdfLinkAnnotation(d) : new PdfAnnotation(d)).ToList();
        }

        public PdfPage AddAnnotation(PdfAnnotation annotation)
        {
            if (annotation.Dict.Reference == null) Document.Doc.Internals.AddObject(annotation.Dict);
            var annots = Page.Elements.GetArray("/Annots");
            if (annots == null) Page.Elements["/Annots"] = annots = new Sharp.PdfArray(Document.Doc);
            annots.Elements.Add(annotation.Dict.Reference);
            annotation.Dict.Elements["/P"] = Page.Reference;
            return this;
        }

        public PdfDictionary GetPdfObject() => new PdfDictionary(Page);
    }

    /// <summary>One level of the bookmark tree; the root holds the document's outline collection.</summary>
    public class PdfOutline
    {
        private readonly Sharp.PdfOutlineCollection _children;
        private readonly Sharp.PdfOutline _outline;

        internal PdfOutline(Sharp.PdfOutlineCollection children, Sharp.PdfOutline outline) { _children = children; _outline = outline; }

        public PdfOutline AddOutline(string title)
        {
            var outline = new Sharp.PdfOutline { Title = title };
            _children.Add(outline);
            return new PdfOutline(outline.Outlines, outline);
        }

        public void AddDestination(PdfDestination destination)
        {
            _outline.DestinationPage = destination.Page.Page;
            _outline.PageDestinationType = Sharp.PdfPageDestinationType.Fit;
        }
    }

    /// <summary>A PDF object: PDFsharp's item, read through references.</summary>
    public class PdfObject
    {
        internal readonly Sharp.PdfItem Item;

        internal PdfObject(Sharp.PdfItem item) { Item = item; }

        internal static PdfObject Wrap(Sharp.PdfItem item)
        {
            if (item is Sharp.Advanced.PdfReference reference) item = reference.Value;
            switch (item)
            {
                case null: return null;
                case Sharp.PdfName name: return new PdfName(name.Value);
                case Sharp.PdfString text: return new PdfString(text);
                case Sharp.PdfDictionary dictionary: return new PdfDictionary(dictionary);
                case Sharp.PdfArray array: return new PdfArray(array);
                default: return new PdfObject(item);
            }
        }

        /// <summary>What a container holds for this object: a reference where it is an indirect object.</summary>
        internal Sharp.PdfItem ToItem() => (Item as Sharp.PdfObject)?.Reference ?? Item;

        public override string ToString() => Item.ToString();
    }

    public class PdfName : PdfObject
    {
        public static readonly PdfName Outlines = new PdfName("/Outlines");
        public static readonly PdfName Info = new PdfName("/Info");
        public static readonly PdfName Link = new PdfName("/Link");
        public static readonly PdfName S = new PdfName("/S");
        public static readonly PdfName URI = new PdfName("/URI");
        public static readonly PdfName GoToR = new PdfName("/GoToR");
        public static readonly PdfName GoTo = new PdfName("/GoTo");
        public static readonly PdfName D = new PdfName("/D");
        public static readonly PdfName Fit = new PdfName("/Fit");
        public static readonly PdfName Paperclip = new PdfName("/Paperclip");

        internal readonly string Value;

        internal PdfName(string value) : base(new Sharp.PdfName(value)) { Value = value; }

        public override bool Equals(object obj) => obj is PdfName other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }

    public class PdfString : PdfObject
    {
        internal PdfString(Sharp.PdfString value) : base(value) { }
        public string ToUnicodeString() => ((Sharp.PdfString)Item).Value;
        public override string ToString() => ((Sharp.PdfString)Item).Value;
    }

    public class PdfDictionary : PdfObject
    {
        internal PdfDictionary(Sharp.PdfDictionary dictionary) : base(dictionary) { }

        private Sharp.PdfDictionary.DictionaryElements Elements => ((Sharp.PdfDictionary)Item).Elements;

        public PdfObject Get(PdfName key) => Wrap(Elements[key.Value]);
        public PdfDictionary GetAsDictionary(PdfName key) => Get(key) as PdfDictionary;
        public PdfString GetAsString(PdfName key) => Get(key) as PdfString;

        public PdfObject Put(PdfName key, PdfObject value)
        {
            var old = Get(key);
            Elements[key.Value] = value.ToItem();
            return old;
        }

        public PdfObject Remove(PdfName key)
        {
            var old = Get(key);
            Elements.Remove(key.Value);
            return old;
        }

        public ICollection<KeyValuePair<PdfName, PdfObject>> EntrySet()
            => Elements.Keys.Select(k => new KeyValuePair<PdfName, PdfObject>(new PdfName(k), Wrap(Elements[k]))).ToList();
    }

    public class PdfArray : PdfObject
    {
        public PdfArray() : base(new Sharp.PdfArray()) { }
        internal PdfArray(Sharp.PdfArray array) : base(array) { }

        public void Add(PdfObject pdfObject) => ((Sharp.PdfArray)Item).Elements.Add(pdfObject.ToItem());
    }
}
