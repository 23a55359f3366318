using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.FileReferrals;
using SolriVex.PracticeManagement.ApplicationService.FileRequests;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Movements;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Physical files (022): requests, missing files, referrals and movements through their managers against the
/// SQL stand-in. Client codes I32, matter, folio and deed numbers 32000-32999.</summary>
[Collection("database")]
public class FileRequestsTests
{
    private readonly SqlServerFixture _db;

    public FileRequestsTests(SqlServerFixture db)
    {
        _db = db;
    }

    private static string Refusal(Action call) => Assert.Throws<ServiceException>(call).InnerException?.Message;

    private void Matter(int no, string secLevel = "") =>
        _db.Execute("INSERT OR IGNORE INTO Matter (cma_matter, cma_desc, cma_sec_level) VALUES (@n, 'Matter ' || @n, @s)", ("@n", no), ("@s", secLevel));

    private static FileRequestsDataSet.File_RequestsDataTable Requests(FileRequestsManager manager, int matter, params string[] resources)
    {
        var template = manager.GetNewFileRequestDataTable("I32", "BNE");
        var table = new FileRequestsDataSet.File_RequestsDataTable();
        foreach (var resource in resources)
        {
            var row = table.NewFile_RequestsRow();
            row.ItemArray = template[0].ItemArray;
            row.fr_file_ind = "M";
            row.fr_file_no = matter;
            row.fr_required_by_resource_id = resource;
            table.AddFile_RequestsRow(row);
        }

        return table;
    }

    [Fact]
    public void File_requests_are_made_found_by_security_changed_and_deleted()
    {
        Matter(32401);
        Matter(32402, "Z");
        var manager = new FileRequestsManager();
        manager.UpdateMultipleFileRequests(Requests(manager, 32401, "I32A", "I32B"));
        manager.UpdateMultipleFileRequests(Requests(manager, 32402, "I32A"));

        var mine = manager.SearchFileRequests("I32", "Q", null, null, "M", 32401, "I32", "A", 0);
        Assert.Equal(new[] { 32401, 32401 }, mine.Rows.Cast<DataRow>().Select(r => (int)r["fr_file_no"]));
        Assert.Single(manager.SearchFileRequests("I32", "", null, null, "M", 32402, "I32", "AZ", 0));
        Assert.Equal(2, manager.GetOutstandingRequests("M", 32401, 0).Rows.Count);

        var id = (int)mine.Rows[0]["fr_id"];
        var request = manager.GetFileRequest(id, "I32", "A");
        request[0].fr_status = "X";
        manager.UpdateFileRequest(request);
        Assert.Single(manager.GetOutstandingRequests("M", 32401, 0).Rows);
        request[0].fr_act_date = request[0].fr_act_date.AddMinutes(-1);
        Assert.Contains("changed or deleted", Refusal(() => manager.UpdateFileRequest(request)));
        Assert.Contains("no item M 32999", Refusal(() => manager.UpdateMultipleFileRequests(Requests(manager, 32999, "I32A"))));

        var toDelete = manager.GetFileRequest(id, "I32", "A");
        toDelete[0].Delete();
        manager.UpdateFileRequest(toDelete);
        Assert.Empty(manager.GetFileRequest(id, "I32", "A"));
    }

    [Fact]
    public void Filled_in_new_request_and_missing_file_templates_are_saved_as_new()
    {
        Matter(32451);
        var manager = new FileRequestsManager();
        var request = manager.GetNewFileRequestDataTable("I32", "BNE");
        request[0].fr_file_ind = "M";
        request[0].fr_file_no = 32451;
        manager.UpdateMultipleFileRequests(request);
        Assert.Single(manager.GetOutstandingRequests("M", 32451, 0).Rows);

        var missing = manager.GetNewMissingFilesDataTable("I32");
        missing[0].mf_file_ind = "M";
        missing[0].mf_file_no = 32451;
        manager.UpdateMissingFiles(missing);
        Assert.Single(manager.SearchMissingFiles("M", 32451, "M", 10).Rows);
    }

    [Fact]
    public void Missing_files_are_reported_found_and_changed_one_at_a_time()
    {
        Matter(32411);
        Matter(32412);
        var manager = new FileRequestsManager();
        foreach (var matter in new[] { 32411, 32412 })
        {
            var table = new MissingFilesDataSet.Missing_FilesDataTable();
            var row = table.NewMissing_FilesRow();
            row.ItemArray = manager.GetNewMissingFilesDataTable("I32")[0].ItemArray;
            row.mf_file_ind = "M";
            row.mf_file_no = matter;
            row.mf_remarks = "I32 not on the shelf";
            table.AddMissing_FilesRow(row);
            manager.UpdateMissingFiles(table);
        }

        var found = manager.SearchMissingFiles("M", 32411, "M", 10);
        Assert.Equal("Matter 32411", Assert.Single(found.Rows.Cast<DataRow>())["item_desc"]);
        var missing = manager.GetMissingFile(Convert.ToInt32(found.Rows[0]["mf_id"]));
        missing[0].mf_status = "F";
        manager.UpdateMissingFiles(missing);
        Assert.Empty(manager.SearchMissingFiles("M", 32411, "M", 10));
        Assert.StartsWith("UpdateMissingFiles, unexpected number of rows",
            Assert.Throws<ServiceException>(() => manager.UpdateMissingFiles(new MissingFilesDataSet.Missing_FilesDataTable())).Message);
        missing[0].mf_act_date = missing[0].mf_act_date.AddMinutes(-1);
        Assert.Contains("changed or deleted", Refusal(() => manager.UpdateMissingFiles(missing)));

        var other = manager.SearchMissingFiles("M", 32412, "", 10).Rows[0];
        manager.DeleteMissingFile(GeneralManager.GetDeleteDataSet(Convert.ToInt32(other["mf_id"]), (DateTime)other["mf_act_date"], "I32"));
        Assert.Empty(manager.SearchMissingFiles("M", 32412, "", 10));
    }

    [Fact]
    public void Referrals_show_in_each_resources_tree_and_change_in_bulk()
    {
        _db.Execute("INSERT OR IGNORE INTO Matter_Folios (Folio_No, mfo_sec_level) VALUES (32421, ''), (32422, 'Z')");
        var manager = new FileReferralsManager();
        var table = new FileReferralsDataSet.File_ReferralsDataTable();
        foreach (var folio in new[] { 32421, 32422 })
        {
            // As the search provider job refers a folio: the id is left to the table.
            var row = table.NewFile_ReferralsRow();
            row.ref_ins_date = row.ref_act_date = row.ref_last_referred_date = DateTime.Now.AddDays(-1);
            row.ref_ins_user = row.ref_last_referred_by = row.ref_act_user = "I32";
            row.ref_file_ind = "F";
            row.ref_file_no = folio.ToString();
            row.wt_referred_to = "I32A,I32B";
            row.ref_reason = "I32REV";
            row.ref_priority = 1;
            row.Setref_letter_of_instructionNull();
            row.ref_remarks = "remarks " + folio;
            row.ref_issue_type = "";
            table.AddFile_ReferralsRow(row);
        }

        var ids = manager.UpdateFileReferral(table, "I32");

        Assert.Equal(new[] { ids[0] }, manager.GetTreeListByReferredTo("I32A", true, 0, "I32A", "A").Select(r => (int)r["ref_id"]));
        Assert.Equal(4, manager.GetTreeList(0, "I32", "AZ", "", false, "I32REV").Rows.Count);
        manager.SetReferralUnread(ids[0], new[] { "I32A" }, false, "I32A");
        Assert.Empty(manager.GetTreeListByReferredTo("I32A", true, 0, "I32A", "A"));
        Assert.False(manager.ValidateFileReferral("F", "32421", "I32", out _, out _, out var existing, out _, out _));
        Assert.Equal(ids[0], existing);

        var folios = new List<int> { 32421, 32422 };
        var common = manager.GetCommonForBulkChange(folios, new List<int>(), "I32");
        Assert.Equal("", common[0].ref_remarks);
        common[0].ref_priority = 5;
        common[0].wt_referred_to = "I32C";
        manager.UpdateInBulk(folios, new List<int>(), common, "I32");
        var changed = manager.GetByFile("F", "32422").Single();
        Assert.Equal("5 I32C remarks 32422", $"{changed.ref_priority} {changed.wt_referred_to} {changed.ref_remarks}");
        Assert.Equal(2, manager.GetTreeListByReferredTo("I32C", true, 0, "I32C", "AZ").Rows.Count);

        Assert.Equal("No Referrals found", Assert.Throws<ServiceException>(() => manager.GetCommonForBulkChange(new List<int> { 32999 }, new List<int>(), "I32")).Message);
        changed.ref_act_date = changed.ref_act_date.AddMinutes(-1);
        changed.ref_remarks = "stale";
        Assert.Contains("changed or deleted", Refusal(() => manager.UpdateFileReferral((FileReferralsDataSet.File_ReferralsDataTable)changed.Table, "I32")));
        var first = manager.GetById(ids[0]).Single();
        manager.DeleteFileReferral(GeneralManager.GetDeleteDataSet(first.ref_id, first.ref_act_date, "I32"));
        Assert.Empty(manager.GetById(ids[0]));
    }

    [Fact]
    public void Files_move_out_and_back_issuing_and_completing_their_requests()
    {
        Matter(32431);
        Matter(32432);
        _db.Execute("INSERT INTO File_Parts (fip_File_Ind, fip_File_No, fip_part_No) VALUES ('M', 32432, 1), ('M', 32432, 2)");
        var requests = new FileRequestsManager();
        requests.UpdateMultipleFileRequests(Requests(requests, 32431, "I32A", "I32B"));
        var manager = new MovementsManager();

        var receipt = manager.CheckOutFiles("M", new List<int> { 32431, 32432 }, "Ann", "court", DateTime.Today, "I32A", "", "", "T", "BNE", "I32", true);
        Assert.Equal(new[] { "32431 Ann", "32432 Ann" }, receipt.FormData.Rows.Cast<DataRow>().Select(r => r["mv_item_no"] + " " + r["mv_to"]));
        var statuses = requests.SearchFileRequests("I32", "", null, null, "M", 32431, "I32", "", 0).Rows.Cast<DataRow>();
        Assert.Equal(new[] { "I32A I", "I32B Q" }, statuses.Select(r => r["fr_required_by_resource_id"] + " " + r["fr_status"]).OrderBy(s => s));

        manager.ReturnFiles("M", new List<int> { 32431 }, DateTime.Today, out var next, "I32", false);
        Assert.Single(next);
        Assert.Equal("*** Checked In ***", manager.SearchByFile("M", 32431, 0).VMovements.Rows[0]["mv_to"]);
        Assert.Equal(2, manager.CheckOutAllFileParts("M", 32432, "Bob", "", DateTime.Today, "I32B", "", "", "", "", "I32", true).FormData.Rows.Count);
        manager.CheckInAllFileParts("M", 32432, DateTime.Today, "I32", false, out var waiting);
        Assert.Empty(waiting);
        Assert.Equal(2, manager.SearchByFile("M", 32432, 2).VMovements.Rows.Count);

        Assert.Equal("Cannot check out multiple subject files at once",
            Assert.Throws<ServiceException>(() => manager.CheckOutFiles("S", new List<int> { 1 }, "", "", DateTime.Today, "", "", "", "", "", "I32", false)).Message);
        Assert.Contains("no item M 32999", Refusal(() => manager.CheckOutFiles("M", new List<int> { 32999 }, "x", "", DateTime.Today, "I32A", "", "", "", "", "I32", false)));

        // A movement changed from its search row, then refused with the action date it was read with.
        var found = manager.SearchByFile("M", 32431, 0).VMovements;
        var movements = new MovementsDataSet.MovementsDataTable();
        var movement = movements.NewMovementsRow();
        foreach (DataColumn column in movements.Columns)
        {
            movement[column] = found.Rows[0][column.ColumnName];
        }

        movement.mv_remarks = "edited";
        movements.AddMovementsRow(movement);
        manager.UpdateMovement(movements, "I32");
        Assert.Equal("edited", manager.SearchByFile("M", 32431, 0).VMovements.Rows[0]["mv_remarks"]);
        movement.mv_act_date = "2000-01-01 00:00:00.000";
        Assert.Contains("changed or deleted", Assert.ThrowsAny<System.Exception>(() => manager.UpdateMovement(movements, "I32")).Message);
    }

    [Fact]
    public void Release_details_of_a_deed_change_with_its_movement_against_both_action_dates()
    {
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_init_name) VALUES ('I32RL', 'Releasee')");
        _db.Execute("INSERT INTO Deeds (dr_RSN, dr_client, dr_details, dr_act_date) VALUES (32441, 'I32RL', 'Title deed', '2024-01-01 10:00:00.000')");
        var manager = new MovementsManager();
        var issued = manager.CreateMovementRecord("D", 32441, 0, StatementMovementType.Issue, "Bank", "", DateTime.Today, "", "I32RL", "RELEASEE", "T", "", out _, "I32");

        var details = manager.GetCurrentReleaseDetails(32441).Rows[0];
        Assert.Equal("Bank " + issued, details["dr_rel_to"] + " " + details["mv_ID"]);
        var deedDate = (DateTime)details["dr_act_date"];
        var movementDate = DateTime.Parse((string)details["mv_act_date"]);
        Assert.Equal(issued, manager.UpdateCurrentReleaseDetails(32441, "I32", deedDate, movementDate, "Other bank", "moved", DateTime.Today, "", "I32RL", "RELEASEE", "T", ""));
        Assert.Equal("Other bank", manager.GetCurrentReleaseDetails(32441).Rows[0]["mv_to"]);
        Assert.Contains("changed or deleted",
            Assert.ThrowsAny<System.Exception>(() => manager.UpdateCurrentReleaseDetails(32441, "I32", deedDate.AddMinutes(-1), movementDate, "x", "", DateTime.Today, "", "", "", "", "")).Message);
    }

    [Fact]
    public void A_files_referral_audit_trail_shows_each_save_and_delete_newest_first()
    {
        var manager = new FileReferralsManager();
        var table = new FileReferralsDataSet.File_ReferralsDataTable();
        var row = table.NewFile_ReferralsRow();
        row.ref_ins_date = row.ref_act_date = row.ref_last_referred_date = DateTime.Now;
        row.ref_ins_user = row.ref_last_referred_by = row.ref_act_user = "G4U";
        row.ref_file_ind = "M";
        row.ref_file_no = "44500";
        row.wt_referred_to = "G4A";
        row.ref_priority = 1;
        row.ref_reason = row.ref_remarks = row.ref_issue_type = row.ref_letter_of_instruction = "";
        table.AddFile_ReferralsRow(row);
        var id = manager.UpdateFileReferral(table, "G4U")[0];
        var saved = manager.GetById(id).Single();
        manager.DeleteFileReferral(GeneralManager.GetDeleteDataSet(saved.ref_id, saved.ref_act_date, "G4V"));

        var trail = manager.GetAuditTrail("M", "44500", "G4U").AuditTrail.Rows.Cast<DataRow>();
        Assert.Equal(new[] { "Delete G4V G4A", "Add G4U " }, trail.Select(r => $"{r["at_action"]} {r["at_user"]} {r["at_old_value"]}"));
        Assert.Empty(manager.GetAuditTrail("M", "44501", "G4U").AuditTrail.Rows);
    }
}
