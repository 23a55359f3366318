using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Menus;
using SolriVex.PracticeManagement.ApplicationService.Modules;
using SolriVex.PracticeManagement.ApplicationService.Programs;
using SolriVex.PracticeManagement.ApplicationService.Query;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.ApplicationService.Test;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>The system manager's purposes and the menus, modules, programs, queries and test managers.</summary>
    [Collection("database")]
    public class SystemTests
    {
        private readonly SqlServerFixture _db;
        private readonly SystemManager _system = new SystemManager();

        public SystemTests(SqlServerFixture db) { _db = db; }

        private static DataRow[] Rows(DataSet ds) => ds.Tables[0].Rows.Cast<DataRow>().ToArray();

        [Fact]
        public void VersionsAreCheckedAgainstTheDatabaseAndTheUpgradeScript()
        {
            var service = _system.GetVersion("BusLayer");
            var client = new ZVersionDataSet();
            client.ZVersion_ClientMin.AddZVersion_ClientMinRow(service, service);
            _db.Execute("INSERT INTO ZVersion (ver_id, ver_bus_layer, ver_client, ver_database) VALUES (33001, @v, @v, '999.999.998')", ("@v", service));
            try
            {
                Assert.Contains("Update your Database to version 999.999.999", Assert.Throws<ServiceException>(() => _system.CheckVersions(client)).Message);
                _db.Execute("UPDATE ZVersion SET ver_database = '999.999.999' WHERE ver_id = 33001");
                _system.CheckVersions(client);
                Assert.Equal("999.999.999", _system.GetVersion("Database"));
            }
            finally
            {
                _db.Execute("DELETE FROM ZVersion WHERE ver_id = 33001");
            }
            Assert.Equal("success", _system.Ping(TimeSpan.Zero));
        }

        [Fact]
        public void ModulesAreLicensedByTheOrganisationRecord()
        {
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', 'ORG', 'Test firm', 'N', '', 'LIT')");
            Assert.False(_system.CheckIfModuleIsLicensed("PAY"));
        }

        [Fact]
        public void ServiceTemplatesAreSavedAndDeletedWithTheirActionDate()
        {
            var ds = new ServiceTemplateDataSet();
            foreach (var units in new[] { 1m, 2m })
            {
                ds.ServiceTemplates.AddServiceTemplatesRow(0, DateTime.Now, "B", "I33S", units, "T", "SV", "");
            }
            _system.UpdateServiceTemplates(ds, "I33");
            var saved = _system.GetServiceTemplates("I33S").ServiceTemplates;
            Assert.Equal(new[] { 1m, 2m }, saved.Select(t => t.sdt_est_units));
            var one = _system.GetServiceTemplateByID(saved[0].sdt_ID);
            one.ServiceTemplates[0].sdt_est_units = 3m;
            _system.UpdateServiceTemplates(one, "I33");
            Assert.Throws<ServiceException>(() => _system.UpdateServiceTemplates(one, "I33"));
            var current = _system.GetServiceTemplateByID(saved[0].sdt_ID).ServiceTemplates[0];
            _system.DeleteServiceTemplate(GeneralManager.GetDeleteDataSet(current.sdt_ID, current.sdt_act_date, "I33"));
            Assert.Equal(new[] { 2m }, _system.GetServiceComponents("I33S").ServiceTemplates.Select(t => t.sdt_est_units));
        }

        [Fact]
        public void LogMessagesAreKept()
        {
            _system.InsertLog("I33", "i33 first");
            _system.InsertLog("I33", "i33 second");
            _system.InsertSystemLogMessage("I33APP", "Matter", 33001, "Add", "added", 'Y', DateTime.Now, "I33");
            var query = new QueryManager();
            Assert.Equal(new object[] { "i33 first", "i33 second" },
                Rows(query.RunQuery("SELECT pl_text FROM Process_Log WHERE pl_userid = 'I33' ORDER BY pl_id")).Select(r => r[0]));
            Assert.Equal("Y", Rows(query.RunQuery("SELECT sl_flag FROM System_Log WHERE sl_application = 'I33APP'")).Single()[0]);

            // Without a configured log file the service's log is ApplicationService.log in the log folder.
            var log = System.IO.Path.Combine(SolriVex.Remoting.Log.GetLogPath(), "ApplicationService.log");
            System.IO.File.WriteAllText(log, "i33 logged");
            try
            {
                Assert.Equal("i33 logged", _system.GetBusinessLayerLog());
            }
            finally
            {
                System.IO.File.Delete(log);
            }
        }

        [Fact]
        public void MenusModulesAndProgramsAreMaintained()
        {
            var programs = new ProgramsManager();
            var ds = new ProgramsDataSet();
            foreach (var code in new[] { "I33G1", "I33G2" })
            {
                ds.Programs.AddProgramsRow(code == "I33G1" ? -1 : -2, DateTime.Now, "I33", code, "", "", "N", "", "", code + ".exe", "", "Program " + code, "W", "I33");
            }
            ds.ProgramParameters.AddProgramParametersRow(0, DateTime.Now, "I33", "", "", "From", "", "1", "I33G1", "@from", "D");
            programs.UpdateProgramsAndParameters(ds);
            var found = programs.SearchByUserType("I33", 10).Programs;
            Assert.Equal(new[] { "I33G1", "I33G2" }, found.Select(p => p.prg_code));
            Assert.Equal("From", programs.GetProgramsRecord(found[0].prg_ID).ProgramParameters.Single().pp_label);
            Assert.Throws<ServiceException>(() => programs.GetProgramsRecord(-33));

            var modules = new ModulesManager();
            var module = modules.GetNewModuleRecord();
            module.ZModules[0].mod_menu = "I33MENU";
            module.ZModules[0].mod_code = "I33M";
            module.ZModules[0].mod_module = "Trust";
            modules.UpdateModules(module);
            var menus = new MenusManager();
            foreach (var code in new[] { "I33G1", "I33G2" })
            {
                var menu = menus.GetNewMenusRecord();
                menu.ZMenus[0].mnu_menu = "I33MENU";
                menu.ZMenus[0].mnu_module = "I33M";
                menu.ZMenus[0].mnu_prg_code = code;
                menu.ZMenus[0].mnu_order = code == "I33G1" ? 2 : 1;
                menus.UpdateMenus(menu);
            }
            var entries = menus.SearchByModuleCode("I33MENU", "I33M").VZMenuModules.Rows.Cast<DataRow>();
            Assert.Equal(new object[] { "Program I33G2:Trust", "Program I33G1:Trust" }, entries.Select(r => r["prg_title"] + ":" + r["mod_module"]));

            var first = menus.GetMenusRecord((int)entries.First()["mnu_ID"]);
            first.ZMenus[0].Delete();
            menus.UpdateMenus(first);
            Assert.Single(menus.SearchByMenu("I33MENU").VZMenuModules.Rows);
            Assert.Equal("Trust", modules.SearchByParent("I33MENU", "").ZModules.Single().mod_module);
        }

        [Fact]
        public void QueriesAreSavedAndRun()
        {
            _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_descript) VALUES ('I33QA', 'Query A'), ('I33QB', 'Query B')");
            var query = new QueryManager();
            var ds = new QueryDataset();
            var row = ds.UserQuery.NewUserQueryRow();
            foreach (DataColumn column in ds.UserQuery.Columns)
            {
                row[column] = column.DataType == typeof(string) ? "" : column.DataType == typeof(int) ? (object)0 : DateTime.Now;
            }
            row.qp_title = "I33 resources";
            row.qp_proc_no = "I33Q";
            row.qp_sql = "SELECT re_res_no FROM Resources WHERE re_res_no LIKE 'I33Q%' ORDER BY re_res_no";
            ds.UserQuery.AddUserQueryRow(row);
            ds.QueryParameters.AddQueryParametersRow(0, DateTime.Now, "I33", "", "", "Resource", "", "1", "I33Q", "@res", "C");
            var id = query.UpdateQuery(ds);

            var saved = query.GetUserDefinedQuery(id);
            Assert.Equal("Resource", saved.QueryParameters.Single().pp_label);
            Assert.Equal(new object[] { "I33QA", "I33QB" }, Rows(query.RunQuery(saved.UserQuery[0].qp_sql)).Select(r => r[0]));
            Assert.Equal(2, query.RunExportQuery(saved.UserQuery[0].qp_sql).Tables[0].Rows.Count);
            var task = query.RunQueryInServerThread(saved.UserQuery[0].qp_sql);
            Assert.True(SpinWaitComplete(query, task));
            Assert.Throws<ServiceException>(() => query.RunQuery("SELECT no_such_column FROM Resources"));

            saved.UserQuery[0].qp_title = "I33 renamed";
            query.UpdateQuery(saved);
            Assert.Throws<ServiceException>(() => query.UpdateQuery(saved));
            Assert.Equal("I33 renamed", query.GetUserDefinedQueries(new[] { "I33Q" }).UserQuery.Single().qp_title);
        }

        private static bool SpinWaitComplete(QueryManager query, string task)
        {
            for (var i = 0; i < 100; i++)
            {
                if (query.IsQueryThreadComplete(task)) return true;
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void TestModulesCasesAndResultsAreKept()
        {
            var tests = new TestManager();
            var module = new TestDataSet();
            module.test_modules.Addtest_modulesRow("", 0, "I33 module");
            var moduleId = tests.AddTestModule(module);
            var cases = new TestDataSet();
            cases.test_cases.Addtest_casesRow("", 0, "ResourcesManager", "I33 case", 1, "GetAllResources", "M", moduleId);
            var caseId = tests.AddTestCase(cases);
            var results = new TestDataSet();
            results.test_results.Addtest_resultsRow(caseId, "GetAllResources", DateTime.Now, "", "ok", DateTime.Now, "Y");
            tests.AddTestResult(results);
            tests.AddTestResult(results);
            Assert.Equal(2, tests.GetTestResultsByModule(moduleId).test_results.Count);
            Assert.Equal("I33 case", tests.GetTestCases(moduleId).test_cases.Single().case_name);
            cases.test_cases[0].module_id = -33;
            Assert.Throws<ServiceException>(() => tests.AddTestCase(cases));

            tests.DeleteTestModule(moduleId);
            Assert.Empty(tests.GetTestResultsByCase(caseId).test_results);
            var parameters = tests.GetStoredProcedureParameters("usp_tst_InsertTestCase").test_stored_procedure_parameters;
            Assert.Equal(7, parameters.Rows.Count);
        }
    }
}
