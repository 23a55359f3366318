/*
 * Renders a printable page of requests for the client held in the session. It parses a
 * comma-separated reqnos query value into request numbers and fetches those requests for that
 * client. It also loads the priority and chargeable parameter tables, then binds the rows to a
 * repeater. The protected helpers turn bound values into display text, and the two code lookups
 * read tables that Page_Load fills before DataBind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SolriVex.PracticeManagement.ApplicationService.RequestFault;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;


public partial class PrintRequests : System.Web.UI.Page
{
    /// <summary>
    /// Session client id, which is also what IsClientsRequest compares against.
    /// </summary>
    string _userID = "";
    private ParametersDataSet.ParametersDataTable priorityCodes;
    private ParametersDataSet.ParametersDataTable chargeableCodes;
    /// <summary>
    /// Number of bound rows, used to recognise the last repeater item.
    /// </summary>
    private int _rowCount;

    protected void Page_Load(object sender, EventArgs e)
    {
        _userID = Session["client_id"] as string;
        // Without a client id, only the logged-out message is shown and nothing is queried.
        if (_userID == null || _userID.Length == 0)
        {
            loggedOutDiv.Visible = true;
            return;
        }

        // Get query string record list (or default).
        List <int> requestNos;
            string reqnos = Request.QueryString["reqnos"] ?? "";
            if (reqnos.Length > 0)
        {
            requestNos = new List<int>();
            string[] reqnosAry = reqnos.Split(new char[] { ',' });
            foreach (var s in reqnosAry)
            {
                // Entries that don't parse are skipped, so "37,x,39" yields 37 and 39.
                try
                {
                    requestNos.Add(Int32.Parse(s));
                }
                catch { }
            }
        }
            else
        {
            requestNos = new List<int>() { 37, 38, 39 };
        }

        // Get the request record(s).
        RequestFaultDataSet requestFaultDs;
        RequestFaultManager requestFaultMgr = new RequestFaultManager();
        requestFaultDs = requestFaultMgr.GetRequestNos(requestNos, _userID);

        // Get parameter records.
        ParametersDataSet parametersDs;
        ParametersManager parametersMgr = new ParametersManager();
        parametersDs = parametersMgr.SearchByParType("R4", "ASC", true);
        priorityCodes = parametersDs.Parameters;
        parametersDs = parametersMgr.SearchByParType("R5", "ASC", true);
        chargeableCodes = parametersDs.Parameters;

        // Build grid.
        if (requestFaultDs.RequestFaultSearchByNo.Count > 0)
        {
            requestsRepeater.DataSource = requestFaultDs.RequestFaultSearchByNo;
            _rowCount = requestFaultDs.RequestFaultSearchByNo.Count;
            requestsRepeater.DataBind();
        }

    }

    protected void requestsRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Clearing page-break-after on the last item keeps the printout from ending with a forced
        // break.
        if (e.Item.ItemIndex == _rowCount - 1)
        {
            HtmlGenericControl pageBreakDiv = (HtmlGenericControl)e.Item.FindControl("pageBreakDiv");
            pageBreakDiv.Style["page-break-after"] = "";
        }
    }

    protected string ReplaceNewLines(object obj)
    {
        // Encoding comes first so that the inserted <br> tags are not escaped.
        return HttpUtility.HtmlEncode(obj.ToString()).Replace(Environment.NewLine, "<br>");
    }

    protected string ReplaceCurrency(object obj)
    {
        string val = obj.ToString();
        try
        {
            // Values that don't parse as a number are returned unchanged. Others get the current
            // culture's currency format.
            val = float.Parse(val).ToString("c");
        }
        catch { }
        return val;
    }

    protected string ReplaceDate(object obj)
    {
        string val = obj.ToString();
        if (val.Length > 0)
        {
            try
            {
                val = DateTime.Parse(val).ToShortDateString();
            }
            catch { }
        }
        return val;
    }

    protected string ReplacePriority(object obj)
    {
        string val = obj.ToString();
        if (val.Length > 0)
        {

            string query;
            // Single quotes are doubled so the code forms a valid DataTable.Select string literal.
            // A code with no match is shown as it is.
            query = "par_code = '" + val.Replace("'", "''") + "'";
            DataRow[] rows = priorityCodes.Select(query);
            if (rows.Length > 0)
            {
                val = (string)rows[0]["par_descript"];
            }

        }
        return val;
    }

    protected string ReplaceChargeable(object obj)
    {
        string val = obj.ToString();
        if (val.Length > 0)
        {

            string query;
            query = "par_code = '" + val.Replace("'", "''") + "'";
            DataRow[] rows = chargeableCodes.Select(query);
            if (rows.Length > 0)
            {
                val = (string)rows[0]["par_descript"];
            }

        }
        return val;
    }

    protected string ReplaceStatus(object container)
    {
        return DataBinder.Eval(container, "wt_status").ToString();
    }

    /// <summary>
    /// True only for a non-empty value equal to the session client id.
    /// </summary>
    protected bool IsClientsRequest(object obj)
    {
        bool yes = false;
        string val = obj.ToString();
        if (val.Length > 0 && val.Equals(_userID))
        {
            yes = true;
        }
        return yes;
    }

}
