using System;
using System.Data;
using System.Linq;
using System.Text;
using NSspi;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Query;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Protect;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>
    /// The security manager's purposes. Every login stops at the product licence check (the 00/ORG authorisation
    /// key, for which no key is made), so the logins are followed up to it and the rest begins behind it.
    /// </summary>
    [Collection("database")]
    public class SecurityTests
    {
        private const string LicenceRefusal = "WARNING:  Product authorisation details require updating";
        private readonly SqlServerFixture _db;
        private readonly SecurityManager _manager = new SecurityManager();

        public SecurityTests(SqlServerFixture db)
        {
            _db = db;
            // The login tokens are FormsAuthentication tickets, which need the application's virtual path.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, Par_Flag, par_details_1, par_details_3, par_details7) "
                + "VALUES ('00', 'ORG', 'Test firm', '123456', 2, 0, 1, '2099-01-01 00:00:00.000', 'N', '0', '', 'LIT')");
            _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_descript, re_password, re_system_access, re_act_date) VALUES "
                + "('I33U', 'User', 'pw', 'P', '2033-01-01 00:00:00.000'), ('I33V', 'Admin', 'pw', 'P|A', '2033-01-01 00:00:00.000'), "
                + "('I33W', 'Default user', 'pw', 'P', '2033-01-01 00:00:00.000')");
        }

        private void AddSecurity(string user, string type, string program)
        {
            var ds = new SecurityDataSet();
            ds.Security.AddSecurityRow(0, DateTime.Now, "I33", "", "N", "", program, type, user);
            _manager.UpdateSecurity(ds, "I33");
        }

        [Fact]
        public void PasswordLoginStopsAtTheLicenceCheckAndAtTheLock()
        {
            Assert.Equal(LicenceRefusal, Assert.Throws<ServiceException>(() => _manager.Login("I33U", "pw", "PC", "u", "DOM", "1.0")).Message);
            _manager.DisableAllLogins("I33V");
            try
            {
                var locked = Assert.Throws<ServiceException>(() => _manager.Login("I33U", "pw", "PC", "u", "DOM", "1.0"));
                Assert.Contains("Logins have been disabled", locked.InnerException.Message);
            }
            finally
            {
                _manager.AllowLogins("I33V");
            }
            Assert.Equal(LicenceRefusal, Assert.Throws<ServiceException>(() => _manager.Login("I33U", "pw", "PC", "u", "DOM", "1.0")).Message);
        }

        [Fact]
        public void SingleSignOnFindsTheUserOfItsWindowsAccount()
        {
            AddSecurity("I33U", "0", @"I33DOM\i33user");
            Func<string, string> part = json => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Func<string, string> token = upn => part("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + part("{\"upn\":\"" + upn + "\"}") + ".";
            Assert.Equal(LicenceRefusal, Assert.Throws<AzureSSOException>(() => _manager.LoginWithAzureSSOToken("PC", "1.0", token("i33user@i33dom.example"))).Message);
            Assert.Equal("Failed to login.", Assert.Throws<AzureSSOException>(() => _manager.LoginWithAzureSSOToken("PC", "1.0", token("nobody@i33dom.example"))).Message);
            Assert.Equal("i33user-I33DOM", _manager.AutoLoginEmailEddress("I33U", false));
            // Windows sign-in: no SSPI package here, so the handshake is refused before any user is looked up.
            Assert.Throws<SSPIException>(() => _manager.LoginWithSSPI("PC", "1.0", Guid.NewGuid(), new byte[1], out _, false, out _));
            Assert.True(_manager.WebLogin("I33U", "pw", "PC", "DOM", "1.0"));
            Assert.False(_manager.WebLogin("I33U", "wrong", "PC", "DOM", "1.0"));
        }

        [Fact]
        public void MobileLoginAndSessionDataCarryTheUsersSecurityClass()
        {
            AddSecurity("I33W", "S", "B");
            AddSecurity("I33W", "S", "A");
            _manager.MobileWebLogin("I33W", "pw", "PC", "DOM", "1.0", out var securityClass, out var journal);
            _manager.MobileWebLogin("I33W", "pw", "PC", "DOM", "1.0", out securityClass, out var nextJournal);
            Assert.Equal("A,B", securityClass);
            Assert.NotEqual(journal, nextJournal);
            Assert.Throws<ServiceException>(() => _manager.MobileWebLogin("I33W", "wrong", "PC", "DOM", "1.0", out securityClass, out journal));

            var session = _manager.LoadSessionData("I33W").LoginInfo.Single();
            Assert.Equal("A,B", session.w_sec_class);
            _manager.LoadBaseSettings("I33W");
            Assert.Throws<ServiceException>(() => _manager.LoadSessionData("I33NONE"));
        }

        [Fact]
        public void LoginsAreCountedAgainstTheLicensedUsers()
        {
            _db.Execute("UPDATE LoginHistory SET lh_logout_date = '2033-01-01 00:00:00.000' WHERE lh_logout_date IS NULL");
            foreach (var user in new[] { "I33U", "I33V" })
            {
                _manager.UpdateLoginHistory(user, "PC", "u", "DOM", "1.0", SecurityManager.LoginSystem.WindowsClient);
            }
            _manager.CountLicences("I33U");
            _manager.UpdateLoginHistory("I33W", "PC", "u", "DOM", "1.0", SecurityManager.LoginSystem.Outlook);
            Assert.Contains("3 of 2 users", Assert.Throws<ServiceException>(() => _manager.CountLicences("I33U")).InnerException.Message);

            _manager.LogOut("I33W", 50, SecurityManager.LoginSystem.Outlook);
            _manager.CountLicences("I33U");
            var history = _manager.GetLoginHistoryByUserID("I33V", DateTime.Today, 10).LoginHistory;
            _manager.DisableUserLogin(Convert.ToInt32(history.Rows[0]["lh_id"]), "I33U");
            Assert.NotEqual(DBNull.Value, _manager.GetLoginHistoryByUserID("I33V", DateTime.Today, 10).LoginHistory.Rows[0]["lh_logout_date"]);
        }

        [Fact]
        public void ProgramsAreAuthorisedByTheUsersOwnOrDefaultUsersRecords()
        {
            AddSecurity("I33U", "1", "I33W");
            AddSecurity("I33W", "P", "I33P1");
            _db.Execute("INSERT OR IGNORE INTO Programs (prg_code, prg_title, prg_internal) VALUES ('I33P1', 'I33 Trust ledger', 'N'), ('I33P2', 'I33 Trust journal', 'N')");
            Assert.True(_manager.CheckMenuProgramAuthorisation("I33U", "I33P1"));
            Assert.False(_manager.CheckMenuProgramAuthorisation("I33U", "I33P2"));
            Assert.True(_manager.CheckMenuProgramAuthorisation("I33V", "I33P2"));
            Assert.False(_manager.ResourceIsAdmin("I33U"));
            Assert.True(_manager.CheckResourceSystemAccess("I33V", "a"));
            var found = _manager.FindProgram("I33U", "I33 Trust").Tables[0].Rows.Cast<DataRow>().Select(r => r["prg_code"]);
            Assert.Equal(new object[] { "I33P1" }, found);
            Assert.Equal(new[] { "I33W" }, _manager.SearchByUser("I33U", true).Security.Where(s => s.sec_type == "P").Select(s => s.sec_user_id));
        }

        [Fact]
        public void ProgramRunsAreLogged()
        {
            var ds = new SecurityDataSet();
            foreach (var program in new[] { "I33R1", "I33R2" })
            {
                ds.Program_Run_Log.AddProgram_Run_LogRow("I33U", "PC", "ran", "DOM", DateTime.Now, "u", program, "", DateTime.Now, "R", "1.0");
            }
            _manager.AddProgramRunLog(ds);
            var logged = new QueryManager().RunQuery("SELECT prl_prog_code FROM Program_Run_Log WHERE prl_prog_code LIKE 'I33R%' ORDER BY 1");
            Assert.Equal(new object[] { "I33R1", "I33R2" }, logged.Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void PayrollAndAdministratorPasswordsAreChecked()
        {
            new General.GeneralManager().PayrollPassword("set", "I33V", "i33payroll");
            Assert.True(_manager.CheckPayrollPassword("I33V", "i33payroll"));
            Assert.False(_manager.CheckPayrollPassword("I33V", "wrong"));

            _manager.PasswordHide = false;
            Assert.False(_manager.CheckPassword("wrong", "A"));
            Assert.True(_manager.CheckPassword(ProtectLibrary.HashPasswordForStoringInConfigFile("ADMIN" + _manager.Password), "A"));
        }
    

        [Fact]
        public void ProgramsAreFoundByTitlesLikeTheNameMostSimilarFirst()
        {
            _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_system_access) VALUES ('G2ADM', 'P|A'), ('G2USR', 'P')");
            _db.Execute("INSERT OR IGNORE INTO Programs (prg_code, prg_title) VALUES ('G2P1', 'G2 Trust Ledger'), ('G2P2', 'G2 Trust Listing'), "
                + "('G2P3', 'G2 Bank Reconciliation'), ('G2P4', 'G2 Ledger')");
            AddSecurity("G2USR", "P", "G2P2");
            Func<string, string, float, object[]> find = (user, name, threshold) => _manager.FindProgramEx(user, name, threshold).Tables[0].Rows
                .Cast<DataRow>().Select(r => r["prg_code"]).Where(c => c.ToString().StartsWith("G2")).ToArray();

            Assert.Equal(new object[] { "G2P1", "G2P2", "G2P4" }, find("G2ADM", "g2 trust ledgr", 0.7f));
            Assert.Equal(new object[] { "G2P4", "G2P1" }, find("G2ADM", "Ledger", 0.9f));
            Assert.Equal(new object[] { "G2P2" }, find("G2USR", "G2 Trust Ledgr", 0.7f));
        }
    }
}
