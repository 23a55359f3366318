using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using BitMiracle.LibTiff.Classic;
using PDFLibrary;
using UglyToad.PdfPig.AcroForms;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Writer;
using Xunit;
using Pig = UglyToad.PdfPig.PdfDocument;
using Sharp = PdfSharp.Pdf;

namespace PDFLibrary.Tests
{
    public sealed class PDFHelper7Tests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdflib-" + Guid.NewGuid().ToString("N"))).FullName;

        static PDFHelper7Tests()
        {
            // Page numbering looks fonts up in the per-user font folder (LocalApplicationData/Microsoft/Windows/Fonts):
            // DejaVu Sans is put into one under the test output, which XDG_DATA_HOME makes Mono's LocalApplicationData.
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "userdata");
            var fonts = Directory.CreateDirectory(Path.Combine(data, "Microsoft", "Windows", "Fonts")).FullName;
            File.Copy(Directory.GetFiles("/usr/share/fonts", "DejaVuSans.ttf", SearchOption.AllDirectories)[0], Path.Combine(fonts, "DejaVuSans.ttf"), true);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>The licence check refuses every key here, so the instance jobs run on an object made behind it.</summary>
        private static PDFHelper7 Helper() => (PDFHelper7)FormatterServices.GetUninitializedObject(typeof(PDFHelper7));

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

        private static string Words(UglyToad.PdfPig.Content.Page page) => string.Join(" ", page.GetWords().Select(w => w.Text));

        [Fact]
        public void Constructor_IsRefusedByTheLicenceCheck()
        {
            Assert.ThrowsAny<Exception>(() => new PDFHelper7());
        }

        [Fact]
        public void Combine_TwoFiles_CopiesPagesWithBookmarksAndPageNumbers()
        {
            var files = new List<CombinePdfInput>
            {
                new CombinePdfInput { FolioNo = "F1", FileId = 1, FileName = TextPdf("a.pdf", "Alpha"), OutlineText = "Alpha doc", PageLocation = 1, NoOfpages = 1, FileType = FileTypes.Folio },
                new CombinePdfInput { FolioNo = "F1", FileId = 2, FileName = TextPdf("b.pdf", "Bravo one", "Bravo two"), OutlineText = "Bravo doc", PageLocation = 2, NoOfpages = 2, FileType = FileTypes.Folio },
            };
            var numbering = new PageNumberingSettings { Font = "DejaVu Sans", FontColor = Color.Black, Size = 10, Position = PageNumberingPosition.LowerRight, HorizontalOffset = 12, VerticalOffset = 16, TextTemplate = "Page [page] of [total]" };
            var output = Path.Combine(_dir, "combined.pdf");

            var results = Helper().Combine(files, output, _dir, false, true, true, numbering);

            Assert.True(results.Results.All(r => r.FileInserted));
            Assert.Equal(new[] { 1, 2 }, results.Results.Select(r => r.PageCount));
            using (var pdf = Pig.Open(output))
            {
                Assert.Equal(new[] { "Alpha Page 1 of 3", "Bravo one Page 2 of 3", "Bravo two Page 3 of 3" }, pdf.GetPages().Select(Words));
                var number = pdf.GetPage(1).GetWords().Last().BoundingBox;
                Assert.True(number.Right > 300 && number.Right < 595 && number.Bottom < 50, "page number at the lower right: " + number);
                Assert.True(pdf.TryGetBookmarks(out var bookmarks));
                Assert.Equal(new[] { "Alpha doc 1", "Bravo doc 2" }, bookmarks.Roots.Select(b => b.Title + " " + ((DocumentBookmarkNode)b).PageNumber));
            }
        }

        [Fact]
        public void Split_IntoSeparatePages_WritesOneFilePerPage()
        {
            var input = TextPdf("deed.pdf", "One", "Two", "Three");

            var results = Helper().Split(input, null, true);

            Assert.Equal(new[] { "deed page 001.pdf", "deed page 002.pdf", "deed page 003.pdf" }, results.results.Select(r => r.fileName.Substring(r.fileName.Length - 17)));
            Assert.True(results.results.All(r => r.created));
            Assert.Equal(new[] { "One", "Two", "Three" }, results.results.Select(r =>
            {
                using (var pdf = Pig.Open(r.fileName)) return Words(pdf.GetPages().Single());
            }));
        }

        [Fact]
        public void Merge_FillsTheFormFieldsTheTemplateHas()
        {
            var input = new MergeInput(FormPdf("form.pdf", ""), Path.Combine(_dir, "merged.pdf"));
            input.staticMergeFields["ClientName"] = "Jane Citizen";
            input.staticMergeFields["NotOnTheForm"] = "ignored";

            var results = Helper().Merge(input);

            Assert.True(results.merged);
            var result = Assert.Single(results.results);
            Assert.Equal("ClientName", result.fieldName);
            Assert.True(result.merged);
            using (var pdf = Pig.Open(input.outputFileName))
            {
                Assert.True(pdf.TryGetForm(out var form));
                Assert.Equal("Jane Citizen", ((AcroTextField)form.GetFields().Single()).Value);
            }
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
        public void ConvertTextFileToPDF_WritesEachLine()
        {
            var text = Path.Combine(_dir, "note.txt");
            File.WriteAllLines(text, new[] { "File note", "", "Client called about settlement." });
            var output = Path.Combine(_dir, "note.pdf");

            Assert.True(Helper().ConvertTextFileToPDF(text, output));

            using (var pdf = Pig.Open(output))
                Assert.Equal("File note Client called about settlement.", Words(pdf.GetPages().Single()));
        }

        [Fact]
        public void TryConvertImage_MultiPageTiff_GivesAPdfPagePerTiffPage()
        {
            var tiff = Path.Combine(_dir, "scan.tif");
            using (var image = Tiff.Open(tiff, "w"))
            {
                for (short pageNo = 0; pageNo < 2; pageNo++)
                {
                    image.SetField(TiffTag.IMAGEWIDTH, 40);
                    image.SetField(TiffTag.IMAGELENGTH, 30);
                    image.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    image.SetField(TiffTag.BITSPERSAMPLE, 8);
                    image.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    image.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    image.SetField(TiffTag.ROWSPERSTRIP, 30);
                    image.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    image.SetField(TiffTag.PAGENUMBER, pageNo, 2);
                    var row = Enumerable.Repeat((byte)(pageNo * 200), 40 * 3).ToArray();
                    for (var y = 0; y < 30; y++) image.WriteScanline(row, y);
                    image.WriteDirectory();
                }
            }

            Assert.True(Helper().TryConvertImage(tiff, out var pdfFile));

            Assert.Equal(Path.Combine(_dir, "scan.pdf"), pdfFile);
            using (var pdf = Pig.Open(pdfFile))
                Assert.Equal(new[] { 1, 1 }, pdf.GetPages().Select(p => p.GetImages().Count()));
            Assert.Equal(new[] { "scan.pdf", "scan.tif" }, Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(f => f));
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
