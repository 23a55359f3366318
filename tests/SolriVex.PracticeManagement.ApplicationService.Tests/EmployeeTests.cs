using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Employee;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>
    /// EmployeeManager over the SQL stand-in, one test a purpose. Employees I35.., payroll bank 'I35', payroll year from
    /// 1 July 2024 (Parameters PP/YB), tax scale 'I35'.
    /// </summary>
    [Collection("database")]
    public class EmployeeTests
    {
        private readonly SqlServerFixture _db;
        private readonly EmployeeManager _manager = new EmployeeManager();

        public EmployeeTests(SqlServerFixture db)
        {
            _db = db;
            _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Date) VALUES ('PP', 'YB', 'Payroll year', '2024-07-01 00:00:00.000')");
            _db.Execute("INSERT OR IGNORE INTO Tax_Scale (ts_scale, ts_limit, ts_a, ts_b) VALUES ('I35', 361, 0, 0), ('I35', 1282, 0.26, 107.8462), ('I35', 999999, 0.36, 236)");
        }

        private static string Refusal(Action call) => Assert.Throws<ServiceException>(call).InnerException?.Message;

        /// <summary>A new employee as the payroll screens make one (GetNewEmployeeRecord, then UpdateEmpMaster).</summary>
        private EmployeeDataSet Employee(string no, string surname, Action<EmployeeDataSet.EmployeeRow> set = null)
        {
            var ds = _manager.GetNewEmployeeRecord();
            ds.Employee[0].em_emp_no = no;
            ds.Employee[0].em_surname = surname;
            ds.Employee[0].em_tax_scale = "I35";
            set?.Invoke(ds.Employee[0]);
            _manager.UpdateEmpMaster("I35", ds);
            return ds;
        }

        /// <summary>A timesheet as the timesheet screen saves one: the header checked for its pay number, then its lines.</summary>
        private int Timesheet(string employee, DateTime date, decimal weeks, params (string Code, decimal Units, decimal Rate, decimal Amount)[] lines)
        {
            int pay = _manager.ValidateTimesheetHeader("SAVE", "I35", 0, employee, date, "E", 0, out var message);
            Assert.Null(message);
            var ds = new EmployeeEarningsDataSet();
            var h = ds.EarningsHistory.NewEarningsHistoryRow();
            h.ehp_id = 0; h.ehp_act_date = DateTime.Now; h.ehp_bank = "I35"; h.ehp_pay_no = pay; h.ehp_emp_no = employee; h.ehp_date = date;
            h.ehp_chq_no = 0; h.ehp_ded = 0; h.ehp_etp = "N"; h.ehp_gross = 0; h.ehp_method = "E"; h.ehp_nett = 0; h.ehp_ord_pay = 0; h.ehp_ot_pay = 0;
            h.ehp_oth_pay = 0; h.ehp_proc = "N"; h.ehp_tax = 0; h.ehp_tax_flag = "Y"; h.ehp_weeks = weeks;
            h.ehp_chq_no1 = h.ehp_chq_no2 = h.ehp_chq_no3 = h.ehp_chq_no4 = "";
            ds.EarningsHistory.AddEarningsHistoryRow(h);
            foreach (var l in lines)
            {
                if (l.Code == "D")
                {
                    var d = ds.EarningsDeductions.NewEarningsDeductionsRow();
                    d.etdd_ID = 0; d.etdd_act_date = DateTime.Now; d.etdd_act_user = "I35"; d.etdd_amt = l.Amount; d.etdd_bank_no = "I35";
                    d.etdd_code = "U"; d.etdd_pay_no = pay; d.etdd_ref_no = ""; d.etdd_remarks = "Union"; d.etdd_tax_flag = "N";
                    ds.EarningsDeductions.AddEarningsDeductionsRow(d);
                    continue;
                }
                var table = l.Code == "H" ? (DataTable)ds.EarningsPay : ds.EarningsAllowances;
                var r = table.NewRow();
                r["etd_id"] = 0; r["etd_act_date"] = DateTime.Now; r["etd_act_usr"] = "I35"; r["etd_bank"] = "I35"; r["etd_gl_acct"] = "6000";
                r["etd_gross"] = l.Amount; r["etd_pay_code"] = l.Code; r["etd_pay_no"] = pay; r["etd_rate"] = l.Rate; r["etd_remarks"] = l.Code == "H" ? "Ordinary" : "Tools";
                r["etd_tax_flag"] = "Y"; r["etd_units"] = l.Units;
                table.Rows.Add(r);
            }
            _manager.UpdateEmployeeEarnings(ds, "I35");
            return pay;
        }

        [Fact]
        public void Master_records_are_saved_found_changed_and_moved_against_their_action_date()
        {
            var ds = _manager.GetNewEmployeeRecord();
            var e = ds.Employee[0];
            e.em_emp_no = "I35M1"; e.em_surname = "Archer"; e.em_user_id = "I35U1"; e.em_birth_da = new DateTime(1980, 5, 1);
            var bank = ds.EmployeeBankAccounts.NewEmployeeBankAccountsRow();
            bank.emb_id = 0; bank.emb_act_user = "I35"; bank.emb_db_acct = "123456"; bank.emb_db_amount = "0"; bank.emb_db_bank = "062";
            bank.emb_db_branch = "000"; bank.emb_db_name = "A Archer"; bank.emb_seq = "1";
            ds.EmployeeBankAccounts.AddEmployeeBankAccountsRow(bank);
            var deductions = new StandardAllowDeductDataSet();
            deductions.Standard_Allow_Deduct.AddStandard_Allow_DeductRow(DateTime.Now, 25m, "", 0, "U1", "Union", "U");
            _manager.UpdateEmpMaster("I35", ds, deductions);
            Employee("I35M2", "Baker");

            var read = _manager.GetMasterRecord("I35M1");
            Assert.Equal(new DateTime(1980, 5, 1), read.Employee[0].em_birth_da);
            Assert.Equal("123456", Assert.Single(read.EmployeeBankAccounts).emb_db_acct);
            Assert.Equal(25m, Assert.Single(_manager.SearchStandardDeductionsByEmployeeNo("I35M1").Standard_Allow_Deduct).est_amt);
            Assert.Equal("I35M1", _manager.GetEmpMasterRecord("I35U1").Employee[0].em_emp_no);
            Assert.Equal(new[] { "I35M1", "I35M2" }, _manager.SearchByEmployeeNo("I35M", "", "I35", 0).Employee.Select(r => r.em_emp_no));
            Assert.Equal("I35M1", _manager.ResolveFileNo(_manager.ResolveEmployeeNo("I35M1")));
            Assert.Equal(2, _manager.GetPrintData("I35M1,I35M2").FormData.Rows.Count);

            var stale = (EmployeeDataSet)read.Copy();
            read.Employee[0].em_position = "Clerk";
            read.EmployeeBankAccounts[0].Delete();
            _manager.UpdateEmpMaster("I35", read);
            Assert.Empty(_manager.GetMasterRecord("I35M1").EmployeeBankAccounts);
            stale.Employee[0].em_position = "Partner";
            Assert.Contains("changed or deleted by another user", Refusal(() => _manager.UpdateEmpMaster("I35", stale)));
            Assert.StartsWith("The employee number is required.", Refusal(() => _manager.UpdateEmpMaster("I35", _manager.GetNewEmployeeRecord())));
            Assert.StartsWith("User I35NONE is not an employee.", Refusal(() => _manager.GetEmpMasterRecord("I35NONE")));

            _manager.TransferEmployee("I35M2", "I35M3", "I35");
            Assert.Equal("Baker", _manager.GetMasterRecord("I35M3").Employee[0].em_surname);
            Assert.StartsWith("Employee I35M3 already exists.", Refusal(() => _manager.TransferEmployee("I35M1", "I35M3", "I35")));
        }

        [Fact]
        public void History_entries_are_kept_searched_reported_and_deleted()
        {
            Employee("I35H1", "Hale");
            Employee("I35H2", "Hunt");
            var ds = _manager.GetNewEmployeeHisRecord();
            var first = ds.EmployeeHistory[0];
            first.eh_emp_no = "I35H1"; first.eh_type = "TRAIN"; first.eh_code = "FA"; first.eh_date = new DateTime(2024, 3, 1); first.eh_units = 8;
            ds.EmployeeHistory.AddEmployeeHistoryRow(0, DateTime.Now, "I35", "", new DateTime(2024, 6, 1), "I35H1", "Annual", "", "REVIEW", 0);
            ds.EmployeeHistory.AddEmployeeHistoryRow(0, DateTime.Now, "I35", "FA", new DateTime(2024, 3, 2), "I35H2", "", "", "TRAIN", 8);
            _manager.UpdateEmployeeHis(ds);

            var history = _manager.SearchEmployeeHisByDate("I35H1", "", new DateTime(2024, 1, 1)).EmployeeHistory;
            Assert.Equal(new[] { "REVIEW", "TRAIN" }, history.Select(h => h.eh_type));
            Assert.Single(_manager.SearchEmployeeHisByDate("I35H1", "RAI", new DateTime(2024, 1, 1)).EmployeeHistory);
            Assert.Equal(new[] { "I35H1", "I35H2" }, _manager.SearchByHistory(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "TRAIN", "FA", "", "I35", 0).Employee.Select(e => e.em_emp_no));
            Assert.Equal(2, _manager.PrintEmployeeHistory("I35H1", "I35H2", "TRAIN", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)).FormData.Rows.Count);

            var review = _manager.GetEmployeeHisRecord(history[0].eh_ID).EmployeeHistory[0];
            Assert.Contains("changed or deleted by another user",
                Refusal(() => _manager.DeleteEmpHistory(GeneralManager.GetDeleteDataSet(review.eh_ID, review.eh_act_date.AddMinutes(-1), "I35"))));
            _manager.DeleteEmpHistory(GeneralManager.GetDeleteDataSet(review.eh_ID, review.eh_act_date, "I35"));
            Assert.Single(_manager.SearchEmployeeHisByDate("I35H1", "", new DateTime(2024, 1, 1)).EmployeeHistory);
            Assert.Throws<ServiceException>(() => _manager.GetEmployeeHisRecord(review.eh_ID));
        }

        [Fact]
        public void Leave_accruals_are_listed_then_raised_once_onto_the_register()
        {
            Employee("I35L1", "Lane", e => { e.em_units = 38; e.em_rate = 40; });
            Employee("I35L2", "Long", e => { e.em_units = 40; e.em_rate = 30; });
            Employee("I35L3", "Low", e => { e.em_cl = "C"; });
            var taken = _manager.GetNewLeaveRegRecord();
            taken.LeaveRegister[0].elr_emp_no = "I35L1"; taken.LeaveRegister[0].elr_date = new DateTime(2024, 6, 10); taken.LeaveRegister[0].elr_hours = 7.6m;
            _manager.UpdateLeaveReg(taken);

            var listed = _manager.RaiseLeaveAccruals("I35", "I35L1", "I35L3", "LA", 1.5m, new DateTime(2024, 6, 30), "N", "F").Tables[0];
            Assert.Equal(new[] { "I35L1", "I35L2" }, listed.Rows.Cast<DataRow>().Select(r => (string)r["elr_emp_no"]));
            Assert.Equal(new[] { 11.4m, 3.8m, 456m }, new[] { "elr_hours", "elr_bal_lv", "elr_amount" }.Select(c => Convert.ToDecimal(listed.Rows[0][c])));
            Assert.Single(_manager.SearchLeaveRegByEmpNumber("I35L1", "LA", new DateTime(2024, 1, 1)).LeaveRegister);

            _manager.RaiseLeaveAccruals("I35", "I35L1", "I35L3", "LA", 1.5m, new DateTime(2024, 6, 30), "Y", "F");
            Assert.Equal(0, _manager.RaiseLeaveAccruals("I35", "I35L1", "I35L3", "LA", 1.5m, new DateTime(2024, 6, 30), "Y", "F").Tables[0].Rows.Count);
            var register = _manager.SearchLeaveRegByEmpNumber("I35L1", "LA", new DateTime(2024, 1, 1)).LeaveRegister;
            Assert.Equal(new[] { "T -7.60", "A 3.80" }, register.Select(r => r.elr_tr_type + " " + r.elr_bal_lv.ToString("F2")));
            Assert.Equal(12m, Convert.ToDecimal(_manager.SearchLeaveControlByEmpNumber("I35L2").LeaveControl.Rows[0]["elc_balance"]));
            Assert.StartsWith("The days to accrue must be more than nil.", Refusal(() => _manager.RaiseLeaveAccruals("I35", "", "", "LA", 0m, new DateTime(2024, 6, 30), "Y", "")));
        }

        [Fact]
        public void Superannuation_register_entries_feed_the_fund_export()
        {
            Employee("I35S1", "Shaw", e => { e.em_fund_no = "F1"; e.em_super_no = "M1"; });
            Employee("I35S2", "Snow");
            var ds = new SuperRegDataSet();
            foreach (var (no, type, amount, day) in new[] { ("I35S1", "SG", 115m, 7), ("I35S1", "SG", 115m, 14), ("I35S1", "SS", 50m, 14), ("I35S2", "SG", 230m, 14), ("I35S2", "SG", 99m, 40) })
            {
                var r = ds.Super_Reg.NewSuper_RegRow();
                r.es_ID = 0; r.es_act_usr = "I35"; r.es_emp_no = no; r.es_type = type; r.es_amount = amount; r.es_ord_pay = amount * 10;
                r.es_ord_units = 38; r.es_date = new DateTime(2024, 7, 1).AddDays(day); r.es_nar = ""; r.es_ref_no = ""; r.es_audit_no = 0;
                ds.Super_Reg.AddSuper_RegRow(r);
            }
            _manager.UpdateSuperReg(ds);
            var entries = _manager.SearchSuperByDate("I35S1", new DateTime(2024, 7, 1)).Super_Reg;
            Assert.Equal(new DateTime(2024, 7, 1), entries[0].es_ybd);
            var one = _manager.GetSuperRegRecord(entries[0].es_ID);
            one.Super_Reg[0].es_amount = 120m;
            _manager.UpdateSuperReg(one);
            Assert.Contains("changed or deleted by another user", Refusal(() => _manager.UpdateSuperReg(one)));

            var export = _manager.GetSuperExportData("I35S1", "I35S2", new DateTime(2024, 7, 1), new DateTime(2024, 7, 31));
            Assert.Equal(new[] { "I35S1 SG 235 M1", "I35S1 SS 50 M1", "I35S2 SG 230 " },
                export.Rows.Cast<DataRow>().Select(r => r["em_emp_no"] + " " + r["es_type"] + " " + Convert.ToDecimal(r["es_amount"]).ToString("0.##") + " " + r["em_super_no"]));
            Assert.Throws<ServiceException>(() => _manager.GetSuperRegRecord(-35));
        }

        [Fact]
        public void A_timesheet_is_checked_saved_calculated_settled_and_reversed()
        {
            Employee("I35P1", "Page", e => e.em_er_sup = 11.5m);
            Employee("I35P2", "Pike", e => e.em_term_da = new DateTime(2024, 7, 1));
            int pay = Timesheet("I35P1", new DateTime(2024, 7, 14), 2, ("H", 76, 40.13m, 0), ("A", 0, 0, 50), ("D", 0, 0, 30));
            _db.Execute("INSERT INTO Cost_History (mc_ppl, mc_date, mc_units, mc_matter) VALUES ('I35P1', '2024-07-02 00:00:00.000', 6, 35001), ('I35P1', '2024-07-03 00:00:00.000', 7.5, 35001), ('I35P1', '2024-07-20 00:00:00.000', 3, 35001)");
            Assert.Equal(2, _manager.SearchTimeEntries("I35P1", new DateTime(2024, 7, 1), new DateTime(2024, 7, 14)).VCost_History6.Rows.Count);
            var saved = _manager.GetTimesheetData("I35", pay);
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { saved.EarningsHistory.Count, saved.EarningsPay.Count, saved.EarningsAllowances.Count, saved.EarningsDeductions.Count });
            _manager.ValidateTimesheetHeader("SAVE", "I35", 0, "I35P2", new DateTime(2024, 7, 14), "E", 0, out var message);
            Assert.Equal("Employee I35P2 was terminated on 01/07/2024.", message);

            // 3049.88 + 50 gross over two weeks: 1549.99 a week at 0.36 less 236 is 322 a week withheld.
            var trial = _manager.CalculatePay("I35", pay, "N", "I35");
            Assert.Equal(new object[] { 3099.88m, 644m, 30m, 2425.88m, "" }, new[] { "w_gross", "w_calc_tax", "w_deduct", "w_nett", "w_message" }.Select(k => trial[k]));
            Assert.Equal("N", _manager.GetTimesheetData("I35", pay).EarningsHistory[0].ehp_proc);
            _manager.CalculatePay("I35", pay, "Y", "I35");
            var settled = _manager.GetTimesheetData("I35", pay).EarningsHistory[0];
            Assert.Equal(new object[] { "Y", 3049.88m, 2425.88m }, new object[] { settled.ehp_proc, settled.ehp_ord_pay, settled.ehp_nett });
            Assert.Equal(350.74m, Assert.Single(_manager.SearchSuperByDate("I35P1", new DateTime(2024, 7, 1)).Super_Reg).es_amount);
            Assert.Equal(3, _manager.GetPayAdviceData(new DateTime(2024, 7, 14), false, "I35P1", true).FormData.Rows.Count);
            Assert.Contains("has already been processed", Refusal(() => _manager.CalculatePay("I35", pay, "Y", "I35")));
            Assert.Contains("was not found", Refusal(() => _manager.CalculatePay("I35", 35999, "N", "I35")));

            _manager.ReversePay("I35", pay, "I35");
            Assert.Equal(new[] { 0m, 0m }, new[] { "ehp_nett", "ehp_tax" }.Select(c => _manager.SearchEarnHisByDate("I35P1", new DateTime(2024, 7, 1)).EarningsHistory.Sum(h => (decimal)h[c])));
            Assert.Equal(0m, _manager.SearchSuperByDate("I35P1", new DateTime(2024, 7, 1)).Super_Reg.Sum(s => s.es_amount));
            Assert.Contains("was reversed by pay", Refusal(() => _manager.ReversePay("I35", pay, "I35")));
        }

        [Fact]
        public void Back_pay_is_listed_then_raised_as_new_timesheets()
        {
            Employee("I35B1", "Bell");
            Employee("I35B2", "Bond");
            foreach (var (no, rate) in new[] { ("I35B1", 40m), ("I35B2", 30m) })
                _manager.CalculatePay("I35", Timesheet(no, new DateTime(2024, 8, 4), 1, ("H", 38, rate, 0)), "Y", "I35");

            var listed = _manager.GenerateBackPay("I35", true, "I35", "", 42m, new DateTime(2024, 8, 1)).Tables[0].Rows.Cast<DataRow>()
                .Where(r => ((string)r["emp_no"]).StartsWith("I35B")).Select(r => r["emp_no"] + " " + Convert.ToDecimal(r["back_pay"]).ToString("F2")).ToList();
            Assert.Equal(new[] { "I35B1 76.00", "I35B2 456.00" }, listed);

            var raised = _manager.GenerateBackPay("I35", false, "I35", "I35B2", 42m, new DateTime(2024, 8, 1)).Tables[1];
            var timesheet = _manager.GetTimesheetData("I35", Convert.ToInt32(Assert.Single(raised.Rows.Cast<DataRow>())["ehp_pay_no"]));
            Assert.Equal("I35B2", timesheet.EarningsHistory[0].ehp_emp_no);
            Assert.Equal(456m, Assert.Single(timesheet.EarningsPay).etd_gross);
            Assert.StartsWith("Employee I35NONE was not found.", Refusal(() => _manager.GenerateBackPay("I35", true, "I35", "I35NONE", 42m, new DateTime(2024, 8, 1))));
        }

        [Fact]
        public void Stp_health_check_takes_the_employees_of_this_payroll_year()
        {
            Employee("I35T1", "Tate");
            Employee("I35T2", "Todd", e => e.em_term_da = new DateTime(2024, 8, 1));
            Employee("I35T3", "Tull", e => e.em_term_da = new DateTime(2023, 12, 1));
            var checkedEmployees = _manager.GetEmployeesForStpHealthCheck().Employee.Select(e => e.em_emp_no).Where(n => n.StartsWith("I35T"));
            Assert.Equal(new[] { "I35T1", "I35T2" }, checkedEmployees);
        }

        [Fact]
        public void Periodic_payments_are_added_changed_from_their_action_date_and_deleted()
        {
            foreach (var amount in new[] { 100m, 250m })
            {
                var added = _manager.GetNewPerPayRecord();
                added.Per_Pay[0].cpp_person = "G3P1";
                added.Per_Pay[0].cpp_amount = amount;
                _manager.UpdatePerPay(added);
            }
            var found = _manager.SearchPerPayByPerson("G3P1").VPer_Pay1;
            Assert.Equal(new[] { 100m, 250m }, found.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["cpp_amount"])));
            int id = Convert.ToInt32(found.Rows[1]["cpp_ID"]);
            var read = _manager.GetPerPayRecord(id);
            read.Per_Pay[0].cpp_amount = 300m;
            read.Per_Pay[0].cpp_date_lc = new DateTime(2026, 1, 31);
            _manager.UpdatePerPay(read);
            Assert.Throws<ServiceException>(() => _manager.UpdatePerPay(read));
            var changed = _manager.GetPerPayRecord(id).Per_Pay[0];
            Assert.Equal((300m, new DateTime(2026, 1, 31)), (changed.cpp_amount, changed.cpp_date_lc));

            var delete = new DeleteDataSet();
            delete.Delete.AddDeleteRow(id, read.Per_Pay[0].cpp_act_date, "G3");
            Assert.Throws<ServiceException>(() => _manager.DeletePerPay(delete));
            delete.Delete[0].act_date = changed.cpp_act_date;
            _manager.DeletePerPay(delete);
            Assert.Single(_manager.SearchPerPayByPerson("G3P1").VPer_Pay1.Rows);
            Assert.Throws<ServiceException>(() => _manager.GetPerPayRecord(id));
        }

        /// <summary>A pay of bank 'G3' in this payroll year (Parameters PP/YB) or the one before.</summary>
        private void Pay(string employee, int payNo, decimal gross, bool priorYear = false) =>
            _db.Execute("INSERT INTO Earn_Hist (ehp_bank, ehp_pay_no, ehp_emp_no, ehp_gross, ehp_tax, ehp_ded, ehp_nett, ehp_etp, ehp_ybd) VALUES ('G3', @no, @emp, @gross, 10, 0, "
                + "@gross - 10, 'N', (SELECT strftime('%Y-%m-%d %H:%M:%S.000', Par_Date, @year) FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB'))",
                ("@no", payNo), ("@emp", employee), ("@gross", gross), ("@year", priorYear ? "-1 year" : "+0 days"));

        [Fact]
        public void Earnings_summary_gives_each_payroll_year_with_its_fringe_benefits()
        {
            Employee("G3E1", "Gale");
            Pay("G3E1", 43001, 1000m);
            Pay("G3E1", 43002, 500m);
            Pay("G3E1", 43003, 700m, true);
            _manager.UpdateEmployeeFBT("G3E1", 120m, 80m);
            Assert.Equal((120m, 80m), (_manager.GetEmployeeFBT("G3E1", "C"), _manager.GetEmployeeFBT("G3E1", "P")));

            var years = _manager.SearchEarnSumByEmployee("G3E1", 0).EarningsSummary.Rows.Cast<DataRow>()
                .Select(r => $"{r["ees_year"]} {r["ees_pays"]} {Convert.ToDecimal(r["ees_gross"]):F2} {Convert.ToDecimal(r["ees_fbt"]):F2}");
            Assert.Equal(new[] { "C 2 1500.00 120.00", "P 1 700.00 80.00" }, years);
            Assert.Single(_manager.SearchEarnSumByEmployee("G3E1", 1).EarningsSummary.Rows);
            Assert.Throws<ServiceException>(() => _manager.GetEmployeeFBT("G3NONE", "C"));
        }

        [Fact]
        public void An_employee_paid_this_payroll_year_cannot_become_a_non_employee()
        {
            Employee("G3N1", "Nash");
            Employee("G3N2", "Noble");
            Pay("G3N1", 43011, 900m, true);
            Pay("G3N2", 43012, 400m);
            Assert.False(_manager.NonEmployeeValidations("G3N1", out var message));
            Assert.True(_manager.NonEmployeeValidations("G3N2", out message));
            Assert.Equal("Employee G3N2 has pays this payroll year.", message);
            Assert.True(_manager.NonEmployeeValidations("G3NONE", out message));
            Assert.Equal("Employee G3NONE was not found.", message);
        }
    }
}
