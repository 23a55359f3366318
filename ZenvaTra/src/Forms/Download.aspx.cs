/*
 * Serves a stored document inline or, for Outlook .msg files, renders it as HTML inside the page.
 * Page_Load calls DownloadFolioDocument, which either fetches a folio file through DMSService
 * using query-string numbers or resolves a named file under the temp folder. Other file types go
 * to TransmitFile, which streams the file and suppresses the page markup. DisplayMsg fills the
 * three literals with header rows, an attachment list and a sanitized body, saving attachments to
 * the temp folder so inline images and attachment links can point at them.
 */
using ZenvaTra.ApplicationService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Independentsoft.Msg;

namespace ZenvaTra.Forms
{
    public class Download : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl viewerContent;
        protected System.Web.UI.WebControls.Literal messageHeader;
        protected System.Web.UI.WebControls.Literal messageAttachments;
        protected System.Web.UI.WebControls.Literal messageBody;

        /// <summary>
        /// Any exception on the download path, including a rejected file name, replaces the page
        /// content with the error dialog instead of a server error page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                DownloadFolioDocument();
            }
            catch (Exception ex)
            {
                var html = HtmlTemplates.GetErrorDialog(ex);
                viewerContent.InnerHtml = html;
                viewerContent.Visible = true;
            }
        }

        private int FolioNo
        {
            get { return Parse.ToInt(Request.QueryString["fn"], -1); }
        }

        private int FileInd
        {
            get { return Parse.ToInt(Request.QueryString["fs"], -1); }
        }

        private string FileName
        {
            get { return Parse.ToString(Request.QueryString["f"]); }
        }

        private string Extension
        {
            get { return Request.QueryString["ext"].ToString().ToLower(); }
        }

        private void DisplayMsg(string filePath)
        {
            var msg = new Message(filePath);

            const string htmlRowTemplate = @"<b>{0}:</b>&nbsp;{1}<br/>";
            var msgDetails = String.Empty;
            // Labels and values alternate in one flat list; the loop steps by two, so with 12
            // entries i runs 0, 2 … 10 and pairs[i + 1] stays in range. Only the values are
            // HTML-encoded.
            var pairs = new List<string>
                            {
                                "From", msg.SenderName,
                                "Sent", msg.ClientSubmitTime.ToString(),
                                "To", msg.DisplayTo,
                                "CC", msg.DisplayCc,
                                "BCC", msg.DisplayBcc,
                                "Subject", msg.Subject
                            };

            for (int i = 0; i < pairs.Count-1; i += 2)
            {
                msgDetails += HtmlTemplates.PopulateMask(htmlRowTemplate, true, new object[] { pairs[i], HttpUtility.HtmlEncode(pairs[i + 1]) });
            }
            msgDetails = "<div style=\"font-size:small;\">" + msgDetails + "</div>";

            
            // A null or empty HTML body becomes "", so a message with only a plain-text body shows
            // an empty body.
            string bodyText = string.IsNullOrEmpty(msg.BodyHtmlText) ? "" : msg.BodyHtmlText;
            var attachments = String.Empty;
            if (msg.HasAttachment)
            {
                var fileInfo = new FileInfo(filePath);
                // Each attachment is saved as the msg name without extension, "_", and the
                // attachment name. For example, report.msg with image001.png gives
                // report_image001.png in TempPath. The true argument to Save overwrites copies
                // left by earlier views.
                var tempFile = Path.Combine(Common.TempPath, Common.RemoveExtension(fileInfo.Name));
                foreach (Attachment att in msg.Attachments)
                {
                    var saveFile = tempFile + "_" + Path.GetFileName(att.FileName);
                    att.Save(saveFile, true);
                    var attInfo = new FileInfo(saveFile);
                    var attSaveFile = Common.TempVirtualPath + attInfo.Name;

                    var re = new Regex("cid:" + Regex.Escape(att.FileName) + @"@[a-zA-Z0-9]{8}[.][a-zA-Z0-9]{8}");
                    if (re.IsMatch(bodyText))
                    {
                        bodyText = re.Replace(bodyText, attSaveFile);
                    }
                    else
                    {
                        var displayName = att.DisplayName;
                        if (String.IsNullOrEmpty(displayName))
                        {
                            displayName = att.FileName;
                        }
                        attachments += HtmlTemplates.PopulateFileListRow("attachmentSelect", saveFile, HttpUtility.JavaScriptStringEncode(attSaveFile), HttpUtility.HtmlEncode(displayName));
                    }
                }
            }

            // Renaming the a:link and a:visited selectors and removing the link and vlink
            // attributes keeps the message's link styling off the host page's anchors.
            var replaceList = new[,]{
                                        {"a:link","_a_:link"}, 
                                        {"a:visited","_a_:visited"}, 
                                        {"link=\"blue\"",""}, 
                                        {"vlink=\"purple\"",""}
                                    };

            
            // GetUpperBound(0) is 3 for these four rows, so <= is needed to visit all of them.
            for (int i = 0; i <= replaceList.GetUpperBound(0); i++)
            {
                bodyText = bodyText.Replace(replaceList[i,0], replaceList[i,1]);
            }

            messageHeader.Text = msgDetails;
            messageAttachments.Text = attachments;
            messageBody.Text = HtmlTemplates.SanitizeMessageBody(bodyText);
        }

        private void TransmitFile(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            var mimeType = Common.GetMimeType(fileInfo.Extension.Replace(".", ""));
            Response.ContentType = mimeType;
            Response.AddHeader("Content-Disposition", "inline; filename=\"" + filePath + "\"");
            Response.Clear();
            Response.TransmitFile(filePath);
            // Response.End's thread abort is caught by Page_Load's catch and, under Mono, the page then renders
            // after the file: the file is sent and the rest of the output suppressed instead.
            Response.Flush();
            Response.SuppressContent = true;
            // Ends the request by skipping the remaining pipeline events without raising a thread
            // abort.
            Context.ApplicationInstance.CompleteRequest();
        }

        private void DownloadFolioDocument()
        {
            string filePath = String.Empty;
            // Without f, the file comes from the document store by folio number and file index.
            // With f, it names a file already in the temp folder, such as a saved attachment link.
            if (String.IsNullOrEmpty(FileName))
            {
                filePath = DMSService.Download(FolioNo, FileInd);
                if (File.Exists(filePath))
                {
                    if (Extension == "msg")
                    {
                        DisplayMsg(filePath);
                        return;
                    }
                    else
                    {
                        viewerContent.Visible = false;
                        TransmitFile(filePath);
                    }
                    return;
                }
            }
            else
            {
                viewerContent.Visible = false;
                // The trailing separator makes the prefix check exact. With root C:\temp\,
                // f=..\web.config resolves to C:\web.config and fails. Without the separator,
                // C:\temp2\x would still pass.
                var tempRoot = Path.GetFullPath(Common.TempPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var requestedPath = Path.GetFullPath(Path.Combine(tempRoot, FileName));
                if (!requestedPath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileNotFoundException("The requested file could not be found.");
                }
                // After the check, the file is located through the virtual temp path, not through
                // requestedPath.
                filePath = Server.MapPath(Common.TempVirtualPath + FileName);
                TransmitFile(filePath);
            }
        }

    }

}
