/*
 * Writes a folio's identifying values into a Word .docx as custom document properties and turns
 * DP_ placeholder text into DOCPROPERTY fields that display them. The outer SetWordProperties
 * entry point downloads and checks out the folio's attachment when no local file is set, and
 * closes the document in a running Word instance when asked. It then calls the Folio overload,
 * which fills the shared seven-entry property dictionary, compares it with the file and rewrites
 * the properties through SetCustomProperty. Afterwards it either reopens the file in visible Word
 * and saves it, or refreshes fields through a hidden Word copy and checks the attachment back in.
 * Open XML SDK handles file contents and Word interop handles anything needing a live Word
 * instance; work is skipped when the DP/DOP parameter flag is not Y.
 */
namespace SolriVex.DocumentManagement.Client {
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.CustomProperties;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.VariantTypes;
    using DocumentFormat.OpenXml.Wordprocessing;
    using SolriVex.Common.ExtensionMethods;
    using SolriVex.DocumentManagement.Client.Http;
    using Application = Microsoft.Office.Interop.Word.Application;
    using Document = Microsoft.Office.Interop.Word.Document;
    using SolriVex.DocumentManagement.Models;
    using SolriVex.LogProvider;
    using SolriVex.PracticeManagement.ApplicationService.Folios;
    using SolriVex.PracticeManagement.ApplicationService.Parameters;
    using SolriVex.PracticeManagement.DataSets;
    using static SolriVex.PracticeManagement.DataSets.DmsDataSet;
    using SolriVex.PracticeManagement.DataSets.ModelConverters;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    /// <summary>
    /// FileName, UpdateField and WordOpenedExternally must be set before calling the instance
    /// methods, since nearly every one opens FileName from disk.
    /// </summary>
    public class LMCustomDocumentProperties {
        /// <summary>
        /// Written as the body of the marker file created beside a document that is open in Word,
        /// before that document is closed.
        /// </summary>
        public const string CustomPropsText = "CustomDocumentProperties";
        /// <summary>
        /// Only this extension is handled; the comparison ignores case, so DOCX passes while doc or
        /// docm do not.
        /// </summary>
        private static readonly string WordFileType = "docx";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Selects which variant element SetCustomProperty writes; the folio properties all use
        /// Text.
        /// </summary>
        private enum PropertyTypes {
            YesNo,
            Text,
            DateTime,
            NumberInteger,
            NumberDouble
        }

        /// <summary>
        /// Path of the working .docx; every Open XML and interop call in the class opens this path,
        /// and the outer SetWordProperties replaces it with a downloaded copy when it is empty or
        /// missing.
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// When true, View mode still rewrites a document whose properties already exist but
        /// differ.
        /// </summary>
        public bool UpdateField { get; set; }

        /// <summary>
        /// When true, the outer SetWordProperties closes the document in Word before writing and
        /// reopens it in visible Word afterwards.
        /// </summary>
        public bool WordOpenedExternally { get; set; }

        /// <summary>
        /// Cached once by the constructor; the instance methods that change or inspect the file
        /// return early when it is false.
        /// </summary>
        private bool _isCustomPropertyEnabled = false;

        /// <summary>
        /// Holds the seven folio property names as fixed keys; values stay empty until
        /// SetWordProperties(Folio) fills them, so placeholder replacement on a fresh instance
        /// inserts empty display text. The keys also drive the existence check, the field search
        /// and the placeholder names.
        /// </summary>
        private Dictionary<LMCustomProperties, string> _customLMProps = new() {
            {LMCustomProperties.LMFolioNo, string.Empty},
            {LMCustomProperties.LMOriginalFolioNo, string.Empty},
            {LMCustomProperties.LMFolioBasedOn, string.Empty},
            {LMCustomProperties.LMVersionNo, string.Empty},
            {LMCustomProperties.LMFolioVersionNo, string.Empty},
            {LMCustomProperties.LMFileNo, string.Empty},
            {LMCustomProperties.LMFileInd, string.Empty}
        };


        public LMCustomDocumentProperties() {
            // Reads the parameter table once per instance, so a later change to the flag is seen
            // only by instances created afterwards.
            _isCustomPropertyEnabled = CustomDocumentIsPropertyEnabled();
        }

        /// <summary>
        /// True only when the first row returned for DP/DOP has flag Y; a null dataset or no rows
        /// gives false. Unlike the cached instance flag, this queries on every call.
        /// </summary>
        public static bool CustomDocumentIsPropertyEnabled() {
            var result = false;
            var ds = new ParametersManager().SearchByParTypeAndCode("DP", "DOP");
            if (ds != null && ds.Parameters.Rows.Count > 0)
            {
                result = ds.Parameters[0].Par_Flag == "Y";
            }
            return result;
        }

        private bool SupportedWordFileType() {
            // Strips the leading dot, e.g. report.DOCX gives DOCX, which the overload accepts.
            var typeExtension = Path.GetExtension(FileName).TrimStart('.');
            return SupportedWordFileType(typeExtension);
        }

        public static bool SupportedWordFileType(string fileExtension) => (string.Equals(WordFileType, fileExtension, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Reads the property straight from FileName on disk, so it reflects only what has been
        /// saved there, not what is open in Word.
        /// </summary>
        public bool PropertyValueMatchesWithDocument(string propertyName, string propValue) {
            if (!SupportedWordFileType()) {
                return false;
            }

            // Names outside the LMCustomProperties enum never match, even if a property with that
            // name exists in the file.
            if (!Enum.TryParse(propertyName, out LMCustomProperties customProp)) {
                return false;
            }

            using WordprocessingDocument doc = WordprocessingDocument.Open(FileName, false);
            // The package opened read-only above stays open until the method returns; a missing
            // custom-properties part means no match.
            var customProps = doc.CustomFilePropertiesPart;

            if (customProps == null) {
                return false;
            }

            var openXmlProps = customProps.Properties;
            if (openXmlProps is null) {
                return false;
            }

            try {
                var result = string.Empty;
                // The cast assumes every child is a CustomDocumentProperty; any other element
                // throws, and the catch below turns that into false.
                var prop = openXmlProps
                    .Where(p => ((CustomDocumentProperty)p).Name.Value == propertyName)
                    .FirstOrDefault();
                if (prop is null) {
                    return false;
                }

                // InnerText is the text of the variant child, so a Text property holding 1500v3
                // equals the string 1500v3; == compares ordinally and case-sensitively.
                result = prop.InnerText;
                return propValue == result;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the properties were written or, in the check-in path, when fields
        /// needed a refresh; throws after three failed attempts to update the file.
        /// </summary>
        public bool SetWordProperties(SolriVex.PracticeManagement.DataSets.FoliosDataSet dsFolios, CustomPropertyMode mode, string userId) {
            // True when this call downloaded, and so checked out, the attachment, which later
            // obliges it to check the attachment back in.
            bool CheckedOut = false;

            if (!_isCustomPropertyEnabled) {      // custom document properties are not enabled
                return false;
            }

            // Only the first folio row and the first document row for that folio are used.
            Folio folio = FolioModelConverter.FromDataRow(dsFolios.Folios[0]);
            FoliosStorageManager dmsManager = new();
            FolioDocumentRow folioDocument = dmsManager.SearchByFolio(folio.Id).FolioDocument[0];

            if (FileName.IsNullOrEmpty() || !File.Exists(FileName)) {
                // The name joins the checkout directory, folio id, a timestamp and the stored
                // extension, e.g. folio 1500 with docx gives ...\1500<timestamp>.docx; the path
                // returned by the download then replaces it.
                FileName = string.Format("{0}\\{1}{2}.{3}", Http.DmsClient.Globals.GetFolioCheckOutDir(folio.Id), folio.Id, DateTime.Now.ToString("yyyyMMddhhmmss"), folioDocument.fs_storage);
                FileName = DmsClientUI.DownloadFolioAttachment(folioDocument.fs_server, folio.Id, true, true, "", userId, FileName);
                CheckedOut = true;              // downloading checks out the attachment
            }

            // A downloaded attachment that is not a docx is checked straight back in rather than
            // left checked out.
            if (!SupportedWordFileType()) {     // can't set properties
                if (CheckedOut) {
                    // Re-reads the document row so the check-in works from its state after the
                    // download rather than the row read earlier.
                    folioDocument = dmsManager.SearchByFolio(folio.Id).FolioDocument[0];
                    CheckInHelper.CheckInIfCheckedOut(folioDocument, false, userId);
                }
                return false;
            }

            var WordClosed = false;
            // Empty when the document's folder holds no ~$ file, which also skips the close step
            // below.
            var tempFileName = GetTempFileName();

            if (WordOpenedExternally & tempFileName != string.Empty) {

                // To allow password protected Word docs to close without prompts
                // we create a marker file in the same directory as the Word doc, removed after the document is reopened

                using (FileStream fs = File.Create(tempFileName)) {
                    // Add some text to file
                    Byte[] title = new System.Text.UTF8Encoding(true).GetBytes(CustomPropsText);
                    fs.Write(title, 0, title.Length);
                }
                string closeWordError = string.Empty;
                // WordClosed is true only when a running Word had this exact path open and it was
                // saved and closed.
                WordClosed = CloseWordDocument(out closeWordError);
                if (string.Equals(closeWordError, "Can't connect to Microsoft Word Document.")) {     // when this error, there s no need to check in, file was closed without updating property
                    // Setting the flag routes the later code through the check-in branch, since
                    // WordClosed is false whenever this error is returned.
                    CheckedOut = true;                      // do not check in again - file is already checked in
                }

            }

            // Allows three attempts: each failure waits one second and closes the document in Word
            // before retrying, and the third failure logs and throws.
            int retryCount = 3;
            bool result;
            while (true) {                                      // if can not finish (e.g. open word document has a dialog window), retry.
                try {
                    // Now set the properties in the MS Word file
                    result = SetWordProperties(folio, mode, userId);

                    break;
                }
                catch (Exception ex) {
                    string message = string.Empty;


                    System.Threading.Thread.Sleep(1000);
                    if (--retryCount == 0) {
                        // message is cleared at the start of every failure, so the exception
                        // thrown on the last attempt carries the fixed busy-Word text.
                        if (string.IsNullOrEmpty(message)) {
                            message = @"The 'Add/Modify Folio' function cannot be performed because Microsoft Word is busy. Click 'OK' and then attend to any open dialogue boxes before trying again.";
                        }
                        LMLogger.WriteErrorLog(ex, message, _logger, "SetWordProperties");
                        throw new Exception(message);
                    }

                    // need to close the word document, to avoid exclusive access by the word document
                    WordClosed = CloseWordDocument(out message);
                    continue;
                }
            }

            // Refresh document and reload
            string reloadAnchor = string.Empty;
            // reloadAnchor records which step was running so the error log names it.
            try {
                // Only a document this method closed in Word is reopened, in a visible instance.
                if (WordOpenedExternally && WordClosed) {
                    reloadAnchor = "Opening Document";
                    Application wordApp = new Application {
                        Visible = true
                    };

                    Document doc = null;
                    try {
                        doc = wordApp.Documents.Open(FileName);
                        // Marking the document unsaved forces SaveAs to write the file back out,
                        // keeping whatever Word changed while opening it, such as refreshed
                        // fields.
                        doc.Saved = false;
                        doc.SaveAs();
                    }
                    finally {
                        if (doc != null) {
                            // Both COM objects are released even if opening or saving fails; the
                            // Word instance itself is left running and visible.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                        }
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);
                    }

                    if (tempFileName != string.Empty) {
                        // Removes the marker file once the document has been reopened.
                        File.Delete(tempFileName);
                    }
                }
                else {

                    // Runs only when this call holds a checkout; a caller-supplied file that was
                    // not closed in Word gets no refresh or check-in.
                    if (CheckedOut) {
                        reloadAnchor = "Check-in Document";
                        // Refresh happens only in Edit or EditPrompt mode and only when the file
                        // contains DOCPROPERTY fields for the folio properties.
                        bool doRefresh = ((mode == CustomPropertyMode.Edit || mode == CustomPropertyMode.EditPrompt)) && DocumentHasLmFields();

                        // The return value becomes whether a refresh was needed, replacing the
                        // result of the property write.
                        result = doRefresh;

                        // with re-checkout downloaded attachment, we must refresh and check in
                        if (doRefresh) {
                            RefreshFieldsAndToc(false);
                        }

                        // Check in the checked out file
                        folioDocument = dmsManager.SearchByFolio(folio.Id).FolioDocument[0];
                        CheckInHelper.CheckInIfCheckedOut(folioDocument, false, userId);
                    }
                }
            }
            catch (Exception ex) {
                LMLogger.WriteErrorLog(ex, reloadAnchor, _logger, "SetWordProperties");
                // Errors here are logged with the step name and rethrown unchanged.
                throw;
            }
            try {
                // Failure to clean up idle Word instances is logged but never fails the call.
                WordHelper.CloseEmptyWordInstances();
            } catch (Exception ex) {
                LMLogger.WriteErrorLog(ex, "Failure in closing empty MS Word instance", _logger, "SetWordProperties");
            }
            return result;
        }

        /// <summary>
        /// Returns true only when it wrote the properties; it returns false when disabled, not a
        /// docx, in View mode with existing properties, when all seven already match, or when the
        /// user cancels the prompt.
        /// </summary>
        public bool SetWordProperties(Folio folio, CustomPropertyMode mode, string userid) {
            if (!_isCustomPropertyEnabled) {      // custom document properties are not enabled
            return false;
        }

        if (!SupportedWordFileType()) {         // Can't set properties

            return false;
        }

        // initialise the custom properties
        _customLMProps[LMCustomProperties.LMFolioNo] = folio.Id.ToString();
        _customLMProps[LMCustomProperties.LMOriginalFolioNo] = folio.OriginalFolioId.ToString();
        _customLMProps[LMCustomProperties.LMFolioBasedOn] = folio.BasedOnFolioId.ToString();
        _customLMProps[LMCustomProperties.LMVersionNo] = folio.VersionNo.ToString();
        // Joins original folio and version, e.g. original folio 1500 at version 3 gives 1500v3.
        _customLMProps[LMCustomProperties.LMFolioVersionNo] = folio.OriginalFolioId.ToString() + "v" + folio.VersionNo.ToString();
        _customLMProps[LMCustomProperties.LMFileNo] = folio.FileNo.ToString();
        _customLMProps[LMCustomProperties.LMFileInd] = folio.FileInd;

        // Existence below means all seven names are present; if any is missing, every property is
        // written without comparing or prompting, even in View mode.
        bool updateDoc = true;                  // update the properties

        // check whether word document has custom properties defined
        if (!CheckIfWordCustomPropertyExists(FileName)) {    // custom properties do not exist
            updateDoc = true;
        }
        else {
                if (mode == CustomPropertyMode.View && !UpdateField) {            //  ***  view mode - should not change the document  ***
                    return false;
                }
            // compare custom properties in the document and the file
            var propertyMatch = true;

            // Stops at the first name whose stored text differs or is missing; each comparison
            // reopens the file.
            foreach (var customProp in _customLMProps) {
                propertyMatch = PropertyValueMatchesWithDocument(customProp.Key.ToString(), customProp.Value);
                if (!propertyMatch) {
                    break;
                }
            }

            if (propertyMatch) {                                       // properties match with the custom properties on the document - no need to update
                return false;
            }

            /*
             * Alert user
             *  if edit with prompt, prompt for updating custom document properties
             */
            if (mode == CustomPropertyMode.EditPrompt && MessageBoxHelper.Show("Do you wish to update the Folio Properties in Word?", "Edit Attachment", MessageBoxButtons.OKCancel) == DialogResult.Cancel) {
                return false;
            }

            updateDoc = true;
        }

        if (!updateDoc) { 
            return false;  
        }

        // Write properties to the file
        foreach (var customProp in _customLMProps) {
            // Each call reopens the file for writing and replaces one property, so the package is
            // opened seven times here.
            SetCustomProperty(customProp.Key.ToString(), customProp.Value, PropertyTypes.Text); // for LM custom properties, all properties are text
        }

        // enable document property links
        if (DocumentHasLmFields()) {
            using WordprocessingDocument document = WordprocessingDocument.Open(FileName, true);

            // Writing updateFields into the settings part makes Word refresh the DOCPROPERTY
            // fields when the file is next opened; without a settings part the properties are
            // still written and true is returned.
            DocumentSettingsPart documentSettingsPart = document.MainDocumentPart.GetPartsOfType<DocumentSettingsPart>().FirstOrDefault();

            if (documentSettingsPart is null) {
                return true;
            }

            // tells word to update the fields when it opens the Word file
            UpdateFieldsOnOpen updateFieldsOnOpen = new()
            {
                Val = new OnOffValue(true)
            };
            // PrependChild places the element as the first child of the settings element.
            documentSettingsPart.Settings.PrependChild<UpdateFieldsOnOpen>(updateFieldsOnOpen);

            documentSettingsPart.Settings.Save();
        }

        return true;
    }

        /// <summary>
        /// Converts DP_ placeholder text in the body, every header and every footer into
        /// DOCPROPERTY fields and saves the package; needs a non-empty FileName, a docx and the
        /// enable flag.
        /// </summary>
        public void EnableLMFields() {
            if (string.IsNullOrEmpty(FileName)) {
                return;     // file does not exists - can't set properties
            }

            if (!SupportedWordFileType()) {     // can't set properties
                return;
            }

            if (!_isCustomPropertyEnabled) {      // custom document properties are not enabled
            return;
            }

            using WordprocessingDocument document = WordprocessingDocument.Open(FileName, true);
            Body body = document.MainDocumentPart.Document.Body;

            IEnumerable<Paragraph> paragraphs = body.Descendants<Paragraph>();
            ReplacePlaceholdersWithFields(paragraphs);

            // check headers and footers
            foreach (var header in document.MainDocumentPart.HeaderParts) {
                paragraphs = header.RootElement.Descendants<Paragraph>();
                ReplacePlaceholdersWithFields(paragraphs);
            }

            foreach (var footer in document.MainDocumentPart.FooterParts) {
                paragraphs = footer.RootElement.Descendants<Paragraph>();
                ReplacePlaceholdersWithFields(paragraphs);
            }

            // Saves once after all three regions are processed; the using declaration disposes the
            // package on return.
            document.Save();
        }

        /// <summary>
        /// Replaces an empty .docx, which holds no Open XML package, with a minimal one containing
        /// a single empty paragraph. The new file is built under ReadOnlyPath\T with the same name;
        /// overwrite copies it over the original, otherwise its path is returned.
        /// </summary>
        public static string GetNewFileIfZeroSize(string fileName, bool overwrite = false) {
            if (!CustomDocumentIsPropertyEnabled()) {
                return fileName ;       // custom document properties are not enabled
            }

            if (!SupportedWordFileType(Path.GetExtension(fileName).TrimStart('.'))) {        // can't set properties
                return fileName;
            }

            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            FileInfo info = new(fileName);
            if (info.Length != 0) { // file has content, no need to create a new file
                return fileName;
            }

            var mergedFileDir = Path.Combine(Http.DmsClient.Globals.ReadOnlyPath, "T");
            Directory.CreateDirectory(mergedFileDir);
            var mergedFile = Path.Combine(mergedFileDir, Path.GetFileName(fileName));

            using (var document = WordprocessingDocument.Create(mergedFile, WordprocessingDocumentType.Document)) {
                var mainPart = document.AddMainDocumentPart();
                mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document();
                mainPart.Document
                        .AppendChild(new Body())
                        .AppendChild(new Paragraph())
                        .AppendChild(new Run())
                        .AppendChild(new Text(string.Empty))
                        ;
            }

            if (overwrite) {
                File.Copy(mergedFile, fileName, true);
            }
            else {
                fileName = mergedFile;
            }
            return fileName;
        }

        /// <summary>
        /// Searches for the exact field text ReplacePlaceholdersWithFields writes, two spaces
        /// around the name included, so fields typed with other spacing are not found.
        /// </summary>
        public bool DocumentHasLmFields() {
            if (string.IsNullOrEmpty(FileName)) {
                return false;   // file does not exists - can't set properties
            }

            if (!SupportedWordFileType()) {     // can't set properties
                return false;
            }

            if (!_isCustomPropertyEnabled) {      // custom document properties are not enabled
                return false;
            }

            foreach (var customProp in _customLMProps) {
                var propertyString = "DOCPROPERTY  " + customProp.Key.ToString() + "  \\* MERGEFORMAT";

                // The package is reopened read-only for each of the seven names; the first hit in
                // body, headers or footers returns true.
                using (WordprocessingDocument document = WordprocessingDocument.Open(FileName, false)) {
                    Body body = document.MainDocumentPart.Document.Body;

                    IEnumerable<Paragraph> paragraphs = body.Descendants<Paragraph>();
                    if (ParagraphHasLmFields(paragraphs, propertyString)) {
                        return true;
                    }

                    // check headers and footers
                    foreach (var header in document.MainDocumentPart.HeaderParts) {
                        paragraphs = header.RootElement.Descendants<Paragraph>();
                        if (ParagraphHasLmFields(paragraphs, propertyString)) {
                            return true;
                        }
                    }

                    foreach (var footer in document.MainDocumentPart.FooterParts) {
                        paragraphs = footer.RootElement.Descendants<Paragraph>();
                        if (ParagraphHasLmFields(paragraphs, propertyString)) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns at once when there are no folio fields; otherwise works on a random-named copy
        /// in a hidden Word instance and copies the result over FileName, which must then be
        /// writable.
        /// </summary>
        public void RefreshFieldsAndToc(bool merging = false) {
            if (!DocumentHasLmFields()) {
                return;
            }
            Application wordApp = new Application {
                Visible = false
            }; 
            Document doc = null;
            
            var newFileName = Path.Combine(Http.DmsClient.Globals.ReadOnlyPath, Path.GetRandomFileName() + ".docx");
            // Copying first means Word never opens FileName itself.
            File.Copy(FileName, newFileName, true);
            try {
                {
                    // update the Table of Contents
                    doc = wordApp.Documents.Open(newFileName);
                    // Word collections are 1-based, so the loops run from 1 to Count inclusive.
                    for (int i = 1; i <= doc.TablesOfContents.Count; i++) {
                        doc.TablesOfContents[i].Update();
                    }

                    // update fields
                    if (_isCustomPropertyEnabled) {
                        {
                            Microsoft.Office.Interop.Word.Fields fields = doc.Fields;
                            // Only DOCPROPERTY fields are updated; a failure on one field is
                            // trace-logged and the rest still run.
                            for (int fieldCounter = 1; fieldCounter <= fields.Count; fieldCounter++) {
                                try {
                                    Microsoft.Office.Interop.Word.Field field = fields[fieldCounter];
                                    if (field.Type == Microsoft.Office.Interop.Word.WdFieldType.wdFieldDocProperty) {
                                        field.Update();
                                    }
                                }
                                catch (Exception ex) {
                                    LMLogger.WriteTraceLog(ex, "Error Updating CDP Field", _logger, "RefreshFieldsAndToc");
                                }
                            }

                            System.Runtime.InteropServices.Marshal.ReleaseComObject(fields);
                        }
                    }

                    // save and close the document for re-use
                    doc.Save();
                    // Saved and closed before Quit so the copy on disk holds the updated contents
                    // of the tables and fields.
                    doc.Close();
                }
            }
            catch (Exception ex) {
                // Errors are logged but not rethrown, so the copy is still written back over
                // FileName below, possibly without updates.
                LMLogger.WriteErrorLog(ex, "Caught unexpected exception while updating document.", _logger, "RefreshFieldsAndToc");
            }
            finally {
                // Quit runs before the release so the hidden Word instance does not stay running.
                wordApp.Quit();
                if (doc != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);
            }

            File.Copy(newFileName, FileName, true);

            // The temporary copy is deleted in the background; the method does not wait for it.
            Task.Run(() => {
                PathHelper.Delete(newFileName, true);
            });
        }

        /// <summary>
        /// Finds the document in a running Word instance and, only if its full path equals
        /// FileName, saves and closes it. Returns false when it is not open; the error text is
        /// passed out only when the exception message contains Can't connect, which the caller
        /// checks.
        /// </summary>
        private bool CloseWordDocument(out string error) {
            var result = false;
            error = string.Empty;

            Application wordapp = null;
            Document openDoc = null;

            try {
                openDoc = WordHelper.GetWordDocument(FileName, ref wordapp);
                // == is ordinal and case-sensitive, so a path differing only in case counts as not
                // open.
                if (openDoc.FullName == FileName) {
                    result = true;
                }

                if (result) {
                    openDoc.Save();
                    openDoc.Close(Microsoft.Office.Interop.Word.WdSaveOptions.wdSaveChanges);
                }
            }
            catch (Exception ex) {      // Word file is not opened, continue 
                if (ex.Message.Contains("Can't connect")) {
                    error = ex.Message;
                }
                result = false;
            }
            finally {
                if (openDoc is not null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(openDoc);
                }

                if (wordapp is not null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wordapp);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the first ~$ entry in FileName's folder, which may belong to any document there,
        /// and returns its path with a .txt extension, e.g. ~$report.docx gives ~$report.txt;
        /// returns empty when there is none.
        /// </summary>
        private string GetTempFileName() {
            var dirInfo = new DirectoryInfo(Path.GetDirectoryName(FileName));
            var tempFile = dirInfo.GetFiles().FirstOrDefault(r => r.Name.StartsWith("~$"));
            if (tempFile is not null) {
                return Path.Combine(Path.GetDirectoryName(tempFile.FullName), Path.GetFileNameWithoutExtension(tempFile.Name) + ".txt");
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when the file has a custom-properties part naming all seven folio properties;
        /// values are not checked. A child that is not a CustomDocumentProperty makes the cast
        /// throw, which also yields false.
        /// </summary>
        private bool CheckIfWordCustomPropertyExists(string fileName) {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(fileName, false)) {
                var customProperties = doc.CustomFilePropertiesPart;

                if (customProperties == null) {
                    return false;                       // no custom properties on document
                }

                var openXmlProps = customProperties.Properties;
                if (openXmlProps is null) {
                    return false;                       // no custom properties on document
                }

                foreach (var customProp in _customLMProps) {
                    try {
                        var prop = openXmlProps
                            .Where(p => ((CustomDocumentProperty)p).Name.Value == customProp.Key.ToString())
                            .FirstOrDefault();
                        if (prop is null) {
                            return false;
                        }
                    }
                    catch (Exception) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the property element first and throws InvalidDataException on a type mismatch
        /// before touching the file, then opens FileName for writing and replaces any property with
        /// the same name.
        /// </summary>
        private void SetCustomProperty(string propertyName, object propertyValue, PropertyTypes propertyType) {
            /*
            Set the value of a custom document property.

            If the custom property cannot be set, property type is invalid, or value does not match property type, raise Exception error.
            */

            // Create new custom property and let document formatter handle the rest
            var customProperty = new CustomDocumentProperty();
            bool propertyTypeMismatch = false;
            // Handle based on property type
            switch (propertyType) {
            case PropertyTypes.DateTime:
                    if (!(propertyValue is DateTime)) {
                        propertyTypeMismatch = true;
                        break;
                    }

                    // Round-trip W3C format for updating dates and times to UTC/GMT
                    customProperty.VTFileTime = new VTFileTime(string.Format("{0:s}Z", Convert.ToDateTime(propertyValue)));
                    break;
                case PropertyTypes.NumberInteger:
                    if (propertyValue is not int) {
                        propertyTypeMismatch = true;
                        break;
                    }

                    customProperty.VTInt32 = new VTInt32(propertyValue.ToString());
                    break;
                case PropertyTypes.NumberDouble:
                    if (!(propertyValue is double)) {
                        propertyTypeMismatch = true;
                        break;
                    }

                    customProperty.VTFloat = new VTFloat(propertyValue.ToString());
                    break;
                case PropertyTypes.Text:
                    // Text accepts any value through ToString; a null value throws
                    // NullReferenceException here.
                    customProperty.VTLPWSTR = new VTLPWSTR(propertyValue.ToString());
                    break;
                case PropertyTypes.YesNo:
                    if (!(propertyValue is bool)) {
                        propertyTypeMismatch = true;
                        break;
                    }

                    // bool.ToString gives True or False, lowered to true or false for the variant.
                    customProperty.VTBool = new VTBool(Convert.ToBoolean(propertyValue).ToString().ToLower());
                    break;
            }

            if (propertyTypeMismatch) {
                throw new InvalidDataException("propertyValue");
            }

            // Set name
            customProperty.FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";
            customProperty.Name = propertyName;

            // Connect to the document
            using (WordprocessingDocument doc = WordprocessingDocument.Open(FileName, true)) {
                var docProps = doc.CustomFilePropertiesPart;
                if (docProps == null) {
                    // No custom properties at all on the document so add new ones
                    docProps = doc.AddCustomFilePropertiesPart();
                    docProps.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
                }

                var openXmlProps = docProps.Properties;

                if (openXmlProps != null) {
                    var refinedOpenXmlProps = openXmlProps.Where(p => ((CustomDocumentProperty)p).Name.Value == propertyName).FirstOrDefault();

                    if (refinedOpenXmlProps is not null) { // custom property exists.
                        // Removing the old element first keeps names unique, so repeated calls
                        // leave one entry per name.
                        refinedOpenXmlProps.Remove();      // Remove matching property if found
                    }

                    // Append new property to end
                    openXmlProps.AppendChild(customProperty);

                    // Microsoft Office seems to need this set before it will display them
                    int index = 2;
                    // Renumbers every property in order from 2, e.g. three properties get ids 2, 3
                    // and 4, so ids stay consecutive after the remove and append.
                    foreach (CustomDocumentProperty prop in openXmlProps) {
                        prop.PropertyId = index++;
                    }

                    openXmlProps.Save();
                }
            }
        }

        /// <summary>
        /// For each folio property, finds runs containing DP_ plus the property name and rebuilds
        /// them as a complete field: begin, instruction, separate, value run, end. The text shown
        /// until Word updates the field is the dictionary value.
        /// </summary>
        private void ReplacePlaceholdersWithFields(IEnumerable<Paragraph> paragraphs) {
            string DP_ = "DP_";
            foreach (var paragraph in paragraphs) {
                foreach (var customProp in _customLMProps) {
                    string placeholderText = DP_ + customProp.Key.ToString();

                    // Matching uses the run's whole text but edits only its first Text element,
                    // and a placeholder split across runs is not found.
                    var runs = paragraph.Descendants<Run>().Where(r => r.InnerText.Contains(placeholderText));
                    if (runs.Count() == 0) {
                        continue;
                    }

                    foreach (var run in runs) {
                        Run beforeRun = null;
                        Text txt = run.Descendants<Text>().First();
                        var runProperties = run.RunProperties;

                        // Whole text is the placeholder, e.g. DP_LMFileNo becomes the value and
                        // this run becomes the field's result run.
                        if (txt.Text.Length == placeholderText.Length) {                    // The only texts inside the run
                            txt.Text = customProp.Value;
                            beforeRun = run;
                        }
                        else if (txt.Text.StartsWith(placeholderText) && txt.Text.Trim().Length != placeholderText.Length) { // only starting string
                            // The lookbehind takes everything after the placeholder, e.g.
                            // DP_LMFileNo is due gives " is due", moved to a new run after this
                            // one; placeholder names are letters and underscores, so no escaping
                            // is needed.
                            Regex sr = new(@"(?<=" + placeholderText + ").*");
                            var otherText = sr.Match(txt.Text).Value;
                            txt.Text = customProp.Value;
                            beforeRun = run;

                            Run otherRun = GetRun(otherText, runProperties);
                            paragraph.InsertAfter<Run>(otherRun, beforeRun);
                        }
                        else if (txt.Text.EndsWith(placeholderText) && txt.Text.Trim().Length != placeholderText.Length) {    // only ending string
                            // Keeps the text before the placeholder in this run and inserts the
                            // value run after it.
                            Regex er = new(@"^.*(?=(" + placeholderText + "))");
                            txt.Text = er.Match(txt.Text).Value;

                            beforeRun = GetRun(customProp.Value, runProperties);
                            paragraph.InsertAfter<Run>(beforeRun, run);
                        }
                        else if (txt.Text.Contains(placeholderText)) {         // the inside of text
                            // Placeholder in the middle: the prefix stays and the value run then
                            // the suffix run follow, e.g. Ref DP_LMFileNo here gives "Ref ",
                            // value, " here".
                            Regex sr = new(@"(?<=" + placeholderText + ").*");
                            var otherText = sr.Match(txt.Text).Value;
                            Regex er = new(@"^.*(?=(" + placeholderText + "))");
                            txt.Text = er.Match(txt.Text).Value;

                            beforeRun = GetRun(customProp.Value, runProperties);
                            paragraph.InsertAfter<Run>(beforeRun, run);

                            Run otherRun = GetRun(otherText, runProperties);
                            paragraph.InsertAfter<Run>(otherRun, beforeRun);
                        }

                        // 1. Add field before the run for the property name
                        var beginRun = GetRun(FieldCharValues.Begin, runProperties);
                        // beforeRun is always the run holding the displayed value, so begin, code
                        // and separate go before it and end directly after it.
                        paragraph.InsertBefore<Run>(beginRun, beforeRun);

                        // 2. Add a run with the field code that will show the custom document property
                        // We need two instructions text elements. One begins the field and the other ends the field
                        var customPropRun = new Run();
                        if (runProperties is not null) {
                            customPropRun.AppendChild(runProperties.CloneNode(true) as RunProperties);
                        }

                        // this is the code that will actually show the custom document property
                        // make sure you have the leading space in " DOCPROPERTY ...."
                        FieldCode customFieldCode = new()
                        {
                            Space = SpaceProcessingModeValues.Preserve,
                            Text = " DOCPROPERTY  " + customProp.Key.ToString() + "  \\* MERGEFORMAT "
                        };

                        customPropRun.Append(customFieldCode);

                        paragraph.InsertAfter<Run>(customPropRun, beginRun);

                        // 3. Add a run to indicate the separator to display the custom document 
                        // property value and the placeholder
                        var separatorRun = GetRun(FieldCharValues.Separate, runProperties);
                        paragraph.InsertAfter<Run>(separatorRun, customPropRun);

                        // 4. Next we want to close out the field. This keeps word from displaying
                        // the reset of the documents as a field value.
                        var endRun = GetRun(FieldCharValues.End, runProperties);
                        // Inserted last and directly after the value run, so it lands ahead of any
                        // suffix run added earlier: prefix, begin, code, separate, value, end,
                        // suffix.
                        paragraph.InsertAfter<Run>(endRun, beforeRun);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a run with the given text and a deep copy of the source formatting, prepended
        /// since run properties must come first in a run.
        /// </summary>
        private Run GetRun(string runText, RunProperties runProperties) {
            Run run = new();
            Text text = new(runText);
            run.Append(text);

            if (runProperties != null) {
                run.PrependChild(runProperties.CloneNode(true) as RunProperties);
            }

            return run;
        }

        /// <summary>
        /// Builds a field-character run; the formatting copy is added before the field character,
        /// so it still comes first.
        /// </summary>
        private Run GetRun(FieldCharValues fieldCharValue, RunProperties runProperties) {
            Run run = new();
            if (runProperties != null) {
                run.AppendChild(runProperties.CloneNode(true) as RunProperties);
            }
            FieldChar fieldChar = new()
            {
                FieldCharType = fieldCharValue
            };
            run.Append(fieldChar);
            return run;
        }

        /// <summary>
        /// Checks simple fields' instruction text and ordinary runs' text; a complex field's code
        /// sits in a run's FieldCode element, whose text is part of that run's InnerText.
        /// </summary>
        private bool ParagraphHasLmFields(IEnumerable<Paragraph> paragraphs, string propertyString) {
            foreach (var paragraph in paragraphs) {
                OpenXmlElement lmFields = paragraph.Descendants<SimpleField>()
                    .FirstOrDefault(r => r.Instruction.InnerText.Contains(propertyString));
                if (lmFields != null) {
                    return true;
                }

                lmFields = paragraph.Descendants<Run>()
                    .FirstOrDefault(r => r.InnerText.Contains(propertyString));
                if (lmFields != null) {
                    return true;
                }
            }

            return false;
        }

    }
}
