using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.RequestFault;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Requests and faults as the request workbench (010) and the firm keep them.</summary>
[Collection("database")]
public class RequestFaultTests
{
    private readonly SqlServerFixture _db;

    public RequestFaultTests(SqlServerFixture db) { _db = db; }

    private void AddRequest(int no, string client, int status, string details, string extra = "")
    {
        _db.Execute("INSERT INTO Request_Fault (rf_request_no, rf_client, rf_status, rf_details, rf_date, rf_status_date, rf_act_date)"
            + " VALUES (@n, @c, @s, @d, '2024-05-01', '2024-05-01', '2024-05-01 10:00:00.000')", ("@n", no), ("@c", client), ("@s", status), ("@d", details));
        if (extra != "") _db.Execute("UPDATE Request_Fault SET " + extra + " WHERE rf_request_no = @n", ("@n", no));
    }

    private static RequestFaultDataSet NewRequest(string client, string details)
    {
        var ds = new RequestFaultDataSet();
        var r = ds.RequestFaultSearchByNo.NewRequestFaultSearchByNoRow();
        r.rf_request_no = r.rf_matter = r.rf_status = 0;
        r.rf_cost = r.rf_est_dis = r.rf_dev_estimate = 0m;
        r.rf_date = r.rf_status_date = r.rf_act_date = DateTime.Now;
        r.rf_client = r.rf_act_user = r.rf_taken_by = client;
        r.rf_details = details;
        r.rf_type = "5";
        r.rf_chargeable = "N";
        r.rf_read_flag = "U";
        r.rf_system = r.rf_contact = r.rf_email_address = r.rf_client_read_flag = r.rf_version = r.rf_phone_no = r.rf_priority = r.rf_assigned_to = "";
        r.rf_release_as = r.rf_remarks = r.rf_action = r.rf_user_read_flag = r.rf_documented = r.rf_developer_notes = r.rf_private = "";
        r.rf_include_in_release_notes = r.rf_dev_high_risk = r.rf_dev_status = "N";
        r.Setrf_billed_dateNull();
        r.Setrf_date_ta_approvedNull();
        r.Setrf_est_dateNull();
        r.Setrf_req_byNull();
        ds.RequestFaultSearchByNo.Rows.Add(r);
        return ds;
    }

    [Fact]
    public void ANewRequestTakesTheNextNumberAndIsFoundWithItsLookups()
    {
        _db.Execute("INSERT INTO Client (cm_client_no, cm_name) VALUES ('I34RF1', 'I34 Requester')");
        _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript) VALUES ('R2', '0', 'I34 New'), ('R1', '5', 'I34 Fault')");
        var manager = new RequestFaultManager();

        var first = manager.AddRequestFault(NewRequest("I34RF1", "Totals wrong"), "I34RF1");
        var second = manager.AddRequestFault(NewRequest("I34RF1", "Cannot print"), "I34RF1");

        Assert.Equal(first + 1, second);
        var request = manager.GetRequestNo(second, true, "I34RF1").RequestFaultSearchByNo.Single();
        Assert.Equal(new[] { "Cannot print", "I34 Requester", "I34 New", "I34 Fault" }, new[] { request.rf_details, request.wt_client_name, request.wt_status, request.wt_reqtype });
        Assert.Equal(0, manager.AddRequestFault(new RequestFaultDataSet(), "I34RF1"));
    }

    [Fact]
    public void AClientsUsersFindTheirEntitysRequestsButNotOthersPrivateOnes()
    {
        _db.Execute("INSERT INTO Resources (re_res_no, re_client_no) VALUES ('I34RU1', 'I34RE'), ('I34RU2', 'I34RE'), ('I34RU3', 'I34RX')");
        AddRequest(34301, "I34RU1", 0, "Invoice totals wrong");
        AddRequest(34302, "I34RU2", 0, "Cannot print", "rf_client_read_flag = 'U'");
        AddRequest(34303, "I34RU2", 80, "Report slow", "rf_private = 'Y', rf_assigned_to = 'I34DEV', rf_user_read_flag = 'U', rf_documented = 'I34'");
        AddRequest(34304, "I34RU3", 0, "Other client's");
        var manager = new RequestFaultManager();
        Func<string, string, bool, string, IEnumerable<object>> byClient = (action, user, ownOnly, words) =>
            manager.SearchRequestsByClient(action, user, words, 0, "", -1, DateTime.Today, "", ownOnly).RequestFaultSearchByClient.Rows.Cast<DataRow>().Select(r => r["Req No"]);

        Assert.Equal(new object[] { 34301 }, byClient("ALL", "I34RU1", true, ""));
        Assert.Equal(new object[] { 34302, 34301 }, byClient("ALL", "I34RU1", false, ""));
        Assert.Equal(new object[] { 34302 }, byClient("OUTSTANDING REQUESTS", "I34RU2", true, ""));
        Assert.Equal(new object[] { 34303 }, byClient("WORDS", "I34RU2", false, "slow"));
        Assert.Equal(new object[] { 34302 }, byClient("UNREAD", "I34RU2", true, ""));
        manager.GetRequestNo(34302, true, "I34RU2");
        Assert.Empty(byClient("UNREAD", "I34RU2", true, ""));
        Assert.Equal("I34RE", manager.GetDefaultRequestContactEntityId("I34RU1"));

        Assert.Equal(new object[] { 34303 }, manager.SearchRequestByUser("I34DEV", true, false).RequestFaultSearchBySolrivex.Rows.Cast<DataRow>().Select(r => r["rf_request_no"]));
        Assert.Empty(manager.SearchRequestByUser("I34DEV", false, true).RequestFaultSearchBySolrivex.Rows);
        Assert.Single(manager.SearchRequestByDocumented("I34").RequestFaultSearchBySolrivex.Rows);
        Assert.Equal(2, manager.SearchRequestsForSolriVexUser("ALL", "I34RU2", "", 0, "", -1, DateTime.Today, "", "", "", "", 0).RequestFaultSearchBySolrivex.Rows.Count);
        Assert.Equal(2, manager.GetRequestsForPrinting("34301, 34303").FormData.Rows.Count);

        var request = manager.GetRequestNo(34301, false, "I34RU1");
        request.RequestFaultSearchByNo[0].rf_status = 80;
        manager.UpdateRequestFaultByRequestNo(request, "I34U");
        Assert.Equal(new object[] { 34302 }, byClient("OUTSTANDING REQUESTS", "I34RU1", false, ""));
        Assert.Throws<ServiceException>(() => manager.UpdateRequestFaultByRequestNo(request, "I34U"));
        Assert.Throws<ServiceException>(() => manager.GetRequestNo(34999, false, "I34RU1"));
        Assert.Empty(manager.GetRequestNo(34999, false, "I34RU1", false).RequestFaultSearchByNo);
    }

    [Fact]
    public void ARequestsWorkIsPostedToItsMatterAndBilledThere()
    {
        _db.Execute("INSERT INTO Client (cm_client_no) VALUES ('I34RB'); INSERT INTO Matter (cma_matter, cma_client) VALUES (34310, 'I34RB')");
        AddRequest(34311, "I34RB", 0, "Fix totals", "rf_matter = 34310");
        AddRequest(34312, "I34RB", 0, "No matter yet");
        var manager = new RequestFaultManager();

        manager.SaveRequestCosts("I34U", 34311, "TIME", "SEARCH", 1.5m, 1m, 330m, 25m, 200m, DateTime.Today, 330m, "I34J1", "T");
        var costs = manager.GetCosts(34310, 34311).Costs;
        Assert.Equal(new object[] { "T", "D" }, costs.Rows.Cast<DataRow>().Select(r => r["mc_tr_type"]));
        Assert.Equal(355m, manager.GetRequestNo(34311, false, "I34U").RequestFaultSearchByNo[0].rf_cost);
        Assert.Throws<ServiceException>(() => manager.SaveRequestCosts("I34U", 34312, "TIME", "", 1m, 0m, 10m, 0m, 10m, DateTime.Today, 10m, "I34J1", "T"));

        var message = manager.BillRequest(34310, "I34RB", "N", "Fixed the totals", "Time and materials", 450m, 34311, DateTime.Today, 5, "I34U", "I34J2", "I34DEV", out var billNo);
        Assert.Equal("Request 34311 billed to matter 34310 on bill " + billNo + ".", message);
        Assert.All(manager.GetCosts(34310, 34311).Costs.Rows.Cast<DataRow>(), r => Assert.Equal(billNo, r["mc_binv"]));
        Assert.Equal(450m, manager.GetRequestNo(34311, false, "I34U").RequestFaultSearchByNo[0].rf_cost);

        Assert.Contains("not chargeable", manager.BillRequest(34310, "I34RB", "N", "", "No charge", 0m, 34312, DateTime.Today, 5, "I34U", "", "", out billNo));
        Assert.Equal("", billNo);
        Assert.Throws<ServiceException>(() => manager.BillRequest(34999, "I34RB", "N", "", "T", 1m, 34312, DateTime.Today, 5, "I34U", "", "", out billNo));
    }
}
