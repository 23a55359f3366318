using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PDFLibrary;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using Pig = UglyToad.PdfPig.PdfDocument;
using Sharp = PdfSharp.Pdf;

namespace PDFLibrary.Tests
{
    /// <summary>
    /// PDFHelper7's constructor loads the product's embedded iText key, which the repository does not hold, so it stops
    /// there; the instance jobs begin behind that check, on a helper created without running its constructor.
    /// </summary>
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

        private static PDFHelper7 BehindTheLicenceCheck() => (PDFHelper7)FormatterServices.GetUninitializedObject(typeof(PDFHelper7));

        [Fact]
        public void Constructor_StopsAtTheMissingEmbeddedLicenceKey()
        {
            var e = Assert.Throws<InvalidOperationException>(() => new PDFHelper7());
            Assert.Contains("no matching element", e.Message);
        }

        /// <summary>An index page whose link points (xxxPAGE=n) at page n of the combined document.</summary>
        private string IndexPdf(string name, int page)
        {
            var doc = new Sharp.PdfDocument();
            var pdfPage = doc.AddPage();
            var action = new Sharp.PdfDictionary(doc);
            action.Elements["/S"] = new Sharp.PdfName("/URI");
            action.Elements["/URI"] = new Sharp.PdfString("lnkPAGE=" + page);
            var link = new Sharp.PdfDictionary(doc);
            link.Elements["/Type"] = new Sharp.PdfName("/Annot");
            link.Elements["/Subtype"] = new Sharp.PdfName("/Link");
            link.Elements["/Rect"] = new Sharp.PdfArray(doc, new Sharp.PdfReal(72), new Sharp.PdfReal(700), new Sharp.PdfReal(300), new Sharp.PdfReal(720));
            link.Elements["/A"] = action;
            doc.Internals.AddObject(link);
            pdfPage.Elements["/Annots"] = new Sharp.PdfArray(doc, link.Reference);
            var path = Path.Combine(_dir, name);
            doc.Save(path);
            return path;
        }

        [Fact]
        public void Combine_CopiesPagesWithBookmarksIndexLinksAttachmentsAndPageNumbers()
        {
            // The page numbers' font is looked up among the user's installed fonts (the Windows per-user folder under
            // the local application data folder).
            var fonts = Directory.CreateDirectory(Path.Combine(_dir, "data", "Microsoft", "Windows", "Fonts")).FullName;
            File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(fonts, "DejaVuSans.ttf"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_dir, "data"));
            var note = Path.Combine(_dir, "note.txt");
            File.WriteAllText(note, "file note");
            var files = new List<CombinePdfInput>
            {
                new CombinePdfInput { FileName = IndexPdf("index.pdf", 3), FileType = FileTypes.Index, PageLocation = 1, NoOfpages = 1, OutlineText = "Index", FolioNo = "7", FileId = 1 },
                new CombinePdfInput { FileName = TextPdf("letter.pdf", "Dear Sir", "Yours"), FileType = FileTypes.Folio, Section = "Letters", OutlineText = "Letter", PageLocation = 2, NoOfpages = 2, FolioNo = "8", FileId = 2 },
                new CombinePdfInput { FileName = note, FileType = FileTypes.FileNote, Section = "Letters", OutlineText = "Note", PageLocation = 4, NoOfpages = 1, FolioNo = "9", FileId = 3 },
            };
            var output = Path.Combine(_dir, "brief.pdf");
            var settings = new PageNumberingSettings { Font = "DejaVu Sans", FontColor = System.Drawing.Color.Black, Size = 10, TextTemplate = "Page [page] of [total]", ExcludeIndexPage = true };

            var results = BehindTheLicenceCheck().Combine(files, output, _dir, true, true, true, settings);

            Assert.Equal(new[] { 1, 2, 1 }, results.Results.Select(r => r.PageCount));
            Assert.All(results.Results, r => Assert.True(r.FileInserted));
            using (var pig = Pig.Open(output))
            {
                Assert.Equal(4, pig.NumberOfPages);
                Assert.True(pig.TryGetBookmarks(out var bookmarks));
                Assert.Equal(new[] { "Index", "Letters" }, bookmarks.Roots.Select(b => b.Title));
                Assert.Equal(new[] { "Letter", "Note" }, bookmarks.Roots[1].Children.Select(b => b.Title));
                Assert.Contains("Page 1 of 3", pig.GetPage(2).Text);
                Assert.Contains("Page 3 of 3", pig.GetPage(4).Text);
                Assert.DoesNotContain("Page", pig.GetPage(1).Text);
                Assert.Contains(pig.GetPage(4).ExperimentalAccess.GetAnnotations(), a => a.Type == UglyToad.PdfPig.Annotations.AnnotationType.FileAttachment);
            }
            var merged = PdfSharp.Pdf.IO.PdfReader.Open(output, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            var goTo = merged.Pages[0].Annotations[0].Elements.GetDictionary("/A");
            Assert.Equal("/GoTo", goTo.Elements.GetName("/S"));
            Assert.Equal(merged.Pages[2].Reference, goTo.Elements.GetArray("/D").Elements[0]);
            // The note's wrapper PDF is not left beside it.
            Assert.Equal(new[] { "brief.pdf", "index.pdf", "letter.pdf", "note.txt" }, Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void Split_WritesEachPageRange_AndRefusesARangePastTheLastPage()
        {
            var pdf = TextPdf("deed.pdf", "one", "two", "three");
            var first = Path.Combine(_dir, "first.pdf");
            var rest = Path.Combine(_dir, "rest.pdf");
            var helper = BehindTheLicenceCheck();

            var results = helper.Split(pdf, new List<SplitInput> { new SplitInput { fileName = first, pageStart = 1, pageEnd = 1 }, new SplitInput { fileName = rest, pageStart = 2, pageEnd = 3 } });

            Assert.All(results.results, r => Assert.True(r.created));
            Assert.Equal(1, PDFHelper7.GetPDFPageCount(first));
            using (var pig = Pig.Open(rest)) Assert.Equal(new[] { "two", "three" }, pig.GetPages().Select(p => p.Text));
            Assert.Throws<ApplicationException>(() => helper.Split(pdf, new List<SplitInput> { new SplitInput { fileName = rest, pageStart = 2, pageEnd = 4 } }));
        }

        [Fact]
        public void Merge_FillsTheFormFieldsItHas_AndSkipsOthers()
        {
            var output = Path.Combine(_dir, "filled.pdf");
            var input = new MergeInput(FormPdf("template.pdf", ""), output);
            input.staticMergeFields["ClientName"] = "Jones";
            input.staticMergeFields["Unknown"] = "x";

            var results = BehindTheLicenceCheck().Merge(input);

            Assert.Equal(new[] { "ClientName" }, results.results.Select(r => r.fieldName));
            Assert.True(results.results[0].merged);
            Assert.Equal("Jones", PDFHelper7.GetFormProperties(output).staticMergeFields["ClientName"]);
        }

        [Fact]
        public void Merge_WritesATemplateWithoutAForm_WithNoFieldResults()
        {
            var output = Path.Combine(_dir, "plain-out.pdf");
            var input = new MergeInput(TextPdf("plain.pdf", "Dear Sir"), output);
            input.staticMergeFields["ClientName"] = "Jones";

            var results = BehindTheLicenceCheck().Merge(input);

            Assert.Empty(results.results);
            using (var pig = Pig.Open(output)) Assert.Contains("Dear Sir", pig.GetPage(1).Text);
        }

        [Fact]
        public void TextAndImageFiles_BecomePdfs()
        {
            var text = Path.Combine(_dir, "memo.txt");
            File.WriteAllLines(text, new[] { "First line", "", "Last line" });
            var png = Path.Combine(_dir, "scan.png");
            using (var bitmap = new System.Drawing.Bitmap(900, 600)) bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            var helper = BehindTheLicenceCheck();
            var textPdf = Path.Combine(_dir, "memo.pdf");

            Assert.True(helper.ConvertTextFileToPDF(text, textPdf));
            Assert.True(helper.TryConvertImage(png, out var imagePdf));
            Assert.False(helper.TryConvertImage(text, out var none));

            using (var pig = Pig.Open(textPdf)) Assert.Contains("Last line", pig.GetPage(1).Text);
            using (var pig = Pig.Open(imagePdf))
            {
                // A wide image goes on a landscape A4 page.
                Assert.True(pig.GetPage(1).Width > pig.GetPage(1).Height);
                Assert.Single(pig.GetPage(1).GetImages());
            }
            Assert.Null(none);

            // A TIFF's pages pass through JPEGs beside it, which leave a file of the user's in that folder alone.
            var tiff = Path.Combine(_dir, "fax.tif");
            using (var bitmap = new System.Drawing.Bitmap(300, 400)) bitmap.Save(tiff, System.Drawing.Imaging.ImageFormat.Tiff);
            File.WriteAllText(Path.Combine(_dir, "0.jpg"), "the user's own file");
            Assert.True(helper.TryConvertImage(tiff, out var tiffPdf));
            using (var pig = Pig.Open(tiffPdf)) Assert.Single(pig.GetPage(1).GetImages());
            Assert.Equal("the user's own file", File.ReadAllText(Path.Combine(_dir, "0.jpg")));
            Assert.Equal(new[] { "0.jpg" }, Directory.GetFiles(_dir, "*.jpg").Select(Path.GetFileName));
        }

        [Fact]
        public void GetFormProperties_ReadsDocumentPropertiesAndFieldValues_NoneWithoutAForm_OrReportsAMissingFile()
        {
            var properties = PDFHelper7.GetFormProperties(FormPdf("form.pdf", "Smith"));

            Assert.Equal("", properties.errorText);
            Assert.Equal(new[] { "Retainer", "Ann Lawyer", "Costs agreement" }, new[] { properties.title, properties.author, properties.subject });
            Assert.Equal(new Dictionary<string, string> { { "ClientName", "Smith" } }, properties.staticMergeFields);

            // A PDF without a form has no fields, and no error.
            var plain = PDFHelper7.GetFormProperties(TextPdf("plain.pdf", "text"));
            Assert.Equal("", plain.errorText);
            Assert.Empty(plain.staticMergeFields);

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
