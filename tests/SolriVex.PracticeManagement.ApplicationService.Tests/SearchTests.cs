using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CitecServer;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Search;
using SolriVex.PracticeManagement.ApplicationService.SearchProvider;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Outside searches (CITEC through its stand-in, packages, results, saved settings) and the search
/// providers' mappings, variables, disbursements and results.</summary>
[Collection("database")]
public class SearchTests
{
    private readonly SqlServerFixture _db;

    public SearchTests(SqlServerFixture db) { _db = db; }

    private static string Package(string package, string method) =>
        "<solrivex_search_methods_dump version='1.0' package='" + package + "'><methods>"
        + "<method><zsm_name>" + method + "</zsm_name><zsm_description>Extract</zsm_description><zsm_code>" + package + "</zsm_code><zsm_visible>Y</zsm_visible><zsm_dependant_inputs/><dependant_methods/></method>"
        + "<method><zsm_name>" + method + "Browse</zsm_name><zsm_description>Browse</zsm_description><zsm_code>" + package + "</zsm_code><zsm_visible>Y</zsm_visible><zsm_dependant_inputs>acn</zsm_dependant_inputs>"
        + "<dependant_methods><method_name>" + method + "</method_name></dependant_methods></method></methods><parameters>"
        + "<parameter><zsp_name>acn</zsp_name><zsp_label>ACN</zsp_label><zsp_description/><zsp_type>string</zsp_type><zsp_length>9</zsp_length><zsp_mandatory>Y</zsp_mandatory>"
        + "<zsp_display_control_type>TextBox</zsp_display_control_type><zsp_display_order>1</zsp_display_order><zsp_selection_list/><zsp_direction>Request</zsp_direction><parent_method>" + method + "</parent_method></parameter>"
        + "<parameter><zsp_name>enquiryDescription</zsp_name><zsp_label>Enquiry</zsp_label><zsp_description/><zsp_type>string</zsp_type><zsp_length>200</zsp_length><zsp_mandatory>N</zsp_mandatory>"
        + "<zsp_display_control_type>Label</zsp_display_control_type><zsp_display_order>2</zsp_display_order><zsp_selection_list/><zsp_direction>Response</zsp_direction><parent_method>" + method + "</parent_method></parameter>"
        + "</parameters></solrivex_search_methods_dump>";

    private static List<KeyValuePair<string, string>> Pairs(params string[] keysAndValues) =>
        Enumerable.Range(0, keysAndValues.Length / 2).Select(i => new KeyValuePair<string, string>(keysAndValues[2 * i], keysAndValues[2 * i + 1])).ToList();

    [Fact]
    public void ACitecSearchIsSavedWithItsRenderedResultAndItsCostWithMarginAndGst()
    {
        using (var citec = new StandInServer(0, "I34firm", "I34secret", 20m))
        {
            _db.Execute("INSERT INTO Client (cm_client_no, cm_name) VALUES ('I34SE', 'I34 Searcher'); INSERT INTO Matter (cma_matter, cma_client) VALUES (34200, 'I34SE')");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Num3, Par_Date) VALUES ('00', 'GST', 10, '2000-07-01')");
            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, par_details_1, par_details_2, Par_parent, Par_Num1) VALUES ('00', 'CITEC', 'I34firm', 'I34secret', @url, 10)",
                ("@url", citec.Url + "/phoenix/ws"));
            var manager = new SearchManager();
            manager.LoadSearchPackage("CITEC", "I34U", Package("CITEC", "I34CompanyExtract"));
            var standard = Pairs("matter", "34200", "confirm", "", "yours", "I34-REF", "journal", "CJ34", "gst type", "SRCH", "no gst type", "SRCHX", "period", "5", "ybd", "2024-07-01");

            var answer = manager.CITEC("I34CompanyExtract", Pairs("acn", "004085616"), standard, "I34U");

            Assert.Equal("Complete", answer["serviceStatus"]);
            Assert.Equal("<enquiryDescription>I34CompanyExtract: acn 004085616</enquiryDescription>", answer["responseHeader"]);
            Assert.StartsWith("%PDF-1.4", Encoding.ASCII.GetString(Convert.FromBase64String(answer["attachment"])));
            var result = manager.SearchResult("I34CompanyExtract", "", answer["confirmReference"], 0, "", 34200, "", null, null, 0).Search_Results.Single();
            Assert.Equal("I34-REF", result.sr_client_reference);
            Assert.Contains("acn|004085616", result.sr_input_parameters);
            // The fee of 20 with the margin of 10% is 22.00, GST 10% of that 2.20, posted as a disbursement of the matter.
            Assert.Equal(new object[] { 22m, 2.2m, "SRCH", "CJ34" }, CostOf(answer["confirmReference"]));

            // Sent again with its confirm reference the search is free and updates its result.
            standard[1] = new KeyValuePair<string, string>("confirm", answer["confirmReference"]);
            Assert.Equal("Complete", manager.CITEC("I34CompanyExtract", Pairs("acn", "004085616"), standard, "I34U2")["serviceStatus"]);
            Assert.Equal("I34U2", manager.SearchResult("", "", answer["confirmReference"], 0, "", 0, "", null, null, 0).Search_Results.Single().sr_act_user);
            manager.UpdateFolioNo(answer["confirmReference"], 34201, "I34U");
            Assert.Single(manager.SearchResult("", "", "", 34201, "", 0, "", null, null, 0).Search_Results);

            standard[1] = new KeyValuePair<string, string>("confirm", "34999");
            Assert.Contains("Unknown confirm reference 34999", manager.CITEC("I34CompanyExtract", Pairs("acn", "1"), standard, "I34U")["error"]);
            _db.Execute("UPDATE Parameters SET par_details_2 = 'wrong' WHERE Par_Type = '00' AND Par_Code = 'CITEC'");
            var refused = manager.CITEC("I34CompanyExtract", Pairs("acn", "1"), Pairs("matter", "34200", "confirm", "", "yours", "I34-REF"), "I34U");
            Assert.Equal("Error", refused["serviceStatus"]);
            Assert.Contains("could not be authenticated", refused["error"]);
            Assert.Single(citec.Searches);
        }
    }

    [Fact]
    public void ASearchPackageLoadsDumpsAndLoadsAgainInPlaceOfItself()
    {
        var manager = new SearchManager();
        manager.LoadSearchPackage("I34PKG", "I34U", Package("I34PKG", "I34Title"));
        var methods = manager.GetSearchMethods("", 0, "I34PKG").ZSearch_Methods;
        Assert.Equal(new[] { "I34Title", "I34TitleBrowse" }, methods.Select(m => m.zsm_name));
        Assert.Equal(methods[0].zsm_ID.ToString(), methods[1].zsm_dependant_zsm_ids);

        _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, par_details_1) VALUES ('I3', 'I34PKG', 'I34user')");
        var dump = manager.DumpSearchPackage("I34PKG", "I3");
        manager.LoadSearchPackage("I34PKG", "I34U", dump);
        Assert.Equal(dump, manager.DumpSearchPackage("I34PKG", "I3"));
        Assert.Equal(2, manager.GetSearchMethods("", 0, "I34PKG").ZSearch_Methods.Count);
        Assert.Throws<ServiceException>(() => manager.LoadSearchPackage("I34OTHER", "I34U", dump));

        var meta = manager.GetSearchMetaData("", manager.GetSearchMethods("", 0, "I34PKG").ZSearch_Methods[0].zsm_ID);
        meta.ZSearch_Parameters[0].zsp_label = "Company number";
        manager.UpdateSearchParameter(meta);
        Assert.Contains("<zsp_label>Company number</zsp_label>", manager.DumpSearchPackage("I34PKG", "I3"));
        manager.DeleteSearchPackage("I34PKG", "I34U");
        Assert.Empty(manager.GetSearchMethods("", 0, "I34PKG").ZSearch_Methods);
    }

    [Fact]
    public void SavedSearchSettingsAreEachUsersOwn()
    {
        var manager = new SearchManager();
        var settings = manager.GetSavedSearchSettingsById(-1, "I34U");
        foreach (var name in new[] { "Open matters", "My bring-ups" })
        {
            settings.Rows.Add(-1, "I34U", name, "<Settings/>");
        }
        var last = manager.UpdateSavedSearchSettings(settings);

        Assert.Equal(new[] { "My bring-ups", "Open matters" }, manager.GetSavedSearchSettings("I34U").Rows.Cast<DataRow>().Select(r => (string)r["sss_name"]));
        Assert.Empty(manager.GetSavedSearchSettingsById(last, "I34OTHER").Rows);
        var mine = manager.GetSavedSearchSettingsById(last, "I34U").Rows[0];
        var stale = new DeleteDataSet();
        stale.Delete.AddDeleteRow(last, DateTime.Now.AddDays(-1), "I34U");
        Assert.Throws<ServiceException>(() => manager.DeleteSavedSearchSettings(stale));
        var current = new DeleteDataSet();
        current.Delete.AddDeleteRow(last, (DateTime)mine["sss_act_date"], "I34U");
        manager.DeleteSavedSearchSettings(current);
        Assert.Single(manager.GetSavedSearchSettings("I34U").Rows);
    }

    [Fact]
    public void AProvidersResultsAreSavedWithTheirDisbursementsAndFolios()
    {
        _db.Execute("INSERT INTO Client (cm_client_no) VALUES ('I34SP'); INSERT INTO Matter (cma_matter, cma_client) VALUES (34210, 'I34SP')");
        _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Date, Par_Num2) VALUES ('00', 'YBD', '2024-07-01', 5)");
        var providers = new SearchProviderManager();
        var cost = providers.RecordDisbursement(34210, "PROADM", "I34U", "I34-ORD-1", "Title search", 25.5m, 2.55m, "I34Dye", "SRCH", "", "", "", "");
        Assert.NotEqual(providers.GetCostJournalNo(), providers.GetCostJournalNo());
        Assert.Throws<ServiceException>(() => providers.RecordDisbursement(34999, "PROADM", "I34U", "I34-ORD-2", "x", 1m, 0m, "I34Dye", "SRCH", "", "", "", ""));

        var results = new SearchesDataSet().Search_Results;
        var row = results.NewSearch_ResultsRow();
        row.sr_act_user = "PROADM";
        row.sr_search_user = "I34U";
        row.sr_matter_id = 34210;
        row.sr_status = "Ordered";
        row.sr_provider = "I34Dye";
        row.sr_provider_reference = "I34-ORD-1";
        row.sr_method_name = "Title";
        row.sr_cost_id = cost;
        row.sr_zsm_id = -1;
        row.sr_input_parameters = row.sr_output = row.sr_client_reference = "";
        row.Setsr_folio_noNull();
        row.Setsr_search_dateNull();
        results.AddSearch_ResultsRow(row);
        providers.UpdateSearchResults(results);

        var searches = new SearchManager();
        var saved = searches.SearchResult("", "I34Dye", "I34-ORD-1", 0, "", 34210, "I34U", DateTime.Today, DateTime.Today, 0).Search_Results;
        Assert.Equal(cost, saved.Single().sr_cost_id);
        saved[0].sr_status = "Complete";
        providers.UpdateSearchResults(saved);
        Assert.Single(searches.SearchResult("", "", "", 0, "Complete", 34210, "", null, null, 0).Search_Results);
        saved[0].sr_act_date = DateTime.Now.AddDays(-1);
        Assert.Throws<System.Data.SqlClient.SqlException>(() => providers.UpdateSearchResults(saved));

        var folios = new SearchResultFoliosDataSet().Search_Result_Folios;
        foreach (var folio in new[] { 34211, 34212 })
        {
            folios.AddSearch_Result_FoliosRow(DateTime.Now, "I34U", folio, "I34-GUID", 0, DateTime.Now, "I34U", 34210, "I34Dye");
        }
        searches.UpdateSearchResultFolio(folios);
        Assert.Equal(new[] { 34211, 34212 }, searches.GetSearchResultFolio("I34Dye", 34210, "I34-GUID").Select(f => f.srf_folio_no));
        Assert.Empty(searches.GetSearchResultFolio("I34Dye", 34210, "I34-OTHER"));
    }

    [Fact]
    public void AMattersWorkTypeMappingsTakeThePlaceOfTheGeneralOnesForTheSameField()
    {
        _db.Execute("INSERT INTO Client (cm_client_no) VALUES ('I34SM'); INSERT INTO Matter (cma_matter, cma_client, cma_work_typ) VALUES (34220, 'I34SM', 'I34CONV'), (34221, 'I34SM', 'I34LEASE')");
        var manager = new SearchProviderManager();
        var mappings = new SearchProviderDataSet().SearchProviderMappings;
        foreach (var m in new[] { new[] { "", "[MATTER]", "reference" }, new[] { "", "[CLIENT]", "party" }, new[] { "I34CONV", "[BUYER]", "party" } })
        {
            mappings.AddSearchProviderMappingsRow(DateTime.Now, "I34U", 0, m[2], "I34SAI", m[0], m[1]);
        }
        manager.UpdateSearchProviderMappings(mappings);

        Func<int, string> mapped = matter => string.Join(",", manager.GetSearchProviderMappings(matter, "I34SAI").Rows.Cast<DataRow>().Select(r => r["spm_pro_variable"] + "=" + r["spm_variable"]));
        Assert.Equal("party=[BUYER],reference=[MATTER]", mapped(34220));
        Assert.Equal("party=[CLIENT],reference=[MATTER]", mapped(34221));
        Assert.Equal(2, manager.GetSearchProviderValues("I34U", "M", 34220).Count);

        var conv = manager.GetSearchProviderMappings("I34CONV");
        var stale = new DeleteDataSet();
        stale.Delete.AddDeleteRow(conv[0].spm_id, DateTime.Now.AddDays(-1), "I34U");
        Assert.Throws<ServiceException>(() => manager.DeleteSearchProviderMapping(stale));
        var current = new DeleteDataSet();
        current.Delete.AddDeleteRow(conv[0].spm_id, conv[0].spm_act_date, "I34U");
        manager.DeleteSearchProviderMapping(current);
        Assert.Equal("party=[CLIENT],reference=[MATTER]", mapped(34220));
    }

    [Fact]
    public void AProviderHasEachVariableOnce()
    {
        var manager = new SearchProviderManager();
        var variables = new SearchProviderDataSet().SearchProviderVariables;
        foreach (var name in new[] { "titleRef", "party" })
        {
            variables.AddSearchProviderVariablesRow(DateTime.Now, "I34U", "The " + name, 0, "I34SAI", name);
        }
        manager.UpdateSearchProviderVariables(variables);

        Assert.Equal(new[] { "party", "titleRef" }, manager.GetSearchProviderVariables("I34SAI").Select(v => v.spv_variable));
        var titleRef = manager.GetSearchProviderVariable("I34SAI", "titleRef").Single();
        Assert.Equal("titleRef", manager.GetSearchProviderVariable(titleRef.spv_id).Single().spv_variable);
        var again = new SearchProviderDataSet().SearchProviderVariables;
        again.AddSearchProviderVariablesRow(DateTime.Now, "I34U", "", 0, "I34SAI", "titleRef");
        Assert.Throws<ServiceException>(() => manager.UpdateSearchProviderVariables(again));
        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(titleRef.spv_id, titleRef.spv_act_date, "I34U");
        manager.DeleteSearchProviderVariable(delete);
        Assert.Equal(new[] { "party" }, manager.GetSearchProviderVariables("I34SAI").Select(v => v.spv_variable));
    }

    private object[] CostOf(string reference)
    {
        using (var conn = new System.Data.SqlClient.SqlConnection(_db.ConnectionString))
        using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT mc_amount, mc_gst_paid, mc_exp_type, mc_jrnl_no FROM Cost_History WHERE mc_ref_no = @r AND mc_matter = 34200", conn))
        {
            cmd.Parameters.AddWithValue("@r", reference);
            conn.Open();
            using (var reader = cmd.ExecuteReader())
            {
                reader.Read();
                var values = new object[4];
                reader.GetValues(values);
                Assert.False(reader.Read());
                return values;
            }
        }
    }
}
