/*
 * Backs the page where a logged-in user files a new request. On the first load it fills the
 * priority, module, type and version combo boxes from parameter records and prefills company,
 * contact, email and phone from entity records. The save button then validates the inputs and
 * builds one RequestFaultSearchByNo row. It saves the row through RequestFaultManager, stores an
 * uploaded file as a folio when the save returned a positive number, and redirects to
 * Workbench.aspx. Failures at each stage are reported through the master page's AddError rather
 * than thrown out of the page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SolriVex.PracticeManagement.ApplicationService.RequestFault;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.DataSets;
using DevExpress.Web;

public partial class NewRequest : System.Web.UI.Page
{
    /// <summary>
    /// Hides Page.Master with the site's master page type so that AddError can be called to show
    /// errors on this page.
    /// </summary>
    public MasterPage Master
    {
        get { return (MasterPage)base.Master; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // When the login check fails, the session is abandoned and the browser is sent to
        // default.aspx, except on callbacks, which get no redirect.
        if (Globals.ValidLogin(Session))
        {
            Page.Title = "SolriVex Request Workbench - New Request";

            // Lists and defaults are filled only on the first request. UpdateComboOptions clears
            // the lists and reselects the defaults, so running it again on a postback would
            // discard what the user had picked before saving.
            if (!Page.IsPostBack && !Page.IsCallback)
            {
                UpdateComboOptions();
                UpdateEntityData();
            }
        }
        else
        {
            if (!Page.IsCallback)
            {
                Session.Abandon();
                Response.Redirect("default.aspx");
            }
        }
    }

    protected void saveNewRequestButton_Click(object sender, EventArgs e)
    {
        SaveNewRequest();
    }

    #region Private Methods

    /// <summary>
    /// Each of the four lists is loaded in its own try block, so a failure for one parameter type
    /// is reported while the others are still filled. Every item uses Par_Descript as its text and
    /// Par_Code as its value.
    /// </summary>
    private void UpdateComboOptions()
    {
        ParametersDataSet parametersDs = new ParametersDataSet();
        ParametersManager parametersMgr = new ParametersManager();

        priorityComboBox.Items.Clear();
        moduleComboBox.Items.Clear();
        typeComboBox.Items.Clear();
        versionComboBox.Items.Clear();

        try
        {
            // Priority rows are added in the order returned, and the item whose code is "3" is
            // preselected. If no such code exists the box has no selection, and ValidateIt then
            // rejects the save.
            parametersDs = parametersMgr.SearchByParType("R4", "ASC", true);
            foreach (ParametersDataSet.ParametersRow parametersRow in parametersDs.Parameters.Rows)
                priorityComboBox.Items.Add(parametersRow.Par_Descript, parametersRow.Par_Code);

            foreach (ListEditItem priorityItem in priorityComboBox.Items)
            {
                if (priorityItem.Value.ToString() == "3")
                {
                    priorityComboBox.SelectedItem = priorityItem;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Master.AddError("Failed to load the parameter records R4 " + ex.Message + ".");
        }

        try
        {
            // A blank first entry means no module is chosen by default, and ValidateIt treats
            // empty text as no module selected. The remaining modules are sorted by description.
            moduleComboBox.Items.Add("", "");
            parametersDs = parametersMgr.SearchByParType("R3", "ASC", true);
            foreach (ParametersDataSet.ParametersRow parametersRow in parametersDs.Parameters.OrderBy(p => p.Par_Descript))
                moduleComboBox.Items.Add(parametersRow.Par_Descript, parametersRow.Par_Code);
        }
        catch (Exception ex)
        {
            Master.AddError("Failed to load the parameter records R3 " + ex.Message + ".");
        }

        try
        {
            parametersDs = parametersMgr.SearchByParType("R1", "ASC", true);
            foreach (ParametersDataSet.ParametersRow parametersRow in parametersDs.Parameters.Rows)
            {
                // Type rows flagged "Y" are left out. The item with code "5" is preselected when
                // it is present.
                if (parametersRow.Par_Flag != "Y")
                    typeComboBox.Items.Add(parametersRow.Par_Descript, parametersRow.Par_Code);
            }

            foreach (ListEditItem typeItem in typeComboBox.Items)
            {
                if (typeItem.Value.ToString() == "5")
                {
                    typeComboBox.SelectedItem = typeItem;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Master.AddError("Failed to load the parameter records R1 " + ex.Message + ".");
        }

        try
        {
            // Versions flagged "O" or "F" are skipped, and the rest are listed newest date first.
            // Undated rows are mapped to DateTime.MinValue, so they sort last and show only their
            // description. Dated rows show the description, " - " and the short date.
            versionComboBox.Items.Add("", "");
            parametersDs = parametersMgr.SearchByParType("RF", "ASC", true);
            foreach (ParametersDataSet.ParametersRow parametersRow in
                      from r in parametersDs.Parameters
                      where (r.Par_Flag != "O" && r.Par_Flag != "F")
                      orderby (r.IsPar_DateNull() ? DateTime.MinValue : r.Par_Date) descending
                      select r)
            {
                versionComboBox.Items.Add(parametersRow.Par_Descript + (parametersRow.IsPar_DateNull() ? "" : (" - " + parametersRow.Par_Date.ToShortDateString())),
                    parametersRow.Par_Code);
            }
        }
        catch (Exception ex)
        {
            Master.AddError("Failed to load the parameter records RF " + ex.Message + ".");
        }
    }

    /// <summary>
    /// Prefills the contact fields from two entity lookups. The logged-in user's own entity sets
    /// company, email and phone. When the default request contact entity returned for the user
    /// differs from it, that entity's non-empty name, email and phone overwrite those values. Any
    /// exception is reported as a single error and leaves the fields as filled so far.
    /// </summary>
    private void UpdateEntityData()
    {
        try
        {
            RequestFaultManager requestFaultMgr = new RequestFaultManager();
            string userID = Session["userid"] as string;
            string clientID = null;
            if (userID != null)
            {
                clientID = requestFaultMgr.GetDefaultRequestContactEntityId(userID);
            }

            // Get default entity data.
            EntityManager entityMgr = new EntityManager();
            EntitySearchDataSet entitySearchDs = new EntitySearchDataSet();
            entitySearchDs = entityMgr.SearchByEntityID(userID,1);
            // Fields are filled only when exactly one client row is found.
            if (entitySearchDs.Clients.Rows.Count == 1)
            {
                EntitySearchDataSet.ClientsRow clientsRow = entitySearchDs.Clients[0];
                companyNameTextBox.Text = clientsRow.cm_init_name;
                emailAddressTextBox.Text = clientsRow.cm_email_address;
                phoneNoTextBox.Text = clientsRow.cm_bus_phone;
            }

            // Get Contact and Email if default entity data differs from client entity.
            if (clientID.Trim() != userID.Trim())
            {
                entitySearchDs = entityMgr.SearchByEntityID(clientID.Trim(),1);
                if (entitySearchDs.Clients.Rows.Count == 1)
                {
                    EntitySearchDataSet.ClientsRow clientsRow = entitySearchDs.Clients[0];
                    if (clientsRow.cm_init_name != "")
                    {
                        contactNameTextBox.Text = clientsRow.cm_init_name;
                    }
                    // A stored name in "Last,First" form is shown as "First Last": "B,A" splits
                    // into ["B","A"] and becomes "A B". A name without a comma is kept as it is.
                    if (contactNameTextBox.Text != "")
                    {
                        string[] splitAry = contactNameTextBox.Text.Split(new char[]{','});
                        if (splitAry.Length > 1)
                            contactNameTextBox.Text = splitAry[1] + " " + splitAry[0];
                    }
                    if (clientsRow.cm_email_address != "")
                    {
                        emailAddressTextBox.Text = clientsRow.cm_email_address;
                    }
                    if (clientsRow.cm_bus_phone != "")
                    {
                        phoneNoTextBox.Text = clientsRow.cm_bus_phone;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Master.AddError("Get Entity Data: " + ex.Message);
        }
    }

    /// <summary>
    /// Validation errors stop the save before any row is built, because ValidateIt has already
    /// marked the failing controls.
    /// </summary>
    private void SaveNewRequest()
    {
        if (!ValidateIt())
        {
            return;
        }

        // Create new row in request fault dataset.
        RequestFaultDataSet requestFaultDs = new RequestFaultDataSet();
        RequestFaultDataSet.RequestFaultSearchByNoRow requestFaultRow =
            requestFaultDs.RequestFaultSearchByNo.NewRequestFaultSearchByNoRow();

        // A type value may hold several parts separated by '|'. Only the first part is stored as
        // the type, and it also decides the chargeable flag: "2" or "4" give "F", "5" gives "T",
        // and anything else gives "N".
        string[] splitType = typeComboBox.SelectedItem.Value.ToString().Split(new char[] { '|' });

        // Only allow 30 chars in the request "contact" field.
        string contactName = contactNameTextBox.Text;
        if (contactName.Length > 30)
            contactName = contactName.Substring(0, 30);

        // The number written here is a placeholder. The number used afterwards is the one returned
        // by AddRequestFault.
        requestFaultRow.rf_request_no = 0;
        requestFaultRow.rf_date = DateTime.Now;
        requestFaultRow.rf_type = splitType[0];
        requestFaultRow.rf_system = moduleComboBox.SelectedItem.Value.ToString();
        requestFaultRow.rf_contact = contactName;
        requestFaultRow.rf_email_address = emailAddressTextBox.Text;
        // Session values are read with ToString, so the save expects client_id and userid to be
        // present in the session.
        requestFaultRow.rf_client = Session["client_id"].ToString();
        requestFaultRow.rf_client_read_flag = "";
        requestFaultRow.rf_version = versionComboBox.SelectedItem.Value.ToString();
        // Any "&quot;" sequence in the memo text is stored as a plain double quote.
        requestFaultRow.rf_details = detailsMemo.Text.Replace("&quot;", "\"");
        requestFaultRow.rf_status_date = DateTime.Now;
        requestFaultRow.rf_phone_no = phoneNoTextBox.Text;
        requestFaultRow.rf_read_flag = "U";
        requestFaultRow.rf_priority = priorityComboBox.SelectedItem.Value.ToString();

            switch (splitType[0])
            {
                case "2":
                case "4":
                    requestFaultRow.rf_chargeable = "F";
                    break;
                case "5":
                    requestFaultRow.rf_chargeable = "T";
                    break;
                default:
                    requestFaultRow.rf_chargeable = "N";
                    break;
            }
        requestFaultRow.rf_cost = Decimal.Parse("0");
        requestFaultRow.rf_act_date = DateTime.Now;
        requestFaultRow.rf_act_user = Session["userid"].ToString();
        requestFaultRow.rf_assigned_to = "";
        requestFaultRow.Setrf_billed_dateNull();
        requestFaultRow.Setrf_date_ta_approvedNull();
        requestFaultRow.Setrf_est_dateNull();
        // An empty date editor stores a null required-by date rather than a default date.
        if (dateRequiredEdit.Text != "")
        {
            requestFaultRow.rf_req_by = dateRequiredEdit.Date;
        }
        else
        {
            requestFaultRow.Setrf_req_byNull();
        }
        requestFaultRow.rf_taken_by = Session["userid"].ToString();
        requestFaultRow.rf_release_as = "";
        requestFaultRow.rf_remarks = "";
        requestFaultRow.rf_status = 0;
        requestFaultRow.rf_action = "";
        requestFaultRow.wt_client_name = "";
        requestFaultRow.wt_client_type = "";
        requestFaultRow.wt_credit_status = "";
        requestFaultRow.wt_email_address = "";
        requestFaultRow.wt_release_as = "";
        requestFaultRow.wt_reqtype = "";
        requestFaultRow.wt_short_name = "";
        requestFaultRow.wt_status = "";
        requestFaultRow.wt_system = "";
        requestFaultRow.wt_version = "";
        requestFaultRow.wt_alert_flag = "";
        requestFaultRow.rf_user_read_flag = "";
        requestFaultRow.rf_documented = "";
        requestFaultRow.rf_developer_notes = "";
        requestFaultRow.rf_private = "";
        requestFaultRow.rf_include_in_release_notes = "Y";
        requestFaultRow.rf_matter = 0;
        requestFaultRow.rf_est_dis = 0M;
        requestFaultRow.rf_dev_high_risk = "N";
        requestFaultRow.rf_dev_estimate = 0M;
        requestFaultRow.rf_dev_status = "0";

        requestFaultDs.RequestFaultSearchByNo.Rows.Add(requestFaultRow);

        // Save request.
        Int32 requestNo = 0;
        // If the save throws, requestNo stays 0. Then no attachment is stored, no redirect
        // happens, and the form stays on screen with the error.
        try
        {
            requestNo = (new RequestFaultManager()).AddRequestFault(requestFaultDs, Session["userid"].ToString());
        }
        catch (Exception ex)
        {
            Master.AddError("Save request error: " + ex.GetBaseException().Message + ".");
        }

        // Create folio and upload attachment if specified.
        if (requestFileAttachment.PostedFile != null && requestFileAttachment.PostedFile.ContentLength > 0 && requestNo > 0)
        {
            try
            {
                // The attachment is stored only after a positive request number has come back. A
                // folio failure is reported without undoing the saved request or stopping the
                // redirect.
                ASPFolios.AddFolio(requestNo, "Attachment from client", Session["w_client_name"].ToString(),
                    Session["userid"].ToString(), requestFileAttachment.PostedFile.InputStream, requestFileAttachment.PostedFile.FileName);
            }
            catch (Exception ex)
            {
                Master.AddError("Create Folio Exception: " + ex.Message);
            }
        }

        // Redirect back to request list page if request was successfully created.
        if (requestNo > 0)
        {
            // The message is kept in the session so that it survives the redirect to
            // Workbench.aspx.
            Session["InfoMessage"] = "Request " + requestNo + " successfully added.";

            // Redirect to request list page.
            Response.Redirect("Workbench.aspx");
        }
    }

    /// <summary>
    /// Checks every rule rather than stopping at the first, so all failing controls are marked with
    /// IsValid false and an error text at once. Returns true only when no rule failed.
    /// </summary>
    private bool ValidateIt()
    {
        bool valid = true;

        if (detailsMemo.Text.Length == 0)
        {
            valid = false;
            detailsMemo.IsValid = false;
            detailsMemo.ErrorText = "Please specify request details";
        }

        // Empty details and over-long details cannot both apply, so at most one of the two
        // messages is set. A 2048-character text passes and a 2049-character text fails.
        if (detailsMemo.Text.Length > 2048)
        {
            valid = false;
            detailsMemo.IsValid = false;
            detailsMemo.ErrorText = "Details must be less than 2048 characters";
        }

        if (contactNameTextBox.Text.Length == 0)
        {
            valid = false;
            contactNameTextBox.IsValid = false;
            contactNameTextBox.ErrorText = "Please specify a contact name";
        }

        if (moduleComboBox.Text == "")
        {
            valid = false;
            moduleComboBox.IsValid = false;
            moduleComboBox.ErrorText = "Please select a module";
        }

        if (versionComboBox.Text == "")
        {
            valid = false;
            versionComboBox.IsValid = false;
            versionComboBox.ErrorText = "Please select a version";
        }

        if (priorityComboBox.SelectedItem == null)
        {
            valid = false;
            priorityComboBox.IsValid = false;
            priorityComboBox.ErrorText = "Please select a priority";
        }


        // An uploaded file's name is checked against the FileHelper blacklist. Any match fails
        // validation and is reported through the master page.
        if (requestFileAttachment.PostedFile != null && requestFileAttachment.PostedFile.ContentLength > 0)
        {
            var check = SolriVex.Common.FileHelper.DetectBlacklistedFiles(
                SolriVex.Common.BlacklistedFile.CreateList(requestFileAttachment.PostedFile.FileName));

            if (check.Count() != 0)
            {
                valid = false;
                Master.AddError("Create Folio Exception: " + SolriVex.Common.FileHelper.GetBlacklistedFilesExceptionMsg(
                    SolriVex.Common.BlacklistedFile.CreateList(requestFileAttachment.PostedFile.FileName)));
            }
        }

        return valid;

    }
    # endregion


}
