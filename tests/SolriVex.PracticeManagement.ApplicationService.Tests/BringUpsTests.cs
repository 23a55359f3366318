using System;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>BringUpsManager over the SQL stand-in: searches, actioning, generating, transferring, folio events.</summary>
    [Collection("database")]
    public class BringUpsTests
    {
        private readonly SqlServerFixture _db;
        private readonly BringUpsManager _manager = new BringUpsManager();
        private static readonly DateTime From = DateTime.Today.AddDays(-60), To = DateTime.Today.AddDays(60);

        public BringUpsTests(SqlServerFixture db)
        {
            _db = db;
        }

        /// <summary>Saves a new bring-up as the sites do (a numbered new record, then UpdateBringUps) and returns its number.</summary>
        private int Add(string refInd, string refNo, string officer, int dueInDays, string details = "Call the client")
        {
            var ds = _manager.GetNewBringUpRecord();
            var row = ds.To_Do_List[0];
            row.tdl_ref_ind = refInd;
            row.tdl_ref_no = refNo;
            row.tdl_officer = officer;
            row.tdl_owner = "I31OWN";
            row.tdl_details = details;
            row.tdl_limit_date = DateTime.Today.AddDays(dueInDays);
            row.tdl_act_user = "I31OWN";
            DateTime actDate = default;
            int itemNo = 0;
            _manager.UpdateBringUps(ds, ref actDate, ref itemNo);
            return itemNo;
        }

        private static int[] Items(BringUpsSearchDataSet ds) => ds.BringUps.Select(b => b.tdl_item_no).ToArray();

        [Fact]
        public void Searches_find_the_bring_ups_of_a_file_officer_entity_and_debtor_within_the_users_security()
        {
            _db.Execute("INSERT INTO Client (cm_client_no, cm_name) VALUES ('I31C100', 'Smith Holdings')");
            _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_sec_level, cma_ppl, cma_deb_flag, cma_work_typ) " +
                "VALUES (31100, 'I31C100', 'Smith purchase', '', 'I31A', 'Y', 'CONV'), (31101, 'I31C100', 'Smith dispute', 'S', 'I31P', 'N', 'LIT')");
            _db.Execute("INSERT INTO Resources (re_res_no, re_office) VALUES ('I31S1', 'I31U1'), ('I31S2', 'I31U1')");
            int a = Add("M", "31100", "I31S1", 1), b = Add("M", "31100", "I31S2", 3, "Chase the searches"), c = Add("M", "31101", "I31S2", 2);
            int d = Add("C", "I31C100", "I31S1", 4);

            var file = _manager.SearchByFileNo("M", "31100", From, To, false, 0, "I31S1", "", "I31S1").BringUps;
            Assert.Equal(new[] { a, b }, file.Select(r => r.tdl_item_no));
            Assert.Equal(new[] { "Matter", "Smith Holdings", "Smith purchase", "CONV", "N" },
                new[] { file[0].wt_type, file[0].wt_reference, file[0].wt_details, file[0].Work_Type, file[0]["wt_actioned"] });
            // Matter 31101 is security level S: only for those holding S, or its principal when it is '$'.
            Assert.Equal(new[] { c, b }, Items(_manager.SearchByDelegatedUser("I31S2", From, To, false, "I31S2", 0, "A,S", "I31S2")));
            Assert.Equal(new[] { b }, Items(_manager.SearchByDelegatedUser("I31S2", From, To, false, "I31S2", 0, "A", "I31S2")));
            Assert.Equal(new[] { a, c, b }, Items(_manager.SearchByWorkUnit("I31U1", From, To, false, 0, "S", "I31S1")).Where(i => i != d));
            Assert.Equal(new[] { a, c, b, d }, Items(_manager.SearchByEntity("I31C100", false, 0, "S", "I31S1")));
            Assert.Equal(new[] { a, b, d }, Items(_manager.SearchByDebtor(31100, "I31C100", false, 0, "", "I31S1")));
            Assert.Equal(new[] { b }, Items(_manager.SearchByWordInText("I31S2", "SEARCHES", false, "I31S2", 0, "S", "I31S2")));
            Assert.Equal(new[] { a }, Items(_manager.SearchByVarious(fileInd: "M", fileNo: "31100", delegatedUser: "I31S1")));
            Assert.Equal(new[] { a }, Items(_manager.SearchByFileNo("M", "31100", From, To, false, 1, "I31S1", "", "I31S1")));
            Assert.Empty(_manager.SearchByItemNo(c, "", "I31S1").BringUps);
        }

        [Fact]
        public void Actioning_needs_the_action_date_read_and_keeps_the_bring_up_as_actioned()
        {
            _db.Execute("INSERT INTO Matter (cma_matter, cma_desc) VALUES (31110, 'Actioned')");
            int item = Add("M", "31110", "I31S3", 0);
            var read = _manager.GetBringUpRecord(item).To_Do_List[0];

            var stale = Assert.Throws<ServiceException>(() => _manager.ActionBringUp(item, "I31S3", read.tdl_act_date.AddSeconds(-1)));
            Assert.Contains("changed or deleted by another user", stale.InnerException.Message);
            _manager.ActionBringUp(item, "I31S3", read.tdl_act_date);

            Assert.Throws<ServiceException>(() => _manager.GetBringUpRecord(item));
            Assert.Empty(_manager.SearchByFileNo("M", "31110", From, To, false, 0, "", "", "").BringUps);
            var shown = Assert.Single(_manager.SearchByFileNo("M", "31110", From, To, true, 0, "", "", "").BringUps);
            Assert.Equal("Y", shown["wt_actioned"]);
            var audit = Assert.Single(_manager.AuditHistoryByFile("M", "31110", 0, "", "").Tables[0].Rows.Cast<System.Data.DataRow>());
            Assert.Equal(new object[] { item, "A", "I31S3" }, new[] { audit["tdl_item_no"], audit["tdl_audit_action"], audit["tdl_audit_user"] });
            Assert.Throws<ServiceException>(() => _manager.ActionDebtBringUp(item, "I31S3"));
        }

        [Fact]
        public void Generating_raises_each_occurrence_of_the_recurring_bring_ups_once()
        {
            var ds = new RecurringBringupDataSet();
            var row = ds.Recurring_Bringup.NewRecurring_BringupRow();
            row.rbu_act_user = "I31OWN";
            row.rbu_details = "Weekly file review";
            row.rbu_end_da = DateTime.Today.AddYears(1);
            row.rbu_est_time = 0.5m;
            row.rbu_file_ind = "M";
            row.rbu_file_ref = "31120";
            row.rbu_freq = 1;
            row.rbu_ID = 0;
            row.rbu_freq_ind = "W";
            row.Setrbu_last_actNull();
            row.rbu_nxt_act = row.rbu_nxt_task = "";
            row.rbu_officer = "I31S4";
            row.rbu_priority = 1;
            row.rbu_review_da = row.rbu_start_da = DateTime.Today.AddDays(-15);
            ds.Recurring_Bringup.AddRecurring_BringupRow(row);
            _manager.UpdateRecurringBringup(ds);

            Assert.Throws<ServiceException>(() => _manager.GenerateBringups("I31OWN", DateTime.Today.AddDays(-16)));
            var generated = _manager.GenerateBringups("I31OWN", DateTime.Today).Tables["Generated_From"];
            Assert.Equal(3, generated.Rows.Count);
            var raised = _manager.SearchByFileNo("M", "31120", From, To, false, 0, "", "", "").BringUps;
            Assert.Equal(new[] { -15, -8, -1 }, raised.Select(r => (r.tdl_limit_date - DateTime.Today).Days));
            Assert.All(raised, r => Assert.Equal("I31S4", r.tdl_officer));
            Assert.Throws<ServiceException>(() => _manager.GenerateBringups("I31OWN", DateTime.Today));
        }

        [Fact]
        public void Transferring_moves_bring_ups_to_a_matter_and_an_update_needs_the_action_date_read()
        {
            int a = Add("M", "31130", "I31S5", 1), b = Add("C", "I31C130", "I31S5", 2);
            _manager.TransferItemsToMatter(a + "," + b, "I31S6", 31131);

            var moved = _manager.SearchByFileNo("M", "31131", From, To, false, 0, "", "", "").BringUps;
            Assert.Equal(new[] { a, b }, moved.Select(r => r.tdl_item_no));
            Assert.All(moved, r => Assert.Equal("I31S6", r.tdl_act_user));

            var first = _manager.GetBringUpRecord(a);
            first.To_Do_List[0].tdl_act_date = first.To_Do_List[0].tdl_act_date.AddSeconds(-1);
            first.To_Do_List[0].tdl_details = "Stale";
            Assert.Throws<ServiceException>(() => _manager.UpdateBringUps(first));
        }

        [Fact]
        public void A_folio_a_client_adds_to_a_matter_raises_a_bring_up_for_its_principal()
        {
            _db.Execute("INSERT INTO Matter (cma_matter, cma_desc, cma_ppl) VALUES (31140, 'Client portal matter', 'I31PPL')");
            _db.Execute("INSERT INTO Resources (re_res_no, re_system_access) VALUES ('I31CLIENT', 'C'), ('I31STAFF', 'P')");
            var folios = new FoliosManager();
            foreach (var (folioNo, user) in new[] { (310140, "I31STAFF"), (310141, "I31CLIENT") })
            {
                var ds = folios.GetNewFolioRecord();
                var folio = ds.Folios[0];
                folio.Folio_No = folioNo;
                folio.mfo_matter = 31140;
                folio.mfo_client_web_access = "Y";
                folio.mfo_act_user = folio.mfo_author = user;
                folio.wt_text = "Signed contract";
                folios.UpdateFolios(ds, user);
            }

            var raised = Assert.Single(_manager.SearchByFileNo("M", "31140", From, To, false, 0, "", "", "").BringUps);
            Assert.Equal("Client added folio 310141 for matter 31140 - Client portal matter\r\nSigned contract", raised.tdl_details);
            Assert.Equal(new[] { "I31PPL", "I31PPL", "Y" }, new[] { raised.tdl_officer, raised.tdl_owner, raised.tdl_reminder_flag });
            Assert.Equal(DateTime.Today, raised.tdl_limit_date);
        }

        [Fact]
        public void A_users_order_of_bring_ups_is_saved_and_an_unknown_bring_up_is_refused()
        {
            int a = Add("M", "44400", "G4S", 1), b = Add("M", "44400", "G4S", 2), c = Add("M", "44400", "G4S", 3);
            _manager.UpdateSequence($"{c},{a},{b}", "G4S");
            _manager.UpdateSequence($"{b},{c}", "G4S");
            Func<string> order = () => string.Join(",", TestRows.Query(_db, "select tdo_item_no from To_Do_Order where tdo_user = 'G4S' order by tdo_seq").Select(r => r[0]));

            Assert.Equal($"{b},{c}", order());
            Assert.Throws<ServiceException>(() => _manager.UpdateSequence($"{a},999999", "G4S"));
            Assert.Equal($"{b},{c}", order());
        }
    }
}
