/*
 * The home page holds the application's AJAX endpoints: static WebMethods for matters, entities,
 * folios, time entries, bring-ups, summaries and messaging. Each takes string arguments, calls the
 * matching service and returns that service's string. Failures caught inside a try block come back
 * as the string from HtmlTemplates.GetErrorDialog, so the client gets a string either way and must
 * tell an error from a result by its content. For full page requests, Page_Load sends users
 * without an authenticated identity or stored login info to the login page. Otherwise it copies
 * per-user settings into hidden fields and a link for client script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using ZenvaTra.ApplicationService;

namespace ZenvaTra
{
    public partial class home : System.Web.UI.Page
    {
        #region MATTERS
        /// <summary>
        /// Return the most recent matters viewed in matter listing 'grid'
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetRecentMatters()
        {
            // retValue starts empty and is replaced either by the service's string or, on any
            // exception, by an error dialog. Most of the methods below follow this same pattern.
            string retValue = String.Empty;

            try
            {
                retValue = MatterService.GetRecentMatters();
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Return a selection of matters based on a 'search/filter'
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <param name="searchText"></param>
        /// <param name="matterFileSelectionType"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetMatters(
            string maxRecords,
            string searchText,
            string matterFileSelectionType)
        {
            string retValue = String.Empty;

            try
            {
                // A null or empty selection type falls back to "Open", so a call that passes ""
                // behaves like one that asks for open matters.
                if (String.IsNullOrEmpty(matterFileSelectionType))
                {
                    matterFileSelectionType = "Open";
                }

                // The service takes searchText first and maxRecords last, which is a different
                // order from this method's parameters.
                retValue = MatterService.GetMatters(searchText, matterFileSelectionType, maxRecords);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Retrieve a specific matter
        /// </summary>
        /// <param name="matterNo"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetMatter(string matterNo)
        {
            string retValue = String.Empty;

            try
            {
                // Int32.Parse throws on a null, blank or non-numeric matterNo such as "12a". The
                // catch turns that into an error dialog rather than a failed call.
                retValue = MatterService.GetMatterDefaults(Int32.Parse(matterNo));
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }
        #endregion

        #region ENTITIES

        /// <summary>
        /// Return a selection of entities based on a 'search/filter'
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetEntities(
            string maxRecords,
            string searchText)
        {
            string retValue = String.Empty;

            try
            {
                // searchText and maxRecords are passed in the reverse of this method's parameter
                // order. maxRecords stays a string and is not parsed here.
                retValue = EntityService.GetEntities(searchText, maxRecords);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Return a selection of Entities linked to a Matter based on 'search/filter'
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <param name="matterNo"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetMatterEntities(
            string maxRecords,
            string matterNo)
        {
            // Matter entities reuse the general entity search, with the matter number passed in as
            // the search text. No separate matter filter is applied in this method.
            return GetEntities(maxRecords, matterNo);
        }

        /// <summary>
        /// Return a selection of entities based on a 'search/filter'
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetEmailRecipientSelectList(
            string maxRecords,
            string searchText,
            string messageTo)
        {
            string retValue = String.Empty;

            try
            {
                // All three values go to the service unchanged, with searchText first and
                // messageTo last. Anything the service throws becomes an error dialog.
                retValue = EntityService.GetEmailRecipientSelectList(searchText, maxRecords, messageTo);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }



        /// <summary>
        /// Retrieve a specific entity
        /// </summary>
        /// <param name="entityNo"></param>
        /// <param name="fileInd"></param>
        /// <param name="fileNo"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetEntity(string entityNo, string fileInd, string fileNo)
        {
            string retValue = String.Empty;

            try
            {
                // All three identifiers are forwarded as strings, so this method does no format
                // checking of its own. Whatever the service throws comes back as an error dialog.
                retValue = EntityService.GetEntity(entityNo, fileInd, fileNo);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }
        #endregion

        #region FOLIOS

        /// <summary>
        /// Return a list of folios for a matter
        /// </summary>
        /// <param name="matterNo"></param>
        /// <param name="searchText"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetFolios(
            string matterNo,
            string searchText,
            string dateFrom,
            string dateTo,
            string searchWithinDocuments,
            string maxRecords)
        {
            string retValue = String.Empty;

            try
            {
                // The service expects dateFrom and dateTo before searchText, so the arguments are
                // reordered here. searchWithinDocuments and maxRecords stay strings.
                retValue = FolioService.GetFolios(matterNo, dateFrom, dateTo, searchText, searchWithinDocuments, maxRecords);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Return a list of folio documents for a folio
        /// </summary>
        /// <param name="folioNo"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetFolioDocuments(
            string folioNo)
        {
            string retValue = String.Empty;

                try
                {
                    // folioNo is passed as a string, so an empty or non-numeric value reaches the
                    // service unchanged.
                    retValue = FolioService.GetFolioDocuments(folioNo);
                }
                catch (Exception ex)
                {
                    retValue = HtmlTemplates.GetErrorDialog(ex);
                }

            return retValue;
        }

        /// <summary>
        /// Return a list of folio documents in a select list format
        /// </summary>
        /// <param name="folioNo"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetFolioDocumentSelectList(
            string folioNo)
        {
            string retValue = String.Empty;

            try
            {
                // This takes the same folioNo string as GetFolioDocuments and differs only in
                // which FolioService method it calls.
                retValue = FolioService.GetFolioDocumentSelectList(folioNo);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Return a list of reference no's with inwards correspondence
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetInwardsCorrespondence()
        {
            string retValue = String.Empty;

            try
            {
                // No parameters are passed, so what the list covers is decided entirely inside
                // FolioService.
                retValue = FolioService.GetInwardsCorrespondence();
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Update time_entry & time_wip_tables for Matter with 'file note' / expense
        /// </summary>
        /// <param name="matterNo"></param>
        /// <param name="text"></param>
        /// <param name="expenseType"></param>
        /// <param name="narrative"></param>
        /// <param name="units"></param>
        /// <param name="amount"></param>
        /// <param name="timeCost"></param>
        /// <param name="timeValue"></param>
        /// <returns></returns>
        [WebMethod]
        public static string UpdateTimeEntryTables(
            string matterNo,
            string text,
            string expenseType,
            string narrative,
            string units,
            string scaleUnits,
            string amount,
            string timeCost,
            string timeValue)
        {
            // The three decimals are converted before anything else. A bad amount, units or scale
            // units value therefore returns a plain text message instead of an error dialog.
            decimal amountD;
            decimal unitsD;
            decimal scaleUnitsD;

            string retValue = String.Empty;

            try
            {
                amountD = Common.ToDecimal(amount);
                unitsD = Common.ToDecimal(units);
                scaleUnitsD = Common.ToDecimal(scaleUnits);
            }
            catch
            {
                // The bare catch covers any exception from Common.ToDecimal. This reply is plain
                // text, unlike the HTML error dialog returned for failures further down.
                return "Please verify the amount, units and scale units are filled in correctly.";
            }

            // Using == with string.Empty means this fires only when both values are exactly empty.
            // For example, expenseType "" with text "" stops here, but a null expenseType with
            // text "" continues.
            if (expenseType == string.Empty && text == string.Empty)
            {
                return "Either an action code/narrative or a file note is required.";
            }

            // matterNo, timeCost and timeValue are converted inside this second try, so a bad
            // value here yields an error dialog rather than the earlier plain message.
            try
            {
                int matterNoInt = Int32.Parse(matterNo);
                decimal timeCostD = Common.ToDecimal(timeCost);
                decimal timeValueD = Common.ToDecimal(timeValue);

                // The service call returns nothing that is used. On success retValue stays empty,
                // and an empty reply means the entries were written.
                FolioService.UpdateTimeEntryTables(matterNoInt, text, expenseType, narrative, unitsD, scaleUnitsD, amountD, timeCostD, timeValueD);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }


    #endregion

        #region BRINGUPS

        /// <summary>
        /// Return a list of bring ups based on a specific search string
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetBringUpsByResource(string bringUpsSearchType)
        {
            string retValue = String.Empty;

            try
            {
                // Only a case-insensitive match of "Delegated", such as "delegated", passes true;
                // any other value passes false. A null bringUpsSearchType throws on Equals and
                // comes back as an error dialog.
                retValue = BringupsService.GetBringupsForUser(bringUpsSearchType.Equals("Delegated", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Return a list of bring ups based on a specific search string
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetBringups(string matterNo)
        {
            string retValue = String.Empty;

            try
            {
                // matterNo goes to the service as a string without parsing.
                retValue = BringupsService.GetBringupsForMatter(matterNo);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }


        /// <summary>
        /// Return the details of a specific bring-up
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetBringup(string bringupNo)
        {
            string retValue = String.Empty;

            try
            {
                // bringupNo is forwarded unchanged. Any failure, including an unknown number
                // raised as an exception by the service, becomes an error dialog.
                retValue = BringupsService.GetBringup(bringupNo);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Saves a bring-up. When Parse.IsValue accepts tdl_item_no, that item is updated;
        /// otherwise a new one is added. The service's string, or an error dialog, is returned.
        /// </summary>
        [WebMethod]
        public static string SaveBringup(string tdl_item_no, string tdl_limit_date, string tdl_details, string tdl_priority, string tdl_ref_ind, string tdl_ref_no)
        {
            string retValue = String.Empty;

            try
            {
                // An update passes only the item number, limit date, details and priority.
                // tdl_ref_ind and tdl_ref_no are used only when adding.
                if (Parse.IsValue(tdl_item_no))
                {
                    //we are updating existing bringup
                    retValue = BringupsService.UpdateBringup(tdl_item_no, tdl_limit_date, tdl_details, tdl_priority);
                }
                else
                {
                    //Adding a brand new bringup
                    retValue = BringupsService.AddBringup(tdl_ref_ind, tdl_ref_no, tdl_limit_date, tdl_details, tdl_priority);
                }
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Actions a bring-up by forwarding the item number and action date strings unchanged. The
        /// date is not parsed or checked in this method.
        /// </summary>
        [WebMethod]
        public static string ActionBringup(string tdl_item_no, string tdl_act_date)
        {
            string retValue = String.Empty;

            try
            {
                retValue = BringupsService.ActionBringup(tdl_item_no, tdl_act_date);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        #endregion

        #region OTHER
        /// <summary>
        /// Retrieve time values for tdy, month, year & lastmonth
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetSummary()
        {
            string retValue = String.Empty;

            try
            {
                // No input is taken; the summary string comes entirely from PerformanceService.
                retValue = PerformanceService.GetSummary();
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Calculate the cost & value of an expense / unit using bill manager settings
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="chargeType"></param>
        /// <param name="expenseType"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        [WebMethod]
        public static string CalculateTimeEntryCharges(
            string scale, 
            string chargeType, 
            string expenseType, 
            string units,
            string scaleUnits)
        {
            // units and scaleUnits are converted outside the try block. A value Common.ToDecimal
            // rejects therefore raises its exception from the page method itself instead of
            // returning an error dialog.
            decimal unitsD = Common.ToDecimal(units);
            decimal scaleUnitsD = Common.ToDecimal(scaleUnits);

            string retValue = String.Empty;

            try
            {
                // scale, chargeType and expenseType go through as strings alongside the two
                // decimals.
                retValue = MatterService.GetChargeDetails(scale, chargeType, expenseType, unitsD, scaleUnitsD);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Return a string/options list of expense (activity) codes
        /// </summary>
        /// <param name="cma_chg_type"></param>
        /// <param name="cma_scale"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetActivityCodes(
            string cma_chg_type, 
            string cma_scale)
        {
            string retValue = String.Empty;

            try
            {
                // The charge type and scale are passed in the reverse of this method's parameter
                // order.
                retValue = ParameterService.GetActivityCodes(cma_chg_type, cma_scale);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Returns search defaults as set in user profile
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string GetSearchDefaults()
        {
            string retValue = String.Empty;

            try
            {
                // The defaults come from Common rather than a service call, but failures still
                // become an error dialog.
                retValue = Common.GetSearchDefaults();
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Generate the information required to send a folio as an email (#1148)
        /// </summary>
        /// <param name="folioNo"></param>
        /// <param name="emailOption"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetFolioEmailData(
            string folioNo,
            string fs_id,
            string emailOption)
        {
            string retValue = String.Empty;

            try
            {
                // fs_id is passed as a string between folioNo and emailOption, in the same order
                // as this method's parameters.
                retValue = FolioService.GetFolioEmailData(folioNo, fs_id, emailOption);
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Sends an email and optionally attaches it to a matter as a new folio
        /// </summary>
        /// <param name="messageTo"></param>
        /// <param name="messageSubject"></param>
        /// <param name="messageBody"></param>
        /// <param name="messageAttachmentIds"></param>
        /// <returns></returns>
        [WebMethod]
        public static string SendMessage(
        string messageType,
        string fileInd,
        string fileNo,
        string messageTo,
        string messageCC,
        string messageBCC,
        string messageSubject,
        string messageBody,
        string messageAttachmentIds,
        string messageCreateFolio,
        string messageImportance,
        string messageDiscoverable)
        {
            string retValue = String.Empty;

            // The sender address comes from the logged-in user's state. Without it the method
            // returns an error dialog before any attachment is downloaded.
            if (!Parse.IsValue(StateHelper.UserEmail))
            {
                retValue = HtmlTemplates.GetErrorDialog("You need to provide your email address in SolriVex before being able to send emails from this application");
                return retValue;
            }

            // Holds the local paths of the downloaded attachments. The same list is sent with the
            // message and, if a folio is created, stored with it.
            List<string> attachments = new List<string>();

            //Download attachments
            foreach (string attachment in messageAttachmentIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The split drops empty entries, so "12,,34" yields the ids "12" and "34".
                int fsId;
                string filename = string.Empty;

                // Download is called with folio number 0, so only the fs id picks the document. An
                // id that does not parse skips the download and leaves filename empty.
                if (int.TryParse(attachment, out fsId))
                {
                    filename = DMSService.Download(0, fsId);
                }

                // A missing or empty path marks that attachment as failed and sets retValue to an
                // error dialog. The loop keeps going, so the last failing id is the one reported.
                if (!String.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    attachments.Add(filename);
                }
                else
                {
                    retValue = HtmlTemplates.GetErrorDialog("Unable to download folio attachment '" + attachment + "', message not sent.");
                }
            }

            //Email sent date
            string strSentDate = DateTime.Now.ToLongDateString();

            //Send Email
            if (String.IsNullOrEmpty(retValue))
            {
                // Sending happens only when no attachment failed. An empty result from
                // MessageService means success; anything else is returned as is and skips folio
                // creation.
                retValue = MessageService.SendMessage(StateHelper.UserEmail, messageTo, messageCC, messageBCC, messageSubject, messageBody, attachments);

                //Optionally Attach Email To Matter
                if (messageCreateFolio == "true" && String.IsNullOrEmpty(retValue))
                {
                    // Only the exact lowercase string "true" maps to "Y". Values such as "True",
                    // "1" or null all give "N".
                    string fo_importance = (messageImportance == "true" ? "Y" : "N");
                    string fo_discoverable = (messageDiscoverable == "true" ? "Y" : "N");

                    //For Folio Text
                    string strAttachments = string.Empty;

                    // The folio text built below includes To, CC, attachment and body lines only
                    // when Parse.IsValue accepts them. It includes a subject line only when
                    // messageType is exactly "EMAIL".
                    foreach (string filePath in attachments)
                    {
                        FileInfo info = new FileInfo(filePath);
                        // Only file names are kept, each followed by a semicolon, so two
                        // attachments give "a.pdf;b.docx;". With no attachments the string stays
                        // empty.
                        strAttachments = strAttachments + info.Name + ";";

                    }

                    //Folio Text
                    string strFolioText = "From: " + StateHelper.UserEmail + Environment.NewLine +
                        " Sent: " + strSentDate + Environment.NewLine +
                        (Parse.IsValue(messageTo) ? " To: " + messageTo + Environment.NewLine : "") +
                        (Parse.IsValue(messageCC) ? " CC: " + messageCC + Environment.NewLine : "") +
                        (messageType == "EMAIL" ? " Subject: " + messageSubject + Environment.NewLine : "") +
                        (Parse.IsValue(strAttachments) ? " Attachments: " + strAttachments + Environment.NewLine : "") +
                        (Parse.IsValue(messageBody) ? " Message Text: " + messageBody : "");

                    // By this point the message has already been sent, so a failure here is
                    // reported as a partial success rather than as a failed send.
                    try
                    {
                        // messageTo, fileNo and fileInd are passed in that order, which differs
                        // from this method's parameter order. The attachment paths go along with
                        // the folio text.
                        FolioService.AddFolio(messageTo, fileNo, fileInd, messageType, fo_importance, fo_discoverable, strFolioText,
                            attachments);
                    }
                    catch(Exception ex)
                    {
                        // GetBaseException gives the innermost exception, so the dialog shows the
                        // root cause's message.
                        retValue = HtmlTemplates.GetErrorDialog(string.Format("Message sent but error creating folio: {0}", ex.GetBaseException().Message));
                    }                    
                }
            }

            // An empty reply means the message was sent and any requested folio was created.
            return retValue;
        }

        /// <summary>
        /// Perform a user logout
        /// </summary>
        [WebMethod]
        public static void Logout()
        {
            // The flag is set before the logout call, so it is already true even if that call
            // throws. The Login page resets it to false when it loads.
            StateHelper.LoggedOut = true;

            StateHelper.LogOut();
        }

        /// <summary>
        /// Download/Retrieve file from DMS system (or replication of link we cannot establish from client)
        /// </summary>
        /// <param name="folioNo"></param>
        /// <param name="fs_id"></param>
        /// <returns></returns>
        [WebMethod]
        public static string RetrieveFile(
        string folioNo, 
        string fs_id)
        {
            string retValue = String.Empty;

            try
            {
                // Both ids are parsed here, so a non-numeric folioNo or fs_id becomes an error
                // dialog.
                string filePath = DMSService.Download(Int32.Parse(folioNo), Int32.Parse(fs_id));

                // If Download returns no path or the file is missing, retValue stays empty, so an
                // empty reply means "no file" rather than an error. File.Exists returns false for
                // a null path.
                if (File.Exists(filePath))
                {
                    // The physical path is turned into a virtual one so the browser can fetch the
                    // file.
                    retValue = Common.PhysicalToVirtualPath(filePath, false);
                }
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Returns the service's string for the stored message with this folio number and fs id. An
        /// error dialog is returned if either id fails to parse or the call throws.
        /// </summary>
        [WebMethod]
        public static string RetrieveMessage(string folioNo, string fs_id)
        {
            string retValue = String.Empty;

            try
            {
                retValue = DMSService.RetrieveMessage(Int32.Parse(folioNo), Int32.Parse(fs_id));
            }
            catch (Exception ex)
            {
                retValue = HtmlTemplates.GetErrorDialog(ex);
            }

            return retValue;
        }

        #endregion

        #region INITIAL PAGE LOAD
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both a Forms authentication identity and StateHelper.LoginInfo are required. An
            // authenticated user without login info is also sent to the login page.
            if (!HttpContext.Current.User.Identity.IsAuthenticated || StateHelper.LoginInfo == null)
            {
                // RedirectToLoginPage does not end the request by itself. The return keeps the
                // rest of Page_Load from reading state that may be null.
                FormsAuthentication.RedirectToLoginPage();
                return;
            }

            // In debug mode the value read here is overwritten with "1", so the hidden field
            // always holds "1" in that mode.
            this.time_unit.Value = StateHelper.time_unit.ToString();
            if (Config.IsDebugMode) //Override for testing
                this.time_unit.Value = "1";

            // These hidden fields hand user settings to client-side script. They are refilled on
            // every load.
            this.trunc_flag.Value = StateHelper.trunc_flag; ;
            this.lwbPromptFolios.Value = StateHelper.lwbPromptFolios;
            this.userId.Value = StateHelper.UserId;
            // The href is written through Attributes, using the value from StateHelper unchanged.
            this.membersUrl.Attributes["href"] = StateHelper.MembersUrl;

            //If testing, show testing information
            if (Config.IsDevelopmentServer || Config.IsDebugMode)
            {
                // InnerHtml renders the settings string as markup. The div is made visible only on
                // development servers or in debug mode.
                this.systemInfoDiv.InnerHtml = StateHelper.GetConfigSettingsHtml();
                this.systemInfoDiv.Visible = true;
            }
        }
        #endregion
    }
}
