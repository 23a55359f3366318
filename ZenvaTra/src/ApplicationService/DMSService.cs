/*
 * Downloads a stored folio document from a DMS into a per-document temp folder, and renders
 * message files as HTML for display. RetrieveMessage calls Download. Download first purges temp
 * content older than thirty minutes, then looks up the storage row, picks a DMS client for the
 * folio, applies the session's auth token and downloads synchronously. RetrieveMessage then parses
 * the file, saves each attachment beside it, points inline cid references at the saved copies or
 * lists the attachment as a row, and sanitizes the body. Download rethrows failures tagged with
 * the stage reached, while RetrieveMessage turns exceptions into an error dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Text.RegularExpressions;
using SolriVex.DocumentManagement.Client.Http;
using Independentsoft.Msg;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Web.Config;
using Attachment = Independentsoft.Msg.Attachment;
using AttachmentCollection = Independentsoft.Msg.AttachmentCollection;

namespace ZenvaTra.ApplicationService
{
    /// <summary>
    /// Performs dms actions
    /// </summary>
    public class DMSService: IRequiresSessionState
    {
        /// <summary>
        /// Removes files and subdirectories under purgePath that were created more than thirty
        /// minutes ago, and does nothing in debug mode. Delete failures are swallowed so that one
        /// locked file does not stop the sweep.
        /// </summary>
        internal static void PurgeOldFiles(string purgePath)
        {
            if (Config.IsDebugMode) return;
            var test = new DirectoryInfo(purgePath);
            // For example, a file created 31 minutes ago is deleted and one created 29 minutes ago
            // is kept.
            var oldestPoint = DateTime.Now.AddMinutes(-30.0);
            foreach (var f in test.GetFiles())
            {
                try
                {
                    if (f.CreationTime < oldestPoint)
                        f.Delete();
                }
                catch
                {
                }
            }
            foreach (var d in test.GetDirectories())
            {
                // A newer directory is skipped whole, so even old files inside it stay until the
                // directory itself ages past the cutoff.
                if (d.CreationTime >= oldestPoint) continue;
                // The old directory is emptied first by recursion, because the non-recursive
                // delete below only succeeds on an empty directory.
                PurgeOldFiles(d.FullName);
                try
                {
                    // If anything is left, such as a file in use, this throws and is ignored; a
                    // later purge retries the directory.
                    d.Delete(false);
                }
                catch
                {
                }
            }
        }

        internal static string RetrieveMessage(int folioNo, int fs_id)
        {
            // Download returns an empty string when fs_id is not positive or no single row
            // matches, so File.Exists fails and the error text is returned.
            var refile = Download(folioNo, fs_id);
            if (!File.Exists(refile))
                return @"There was an error retrieving the file.  Please contact support if this persists";
            try
            {
                var msg = new Message(refile);
                if (msg == null) return string.Empty;
                var header = string.Empty;
                var bodyText = string.IsNullOrEmpty(msg.BodyHtmlText) ? "" : msg.BodyHtmlText;
                var headerLine = "<b>{0}:</b>&nbsp;{1}<br/>";
                var messageHeaderCollection = new[] { "From", msg.SenderName,
                    "Sent", msg.ClientSubmitTime.ToString(),
                    "To", msg.DisplayTo,
                    "CC", msg.DisplayCc,
                    "BCC", msg.DisplayBcc,
                    "Subject", msg.Subject };
                // The array holds label and value pairs, 12 entries, so i runs 0, 2, ... 10 and
                // builds six header lines. Only the values are HTML-encoded.
                for (var i = 0; i < (messageHeaderCollection.Length - 1); i += 2)
                {
                    header += HtmlTemplates.PopulateMask(headerLine, true, new object[] {
                        messageHeaderCollection[i],
                        HttpUtility.HtmlEncode(messageHeaderCollection[i + 1]) });
                }
                header = "<div style=\"font-size:small;\">" + header + "</div>";
                var attachmentsHtml = string.Empty;
                if (msg.HasAttachment)
                {
                    var fi = new FileInfo(refile);
                    // Each attachment is saved as a sibling of the message: the message path after
                    // Common.RemoveExtension, an underscore, then the attachment name. For
                    // example, mail.msg with logo.png gives mail_logo.png in the same folder.
                    var attachmentsDir = Path.Combine(fi.DirectoryName, Common.RemoveExtension(fi.Name));
                    foreach (Attachment a in msg.Attachments)
                    {
                        var fileName = a.LongFileName;
                        // Dropping any directory or drive part keeps the saved attachment inside
                        // the message's temp folder.
                        if (fileName.IndexOfAny(new[] { '\\', '/', ':' }) >= 0) fileName = Path.GetFileName(fileName); // fix for filenames with full path
                        var fullPath = attachmentsDir + "_" + fileName;
                        a.Save(fullPath, true);
                        var vtp = "../" + Common.PhysicalToVirtualPath(fullPath, false);
                        // Matches inline references such as cid:name@ followed by eight
                        // alphanumerics, a dot and eight alphanumerics. A match is rewritten to
                        // the saved file's virtual path so that the image loads inline; an
                        // attachment that is not referenced inline is listed as a selectable row
                        // instead.
                        var reg = new Regex(@"cid:" + Regex.Escape(a.FileName ?? string.Empty) + @"@[a-zA-Z0-9]{8}[.][a-zA-Z0-9]{8}");
                        if (reg.IsMatch(bodyText))
                            bodyText = reg.Replace(bodyText, vtp);
                        else
                        {
                            var displayName = a.DisplayName;
                            if (string.IsNullOrEmpty(displayName)) displayName = fileName;
                            attachmentsHtml += HtmlTemplates.PopulateFileListRow("attachmentSelect",
                                fullPath, HttpUtility.JavaScriptStringEncode(vtp), HttpUtility.HtmlEncode(displayName));
                        }
                    }
                }
                // Renames a:link and a:visited selectors, drops link colour attributes and removes
                // CRLFs before the body is sanitized.
                var replacements = new[,] {
                    {"a:link", "_a_:link"},
                    {"a:visited", "_a_:visited"},
                    {"link=\"blue\"", ""},
                    {"vlink=\"purple\"", ""},
                    {"\r\n", ""}
                };
                for (var i = 0; i <= replacements.GetUpperBound(0); i++)
                    bodyText = bodyText.Replace(replacements[i, 0], replacements[i, 1]);
                var result = header + attachmentsHtml + HtmlTemplates.SanitizeMessageBody(bodyText);
                msg = null;
                return result;
            }
            catch (Exception e)
            {
                // Any parse or save failure becomes error-dialog HTML, so callers always receive
                // displayable markup.
                return HtmlTemplates.GetErrorDialog(e);
            }
        }

        /// <summary>
        /// Download a file of any type to the server for later streaming to the client
        /// </summary>
        /// <param name="folioNo"></param>
        /// <param name="fs_id"></param>
        /// <returns>the filepath of the downloaded file</returns>
        public static string Download(int folioNo, int fs_id)
        {
            // stage is updated before each step so that the outer catch can report where the
            // failure happened.
            string stage = "Starting";
            try {
                string result = String.Empty;
                stage = "Purging Old Files";
                PurgeOldFiles(Common.TempPath);
                // get the doc details from the database
                if (fs_id > 0) {
                    stage = "Getting folio document";
                    FoliosStorageManager folioStorageManager = new FoliosStorageManager();
                    DmsDataSet folioDocumentTable = folioStorageManager.GetByStorageID(fs_id);
                    // Zero or several matching rows leave result empty, and no download is
                    // attempted.
                    if (folioDocumentTable.FolioDocument.Count == 1) {
                        stage = "Getting first returned result";
                        DmsDataSet.FolioDocumentRow docRow = folioDocumentTable.FolioDocument.First();
                        stage = "Creating folio document temporary name";
                        // The folder name combines user id, file indicator, matter padded to 8
                        // digits, "FS" and storage id padded to 8. For example, user 7, indicator
                        // A, matter 123 and fs_id 45 give 7A00000123FS00000045.
                        String downloadDir = Path.Combine(Common.TempPath, String.Format("{0}{1}{2:00000000}FS{3:00000000}\\",
                            StateHelper.UserId, docRow.mfo_file_ind, docRow.mfo_matter, docRow.fs_id));
                        stage = "Downloading file";
                        DmsClient dmsClient = DmsClientInstancesManager.GetClientForFolio(docRow.fs_folio_no);
                        if (dmsClient == null) throw new Exception(String.Format("Could not find suitable DMS to download folio attachment {0}", docRow.fs_folio_no));
                        if (!StateHelper.SetDmsClientAuthTokenFromCookie(dmsClient)) {
                            throw new Exception(String.Format("Failed to set authentication for DMS client to download folio attachment {0}. Try logging in again.", docRow.fs_folio_no));
                        }
                        try {
                            // ExecuteSync blocks on the async download, so failures arrive wrapped
                            // in an AggregateException. Flattening it exposes the underlying
                            // error.
                            result = TaskHelper.ExecuteSync(() => dmsClient.DownloadFolioAttachment(docRow.fs_folio_no, System.Threading.CancellationToken.None, "", downloadDir));
                            stage = "File downloaded";
                        }
                        catch (AggregateException aggEx) {
                            stage = "File not downloaded";
                            var ex = aggEx.Flatten().InnerException;
                            throw new Exception(String.Format("Failed to download folio attachment {0}. {1}", docRow.fs_folio_no, ex.Message), ex);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex) {
                // The new exception keeps the caught exception's inner exception, so the wrapper
                // from the download catch is dropped. Its message text is kept, prefixed with the
                // stage.
                throw new Exception("Error downloading file at stage: [" + stage + "]" + ex.Message, ex.InnerException);
            }
        }
    }
}
