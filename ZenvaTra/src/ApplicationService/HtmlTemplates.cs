/*
 * Builds the HTML fragments for the application's pages by filling fixed markup masks with
 * string.Format. Most Populate methods HTML-encode their inputs, then either format a mask
 * directly or go through PopulateMask, which returns an empty string when the required values are
 * missing. PopulateEntityAddress and PopulateEmailRecipientSelectRow chain into PopulateMask,
 * PopulateHeading and PopulateCheckableRow. PopulateFolioRow also loads the folio's first storage
 * row through FolioService to pick its CSS class, icon and size text. The masks are static, so
 * every call formats the same markup.
 */
using SolriVex.PracticeManagement.DataSets;
using System;
using System.Data;
using System.Linq;
using System.Web;
using Ganss.Xss;

namespace ZenvaTra.ApplicationService
{
    public class HtmlTemplates
    {
        /// <summary>
        /// Each value's integer value is used as an index into HeadingMasks, so heading1 selects
        /// the first mask. The order of the values must match the order of the masks.
        /// </summary>
        internal enum HeadingLevel
        {
            heading1,
            heading2,
            heading3
        }

        internal enum MessageType
        {
            prompt,
            success, 
            warning, 
            error

        }

        /// <summary>
        /// There is one mask per HeadingLevel, in enum order. Each mask has a single {0} slot for
        /// the heading text.
        /// </summary>
        static string[] HeadingMasks = new string[]{ 
              "<div class=\"ui-bar ui-bar-h\"  id=\"cm_init_name\">{0}</div>"
            ,"<div class=\"ui-bar ui-bar-e\"><h1>{0}</h1></div>"
            ,"<div class=\"ui-bar ui-bar-d\" ><h2>{0}</h2></div>" };

        /// <summary>
        /// {0} is the theme letter, used in the classes and in data-theme. {1} holds extra classes,
        /// {2}{3} are the href prefix and target, and {4} holds raw attributes. In the label, the
        /// image {7} comes before the text prefix {5} and the text {6}.
        /// </summary>
        internal static string buttonMask = "<a class=\"ui-bar ui-bar-{0} ui-btn ui-shadow ui-btn-up-{0} {1} \" "
                                           + "data-role=\"button\" href=\"{2}{3}\" data-theme=\"{0}\" {4} >"
                                           + "<span class=\"ui-btn-inner ui-btn-corner-all\">"
                                           + "<span class=\"ui-btn-text\">{7}{5}{6}</span></span></a>";

        /// <summary>
        /// The recipient slot {0} receives the whitespace-stripped phone number with the SMS
        /// gateway text appended, as built by PopulateSMSSubButton.
        /// </summary>
        private static string smsButtonMask = "<div style=\"position:relative; top:-38px; width:100%\">"
                                            + "    <img src=\"../Styles/images/sms.png\" class=\"emailButton\" recipient=\"{0}\""
                                            + " messageType=\"SMS\" fileInd=\"{1}\" fileNo=\"{2}\" style=\"width:40px; right:4px; z-index:10; position:absolute; top:-7px;\"/></div>";

        /// <summary>
        /// {0} fills both the recipient attribute and the visible button text, so the address is
        /// shown exactly as it is sent.
        /// </summary>
        private static string emailButtonMask = "<a class=\"ui-bar ui-bar-c ui-btn ui-btn-corner-all ui-shadow ui-btn-up-c emailButton \" "
                                    + "data-role=\"button\"recipient=\"{0}\" fileInd=\"{1}\" fileNo=\"{2}\" "
                                    + " messageType=\"EMAIL\" href=\"#\" data-theme=\"c\">"
                                    + "<span class=\"ui-btn-inner ui-btn-corner-all\">"
                                    + "<span class=\"ui-btn-text\">{0}</span></span></a>";

        private static string fileListRow = "<div><a class=\"ui-li ui-li-static ui-btn-up-c {0} \""
                                          + "href=\"#\" onclick=\"OpenWindow('{1}');\" extension=\"{2}\">&nbsp;<img height=\"15px\" "
                                          + " src=\"{3}\" />&nbsp;{4}</a></div>";
        private static string fieldContainControlGroupWrapper = "<div  data-role=\"fieldcontain\" data-theme=\"c\"  >" + 
            "<fieldset data-role=\"controlgroup\"> {1}{0}</fieldset></div>";

        /// <summary>
        /// {0} builds the name, the id and the label's for attribute, so each idSuffix must be
        /// unique on the page. {1} receives either the checked attribute or nothing.
        /// </summary>
        private static string checkableRow = "<input type=\"checkbox\" data-theme\"c\" name=\"chk{0}\" id=\"chk{0}\"  {1} {2}  returnVal=\"{3}\" class=\"custom {4} \" />"
                                        + "<label for=\"chk{0}\" data-theme\"c\">{5}</label>";

        private static string MatterListRow = "<div class=\"ui-block-h ui-bar-i\"  >"
                                        + "    <a class=\"ui-bar ui-bar-j ui-corner-top minHeight LinkHeader matterItem\" friendlyName=\"matter\" matterNo=\"{0}\" chargeType=\"{1}\" scale=\"{2}\" href=\"#\">{0} - {3}</a>"
                                        + "    <a class=\"ui-bar ui-bar-k ui-corner-bottom minHeight LinkSubHeader entityItem\" friendlyName=\"entity\" data-transition=\"pop\" fileInd=\"M\" fileNo=\"{0}\" entityNo=\"{4}\" href=\"#\">{5}</a>"
                                        + "</div>";

        /// <summary>
        /// Only slots {0} to {3} are used here. The client arguments that PopulateMatterListRow
        /// always passes are ignored by string.Format.
        /// </summary>
        private static string MatterListRowWithoutClient = "<div class=\"ui-block-h ui-bar-i\"  >"
                                        + "    <a class=\"ui-bar ui-bar-j ui-corner-top ui-corner-bottom minHeight LinkHeader matterItem\" friendlyName=\"matter\" matterNo=\"{0}\" chargeType=\"{1}\" scale=\"{2}\" href=\"#\">{0} - {3}</a>"                              
                                        + "</div>";

        /// <summary>
        /// {0} receives the plus-joined address for the maps query, and {1} receives the displayed
        /// multi-line address.
        /// </summary>
        private static string addressMask =  "<div class=\"ui-block-h ui-bar-i\"  >"
                                        + "    <a class=\"ui-bar ui-bar-j LinkHeader \" href=\"javascript:void(window.open('http://maps.google.com/?daddr={0}'));\">{1}</a>"
                                        + "</div>";

        private static string EntityListRow = "<div class=\"ui-block-h ui-bar-i\"   >"
                                       + "    <a class=\"ui-bar ui-bar-j ui-corner-all minHeight LinkHeader entityItem\" friendlyName=\"entity\" entityNo=\"{0}\" fileInd=\"{1}\" fileNo=\"{2}\" href=\"#\">{3}</a>"
                                       + "</div>";

        private static string BringupListRow = "<a href=\"#\" toDoListId=\"{0}\" data-role=\"button\" class=\"ui-bar ui-bar-j ui-corner-all LinkHeader minHeight  bringupItem \" "
                                             + "bringupNo=\"{0}\" referenceType=\"{3}\" >"
                                             + "<div style=\"float:left;  \" ><img  src=\"../Styles/images/Status{1}.png\" /></div>"
                                             + "<div style=\"float:left; \">&nbsp;&nbsp;{2:dd/MM/yy}&nbsp;&nbsp;</div>"
                                             + "<div style=\"float:left;min-width:80px \">{3}</div>"
                                             + "<div style=\"min-width:20px\">{4}</div>"
                                             + "<div style=\"min-width:20px\">&nbsp;&nbsp;{5}</div>"
                                             + "<div style=\"float:left; min-width:15px; min-height:35px;  \" ></div>"
                                             + "<div style=\" text-align:left;color:Gray;\">{6}</div>"
                                             + "</a>";

        /// <summary>
        /// {8} is the creation date shown as dd/MM/yy. {9} carries the file size and file number
        /// text, and {12} carries the summary after its message labels are highlighted.
        /// </summary>
        private static string folioListRow = "<div style=\"min-height:40px\" class=\"ui-li ui-li-static ui-corner-all ui-btn-up-c  {0} \" " +
                                              " folioNo=\"{1}\" hasAttachments=\"{2}\" fs_id=\"{3}\" " +
                                              " mfo_type=\"{4}\" fileNo=\"{5}\" fileInd=\"{6}\" >" +
                                             "<div  >{7}&nbsp;{8:dd/MM/yy}{9}{10}&nbsp;{11}</div>" +
                                             "<div style=\"font-weight:normal\" >{12}</div>" +
                                             "</div>";

        internal static string PopulateHeading(HeadingLevel headingLevel, string text)
        {
            // With requireAll set, an empty heading text makes PopulateMask return an empty string
            // instead of an empty bar.
            return PopulateMask(HeadingMasks[(int)headingLevel], true, text);
        }

        internal static string PopulateButton(char theme, string includeClasses, string hrefPrefix, string href, string textPrefx, string text, bool roundTopCorners = true, bool roundBottomCorners = true, bool roundLeftCorners = true, bool roundRightCorners = true, string customAttributes = "", string image = "")
        {
            // Later checks overwrite earlier ones. With the default arguments, the left check
            // replaces the value with ui-corner-left, and the right check then appends
            // ui-corner-right. A top-only or bottom-only class therefore survives only when both
            // roundLeftCorners and roundRightCorners are false.
            string roundCornerClasses = "";

            if (roundTopCorners && roundBottomCorners || roundLeftCorners && roundRightCorners)
                roundCornerClasses = " ui-btn-corner-all ";

            if (roundTopCorners && !roundBottomCorners)
                roundCornerClasses = " ui-corner-top ";

            if (!roundTopCorners && roundBottomCorners)
                roundCornerClasses = " ui-corner-bottom ui-controlgroup-last ";

            if (roundLeftCorners)
                roundCornerClasses = " ui-corner-left ";

            if (roundRightCorners)
                roundCornerClasses += " ui-corner-right ";

            // An empty or null href becomes "#", so the link still renders as a button that goes
            // nowhere.
            href = string.IsNullOrEmpty(href) ? "#" : href;

            return string.Format(buttonMask, theme, roundCornerClasses + includeClasses, hrefPrefix, href, customAttributes, textPrefx, text, image);
        }

        internal static string PopulateButton2(char theme, string includeClasses, string hrefPrefix, string href, string textPrefx, string text, string customAttributes = "", string image = "")
        {
            // Same mask as PopulateButton, but no corner classes are ever added. Callers supply
            // any rounding through includeClasses.
            string roundCornerClasses = "";
            href = string.IsNullOrEmpty(href) ? "#" : href;
            return string.Format(buttonMask, theme, roundCornerClasses + includeClasses, hrefPrefix, href, customAttributes, textPrefx, text, image);
        }

        internal static string PopulatePhoneButton(string phoneNumber, string hrefPrefix, string textPrefix)
        {
            string html = string.Empty;

            if (phoneNumber.IsValue())
            {
                // Without an href prefix the link becomes "#" and the number is only displayed.
                // With a prefix, the href is the number with its whitespace removed, so a value
                // such as "02 9999 0000" becomes "0299990000" after the prefix.
                string href = string.IsNullOrEmpty(hrefPrefix) ? "#" : HttpUtility.HtmlEncode(phoneNumber.RemoveWhitespace());
                html = PopulateButton('c', string.Empty, hrefPrefix, href, textPrefix, HttpUtility.HtmlEncode(phoneNumber));
            }

            return html;
        }

        internal static string PopulateSMSSubButton(string phoneNumber, string fileInd, string fileNo)
        {
            string html = string.Empty;

            // The button is produced only when both the phone number and the SMS gateway pass
            // IsValue; otherwise the result is an empty string.
            if (phoneNumber.IsValue() && StateHelper.SMSGateway.IsValue())
            {
                string href = phoneNumber.RemoveWhitespace();

                html = string.Format(smsButtonMask, HttpUtility.HtmlEncode(href + StateHelper.SMSGateway), HttpUtility.HtmlEncode(fileInd), HttpUtility.HtmlEncode(fileNo));
            }

            return html;
        }

        internal static string PopulateEmailButton(string email, string fileInd, string fileNo)
        {
            string html = string.Empty;

            if (email.IsValue())
            {
                html = string.Format(emailButtonMask, HttpUtility.HtmlEncode(email), HttpUtility.HtmlEncode(fileInd), HttpUtility.HtmlEncode(fileNo));
            }

            return html;
        }

        internal static string PopulateFileListRow(String actionClass, string filePath, string url, string text)
        {
            // The file extension drives both the icon URL and the extension attribute that is
            // written into the row.
            string ext = Common.GetExension(filePath);
            string imageUrl = Common.GetImageUrlForFileType(ext);
            return string.Format(fileListRow, actionClass, url, ext, imageUrl, text);
        }

        /// <summary>
        /// A message's HTML body as it is shown: without its scripts, event handlers and script links, keeping its styles,
        /// classes and mail links.
        /// </summary>
        internal static string SanitizeMessageBody(string bodyHtml)
        {
            var sanitizer = new HtmlSanitizer();
            // HtmlSanitizer's default allow-lists are extended so that embedded style blocks,
            // class attributes and mailto links survive in a message body.
            sanitizer.AllowedTags.Add("style");
            sanitizer.AllowedAttributes.Add("class");
            sanitizer.AllowedSchemes.Add("mailto");
            return sanitizer.Sanitize(bodyHtml);
        }

        internal static string PopulateMask(string mask, bool requireAll,  params object[] vals)
        {
            // With requireAll, every value is cast to string and must pass IsValue, or the whole
            // result is empty. Without it, the values are joined and the result is empty only when
            // the joined text fails IsValue. For example, ("", "x") yields the formatted mask
            // without requireAll and an empty string with it.
            if (requireAll)
            {
                foreach (object val in vals)
                {
                    if (!((string)val).IsValue())
                        return string.Empty;
                }
            }
            else if (!string.Join("", vals).IsValue())
            {
                return string.Empty;
            }

            return string.Format(mask, vals);
        }

        internal static string PopulateCheckableRow(string idSuffix, bool isChecked, string attributes, string returnVal, string classes, string text)
        {
            // When unchecked, the {1} slot receives an empty string, so the checked attribute is
            // absent rather than set to false.
            string checkStr = isChecked ? "checked=\"checked\"" : "";
            return string.Format(checkableRow, idSuffix, checkStr, attributes, returnVal, classes, text);
        }

        internal static string WrapControlGroupList(string list, string legend = "")
        {
            // The legend element is added only when legend text is given. The mask places it
            // before the list inside the fieldset.
            if (legend.IsValue())
                legend = "<legend>"+ legend +"</legend>";
            return string.Format(fieldContainControlGroupWrapper, list, legend);
        }

        internal static string GetErrorDialog(Exception ex)
        {
            string exMessage = ex.Message;

            // Only one level of inner exception is appended, separated by a line break.
            if (ex.InnerException != null)
            {
                exMessage += "<br/>" + ex.InnerException.Message;
            }

            // Both overloads prefix the message with "messageDialog:", so errors from an exception
            // and from plain text take the same form.
            return "messageDialog:" + exMessage;
        }

        internal static string GetErrorDialog(string errorText)
        {
            return "messageDialog:" + errorText;
        }

        internal static string PopulateMatterListRow(DataRow matter, EntitySearchDataSet.ClientsRow client, bool includeClientRow = true)
        {
            // The includeClientRow flag picks the mask. All six values are encoded and passed
            // either way, including the client's name.
            return string.Format(includeClientRow ? MatterListRow : MatterListRowWithoutClient,
                                HttpUtility.HtmlEncode(matter["cma_matter"].ToString()),
                                HttpUtility.HtmlEncode(matter["cma_chg_type"].ToString()),
                                HttpUtility.HtmlEncode(matter["cma_scale"].ToString()),
                                HttpUtility.HtmlEncode(matter["cma_desc"].ToString()),
                                HttpUtility.HtmlEncode(matter["cma_client"].ToString()),
                                HttpUtility.HtmlEncode(client.cm_init_name));
        }

        internal static string PopulateEntityAddress(HeadingLevel headingLevel, string sectionHeading, string streetName1, string streetName2, string suburb, string country, string postcode)
        {
            string anyLineAddress = Common.ToHtmlAddress(streetName1, streetName2, suburb, country, postcode);

            // Line breaks and spaces both become "+", so a display address such as "1 Main St<br
            // />Town" is queried as "1+Main+St+Town".
            string googleAddress = anyLineAddress.Replace("<br />", "+").Replace(" ", "+");

            // Both values are required, so an empty address gives an empty string. The check below
            // then also suppresses the heading.
            string html = PopulateMask(addressMask, true, googleAddress, anyLineAddress);

            if (html.IsValue() && sectionHeading.IsValue())
            {
                html = PopulateHeading(headingLevel, sectionHeading) + html;
            }

            return html;
        }

        internal static string PopulateEntityListRow(EntitySearchDataSet.ClientsRow client, int matterNo)
        {
            // A positive matter number makes the row refer to that matter ("M" with the matter
            // number). Otherwise it refers to the client ("C" with the client's file number). For
            // example, matterNo 0 with client file 120 yields fileInd "C" and fileNo "120".
            string fileIndicator = matterNo > 0 ? "M" : "C";
            int fileNumber = matterNo > 0 ? matterNo : client.cm_file_no;
            return string.Format(EntityListRow, HttpUtility.HtmlEncode(client.cm_client_no), fileIndicator, fileNumber.ToString(), HttpUtility.HtmlEncode(client.cm_init_name));
        }

        internal static string PopulateEmailRecipientSelectRow(EntitySearchDataSet.ClientsRow client, string email)
        {
            // The client's file number, trimmed, travels as an extra attribute on the checkbox.
            string attrib = "fileNo=\"" + client.cm_file_no.ToString().Trim() + "\"";

            string text = HttpUtility.HtmlEncode(client.cm_init_name + "(" + email + ")");

            // The trailing-trimmed client number becomes the checkbox id suffix, and the email
            // address becomes returnVal. The row always starts unchecked.
            return PopulateCheckableRow(HttpUtility.HtmlEncode(client.cm_client_no.TrimEnd()), false, attrib, HttpUtility.HtmlEncode(email), "", text);
        }

        internal static string PopulateBringupListRow(string tdl_item_no, string wt_icon, DateTime tdl_limit_date, string wt_type, string tdl_ref_no, string wt_details, string tdl_details)
        {
            // The type and reference are padded to 20 and 10 characters before encoding. The date
            // is passed unencoded so that the mask's dd/MM/yy format applies to it.
            return string.Format(BringupListRow, HttpUtility.HtmlEncode(tdl_item_no), HttpUtility.HtmlEncode(wt_icon), tdl_limit_date,
                                HttpUtility.HtmlEncode(wt_type.PadRight(20)), HttpUtility.HtmlEncode(tdl_ref_no.PadRight(10)),
                                HttpUtility.HtmlEncode(wt_details), HttpUtility.HtmlEncode(tdl_details));
        }

        internal static string PopulateFolioRow(FoliosDataSet.FoliosRow folio, bool showFrom, bool showFileNo)
        {
            string fromHtml = showFrom ? ", " + HttpUtility.HtmlEncode(folio.mfo_to_from) : "";
            // The file number is appended only when it was requested and the folio has a positive
            // matter number.
            string actualfileNo = showFileNo && folio.mfo_matter > 0 ? ", " + folio.wt_file_no : string.Empty;
            string matterDesc = "";
            string attachmentImage = folio.wt_attachments == "Y" ? "<img src=\"../Styles/images/Paper clip-32.png\" style=\"height:25px\" collapsible=\"true\" />" : "";
            string folioClass = "folioPrecisOnly";
            string summaryHtml = HttpUtility.HtmlEncode(folio.wt_summary);
            string fileSize = string.Empty;

            // A folio is treated as having an attachment only when wt_attachments is exactly "Y".
            // Without a storage row, it keeps the precis-only class and the paper clip icon.
            if (folio.wt_attachments == "Y")
            {
                var attachment = FolioService.GetFolioStorageRow(folio.wt_1st_fs_id);
                if (attachment != null)
                {
                    if (!attachment.Isfs_file_sizeNull())
                    {
                        // The size is rounded to whole kilobytes, and a non-zero size below half a
                        // kilobyte is raised to 1. For example, 300 bytes gives 0.29, which rounds
                        // to 0 and is then raised to 1. A size of 1536000 bytes gives 1500, shown
                        // as "1,500 KB".
                        long fileSizeKB = (long)Math.Round((decimal)attachment.fs_file_size / 1024, 0);
                        if (fileSizeKB == 0 && attachment.fs_file_size > 0) fileSizeKB = 1;
                        fileSize = "&nbsp;&nbsp;" + fileSizeKB.ToString("#,#") + " KB";
                    }

                    folioClass = "folioItem";
                    // MSG storage marks an email item. Its icon then depends on whether the folio
                    // type is SMS.
                    if (attachment.fs_storage.ToUpper() == "MSG")
                    {
                        folioClass = "folioEmailItem";
                        if (folio.mfo_type == "SMS")
                            attachmentImage = "<img src=\"../Styles/images/sms.png\" style=\"height:25px\" collapsible=\"true\" />";
                        else
                            attachmentImage = "<img src=\"../Styles/images/msg.png\" style=\"height:25px\" collapsible=\"true\" />";
                    }
                }
            }

            // The labels are matched against the already-encoded summary. None of them contains a
            // character that HTML encoding changes, so they still match.
            var msgStringsToHighlight = new[] { "From:", "Sent:", "To:", "CC:", "BCC:", "Subject:", "Attachments:", "Message Text:" };

            var link_break = "<br/>";

            foreach (var msgStr in msgStringsToHighlight)
            {
                // Each label is searched in the text as changed by the earlier labels. Only the
                // first occurrence gets a line break, but Replace bolds every occurrence. For
                // example, "X From: a Sent: b" becomes "X <br/><b>From:</b> a <br/><b>Sent:</b>
                // b".
                int index = summaryHtml.IndexOf(msgStr, 0);

                if (index >= 0 && index < summaryHtml.Length)
                {
                    // A label at the very start gets no line break, so the row does not open with
                    // an empty line.
                    if (index > 0)
                    {
                        summaryHtml = summaryHtml.Insert(index, link_break);
                    }
                    summaryHtml = summaryHtml.Replace(msgStr, "<b>"+ msgStr +"</b>");
                }
            }

            // The file size text and the file number text are joined into a single slot. The
            // summary keeps the bold and line-break markup added above.
            return string.Format(folioListRow, folioClass, folio.Folio_No, folio.wt_attachments, folio.wt_1st_fs_id,
                                 HttpUtility.HtmlEncode(folio.mfo_type), folio.mfo_matter, HttpUtility.HtmlEncode(folio.mfo_file_ind), attachmentImage, folio.mfo_date_crt,
                                 fileSize + actualfileNo, fromHtml, matterDesc, summaryHtml);
        }
    }
}
