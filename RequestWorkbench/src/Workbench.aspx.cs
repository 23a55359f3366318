/*
 * An ASP.NET page that lets a logged-in client search request records, lists the results in a
 * DevExpress grid beside a release timeline, and opens a chosen request. On the first request it
 * fills the combo boxes from parameter records, restores the last search from session values, runs
 * that search and binds the grid. On later postbacks and callbacks it rebinds from the data set
 * cached in Session["SearchCache"], or searches again when nothing is cached. FetchRequests reads
 * the controls, writes each option back to session and stores the result in _rfDS, which BindData
 * and GetGridStatusText then read. Double-clicking a row or choosing the popup menu's "View
 * Request" item redirects to the focused request.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using SolriVex.Common;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.RequestFault;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Exception;

/// <summary>
/// Implementing IPostBackEventHandler lets the client-side row double-click script post back to
/// this page with the argument "ViewFocusedRequest", which RaisePostBackEvent receives.
/// </summary>
public class Workbench : System.Web.UI.Page, IPostBackEventHandler
{

    /// <summary>
    /// FetchRequests replaces any selected search type not in this list with "ALL". "OUTSTANDING
    /// REQUESTS", "UNREAD" and "ALL" have no case of their own there, so they are sent with the
    /// default values: empty words, request 0, status -1 and today's date.
    /// </summary>
    private List<string> _validSearchTypes = new List<string>(new string[]{"OUTSTANDING REQUESTS" , "REQUESTNO"
                                                                           , "VERSION", "RELEASE", "WORDS"
                                                                           , "STATUSANDDATE", "MODULEANDSTATUS", "UNREAD"
                                                                           , "ALL"});
    /// <summary>
    /// Result of the latest search, set by FetchRequests or taken from the session cache in
    /// Page_Load; it stays null when no search has succeeded during this request and nothing was
    /// cached.
    /// </summary>
    private RequestFaultDataSet _rfDS;

    protected System.Web.UI.ScriptManager WorkbenchScriptManager;
    protected DevExpress.Web.ASPxLabel searchTypeLabel;
    protected DevExpress.Web.ASPxComboBox searchTypeComboBox;
    protected DevExpress.Web.ASPxCheckBox viewOnlyOwnRequestsCheckBox;
    protected DevExpress.Web.ASPxButton searchButton;
    protected System.Web.UI.HtmlControls.HtmlGenericControl searchRequestNoView;
    protected DevExpress.Web.ASPxTextBox searchRequestNo;
    protected System.Web.UI.HtmlControls.HtmlGenericControl searchVersionView;
    protected DevExpress.Web.ASPxComboBox searchVersion;
    protected System.Web.UI.HtmlControls.HtmlGenericControl searchReleaseView;
    protected DevExpress.Web.ASPxComboBox searchRelease;
    protected System.Web.UI.HtmlControls.HtmlGenericControl searchWordsView;
    protected DevExpress.Web.ASPxTextBox searchWords;
    protected System.Web.UI.HtmlControls.HtmlGenericControl searchStatusAndDateView;
    protected DevExpress.Web.ASPxLabel searchStatusLabel;
    protected DevExpress.Web.ASPxComboBox searchStatusForDate;
    protected DevExpress.Web.ASPxLabel searchDateLabel;
    protected DevExpress.Web.ASPxDateEdit searchDate;
    protected System.Web.UI.HtmlControls.HtmlGenericControl searchModuleAndStatusView;
    protected DevExpress.Web.ASPxLabel searchModuleLabel;
    protected DevExpress.Web.ASPxComboBox searchModule;
    protected DevExpress.Web.ASPxLabel searchStatusForModuleLabel;
    protected DevExpress.Web.ASPxComboBox searchStatusForModule;
    protected System.Web.UI.WebControls.Repeater ReleaseTimelineRepeater;
    protected System.Web.UI.WebControls.Table gridButtonsTable;
    protected DevExpress.Web.ASPxButton exportExcelButton;
    protected DevExpress.Web.ASPxButton printRequestsButton;
    protected DevExpress.Web.ASPxLabel gridButtonsLoadingLabel;
    protected DevExpress.Web.ASPxGridViewExporter requestGridExporter;
    protected DevExpress.Web.ASPxGridView requestGrid;
    protected DevExpress.Web.ASPxPopupMenu requestGridPopupMenu;

    protected void Page_Load(object sender, EventArgs e)
    {
        // When Globals.ValidLogin rejects the session, the else branch abandons it and sends the
        // user to default.aspx.
        if (Globals.ValidLogin(Session))
        {
            if (!this.Page.IsPostBack && !this.Page.IsCallback)
            {
                // The script built here calls back into this page with "ViewFocusedRequest", so a
                // double-clicked row goes through RaisePostBackEvent to ViewFocusedRequest.
                String eventReference = this.Page.ClientScript.GetPostBackEventReference(this, "ViewFocusedRequest");
                requestGrid.ClientSideEvents.RowDblClick = "function(s, e){ " + eventReference + " }";

                // Order matters: the combos must hold their items before the cached options can
                // select among them, and FetchRequests reads those restored selections to repeat
                // the previous search.
                this.LoadComboOptions();
                this.LoadSearchOptionsFromCache();
           
                this.Page.Title = "SolriVex Request Workbench";
          
                FetchRequests();
                BindData();
                // The timeline is built only on the first request, not on postbacks or callbacks.
                LoadReleaseTimeline();
            }
            else
            {
                // Reusing the cached data set lets postbacks and callbacks rebind the grid without
                // querying the service again.
                _rfDS = Session["SearchCache"] as RequestFaultDataSet;

                // With no cache, for example after the session lost it, a new search runs with the
                // current control values.
                if (_rfDS == null)
                {
                    FetchRequests();
                    BindData();
                }
                else
                {
                    requestGrid.DataSource = _rfDS.RequestFaultSearchByClient;
                    BindData();
                }
            }
        }
        else
        {
            // During a callback nothing is done, so the session is abandoned and redirected only
            // on full requests.
            if (!this.Page.IsCallback)
            {
                Session.Abandon();
                Response.Redirect("default.aspx");
            }
        }
    }
    /// <summary>
    /// A client-side callback with the parameter "search" reruns the search; any other parameter
    /// leaves the grid as Page_Load bound it.
    /// </summary>
    protected void requestGrid_CustomCallback(object sender, DevExpress.Web.ASPxGridViewCustomCallbackEventArgs e)
    {
        if (e.Parameters.Equals("search"))
        {
            this.FetchRequests();
            this.BindData();
        }
    }

    #region IPostBackEventHandler Members

    public void RaisePostBackEvent(string eventArgument)
    {
        // Any other event argument is ignored.
        if (eventArgument == "ViewFocusedRequest")
        {
            ViewFocusedRequest();
        }
    }

    #endregion

    protected void RequestGridPopupMenuClick(object sender, DevExpress.Web.MenuItemEventArgs e)
    {
        // The item is recognised by its display text, so the menu item's text must match this
        // string exactly.
        if(e.Item.Text.Equals("View Request"))
        {
            ViewFocusedRequest();
        }
    }
    protected void searchButton_Clicked(object sender, EventArgs e)
    {
        this.FetchRequests();
        this.BindData();
    }
    protected void exportExcelButton_Click(object sender, EventArgs e)
    {
        // The exporter is pointed at the grid by ID and writes the rows bound in Page_Load during
        // this same request.
        this.requestGridExporter.GridViewID = this.requestGrid.ID;
        this.requestGridExporter.WriteXlsToResponse();
    }


    #region Masters

    /// <summary>
    /// Returns base.Master cast to MasterPage; the AddError calls on this page go through this
    /// property.
    /// </summary>
    public new MasterPage Master
    {
        get
        {
            return (MasterPage)base.Master;
        }
    }

    #endregion


    /// <summary>
    /// Puts the controls back to the last search, using the session keys written by FetchRequests.
    /// </summary>
    private void LoadSearchOptionsFromCache()
    {
        String searchType = Session["SearchType"] as String;
        // No stored search type means no earlier search, so the controls keep the defaults set by
        // LoadComboOptions.
        if (searchType != null && searchType.Length > 0)
        {
            String searchWords = Session["SearchWords"] as String;
            // SearchVersion and SearchReleaseVersion are written only for the version and release
            // types, so "as String" yields null when they are absent; Equals(null) then matches no
            // item and the selection stays unchanged.
            String releaseVersion = Session["SearchReleaseVersion"] as String;
            String softwareVersion = Session["SearchVersion"] as String;
            // SearchStatus is stored as an int, so it is turned into text to compare with each
            // item's value text; for example the default -1 becomes "-1".
            String searchStatus = Convert.ToString(Session["SearchStatus"]);
            String searchModule = Session["SearchModule"] as String;
            // These unboxing casts rely on FetchRequests having stored all three keys, which it
            // always does in the same step that stores SearchType.
            int searchRequestNo = (int)Session["SearchRequestNo"];
            DateTime searchStatusDate = (DateTime)Session["SearchStatusDate"];
            bool searchViewOnlyOwnRequests = (bool)Session["SearchViewOnlyOwnRequests"];

            // Only the panel for the stored type is shown with display:block; the other panels
            // keep whatever style the markup gives them.
            switch (searchType)
            {
                case "REQUESTNO":
                    this.searchRequestNo.Text = searchRequestNo.ToString();
                    this.searchRequestNoView.Style.Value = "display:block;";
                    break;
                case "VERSION":
                    // The loop selects the first item whose value equals the stored code; if none
                    // matches, the selection made in LoadComboOptions, index 0, remains.
                    foreach (DevExpress.Web.ListEditItem item in this.searchVersion.Items)
                    {
                        if (item.Value.Equals(softwareVersion))
                        {
                            this.searchVersion.SelectedItem = item;
                            break;
                        }
                    }
                    this.searchVersionView.Style.Value = "display:block;";
                    break;
                case "RELEASE":
                    foreach (DevExpress.Web.ListEditItem item in this.searchRelease.Items)
                    {
                        if (item.Value.Equals(releaseVersion))
                        {
                            this.searchRelease.SelectedItem = item;
                            break;
                        }
                    }
                    this.searchReleaseView.Style.Value = "display:block;";
                    break;
                case "WORDS":
                    this.searchWords.Text = searchWords;
                    this.searchWordsView.Style.Value = "display:block;";
                    break;
                case "STATUSANDDATE":
                    foreach (DevExpress.Web.ListEditItem item in this.searchStatusForDate.Items)
                    {
                        if (item.Value.ToString() == (searchStatus))
                        {
                            this.searchStatusForDate.SelectedItem = item;
                            break;
                        }
                    }
                    this.searchDate.Date = searchStatusDate;
                    this.searchStatusAndDateView.Style.Value = "display:block;";
                    break;
                case "MODULEANDSTATUS":
                    foreach (DevExpress.Web.ListEditItem item in this.searchModule.Items)
                    {
                        if (item.Value.Equals(searchModule))
                        {
                            this.searchModule.SelectedItem = item;
                            break;
                        }
                    }
                    foreach (DevExpress.Web.ListEditItem item in this.searchStatusForModule.Items)
                    {
                        if (item.Value.ToString() == (searchStatus))
                        {
                            this.searchStatusForModule.SelectedItem = item;
                            break;
                        }
                    }
                    this.searchModuleAndStatusView.Style.Value = "display:block;";
                    break;
            }
            // The stored type is one of _validSearchTypes, because FetchRequests replaces unknown
            // values with "ALL" before saving.
            foreach (DevExpress.Web.ListEditItem item in this.searchTypeComboBox.Items)
            {
                if (item.Value.Equals(searchType))
                {
                    this.searchTypeComboBox.SelectedItem = item;
                    break;
                }
            }
            this.viewOnlyOwnRequestsCheckBox.Checked = searchViewOnlyOwnRequests;
     
        }
    } 


    protected string GetGridStatusText()
    {
        String grid_status = "";

        // add the alerter message
        if (_rfDS != null)
        {
            // Singular wording is used only for exactly one row, so an empty result reads "Found 0
            // record(s)"; with no data set the text is empty.
            if (_rfDS.RequestFaultSearchByClient.Rows.Count == 1)
            {
                grid_status += "Found " + _rfDS.RequestFaultSearchByClient.Rows.Count + " record";
            }
            else
            {
                grid_status += "Found " + _rfDS.RequestFaultSearchByClient.Rows.Count + " record(s)";
            }
        }

        return grid_status;
    }
    private void ViewFocusedRequest()
    {
        // FocusedRowIndex is -1 when no row has focus, and then nothing happens.
        Int32 selectedRow = this.requestGrid.FocusedRowIndex;

        if (selectedRow > -1)
        {
            // get the request number
            int req_no = (int)requestGrid.GetDataRow(selectedRow)["Req No"];

            Response.Redirect("ViewRequest.aspx?reqno=" + Server.UrlEncode(req_no.ToString()));
        }

    }
    private void FetchRequests()
    {
        String onlineUsrNo = Session["client_id"] as String;
        // Without a client id no search runs, and both _rfDS and the stored session options stay
        // as they were.
        if (onlineUsrNo == null)
        {
            this.Master.AddError("Could not validate session, please log off and try again.");
            return;
        }

        // get options from combo boxes, etc.
        string search_type = searchTypeComboBox.SelectedItem.Value.ToString();
        if (!_validSearchTypes.Contains(search_type))
        {
        	search_type = "ALL";
        }
        // These defaults are sent for every field that the chosen search type does not use.
        String searchWords = "";
        int searchRequestNo = 0;
        String searchVersion = "";
        int searchStatus = -1;
        DateTime searchDate = DateTime.Today;
        String searchModule = "";
        bool show_own_only = this.viewOnlyOwnRequestsCheckBox.Checked;

        switch (search_type)
        {
            case "REQUESTNO":
                // A non-numeric entry leaves the number at 0; for example "abc" searches for
                // request 0.
                try
                {
                    searchRequestNo = Int32.Parse(this.searchRequestNo.Text);
                }
                catch (FormatException){ }
                break;
            case "VERSION":
                // Version and release share the searchVersion argument, but each is kept under its
                // own session key, and the other key is cleared so the restore step selects only
                // in the combo for the active type.
                searchVersion = this.searchVersion.Value.ToString();
                Session["SearchVersion"] = searchVersion;
                Session["SearchReleaseVersion"] = "";
                break;
            case "RELEASE":
                searchVersion = this.searchRelease.Value.ToString();
                Session["SearchReleaseVersion"] = searchVersion;
                Session["SearchVersion"] = "";
                break;
            case "WORDS":
                searchWords = this.searchWords.Text;
                break;
            case "STATUSANDDATE":
                // Status values are the Par_Code values that LoadComboOptions put into the status
                // combos.
                searchStatus = Convert.ToInt32(this.searchStatusForDate.Value);
                searchDate = this.searchDate.Date;
                break;
            case "MODULEANDSTATUS":
                searchModule = this.searchModule.Value.ToString();
                searchStatus = Convert.ToInt32(this.searchStatusForModule.Value);
                break;
            default:
                // ** do nothing  **
                break;
        }
            

        // The options are stored before the service call, so they are restored on the next visit
        // even if the search throws.
        Session["SearchType"] = search_type;
        Session["SearchWords"] = searchWords;
        Session["SearchRequestNo"] = searchRequestNo;
        Session["SearchStatus"] = searchStatus;
        Session["SearchStatusDate"] = searchDate;
        Session["SearchModule"] = searchModule;
        Session["SearchViewOnlyOwnRequests"] = show_own_only;

        RequestFaultManager rf_manager = new RequestFaultManager();
        try
        {
            // On an exception the message is shown through the master page, and _rfDS and
            // SearchCache keep their earlier values.
            _rfDS = rf_manager.SearchRequestsByClient(search_type, onlineUsrNo, searchWords, searchRequestNo, searchVersion, searchStatus, searchDate, searchModule, show_own_only);
            Session["SearchCache"] = _rfDS;
        }
        catch (Exception ex)
        {
            this.Master.AddError(ex.Message);
        }
    }

    private void BindData()
    {
        // _rfDS is set by FetchRequests or taken from the session cache; without it the grid is
        // bound to no data.
        this.requestGrid.DataSource = _rfDS != null ? _rfDS.RequestFaultSearchByClient : null;
        // The same key column is read by ViewFocusedRequest to build the redirect.
        this.requestGrid.KeyFieldName = "Req No";
        this.requestGrid.DataBind();
    }
    /// <summary>
    /// Fills the search combos from parameter records of type "RF", "R3" and "R2"; each item shows
    /// Par_Descript and carries Par_Code as its value, which the restore step and the search both
    /// use.
    /// </summary>
    private void LoadComboOptions()
    {
        String filterStatus;

        //Get parameter list
        ParametersManager m = new ParametersManager();
        ParametersDataSet ds = new ParametersDataSet();

        filterStatus = "RF";
        
        // Load the Release ComboBox
        searchRelease.Items.Clear();
        // Get items available from the parameter table which are released
        searchVersion.Items.Clear();
        try
        {
            ds = m.SearchByParType(filterStatus, "ASC", true);
            // The release list leaves out Par_Flag "O"; the version list below also leaves out
            // "F". Both put the latest dates first, and undated rows sort as DateTime.MinValue, so
            // they come last and show no date suffix.
            foreach (ParametersDataSet.ParametersRow row in ds.Parameters.Where(r => r.Par_Flag != "O").OrderByDescending(r => r.IsPar_DateNull() ? DateTime.MinValue : r.Par_Date))
            {
                searchRelease.Items.Add(row.Par_Descript + (row.IsPar_DateNull() ? "":" - " + row.Par_Date.ToShortDateString()), row.Par_Code);
            }
            foreach (ParametersDataSet.ParametersRow row in ds.Parameters.Where(r => r.Par_Flag != "O" && r.Par_Flag != "F").OrderByDescending(r => r.IsPar_DateNull() ? DateTime.MinValue : r.Par_Date))
            {
                searchVersion.Items.Add(row.Par_Descript + (row.IsPar_DateNull() ? "" : " - " + row.Par_Date.ToShortDateString()), row.Par_Code);
            }
            // Index 0 is the newest dated entry; these lines are skipped if loading threw.
            searchRelease.SelectedIndex = 0;
            searchVersion.SelectedIndex = 0;
        }
        catch (Exception ex)
        {
            Master.AddError("Failed to load the parameter records " + filterStatus + " " + ex.Message + ".");
        }

        
        // Load the Module ComboBox
        filterStatus = "R3";
        // An empty first entry gives a module value of "", the same value FetchRequests sends when
        // the module is not used.
        searchModule.Items.Add("", "");
       try
        {
            ds = m.SearchByParType(filterStatus, "ASC", true);



            // Modules are listed alphabetically by description.
            foreach (ParametersDataSet.ParametersRow row in ds.Parameters.OrderBy(p => p.Par_Descript))
            {
                searchModule.Items.Add(row.Par_Descript, row.Par_Code);
            }
       }
       catch (Exception ex)
       {
           Master.AddError("Failed to load the parameter records " + filterStatus + " " + ex.Message + ".");
       }

        // Load the Status ComboBox
        filterStatus = "R2";
        searchStatusForDate.Items.Clear();
        searchStatusForModule.Items.Clear();
        try
        {
            foreach (ParametersDataSet.ParametersRow row in m.SearchByParType(filterStatus, "ASC", false).Parameters)
            {
                searchStatusForDate.Items.Add(row.Par_Descript, row.Par_Code);
                searchStatusForModule.Items.Add(row.Par_Descript, row.Par_Code);
            }
        }
        catch (ServiceException ex)
        {
            Master.AddError("Failed to load the parameter records " + filterStatus + " " + ex.Message + ".");
        }
        
        searchStatusForDate.SelectedIndex = 0;
        searchStatusForModule.SelectedIndex = 0;
    }
    /// <summary>
    /// Builds the release timeline from the "RF" records: the three most recent dated releases
    /// whose flag is neither "O" nor "F", shown oldest first, followed by every dated "F" release
    /// in ascending date order. For example, with five such released rows and two "F" rows, seven
    /// entries appear. Each entry becomes an anonymous object with the fields Descript, Code,
    /// DateHeader, DateText, StatusText and CssClass for the repeater template. "F" rows show month
    /// and year as an estimate, while released rows show day/month/year.
    /// </summary>
    private void LoadReleaseTimeline()
    {
        var rel = new ParametersManager().SearchByParType("RF", "ASC", true).Parameters;

        // Timeline is: Last 3 Releases + all upcoming Releases
        var pastReleases = rel.Where(r => !r.IsPar_DateNull() && r.Par_Flag != "O" && r.Par_Flag != "F")
                              .OrderByDescending(r => r.Par_Date)
                              .Take(3)
                              .Reverse();

        var nextReleases =   rel.Where(r => !r.IsPar_DateNull() && r.Par_Flag == "F")
                                .OrderBy(r => r.Par_Date);
        
        // add an extra column for setting css style
        var tl = pastReleases.Concat(nextReleases)
                             .Select(r => new { Descript = r.Par_Descript, 
                                                Code = r.Par_Code, 
                                                DateHeader = (r.Par_Flag == "F" ? "Estimated Release Date" : "Release Date"),
                                                DateText = (r.Par_Flag == "F" ? r.Par_Date.ToString("MMMM yyyy") : r.Par_Date.ToString("dd/MM/yyyy")),
                                                StatusText = (r.Par_Flag == "F" ? "In Development" : "Released"),
                                                CssClass = (r.Par_Flag == "F" ? "ReleaseTimelineItemInDevelopment" : "ReleaseTimelineItemReleased")});

        ReleaseTimelineRepeater.DataSource = tl;
        ReleaseTimelineRepeater.DataBind();
    }
}
