using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Files;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Labels;
using SolriVex.PracticeManagement.ApplicationService.RecordsManagement;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Records management (022): deeds and packets, subject files and their parts, the tech library, file lookup and
/// label dimensions through their managers against the SQL stand-in. Client codes I32, numbers 32000-32999.</summary>
[Collection("database")]
public class RecordsManagementTests
{
    private readonly SqlServerFixture _db;

    public RecordsManagementTests(SqlServerFixture db)
    {
        _db = db;
    }

    private static string Refusal(Action call) => Assert.Throws<ServiceException>(call).InnerException?.Message;

    private static void AddDeed(RecordsManagementManager manager, string client, string packet)
    {
        var ds = manager.GetNewDeedRecord();
        ds.Deeds[0].dr_client = client;
        ds.Deeds[0].dr_packet_no = packet;
        ds.Deeds[0].dr_details = "Will " + packet;
        ds.Deeds[0].dr_act_user = "I32";
        manager.UpdateDeeds(ds.Deeds);
    }

    [Fact]
    public void Deeds_are_numbered_in_packets_released_returned_and_found()
    {
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_init_name) VALUES ('I32DA', 'Ann Deeds'), ('I32DB', 'Bob Deeds')");
        _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Flag) VALUES ('CA', 'LDNO', 'Y')");
        var manager = new RecordsManagementManager();
        var bundle = manager.GetNextPacketNo().Substring(0, 6);
        foreach (var packet in new[] { "-001-009", "-001-010", "-002" })
        {
            AddDeed(manager, "I32DA", bundle + packet);
        }

        // The client's highest packet goes on, compared part by part as numbers.
        Assert.Equal(bundle + "-003", manager.GetNextPacketNo("I32DA"));
        Assert.Equal(bundle + "-001-011", manager.GetNextPacketNo("I32DA", bundle + "-001-010"));
        Assert.EndsWith("-001-001", manager.GetNextPacketNo("I32DB"));
        Assert.True(manager.BundleIsUsedForOtherClients(bundle, "I32DB"));
        Assert.False(manager.BundleIsUsedForOtherClients(bundle, "I32DA"));

        Assert.Equal(3, manager.SearchDeedsByWIT("will", "I32DA", "", 10).Deeds.Count);
        var deeds = manager.SearchDeedsByPacketNo(bundle + "-001", "", 10).Deeds.Rows.Cast<System.Data.DataRow>().Select(r => (int)r["dr_RSN"]).ToList();
        Assert.Equal(2, deeds.Count);
        Assert.Equal(bundle + "-001-010", manager.ResolveDeedRSN(deeds[1]));
        Assert.Equal(deeds[0], manager.ResolvePacketNo(bundle + "-001-009"));
        manager.ReleaseDeeds(deeds, DateTime.Today, "T", "Probate", "I32DB", "Bob Deeds", "DEEDS", "I32");
        manager.ReturnDeeds(deeds.Take(1).ToList(), DateTime.Today.AddDays(1), "I32");
        var outstanding = manager.SearchDeedsByOutstanding(0).Deeds.Rows.Cast<System.Data.DataRow>().Select(r => (int)r["dr_RSN"]);
        Assert.Contains(deeds[1], outstanding);
        Assert.DoesNotContain(deeds[0], outstanding);
        Assert.Equal("Probate", manager.GetDeedsRecord(deeds[1]).Deeds[0].dr_reason);

        // An unknown deed in the list refuses the whole release.
        var third = manager.ResolvePacketNo(bundle + "-002");
        Assert.Equal("There is no row at position 0.", Refusal(() => manager.ReleaseDeeds(new List<int> { third, 32999 }, DateTime.Today, "T", "", "", "", "", "I32")));
        Assert.True(manager.GetDeedsRecord(third).Deeds[0].Isdr_date_relNull());
        _db.Execute("UPDATE Parameters SET Par_Flag = 'N' WHERE Par_Type = 'CA' AND Par_Code = 'LDNO'");
        Assert.Equal("Packet number must be manually assigned.", Assert.Throws<ServiceException>(() => manager.GetNextPacketNo("I32DA")).Message);
    }

    [Fact]
    public void Deed_parties_are_kept_with_the_deed_and_go_with_it()
    {
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_init_name) VALUES ('I32PA', 'Party Owner'), ('I32PW', 'Party Witness')");
        var manager = new RecordsManagementManager();
        AddDeed(manager, "I32PA", "I32-PARTY");
        var deed = manager.GetDeedsRecord(manager.ResolvePacketNo("I32-PARTY")).Deeds[0];
        var parties = new PartyDataSet();
        var party = parties.VMatterParty1.NewVMatterParty1Row();
        party.cmp_ID = 0;
        party.cmp_matter = deed.dr_RSN;
        party.cmp_person = "I32PW";
        party.cmp_type = "Witness";
        party.cmp_remarks = "";
        party.cmp_act_usr = "I32";
        parties.VMatterParty1.AddVMatterParty1Row(party);

        Assert.True(manager.UpdateDeedParties(parties) > 0);
        Assert.Equal(new[] { deed.dr_RSN }, manager.SearchDeedsByEntityId("I32PW", 10).Deeds.Rows.Cast<System.Data.DataRow>().Select(r => (int)r["dr_RSN"]));
        Assert.Contains("changed or deleted", Refusal(() => manager.DeleteDeed(GeneralManager.GetDeleteDataSet(deed.dr_RSN, deed.dr_act_date.AddMinutes(-1), "I32"))));
        manager.DeleteDeed(GeneralManager.GetDeleteDataSet(deed.dr_RSN, deed.dr_act_date, "I32"));
        Assert.Empty(manager.SearchDeedsByEntityId("I32PW", 10).Deeds);
    }

    [Fact]
    public void Subject_files_and_their_parts_are_numbered_found_by_security_and_given_a_location()
    {
        var manager = new RecordsManagementManager();
        var numbers = new List<int>();
        foreach (var desc in new[] { "I32 lease of shop", "I32 shop fitout" })
        {
            var file = manager.GetNewFilesRecord();
            file.Files[0].f_desc7 = desc;
            file.Files[0].f_act_user = "I32";
            numbers.Add(file.Files[0].f_File_No);
            manager.UpdateFiles(file);
        }

        Assert.Equal(numbers, manager.SearchSubjectFilesByWIT("shop I32", "A", 10).Files.Select(f => f.f_File_No));
        Assert.Empty(manager.SearchSubjectFilesByFileNos(string.Join(",", numbers), "B", 10).Files);
        Assert.Equal("Subject file record not found", Assert.Throws<ServiceException>(() => manager.GetFilesRecord(-1)).Message);
        Assert.Equal("I32 lease of shop", new FileManager().GetFile(numbers[0]).Files.Single().f_desc7);
        Assert.Empty(new FileManager().GetFile(-1).Files);

        foreach (var barCode in new[] { 32001L, 32002L })
        {
            var part = manager.GetNewFilePartsRecord();
            part.File_Parts[0].fip_File_No = numbers[0];
            part.File_Parts[0].fip_bc = barCode;
            manager.UpdateFileParts(part);
        }

        var parts = manager.SearchFilePartsByFileNo("S", numbers[0], 0).VFile_Parts1.Rows.Cast<System.Data.DataRow>().ToList();
        Assert.Equal(new[] { 1, 2 }, parts.Select(p => (int)p["fip_part_No"]));
        var ids = parts.Select(p => (int)p["fip_ID"]).ToList();
        manager.UpdateFilePartsStatus(ids, "I32", "ON", DateTime.Today, "SHELF", "", "I32");
        // A missing part refuses the whole list, so the status set before stays.
        Assert.Equal("File parts record not found",
            Assert.Throws<ServiceException>(() => manager.UpdateFilePartsStatus(new List<int> { ids[0], -1 }, "I32", "OFF", DateTime.Today, "", "", "I32")).Message);
        var second = manager.SearchFilePartsByBarCode(32002L, 10).VFile_Parts1.Rows[0];
        Assert.Equal("ON SHELF", second["fipc_on_loc"] + " " + second["fip_store_ind"]);
        Assert.Equal("ON", manager.SearchFilePartsByFileNo("S", numbers[0], 0).VFile_Parts1.Rows[0]["fipc_on_loc"]);

        var orphan = manager.GetNewFilePartsRecord();
        orphan.File_Parts[0].fip_File_No = -1;
        Assert.Contains("There is no file", Refusal(() => manager.UpdateFileParts(orphan)));
        var file2 = manager.GetFilesRecord(numbers[1]).Files[0];
        manager.DeleteFiles(GeneralManager.GetDeleteDataSet(file2.f_File_No, file2.f_act_date, "I32"));
        Assert.Empty(manager.SearchSubjectFilesByFileNo(numbers[1], "A", 10).Files);
    }

    [Fact]
    public void Tech_library_items_are_numbered_searched_given_a_status_and_printed()
    {
        var manager = new RecordsManagementManager();
        var items = new List<int>();
        foreach (var title in new[] { "I32 contract law", "I32 property law" })
        {
            var ds = manager.GetNewTechLibraryRecord();
            var item = ds.Tech_Library[0];
            item.tl_desc7 = title;
            item.tl_author7 = "I32 Smith";
            item.tl_date_op = new DateTime(2020, 1, 1);
            item.tl_act_user = "I32";
            items.Add(item.Item_No);
            manager.UpdateTechLibrary(ds);
        }

        Assert.Equal(items, manager.SearchTechLibraryByWordInText("author", "i32 smith", 10).Tech_Library.Select(t => t.Item_No));
        Assert.Equal(new[] { items[1] }, manager.SearchTechLibraryByTitle("I32 property", 10, new DateTime(2019, 1, 1), null).Tech_Library.Select(t => t.Item_No));
        Assert.Empty(manager.SearchTechLibraryByTitle("I32 property", 10, new DateTime(2021, 1, 1), null).Tech_Library);
        manager.UpdateTechLibraryStatus(items, "I32", "L", DateTime.Today);
        Assert.Equal("Tech library record not found",
            Assert.Throws<ServiceException>(() => manager.UpdateTechLibraryStatus(new List<int> { items[0], -1 }, "I32", "R", DateTime.Today)).Message);
        Assert.Equal(new[] { "L", "L" }, manager.GetPrintData(string.Join(",", items)).FormData.Rows.Cast<System.Data.DataRow>().Select(r => r["tl_status"]));

        var first = manager.GetTechLibraryRecord(items[0]).Tech_Library[0];
        Assert.Contains("changed or deleted", Refusal(() => manager.DeleteTechLibrary(GeneralManager.GetDeleteDataSet(first.Item_No, first.tl_act_date.AddMinutes(-1), "I32"))));
        manager.DeleteTechLibrary(GeneralManager.GetDeleteDataSet(first.Item_No, first.tl_act_date, "I32"));
        Assert.Empty(manager.SearchTechLibraryByItemNo(items[0], 10).Tech_Library);
    }

    [Fact]
    public void Label_dimensions_keep_their_defaults_until_saved_and_refuse_a_missing_font()
    {
        var manager = new LabelManager();
        _db.Execute("DELETE FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'LABELS'");
        Assert.Equal(66, manager.GetLabelDimensions().HorizontalPitch);

        var dimensions = new LabelDimensions { TopMargin = 20, VerticalPitch = 40, HorizontalPitch = 70, LabelFont = "Courier", LabelFontSize = 11 };
        manager.UpdateLabelDimensions(dimensions);
        var read = manager.GetLabelDimensions();
        Assert.Equal("20 40 70 Courier 11", $"{read.TopMargin} {read.VerticalPitch} {read.HorizontalPitch} {read.LabelFont} {read.LabelFontSize}");

        dimensions.LabelFont = null;
        Assert.Throws<ServiceException>(() => manager.UpdateLabelDimensions(dimensions));
        Assert.Equal("Courier", manager.GetLabelDimensions().LabelFont);
    }
}
