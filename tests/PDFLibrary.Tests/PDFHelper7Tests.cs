using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PDFLibrary;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using Pig = UglyToad.PdfPig.PdfDocument;
using Sharp = PdfSharp.Pdf;

namespace PDFLibrary.Tests
{
    /// <summary>The instance jobs begin behind the iText licence check, which refuses every key here.</summary>
    public sealed class PDFHelper7Tests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdflib-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string TextPdf(string name, params string[] pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var text in pages) builder.AddPage(595, 842).AddText(text, 12, new PdfPoint(72, 700), font);
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        /// <summary>One page with document properties and one text field, ClientName.</summary>
        private string FormPdf(string name, string value)
        {
            var doc = new Sharp.PdfDocument();
            doc.Info.Title = "Retainer";
            doc.Info.Author = "Ann Lawyer";
            doc.Info.Subject = "Costs agreement";
            var page = doc.AddPage();
            var field = new Sharp.PdfDictionary(doc);
            field.Elements["/Type"] = new Sharp.PdfName("/Annot");
            field.Elements["/Subtype"] = new Sharp.PdfName("/Widget");
            field.Elements["/FT"] = new Sharp.PdfName("/Tx");
            field.Elements["/T"] = new Sharp.PdfString("ClientName");
            field.Elements["/V"] = new Sharp.PdfString(value);
            field.Elements["/DA"] = new Sharp.PdfString("/Helv 12 Tf 0 g");
            field.Elements["/Rect"] = new Sharp.PdfArray(doc, new Sharp.PdfReal(72), new Sharp.PdfReal(700), new Sharp.PdfReal(300), new Sharp.PdfReal(720));
            doc.Internals.AddObject(field);
            page.Elements["/Annots"] = new Sharp.PdfArray(doc, field.Reference);
            var form = new Sharp.PdfDictionary(doc);
            form.Elements["/Fields"] = new Sharp.PdfArray(doc, field.Reference);
            doc.Internals.AddObject(form);
            doc.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
            var path = Path.Combine(_dir, name);
            doc.Save(path);
            return path;
        }

        [Fact]
        public void Constructor_IsRefusedByTheLicenceCheck()
        {
            Assert.ThrowsAny<Exception>(() => new PDFHelper7());
        }

        [Fact]
        public void GetFormProperties_ReadsDocumentPropertiesAndFieldValues_OrReportsAMissingFile()
        {
            var properties = PDFHelper7.GetFormProperties(FormPdf("form.pdf", "Smith"));

            Assert.Equal("", properties.errorText);
            Assert.Equal(new[] { "Retainer", "Ann Lawyer", "Costs agreement" }, new[] { properties.title, properties.author, properties.subject });
            Assert.Equal(new Dictionary<string, string> { { "ClientName", "Smith" } }, properties.staticMergeFields);

            var missing = Path.Combine(_dir, "missing.pdf");
            Assert.Equal($"Input File {missing} doesn't exist", PDFHelper7.GetFormProperties(missing).errorText);
        }

        [Fact]
        public void PageCountAndValidity_AreReadFromTheFile()
        {
            var pdf = TextPdf("three.pdf", "1", "2", "3");
            var text = Path.Combine(_dir, "not-a.pdf");
            File.WriteAllText(text, "plain text");

            Assert.Equal(3, PDFHelper7.GetPDFPageCount(pdf));
            Assert.True(PDFHelper7.ValidPdfDocumentExists(pdf));
            Assert.False(PDFHelper7.ValidPdfDocumentExists(text));
        }
    }
}
