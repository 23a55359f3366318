/*
 * Exposes matter stored procedures for linking, charge rates, disbursements, write-offs, fee
 * transfers, closing, archive destroy dates and draft bills. Most methods build a
 * StoredProcStatement, attach it to a connection from SqlManager.CreateConnection, run it, and
 * return a scalar, output parameters or a filled DataSet. Exceptions deriving from SystemException
 * are rethrown as ServiceException with a short message, and connections opened here are closed in
 * a finally block. TransferUnbilledFees and DeleteDraftBill run inside a transaction; the other
 * methods that open their own connection do not. The three SetMatterArchive methods load rows,
 * edit them in memory, and save them through CloseMatter or
 * MatterArchiveManager.UpdateArchiveMatters.
 */
using System;
using System.Data;
using System.Collections.Generic;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject
    {
        /// <summary>
        /// Runs srvupd_matter_link with the action, both matter numbers, the reference text and the
        /// user, and returns the procedure's scalar result as an int, or 0 when the scalar is null.
        /// </summary>
        public int LinkMatters(string action, int subMatter, int masterMatter, string matterRe, string userId)
        {
            // Declared outside the try so the finally block can see it; if CreateConnection
            // throws, it stays null and the close is skipped.
            IDbConnection connection = null;

            try
            {
                connection = SqlManager.CreateConnection(true);

                int result = 0;

                StoredProcStatement spStatement = new StoredProcStatement("srvupd_matter_link");
                spStatement.Parameters.Add(new Parameter("w_action", action));
                spStatement.Parameters.Add(new Parameter("w_sub_matter", subMatter));
                spStatement.Parameters.Add(new Parameter("w_master_matter", masterMatter));
                spStatement.Parameters.Add(new Parameter("w_matter_re", matterRe));
                spStatement.Parameters.Add(new Parameter("w_login_user", userId));

                IDbCommand cmd = spStatement.Command;
                cmd.Connection = connection;

                // A non-null scalar goes through ToString and int.Parse, so a value such as "12"
                // becomes 12, while a non-numeric value raises a FormatException that the catch
                // rethrows as ServiceException.
                object o = SqlManager.ExecuteScalar(cmd);
                
                if (o != null)
                    result = int.Parse(o.ToString());

                return result;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to link matter", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
        }


        /// <summary>
        /// Runs srvcm_cmrate for an author, scale, charge type and expense type, plus time units,
        /// scale units and a date, and packs the five output parameters into a Charge.
        /// </summary>
        public SolriVex.Model.Matter.Charge GetChargeRateEx(string Author, string Scale, string ChargeType, string ExpenseType, 
            decimal TimeUnits, decimal ScaleUnits, DateTime date)
        {
            // Created before the try, so a failure while creating the connection reaches the
            // caller unwrapped rather than as ServiceException.
            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("srvcm_cmrate");
                spStatement.Parameters.Add(new Parameter("w_mct_ppl", Author));
                spStatement.Parameters.Add(new Parameter("w_cma_scale", Scale));
                spStatement.Parameters.Add(new Parameter("w_cma_chg_type", ChargeType));
                spStatement.Parameters.Add(new Parameter("w_mct_exp_type", ExpenseType));
                spStatement.Parameters.Add(new Parameter("w_time_units", TimeUnits));
                spStatement.Parameters.Add(new Parameter("w_scale_units", ScaleUnits));
                spStatement.Parameters.Add(new Parameter("w_date", date));

                // The outputs carry null as their initial value and get explicit DbTypes so the
                // provider can size and type them.
                spStatement.Parameters.Add(new Parameter("w_amount", null, ParameterDirection.Output, DbType.Decimal));
                spStatement.Parameters.Add(new Parameter("w_act_cost", null, ParameterDirection.Output, DbType.Decimal));
                spStatement.Parameters.Add(new Parameter("w_work_value", null, ParameterDirection.Output, DbType.Decimal));
                spStatement.Parameters.Add(new Parameter("w_scale_amount", null, ParameterDirection.Output, DbType.Decimal));
                // Message output is an ANSI string capped at 1024 characters; longer text from the
                // procedure would not fit.
                spStatement.Parameters.Add(new Parameter("w_message", null, ParameterDirection.Output, DbType.AnsiString)
                    { Size = 1024 });


                IDbCommand cmd = spStatement.Command;
                cmd.Connection = connection;

                SqlManager.ExecuteNonQuery(cmd);

                // Outputs are read back by their "@"-prefixed names after the call, so they only
                // hold values once ExecuteNonQuery has returned.
                decimal amount = SqlHelper.GetOutputParameter<decimal>(cmd, "@w_amount");
                decimal actCost = SqlHelper.GetOutputParameter<decimal>(cmd, "@w_act_cost");
                decimal workValue = SqlHelper.GetOutputParameter<decimal>(cmd, "@w_work_value");
                // Only the scale amount is read as a nullable decimal and turned into 0 when
                // absent; the other three are read directly as decimal.
                decimal scaleAmount = SqlHelper.GetOutputParameter<decimal?>(cmd, "@w_scale_amount") ?? 0;
                string message = SqlHelper.GetOutputParameter<string>(cmd, "@w_message");

                return new SolriVex.Model.Matter.Charge(amount, actCost, workValue, scaleAmount, message);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve charge rate information", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Takes the same inputs as GetChargeRateEx but calls srvcm_cmratec and returns its rows
        /// instead of output parameters.
        /// </summary>
        public DataSet GetChargeRate(string Author, string Scale, string ChargeType, string ExpenseType,
            decimal TimeUnits, decimal ScaleUnits, DateTime date)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);
            // The DataSet and its ChargeRates table are created before the query, so callers
            // always get Tables[0] named ChargeRates, even when the procedure returns no rows.
            DataSet dataSet = new DataSet("ChargeRateDataSet");
            dataSet.Tables.Add("ChargeRates");

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("srvcm_cmratec");
                spStatement.Parameters.Add(new Parameter("w_mct_ppl", Author));
                spStatement.Parameters.Add(new Parameter("w_cma_scale", Scale));
                spStatement.Parameters.Add(new Parameter("w_cma_chg_type", ChargeType));
                spStatement.Parameters.Add(new Parameter("w_mct_exp_type", ExpenseType));
                spStatement.Parameters.Add(new Parameter("w_time_units", TimeUnits));
                spStatement.Parameters.Add(new Parameter("w_scale_units", ScaleUnits));
                spStatement.Parameters.Add(new Parameter("w_date", date));

                IDbCommand cmd = spStatement.Command;
                cmd.Connection = connection;

                // Fill writes only into the pre-made ChargeRates table; any further result sets
                // the procedure returns are not mapped to new tables.
                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Tables[0]);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve charge rate information", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return dataSet;
        }

        /// <summary>
        /// Calculate disbursement rate for disband
        /// </summary>
        public decimal CalculateDisbursementRate(
            string disbursementCode, 
            decimal units, 
            int? matterNo,
            decimal? existingAmount = default(decimal?),
            bool overrideOnly = false)
        {
            // In override-only mode both the fallback amount and the matter number are required,
            // because the result may fall back to existingAmount and the override is looked up per
            // matter.
            if (overrideOnly && !existingAmount.HasValue)
            {
                throw new ArgumentNullException(
                    nameof(existingAmount), 
                    $"Parameter '{nameof(existingAmount)}' can not be null if '{nameof(overrideOnly)}' is true.");
            }

            if (overrideOnly && !matterNo.HasValue)
            {
                throw new ArgumentNullException(
                    nameof(matterNo),
                    $"Parameter '{nameof(matterNo)}' can not be null if '{nameof(overrideOnly)}' is true.");
            }

            // Runs srvcm_disbursement_rate and reads back p_amount as a nullable decimal typed
            // Currency; p_amount is seeded with 0, and a missing matter number is sent as DBNull.
            var amount = SqlHelper.ExecuteNonQuery<decimal?>(
                "srvcm_disbursement_rate",
                new Dictionary<string, object>
                {
                    { "p_disb_code", disbursementCode },
                    { "p_units", units },
                    { "p_matter_no", matterNo.HasValue ? matterNo.Value : (object)DBNull.Value }, // this is nullable
                    { "p_amount", 0M },
                    { "p_override_only", overrideOnly }
                },
                "p_amount",
                DbType.Currency,
                null,
                "Unable to execute query");

            // In override-only mode a null result means no override applies, so the caller's
            // amount is kept; for example, existingAmount 50 with a null result returns 50, and a
            // result of 75 returns 75.
            if (overrideOnly)
            {
                if (!amount.HasValue)
                {
                    return existingAmount.Value;
                }

                return amount.Value;
            }

            // Outside override mode a null amount is treated as an error, with the code named in
            // the message, because no rate could be found.
            if (!amount.HasValue)
            {
                throw new ServiceException(
                    $"Error calculating disbursement amount, srvcm_disbursement_rate returned null value. Disbursement code '{disbursementCode}' may not exist.");
            }

            return amount.Value;
        }

        /// <summary>
        /// Reads the RWT and commission rates and the balance for a matter and invoice through
        /// output parameters, and returns false if either rate cannot be parsed.
        /// </summary>
        public bool matterRwtAndCommission(int matter, int inv_no, out decimal rwt, out decimal commission, out decimal balance)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);

            // All outputs and the return flag start at zero or true, so every out parameter holds
            // a defined value before the database call.
            rwt = 0.0M;
            commission = 0.0M;
            balance = 0.0M;
            bool bRet = true;

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("usp_ma_getRwtAndCommissionRate");
                spStatement.Parameters.Add(new Parameter("p_matter", matter));
                spStatement.Parameters.Add(new Parameter("p_inv_no", inv_no));
                // The rates and the balance come back as strings of up to 6 and 20 characters and
                // are parsed into decimals here rather than typed by the provider.
                spStatement.Parameters.Add(new Parameter("p_rwt", String.Empty, ParameterDirection.Output, DbType.String, 6));
                spStatement.Parameters.Add(new Parameter("p_comm", String.Empty, ParameterDirection.Output, DbType.String, 6));
                spStatement.Parameters.Add(new Parameter("p_balance", String.Empty, ParameterDirection.Output, DbType.String, 20));

                IDbCommand sqlComm = spStatement.Command;
                sqlComm.Connection = connection;
                // ExecuteScalar's return value is discarded; only the output parameters set by the
                // procedure are used.
                SqlManager.ExecuteScalar(sqlComm);

                // decimal.TryParse uses the current culture and sets the out value to 0 on
                // failure, so an unparsable rate gives 0 and flips the result to false.
                if (!decimal.TryParse(((IDataParameter)sqlComm.Parameters["@p_rwt"]).Value.ToString(), out rwt))
                    bRet = false;
                if (!decimal.TryParse(((IDataParameter)sqlComm.Parameters["@p_comm"]).Value.ToString(), out commission))
                    bRet = false;

                // Balance is parsed the same way but does not affect the result, so an unparsable
                // balance quietly stays 0 while the method still returns true.
                decimal.TryParse(((IDataParameter)sqlComm.Parameters["@p_balance"]).Value.ToString(), out balance);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("matterRwtAndCommission", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return bRet;
        }

        /// <summary>
        /// Returns the text that srvcm_cmmwu writes to its w_table output for a matter, or an empty
        /// string if no value is set.
        /// </summary>
        public string ShowWhereUsed(int matterNo)
        {
            string whereUsed = "";
            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                string matterTable = "";
                StoredProcStatement spStatement = new StoredProcStatement("srvcm_cmmwu");

                spStatement.Parameters.Add(new Parameter("w_cma_matter", matterNo));
                // The output parameter starts as an empty string, and 2048 is passed as its size
                // argument.
                spStatement.Parameters.Add(new Parameter("w_table", matterTable, ParameterDirection.Output, 2048));

                IDbCommand sqlComm = spStatement.Command;
                sqlComm.Connection = connection;
                SqlManager.ExecuteNonQuery(sqlComm);

                // Read back after execution by its "@"-prefixed name and turned into a string with
                // ToString.
                IDataParameter dataParam = (IDataParameter)sqlComm.Parameters["@w_table"];
                matterTable = dataParam.Value.ToString();

                whereUsed = matterTable;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Show where used", ex);
            }
            finally
            {
                // Closes only when the connection is open, unlike the null checks used elsewhere
                // in this class.
                if (connection.State.Equals(ConnectionState.Open))
                    connection.Close();
            }

            return whereUsed;
        }

        /// <summary>
        /// Returns every result set from srvcm_cmlwbg for a matter and author in an untyped
        /// DataSet.
        /// </summary>
        public DataSet GetFolioBringUpFlags(int Matter, string Author)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);
            DataSet dsFlags = new DataSet();

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("srvcm_cmlwbg");

                spStatement.Parameters.Add(new Parameter("w_matter", Matter));
                spStatement.Parameters.Add(new Parameter("w_author", Author));

                IDbCommand sqlComm = spStatement.Command;
                sqlComm.Connection = connection;

                var da = SqlManager.CreateDataAdapter(sqlComm);
                // Filling a whole DataSet lets ADO.NET create one table per result set, named
                // Table, Table1 and so on.
                da.Fill(dsFlags);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Get Folio Bringup Flags error", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return dsFlags;
        }

        /// <summary>
        /// Runs srvcm_costwo to write off a matter's costs under a journal number, transaction
        /// type, date and period, with no transaction of its own.
        /// </summary>
        public void MatterCostWriteOff(string userId, int matterNo, string journalNo, string transType, DateTime ybd, int periodNo)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("srvcm_costwo");

                spStatement.Parameters.Add(new Parameter("w_login_user", userId));
                spStatement.Parameters.Add(new Parameter("cma_matter", matterNo));
                spStatement.Parameters.Add(new Parameter("w_mct_jrnl_no", journalNo));
                spStatement.Parameters.Add(new Parameter("w_tr_type", transType));
                spStatement.Parameters.Add(new Parameter("w_ybd", ybd));
                spStatement.Parameters.Add(new Parameter("w_pno", periodNo));
                // This method always sends the write-off-on-closure flag as true.
                spStatement.Parameters.Add(new Parameter("w_write_off_on_matter_closure", true));

                IDbCommand cmd = spStatement.Command;
                cmd.Connection = connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Write off costs Failed", ex);
            }
            finally
            {
                // Connection was created outside the try, so it is never null here, and only an
                // open connection is closed.
                if (connection.State.Equals(ConnectionState.Open))
                    connection.Close();
            }
        }
        
        /// <summary>
        /// Transfer UnBilled Fees from one Matter to another
        /// </summary>
        public void TransferUnbilledFees(int fromMatter, int toMatter, string referenceNo, DateTime ybd, int periodNo, string loginUser)
        {
            // Moves unbilled fees between matters by running srvcm_transferdb in one transaction,
            // which is committed only if the procedure succeeds.
            IDbConnection connection = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;

            try
            {
                // If BeginTransaction throws, trans stays null, the Rollback below fails and that
                // failure is swallowed, and the ServiceException is still raised.
                trans = connection.BeginTransaction();

                StoredProcStatement spStatement = new StoredProcStatement("srvcm_transferdb");

                spStatement.Parameters.Add(new Parameter("w_from_matter", fromMatter));
                spStatement.Parameters.Add(new Parameter("w_to_matter", toMatter));
                spStatement.Parameters.Add(new Parameter("w_ref_no", referenceNo));
                spStatement.Parameters.Add(new Parameter("w_ybd", ybd));
                spStatement.Parameters.Add(new Parameter("w_pno", periodNo));
                spStatement.Parameters.Add(new Parameter("w_login_user", loginUser));

                IDbCommand cmd = spStatement.Command;
                // The command must be enlisted in the transaction on the same connection, or the
                // provider rejects it while a transaction is pending.
                cmd.Transaction = trans;
                cmd.Connection = connection;

                SqlManager.ExecuteNonQuery(cmd);

                trans.Commit();
            }
            catch (SystemException ex)
            {
                // Rollback errors are swallowed so that the exception that caused the failure
                // stays the inner exception of the ServiceException.
                try
                {
                    trans.Rollback();
                }
                catch
                { }
                finally
                {
                    // Thrown from the inner finally, so it fires whether Rollback succeeds or
                    // fails.
                    throw new ServiceException("Transfer unbilled fees", ex);
                }
            }
            finally
            {
                if (connection.State.Equals(ConnectionState.Open))
                    connection.Close();
            }
        }

        /// <summary>
        /// Writes closure and archive details for every row in mds.Matters back through
        /// SRVCM_CMMTMAA; the SetMatterArchive methods also use it as their save path.
        /// </summary>
        public void CloseMatter(string userId, MatterDataSet mds)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                // Each row is sent in its own call without a transaction, so if a later row fails,
                // the calls for earlier rows have already run.
                foreach (MatterDataSet.MattersRow matter in mds.Matters.Rows)
                {
                    StoredProcStatement spStatement = new StoredProcStatement("SRVCM_CMMTMAA");
                    spStatement.Parameters.Add(new Parameter("w_login_user", userId));
                    spStatement.Parameters.Add(new Parameter("w_cma_matter", matter.cma_matter));
                    // Typed DataSet getters throw on null columns, so each nullable date is
                    // checked with its Is...Null method first and sent as DBNull when empty.
                    spStatement.Parameters.Add(new Parameter("w_date_cl", matter.Iscma_date_clNull() ? (object)DBNull.Value : matter.cma_date_cl));
                    spStatement.Parameters.Add(new Parameter("w_arch_no", matter.cma_arch_no));
                    spStatement.Parameters.Add(new Parameter("w_location", matter.cma_location));
                    spStatement.Parameters.Add(new Parameter("w_review_date", matter.Iscma_review_dateNull() ? (object)DBNull.Value : matter.cma_review_date));
                    spStatement.Parameters.Add(new Parameter("w_destroy_date", matter.Iscma_destroy_dateNull() ? (object)DBNull.Value : matter.cma_destroy_date));
                    spStatement.Parameters.Add(new Parameter("w_destroy_date_actual", matter.Iscma_destroy_date_actualNull() ? (object)DBNull.Value : matter.cma_destroy_date_actual));
                    spStatement.Parameters.Add(new Parameter("w_missing", matter.cma_missing));
                    spStatement.Parameters.Add(new Parameter("w_location_ref", matter.cma_ext_desc));

                    IDbCommand cmd = spStatement.Command;
                    cmd.Connection = connection;

                    SqlManager.ExecuteNonQuery(cmd);
                }
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Close matter", ex);
            }
            finally
            {
                if (connection.State.Equals(ConnectionState.Open))
                    connection.Close();
            }
        }

        /// <summary>
        /// Fills an untyped DataSet with whatever result sets srvcm_pre_close_check returns for the
        /// matter, for the caller to inspect before closing.
        /// </summary>
        public DataSet PreCloseCheck(int matter)
        {
            DataSet returnData = new DataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("srvcm_pre_close_check");
                spStatement.Parameters.Add(new Parameter("w_cma_matter", matter));

                IDbCommand cmd = spStatement.Command;
                cmd.Connection = conn;

                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(returnData);

            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to perform pre-close check", ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return returnData;
        }

        /// <summary>
        /// For each live matter and each purged matter, copies the proposed destroy date into the
        /// actual destroy date and saves the rows back.
        /// </summary>
        public void SetMatterArchiveActualDestroyDateToProposed(IEnumerable<int> matters, IEnumerable<int> purgedMatters, string userId)
        {
            //Set in matter tables
            foreach (var matterNo in matters)
            {
                MatterDataSet mds = GetMatter(matterNo);

                if (mds.Matters.Count > 0)
                {
                    // Only rows that have a proposed destroy date are changed; rows without one
                    // keep their current actual date but are still sent to CloseMatter.
                    foreach (MatterDataSet.MattersRow mr in (from m in mds.Matters
                                                             where !m.Iscma_destroy_dateNull()
                                                             select m))
                    {
                        mr.cma_destroy_date_actual = mr.cma_destroy_date;
                    }
                    // Each matter is saved on its own, so a failure partway through the list
                    // leaves the earlier matters already updated.
                    CloseMatter(userId, mds);
                }
            }

            //Set in archive tables
            foreach (var matterNo in purgedMatters)
            {
                // Purged matters live in the archive tables, so they are read and written through
                // MatterArchiveManager, with a new instance for each matter.
                var man = new MatterArchive.MatterArchiveManager();
                MatterArchiveDataSet mads = man.GetArchiveMatters(matterNo);

                if (mads.ArchiveMatters.Count > 0)
                {
                    foreach (MatterArchiveDataSet.ArchiveMattersRow mr in (from m in mads.ArchiveMatters
                                                                           where !m.Iscmv_destroy_dateNull()
                                                                           select m))
                    {
                        mr.cmv_destroy_date_actual = mr.cmv_destroy_date;
                    }
                    man.UpdateArchiveMatters(mads, userId);
                }
            }
        }

        /// <summary>
        /// Sets the actual destroy date on every row of the given live and purged matters to one
        /// supplied date, or clears it when none is given.
        /// </summary>
        public void SetMatterArchiveActualDestroyDate(IEnumerable<int> matters, IEnumerable<int> purgedMatters, string userId, DateTime? actualDestroyDate)
        {
            //Set in matter tables
            foreach (var matterNo in matters)
            {
                MatterDataSet mds = GetMatter(matterNo);

                if (mds.Matters.Count > 0)
                {
                    foreach (MatterDataSet.MattersRow mr in mds.Matters)
                    {
                        // A null actualDestroyDate clears the column through the typed null setter
                        // rather than assigning a value.
                        if (actualDestroyDate.HasValue)
                            mr.cma_destroy_date_actual = actualDestroyDate.Value;
                        else
                            mr.Setcma_destroy_date_actualNull();
                    }
                    CloseMatter(userId, mds);
                }
            }

            //Set in archive tables
            foreach (var matterNo in purgedMatters)
            {
                var man = new MatterArchive.MatterArchiveManager();
                MatterArchiveDataSet mads = man.GetArchiveMatters(matterNo);

                if (mads.ArchiveMatters.Count > 0)
                {
                    foreach (MatterArchiveDataSet.ArchiveMattersRow mr in mads.ArchiveMatters)
                    {
                        if (actualDestroyDate.HasValue)
                            mr.cmv_destroy_date_actual = actualDestroyDate.Value;
                        else
                            mr.Setcmv_destroy_date_actualNull();
                    }
                    man.UpdateArchiveMatters(mads, userId);
                }
            }
        }

        /// <summary>
        /// Marks every row of the given live and purged matters as missing or not missing and saves
        /// them through the same paths as the destroy-date methods.
        /// </summary>
        public void SetMatterArchiveMissing(IEnumerable<int> matters, IEnumerable<int> purgedMatters, string userId, bool missing)
        {
            //Set in matter tables
            foreach (var matterNo in matters)
            {
                MatterDataSet mds = GetMatter(matterNo);

                if (mds.Matters.Count > 0)
                {
                    foreach (MatterDataSet.MattersRow mr in mds.Matters)
                    {
                        // Missing is stored as "Y", and not missing as an empty string rather than
                        // null.
                        mr.cma_missing = missing ? "Y" : "";
                    }
                    CloseMatter(userId, mds);
                }
            }

            //Set in archive tables
            foreach (var matterNo in purgedMatters)
            {
                var man = new MatterArchive.MatterArchiveManager();
                MatterArchiveDataSet mads = man.GetArchiveMatters(matterNo);

                if (mads.ArchiveMatters.Count > 0)
                {
                    foreach (MatterArchiveDataSet.ArchiveMattersRow mr in mads.ArchiveMatters)
                    {
                        mr.cmv_missing = missing ? "Y" : "";
                    }
                    man.UpdateArchiveMatters(mads, userId);
                }
            }
        }

        /// <summary>
        /// Loads the MatterControl rows for one matter into a new typed MatterDataSet through
        /// usp_ma_cma_GetMatterControl.
        /// </summary>
        public MatterDataSet GetMatterControl(int cmac_matter)
        {
            MatterDataSet returnData = new MatterDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement spStatement = new StoredProcStatement("usp_ma_cma_GetMatterControl");
                spStatement.Parameters.Add(new Parameter("p_cmac_matter", cmac_matter));

                IDbCommand cmd = spStatement.Command;
                cmd.Connection = conn;

                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(returnData.MatterControl);

                // AcceptChanges marks the loaded rows as Unchanged, so later saves of this dataset
                // treat only edits made after loading as changes.
                returnData.MatterControl.AcceptChanges();
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve matter control for matter " + cmac_matter, ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return returnData;
        }

        /// <summary>
        /// Deletes the draft bills listed in dds inside a single transaction, committing only if
        /// every row's delete succeeds.
        /// </summary>
        public void DeleteDraftBill(DeleteDataSet dds)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;

            try
            {
                trans = connection.BeginTransaction();
                // The internal overload does the row work on this transaction's connection, so all
                // deletes commit or roll back together.
                DeleteDraftBill(dds, trans);
                trans.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    trans.Rollback();
                }
                catch
                {
                }
                // Rollback failures are ignored so that the original exception is what the
                // ServiceException carries.
                throw new ServiceException("Unable to delete draft bill", ex);
            }
            finally
            {
                if (connection.State.Equals(ConnectionState.Open))
                    connection.Close();
            }

        }

        /// <summary>
        /// Runs gsp_ma_mdb_Delete once per row with the action "Delete", the action date and user,
        /// and the row id as the matter number, using the caller's transaction.
        /// </summary>
        internal void DeleteDraftBill(DeleteDataSet dds, IDbTransaction trans)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement spStatement = new StoredProcStatement("gsp_ma_mdb_Delete");

                spStatement.Parameters.Add(new Parameter("p_action", "Delete"));
                spStatement.Parameters.Add(new Parameter("p_mdb_act_date", row.act_date));
                spStatement.Parameters.Add(new Parameter("p_mdb_act_user", row.act_user));
                spStatement.Parameters.Add(new Parameter("p_mdb_matter_no", row.id));

                IDbCommand cmd = spStatement.Command;
                cmd.Transaction = trans;
                // The connection comes from the transaction, so the caller must pass a live
                // transaction and is responsible for committing or rolling it back.
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Searches matters through usp_ma_cma_SearchByVarious; every filter is optional, and unset
        /// filters are passed to SqlHelper as null values.
        /// </summary>
        public MatterDataSet SearchByVarious(
            int? matterNo = null, 
            string clientNo = null, 
            string lawyer = null, 
            string workType = null, 
            string workUnit = null,
            int maxRecords = 0,
            string filterUser = null,
            string filterUserClientWebAccess = null)
        {
            return SqlHelper.FillDataTable<MatterDataSet, MatterDataSet.MattersDataTable>(
                "usp_ma_cma_SearchByVarious",
                new Dictionary<string, object>
                {
                    {"p_cma_matter", matterNo},
                    {"p_cma_client", clientNo},
                    {"p_cma_ppl", lawyer},
                    {"p_cma_work_typ", workType},
                    {"p_cma_office", workUnit},
                    {"p_max_records", maxRecords},
                    {"p_filter_user", filterUser },
                    {"p_filter_user_cwa", filterUserClientWebAccess }
                },
                "Error performing matter search");
        }

        /// <summary>
        /// Returns the matters that usp_cwa_GetMatters lists for a resource number, as an untyped
        /// DataTable.
        /// </summary>
        public DataTable GetCwaMatters(string resource)
        {
            IDbConnection cn = null;

            DataTable returnData = new DataTable();

            try
            {
                cn = SqlManager.CreateConnection(true);

                StoredProcStatement spStatement = new StoredProcStatement("usp_cwa_GetMatters");
                spStatement.Parameters.Add(new Parameter("p_re_res_no", resource));


                var command = spStatement.Command;
                command.Connection = cn;

                var da = SqlManager.CreateDataAdapter(command);
                da.Fill(returnData);
            }
            catch (SystemException err)
            {
                // The inner error message is copied into the ServiceException text as well as kept
                // as its inner exception.
                throw new ServiceException("ClientAccess.GetMatters Error:\n" + err.Message, err);
            }
            finally
            {
                // The connection is created inside the try, so it may still be null here if
                // creation failed.
                if (cn != null)
                    if (cn.State.Equals(ConnectionState.Open))
                        cn.Close();
            }

            return returnData;
        }

        /// <summary>
        /// Builds the usp_ma_mdb_SearchAll statement with a record limit and returns whatever
        /// ExecuteDraftBillSearch produces for it.
        /// </summary>
        public MatterDataSet SearchDraftBillAll(int maxRecords)
        {
            StoredProcStatement spStatement = new StoredProcStatement("usp_ma_mdb_SearchAll");
            spStatement.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return ExecuteDraftBillSearch(spStatement);
        }
    }
}
