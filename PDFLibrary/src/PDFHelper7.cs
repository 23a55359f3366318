/*
 * Implements PDF operations on iText 7: combining many inputs into one PDF with a bookmark
 * outline, splitting a PDF by page ranges, reading document info and AcroForm values, filling form
 * fields, and converting text or image files to PDF. Combine works in three passes over two
 * temporary files. The first pass copies pages and builds the outline, wrapping each non-PDF input
 * in a one-page PDF that carries the file as an attachment. The second pass rewrites link actions
 * on the index pages into jumps inside the document. The third pass stamps page numbers into the
 * output. Each instance loads the iText license from an embedded resource when it is created, and
 * the static members share only the class logger.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using iText.Forms;
using iText.Forms.Fields;
using iText.IO.Font;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Annot;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Canvas.Wmf;
using iText.Kernel.Pdf.Filespec;
using iText.Kernel.Pdf.Navigation;
using iText.Kernel.Pdf.Xobject;
using iText.Kernel.Utils;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Layout;
using iText.Layout.Properties;
using iText.License;
using SolriVex.Common;
using SolriVex.LogProvider;
using Document = iText.Layout.Document;
using FontStyle = System.Drawing.FontStyle;
using Image = iText.Layout.Element.Image;
using Path = System.IO.Path;
using Rectangle = iText.Kernel.Geom.Rectangle;
using Text = iText.Layout.Element.Text;

namespace PDFLibrary
{
    public partial class PDFHelper7
    {
        /// <summary>
        /// One logger for the class, shared by instance and static members and handed to every
        /// LMLogger call.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loads the license on each construction; because LoadiTextLicense uses Single,
        /// construction throws when no embedded resource name, or more than one, ends in
        /// iTextKey.xml.
        /// </summary>
        public PDFHelper7()
        {
            LoadiTextLicense();
        }

        /// <summary>
        /// Pages are appended in the order of files, and results are matched back to inputs by file
        /// name. If two inputs share a name, FirstOrDefault returns the first result for both, so
        /// the later input's PageCount and FileInserted overwrite it. The output is only written by
        /// the third pass, so a failure in an earlier pass leaves no output file.
        /// </summary>
        public CombineResults Combine(List<CombinePdfInput> files, string outputFileName, string tempDirectory, bool insertNonPdfAsAttachment, bool includePageNumbers = true, bool autoBookmark = true, PageNumberingSettings pageNumbering = null)
        {
            // Rejects the call before any work when the name lacks a .pdf extension
            // (case-insensitive) or its directory does not exist.
            if (!ValidPdfFilenameAndPath(outputFileName))
                throw new ApplicationException($"Output Filename {outputFileName} is invalid or not .pdf");
            // Only the file name feeds each CombineInput; the other three arguments are empty
            // strings.
            var inputFiles = new List<CombineInput>();
            foreach(var file in files)
            {
                inputFiles.Add(new CombineInput(file.FileName, "", "", ""));
            }
            CombineResults combineResults = new CombineResults(outputFileName, inputFiles, "", "");
            // The two passes that follow Combine's first pass need separate files because each
            // reads one PDF and writes another; both random names live in tempDirectory and are
            // removed in the finally block.
            var tempPdfFile = Path.Combine(tempDirectory, Path.GetRandomFileName() + ".pdf");
            var tempPdfFile1 = Path.Combine(tempDirectory, Path.GetRandomFileName() + ".pdf");
            // Collects the GUID-named wrapper PDFs created by EmbedFileInPdf so the finally block
            // can delete them even when combining fails.
            var wrapperFiles = new List<string>();
            try
            {
                using (var pdfWriter = new PdfWriter(tempPdfFile))
                {
                    using (var pdfDocument = new PdfDocument(pdfWriter))
                    {
                        // Root of the output's outline tree; passing false only reads the existing
                        // outline of the new document and does not rebuild it.
                        var pdfOutline = pdfDocument.GetOutlines(false);
                        // Holds outline entries under two kinds of key: a section name for a
                        // section heading, and "FolioNo_FileId" for a file's own entry. Later
                        // files find their parent by building the same key from their
                        // ParentFileId. For example, a file with FolioNo 3 and ParentFileId 12
                        // nests under the entry of the file with FolioNo 3 and FileId 12, but only
                        // if that file came earlier in the list.
                        Dictionary<string, PdfOutline> lstOutlines = new Dictionary<string, PdfOutline>();
                        // Lets consecutive files in the same section share one section heading,
                        // because a new heading is created only when the section name changes.
                        string lastSectionAdded = string.Empty;
                        PdfDocument pdfInputDocument;
                        foreach (var file in files)
                        {
                            CombineResult combineResult = combineResults.Results.FirstOrDefault(f => f.FileName == file.FileName);
                            //Check again if the file is a valid PDF file to merge.

                            bool isValidPDF = Path.GetExtension(file.FileName).ToUpper() == ".PDF";
                            if (isValidPDF)
                                isValidPDF = ValidPdfDocumentExists(file.FileName);

                            // Real PDFs are opened with unethical reading so that files restricted
                            // by an owner password can still be copied. Every other input is
                            // wrapped, and this happens even when insertNonPdfAsAttachment is
                            // false: the wrapper is built and later deleted without being copied.
                            pdfInputDocument = isValidPDF ? new PdfDocument(new PdfReader(file.FileName).SetUnethicalReading(true)) : EmbedFileInPdf(file, wrapperFiles);

                            using (pdfInputDocument)
                            {
                                if (isValidPDF || insertNonPdfAsAttachment)
                                {
                                    // Removes the source's own bookmarks before copying, so the
                                    // combined outline holds only entries made from Section and
                                    // OutlineText.
                                    pdfInputDocument.GetCatalog().GetPdfObject().Remove(PdfName.Outlines);
                                    int totalPages = pdfInputDocument.GetNumberOfPages();
                                    // Copies all pages of the input to the end of the output, so
                                    // page positions in the output depend on the order of files.
                                    pdfInputDocument.CopyPagesTo(1, totalPages, pdfDocument);
                                    combineResult.PageCount = totalPages;
                                    combineResult.FileInserted = true;
                                    // With autoBookmark off, each input only has its pages copied
                                    // and its result updated.
                                    if (!autoBookmark)
                                        continue;
                                    PdfOutline outline;
                                    string key;
                                    PdfOutline pdfSectionOutline = null;
                                    // Adds a section heading when this file's section differs from
                                    // the previous one. The heading's target comes from the
                                    // caller's PageLocation rather than from counting copied
                                    // pages, so PageLocation must name a page that already exists
                                    // in the output.
                                    if (!string.IsNullOrEmpty(file.Section))
                                    {
                                        if (file.Section != lastSectionAdded)
                                        {
                                            outline = pdfOutline.AddOutline(file.Section);
                                            outline.AddDestination(PdfExplicitDestination.CreateFit(pdfDocument.GetPage(file.PageLocation)));
                                            pdfSectionOutline = outline;
                                            key = file.Section;
                                            lstOutlines.Add(key, outline);
                                            lastSectionAdded = file.Section;
                                        }
                                    }
                                    // A file without OutlineText gets no entry of its own,
                                    // although the section heading above may still have been
                                    // created for it.
                                    if (string.IsNullOrEmpty(file.OutlineText))
                                        continue;
                                    // Title, Index and IF files, and top-level files outside any
                                    // section, go at the root of the outline.
                                    if (file.FileType == FileTypes.Title || file.FileType == FileTypes.Index || file.FileType == FileTypes.IF ||
                                        ((file.ParentFileId == 0 && string.IsNullOrEmpty(file.Section))))
                                    {
                                        outline = pdfOutline.AddOutline(file.OutlineText);
                                    }
                                    else
                                    {
                                        // pdfSectionOutline is set only when this same file opened
                                        // a new section. Otherwise a top-level file in a section
                                        // looks up its section heading, and a child file looks up
                                        // its parent's "FolioNo_ParentFileId" entry.
                                        if (pdfSectionOutline == null)
                                        {
                                            key = file.ParentFileId == 0 && !string.IsNullOrEmpty(file.Section) ? file.Section : $"{file.FolioNo}_{file.ParentFileId}";
                                            lstOutlines.TryGetValue(key, out pdfSectionOutline);
                                        }
                                        // A second lookup keyed by InfoType, which matches an
                                        // entry only when some earlier file's FolioNo equals this
                                        // file's InfoType.
                                        if (pdfSectionOutline == null)
                                        {
                                            key = $"{file.InfoType}_{file.ParentFileId}";
                                            lstOutlines.TryGetValue(key, out pdfSectionOutline);
                                        }
                                        if (pdfSectionOutline != null)
                                        {
                                            outline = pdfSectionOutline.AddOutline(file.OutlineText);
                                        }
                                        else
                                        {
                                            // A file whose parent cannot be found falls back to
                                            // the root, so the bookmark is kept even when the
                                            // nesting is lost.
                                            outline = pdfOutline.AddOutline(file.OutlineText);
                                        }
                                    }
                                    // Every file entry opens its target page fitted to the window.
                                    outline.AddDestination(PdfExplicitDestination.CreateFit(pdfDocument.GetPage(file.PageLocation)));
                                    key = $"{file.FolioNo}_{file.FileId}";
                                    // The first entry stored under a key wins; a later file with
                                    // the same FolioNo and FileId gets a bookmark but cannot be
                                    // found as a parent.
                                    if (!lstOutlines.ContainsKey(key))
                                        lstOutlines.Add(key, outline);
                                }
                                else
                                {
                                    // Reached only for non-PDF inputs when
                                    // insertNonPdfAsAttachment is false; no pages are copied and
                                    // PageCount keeps its initial value.
                                    combineResult.FileInserted = false;
                                }
                                pdfInputDocument.Close();
                            }
                        }
                        // Closing here writes tempPdfFile completely before the second pass opens
                        // it for reading.
                        pdfDocument.Close();
                    }
                }

                // The second pass always runs; without an Index file it copies the document
                // through unchanged.
                using (var pdfDocument = new PdfDocument(new PdfReader(tempPdfFile), new PdfWriter(tempPdfFile1)))
                {
                    // Only the first Index file is used, and its PageLocation and NoOfpages mark
                    // the page range whose links are rewritten.
                    var index = files.FirstOrDefault(f => f.FileType == FileTypes.Index);
                    if(index != null) 
                    MakeIndexLinksInternal(pdfDocument, index.PageLocation, index.NoOfpages);
                    pdfDocument.Close();
                }

                // With includePageNumbers false, disposing the document at the end of the using
                // block still writes the output as a plain copy of the second pass.
                using (var pdfDocument = new PdfDocument(new PdfReader(tempPdfFile1), new PdfWriter(outputFileName)))
                {
                    if (includePageNumbers)
                    {
                        SetPageNumbering(pdfDocument, pageNumbering, files);
                        pdfDocument.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown to the caller; the finally block still runs
                // first and removes the temporary and wrapper files.
                LMLogger.WriteErrorLog(ex, "Error occurred while combining PDF", _logger, "Combine");
                throw ex;
            }
            finally
            {
                // Cleanup errors are only traced, so they never replace the returned results or
                // the exception already being thrown.
                try
                {
                    if(File.Exists(tempPdfFile))
                        File.Delete(tempPdfFile);
                    if(File.Exists(tempPdfFile1))
                        File.Delete(tempPdfFile1);
                    foreach (var wrapperFile in wrapperFiles.Where(File.Exists))
                        File.Delete(wrapperFile);
                }
                catch (Exception ex)
                {
                    LMLogger.WriteTraceLog(ex, "Error Deleting temp Files", _logger, "Combine");
                }
            }
            return combineResults;
        }
        /// <summary>
        /// Writes one output file for each range, in list order. An invalid output name or page
        /// range throws an ApplicationException, and the files already written stay on disk.
        /// </summary>
        public SplitResults Split(string inputFileName, List<SplitInput> files, bool splitIntoSeparatePages = false)
        {
            SplitResults splitResults = new SplitResults();
            if (!ValidPdfDocumentExists(inputFileName))
                throw new ApplicationException($"Invalid PDF File {inputFileName}");
            // Unethical reading lets documents restricted by an owner password be split.
            using (var pdfReader = new PdfReader(inputFileName).SetUnethicalReading(true))
            using (var pdfDocument = new PdfDocument(pdfReader))
            {
                // In per-page mode the caller's files list is ignored and replaced by one
                // single-page entry for each page.
                if (splitIntoSeparatePages)
                    files = CreateSplitInputFiles(pdfDocument, inputFileName);
                SplitDocument(pdfDocument, inputFileName, files, ref splitResults);
            }
            return splitResults;
        }
        #region Get Form Properties
        /// <summary>
        /// Reports problems through errorText instead of throwing. A missing file sets a message,
        /// while a file that exists but cannot be read as a PDF returns the properties with no
        /// fields and no message.
        /// </summary>
        public static FormProperties GetFormProperties(string inputFileName)
        {
            FormProperties formProperties = new FormProperties(inputFileName);
            try
            {
                if (!File.Exists(inputFileName))
                {
                    formProperties.errorText = $"Input File {inputFileName} doesn't exist";
                    return formProperties;
                }
                if (!ValidPdfDocumentExists(inputFileName))
                    return formProperties;

                using (var pdfReader = new PdfReader(inputFileName).SetUnethicalReading(true))
                using (var pdfDocument = new PdfDocument(pdfReader))
                {
                    // Info-dictionary keys arrive without their leading slash, so "/Title" is
                    // matched here as "Title"; keys other than these three are ignored.
                    var pdfProperties = GetPdfProperties(pdfDocument);
                    formProperties.title = string.Empty;
                    formProperties.author = string.Empty;
                    formProperties.subject = string.Empty;
                    foreach (var pdfProperty in pdfProperties)
                    {
                        switch (pdfProperty.Key)
                        {
                            case "Title":
                                formProperties.title = pdfProperty.Value;
                                break;
                            case "Author":
                                formProperties.author = pdfProperty.Value;
                                break;
                            case "Subject":
                                formProperties.subject = pdfProperty.Value;
                                break;
                            default:
                                break;
                        }
                    }
                    // Passing false means a document without an AcroForm gets none created and the
                    // call returns null, which ends the method with only the info values filled
                    // in.
                    var pdfForm = PdfAcroForm.GetAcroForm(pdfDocument, false);

                    if(pdfForm==null)
                    {
                        pdfDocument.Close();
                        return formProperties;
                    }

                    var formFields = pdfForm.GetFormFields();
                    foreach (var formField in formFields)
                    {
                        // Each field's fully qualified name maps to its current value rendered as
                        // a string.
                        formProperties.staticMergeFields.Add(formField.Key, formField.Value.GetValueAsString());
                    }
                    pdfDocument.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes the message, and values gathered before it stay in the
                // result.
                formProperties.errorText = ex.Message;
            }
            return formProperties;
        }
        #endregion
        /// <summary>
        /// Fills the template's AcroForm fields from staticMergeFields by field name. Names with no
        /// matching field are skipped without a MergeResult, so results list only fields that were
        /// found. mergeResults.merged is set to false when a SetValue throws; otherwise it keeps
        /// the value the MergeResults constructor gave it.
        /// </summary>
        public MergeResults Merge(MergeInput mergeInput)
        {
            MergeResults mergeResults = new MergeResults(mergeInput.outputFileName);

            // A template that cannot be read as a PDF is copied unchanged to the output; File.Copy
            // overwrites an existing output and throws if the template itself is missing.
            if (!ValidPdfDocumentExists(mergeInput.templateFileName))
            {
                File.Copy(mergeInput.templateFileName, mergeInput.outputFileName, true);
                return mergeResults;
            }

            // A non-null tableMergeFields alone also enters this branch, although only
            // staticMergeFields are written below.
            if (mergeInput.staticMergeFields.Count > 0 || mergeInput.tableMergeFields != null)
            {
                using (var pdfDocument = new PdfDocument(new PdfReader(mergeInput.templateFileName).SetUnethicalReading(true), new PdfWriter(mergeInput.outputFileName)))
                {
                    // GetAcroForm with false returns null when the template has no AcroForm; such a
                    // template is treated as having no fields.
                    var formFields = PdfAcroForm.GetAcroForm(pdfDocument, false)?.GetFormFields() ?? new Dictionary<string, PdfFormField>();
                    PdfFormField pdfFormField;
                    MergeResult mergeResult;
                    foreach (var staticMergeField in mergeInput.staticMergeFields)
                    {
                        mergeResult = new MergeResult();
                        mergeResult.fieldName = staticMergeField.Key;
                        if (formFields.ContainsKey(staticMergeField.Key))
                        {
                            pdfFormField = formFields[staticMergeField.Key];
                            try
                            {
                                pdfFormField.SetValue(staticMergeField.Value);
                                mergeResult.merged = true;
                            }
                            catch (Exception)
                            {
                                mergeResult.merged = false;
                                mergeResult.errorText = $"Merge Field {staticMergeField.Key} doesn't exist in the document {mergeInput.templateFileName}";
                                mergeResults.merged = mergeResult.merged;
                            }
                            mergeResults.results.Add(mergeResult);
                        }
                    }
                    // Closing writes the filled form to outputFileName.
                    pdfDocument.Close();
                }
            }
            else
            {
                // With nothing to merge, the output is a byte-for-byte copy of the template.
                File.Copy(mergeInput.templateFileName, mergeInput.outputFileName, true);
            }
            return mergeResults;
        }
        /// <summary>
        /// Writes each line of the text file as its own paragraph on A4 pages, so long lines wrap
        /// and page breaks come from the layout. Any exception returns false, and a partly written
        /// output file may be left behind.
        /// </summary>
        public bool ConvertTextFileToPDF(string inputFileName, string outputFileName)
        {
            bool isConverted = false;
            try
            {

                using (var pdfWriter = new PdfWriter(outputFileName))
                {
                    using (var pdfDocument = new PdfDocument(pdfWriter))
                    {
                        Document pdfToAdd = new Document(pdfDocument, PageSize.A4);
                        using (StreamReader sr = File.OpenText(inputFileName))
                        {
                            string s = "";
                            while ((s = sr.ReadLine()) != null)
                            {
                                // Blank lines become a single space so they still produce an empty
                                // line of output instead of a paragraph with no height.
                                if (s == "")
                                    s = " ";
                                pdfToAdd.Add(new Paragraph(s));
                            }
                        }
                        isConverted = true;
                        pdfToAdd.Close();
                    }
                }
            }
            catch (Exception)
            {
                isConverted = false;
            }
            return isConverted;
        }

        /// <summary>
        /// The PDF is written beside the image with the same base name, so "C:\scan\a.tif" becomes
        /// "C:\scan\a.pdf" and any existing file of that name is overwritten. imageToPdfFilename is
        /// null only when reading the image throws; when conversion returns false, it still holds
        /// the intended path.
        /// </summary>
        public bool TryConvertImage(string fileName, out string imageToPdfFilename)
        {
            bool isConverted;
            try
            {
                var imagedataList = new List<ImageData>();
                switch (Path.GetExtension(fileName).ToUpper())
                {
                    case ".TIF":
                    case ".TIFF":
                        // A multi-frame TIFF gives one ImageData per frame, and each frame becomes
                        // one page.
                        imagedataList.AddRange(TiffTHelper.GetImageData(fileName));
                        break;
                    case ".WMF":
                        imagedataList.Add(new WmfImageData(fileName));
                        break;
                    default:
                        // Other formats go through ImageDataFactory, which detects the format from
                        // the file contents and throws for formats it does not support.
                        imagedataList.Add(ImageDataFactory.Create(fileName));
                        break;
                }
                isConverted = true;
                imageToPdfFilename = Path.ChangeExtension(fileName, "pdf");
                // Overwrites the true set just above with the real result of the conversion.
                isConverted = ConvertImageFileToPDF(imagedataList, imageToPdfFilename);
            }
            catch (Exception ex)
            {
                LMLogger.WriteTraceLog(ex, "File cannot be converted to image.", _logger);
                isConverted = false;
                imageToPdfFilename = null;
            }
            return isConverted;
        }

        /// <summary>
        /// Writes each ImageData to its own one-page PDF named with the output's base name plus an
        /// index, for example a0.pdf and a1.pdf beside a.pdf. It then merges those files, or copies
        /// the single one, into the output and deletes them. An empty list makes File.Copy receive
        /// null and throw, which returns false. On any failure the per-page files are not cleaned
        /// up.
        /// </summary>
        bool ConvertImageFileToPDF(List<ImageData> lsInputImageData, string outputFileName)
        {
            var isConverted = true;
            try
            {
                var lsPdfFiles = new List<string>();
                for (var index = 0; index < lsInputImageData.Count; index++)
                {
                    var imageData = lsInputImageData[index];
                    var outPutFile = Path.Combine(Path.GetDirectoryName(outputFileName), Path.GetFileNameWithoutExtension(outputFileName) + index + ".pdf");
                    using (var pdfWriter = new PdfWriter(outPutFile))
                    {
                        using (var pdfDOcument = new PdfDocument(pdfWriter))
                        {
                            var imageWidth = imageData.GetWidth();
                            var imageHeight = imageData.GetHeight();
                            Image img;
                            PageSize pageSize = PageSize.A4;
                            if (imageData is WmfImageData)
                            {
                                // WMF data is drawn through a form XObject and added at the
                                // layout's normal flow position on A4, with no rotation, scaling
                                // or centering.
                                img = new Image(new PdfFormXObject((WmfImageData)imageData, pdfDOcument));
                            }
                            else
                            {
                                img = new Image(imageData);

                                // Turns the page to landscape only when the image is wider than
                                // portrait A4 and wider than it is tall. For example, a 1200 by
                                // 800 image gets an 842 by 595 page.
                                if (imageWidth > PageSize.A4.GetWidth() && imageWidth > imageHeight)
                                {
                                    pageSize = PageSize.A4.Rotate();
                                }

                                float pageWidth, pageHeight, xImgForPage, yImgForPage;
                                const int pageMargin = 30;
                                pageWidth = pageSize.GetWidth();
                                pageHeight = pageSize.GetHeight();
                                // Oversized images are scaled to leave a 30 pt total margin and
                                // then centered. In the 1200 by 800 example the fit box is 812 by
                                // 565, the scale is 812/1200 ≈ 0.677 giving about 812 by 541, and
                                // the offsets are x = 15 and y ≈ 27.
                                if (imageWidth > pageWidth || imageHeight > pageHeight)
                                {
                                    img.ScaleToFit(pageWidth - pageMargin, pageHeight - pageMargin);
                                    xImgForPage = (pageWidth - img.GetImageScaledWidth()) / 2;
                                    yImgForPage = (pageHeight - img.GetImageScaledHeight()) / 2;
                                }
                                else
                                {
                                    // Images that fit keep their natural size and are only
                                    // centered.
                                    xImgForPage = ((pageWidth - imageWidth) / 2);
                                    yImgForPage = ((pageHeight - imageHeight) / 2);
                                }

                                img.SetFixedPosition(xImgForPage, yImgForPage);
                            }
                            // The layout Document is created after the page size is chosen, so its
                            // first page uses the rotated size when one was picked.
                            var pdfDocument = new Document(pdfDOcument, pageSize);
                            pdfDocument.Add(img);
                            pdfDocument.Close();
                        }
                    }
                    lsPdfFiles.Add(outPutFile);
                }
                if (lsPdfFiles.Count > 1)
                {
                    // PdfMerger appends the per-image pages in index order, which keeps the TIFF
                    // frame order.
                    CombineToPdf(lsPdfFiles, outputFileName);
                }
                else
                {
                    File.Copy(lsPdfFiles.FirstOrDefault(), outputFileName, true);
                }

                FileHelper.CleanUpFiles(lsPdfFiles);
            }
            catch (Exception)
            {
                isConverted = false;
            }
            return isConverted;
        }

        /// <summary>
        /// Appends every page of each file, in list order, into a new PDF at outputFileName; the
        /// output is written when the outer document is disposed.
        /// </summary>
        private void CombineToPdf(List<string> files, string outputFileName)
        {
            using (var pdfDOcument = new PdfDocument(new PdfWriter(outputFileName)))
            {
                PdfMerger pdfMerger = new PdfMerger(pdfDOcument);
                foreach (var file in files)
                {
                    using (var pdfDocument = new PdfDocument(new PdfReader(file).SetUnethicalReading(true)))
                    {
                        int pageCount = pdfDocument.GetNumberOfPages();
                        pdfMerger.Merge(pdfDocument, 1, pageCount);
                    }
                }
            }
        }

        /// <summary>
        /// Turns URI and GoToR link actions on the index pages into GoTo actions inside the same
        /// document. The loop covers pages indexPageNumber through indexPageNumber + indexPageCount
        /// - 1, so location 3 with a count of 2 visits pages 3 and 4.
        /// </summary>
        private void MakeIndexLinksInternal(PdfDocument pdfDocument, int indexPageNumber, int indexPageCount)
        {
            for(int i=indexPageNumber; i< indexPageNumber+indexPageCount; i++)
            {
                IList<PdfLinkAnnotation> linkAnnotations = pdfDocument.GetPage(i).GetAnnotations().Where(a => a.GetSubtype().Equals(PdfName.Link)).OfType<PdfLinkAnnotation>().ToList();                
                if (linkAnnotations != null && linkAnnotations.Count() != 0)
                {
                    foreach (var link in linkAnnotations)
                    {
                        PdfDictionary action = link.GetAction();
                        if (action != null)
                        {
                            // Only external-looking actions are changed; links that already have
                            // another action type are left alone.
                            if (action.Get(PdfName.S).Equals(PdfName.URI) || action.Get(PdfName.S).Equals(PdfName.GoToR))
                            {
                                action.Remove(PdfName.S);
                                action.Put(PdfName.S, PdfName.GoTo);
                                PdfArray arr = new PdfArray();
                                string str = action.GetAsString(PdfName.URI)?.ToString();
                                // The target page is read from the URI text. After three leading
                                // characters it must hold "PAGE=" in any case, followed by a page
                                // number. For example, "xyzpage=12" gives page 12 of the combined
                                // document.
                                if (str != null && str.Substring(3, 5).ToUpper() == "PAGE=")
                                {
                                    int newPageNumber = int.Parse(str.Substring(8));
                                    arr.Add(pdfDocument.GetPage(newPageNumber).GetPdfObject());
                                }
                                // The destination ends with /Fit. When no page number was found,
                                // such as for a GoToR action without a URI, the array holds only
                                // /Fit.
                                arr.Add(PdfName.Fit);
                                action.Put(PdfName.D, arr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-page PDF showing the label "FolioNo_FileId" plus the original extension
        /// (FolioNo 7, FileId 42 and report.docx give "7_42.docx"), with a paperclip annotation
        /// that embeds the original file. Unlike Combine's other temporary files, this wrapper is
        /// written in the source file's directory. The returned document is open for reading, and
        /// the caller must dispose it.
        /// </summary>
        private PdfDocument EmbedFileInPdf(CombinePdfInput pdfInput, List<string> wrapperFiles)
        {
            // The wrapper PDF is written beside the source file with a GUID name so concurrent
            // inputs never collide; Combine deletes it with its other temp files when it finishes.
            string outputFile = Path.Combine(Path.GetDirectoryName(pdfInput.FileName), $"{Guid.NewGuid()}.pdf");
            wrapperFiles.Add(outputFile);
            using (var pdfWriter = new PdfWriter(outputFile))
            {
                using (var pdfDOcument = new PdfDocument(pdfWriter))
                {
                    // x matches the layout's default 36 pt left margin where the label starts, and
                    // y sits near the top of the default page; both are used only to place the
                    // paperclip icon.
                    var x = 36f;

                    var y = 775f;

                    Text pdfText = new Text($"{pdfInput.FolioNo}_{pdfInput.FileId}{Path.GetExtension(pdfInput.FileName)}");
                    Paragraph pdfParagraph = new Paragraph().Add(pdfText).
                        SetBorder(Border.NO_BORDER).
                        SetFont(PdfFontFactory.CreateFont("Times-Roman")).SetFontColor(new DeviceRgb(System.Drawing.Color.Black));

                    // The label is measured before it is added so the icon can be placed just to
                    // its right.
                    var paragraphHeight = GetParagraphHeight(pdfDOcument, pdfParagraph);
                    var paragraphWidth = GetParagraphWidth(pdfDOcument, pdfParagraph);
                    
                    var pdfDocument = new Document(pdfDOcument);
                    pdfDocument.Add(pdfParagraph);

                    string filePath = pdfInput.FileName;

                    PdfPage pdfPage = pdfDOcument.GetFirstPage();
                    // The icon starts 10 pt after the end of the label and is half as wide as it
                    // is tall; a 16 pt line gives an icon 8 pt wide and 16 pt tall at y = 775.
                    Rectangle rectangle = new Rectangle(x + paragraphWidth + 10, y, paragraphHeight - paragraphHeight/2, paragraphHeight);

                    // The file's bytes are embedded from its path, and the attachment is shown
                    // under its plain file name.
                    PdfFileSpec fileSpec = PdfFileSpec.CreateEmbeddedFileSpec(pdfDOcument, pdfInput.FileName, Path.GetFileName(pdfInput.FileName), filePath, null, null);
                    PdfFileAttachmentAnnotation attachment = new PdfFileAttachmentAnnotation(rectangle, fileSpec);
                    attachment.SetIconName(PdfName.Paperclip);
                    attachment.SetContents("Double click paperclip icon to open file");
                    pdfPage.AddAnnotation(attachment);
                    // Closing writes the wrapper to disk so it can be reopened for reading on the
                    // next line.
                    pdfDOcument.Close();
                }
            }
            return new PdfDocument(new PdfReader(outputFile));
        }

        /// <summary>
        /// Numbers every page that is not excluded, counting only included pages. Title pages, the
        /// pages between the title and the index, and optionally the index pages are skipped. For
        /// example, 20 pages with a 1-page title and a 2-page index at page 3, with
        /// ExcludeIndexPage set, exclude pages 1 to 4, so page 5 reads as page 1 of 16.
        /// </summary>
        private void SetPageNumbering(PdfDocument pdfDocument, PageNumberingSettings pageNumberSettings, List<CombinePdfInput> files)
        {
            if (pageNumberSettings == null)
                pageNumberSettings = PageNumberingSettings.Default;
            var excludePages = new List<int>();
            var pdfPagesCount = pdfDocument.GetNumberOfPages();
            var titlePage = files.FirstOrDefault(f => f.FileType == FileTypes.Title);
            var indexPage = files.FirstOrDefault(f => f.FileType == FileTypes.Index);
            var titlePageCount = titlePage == null ? 0 : titlePage.NoOfpages;
            var indexLocation = indexPage == null ? 0 : indexPage.PageLocation;
            var indexPageCount = indexPage == null ? 0 : indexPage.NoOfpages;
            for (int i = 1; i <= titlePageCount; i++)
            {
                excludePages.Add(i);
            }

            // The gap between the title and the index is excluded only when the index range ends
            // inside the document. Without an index, the location is 0 and the loop adds nothing.
            if ((indexLocation + indexPageCount) < pdfPagesCount+1)
            {
                for (int i = 1 + titlePageCount; i < indexLocation; i++)
                {
                    excludePages.Add(i);
                }
            }

            if (pageNumberSettings.ExcludeIndexPage)
            {
                for (int i = indexLocation; i < indexLocation + indexPageCount; i++)
                {
                    excludePages.Add(i);
                }
            }

            // [total] counts only the numbered pages.
            int totalPages = pdfPagesCount - excludePages.Count;
            int pageCount = 0;
            iText.Kernel.Colors.Color fontColor = new DeviceRgb(pageNumberSettings.FontColor);
            PdfFont pdfFont;
            // If the chosen font cannot be loaded, Times New Roman is tried instead by changing
            // Font on the settings object in use. If that also fails, the exception propagates to
            // Combine.
            try
            {
                pdfFont = GetFont(pageNumberSettings);
            }
            catch(Exception ex)
            {
                LMLogger.WriteErrorLog(ex, "Error setting font", _logger);
                var defaultFont = "Times New Roman";
                LMLogger.WriteDebugLog("Loading fallback font " + defaultFont, _logger);
                pageNumberSettings.Font = defaultFont;
                pdfFont = GetFont(pageNumberSettings);
            }

            // Right-hand positions align the text so it ends at x; the other positions make it
            // start at x.
            TextAlignment textAlignment = (pageNumberSettings.Position == PageNumberingPosition.LowerRight || pageNumberSettings.Position == PageNumberingPosition.UpperRight) ? TextAlignment.RIGHT : TextAlignment.LEFT;

            // The initial y is always replaced inside the loop. spacex and spacey shift the form
            // XObject below left of the text anchor.
            float y = 25;
            float spacex = 4.5F;
            float spacey = 3;

            for (int i = 1; i <= pdfPagesCount; i++)
            {
                if (excludePages.Contains(i))
                    continue;
                pageCount++;
                Rectangle pdfPageSize = pdfDocument.GetPage(i).GetPageSizeWithRotation();
                // Fills the [page] and [total] placeholders; a template without them is printed as
                // is on every page.
                var textToPrint = pageNumberSettings.TextTemplate.Replace("[page]", pageCount.ToString()).Replace("[total]", totalPages.ToString());
                Paragraph paragraph = new Paragraph().Add(textToPrint);
                var paragraphWidth = GetParagraphWidth(pdfDocument, paragraph);
                var paragraphHeight = GetParagraphHeight(pdfDocument, paragraph);
                float x;
                if ((pageNumberSettings.Position == PageNumberingPosition.LowerRight || pageNumberSettings.Position == PageNumberingPosition.UpperRight))
                {
                    // On a 595 pt wide page with text 40 pt wide and a horizontal offset of 20, x
                    // = 535, and the right-aligned text ends there.
                    x = pdfPageSize.GetWidth() - (paragraphWidth + pageNumberSettings.HorizontalOffset);
                }
                else
                {
                    x = paragraphWidth + pageNumberSettings.HorizontalOffset;
                }

                // Upper positions measure down from the top edge. Lower positions place the
                // baseline at font size plus the vertical offset, so size 10 with offset 15 gives
                // y = 25.
                if (pageNumberSettings.Position == PageNumberingPosition.UpperLeft || pageNumberSettings.Position == PageNumberingPosition.UpperRight)
                    y = pdfPageSize.GetHeight() - (paragraphHeight + pageNumberSettings.VerticalOffset);
                else
                    y = pageNumberSettings.Size + pageNumberSettings.VerticalOffset;
                PdfPage pdfPage = pdfDocument.GetPage(i);
                PdfCanvas canvas = null;
                try
                {
                    // Together with GetPageSizeWithRotation, this makes the coordinates refer to
                    // the page as displayed, so rotated pages get their number in the same visual
                    // corner.
                    pdfPage.SetIgnorePageRotationForContent(true);
                    // Wrapping the old content saves and restores its graphics state, so
                    // transforms left by the existing page content do not move or distort the
                    // number.
                    canvas = new PdfCanvas(pdfPage, true);
                    var formXObject = new PdfFormXObject(new Rectangle(0, 0, paragraphWidth, paragraphHeight));
                    new Canvas(canvas, pdfPageSize).SetFont(pdfFont).
                        SetFontColor(fontColor).
                        SetFontSize(pageNumberSettings.Size).
                        ShowTextAligned(paragraph, x, y, textAlignment);
                    canvas.AddXObjectAt(formXObject, x - spacex, y - spacey);
                    canvas.Release();
                }
                catch (Exception ex)
                {
                    // A failure on one page is only traced, and numbering continues on the next
                    // page; pageCount has already advanced, so later pages keep their numbers.
                    LMLogger.WriteTraceLog(ex, "Error writing page numbers", _logger);
                }
                finally
                {
                    if (canvas != null)
                        canvas.Release();
                }
            }
        }

        /// <summary>
        /// Scans the system font folder and the per-user Windows font folder on every call. Each
        /// font file is grouped under the first family name read from it. The match on
        /// pageNumberSettings.Font is exact and case-sensitive, because the dictionary uses the
        /// default string comparer. The file whose Bold and Italic flags match the settings is
        /// preferred, and the first file of the family is used otherwise.
        /// </summary>
        private iText.Kernel.Font.PdfFont GetFont(PageNumberingSettings pageNumberSettings)
        {
            var selectedFonts = new Dictionary<string, List<SelectedFont>>();

            string systemFontsDir = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            // The per-user folder holds fonts installed for the current user only, which the
            // system folder does not include.
            string localDir = Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts" });

            foreach (string dir in new[] { systemFontsDir, localDir })
            {
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir))
                    {
                        PrivateFontCollection fontCollection = new PrivateFontCollection();
                        if (File.Exists(file))
                        {
                            fontCollection.AddFontFile(file);
                        }
                        if (fontCollection.Families.Any())
                        {
                            string fontName = fontCollection.Families[0].Name;
                            SelectedFont selectedFont = new SelectedFont();
                            selectedFont.FontName = fontCollection.Families[0].Name;
                            selectedFont.FontFile = file;
                            selectedFont.Italic = fontCollection.Families[0].IsStyleAvailable(FontStyle.Italic);
                            selectedFont.Bold = fontCollection.Families[0].IsStyleAvailable(FontStyle.Bold);
                            if (!selectedFonts.TryGetValue(fontName, out List<SelectedFont> fontList))
                            {
                                fontList = new List<SelectedFont>();
                                selectedFonts[fontName] = fontList;
                            }
                            fontList.Add(selectedFont);
                        }
                    }
                }
            }
            if (!selectedFonts.TryGetValue(pageNumberSettings.Font, out List<SelectedFont> selFonts))
            {
                throw new Exception("User selected font " + pageNumberSettings.Font + " could not be found.");
            }
            // IsStyleAvailable is checked on a family loaded from one file, so a regular-weight
            // file can report false for Bold and be passed over here.
            SelectedFont selectedFontInfo = selFonts.FirstOrDefault(f => f.Bold == pageNumberSettings.Bold && f.Italic == pageNumberSettings.Italic);
            if (selectedFontInfo == null && selFonts.Count != 0)
            {
                selectedFontInfo = selFonts.FirstOrDefault();
                LMLogger.WriteTraceLog("Font file for user selected font " + pageNumberSettings.Font + " found, but relevant files for Bold or Italics is not present.Using the first available font file", _logger);
            }
            if (selectedFontInfo.FontFile == null)
                throw new Exception("Font file for user selected font " + pageNumberSettings.Font + " could not be found.");
            FontProgram pdfProgram = FontProgramFactory.CreateFont(selectedFontInfo.FontFile);
            // The font is created with Windows-1252 encoding, so only characters in that code page
            // render from it.
            var pdfFont = PdfFontFactory.CreateFont(selectedFontInfo.FontFile, "Windows-1252");
            return pdfFont;
        }

        /// <summary>
        /// Builds one single-page range for each page, named "&lt;dir&gt;\&lt;base&gt; page
        /// NNN.pdf". For example, page 3 of C:\docs\a.pdf becomes "C:\docs\a page 003.pdf".
        /// </summary>
        private static List<SplitInput> CreateSplitInputFiles(PdfDocument pdfDocument, string inputFileName)
        {
            var outputFiles = new List<SplitInput>();
            try
            {
                var totalPages = pdfDocument.GetNumberOfPages();
                var fileNamePrefix = Path.GetDirectoryName(inputFileName) + @"\" + Path.GetFileNameWithoutExtension(inputFileName);
                for (int pageNo = 1; pageNo <= totalPages; pageNo++)
                {
                    SplitInput splitInput = new SplitInput();
                    splitInput.fileName = fileNamePrefix + " page " + pageNo.ToString("000") + ".pdf";
                    splitInput.pageStart = pageNo;
                    splitInput.pageEnd = pageNo;
                    outputFiles.Add(splitInput);
                }
            }
            catch (SystemException ex)
            {
                throw new Exception("Error creating input files for PDF split operation", ex);
            }
            return outputFiles;
        }

        /// <summary>
        /// Results are matched to inputs by position: tempResults is built from the same files list
        /// and indexed in step with the loop. splitResults is assigned only after every range
        /// succeeds, so an exception leaves the caller's value untouched.
        /// </summary>
        private static bool SplitDocument(PdfDocument pdfDocument, string inputFileName, List<SplitInput> files, ref SplitResults splitResults)
        {
            int index = 0;
            int pageCount = pdfDocument.GetNumberOfPages();
            SplitResults tempResults = new SplitResults(inputFileName, files);
            SplitResult splitResult = new SplitResult();
            bool success = true;

            foreach (SplitInput splitInput in files)
            {
                splitResult = tempResults.results[index];
                if (!ValidPdfFilenameAndPath(splitInput.fileName))
                    throw new ApplicationException($"Split Output Filename {splitInput.fileName} is invalid or not .pdf");
                // Rejects reversed ranges and ranges past the last page before any output file is
                // opened for that range.
                if (splitInput.pageStart > splitInput.pageEnd || splitInput.pageStart > pageCount || splitInput.pageEnd > pageCount)
                    throw new ApplicationException($"Page range {splitInput.pageStart} to {splitInput.pageEnd} in {splitInput.fileName} is invalid");
                using (var pdfWriter = new PdfWriter(splitInput.fileName))
                {
                    using (var pdfOutputDocument = new PdfDocument(pdfWriter))
                    {
                        pdfDocument.CopyPagesTo(splitInput.pageStart, splitInput.pageEnd, pdfOutputDocument);
                    }
                }
                splitResult.created = true;
                tempResults.results[index] = splitResult;
                index++;
            }
            splitResults = tempResults;
            return success;
        }

        /// <summary>
        /// Returns the page count, the PDF version and every document-info entry keyed without its
        /// slash. A document with no Info dictionary yields only the first two entries.
        /// </summary>
        private static Dictionary<string, string> GetPdfProperties(PdfDocument pdfDocument)
        {
            var properties = new Dictionary<string, string>();
            properties["PDF.PageCount"] = String.Format("{0:D}", pdfDocument.GetNumberOfPages());
            properties["PDF.Version"] = String.Format("{0}", pdfDocument.GetPdfVersion());
            foreach (KeyValuePair<PdfName, PdfObject> pair in pdfDocument.GetTrailer().GetAsDictionary(PdfName.Info)?.EntrySet() ?? Enumerable.Empty<KeyValuePair<PdfName, PdfObject>>())
            {
                var key = pair.Key.ToString()
                               .Substring(1);
                var pdfString = pair.Value as PdfString;
                string returnValue;
                if (pdfString != null)
                {
                    // ToUnicodeString decodes both PDFDocEncoding and UTF-16 text strings, so
                    // non-ASCII titles come back readable.
                    returnValue = pdfString.ToUnicodeString();
                }
                else
                {
                    returnValue = pair.Value.ToString();
                }
                properties[key] = returnValue;
            }
            return properties;
        }

        /// <summary>
        /// Lays the paragraph out in a 1000 by 100 pt area, using a new Document's renderer as its
        /// parent, and returns the height of the area it occupies. The result holds for text that
        /// fits inside that area.
        /// </summary>
        private static float GetParagraphHeight(PdfDocument pdfDoc, Paragraph paragraph)
        {
            return paragraph.CreateRendererSubTree()
                             .SetParent(new Document(pdfDoc).GetRenderer())
                             .Layout(new LayoutContext(new LayoutArea(1, new Rectangle(1000, 100))))
                             .GetOccupiedArea().GetBBox().GetHeight();
        }

        /// <summary>
        /// Reads the license from the assembly's embedded resources rather than from disk, so the
        /// key file must be compiled into the assembly.
        /// </summary>
        private static void LoadiTextLicense()
        {
            string keyFileName = "iTextKey.xml";
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourcePath = assembly.GetManifestResourceNames()
                                    .Single(str => str.EndsWith(keyFileName));

            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            {
                LicenseKey.LoadLicenseFile(stream);
            }
        }

        /// <summary>
        /// Checks only the name and the directory: the extension must be .pdf in any case and the
        /// parent directory must exist. Relative names resolve against the current directory, and
        /// the file itself need not exist.
        /// </summary>
        private static bool ValidPdfFilenameAndPath(string outputFileName)
        {
            bool valid = false;
            if (Path.GetExtension(outputFileName).ToUpper() == ".PDF" && Directory.Exists(new FileInfo(outputFileName).DirectoryName))
                valid = true;
            return valid;
        }

        /// <summary>
        /// A file counts as valid when iText can open and close it as a PDF without throwing.
        /// Missing, unreadable and non-PDF files all return false, and the reason is logged at
        /// trace level.
        /// </summary>
        public static bool ValidPdfDocumentExists(string inputFileName)
        {
            bool valid = true;
            try
            {
                using (var pdfReader = new PdfReader(inputFileName))
                {
                    using (var pdfDocument = new PdfDocument(pdfReader))
                    {
                        pdfDocument.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LMLogger.WriteTraceLog(ex, "Error while checking if PDF file is valid.", _logger);
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Unlike ValidPdfDocumentExists, nothing is caught here, so a missing or unreadable file
        /// throws to the caller.
        /// </summary>
        public static int GetPDFPageCount(string inputFileName)
        {
            using (var pdfReader = new PdfReader(inputFileName))
            {
                using (var pdfDocument = new PdfDocument(pdfReader))
                {
                    return pdfDocument.GetNumberOfPages();
                }
            }
        }
    }
}
