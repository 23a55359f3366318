namespace SolriVex.PracticeManagement.ApplicationService.Employee
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Collections;
    using System.Linq;
    using Dapper;
    using SolriVex.PracticeManagement;
    using SolriVex.PracticeManagement.ApplicationService.General;
    using SolriVex.PracticeManagement.ApplicationService.Resources;
    using SolriVex.PracticeManagement.ApplicationService.Parameters;
    using SolriVex.PracticeManagement.ApplicationService.Exception;
    using SolriVex.PracticeManagement.ApplicationService.Entity;

    //-----------------------------------------------------------------------------
    public class EmployeeManager : MarshalByRefObject
    {
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet GetEmpMasterRecord(
            string em_user_id)
        {
            // Passes true for errorIfAbsent, which the inner overload sends to the procedure as
            // "Y"; callers that want an empty set for a missing user must use the two-argument
            // overload with false.
            return this.GetEmpMasterRecord(em_user_id, true);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet GetEmpMasterRecord(
            string em_user_id,
            bool errorIfAbsent)
        {
            DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // The connection has to come back open, because a transaction is begun on it
                // straight away; if this call throws, dbConnection stays null and the finally
                // block skips the close.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                // A transaction is used even for this lookup, so the master row and the bank
                // accounts that the inner overload reads afterwards come from one unit of work on
                // one connection.
                tran = dbConnection.BeginTransaction();

                // The inner overload does all the database work on tran.Connection; its result
                // replaces the empty dataset created above, which only serves as the declared
                // value.
                dsEmployee = this.GetEmpMasterRecord(
                    em_user_id,
                    errorIfAbsent,
                    tran);

                // Commit ends the transaction before the finally block closes the connection; if
                // the inner call throws, this line is skipped and control goes to the rollback
                // below.
                tran.Commit();
            }
            catch (SystemException e)
            {
                // Attempt roll back
                try
                {
                    // tran is null if opening the connection failed; the exception from that is
                    // swallowed so the original error is what the caller sees.
                    tran.Rollback();
                }
                catch { }

                // Only SystemException and its subclasses are caught; each is wrapped in a
                // ServiceException with a fixed message and the original kept as the inner
                // exception, so callers handle one exception type for database failures.
                throw new ServiceException("Get employee master error", e);
            }

            finally
            {
                // Runs on success and on failure alike; the null test covers a CreateConnection
                // call that threw before anything was assigned to dbConnection.
                if (dbConnection != null)
                {
                    // The connection is closed only if it is still open; a failed open leaves
                    // nothing to close.
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }


            return dsEmployee;
        }
        //-------------------------------------------------------------------------
        internal DataSets.EmployeeDataSet GetEmpMasterRecord(
            string em_user_id,
            bool errorIfAbsent,
            IDbTransaction tran)
        {
            // Reads inside the caller's transaction and never commits, rolls back or closes
            // anything, so the caller owns the connection and its lifetime.
            DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_GetEmpMasterRecord");
            // The user id is the search key; the employee number used for the bank-account read
            // below is taken from the returned row, not from this argument.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_user_id", em_user_id));
            // The flag travels as the string "Y" or "N" rather than as a boolean; for example
            // false becomes "N".
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "p_error_if_absent",
                (errorIfAbsent ? "Y" : "N")));

            // The command takes its connection from the transaction, so callers pass only tran;
            // Transaction is set as well so the command runs inside that transaction rather than
            // beside it.
            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            // Fill runs the procedure and adds its first result set to the Employee table; with no
            // rows the table stays empty and the bank-account step below is skipped.
            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            adaptor.Fill(dsEmployee.Employee);

            // Bank accounts are looked up only when the master record came back; when the
            // procedure returns no row the set stays empty, unless errorIfAbsent makes the
            // procedure raise an error.
            if (dsEmployee.Employee.Count > 0)
            {
                // Bank accounts are read in the same transaction as the master record, so both
                // reflect the same state.
                dsEmployee = this.GetEmployeeBankAccounts(
                    dsEmployee.Employee[0].em_emp_no,
                    dsEmployee,
                    tran);
            }

            // The same dataset now holds the Employee row and, when one was found, that employee's
            // EmployeeBankAccounts rows.
            return dsEmployee;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet GetMasterRecord(
            string em_emp_no
            )
        {
            DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // Same open, begin, commit and close pattern as the user-id lookup; the key here
                // is the employee number and there is no flag for a missing record.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsEmployee = this.GetMasterRecord(
                    em_emp_no,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // Attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                // The message is the same as in the user-id lookup, so the inner exception is what
                // tells the two failures apart.
                throw new ServiceException("Get employee master error", e);
            }

            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }


            return dsEmployee;
        }
        //-------------------------------------------------------------------------
        internal DataSets.EmployeeDataSet GetMasterRecord(
            string em_emp_no,
            IDbTransaction tran)
        {
            // Fills three tables of one dataset in the caller's transaction: Employee,
            // EmployeeControl and EmployeeBankAccounts, in that order.
            DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_GetMasterRecord");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_emp_no", em_emp_no));

            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            // Each Fill call runs the procedure again on the same command and takes its first
            // result set, so the procedure runs twice, once for Employee and once for
            // EmployeeControl.
            adaptor.Fill(dsEmployee.Employee);
            adaptor.Fill(dsEmployee.EmployeeControl);

            // Unlike the lookup by user id, a missing employee here is always an error.
            if (dsEmployee.Employee.Rows.Count.Equals(0))
            {
                // The inner exception is null because no lower-level error occurred; the not-found
                // case is decided here from the empty Employee table, before any bank-account
                // read.
                throw new ServiceException("Employee master record not found", null);
            }
            // The bank accounts are looked up by the employee number argument, not by the
            // em_emp_no value in the returned row.
            dsEmployee = this.GetEmployeeBankAccounts(
                em_emp_no,
                dsEmployee,
                tran);

            return dsEmployee;
        }
        
        #region usp_pp_em_GetEmployyesForStpHealthCheck

        public DataSets.EmployeeDataSet GetEmployeesForStpHealthCheck()
        {
            // Takes no parameters; the rows come back through ExecuteSearch into the Employee
            // table, so the health-check list has the same shape as any other employee search.
            Sql.Statements.StoredProcStatement sp = null;
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_GetEmployyesForStpHealthCheck");
            return this.ExecuteSearch(sp);
        }

        #endregion
        //-------------------------------------------------------------------------
        internal DataSets.EmployeeDataSet GetEmployeeBankAccounts(
            string em_emp_no,
            DataSets.EmployeeDataSet ds,
            IDbTransaction tran)
        {
            // Adds rows to the EmployeeBankAccounts table of the dataset it is given and returns
            // that same instance, so callers that reassign the result still hold one dataset.
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;
            
            sp = new Sql.Statements.StoredProcStatement("usp_pp_emb_GetBankAccountsByEmpNo");
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "p_emb_emp_no",
                em_emp_no));

            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            // Calling this twice on one dataset adds the accounts a second time unless the table
            // has a primary key, in which case Fill refreshes the matching rows instead.
            adaptor.Fill(ds.EmployeeBankAccounts);
           
            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet GetNewEmployeeRecord()
        {
            DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // The inner overload builds the blank row in memory; the only database work it
                // does is the sequence call, which runs on this transaction and is made permanent
                // by the commit below.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsEmployee = this.GetNewEmployeeRecord(
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // Attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Get employee number error", e);
            }

            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }


            return dsEmployee;
        }
        //-------------------------------------------------------------------------
        internal DataSets.EmployeeDataSet GetNewEmployeeRecord(
            IDbTransaction tran)
        {
            // Builds one blank Employee row in memory; nothing is inserted until the dataset is
            // passed to UpdateEmpMaster.
            DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
            DataSets.EmployeeDataSet.EmployeeRow drEmployee = null;

            ParametersManager pm = new ParametersManager();
            // The file number is taken from the "SF" sequence inside the caller's transaction; if
            // that transaction rolls back, the sequence change rolls back with it.
            int fileNo = pm.GetNextSequenceNumber("SF", tran);

            // The defaults below give a blank employee that can be bound to a form: empty strings
            // rather than nulls, all dates unset, and the whole GL split at 100 percent on the
            // first account.
            drEmployee = dsEmployee.Employee.NewEmployeeRow();
            // An em_id of 0 marks a record not yet saved.
            drEmployee.em_id = 0;
            drEmployee.em_emp_no = "";
            drEmployee.em_ch_name = "";
            drEmployee.em_surname = "";
            drEmployee.em_add1 = "";
            drEmployee.em_add2 = "";
            drEmployee.em_post_code = "";
            drEmployee.em_phone = "";
            drEmployee.em_add3 = "";
            drEmployee.em_state = "";
            drEmployee.em_country_code = "";
            drEmployee.em_country = "";
            drEmployee.em_br_dept = "";
            drEmployee.em_position = "";
            drEmployee.em_sex = "N";
            drEmployee.em_ms = "N";
            drEmployee.em_next_kin = "";
            // Each Set...Null call stores DBNull in the column, so the matching Is...Null test in
            // UpdateEmpMaster is true and the procedure receives DBNull for that date.
            drEmployee.Setem_birth_daNull();
            drEmployee.Setem_hire_daNull();
            drEmployee.em_method = "Q";
            drEmployee.em_period = "1";
            drEmployee.em_units = 40;
            drEmployee.em_cl = "F";
            drEmployee.Setem_term_daNull();
            drEmployee.em_term_reas = "";
            drEmployee.em_tax_scale = "2";
            drEmployee.em_rate = 0;
            drEmployee.em_salary = 0;
            drEmployee.em_tax_no = "";
            drEmployee.em_zone_all = 0;
            drEmployee.em_dep_all = 0;
            drEmployee.em_med_cd = "N";
            drEmployee.em_act_usr = "";
            drEmployee.em_act_date = DateTime.Now;
            drEmployee.em_rdo_hrs = 0;
            drEmployee.em_rdo_amt = 0;
            drEmployee.em_gc = "N";
            drEmployee.em_er_sup = 0;
            drEmployee.em_ee_sup = 0;
            drEmployee.em_job_class = "";
            // The file number is the only value here that comes from the database; every other
            // column is a fixed default or the current time.
            drEmployee.em_file_no = fileNo;
            drEmployee.em_user_id = "";
            drEmployee.em_benefits = "";
            drEmployee.Setem_sal_eff_dateNull();
            drEmployee.em_email_address = "";
            drEmployee.em_mobile_no = "";
            drEmployee.em_kin_add1 = "";
            drEmployee.em_kin_add2 = "";
            drEmployee.em_kin_postcode = "";
            drEmployee.em_kin_prv = "";
            drEmployee.em_kin_bus = "";
            drEmployee.em_kin_mobile = "";
            drEmployee.em_super_no = "";
            drEmployee.em_fund_no = "";
            drEmployee.em_gl_acct2 = "";
            drEmployee.em_gl_acct3 = "";
            drEmployee.em_gl_acct4 = "";
            drEmployee.em_gl_acct5 = "";
            // The five GL percentages are set up to total 100 (100 + 0 + 0 + 0 + 0).
            drEmployee.em_gl_pc = 100;
            drEmployee.em_gl_pc2 = 0;
            drEmployee.em_gl_pc3 = 0;
            drEmployee.em_gl_pc4 = 0;
            drEmployee.em_gl_pc5 = 0;
            drEmployee.em_gl_acct = "";
            drEmployee.em_award = "";
            drEmployee.em_super_agree = "N";
            drEmployee.em_re_employ = "";
            drEmployee.em_sacrifice = 0;
            drEmployee.em_super_gl_acct = "";
            // em_image_folio is not set here and keeps its column default; UpdateEmpMaster tests
            // it for null before reading it, so an unset value is sent as DBNull.
            drEmployee.em_sec_level = "";

            // The new row is Added, so UpdateEmpMaster sends it with the "Add" action.
            dsEmployee.Employee.Rows.Add(drEmployee);

            return dsEmployee;
        }
        //-------------------------------------------------------------------------
        private DataSets.EmployeeDataSet ExecuteSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Shared by the employee searches: it runs the given statement on a fresh connection
            // with no transaction and fills only the Employee table of a new dataset.
            DataSets.EmployeeDataSet ds = new DataSets.EmployeeDataSet();
            IDbConnection dbConnection = null;

            try
            {
                // Each search opens and closes its own connection; nothing is kept between calls.
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                // No Transaction is set, since the search runs alone on a connection with no
                // transaction begun.
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                // Only the first result set is read into Employee; the other tables stay empty, so
                // for example EmployeeBankAccounts is never filled by a search.
                adaptor.Fill(ds.Employee);
            }
            catch (SystemException e)
            {
                // Failures from opening the connection, building the adapter or filling are all
                // reported with this one message and the original as inner exception.
                throw new ServiceException(
                    "Employee search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            // Returned after the finally block has closed the connection; the rows stay usable
            // because a DataSet holds its data in memory.
            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByEmployeeNos(
            string em_emp_nos,
            string secLevels,
            string actUser,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;

            // The employee numbers arrive as one string and are passed unchanged; any splitting of
            // the list is left to the procedure.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByEmployeeNos");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_emp_nos", em_emp_nos));
            // Security levels, acting user and record limit are passed through untouched; no
            // filtering or limit is applied in this class.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByEmployeeNo(
            string em_emp_no,
            string secLevels,
            string actUser,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;

            // Same four-parameter shape as the list search, with a single employee number in place
            // of the list.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByEmployeeNo");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_emp_no", em_emp_no));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));
            
            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByEmpNumber(string em_emp_no)
        {
            Sql.Statements.StoredProcStatement sp = null;
            
            // Takes only the employee number, with no security levels, acting user or record
            // limit.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByEmpNumber");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_emp_no", em_emp_no));
            
            return this.ExecuteSearch(sp);
        }
        /// <summary>
        /// The resource number is bound to the parameter named p_user_id; the rows land in the
        /// Employee table like every other search that goes through ExecuteSearch.
        /// </summary>
        public DataSets.EmployeeDataSet SearchByResourceNo(
            string res_no)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByResNo");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_user_id", res_no));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchBySurname(
            string em_surname,
            string secLevels,
            string actUser,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;
            
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchBySurname");
            // Surname search takes the same security, user and limit arguments as the
            // employee-number searches; how the surname is matched is decided by the procedure.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_surname", em_surname));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByBranch(
            string em_br_dept,
            string secLevels,
            string actUser,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;
            
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByBranch");
            // The branch or department value is compared by the procedure; the security, user and
            // limit arguments are passed as in the other searches.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_br_dept", em_br_dept));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByLedger(
            string ledger,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByLedger");
            // Ledger search has only a ledger and a record limit; no security levels or acting
            // user go with it.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ledger", ledger));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByTerminated(
            DateTime from,
            DateTime to,
            string secLevels,
            string actUser,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByTerminated");
            // The range ends are sent as given; whether they are inclusive is decided by the
            // procedure, and a from date later than the to date is not checked here.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_terminated_from", from));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_terminated_to", to));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByPayPeriod(
            string ledger,
            string em_period1,
            string em_period2,
            string em_period3,
            string em_period4,
            string em_period5,
            bool includeTerminated)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByPayPeriods");
            // Each of the five period slots is sent as its own parameter, whatever the caller
            // passes in it, together with the ledger.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ledger", ledger));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_period1", em_period1));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_period2", em_period2));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_period3", em_period3));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_period4", em_period4));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_period5", em_period5));
            // The terminated flag is encoded as "Y" or "N"; for example true gives "Y".
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_include_terminated", (includeTerminated ? "Y" : "N")));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByAttributes(
            bool not1,
            string rea_type1,
            string rea_attr1,
            bool selected2,
            AttributeCondition condition2,
            bool not2,
            string rea_type2,
            string rea_attr2,
            bool selected3,
            AttributeCondition condition3,
            bool not3,
            string rea_type3,
            string rea_attr3,
            string secLevels,
            string actUser,
            int max_records)
        {
            // This overload always includes terminated employees.
            return this.SearchByAttributes(not1,
            rea_type1,
            rea_attr1,
            selected2,
            condition2,
            not2,
            rea_type2,
            rea_attr2,
            selected3,
            condition3,
            not3,
            rea_type3,
            rea_attr3,
            true,
            secLevels,
            actUser,
            max_records);

        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByHistory(
            DateTime from,
            DateTime to,
            string type,
            string code,
            string secClass,
            string actUser,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;

            // The history type and code, the date range, security class, user and limit are all
            // sent; secClass goes to the same p_sec_levels parameter the other searches use.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByHistory");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_type", type));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_code", code));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_date_from", from));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_date_to", to));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secClass));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchByAttributes(
            bool not1,
            string rea_type1,
            string rea_attr1,
            bool selected2,
            AttributeCondition condition2,
            bool not2,
            string rea_type2,
            string rea_attr2,
            bool selected3,
            AttributeCondition condition3,
            bool not3,
            string rea_type3,
            string rea_attr3,
            bool includeTerminated,
            string secLevels,
            string actUser,
            int max_records)
        {
            // Works in two stages: a skills search on resources gives a list of resource numbers,
            // which then limits the employee search.
            ResourcesManager rm = new ResourcesManager();
            DataSets.ResourcesDataSet ds = new DataSets.ResourcesDataSet();
            string resNos = "";

            // First perform the attribute search on resources
            // to obtain sub-set of resources to search
            try
            {
                // max_records is passed only to this resource search; the employee search further
                // down receives no record limit.
                ds = rm.SearchBySkills(
                    not1,
                    rea_type1,
                    rea_attr1,
                    selected2,
                    condition2,
                    not2,
                    rea_type2,
                    rea_attr2,
                    selected3,
                    condition3,
                    not3,
                    rea_type3,
                    rea_attr3,
                      max_records

                    );
                // Each row is cast to the typed ResourcesRow so re_res_no can be read by name;
                // numbers are joined in the order the resource search returned them.
                foreach (DataRow row in ds.Resources.Rows)
                {
                    DataSets.ResourcesDataSet.ResourcesRow resource =
                        (DataSets.ResourcesDataSet.ResourcesRow)row;

                    string resNo = resource.re_res_no;

                    // Resource numbers are joined into one comma-separated list, for example
                    // "R1,R2,R3".
                    if (resNos == "")
                    {
                        resNos = resNo;
                    }
                    else
                    {
                        resNos += "," + resNo;
                    }
                }
            }
            catch (SystemException e)
            {
                // Only failures of the resource stage are wrapped here; failures of the employee
                // stage are wrapped by ExecuteSearch with the same message.
                throw new ServiceException(
                    "Employee search error",
                    e);
            }


            // When no resource matches the attribute search, an empty set is returned without
            // calling the employee search.
            if (resNos == "")
            {
                // Empty set, nothing to search so return
                DataSets.EmployeeDataSet dsEmployee = new DataSets.EmployeeDataSet();
                return dsEmployee;
            }

            // Now search employees using resNos / user_ids
            Sql.Statements.StoredProcStatement sp = null;

            // The joined list, for example "R1,R2,R3", goes to the procedure as p_users; splitting
            // it is left to the procedure.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_em_SearchByResources");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_users", resNos));
            // includeTerminated is sent as "Y" or "N"; the overload without that argument always
            // passes true, so it sends "Y".
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_includeTerminated", (includeTerminated ? "Y" : "N")));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_act_user", actUser));

            // The employee stage runs on a new connection opened by ExecuteSearch and fills only
            // the Employee table.
            return this.ExecuteSearch(sp);

        }
        //-------------------------------------------------------------------------
        public void TransferEmployee(
            string oldEmployeeNo,
            string newEmployeeNo,
            string loginUser)
        {
            Sql.Statements.StoredProcStatement sp = null;
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // The whole transfer is one procedure call inside one transaction; the commit
                // happens only if the procedure returns without error.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                sp = new Sql.Statements.StoredProcStatement("srvupd_emp_mast2");
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_em_emp_no", oldEmployeeNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_new_emp_no", newEmployeeNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_login_user", loginUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;
                cmd.Transaction = tran;

                // No result is read back; success is signalled only by the absence of an
                // exception.
                Sql.SqlManager.ExecuteNonQuery(cmd);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // Attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Unable to transfer employee", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        public void UpdateEmpMaster(
            string actUser,
            DataSets.EmployeeDataSet dsEmployee)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // One transaction covers the employee rows and the bank-account rows saved by the
                // inner overload, so a failure on any row leaves none of them written.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                // No AcceptChanges is called, so after the call the rows keep their Added or
                // Modified states; an Added row also keeps the save time written into em_act_date.
                this.UpdateEmpMaster(
                    actUser,
                    dsEmployee,
                    tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update employee record",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        public void UpdateEmpMaster(
            string actUser,
            DataSets.EmployeeDataSet dsEmployee,
            DataSets.StandardAllowDeductDataSet dsDeductions)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                // dsEmployee.Employee[0] is read after this call for the deductions; an empty
                // Employee table throws IndexOutOfRangeException, a SystemException, which is
                // wrapped below.
                this.UpdateEmpMaster(
                    actUser,
                    dsEmployee,
                    tran);

                // The master record is saved first so that the deductions are written against it
                // in the same transaction.
                this.UpdateStandardDeductions(
                    actUser,
                    dsEmployee.Employee[0].em_emp_no,
                    dsDeductions,
                    tran);

                // This single commit covers both the employee save and the deduction save.
                tran.Commit();
            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update employee record",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        public void UpdateEmpSuper(
            string ids,
            string dates,
            decimal super,
            string actUser)
        {
            Sql.Statements.StoredProcStatement sp = null;
            // The connection is created outside the try block, so a failure to open it is not
            // wrapped in ServiceException and the finally block does not run.
            IDbConnection dbConnection = Sql.SqlManager.CreateConnection(true);

            try
            {
                // The ids and dates are passed as delimited lists, so one call updates many
                // employees; it runs without a transaction.
                sp = new Sql.Statements.StoredProcStatement("usp_pp_em_UpdateSuper");
                sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_ids", ids));
                sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_act_dates", dates));
                // The same super amount and acting user apply to every id in the list.
                sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_er_sup", super));
                sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_act_usr", actUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;
                // Runs through the command's own ExecuteNonQuery rather than
                // SqlManager.ExecuteNonQuery, which the other writes in this class use.
                cmd.ExecuteNonQuery();
            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Unable to update employees",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdateEmpMaster(
            string actUser,
            DataSets.EmployeeDataSet dsEmployee,
            IDbTransaction tran)
        {
            // Saves every Added or Modified Employee row, then every changed bank-account row, all
            // on the caller's transaction; it neither commits nor accepts changes.
            string action = "";
            Sql.Statements.StoredProcStatement sp = null;
            IDbCommand cmd = null;

            // The loop body changes column values only, never the Rows collection itself, so the
            // enumeration stays valid while rows are stamped.
            foreach (DataSets.EmployeeDataSet.EmployeeRow dr in dsEmployee.Employee.Rows)
            {
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        // The act date of a new employee is stamped when it is saved, replacing
                        // the value set when the blank record was made.
                        dr.em_act_date = DateTime.Now;
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        // only interested in added or modified rows
                        continue;
                }

                // The switch above has already skipped all other states, so this check only guards
                // against an empty action.
                if (action.Length.Equals(0)) continue;

                // A new statement is built for each row, so parameters from the previous row are
                // never carried over.
                sp = new Sql.Statements.StoredProcStatement("gsp_pp_em_Update");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_action",
                    action));
                // For an Added row this is the save time just stamped; for a Modified row it is
                // the act date the row already held, passed back unchanged.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_act_date",
                    dr.em_act_date));
                // The acting user comes from the method argument, not from the row's em_act_usr,
                // so the caller of the save is the one recorded.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_act_usr",
                    actUser));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_add1",
                    dr.em_add1));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_add2",
                    dr.em_add2));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_add3",
                    dr.em_add3));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_state",
                    dr.em_state));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_country_code",
                    dr.em_country_code));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_country",
                    dr.em_country));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_award",
                    dr.em_award));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_benefits",
                    dr.em_benefits));
                // Nullable date columns throw when read while null, so each one is tested first
                // and sent as DBNull.
                if (dr.Isem_birth_daNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_birth_da",
                        DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_birth_da",
                        dr.em_birth_da));
                }
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_br_dept",
                    dr.em_br_dept));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_ch_name",
                    dr.em_ch_name));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_cl",
                    dr.em_cl));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_dep_all",
                    dr.em_dep_all));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_ee_sup",
                    dr.em_ee_sup));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_email_address",
                    dr.em_email_address));
                // em_emp_no is sent as it stands in the row; for a new record it is whatever the
                // caller filled in over the blank default.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_emp_no",
                    dr.em_emp_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_er_sup",
                    dr.em_er_sup));
                // The file number taken from the sequence when the blank record was made is sent
                // on every save of the row.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_file_no",
                    dr.em_file_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_fund_no",
                    dr.em_fund_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gc",
                    dr.em_gc));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_acct",
                    dr.em_gl_acct));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_acct2",
                    dr.em_gl_acct2));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_acct3",
                    dr.em_gl_acct3));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_acct4",
                    dr.em_gl_acct4));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_acct5",
                    dr.em_gl_acct5));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_pc",
                    dr.em_gl_pc));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_pc2",
                    dr.em_gl_pc2));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_pc3",
                    dr.em_gl_pc3));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_pc4",
                    dr.em_gl_pc4));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_gl_pc5",
                    dr.em_gl_pc5));
                if (dr.Isem_hire_daNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_hire_da",
                        DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_hire_da",
                        dr.em_hire_da));
                }
                // em_id is 0 for a record made by GetNewEmployeeRecord; for a Modified row it
                // identifies the stored employee.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_id",
                    dr.em_id));
                if (dr.Isem_image_folioNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_image_folio",
                         DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_image_folio",
                        dr.em_image_folio));
                }
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_job_class",
                    dr.em_job_class));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_kin_add1",
                    dr.em_kin_add1));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_kin_add2",
                    dr.em_kin_add2));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_kin_bus",
                    dr.em_kin_bus));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_kin_mobile",
                    dr.em_kin_mobile));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_kin_postcode",
                    dr.em_kin_postcode));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_kin_prv",
                    dr.em_kin_prv));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_med_cd",
                    dr.em_med_cd));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_method",
                    dr.em_method));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_mobile_no",
                    dr.em_mobile_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_ms",
                    dr.em_ms));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_next_kin",
                    dr.em_next_kin));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_period",
                    dr.em_period));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_phone",
                    dr.em_phone));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_position",
                    dr.em_position));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_post_code",
                    dr.em_post_code));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_rate",
                    dr.em_rate));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_rdo_amt",
                    dr.em_rdo_amt));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_rdo_hrs",
                    dr.em_rdo_hrs));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_re_employ",
                    dr.em_re_employ));
                if (dr.Isem_sal_eff_dateNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_sal_eff_date",
                        DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_sal_eff_date",
                        dr.em_sal_eff_date));
                }
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_salary",
                    dr.em_salary));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_sex",
                    dr.em_sex));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_super_agree",
                    dr.em_super_agree));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_super_no",
                    dr.em_super_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_surname",
                    dr.em_surname));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_tax_no",
                    dr.em_tax_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_tax_scale",
                    dr.em_tax_scale));
                if (dr.Isem_term_daNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_term_da",
                        DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_em_term_da",
                        dr.em_term_da));
                }
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_term_reas",
                    dr.em_term_reas));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_units",
                    dr.em_units));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_user_id",
                    dr.em_user_id));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_zone_all",
                    dr.em_zone_all));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_sacrifice",
                    dr.em_sacrifice));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_super_gl_acct",
                    dr.em_super_gl_acct));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_sec_level",
                    dr.em_sec_level));

                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_em_cessation_type",dr.em_cessation_type));
                // The command takes the transaction's connection, as in the reads, so each row's
                // call joins the caller's transaction.
                cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                // A failure on any row throws out of the loop; rows already sent stay pending in
                // the transaction until the caller rolls back.
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }

            // Bank accounts are saved after the employee rows and take their employee number from
            // the first employee row, not from the account row.
            foreach (DataRow rw in dsEmployee.EmployeeBankAccounts.Rows)
            {
                // Each row is cast to the typed bank-account row; the switch below handles Added,
                // Modified and Deleted, and Unchanged rows match no case and send nothing.
                DataSets.EmployeeDataSet.EmployeeBankAccountsRow dw =
                    (DataSets.EmployeeDataSet.EmployeeBankAccountsRow)rw;

                action = "";

                // The state is copied so it can be promoted to Added below without touching the
                // row itself.
                DataRowState rowState = dw.RowState;

                // Rows inserted and then edited are still new.
                if (rowState == DataRowState.Modified && dw.emb_id < 1)
                {
                    rowState = DataRowState.Added;
                }

                switch (rowState)
                {
                    case DataRowState.Added:
                        // Adds and modifies call the same procedure and differ only in the action
                        // string and the act date sent.
                        sp = new Sql.Statements.StoredProcStatement("gsp_pp_emb_Update");
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_action",
                            "Add"));
                        // A new account gets the current time as its act date; the row's own
                        // emb_act_date is not sent.
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_act_date",
                            DateTime.Now));
                        // The acting user comes from the row here, not from the actUser argument
                        // used for the employee rows.
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_act_user",
                            dw.emb_act_user));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_acct",
                            dw.emb_db_acct));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_amount",
                            dw.emb_db_amount));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_bank",
                            dw.emb_db_bank));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_branch",
                            dw.emb_db_branch));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_name",
                            dw.emb_db_name));
                        // The account is always saved under the first employee in the set,
                        // whatever its own employee number is.
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_emp_no",
                            dsEmployee.Employee[0].em_emp_no));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_id",
                            dw.emb_id));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_seq",
                            dw.emb_seq));

                        cmd = sp.Command;
                        cmd.Connection = tran.Connection;
                        cmd.Transaction = tran;
                        Sql.SqlManager.ExecuteNonQuery(cmd);

                        break;

                    case DataRowState.Modified:

                        sp = new Sql.Statements.StoredProcStatement("gsp_pp_emb_Update");
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_action",
                            "Modify"));
                        // Unlike the add, the modify sends the act date already in the row.
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_act_date",
                            dw.emb_act_date));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_act_user",
                            dw.emb_act_user));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_acct",
                            dw.emb_db_acct));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_amount",
                            dw.emb_db_amount));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_bank",
                            dw.emb_db_bank));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_branch",
                            dw.emb_db_branch));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_db_name",
                            dw.emb_db_name));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_emp_no",
                            dsEmployee.Employee[0].em_emp_no));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_id",
                            dw.emb_id));
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_emb_seq",
                            dw.emb_seq));

                        cmd = sp.Command;
                        cmd.Connection = tran.Connection;
                        cmd.Transaction = tran;
                        Sql.SqlManager.ExecuteNonQuery(cmd);
                        break;

                    case DataRowState.Deleted:
                        // A Deleted row throws when its fields are read, so its changes are
                        // rejected first to read back the original id and act date.
                        dw.RejectChanges();
                        // Rows with no database id were never saved, so there is nothing to delete
                        // for them.
                        if (dw.emb_id >= 1)
                        {
                            // GetDeleteDataSet is given the id, the act date and actUser, and its
                            // DeleteDataSet result goes to the internal delete overload, which
                            // makes one gsp_pp_emb_Delete call per Delete row on this same
                            // transaction.
                            this.DeleteEmployeeBankAccount(
                                GeneralManager.GetDeleteDataSet(
                                dw.emb_id,
                                dw.emb_act_date,
                                actUser),
                                tran);
                        }
                        // After RejectChanges the row is Unchanged and stays in the table, so
                        // saving the same dataset again sends nothing more for it.
                        break;
                }
            }
        }
        //-------------------------------------------------------------------------
        public DataSets.FormsDataSet GetPrintData(
            string list)
        {
            // Print data comes back in the generic FormsDataSet.FormData table; the list string is
            // passed unchanged to the procedure.
            IDbConnection dbConnection = Sql.SqlManager.CreateConnection(true);
            DataSets.FormsDataSet dsForms = new DataSets.FormsDataSet();

            try
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement("srvpp_print_employee");
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_list", list));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(dsForms.FormData);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get employee print data error", e);
            }
            finally
            {
                // The connection is created before the try block, so it is never null here.
                dbConnection.Close();
            }
            return dsForms;
        }

        /// <summary>
        /// Resolve employee number to file number.
        /// </summary>
        public int ResolveEmployeeNo(string employeeNo)
        {
            // The connection is opened before the try block, so a failure to open is not wrapped;
            // once inside, the finally block always closes it.
            IDbConnection dbConnection = Sql.SqlManager.CreateConnection(true);

            try
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement("usp_pp_em_ResolveEmployeeNo");
                sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_emp_no", employeeNo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;


                // The scalar is parsed as an int; a null or non-numeric result throws and is
                // reported as a ServiceException.
                int fileNo = int.Parse(Sql.SqlManager.ExecuteScalar(cmd).ToString());

                // For example a scalar of 57 becomes "57" through ToString and then 57 through
                // int.Parse.
                return fileNo;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to resolve file number for employee", e);
            }
            finally
            {
                dbConnection.Close();
            }

        }

        /// <summary>
        /// Resolve file number to employee number.
        /// </summary>
        public string ResolveFileNo(int fileNo)
        {
            // Reverse of ResolveEmployeeNo: the file number goes in and the employee number comes
            // back as text.
            IDbConnection dbConnection = Sql.SqlManager.CreateConnection(true);

            try
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement("usp_pp_em_ResolveFileNo");
                sp.Parameters.Add(new Sql.Tokens.Parameter("p_em_file_no", fileNo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;


                object employeeNo = Sql.SqlManager.ExecuteScalar(cmd);

                string no
                    = "";
                // A file number with no employee gives an empty string rather than null.
                if (employeeNo != null)
                {
                    // A DBNull scalar also ends as an empty string, because DBNull's ToString
                    // returns an empty string.
                    no = employeeNo.ToString();
                }

                return no;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to resolve file number for employee", e);
            }
            finally
            {
                dbConnection.Close();
            }

        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet GetEmployeeHisRecord(int eh_id)
        {
            DataSets.EmployeeDataSet dsEmployeeHis = new DataSets.EmployeeDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // A transaction wraps this single read, matching the other Get...Record methods.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsEmployeeHis = this.GetEmployeeHisRecord(
                    eh_id,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Get employee history error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsEmployeeHis;
        }
        //-------------------------------------------------------------------------
        internal DataSets.EmployeeDataSet GetEmployeeHisRecord(
            int eh_id,
            IDbTransaction tran)
        {
            // Fills only EmployeeHistory; the Employee and bank tables of the returned dataset
            // stay empty.
            DataSets.EmployeeDataSet dsEmployeeHis = new DataSets.EmployeeDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_eh_GetEmployeeHisRecord");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_id", eh_id));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            adaptor.Fill(dsEmployeeHis.EmployeeHistory);

            // Exactly one row is required; none or several both count as not found.
            if (dsEmployeeHis.EmployeeHistory.Rows.Count != 1)
            {
                throw new ServiceException("Employee history record not found", null);
            }

            return dsEmployeeHis;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet GetNewEmployeeHisRecord()
        {
            // Builds a blank history row in memory without any database call; the row is in the
            // Added state, so UpdateEmployeeHis sends it as "Add".
            DataSets.EmployeeDataSet.EmployeeHistoryRow drEmployeeHis = null;

            DataSets.EmployeeDataSet dsEmployeeHis = new DataSets.EmployeeDataSet();
            drEmployeeHis = dsEmployeeHis.EmployeeHistory.NewEmployeeHistoryRow();
            drEmployeeHis.eh_act_date = DateTime.Now;
            drEmployeeHis.eh_act_usr = "";
            drEmployeeHis.eh_code = "";
            // eh_date takes DateTime.Today, which has no time part, whereas eh_act_date above
            // holds the full current time.
            drEmployeeHis.eh_date = DateTime.Today;
            drEmployeeHis.eh_emp_no = "";
            // An eh_ID of 0 marks a history row not yet saved.
            drEmployeeHis.eh_ID = 0;
            drEmployeeHis.eh_nar = "";
            drEmployeeHis.eh_type = "";
            drEmployeeHis.eh_provider = "";
            drEmployeeHis.eh_units = 0;
            dsEmployeeHis.EmployeeHistory.Rows.Add(drEmployeeHis);

            return dsEmployeeHis;
        }
        //-------------------------------------------------------------------------
        private DataSets.EmployeeDataSet ExecuteEmployeeHisSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Runs a history search on its own connection, without a transaction, into the
            // EmployeeHistory table only.
            DataSets.EmployeeDataSet ds = new DataSets.EmployeeDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.EmployeeHistory);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Leave search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeDataSet SearchEmployeeHisByDate(
            string eh_emp_no,
            string typeMask,
            DateTime eh_date)
        {
            Sql.Statements.StoredProcStatement sp = null;

            // The type is wrapped in '%' so the procedure can match it as a substring; an empty
            // typeMask becomes "%%" and matches every type.
            typeMask = "%" + typeMask + "%";

            // A null typeMask also becomes "%%", since string concatenation treats null as empty;
            // for example "SK" becomes "%SK%".
            sp = new Sql.Statements.StoredProcStatement("usp_pp_eh_SearchByDate");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_emp_no", eh_emp_no));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_type", typeMask));
            // The single date is passed as is; whether it acts as a start, end or exact match is
            // up to the procedure.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_eh_date", eh_date));

            return this.ExecuteEmployeeHisSearch(sp);
        }
        //-------------------------------------------------------------------------
        public void UpdateEmployeeHis(
            DataSets.EmployeeDataSet dsEmployeeHis)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // All history rows are saved in one transaction; a failure on any row undoes the
                // rows already sent.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.UpdateEmployeeHis(
                    dsEmployeeHis,
                    tran);

                tran.Commit();

            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update employee history",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdateEmployeeHis(
            DataSets.EmployeeDataSet dsEmployeeHis,
            IDbTransaction tran)
        {
            // A null table ends the call at once with nothing written.
            if (dsEmployeeHis.EmployeeHistory == null) return;

            // Deleted and Unchanged rows send nothing here; this class removes history rows only
            // through DeleteEmpHistory.
            foreach (DataRow row in dsEmployeeHis.EmployeeHistory.Rows)
            {
                DataSets.EmployeeDataSet.EmployeeHistoryRow dr =
                    (DataSets.EmployeeDataSet.EmployeeHistoryRow)row;

                string action = "";

                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        // A new history row gets its act date when saved, not when it was created.
                        dr.eh_act_date = DateTime.Now;
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("gsp_pp_eh_Update");

                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_action", action));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_act_date", dr.eh_act_date));
                // The acting user is taken from the row, since this method has no user argument.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_act_usr", dr.eh_act_usr));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_code", dr.eh_code));
                // The date is read through the untyped indexer, so a null date is sent as DBNull
                // instead of throwing.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_date", dr["eh_date"]));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_emp_no", dr.eh_emp_no));
                // eh_ID is 0 for a row made by GetNewEmployeeHisRecord.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_id", dr.eh_ID));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_nar", dr.eh_nar));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_provider", dr.eh_provider));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_type", dr.eh_type));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_eh_units", dr.eh_units));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }

        //-------------------------------------------------------------------------
        public void DeleteEmpHistory(
            DataSets.DeleteDataSet dds)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // Deletes all listed history rows in one transaction, so either every listed row
                // goes or none does.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.DeleteEmpHistory(
                    dds,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Delete employee history error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void DeleteEmpHistory(
            DataSets.DeleteDataSet dds,
            IDbTransaction tran)
        {
            // One procedure call per Delete row, each carrying that row's act date, acting user
            // and id; an empty Delete table makes no calls and the caller still commits.
            foreach (DataSets.DeleteDataSet.DeleteRow deleteRow in dds.Delete.Rows)
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement(
                    "gsp_pp_eh_Delete");

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_action",
                    "Delete"));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_eh_act_date",
                    deleteRow.act_date));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_eh_act_usr",
                    deleteRow.act_user));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_eh_id",
                    deleteRow.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }
        //-------------------------------------------------------------------------
        public DataSets.FormsDataSet PrintEmployeeHistory(
            string EmpNoFrom,
            string EmpNoTo,
            string HistoryType,
            DateTime DateFrom,
            DateTime DateTo)
        {
            // Fills FormData with the history report for an employee range, a history type and a
            // date range; no transaction is used.
            DataSets.FormsDataSet dsForms = new DataSets.FormsDataSet();
            IDbConnection dbConnection = null;

            try
            {
                Sql.Statements.StoredProcStatement sp = null;

                dbConnection = Sql.SqlManager.CreateConnection(true);

                sp = new Sql.Statements.StoredProcStatement("srvpp_ppcdp");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_emp_nof",
                    EmpNoFrom));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_emp_not",
                    EmpNoTo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_type",
                    HistoryType));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_datef",
                    DateFrom));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_datet",
                    DateTo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(dsForms.FormData);

            }
            catch (SystemException e)
            {
                throw new ServiceException("Print receipt", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsForms;
        }
        //-------------------------------------------------------------------------
        public DataSets.LeaveRegDataSet GetNewLeaveRegRecord()
        {
            // Builds a blank leave register row in memory; nothing is read from or written to the
            // database.
            DataSets.LeaveRegDataSet.LeaveRegisterRow drLeaveReg = null;

            DataSets.LeaveRegDataSet dsLeaveReg = new DataSets.LeaveRegDataSet();
            drLeaveReg = dsLeaveReg.LeaveRegister.NewLeaveRegisterRow();
            drLeaveReg.elr_act_date = DateTime.Now;
            drLeaveReg.elr_act_usr = "";
            drLeaveReg.elr_bal_lv = 0;
            drLeaveReg.elr_bank = "";
            // elr_date is today's date without a time part; elr_act_date above holds the current
            // time and is stamped again when UpdateLeaveReg saves the row.
            drLeaveReg.elr_date = DateTime.Today;
            drLeaveReg.elr_emp_no = "";
            drLeaveReg.elr_hours = 0;
            // elr_ID 0 marks a leave row not yet saved.
            drLeaveReg.elr_ID = 0;
            drLeaveReg.elr_nar = "";
            drLeaveReg.elr_pay_no = 0;
            // A new leave entry starts with transaction type "T" and leave type "LA".
            drLeaveReg.elr_tr_type = "T";
            drLeaveReg.elr_type = "LA";
            drLeaveReg.elr_audit_no = 0;
            drLeaveReg.elr_amount = 0;
            dsLeaveReg.LeaveRegister.Rows.Add(drLeaveReg);

            return dsLeaveReg;
        }
        //-------------------------------------------------------------------------
        public DataSets.LeaveRegDataSet SearchLeaveRegByEmpNumber(
            string elr_emp_no,
            string leaveType,
            DateTime leaveDate)
        {
            DataSets.LeaveRegDataSet dsLeaveReg = new DataSets.LeaveRegDataSet();
            IDbConnection dbConnection = null;

            try
            {
                Sql.Statements.StoredProcStatement sp = null;

                // The statement is built before the connection is opened; nothing is sent until
                // Fill runs.
                sp = new Sql.Statements.StoredProcStatement("usp_pp_elr_SearchByEmpNumber");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_emp_no",
                    elr_emp_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_type",
                    leaveType));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_date",
                    leaveDate));
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                // Fills only LeaveRegister; no transaction is used for this read.
                adaptor.Fill(dsLeaveReg.LeaveRegister);
            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Leave search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsLeaveReg;
        }
        //-------------------------------------------------------------------------
        public void UpdateLeaveReg(
            DataSets.LeaveRegDataSet dsLeaveReg)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // All leave rows are saved in one transaction, so a failure on any row undoes the
                // others.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.UpdateLeaveReg(
                    dsLeaveReg,
                    tran);

                tran.Commit();

            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update leave",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdateLeaveReg(
            DataSets.LeaveRegDataSet dsLeaveReg,
            IDbTransaction tran)
        {
            if (dsLeaveReg.LeaveRegister == null) return;

            // The typed foreach casts each row to LeaveRegisterRow; Deleted and Unchanged rows
            // skip to the next row without a call.
            foreach (DataSets.LeaveRegDataSet.LeaveRegisterRow dr in
                dsLeaveReg.LeaveRegister.Rows)
            {
                string action = "";

                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        dr.elr_act_date = DateTime.Now;
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("gsp_pp_elr_Update");

                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_action", action));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_act_date", dr.elr_act_date));
                // The acting user is the row's own elr_act_usr, as there is no user argument.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_act_usr", dr.elr_act_usr));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_bal_lv", dr.elr_bal_lv));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_bank", dr.elr_bank));
                // The date is read through the untyped indexer, so a null date goes through as
                // DBNull.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_date", dr["elr_date"]));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_emp_no", dr.elr_emp_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_hours", dr.elr_hours));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_id", dr.elr_ID));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_nar", dr.elr_nar));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_pay_no", dr.elr_pay_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_tr_type", dr.elr_tr_type));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_type", dr.elr_type));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_audit_no", dr.elr_audit_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_elr_amount", dr.elr_amount));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }

        //-------------------------------------------------------------------------
        public DataSet RaiseLeaveAccruals(
            string loginUser,
            string empFrom,
            string empTo,
            string type,
            decimal accr_days,
            DateTime date,
            string update,
            string cl)
        {
            DataSet ds = new DataSet();
            IDbConnection dbConnection = null;

            try
            {
                // No transaction is begun here, so this method does not roll back any of the
                // accrual procedure's work on failure.
                dbConnection = Sql.SqlManager.CreateConnection(true);


                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement("srvpp_pprla");
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_login_user", loginUser));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_emp_from", empFrom));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_emp_to", empTo));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_type", type));
                // accr_days is a decimal, so fractional days pass through unchanged.
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_accr_days", accr_days));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_date", date));
                // update and cl are passed through as given; this method does not interpret them.
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_update", update));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_cl", cl));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                // The procedure may return several result sets; Fill on the whole DataSet keeps
                // each one as a separate table.
                IDbDataAdapter adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(ds);

            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to raise leave accruals", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            // An untyped DataSet is returned; its table count and columns depend on what the
            // procedure returns.
            return ds;
        }
        //-------------------------------------------------------------------------
        private DataSets.LeaveRegDataSet ExecuteLeaveControlSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills only the LeaveControl table of a new LeaveRegDataSet, leaving LeaveRegister
            // empty.
            DataSets.LeaveRegDataSet ds = new DataSets.LeaveRegDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.LeaveControl);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Leave control search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.LeaveRegDataSet SearchLeaveControlByEmpNumber(
            string elc_emp_no)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_elc_SearchByEmpNumber");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_elc_emp_no", elc_emp_no));


            return this.ExecuteLeaveControlSearch(sp);
        }
        //-------------------------------------------------------------------------
        private DataSets.StandardAllowDeductDataSet ExecuteDeductionSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills the Standard_Allow_Deduct table on its own connection; no transaction is used.
            DataSets.StandardAllowDeductDataSet ds = new DataSets.StandardAllowDeductDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.Standard_Allow_Deduct);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Deduction search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.StandardAllowDeductDataSet SearchStandardDeductionsByEmployeeNo(
            string est_emp_no)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_est_SearchByEmployeeNo");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_est_emp_no", est_emp_no));

            return this.ExecuteDeductionSearch(sp);
        }
        //-------------------------------------------------------------------------
        internal void UpdateStandardDeductions(
            string actUser,
            string EmployeeNo,
            DataSets.StandardAllowDeductDataSet dsDeductions,
            IDbTransaction tran)
        {
            // Works on the caller's transaction; UpdateEmpMaster calls it after the employee row
            // is saved, passing that row's employee number.
            if (dsDeductions.Standard_Allow_Deduct == null) return;

            // Each row's state picks the call; Unchanged rows match no case and send nothing.
            foreach (DataSets.StandardAllowDeductDataSet.Standard_Allow_DeductRow dr in
                dsDeductions.Standard_Allow_Deduct.Rows)
            {
                // The state is copied so it can be promoted to Added without changing the row.
                DataRowState rowState = dr.RowState;

                // Handle records that were inserted then subsequently edited.
                if (rowState == DataRowState.Modified && dr.est_id < 1)
                {
                    rowState = DataRowState.Added;
                }

                switch (rowState)
                {
                    case DataRowState.Added:

                        // New deductions get the current time and the EmployeeNo argument, so they
                        // attach to the employee just saved whatever the row's own employee number
                        // holds.
                        Sql.Statements.StoredProcStatement spAdd = new Sql.Statements.StoredProcStatement("gsp_pp_est_Update");
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Add"));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_act_date", DateTime.Now));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_act_user", actUser));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_amt", dr.est_amt));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_emp_no", EmployeeNo));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_id", dr.est_id));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_ref_no", dr.est_ref_no));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_remarks", dr.est_remarks));
                        spAdd.Parameters.Add(new Sql.Tokens.Parameter("p_est_type", dr.est_type));

                        IDbCommand cmd = spAdd.Command;
                        cmd.Connection = tran.Connection;
                        cmd.Transaction = tran;
                        Sql.SqlManager.ExecuteNonQuery(cmd);

                        break;
                    case DataRowState.Modified:

                        Sql.Statements.StoredProcStatement spModify = new Sql.Statements.StoredProcStatement("gsp_pp_est_Update");
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Modify"));
                        // A modified deduction keeps the row's act date and the row's own
                        // est_emp_no, unlike the add, which uses the argument.
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_act_date", dr.est_act_date));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_act_user", actUser));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_amt", dr.est_amt));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_emp_no", dr.est_emp_no));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_id", dr.est_id));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_ref_no", dr.est_ref_no));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_remarks", dr.est_remarks));
                        spModify.Parameters.Add(new Sql.Tokens.Parameter("p_est_type", dr.est_type));

                        IDbCommand cmdmod = spModify.Command;
                        cmdmod.Connection = tran.Connection;
                        cmdmod.Transaction = tran;
                        Sql.SqlManager.ExecuteNonQuery(cmdmod);

                        break;
                    case DataRowState.Deleted:
                        // A Deleted row cannot be read until its changes are rejected; the
                        // original id and act date are then read explicitly from the Original
                        // version.
                        dr.RejectChanges();
                        // An est_id below 1 means the row was never stored, so no delete is sent
                        // for it.
                        if (dr.est_id >= 1)
                        {
                            // After RejectChanges the current and original values are the same, so
                            // the id tested above and the original id read here agree; both values
                            // are turned into strings and parsed back before being passed on.
                            this.DeleteStandardDeduction(
                                GeneralManager.GetDeleteDataSet(
                                int.Parse(dr["est_id", DataRowVersion.Original].ToString()),
                                Convert.ToDateTime(dr["est_act_date", DataRowVersion.Original].ToString()),
                                actUser),
                                tran);
                        }
                        // The rejected row returns to Unchanged, so saving the same dataset again
                        // does not send the delete a second time.
                        break;
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void DeleteStandardDeduction(
            DataSets.DeleteDataSet dds,
            IDbTransaction tran)
        {
            // One gsp_pp_est_Delete call per Delete row, all on the caller's transaction.
            foreach (DataSets.DeleteDataSet.DeleteRow deleteRow in dds.Delete.Rows)
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement(
                    "gsp_pp_est_Delete");

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_action",
                    "Delete"));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_est_act_date",
                    deleteRow.act_date));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_est_act_user",
                    deleteRow.act_user));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_est_id",
                    deleteRow.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }
        //-------------------------------------------------------------------------
        public void DeleteEmployeeBankAccount(
            DataSets.DeleteDataSet dds)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // Bank accounts can be deleted on their own through this wrapper; UpdateEmpMaster
                // calls the internal overload instead so the delete stays in its transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.DeleteEmployeeBankAccount(
                    dds,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Delete deduction error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void DeleteEmployeeBankAccount(
            DataSets.DeleteDataSet dds,
            IDbTransaction tran)
        {
            // Each Delete row yields one call carrying its act date, acting user and id.
            foreach (DataSets.DeleteDataSet.DeleteRow deleteRow in dds.Delete.Rows)
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement(
                    "gsp_pp_emb_Delete");

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_action",
                    "Delete"));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_emb_act_date",
                    deleteRow.act_date));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_emb_act_user",
                    deleteRow.act_user));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_emb_id",
                    deleteRow.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }

        //-------------------------------------------------------------------------
        public DataSets.SuperRegDataSet GetSuperRegRecord(
            int es_ID)
        {
            DataSets.SuperRegDataSet dsSuper = new DataSets.SuperRegDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // Transaction-wrapped read of one super register row by id.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsSuper = this.GetSuperRegRecord(
                    es_ID,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Get super error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsSuper;
        }
        //-------------------------------------------------------------------------
        internal DataSets.SuperRegDataSet GetSuperRegRecord(
            int es_ID,
            IDbTransaction tran)
        {
            // Fills only Super_Reg and throws unless exactly one row came back.
            DataSets.SuperRegDataSet dsSuper = new DataSets.SuperRegDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_es_GetSuperRegRecord");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_es_ID", es_ID));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            adaptor.Fill(dsSuper.Super_Reg);

            // Exactly one row is required; none or several both count as not found.
            if (dsSuper.Super_Reg.Rows.Count != 1)
            {
                throw new ServiceException("Super record not found", null);
            }

            return dsSuper;
        }
        //-------------------------------------------------------------------------
        private DataSets.SuperRegDataSet ExecuteSuperRegSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills Super_Reg on its own connection without a transaction; unlike
            // GetSuperRegRecord, any number of rows is accepted, including none.
            DataSets.SuperRegDataSet ds = new DataSets.SuperRegDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.Super_Reg);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Superannuation search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.SuperRegDataSet SearchSuperByDate(string es_emp_no, DateTime es_date)
        {
            Sql.Statements.StoredProcStatement sp = null;
            // The procedure is given both the employee number and a date.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_es_SearchByEmployeeNo");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_es_emp_no", es_emp_no));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_es_date", es_date));

            return this.ExecuteSuperRegSearch(sp);
        }
        //-------------------------------------------------------------------------
        public void UpdateSuperReg(
            DataSets.SuperRegDataSet dsSuperReg)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // All super register rows are saved in one transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.UpdateSuperReg(
                    dsSuperReg,
                    tran);

                tran.Commit();

            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update superannuation",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdateSuperReg(
            DataSets.SuperRegDataSet dsSuperReg,
            IDbTransaction tran)
        {
            // A null table returns at once with nothing written.
            if (dsSuperReg.Super_Reg == null) return;

            foreach (DataSets.SuperRegDataSet.Super_RegRow dr in
                dsSuperReg.Super_Reg.Rows)
            {
                string action = "";

                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        // A new row's act date is set at save time, replacing whatever the row
                        // held.
                        dr.es_act_date = DateTime.Now;
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("gsp_pp_es_Update");

                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_action", action));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_act_date", dr.es_act_date));
                // The acting user is taken from the row, as there is no user argument.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_act_usr", dr.es_act_usr));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_amount", dr.es_amount));
                // The date and the ybd value are read through the untyped indexer, so nulls go
                // through as DBNull.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_date", dr["es_date"]));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_emp_no", dr.es_emp_no));
                // es_ID identifies the stored row when the action is "Modify".
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_id", dr.es_ID));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_nar", dr.es_nar));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_ord_pay", dr.es_ord_pay));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_ord_units", dr.es_ord_units));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_ref_no", dr.es_ref_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_audit_no", dr.es_audit_no));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_type", dr.es_type));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_es_ybd", dr["es_ybd"]));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }
        //-------------------------------------------------------------------------
        public DataSets.SuperRegDataSet.SuperDataExportDataTable GetSuperExportData(
            string employeeFrom,
            string employeeTo,
            DateTime dateFrom,
            DateTime dateTo
            )
        {
           // The four arguments go to the procedure as named parameters; the failure message is
           // used if it throws.
           return SqlHelper.FillDataTable<DataSets.SuperRegDataSet.SuperDataExportDataTable>(
               "usp_pp_es_GetSuperDataExport",
               new System.Collections.Generic.Dictionary<string, object>()
               {
                   { "p_employee_from", employeeFrom },
                   { "p_employee_to", employeeTo },
                   { "p_date_from", dateFrom },
                   { "p_date_to", dateTo }
               },
               "Unable to retrieve superannuation export data",
               null,
               0
               );
        }

        //---------------------------Earning---------------------------------
        public DataSets.EmployeeEarningsDataSet GetEarningsPayItems(
            string Bank,
            int PayNo)
        {
            // Reads the payment and deduction items for one bank and pay number inside a
            // transaction, then commits.
            DataSets.EmployeeEarningsDataSet dsEarnings = new DataSets.EmployeeEarningsDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsEarnings = this.GetEarningsPayItems(
                    Bank,
                    PayNo,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // Attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Get earning error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsEarnings;
        }
        //-------------------------------------------------------------------------
        internal DataSets.EmployeeEarningsDataSet GetEarningsPayItems(
            string Bank,
            int PayNo,
            IDbTransaction tran)
        {
            // Fills only EarningsPayItems, in the caller's transaction.
            DataSets.EmployeeEarningsDataSet dsEarnings = new DataSets.EmployeeEarningsDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;
            sp = new Sql.Statements.StoredProcStatement("usp_pp_GetPaymentsDeductions");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_bank", Bank));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_pay_no", PayNo));
            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            adaptor.Fill(dsEarnings.EarningsPayItems);
            return dsEarnings;
        }

        //-------------------------------------------------------------------------
        private DataSets.EmployeeEarningsDataSet ExecuteEarnHistSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills EarningsHistory on its own connection without a transaction.
            DataSets.EmployeeEarningsDataSet ds = new DataSets.EmployeeEarningsDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.EarningsHistory);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Earning search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmployeeEarningsDataSet SearchEarnHisByDate(
            string ehp_emp_no,
            DateTime ehp_date)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_ehp_SearchByEmployee");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ehp_emp_no", ehp_emp_no));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ehp_date", ehp_date));

            return this.ExecuteEarnHistSearch(sp);
        }
        //-------------------------------------------------------------------------
        public void UpdateEmployeeEarnings(
            DataSets.EmployeeEarningsDataSet ds,
            string userId)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                // The five saves run in this order inside one transaction, so a failure in any of
                // them undoes all of them.
                this.UpdateEarningsHistory(ds, "", tran, userId);
                // The history rows have been sent by this point with an empty Action, so the
                // "CHEQUE" refusal never applies on this path; deductions follow, then allowances,
                // pay items and termination details.
                this.UpdateDeductions(ds, userId, tran);
                this.UpdateAllowances(ds, userId, tran);
                this.UpdatePayItems(ds, userId, tran);
                this.UpdateTerminationPayments(ds, userId, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update Employee Earnings",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        private void UpdateEarningsHistory(
            DataSets.EmployeeEarningsDataSet ds,
            string Action,
            IDbTransaction tran,
            string userId)
        {
            // The local action holds the per-row "Add" or "Modify"; the Action argument only
            // decides whether rows are refused.
            string action = "";

            foreach (DataSets.EmployeeEarningsDataSet.EarningsHistoryRow dr in ds.EarningsHistory.Rows)
            {
                // The "CHEQUE" action is refused for every row; cheque changes go through
                // AmendCheque instead.
                if (!Action.Equals("CHEQUE"))
                {
                    // Rows that are neither Added nor Modified are skipped and not sent to the
                    // update procedure.
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        default:
                            continue;
                    }

                    Sql.Statements.StoredProcStatement sp =
                        new Sql.Statements.StoredProcStatement("gsp_pp_ehp_Update");

                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                       "p_action",
                       action));
                    // The act date is taken from the row as is; unlike the employee and history
                    // saves, it is not stamped again for new rows.
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                       "p_ehp_act_date",
                       dr.ehp_act_date));
                    // The acting user is the userId argument, not a column of the row.
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                       "p_ehp_act_usr",
                       userId));
                    // Only the audit number, the three dates and the ybd value are tested for null
                    // here; the other columns are read directly.
                    if (dr.Isehp_audit_noNull())
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_audit_no",
                            DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_audit_no",
                            dr.ehp_audit_no));
                    }
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_bank",
                        dr.ehp_bank));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_chq_no",
                        dr.ehp_chq_no));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_chq_no1",
                        dr.ehp_chq_no1));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_chq_no2",
                        dr.ehp_chq_no2));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_chq_no3",
                        dr.ehp_chq_no3));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_chq_no4",
                        dr.ehp_chq_no4));
                    if (dr.Isehp_dateNull())
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_date",
                            DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_date",
                            dr.ehp_date));
                    }
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_ded",
                        dr.ehp_ded));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_emp_no",
                        dr.ehp_emp_no));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_etp",
                        dr.ehp_etp));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_gross",
                        dr.ehp_gross));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_id",
                        dr.ehp_id));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_method",
                        dr.ehp_method));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_nett",
                        dr.ehp_nett));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_ord_pay",
                        dr.ehp_ord_pay));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_ot_pay",
                        dr.ehp_ot_pay));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_oth_pay",
                        dr.ehp_oth_pay));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_pay_no",
                        dr.ehp_pay_no));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_proc",
                        dr.ehp_proc));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_tax",
                        dr.ehp_tax));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_tax_flag",
                        dr.ehp_tax_flag));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_weeks",
                        dr.ehp_weeks));
                    if (dr.Isehp_ybdNull())
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_ybd",
                            DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_ybd",
                            dr.ehp_ybd));
                    }
                    if (dr.Isehp_date_fromNull())
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_date_from",
                            DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_date_from",
                            dr.ehp_date_from));
                    }
                    if (dr.Isehp_date_toNull())
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_date_to",
                            DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Sql.Tokens.Parameter(
                            "p_ehp_date_to",
                            dr.ehp_date_to));
                    }

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    Sql.SqlManager.ExecuteNonQuery(cmd);
                }
                else
                {
                    // With Action "CHEQUE" the first row throws, so no row is saved; with an empty
                    // EarningsHistory table nothing is thrown at all.
                    throw new ServiceException("Payroll Cheques should not be updated using this procedure.");
                }
            }

        }

        //-------------------------------------------------------------------------
        public DataSets.FormsDataSet GetPayAdviceData(
            DateTime payDate,
            bool printForCheques,
            string employeeNumber,
            bool payStatus
            )
        {
            IDbConnection dbConnection = null;
            try
            {
                // Builds one pay advice for one employee on a plain connection; no transaction is
                // used.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("srvpp_ppppa");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_due_date", payDate));
                // Cheque printing is sent as "Y" or "N".
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_option", (printForCheques ? "Y" : "N")));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_from", employeeNumber));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_to", employeeNumber));
                // "A" or "U" is chosen from payStatus; the same employee number is passed as both
                // ends of the range, so one employee is printed.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_pay_status", (payStatus ? "A" : "U")));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                DataSets.FormsDataSet dataSet = new DataSets.FormsDataSet();
                adaptor.Fill(dataSet.FormData);
                // Returning from inside try still runs the finally block, which closes the
                // connection.
                return dataSet;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to retrieve pay adivce data", e);
            }
            finally
            {
                // Close is called without the state test that the transactional methods use.
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
        }

        //-------------------------------------------------------------------------
        public void ReversePay(
            string bank,
            int payNumber,
            string userId)
        {
            IDbConnection dbConnection = null;

            try
            {
                // The reversal runs without a transaction here; any transaction handling is left
                // to the procedure.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                // Bank and pay number select the pay to reverse; the login user goes with them.
                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("srvpp_ppcnl");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_ehp_bank", bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_ehp_pay_no", payNumber));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_login_user", userId));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;
                // No result is read; success is signalled only by the absence of an exception.
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to reverse pay", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
        }

        //-------------------------------------------------------------------------
        public void AmendCheque(
            string userID,
            int newChequeNo,
            int recid)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("srvpp_ppacntr");
                // The record id and the new cheque number are the only inputs besides the user.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_login_user", userID));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_new_no", newChequeNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_recid", recid));
                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                // The cheque number change runs in its own transaction, which is committed only if
                // the procedure succeeds.
                Sql.SqlManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to amend payroll cheque",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        internal void UpdateDeductions(
            DataSets.EmployeeEarningsDataSet ds,
            string userID,
            IDbTransaction tran)
        {
            // Sends only Added and Deleted deduction rows; a Modified row matches no case and is
            // not sent.
            try
            {

                Sql.Statements.StoredProcStatement sp = null;
                IDbCommand cmd = null;

                foreach (DataSets.EmployeeEarningsDataSet.EarningsDeductionsRow dr in ds.EarningsDeductions.Rows)
                {
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etdd_Update");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Add"));
                            // For new rows both the act date and the acting user come from the
                            // row; the userID argument is used only for deletes.
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_act_date", dr.etdd_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_act_user", dr.etdd_act_user));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_amt", dr.etdd_amt));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_bank_no", dr.etdd_bank_no));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_code", dr.etdd_code));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_id", dr.etdd_ID));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_pay_no", dr.etdd_pay_no));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_ref_no", dr.etdd_ref_no));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_remarks", dr.etdd_remarks));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_tax_flag", dr.etdd_tax_flag));

                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                        case DataRowState.Deleted:
                            // A Deleted row cannot be read, so its changes are rejected to get at
                            // the id and act date for the delete call.
                            dr.RejectChanges();
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etdd_Delete");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Delete"));
                            // After RejectChanges the row holds its original values, so the delete
                            // uses the stored id and act date.
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_act_date", dr.etdd_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_act_user", userID));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etdd_id", dr.etdd_ID));
                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                    }
                }
            }
            catch (SystemException e)
            {
                try
                {
                    // This rolls back the caller's transaction as well; the caller's own rollback
                    // attempt after that is swallowed.
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to save Timesheet Deductions", e);
            }
        }


        //-------------------------------------------------------------------------
        internal void UpdateAllowances(
            DataSets.EmployeeEarningsDataSet ds,
            string userID,
            IDbTransaction tran)
        {
            // Allowance rows: Added rows go to gsp_pp_etd_Update and Deleted rows to
            // gsp_pp_etd_Delete; Modified rows are not sent.
            try
            {

                Sql.Statements.StoredProcStatement sp = null;
                IDbCommand cmd = null;

                foreach (DataSets.EmployeeEarningsDataSet.EarningsAllowancesRow dr in ds.EarningsAllowances.Rows)
                {
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etd_Update");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Add"));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_date", dr.etd_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_usr", dr.etd_act_usr));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_bank", dr.etd_bank));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_gl_acct", dr.etd_gl_acct));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_gross", dr.etd_gross));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_id", dr.etd_id));
                            // Leave from and to dates are tested for null and sent as DBNull when
                            // empty.
                            if (dr.Isetd_lv_fromNull())
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_from",
                                    DBNull.Value));
                            }
                            else
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_from",
                                    dr.etd_lv_from));
                            }
                            if (dr.Isetd_lv_toNull())
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_to",
                                    DBNull.Value));
                            }
                            else
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_to",
                                    dr.etd_lv_to));
                            }
                            // The pay code sent is whatever the row holds; GetTimesheetData reads
                            // allowances with pay code "A".
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_pay_code", dr.etd_pay_code));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_pay_no", dr.etd_pay_no));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_rate", dr.etd_rate));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_remarks", dr.etd_remarks));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_tax_flag", dr.etd_tax_flag));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_units", dr.etd_units));

                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                        case DataRowState.Deleted:
                            // A Deleted row cannot be read, so its changes are rejected to get at
                            // the id and act date for the delete call.
                            dr.RejectChanges();
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etd_Delete");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Delete"));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_date", dr.etd_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_usr", userID));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_id", dr.etd_id));
                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                    }
                }
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to save Timesheet Allowances", e);
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdatePayItems(
            DataSets.EmployeeEarningsDataSet ds,
            string userID,
            IDbTransaction tran)
        {
            // Same procedures and columns as UpdateAllowances, applied to the EarningsPay table,
            // which GetTimesheetData fills with pay code "H" rows.
            try
            {

                Sql.Statements.StoredProcStatement sp = null;
                IDbCommand cmd = null;

                foreach (DataSets.EmployeeEarningsDataSet.EarningsPayRow dr in ds.EarningsPay.Rows)
                {
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etd_Update");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Add"));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_date", dr.etd_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_usr", dr.etd_act_usr));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_bank", dr.etd_bank));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_gl_acct", dr.etd_gl_acct));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_gross", dr.etd_gross));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_id", dr.etd_id));
                            if (dr.Isetd_lv_fromNull())
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_from",
                                    DBNull.Value));
                            }
                            else
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_from",
                                    dr.etd_lv_from));
                            }
                            if (dr.Isetd_lv_toNull())
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_to",
                                    DBNull.Value));
                            }
                            else
                            {
                                sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_lv_to",
                                    dr.etd_lv_to));
                            }
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_pay_code", dr.etd_pay_code));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_pay_no", dr.etd_pay_no));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_rate", dr.etd_rate));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_remarks", dr.etd_remarks));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_tax_flag", dr.etd_tax_flag));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_units", dr.etd_units));

                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                        case DataRowState.Deleted:
                            // A Deleted row cannot be read, so its changes are rejected to get at
                            // the id and act date for the delete call.
                            dr.RejectChanges();

                            // Deletes use the same gsp_pp_etd_Delete call as allowances.
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etd_Delete");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", "Delete"));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_date", dr.etd_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_act_usr", userID));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etd_id", dr.etd_id));
                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                    }
                }
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to save Timesheet Pay Items", e);
            }
        }

        //-------------------------------------------------------------------------
        internal void UpdateTerminationPayments(
            DataSets.EmployeeEarningsDataSet ds,
            string userID,
            IDbTransaction tran)
        {
            // Termination rows: Added and Modified share one update call, Deleted rows use the
            // delete procedure.
            try
            {

                Sql.Statements.StoredProcStatement sp = null;
                IDbCommand cmd = null;

                foreach (DataSets.EmployeeEarningsDataSet.EarningsTerminationRow dr in ds.EarningsTermination.Rows)
                {
                    // The action is worked out first so that the Add and Modify cases can share
                    // one update call below.
                    string action = "";
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            break;

                        case DataRowState.Modified:
                            action = "Modify";
                            break;

                        case DataRowState.Deleted:
                            action = "Delete";
                            break;
                    }

                    // The second switch tests the same RowState; an Unchanged row keeps action ""
                    // and matches neither case, so nothing is sent for it.
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                        case DataRowState.Modified:

                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etp_Update");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", action));
                            // For adds and modifies both the act date and the acting user come
                            // from the row.
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_act_date", dr.etp_act_date));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_act_user", dr.etp_act_user));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_bank", dr.etp_bank));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_death_benefit", dr.etp_death_benefit));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_death_benefit_type", dr.etp_death_benefit_type));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_id", dr.etp_id));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_part_earlier_year", dr.etp_part_earlier_year));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_pay_no", dr.etp_pay_no));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_transitional", dr.etp_transitional));

                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;

                        case DataRowState.Deleted:
                            // A Deleted row cannot be read, so its changes are rejected; the
                            // action string worked out above stays "Delete".
                            dr.RejectChanges();
                            sp = new Sql.Statements.StoredProcStatement("gsp_pp_etp_Delete");
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_action", action));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_act_date", dr.etp_act_date));
                            // Deletes record userID as the acting user, like the other timesheet
                            // deletes.
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_act_user", userID));
                            sp.Parameters.Add(new Sql.Tokens.Parameter("p_etp_id", dr.etp_id));
                            cmd = sp.Command;
                            cmd.Connection = tran.Connection;
                            cmd.Transaction = tran;
                            Sql.SqlManager.ExecuteNonQuery(cmd);
                            break;
                    }
                }
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to save Timesheet Termination Details", e);
            }
        }
        
        //-------------------------------------------------------------------------
        public bool IsDuplicateTerminationPayment(
            string empNo,
            DateTime paymentDate,
            string benefitType)
        {
            // The using block disposes the connection on every exit, so no finally block is needed
            // here.
            using (var conn = Sql.SqlManager.CreateConnection(true))
            {
                // Errors are rethrown without being wrapped in ServiceException, unlike the other
                // methods in this class.
                try
                {
                    // The query returns a row when a termination payment of the same benefit type
                    // already exists for the employee on that date in the year set by the
                    // 'PP'/'YB' parameter, and no other termination payment on the same cheque
                    // cancels it (gross, other pay and tax summing to zero).
                    return
                        conn.Query(""
                            + "SELECT 1 FROM Earn_Hist"
                            + " INNER JOIN Earn_Termination ON etp_bank = ehp_bank AND etp_pay_no = ehp_pay_no"
                            + " WHERE ehp_etp = 'Y'"
                            + " AND ehp_emp_no = @empNo"
                            + "     AND etp_death_benefit_type = @benefitType"
                            + "     AND ehp_date = @paymentDate"
                            + "     AND ehp_ybd = (SELECT par_date FROM Parameters WHERE par_type = 'PP' AND "
                            + "                     Parameters.par_code = 'YB'"
                            + "     AND NOT EXISTS "
                            + "(SELECT ehp_chq_no"
                            + "         FROM Earn_Hist eh"
                            + "         INNER JOIN Earn_Termination et ON et.etp_bank = eh.ehp_bank AND et.etp_pay_no = eh.ehp_pay_no"
                            + "         WHERE eh.ehp_emp_no = ehp_emp_no"
                            + "         AND et.etp_death_benefit_type = Earn_Termination.etp_death_benefit_type"
                            + "         AND eh.ehp_chq_no = Earn_Hist.ehp_chq_no"
                            + "         AND et.etp_id <> Earn_Termination.etp_id"
                            + "         AND eh.ehp_oth_pay + Earn_Hist.ehp_oth_pay = 0"
                            + "         AND eh.ehp_gross + Earn_Hist.ehp_gross = 0"
                            + "         AND eh.ehp_tax + Earn_Hist.ehp_tax = 0))",
                            new
                            {
                                empNo = empNo,
                                paymentDate = paymentDate.ToString("yyyy-MM-dd"),
                                benefitType = benefitType
                            },
                            commandTimeout: Sql.SqlManager.CommandTimeoutStandard).Any();
                }
                catch (System.Exception ex) { throw ex; }
            }
        }

        //-------------------------------------------------------------------------
        public DataSets.EmployeeEarningsDataSet GetTimesheetData(
            string Bank,
            int PayNo)
        {
            // Loads a whole timesheet for one bank and pay number: header, deductions, allowances,
            // pay items and termination details, each into its own table of one dataset.
            IDbConnection dbConnection = null;
            DataSets.EmployeeEarningsDataSet dsEarnings =
                new DataSets.EmployeeEarningsDataSet();
            try
            {
                // All five reads share one connection and run in sequence without a transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                Sql.Statements.StoredProcStatement sp = null;

                //------------------------------------------
                // Earnings History
                sp = new Sql.Statements.StoredProcStatement("usp_pp_ehp_SearchByBankPayNo");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_ehp_bank", Bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_ehp_pay_no", PayNo));
                // Only one earnings history row is asked for; a timesheet has one header.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_max_records", 1));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                // The dataset is new, so each table starts empty and holds only this pay's rows
                // after its Fill.
                adaptor.Fill(dsEarnings.EarningsHistory);

                //------------------------------------------
                // Deductions
                sp = new Sql.Statements.StoredProcStatement("usp_pp_etdd_SearchByBankPayNo");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etdd_bank_no", Bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etdd_pay_no", PayNo));

                // cmd and adaptor are reassigned from the new statement for each read.
                cmd = sp.Command;
                cmd.Connection = dbConnection;

                adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(dsEarnings.EarningsDeductions);

                //------------------------------------------
                // Allowance - pay code = A
                sp = new Sql.Statements.StoredProcStatement("usp_pp_etd_SearchByBankPayNoPayCode");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etd_bank", Bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etd_pay_no", PayNo));
                // Allowances and pay items come from the same procedure, told apart by pay code
                // "A" and "H".
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etd_pay_code", "A"));

                cmd = sp.Command;
                cmd.Connection = dbConnection;

                adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(dsEarnings.EarningsAllowances);

                #region Payments - pay code = H
                // Payments - pay code = H
                sp = new Sql.Statements.StoredProcStatement("usp_pp_etd_SearchByBankPayNoPayCode");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etd_bank", Bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etd_pay_no", PayNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etd_pay_code", "H"));

                cmd = sp.Command;
                cmd.Connection = dbConnection;

                adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(dsEarnings.EarningsPay);
                #endregion Payments - pay code = H

                //------------------------------------------
                // Termination Payment
                sp = new Sql.Statements.StoredProcStatement("usp_pp_etp_SearchByBankPayNo");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etp_bank", Bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_etp_pay_no", PayNo));

                cmd = sp.Command;
                cmd.Connection = dbConnection;

                adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(dsEarnings.EarningsTermination);

                // Returning from inside try still lets finally close the connection.
                return dsEarnings;
            }
            catch (SystemException e)
            {
                // The pay number is put in the message, for example "Unable to retrieve Timesheet
                // for Pay No: 42".
                throw new ServiceException(
                    "Unable to retrieve Timesheet for Pay No: " +
                    PayNo.ToString(), e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        public void DeleteTimesheet(
            DataSets.DeleteDataSet dds)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // All listed earnings history rows are deleted in one transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                Sql.Statements.StoredProcStatement sp = null;

                // Delete the records in Earnings History
                foreach (DataSets.DeleteDataSet.DeleteRow deleteRow in dds.Delete.Rows)
                {
                    // Only the earnings history rows are deleted by id; anything else belonging to
                    // the timesheet is left to the procedure.
                    sp = new Sql.Statements.StoredProcStatement("gsp_pp_ehp_Delete");

                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_action", "Delete"));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_act_date", deleteRow.act_date));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_act_usr", deleteRow.act_user));
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_ehp_id", deleteRow.id));


                    IDbCommand cmd = sp.Command;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    Sql.SqlManager.ExecuteNonQuery(cmd);
                }

                // Commit runs only after every Delete row has been sent; an empty Delete table
                // commits with no calls.
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to delete Timesheet", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        public System.Collections.Hashtable CalculatePay(
            string Bank,
            int PayNo,
            string Final,
            string UserID)
        {
            // Runs the tax calculation for a timesheet in a transaction and returns the four
            // totals and the message in a Hashtable keyed by the parameter names without "@".
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;
            Hashtable ht = new Hashtable();

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                Sql.Statements.StoredProcStatement sp = null;

                // Calculate Tax, search ext, int trans, etc from timesheet
                sp = new Sql.Statements.StoredProcStatement("srvpp_pptax");

                // Final is passed through as a string; its values are interpreted only by the
                // procedure.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                   "w_login_user", UserID));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                   "w_ehp_bank", Bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                   "w_ehp_pay_no", PayNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                   "w_final", Final));
                // The output totals start at 0 (money, so the cents come back) and the message holds
                // up to 1024 characters.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                   "w_gross", 0M, ParameterDirection.Output, DbType.Currency));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_calc_tax", 0M, ParameterDirection.Output, DbType.Currency));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_deduct", 0M, ParameterDirection.Output, DbType.Currency));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_nett", 0M, ParameterDirection.Output, DbType.Currency));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_message", "", ParameterDirection.Output, 1024));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                // The reader is opened only to run the procedure; the output parameters are read
                // after it is closed.
                IDataReader dr = Sql.SqlManager.ExecuteReader(cmd);
                dr.Close();

                // Output parameters are looked up under the "@"-prefixed names, which is how the
                // command's parameter collection holds them.
                IDataParameter dp = ((IDataParameter)cmd.Parameters["@w_gross"]);
                // A null output is reported as 0, or as an empty string for the message, so
                // callers can always cast the hashtable values.
                ht.Add("w_gross", (dp.Value.Equals(DBNull.Value) ? 0 : dp.Value));

                dp = ((IDataParameter)cmd.Parameters["@w_calc_tax"]);
                ht.Add("w_calc_tax", (dp.Value.Equals(DBNull.Value) ? 0 : dp.Value));

                dp = ((IDataParameter)cmd.Parameters["@w_deduct"]);
                ht.Add("w_deduct", (dp.Value.Equals(DBNull.Value) ? 0 : dp.Value));

                dp = ((IDataParameter)cmd.Parameters["@w_nett"]);
                ht.Add("w_nett", (dp.Value.Equals(DBNull.Value) ? 0 : dp.Value));

                dp = ((IDataParameter)cmd.Parameters["@w_message"]);
                // For example a DBNull message is stored as "", and a total of 150.25 is stored as
                // that decimal value.
                ht.Add("w_message", (dp.Value.Equals(DBNull.Value) ? "" : dp.Value));

                // Commit happens after the outputs are read, so the hashtable is returned only
                // when the procedure's work has been committed.
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to calculate Pay", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            // Returned after the finally block; on failure an exception is thrown instead, so
            // callers never get a partly filled hashtable.
            return ht;
        }

        //-------------------------------------------------------------------------
        public bool DoesDeathBeneficiaryHaveNonEtpEarnings(
            string employeeNo,
            string employmentBasisCode
            )
        {
            IDbConnection dbConnection = null;
            try
            {
                // The statement is built before the connection opens; the employment basis code
                // goes with the employee number.
                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("usp_pp_ehp_CheckDeathBeneficiaryHasNonEtpEarnings");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_ehp_emp_no", employeeNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_emp_basis_code", employmentBasisCode));

                dbConnection = Sql.SqlManager.CreateConnection(true);
                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;
                IDataReader dataReader = Sql.SqlManager.ExecuteReader(cmd);
                bool hasNonEtpEarnings = false;
                // If several rows come back, the last one decides; with no rows the answer is
                // false.
                while (dataReader.Read())
                {
                    // For example a first column of 1 gives true, and 0 or any other integer gives
                    // false.
                    hasNonEtpEarnings = (dataReader.GetInt32(0)) == 1;
                }
                // The reader is closed before returning; the connection is closed in finally.
                dataReader.Close();
                return hasNonEtpEarnings;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to check earnings", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
        }

        //-------------------------------------------------------------------------
        public bool NonEmployeeValidations(string employeeNo, out string exception)
        {
            IDbConnection dbConnection = null;
            DataSet dsValidate = new DataSet();
            // The out parameter is set first, so it holds an empty string if the validation below
            // throws.
            exception = string.Empty;
            try
            {
                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("usp_pp_em_ValidateNonEmployee");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_emp_no", employeeNo));

                dbConnection = Sql.SqlManager.CreateConnection(true);
                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;
                // The connection is set twice; the second assignment has no further effect.
                cmd.Connection = dbConnection;

                IDbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);
                // Fill on the whole DataSet keeps every result set the procedure returns; only the
                // first table is looked at below.
                adaptor.Fill(dsValidate);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to check earnings", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
            // No result set means no validation error.
            if (dsValidate.Tables.Count == 0)
                return false;
            // The message is copied before the flag is checked, so it is returned even when
            // w_err_found is not 1.
            exception = dsValidate.Tables[0].Rows[0]["w_err_msg"].ToString();
            // A w_err_found value of 1 means the employee failed validation; the message is in the
            // out parameter.
            if ((int)dsValidate.Tables[0].Rows[0]["w_err_found"] == 1)
                return true;
            // For example w_err_found 0 returns false, while exception may still carry the
            // procedure's message text.
            return false;
        }

        //-------------------------------------------------------------------------
        public decimal GetEmployeeFBT(string employeeNo, string year)
        {
            IDbConnection dbConnection = null;
            try
            {
                // Reads the FBT amount for one employee and year through an output parameter of
                // usp_pp_fbt, called with action "GET".
                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("usp_pp_fbt");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_action", "GET"));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_emp_no", employeeNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_year", year));
                // The FBT output is declared as Currency with a size of 15.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_fbt", 0M, ParameterDirection.Output, DbType.Currency, 15));

                dbConnection = Sql.SqlManager.CreateConnection(true);
                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                IDataReader dr = Sql.SqlManager.ExecuteReader(cmd);
                IDataParameter dp = ((IDataParameter)cmd.Parameters["@w_fbt"]);

                // dp refers to the parameter object, so its Value is read after the reader is
                // closed, at the return below.
                dr.Close();

                // A null FBT amount is returned as 0.
                return (dp.Value.Equals(DBNull.Value) ? 0 : (decimal)dp.Value);
            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Unable to obtain Employee Summary records", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
        }

        //-------------------------------------------------------------------------
        private DataSets.EmpEarnSumSearchDataSet ExecuteEmpEarnSumSearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills EarningsSummary on its own connection without a transaction.
            DataSets.EmpEarnSumSearchDataSet ds = new DataSets.EmpEarnSumSearchDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.EarningsSummary);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Earning history search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.EmpEarnSumSearchDataSet SearchEarnSumByEmployee(
            string ees_emp_no,
            int maxRecords)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_ees_SearchByEmployee");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ees_emp_no", ees_emp_no));
            // The record limit is passed to the procedure; nothing is trimmed here.
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", maxRecords));

            return this.ExecuteEmpEarnSumSearch(sp);
        }

        //-------------------------------------------------------------------------
        public void UpdateEmployeeFBT(string EmployeeNo, decimal CYAmount, decimal PYAmount)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // The two FBT writes in the inner overload share this transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.UpdateEmployeeFBT(
                    EmployeeNo,
                    CYAmount,
                    PYAmount,
                    tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Unable to update earning summary", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdateEmployeeFBT(string EmployeeNo, decimal CYAmount, decimal PYAmount, IDbTransaction tran)
        {
            // Writes through the same usp_pp_fbt procedure that GetEmployeeFBT reads through, here
            // with action "UPDATE" and the amount as an input.
            Sql.Statements.StoredProcStatement sp = null;
            IDbCommand cmd = null;

            // The current year ("C") and the prior year ("P") are written as two calls in the same
            // transaction, so both change or neither does.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_fbt");
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_action", "UPDATE"));
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_emp_no", EmployeeNo));
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_year", "C"));
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_fbt", CYAmount));

            cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            Sql.SqlManager.ExecuteNonQuery(cmd);

            // A second statement is built for the prior year rather than reusing the first, so
            // parameters do not collect across the two calls.
            sp = new Sql.Statements.StoredProcStatement("usp_pp_fbt");
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_action", "UPDATE"));
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_emp_no", EmployeeNo));
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_year", "P"));
            sp.Parameters.Add(new Sql.Tokens.Parameter(
                "w_fbt", PYAmount));

            cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            Sql.SqlManager.ExecuteNonQuery(cmd);
        }

        //-------------------------------------------------------------------------
        private DataSets.CostHistorySearchDataSet ExecuteCostHistorySearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills VCost_History6 on its own connection; no transaction is used.
            DataSets.CostHistorySearchDataSet ds = new DataSets.CostHistorySearchDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.VCost_History6);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Cost history search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.CostHistorySearchDataSet SearchTimeEntries(
            string mc_ppl,
            DateTime dateFrom,
            DateTime dateTo)
        {
            Sql.Statements.StoredProcStatement sp = null;

            // Time entries are searched by the mc_ppl value and a date range passed as given.
            sp = new Sql.Statements.StoredProcStatement("usp_ma_mc_SearchTimeEntries");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_mc_ppl", mc_ppl));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_dateFrom", dateFrom));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_dateTo", dateTo));

            return this.ExecuteCostHistorySearch(sp);
        }

        //-------------------------------------------------------------------------
        public DataSets.PerPayDataSet GetPerPayRecord(
            int cpp_ID)
        {
            DataSets.PerPayDataSet dsPerPay = new DataSets.PerPayDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // Transaction-wrapped read of one periodic payment by id.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsPerPay = this.GetPerPayRecord(
                    cpp_ID,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // Attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Get periodic payment error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsPerPay;
        }
        //-------------------------------------------------------------------------
        internal DataSets.PerPayDataSet GetPerPayRecord(
            int cpp_ID,
            IDbTransaction tran)
        {
            // Fills only Per_Pay and requires exactly one row.
            DataSets.PerPayDataSet dsPerPay = new DataSets.PerPayDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;

            sp = new Sql.Statements.StoredProcStatement("usp_cp_cp_GetPerPayRecord");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_cpp_ID", cpp_ID));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            adaptor.Fill(dsPerPay.Per_Pay);

            // Exactly one row is required; none or several both count as not found.
            if (dsPerPay.Per_Pay.Rows.Count != 1)
            {
                throw new ServiceException(
                    "Periodic payment record not found",
                    null);
            }

            return dsPerPay;
        }

        //-------------------------------------------------------------------------
        public DataSets.PerPayDataSet GetNewPerPayRecord()
        {
            // Builds a blank periodic payment row in memory; UpdatePerPay later sends it as "Add"
            // because it is in the Added state.
            DataSets.PerPayDataSet.Per_PayRow drPerPay = null;

            DataSets.PerPayDataSet dsPerPay = new DataSets.PerPayDataSet();
            drPerPay = dsPerPay.Per_Pay.NewPer_PayRow();
            drPerPay.cpp_act_date = DateTime.Now;
            drPerPay.cpp_act_user = "";
            drPerPay.cpp_amount = 0;
            // A new periodic payment starts under bank "11", monthly ("M", every 1), running from
            // today to a year from today, with GST applied.
            drPerPay.cpp_bank_no = "11";
            drPerPay.cpp_date_fi = DateTime.Today.AddYears(1);
            // The last-date column starts null, which UpdatePerPay sends as DBNull; cpp_date_re is
            // not set at all and keeps its column default.
            drPerPay.Setcpp_date_lcNull();
            drPerPay.cpp_date_st = DateTime.Today;
            drPerPay.cpp_details = "";
            drPerPay.cpp_freq = 1;
            drPerPay.cpp_freq_ind = "M";
            drPerPay.cpp_gl_account = "";
            drPerPay.cpp_gst_flag = "Y";
            drPerPay.cpp_gst_override = 0.0M;
            // cpp_ID 0 marks a payment not yet saved.
            drPerPay.cpp_ID = 0;
            drPerPay.cpp_pay_type = "P";
            drPerPay.cpp_person = "";
            drPerPay.cpp_remarks_1 = "";

            dsPerPay.Per_Pay.Rows.Add(drPerPay);

            return dsPerPay;
        }
        //-------------------------------------------------------------------------
        private DataSets.PerPaySearchDataSet ExecutePerPaySearch(
            Sql.Statements.StoredProcStatement sp)
        {
            // Fills VPer_Pay1 on its own connection without a transaction.
            DataSets.PerPaySearchDataSet ds = new DataSets.PerPaySearchDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                DbDataAdapter adaptor =
                    Sql.SqlManager.CreateDataAdapter(cmd);

                adaptor.Fill(ds.VPer_Pay1);

            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Periodic payment search error",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ds;
        }
        //-------------------------------------------------------------------------
        public DataSets.PerPaySearchDataSet SearchPerPayByPerson(
            string cpp_person)
        {
            Sql.Statements.StoredProcStatement sp = null;

            sp = new Sql.Statements.StoredProcStatement("usp_cp_cp_SearchByPerson");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_cpp_person", cpp_person));

            return this.ExecutePerPaySearch(sp);
        }
        //-------------------------------------------------------------------------
        public void UpdatePerPay(
            DataSets.PerPayDataSet dsPerPay)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // All periodic payment rows are saved in one transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.UpdatePerPay(
                    dsPerPay,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                //attempt roll back
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException(
                    "Unable to update periodic payments",
                    e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void UpdatePerPay(
            DataSets.PerPayDataSet dsPerPay,
            IDbTransaction tran)
        {
            // A null table ends the call with nothing written.
            if (dsPerPay.Per_Pay == null) return;

            foreach (DataSets.PerPayDataSet.Per_PayRow dr in
                dsPerPay.Per_Pay.Rows)
            {
                string action = "";

                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        // The act date of a new payment is stamped when it is saved.
                        dr.cpp_act_date = DateTime.Now;
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("gsp_cp_cpp_Update");

                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_action", action));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_act_date", dr.cpp_act_date));
                // The acting user is the row's cpp_act_user, as there is no user argument.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_act_user", dr.cpp_act_user));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_amount", dr.cpp_amount));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_bank_no", dr.cpp_bank_no));
                // The start and finish dates are sent directly; only the two dates tested below
                // are checked for null.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_date_fi", dr.cpp_date_fi));
                if (dr.Iscpp_date_lcNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_cpp_date_lc", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_cpp_date_lc", dr.cpp_date_lc));
                }
                if (dr.Iscpp_date_reNull())
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_cpp_date_re", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_cpp_date_re", dr.cpp_date_re));
                }
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_date_st", dr.cpp_date_st));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_details", dr.cpp_details));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_freq", dr.cpp_freq));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_freq_ind", dr.cpp_freq_ind));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_gl_account", dr.cpp_gl_account));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_gst_flag", dr.cpp_gst_flag));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_gst_override", dr.cpp_gst_override));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_id", dr.cpp_ID));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_pay_type", dr.cpp_pay_type));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_person", dr.cpp_person));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_cpp_remarks_1", dr.cpp_remarks_1));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }

        //-------------------------------------------------------------------------
        public void DeletePerPay(
            DataSets.DeleteDataSet dds)
        {
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // Deletes all listed periodic payments in one transaction.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                this.DeletePerPay(
                    dds,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Delete periodic payment error", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
        //-------------------------------------------------------------------------
        internal void DeletePerPay(
            DataSets.DeleteDataSet dds,
            IDbTransaction tran)
        {
            // One gsp_cp_cpp_Delete call per Delete row, on the caller's transaction.
            foreach (DataSets.DeleteDataSet.DeleteRow deleteRow in dds.Delete.Rows)
            {
                Sql.Statements.StoredProcStatement sp = null;

                sp = new Sql.Statements.StoredProcStatement("gsp_cp_cpp_Delete");

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_action",
                    "Delete"));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_cpp_act_date",
                    deleteRow.act_date));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_cpp_act_user",
                    deleteRow.act_user));

                sp.Parameters.Add(
                    new Sql.Tokens.Parameter(
                    "p_cpp_id",
                    deleteRow.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                Sql.SqlManager.ExecuteNonQuery(cmd);
            }
        }

        //-------------------------------------------------------------------------
        public DataSets.EmployeeEarningsDataSet TimesheetsSearchByBankPayNo(
            string Bank,
            int PayNo,
            int MaxRecords)
        {
            DataSets.EmployeeEarningsDataSet dsEmployeeEarnings = new DataSets.EmployeeEarningsDataSet();
            IDbConnection dbConnection = null;
            IDbTransaction tran = null;

            try
            {
                // A transaction wraps this single read, like the other Get methods.
                dbConnection = Sql.SqlManager.CreateConnection(true);
                tran = dbConnection.BeginTransaction();

                dsEmployeeEarnings = this.TimesheetsSearchByBankPayNo(
                    Bank,
                    PayNo,
                    MaxRecords,
                    tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Unable to obtain timesheets.", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            return dsEmployeeEarnings;
        }
        //-------------------------------------------------------------------------
        private DataSets.EmployeeEarningsDataSet TimesheetsSearchByBankPayNo(
            string Bank,
            int PayNo,
            int MaxRecords,
            IDbTransaction tran
            )
        {
            // Reads timesheet headers for a bank and pay number with the caller's record limit,
            // through the same procedure GetTimesheetData calls with a limit of 1.
            DataSets.EmployeeEarningsDataSet ds = new DataSets.EmployeeEarningsDataSet();
            Sql.Statements.StoredProcStatement sp = null;
            DbDataAdapter adaptor = null;

            sp = new Sql.Statements.StoredProcStatement("usp_pp_ehp_SearchByBankPayNo");
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ehp_bank", Bank));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_ehp_pay_no", PayNo));
            sp.Parameters.Add(new Sql.Tokens.Parameter("p_max_records", MaxRecords));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
            adaptor.Fill(ds.EarningsHistory);

            return ds;
        }

        //-------------------------------------------------------------------------
        // Used for search or save
        public int ValidateTimesheetHeader(
            string Action,
            string BankNo,
            int PayNo,
            string EmployeeNo,
            DateTime PayDate,
            string MethodOfPayment,
            int ChequeNo,
            out string Message)
        {
            // Forwards with etp false, which reaches the procedure as "N".
            return ValidateTimesheetHeader(
                Action,
                BankNo,
                PayNo,
                EmployeeNo,
                PayDate,
                MethodOfPayment,
                ChequeNo,
                out Message,
                false);
        }


        public int ValidateTimesheetHeader(
            string Action,
            string BankNo,
            int PayNo,
            string EmployeeNo,
            DateTime PayDate,
            string MethodOfPayment,
            int ChequeNo,
            out string Message,
            bool etp)
        {
            IDbConnection dbConnection = null;
            Sql.Statements.StoredProcStatement sp = null;

            int paynum = 0;
            // A pay number of 0 is passed as 0; the procedure may assign one and return it through
            // the same parameter.
            if (!PayNo.Equals(0))
            {
                paynum = PayNo;
            }

            // Message is reset first so it has a value if the call throws before the output is
            // read.
            Message = "";

            try
            {
                dbConnection = Sql.SqlManager.CreateConnection(true);
                sp = new Sql.Statements.StoredProcStatement("srvpp_payv");

                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_action", Action));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_bank_no", BankNo));
                // InputOutput: the procedure can replace the pay number, and the new value is what
                // this method returns.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_pay_no", paynum, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_emp_no", EmployeeNo));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_date", PayDate));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_method", MethodOfPayment));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_chq_no", ChequeNo));
                // The message output starts as DBNull and holds up to 128 characters.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "w_message", DBNull.Value, ParameterDirection.Output, 128));
                sp.Parameters.Add(new Sql.Tokens.Parameter("w_etp", (etp ? "Y" : "N")));

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                // The reader is opened only to run the procedure and is closed before the outputs
                // are read.
                IDataReader dr = Sql.SqlManager.ExecuteReader(cmd);
                dr.Close();

                // For example an output of 315 is turned into the string "315" and parsed back to
                // 315, the value returned.
                IDataParameter dp = ((IDataParameter)cmd.Parameters["@w_pay_no"]);
                // A null pay number on return becomes 0.
                paynum = dp.Value.Equals(DBNull.Value) ? 0 : int.Parse(dp.Value.ToString());

                dp = ((IDataParameter)cmd.Parameters["@w_message"]);
                // Unlike the pay number, a null message is returned as null, not as an empty
                // string.
                Message = dp.Value.Equals(DBNull.Value) ? null : dp.Value.ToString();
            }
            catch (SystemException e)
            {
                throw new ServiceException(
                    "Unable to validate Timesheet header details", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            // Returns the pay number as left by the procedure, which can differ from the one
            // passed in.
            return paynum;
        }

        //-------------------------------------------------------------------------
        public DataSet GenerateBackPay(
            string loginUser,
            bool listOnly,
            string bank,
            string empNum,
            decimal rate,
            DateTime dateFrom
            )
        {
            // An untyped DataSet, so each result set the back-pay procedure returns becomes its
            // own table.
            DataSet ds = new DataSet();
            IDbConnection dbConnection = null;

            try
            {
                // No transaction is begun, so whether the work is listed or applied, this method
                // does not roll it back on failure.
                dbConnection = Sql.SqlManager.CreateConnection(true);

                Sql.Statements.StoredProcStatement sp = null;
                
                sp = new Sql.Statements.StoredProcStatement("srvpp_back_pay");
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_login_user", loginUser));
                // "Y" only lists the back pay; "U" applies it.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_option", (listOnly ? "Y" : "U")));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_bank", bank));
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_emp_no", empNum));
                // The rate is a decimal and is passed unchanged.
                sp.Parameters.Add(new Sql.Tokens.Parameter(
                    "p_rate", rate));
                // The date 1900-01-01 stands for no start date and is sent as DBNull.
                if (dateFrom == new DateTime(1900, 1, 1))
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_date_from", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Sql.Tokens.Parameter(
                        "p_date_from", dateFrom));
                }

                IDbCommand cmd = sp.Command;
                cmd.Connection = dbConnection;

                IDbDataAdapter adaptor = Sql.SqlManager.CreateDataAdapter(cmd);
                adaptor.Fill(ds);

            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to process backpay", e);
            }
            finally
            {
                if (dbConnection != null)
                {
                    if (dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }

            // The tables are returned after the connection is closed; the caller reads them from
            // memory.
            return ds;
        }
    }
}
