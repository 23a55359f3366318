/*
 * Shows one request, chosen by the ReqNo query value, to a logged-in client, and lets the owning
 * client edit contact details and the required-by date, add a comment and attach a file. Page_Load
 * loads the row through GetData on every request, but fills the controls through DisplayData only
 * on the first load. The save button runs SaveData, then GetData and DisplayData again to show the
 * stored result. The row's activity date is carried in view state between requests, and SaveData
 * compares it with the reloaded row so that a save is refused when the row has changed since the
 * page was loaded. Rows belonging to another client are shown with most sections hidden, and
 * SaveData refuses to change them.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using SolriVex.Common;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.DocumentManagement.Models;
using System.Linq;
using System.Web.UI;
using SolriVex.PracticeManagement.ApplicationService.RequestFault;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using DevExpress.Web;
using SolriVex.PracticeManagement.DataSets;
using System.Web.UI.WebControls;
using SolriVex.Web.Config;

public partial class ViewRequest : Page // System.Web.UI.Page
{
    /// <summary>
    /// Request number parsed from the query string. It stays -1 when ReqNo is missing or not a
    /// number, and Page_Load treats any value below 0 as an invalid request.
    /// </summary>
    private int _requestNo = -1;
    /// <summary>
    /// Client id taken from the session in Page_Load. DisplayData and SaveData compare it with the
    /// row's rf_client, ignoring case.
    /// </summary>
    private string _clientID = "";
    /// <summary>
    /// Dataset loaded by GetData for the current request. DisplayData and SaveData use it only when
    /// it holds exactly one row.
    /// </summary>
    private RequestFaultDataSet _rfDS = null;
    /// <summary>
    /// Returns the base Master cast to MasterPage, which provides the AddError and AddInfoMessage
    /// calls used for every message on this page.
    /// </summary>
    public MasterPage Master => (MasterPage)base.Master;

    /// <summary>
    /// Defines the page load function for the page.
    /// </summary>
    /// <param name="sender">Standard paramater for page load function.</param>
    /// <param name="e">Standard paramater for page load function.</param>
    protected void Page_Load(Object sender, EventArgs e)
    {
        // Without a valid login, the session is abandoned and the browser is sent to default.aspx,
        // except during callbacks, where nothing is done.
        if (Globals.ValidLogin(Session))
        {
            _clientID = Session["client_id"] as string;
            string requestNo = Request["ReqNo"];
            if (requestNo != null && requestNo.Length > 0)
            {
                try
                {
                    // A non-numeric value throws FormatException, which is swallowed so _requestNo
                    // stays -1. A negative number such as -3 parses but still fails the check
                    // below.
                    _requestNo = Int32.Parse(requestNo);
                }
                catch (System.FormatException)
                {
                }
            }

            if (_requestNo > -1)
            {
                Page.Title = "SolriVex Request Workbench - Request " + _requestNo.ToString();

                // Moves the caret in the action memo to the end of its text on the client. The
                // typeof guard makes the script do nothing when that editor isn't rendered, and
                // the new Guid gives each registration its own key.
                const string script = "if (typeof(actionMemo) != 'undefined') { actionMemo.SetCaretPosition(actionMemo.GetText().length); }";
                ClientScript.RegisterStartupScript(GetType(), Guid.NewGuid().ToString(), script, true);

                // Runs on every request, postbacks included, because SaveData needs _rfDS from this
                // same request. On postbacks the activity date this page loaded is kept.
                object savedActDate = ViewState["request_act_date"];
                GetData();
                // GetData has just overwritten the date with the freshly loaded row's value.
                // Example: the page loads with T1, another user saves and the row now holds T2,
                // and the postback reloads T2 but restores T1, so SaveData refuses.
                if (Page.IsPostBack && savedActDate != null)
                {
                    ViewState["request_act_date"] = savedActDate;
                }
                if (!Page.IsPostBack && !Page.IsCallback)
                {
                    // Controls are filled only on the first load, because Page_Load runs before
                    // the button handler and refilling them would overwrite the posted edits
                    // before SaveData reads them.
                    DisplayData();
                }
            }
            else
            {
                Master.AddInfoMessage("Invalid request number.");
            }
        }
        else
        {
            if (!this.Page.IsCallback)
            {
                Session.Abandon();
                Response.Redirect("default.aspx");
            }
        }
    }

    /// <summary>
    /// Defines the on click event for the save changes button.  It saves any changes made to the 
    /// server, and then refreshes the page.
    /// </summary>
    /// <param name="sender">Standard paramater for on click events.</param>
    /// <param name="e">Standard paramater for on click events.</param>
    protected void saveChangesButton_OnClick(object sender, EventArgs e)
    {
        // Order matters here. SaveData works on the row loaded in Page_Load. GetData then reloads
        // the row and replaces the view-state activity date with the stored value, so the next
        // save compares against it. DisplayData then shows the result.
        SaveData();
        GetData();
        DisplayData();
        // Clears the comment box so the same comment isn't appended to the action history again on
        // the next save.
        commentsMemo.Text = "";
    }

    /// <summary>
    /// Defines the on click event for the reset changes button.
    /// </summary>
    /// <param name="sender">Standard paramater for on click events.</param>
    /// <param name="e">Standard paramater for on click events.</param>
    protected void resetChangesButton_OnClick(object sender, EventArgs e)
    {

    }

    #region Implementation

    /// <summary>
    /// Defines the method for contacting the database for data.
    /// </summary>
    private void GetData()
    {
        try
        {
            RequestFaultManager objRFManager = new RequestFaultManager();

            if (_clientID != null && _clientID.Length > 0)
            {
                // The result is accepted only when it holds exactly one row. Any other count
                // reports an error and hides the details.
                _rfDS = objRFManager.GetRequestNo(_requestNo, true, _clientID);

                if (_rfDS.RequestFaultSearchByNo.Rows.Count == 1)
                {
                    RequestFaultDataSet.RequestFaultSearchByNoRow row = _rfDS.RequestFaultSearchByNo[0];
                    // Stores the activity date in the page's view state. SaveData compares it with
                    // the row reloaded on postback.
                    ViewState["request_act_date"] = row.rf_act_date;
                }
                else
                {
                    // Hiding the details table leaves only the master page's error visible. _rfDS
                    // may still be set, so DisplayData and SaveData repeat the one-row check
                    // themselves.
                    Master.AddError("Could not find specified request.");
                    requestDetailsTable.Visible = false;
                }
            }
            else
            {
                Master.AddError("Could not validate user, please log in and try again.");
                requestDetailsTable.Visible = false;
            }
        }
        catch (Exception ex)
        {
            // GetBaseException reports the innermost exception's message rather than that of any
            // exception wrapping it.
            Master.AddError("Failed to fetch request data: " + ex.GetBaseException().Message + ".");
            requestDetailsTable.Visible = false;
        }
    }

    /// <summary>
    /// Defines the method for updating the screen with the database data.
    /// </summary>
    private void DisplayData()
    {
        // Editable fields and client-specific print labels are filled only for the owning client.
        // The request number, dates, status, type, version, module, release, proposed solution,
        // estimated date and priority are shown in either case.
        if (_rfDS != null && _rfDS.RequestFaultSearchByNo.Rows.Count == 1)
        {
            RequestFaultDataSet.RequestFaultSearchByNoRow row = _rfDS.RequestFaultSearchByNo[0];
            ParametersManager parMgr = new ParametersManager();

            // Compares client codes ignoring case, so "abc" and "ABC" match.
            if (row.rf_client.ToUpper().Equals(_clientID.ToUpper()))
            {
                contactNameTextBox.Text = row.rf_contact;
                // Print labels receive HTML-encoded text because they render as markup, while the
                // text boxes get the raw values.
                printContact.Text = HttpUtility.HtmlEncode(row.rf_contact);

                emailAddressTextBox.Text = row.rf_email_address;
                printEmail.Text = HttpUtility.HtmlEncode(row.rf_email_address);

                clientTextBox.Text = row.wt_client_name;
                printClientName.Text = row.wt_client_name;

                phoneNoTextBox.Text = row.rf_phone_no;
                printPhoneNo.Text = HttpUtility.HtmlEncode(row.rf_phone_no);

                // Looks up a description for the chargeable code under parameter type R5. When the
                // lookup returns anything other than exactly one entry, the raw code is shown
                // instead.
                ParametersDataSet chargeableDT = parMgr.SearchByParTypeAndCode("R5", row.rf_chargeable);
                if (chargeableDT.Parameters.Count == 1)
                {
                    chargeableTextBox.Text = chargeableDT.Parameters[0].Par_Descript;
                    printChargeable.Text = chargeableDT.Parameters[0].Par_Descript;
                }
                else
                {
                    chargeableTextBox.Text = row.rf_chargeable;
                    printChargeable.Text = row.rf_chargeable;
                }

                // Formats the cost as currency using the current culture; for example, 12.5 shows
                // as $12.50 under en-US.
                feeTextBox.Text = row.rf_cost.ToString("c");
                printFee.Text = row.rf_cost.ToString("c");

                // The date editor is set only when the column isn't null, because reading a null
                // column of a typed row throws.
                if (!row.Isrf_req_byNull())
                {
                    dateRequiredEdit.Date = row.rf_req_by;
                }

                detailsMemo.Text = row.rf_details;
                actionMemo.Text = row.rf_action;
                // The text is encoded first and line breaks are then turned into <br/> tags, so
                // those tags are not escaped and render as breaks.
                printDetails.Text = HttpUtility.HtmlEncode(row.rf_details).Replace(Environment.NewLine, "<br/>");
                printAction.Text = HttpUtility.HtmlEncode(row.rf_action).Replace(Environment.NewLine, "<br/>");
            }
            else
            {
                // For another client's request, the editing rows, the save row and the
                // client-specific print sections are hidden, and a note row is shown in the print
                // view instead.
                updateInfoLabel.Text = "Viewing another clients request.";
                this.chargeAndFeeRow.Visible = false;
                this.dateRequiredRow.Visible = false;
                this.clientInfoRow1.Visible = false;
                this.clientInfoRow2.Visible = false;
                this.detailsRow.Visible = false;
                this.actionRow.Visible = false;
                this.commentsRow.Visible = false;
                this.attachmentsRow.Visible = false;
                this.saveChangesRow.Visible = false;

                this.printOtherClientNoteRow.Visible = true;
                this.printChargeAndFeeRow.Visible = false;
                this.printClientInfoRow1.Visible = false;
                this.printClientInfoRow2.Visible = false;
                this.printClientInfoRow3.Visible = false;
                this.printDetailsSpan.Visible = false;
                this.printActionSpan.Visible = false;
            }

            requestNoTextBox.Text = row.rf_request_no.ToString();
            requestDateTextBox.Text = row.rf_date.ToShortDateString();
            statusTextBox.Text = row.wt_status;
            statusDateTextBox.Text = row.rf_status_date.ToShortDateString();
            typeTextBox.Text = row.wt_reqtype;
            versionTextBox.Text = row.wt_version;

            // wt_system can be null, and the module fields are cleared in that case instead of
            // reading the column.
            if (row.Iswt_systemNull())
            {
                moduleTextBox.Text = "";
                printModule.Text = "";
            }
            else
            {
                moduleTextBox.Text = row.wt_system;
                printModule.Text = row.wt_system;
            }
            releaseAsTextBox.Text = row.wt_release_as;
            proposedSolutionMemo.Text = row.rf_remarks;

            printRequestNo.Text = row.rf_request_no.ToString();
            printDate.Text = row.rf_date.ToShortDateString();
            printStatus.Text = row.wt_status;
            printStatusDate.Text = row.rf_status_date.ToShortDateString();
            printType.Text = row.wt_reqtype;
            printVersion.Text = row.wt_version;
            printReleaseAs.Text = row.wt_release_as;
            printProposedSolution.Text = HttpUtility.HtmlEncode(row.rf_remarks).Replace(Environment.NewLine, "<br/>");

            // The estimated date is written only when present; otherwise both fields keep whatever
            // they already held.
            if (!row.Isrf_est_dateNull())
            {
                dateAvailableTextBox.Text = row.rf_est_date.ToShortDateString();
                printEstimatedDate.Text = row.rf_est_date.ToShortDateString();
            }

            // The priority description comes from parameter type R4, with the same fall-back to
            // the raw code as the chargeable lookup.
            ParametersDataSet priorityDT = parMgr.SearchByParTypeAndCode("R4", row.rf_priority);
            if (priorityDT.Parameters.Count == 1)
            {
                priorityTextBox.Text = priorityDT.Parameters[0].Par_Descript;
                printPriority.Text = priorityDT.Parameters[0].Par_Descript;
            }
            else
            {
                priorityTextBox.Text = row.rf_priority;
                printPriority.Text = row.rf_priority;
            }
        }
    }

    /// <summary>
    /// Defines the method for sending the data to the database.
    /// </summary>
    private void SaveData()
    {
        // Holds the activity date from when the page was first shown, which Page_Load restores
        // after GetData reloads the row.
        object activityDate = ViewState["request_act_date"];

        // The fetched row and the stored activity date must both be present, or nothing is
        // written.
        if (activityDate != null && _clientID != null && _rfDS != null && _rfDS.RequestFaultSearchByNo.Rows.Count == 1)
        {
            RequestFaultDataSet.RequestFaultSearchByNoRow row = _rfDS.RequestFaultSearchByNo[0];

            // Ownership is checked again on the server, so a posted save for another client's
            // request is refused even though its save row is hidden.
            if (row.rf_client.ToUpper().Equals(_clientID.ToUpper()))
            {
                try
                {
                    // Proceeds only when the stored activity date equals the row's current
                    // rf_act_date; a different value stops the save with "Record changed by another
                    // user."
                    if (((DateTime)activityDate).CompareTo(row.rf_act_date) != 0)
                    {
                        Master.AddError("Record changed by another user.");
                    }
                    else
                    {
                        // Each changed field is copied into the row and sets rf_read_flag to U;
                        // unchanged fields leave the flag alone. A save with no edits, no comment,
                        // no file and a status below 80 therefore keeps the loaded flag.
                        if (row.rf_contact != contactNameTextBox.Text)
                        {
                            row.rf_contact = contactNameTextBox.Text;
                            row.rf_read_flag = "U";
                        }
                        if (row.rf_email_address != emailAddressTextBox.Text)
                        {
                            row.rf_email_address = emailAddressTextBox.Text;
                            row.rf_read_flag = "U";
                        }
                        if (row.rf_phone_no != phoneNoTextBox.Text)
                        {
                            row.rf_phone_no = phoneNoTextBox.Text;
                            row.rf_read_flag = "U";
                        }
                        // The required-by date has three cases. A null column takes the entered
                        // date, if any. An emptied editor sets the column to null. Otherwise the
                        // column is updated only when the dates differ.
                        if (row.Isrf_req_byNull())
                        {
                            if (dateRequiredEdit.Text != "")
                            {
                                row.rf_req_by = dateRequiredEdit.Date;
                                row.rf_read_flag = "U";
                            }
                        }
                        else
                        {
                            if (dateRequiredEdit.Text == "")
                            {
                                row.Setrf_req_byNull();
                                row.rf_read_flag = "U";
                            }
                            else
                            {
                                if (dateRequiredEdit.Date.CompareTo(row.rf_req_by) != 0)
                                {
                                    row.rf_req_by = dateRequiredEdit.Date;
                                    row.rf_read_flag = "U";
                                }
                            }
                        }
                        // Any status of 80 or above is set back to 0 whenever the owner saves,
                        // even if nothing else changed.
                        if (row.rf_status >= 80)
                        {
                            row.rf_status = 0;
                            row.rf_read_flag = "U";
                        }
                        if (commentsMemo.Text != "")
                        {
                            // Appends the comment to the existing action history, then a line with
                            // the session user id and the current server date and time, then a
                            // separator line.
                            row.rf_action += commentsMemo.Text + Environment.NewLine +
                                            "(User " + Session["userid"].ToString() +
                                            " Date: " + DateTime.Now.ToShortDateString() +
                                            " Time: " + DateTime.Now.ToShortTimeString() + ")" +
                                            Environment.NewLine + "=========================================" +
                                            Environment.NewLine;
                            row.rf_read_flag = "U";
                        }

                        // Set when storing the attachment fails. It stops the whole dataset
                        // update, so none of the field changes above are written either.
                        bool fileUploadError = false;

                        if (requestFileAttachment.PostedFile != null && requestFileAttachment.PostedFile.ContentLength > 0)
                        {
                            // Checks the uploaded file name against the blacklist before the file
                            // is stored.
                            FileHelper.DetectBlacklistedFiles(
                                BlacklistedFile.CreateList(requestFileAttachment.PostedFile.FileName)
                                , true);

                            row.rf_read_flag = "U";
                            try
                            {
                                // Stores the upload as a folio on the request, using the client
                                // name and user id from the session and reading the posted stream
                                // directly.
                                ASPFolios.AddFolio(
                                    row.rf_request_no,
                                    "Attachment from client",
                                    Session["w_client_name"].ToString(),
                                    Session["userid"].ToString(),
                                    requestFileAttachment.PostedFile.InputStream,
                                    requestFileAttachment.PostedFile.FileName);
                            }
                            catch (Exception ex)
                            {
                                Master.AddError("Create Folio Exception: " + ex.Message);
                                fileUploadError = true;
                            }
                        }

                        if (!fileUploadError)
                        {
                            // Reached only after the activity date matched, ownership was
                            // confirmed and any attachment was stored.
                            RequestFaultManager objRFMgr = new RequestFaultManager();
                            // Writes the whole dataset for this client.
                            objRFMgr.UpdateRequestFaultByRequestNo(_rfDS, _clientID);
                            Master.AddInfoMessage("Request successfully updated.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed update, is reported here.
                    // saveChangesButton_OnClick still reloads and redisplays the row afterwards.
                    Master.AddError("Failed to update record: " + ex.Message + ".");
                }
            }
            else
            {
                Master.AddError("You do not have permission to modify this request.");
            }
        }
        else
        {
            // Reached when view state holds no activity date or GetData didn't load exactly one
            // row, for example after a failed fetch.
            Master.AddError("Couldn't fetch necessary details for updating the request.");
        }
    }

    #endregion
}
