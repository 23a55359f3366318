/*
 * Wraps the stored procedures behind bank statement import, bank reconciliation adjustments and
 * the matching of ledger bank items against statement items. Most public methods create their own
 * connection, build a StoredProcStatement, attach its Command to that connection, and then either
 * fill a typed table or execute it. Failures are rethrown as ServiceException. Writes that touch
 * several rows share one transaction, so the rows commit or roll back together. The private
 * overloads of UpdateBankStatementItems and Reconcile take a connection or transaction from their
 * caller, which lets UploadBankStatement and AddItem fold them into one unit of work. The
 * w_import_item flag set by CheckBankStatementItemsForDuplicates is the same flag the item writer
 * filters on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger
{
    /// <summary>
    /// Holds no fields, so every call is independent and carries its own connection. Deriving from
    /// MarshalByRefObject lets callers in another AppDomain use an instance through a proxy rather
    /// than a copy.
    /// </summary>
    public class BankRecManager : MarshalByRefObject
    {
        #region Bank Statement

        /// <summary>
        /// Fills a fresh head table from usp_gl_bshd_GetByID. If no row matches the id, the table
        /// is returned empty rather than null.
        /// </summary>
        public GLBankRecDataSet.GL_Bank_Statement_HeadDataTable GetBankStatementHeadById(int id)
        {
            var result = new GLBankRecDataSet.GL_Bank_Statement_HeadDataTable();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_bshd_GetByID");
                sp.Parameters.Add(new Parameter("p_bshd_id", id));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                // Only SystemException is caught and wrapped here. Exceptions of other types pass
                // through unwrapped.
                da.Fill(result);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Bank Statement Search Error", se);
            }
            finally
            {
                // The null check covers a failed CreateConnection. Checking the state means only a
                // connection that is still open gets closed.
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the head lookup, for one statement item through usp_gl_bsit_GetByID. An
        /// unknown id yields an empty table.
        /// </summary>
        public GLBankRecDataSet.GL_Bank_Statement_ItemDataTable GetBankStatementItemById(int statementItemId)
        {
            var result = new GLBankRecDataSet.GL_Bank_Statement_ItemDataTable();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_bsit_GetByID");
                sp.Parameters.Add(new Parameter("p_bsit_id", statementItemId));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(result);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Bank Statement Item Search Error", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts the statement header, reads back its generated id, and stamps that id into every
        /// item row. It then writes the items, all inside one transaction, so a failure anywhere
        /// leaves neither header nor items saved. Returns the new header id.
        /// </summary>
        public Int32 UploadBankStatement(DateTime importDate, DateTime statementDate, string bankNo, string comment,
            string filename, string actUser, GLBankRecDataSet.GL_Bank_Statement_ItemDataTable items)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            // The -1 seed never reaches the caller, because every failure path throws before the
            // return.
            Int32 id = -1;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // BeginTransaction is called without an explicit Open, so this code relies on
                // CreateConnection returning the connection ready for a transaction.
                tran = conn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("gsp_gl_bshd_Update");
                sp.Parameters.Add(new Parameter("p_action", "Add"));
                // The header audit date comes from the server clock at the moment of the call, not
                // from the caller. Items, by contrast, carry their own act date.
                sp.Parameters.Add(new Parameter("p_bshd_act_date", DateTime.Now));
                sp.Parameters.Add(new Parameter("p_bshd_act_user", actUser));
                sp.Parameters.Add(new Parameter("p_bshd_bank_no", bankNo));
                sp.Parameters.Add(new Parameter("p_bshd_comment", comment));
                sp.Parameters.Add(new Parameter("p_bshd_filename", filename));
                // The 0 is only a placeholder for the output parameter. The procedure writes the
                // new header id into it, and it is read back after execution.
                sp.Parameters.Add(new Parameter("p_bshd_id", 0, ParameterDirection.Output));
                sp.Parameters.Add(new Parameter("p_bshd_import_date", importDate));
                sp.Parameters.Add(new Parameter("p_bshd_statement_date", statementDate));

                var idbc = sp.Command;
                idbc.Connection = conn;
                idbc.Transaction = tran;

                SqlManager.ExecuteNonQuery(idbc);

                // The key used here has an '@' prefix, while the parameter was added as
                // "p_bshd_id". The lookup depends on the names the built command actually holds. A
                // non-integer or DBNull value fails the cast, which lands in the catch and rolls
                // back.
                id = (System.Int32)((IDataParameter)idbc.Parameters["@p_bshd_id"]).Value;

                // Every row gets the head id, including rows not flagged for import. This must
                // happen before the item write so each "Add" carries the foreign key to the header
                // just created.
                foreach (GLBankRecDataSet.GL_Bank_Statement_ItemRow item in items)
                {
                    item.bsit_head_id = id;
                }

                // Passes the open connection and transaction so the item writes join the header
                // insert instead of opening their own.
                UpdateBankStatementItems(items, conn, tran, actUser);

                tran.Commit();
            }
            catch (System.Exception ex)
            {
                // Errors from the rollback itself are swallowed, including the case where no
                // transaction was started. That keeps the original failure as the one that gets
                // wrapped.
                try { tran.Rollback(); }
                catch { }
                // The inner message is copied into the outer message, so the caller sees the cause
                // without unwrapping.
                throw new ServiceException("Error uploading bank statement. " + ex.Message, ex);
            }
            finally
            {
                if (tran != null) { tran.Dispose(); tran = null; }
                // The connection is closed only when open, but it is disposed in every case and
                // the local is cleared.
                if (conn != null) { if (conn.State.Equals(ConnectionState.Open)) conn.Close(); conn.Dispose(); conn = null; }
            }

            return id;
        }

        /// <summary>
        /// Issues one gsp_gl_bshd_Delete per DeleteRow, all in one transaction, so either every
        /// listed header goes or none does. The audit date and user come from each row, not from
        /// the clock. An empty Delete table commits an empty transaction.
        /// </summary>
        public void DeleteBankStatement(DeleteDataSet dds)
        {
            // CreateConnection runs outside the try, so a failure here reaches the caller as the
            // raw exception, not a ServiceException.
            var conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();

                foreach (DeleteDataSet.DeleteRow row in dds.Delete)
                {
                    var statement = new StoredProcStatement("gsp_gl_bshd_Delete");
                    statement.Parameters.Add(new Parameter("p_action", "delete"));
                    statement.Parameters.Add(new Parameter("p_bshd_act_date", row.act_date));
                    statement.Parameters.Add(new Parameter("p_bshd_act_user", row.act_user));
                    statement.Parameters.Add(new Parameter("p_bshd_id", row.id));

                    var idbc = statement.Command;
                    idbc.Connection = conn;
                    idbc.Transaction = tran;

                    // Runs through the command's own ExecuteNonQuery rather than
                    // SqlManager.ExecuteNonQuery, as the other delete and adjustment loops do.
                    idbc.ExecuteNonQuery();
                }

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); }
                catch { }
                throw new ServiceException("Failed to delete bank statement", se);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Public entry that wraps the private item writer in its own connection and transaction.
        /// Either all qualifying rows are written or none are.
        /// </summary>
        public void UpdateBankStatementItems(GLBankRecDataSet.GL_Bank_Statement_ItemDataTable items, string actUser)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                UpdateBankStatementItems(items, conn, tran, actUser);

                tran.Commit();
            }
            catch (System.Exception ex)
            {
                tran.Rollback();
                throw new ServiceException("Error updating bank statement items. " + ex.Message, ex);
            }
            finally
            {
                // Disposal errors on the transaction are swallowed so they can't mask a result or
                // an exception already on its way out.
                if (tran != null) { try { tran.Dispose(); } catch { } tran = null; }
                if (conn != null) { if (conn.State == ConnectionState.Open) conn.Close(); conn.Dispose(); conn = null; }
            }
        }

        /// <summary>This is to prevent opening & closing DB Connnections for every statement item database calls</summary>
        private void UpdateBankStatementItems(GLBankRecDataSet.GL_Bank_Statement_ItemDataTable items, IDbConnection conn, IDbTransaction tran, string actUser)
        {
            // Writes only rows whose w_import_item is "Y", so items flagged as duplicates are
            // skipped. RowState then picks the action. For example, rows (Added, Y), (Modified, N)
            // and (Unchanged, Y) produce a single "Add" call. AcceptChanges is never called, so
            // the rows keep their states after the commit.
            foreach (GLBankRecDataSet.GL_Bank_Statement_ItemRow item in items.Where(i => i.w_import_item == "Y"))
            {
                string action;

                // Added maps to "Add" and Modified maps to "Update". Every other state is skipped
                // before any statement is built.
                switch (item.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Update";
                        break;
                    default:
                        continue;
                }

                var statement = new StoredProcStatement("gsp_gl_bsit_Update");
                statement.Parameters.Add(new Parameter("p_action", action));
                // The act date is taken from the row, while the act user comes from the method
                // argument for every row.
                statement.Parameters.Add(new Parameter("p_bsit_act_date", item.bsit_act_date));
                statement.Parameters.Add(new Parameter("p_bsit_act_user", actUser));
                statement.Parameters.Add(new Parameter("p_bsit_amount", item.bsit_amount));
                statement.Parameters.Add(new Parameter("p_bsit_description", item.bsit_description));
                statement.Parameters.Add(new Parameter("p_bsit_flag", item.bsit_flag));
                statement.Parameters.Add(new Parameter("p_bsit_head_id", item.bsit_head_id));
                // bsit_id is sent for both actions. For an "Add" it carries whatever the new row
                // holds.
                statement.Parameters.Add(new Parameter("p_bsit_id", item.bsit_id));
                statement.Parameters.Add(new Parameter("p_bsit_rec_by", item.bsit_rec_by));
                // The reconciliation date is the one column checked for null and sent as DBNull.
                // The other columns are read through typed getters with no null check, so they
                // must hold values.
                statement.Parameters.Add(new Parameter("p_bsit_rec_date", item.Isbsit_rec_dateNull() ? DBNull.Value : (object)item.bsit_rec_date));
                statement.Parameters.Add(new Parameter("p_bsit_transaction_date", item.bsit_transaction_date));

                var idbc = statement.Command;
                idbc.Connection = conn;
                idbc.Transaction = tran;

                SqlManager.ExecuteNonQuery(idbc);
            }
        }

        /// <summary>
        /// Queries database to check if any of the statement items are already existing on the database
        /// </summary>
        /// <returns>items table plus it's duplicate flags and import flags</returns>
        public GLBankRecDataSet CheckBankStatementItemsForDuplicates(string bankNo, GLBankRecDataSet items)
        {
            // Clear and reset the duplicate flag
            foreach (var item in items.GL_Bank_Statement_Item)
            {
                // Every row is reset to a non-duplicate, importable state first. Flags from an
                // earlier check therefore don't linger, and only rows the procedure returns are
                // switched below.
                item.w_duplicate_item = "N";
                item.w_import_item = "Y";
            }

            // Serialises every item as an <item> element with id, date, amount and description
            // under one <bank_statement_import> root. XElement writes the values in XML format;
            // for example, an amount of 12.50 becomes <amount>12.50</amount>. The id lets the
            // procedure's results be mapped back to rows.
            var itemsXml = new XDocument(
                new XElement("bank_statement_import", items.GL_Bank_Statement_Item.Select(i => new XElement("item",
                        new XElement("id", i.bsit_id),
                        new XElement("date", i.bsit_transaction_date),
                        new XElement("amount", i.bsit_amount),
                        new XElement("description", i.bsit_description)
                    )
                ))
            );

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                // Sends the bank number and the XML text as the two parameters. The procedure
                // returns one row per clashing item, with the item id in the first column.
                StoredProcStatement sp = new StoredProcStatement("usp_gl_bsit_CheckForDuplicates");
                sp.Parameters.Add(new Parameter("p_bank", bankNo));
                sp.Parameters.Add(new Parameter("p_item_data", itemsXml.ToString()));

                var idbc = sp.Command;
                idbc.Connection = conn;

                using (IDataReader rdr = SqlManager.ExecuteReader(idbc))
                {
                    while (rdr.Read())
                    {
                        // Flag duplicate records
                        Int32 id = rdr.GetInt32(0);
                        // Rows are matched on bsit_id. If two in-memory rows share an id, only the
                        // first is flagged.
                        var recordToFlag = items.GL_Bank_Statement_Item.FirstOrDefault(i => i.bsit_id == id);
                        // The row is marked as a duplicate and excluded from import.
                        // UpdateBankStatementItems filters on this w_import_item value.
                        recordToFlag.w_duplicate_item = "Y";
                        recordToFlag.w_import_item = "N";
                    }
                }
            }
            catch (System.Exception se)
            {
                throw new ServiceException("Error checking bank statement for duplicates. " + se.Message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    conn = null;
                }
            }

            // Returns the same dataset instance the caller passed in, changed in place, rather
            // than a new one.
            return items;
        }

        /// <summary>
        /// Looks up stored items for one bank that match a single date, amount and description
        /// through usp_gl_bsit_GetDuplicates. The adapter is disposed once the fill finishes.
        /// </summary>
        public GLBankRecDataSet.GL_Bank_Statement_ItemDataTable GetDuplicates(string bankNo, DateTime transactionDate, decimal amount, string description)
        {
            var result = new GLBankRecDataSet.GL_Bank_Statement_ItemDataTable();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_bsit_GetDuplicates");
                sp.Parameters.Add(new Parameter("p_bank", bankNo));
                sp.Parameters.Add(new Parameter("p_transaction_date", transactionDate));
                sp.Parameters.Add(new Parameter("p_amount", amount));
                sp.Parameters.Add(new Parameter("p_description", description));

                var idbc = sp.Command;
                idbc.Connection = conn;

                using (DbDataAdapter da = SqlManager.CreateDataAdapter(idbc))
                {
                    da.Fill(result);
                }
            }
            catch (System.Exception se)
            {
                throw new ServiceException("Error checking bank statement for duplicates. " + se.Message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    conn = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one item's bsit_flag with a single call on its own connection. There is no
        /// transaction, and the act user is passed along for the procedure.
        /// </summary>
        public void SetStatementItemStatus(int statementItemId, string status, string user)
        {
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_bsit_SetStatus");
                sp.Parameters.Add(new Parameter("p_bsit_id", statementItemId));
                sp.Parameters.Add(new Parameter("p_bsit_flag", status));
                sp.Parameters.Add(new Parameter("p_act_user", user));

                var idbc = sp.Command;
                idbc.Connection = conn;

                SqlManager.ExecuteNonQuery(idbc);
            }
            catch (System.Exception ex)
            {
                throw new ServiceException("Error setting bank statement item status. " + ex.Message, ex);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        #endregion

        #region "Bank Rec Adjustments"
        /// <summary>
        /// Fills only the Bank_Rec_Adjustments table of a new dataset with the adjustments for one
        /// bank. If none exist, the table is left empty.
        /// </summary>
        public BankRecAdjustmentDataSet GetBankRecAdjustments(string bank)
        {
            var result = new BankRecAdjustmentDataSet();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_zz_bra_GetBankRecAdjustments");
                sp.Parameters.Add(new Parameter("p_bank_no", bank));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(result.Bank_Rec_Adjustments);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Bank Reconciliation Adjustment Search Error", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Same fill as the by-bank lookup, keyed on a single adjustment id.
        /// </summary>
        public BankRecAdjustmentDataSet GetBankRecAdjustment(int bankRecID)
        {
            var result = new BankRecAdjustmentDataSet();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_zz_bra_GetBankRecAdjustmentByID");
                sp.Parameters.Add(new Parameter("p_bra_id", bankRecID));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(result.Bank_Rec_Adjustments);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Bank Reconciliation Adjustment Search Error", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Writes every Added or Modified adjustment row through gsp_zz_bra_Update in one
        /// transaction. Unlike the statement item writer, there is no import-flag filter. Deleted
        /// and Unchanged rows are left alone.
        /// </summary>
        public void UpdateBankRecAdjustments(BankRecAdjustmentDataSet bankRecDS, string actUser)
        {
            var conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();

                foreach (BankRecAdjustmentDataSet.Bank_Rec_AdjustmentsRow row in bankRecDS.Bank_Rec_Adjustments)
                {
                    // The empty string stands for "no action". States other than Added and
                    // Modified leave it empty, and the Length check below skips the row.
                    string action = "";

                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Update";
                            break;
                    }

                    if (action.Length > 0)
                    {
                        var statement = new StoredProcStatement("gsp_zz_bra_Update");
                        statement.Parameters.Add(new Parameter("p_action", action));
                        // The row's own act date is sent, while the act user comes from the method
                        // argument.
                        statement.Parameters.Add(new Parameter("p_bra_act_date", row.bra_act_date));
                        statement.Parameters.Add(new Parameter("p_bra_act_user", actUser));
                        statement.Parameters.Add(new Parameter("p_bra_amount", row.bra_amount));
                        statement.Parameters.Add(new Parameter("p_bra_bank_no", row.bra_bank_no));
                        statement.Parameters.Add(new Parameter("p_bra_date", row.bra_date));
                        statement.Parameters.Add(new Parameter("p_bra_detail", row.bra_detail));
                        statement.Parameters.Add(new Parameter("p_bra_id", row.bra_id));

                        var idbc = statement.Command;
                        idbc.Connection = conn;
                        idbc.Transaction = tran;

                        idbc.ExecuteNonQuery();
                    }
                }

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); }
                catch { }
                throw new ServiceException("Failed to update bank reconciliation adjustment", se);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// One gsp_zz_bra_Delete per DeleteRow, all committed together or all rolled back. The
        /// audit values are taken from each delete row.
        /// </summary>
        public void DeleteBankRecAdjustment(DeleteDataSet dds)
        {
            var conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();

                foreach (DeleteDataSet.DeleteRow row in dds.Delete)
                {
                    var statement = new StoredProcStatement("gsp_zz_bra_Delete");
                    statement.Parameters.Add(new Parameter("p_action", "delete"));
                    statement.Parameters.Add(new Parameter("p_bra_act_date", row.act_date));
                    statement.Parameters.Add(new Parameter("p_bra_act_user", row.act_user));
                    statement.Parameters.Add(new Parameter("p_bra_id", row.id));

                    var idbc = statement.Command;
                    idbc.Connection = conn;
                    idbc.Transaction = tran;

                    idbc.ExecuteNonQuery();
                }

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); }
                catch { }
                throw new ServiceException("Failed to delete bank reconciliation adjustment", se);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs one procedure whose rows fill FormData of a new FormsDataSet. The bank, cash book
        /// reporting option, cut-off date, year, period and user are passed through unchanged under
        /// w_ names.
        /// </summary>
        public FormsDataSet PrintBankReconciliation(string bank, string cashBookReportingOption, DateTime dateTo, string year, Int32 period, string userID)
        {
            var result = new FormsDataSet();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                // run unreconciled items
                StoredProcStatement sp = new StoredProcStatement("srvbr_brlur");
                sp.Parameters.Add(new Parameter("w_bank_no", bank));
                sp.Parameters.Add(new Parameter("w_cb_reporting_option", cashBookReportingOption));
                sp.Parameters.Add(new Parameter("w_date", dateTo));
                sp.Parameters.Add(new Parameter("w_year_ind", year));
                sp.Parameters.Add(new Parameter("w_pno", period));
                sp.Parameters.Add(new Parameter("w_user_id", userID));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(result.FormData);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to print bank reconciliation.", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }


        #region Bank Reconciliation

        /// <summary>
        /// Shared runner for the SearchBy family. It attaches the prepared statement to a new
        /// connection and fills only UnRecdItems. Every result therefore lands in that table,
        /// whatever reconciled indicator was passed.
        /// </summary>
        private GLBankRecDataSet Search(StoredProcStatement sp)
        {
            GLBankRecDataSet resultDS = new GLBankRecDataSet();
            IDbConnection Conn = null;
            try
            {
                //retrieve unreconciled transactions
                Conn = SqlManager.CreateConnection(true);

                var idbc = sp.Command;
                idbc.Connection = Conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(resultDS.UnRecdItems);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Bank Reconciliation Search Error", se);
            }
            finally
            {
                if (Conn != null && Conn.State.Equals(ConnectionState.Open))
                {
                    Conn.Close();
                }
            }
            return resultDS;
        }

        /// <summary>
        /// The SearchBy variants for reference, transaction date, amount and all call the same
        /// procedure with the same parameter list. They differ only in which of ref, date or amount
        /// carries a value; the others are sent as DBNull.
        /// </summary>
        public GLBankRecDataSet SearchByReferenceNo(string bankCode, string referenceNo, string reconciledInd, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchBy");
            sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
            sp.Parameters.Add(new Parameter("p_glb_ref", referenceNo));
            sp.Parameters.Add(new Parameter("p_glb_date", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_amount", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_reconciled_ind", reconciledInd));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return Search(sp);
        }

        /// <summary>
        /// Same parameter layout as SearchByReferenceNo, but routed to the separate
        /// usp_gl_glb_SearchByExact procedure.
        /// </summary>
        public GLBankRecDataSet SearchByReferenceNoExact(string bankCode, string referenceNo, string reconciledInd, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchByExact");
            sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
            sp.Parameters.Add(new Parameter("p_glb_ref", referenceNo));
            sp.Parameters.Add(new Parameter("p_glb_date", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_amount", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_reconciled_ind", reconciledInd));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return Search(sp);
        }

        public GLBankRecDataSet SearchByTransactionDate(string bankCode, DateTime transactionDate, string reconciledInd, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchBy");
            sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
            sp.Parameters.Add(new Parameter("p_glb_ref", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_date", transactionDate));
            sp.Parameters.Add(new Parameter("p_glb_amount", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_reconciled_ind", reconciledInd));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return Search(sp);
        }

        public GLBankRecDataSet SearchByAmount(string bankCode, decimal amount, string reconciledInd, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchBy");
            sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
            sp.Parameters.Add(new Parameter("p_glb_ref", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_date", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_amount", amount));
            sp.Parameters.Add(new Parameter("p_reconciled_ind", reconciledInd));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return Search(sp);
        }

        public GLBankRecDataSet SearchByAll(string bankCode, string reconciledInd, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchBy");
            sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
            sp.Parameters.Add(new Parameter("p_glb_ref", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_date", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_glb_amount", DBNull.Value));
            sp.Parameters.Add(new Parameter("p_reconciled_ind", reconciledInd));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return Search(sp);
        }

        /// <summary>
        /// Passes only the bank code to its own procedure, with no reconciled indicator or row
        /// limit. Results still go into UnRecdItems.
        /// </summary>
        public GLBankRecDataSet SearchByBank(string bankCode)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchByBank");
            sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));

            return Search(sp);
        }

        /// <summary>
        /// Looks up by a single glb id. Any match lands in UnRecdItems like every other search.
        /// </summary>
        public GLBankRecDataSet SearchById(int id)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_SearchById");
            sp.Parameters.Add(new Parameter("p_glb_id", id));

            return Search(sp);
        }

        /// <summary>
        /// Calls the same procedure twice on one connection. The first call, with rec flag "Y",
        /// fills RecdItems; the second, with "N", fills UnRecdItems. maxRecords is passed to each
        /// call separately.
        /// </summary>
        public GLBankRecDataSet GetBankRecItems(string bankCode, int maxRecords)
        {
            StoredProcStatement sp;

            DbDataAdapter da = null;
            GLBankRecDataSet resultDS = new GLBankRecDataSet();
            IDbConnection Conn = null;

            try
            {
                // retrieve unreconciled and reconciled transactions
                Conn = SqlManager.CreateConnection(true);

                IDbCommand idbc = null;

                sp = new StoredProcStatement("usp_gl_getBankRecItemByBKCode");
                sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
                sp.Parameters.Add(new Parameter("p_glb_rec_flag", "Y"));
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

                idbc = sp.Command;
                idbc.Connection = Conn;

                da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(resultDS.RecdItems);

                sp = new StoredProcStatement("usp_gl_getBankRecItemByBKCode");
                sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
                sp.Parameters.Add(new Parameter("p_glb_rec_flag", "N"));
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

                idbc = sp.Command;
                idbc.Connection = Conn;

                da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(resultDS.UnRecdItems);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Bank Reconciliation records from the database", se);
            }
            finally
            {
                if (Conn != null && Conn.State.Equals(ConnectionState.Open))
                {
                    Conn.Close();
                }
            }

            return resultDS;

        }

        /// <summary>
        /// Reads the parameter rows of type "BR" for this bank code through ParametersManager and
        /// returns Par_Num3 of the first row. It returns 0 when no row exists. Only
        /// ServiceException is caught and rewrapped.
        /// </summary>
        public decimal GetOpeningBal(string bankCode)
        {
            decimal opBalance = new decimal();

            try
            {
                ParametersManager parMgr = new ParametersManager();
                var parsDS = parMgr.SearchByParTypeAndCode("BR", bankCode, true);

                if (!parsDS.Parameters.Rows.Count.Equals(0))
                {
                    opBalance = parsDS.Parameters[0].Par_Num3;
                }
            }
            catch (ServiceException se)
            {
                throw new ServiceException("Unable to obtain Bank Account's Opening Balance from the database", se);
            }

            return opBalance;
        }

        /// <summary>
        /// Returns an untyped DataSet holding whatever result sets the procedure produces. With no
        /// table mappings, the adapter names them Table, Table1 and so on.
        /// </summary>
        public DataSet GetCRDRBalances(string bankCode, string reconciledInd)
        {
            DataSet ds = new DataSet();
            IDbConnection Conn = null;

            try
            {
                Conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_GetCRDRBalances");
                sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));
                sp.Parameters.Add(new Parameter("p_reconciled_ind", reconciledInd));

                var idbc = sp.Command;
                idbc.Connection = Conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(ds);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Bank's corresponding GL Account No from the database", se);
            }
            finally
            {
                if (Conn != null && Conn.State.Equals(ConnectionState.Open))
                {
                    Conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Reads glb_amount from the first row of the result. Both an empty result and a DBNull
        /// amount give 0. The value goes through ToString and decimal.Parse, so both steps use the
        /// current culture.
        /// </summary>
        public decimal GetReconciledTotal(string bankCode)
        {
            decimal total = new decimal();
            DataTable dt = new DataTable();
            IDbConnection Conn = null;
            DbDataAdapter da = null;

            try
            {
                Conn = SqlManager.CreateConnection(true);

                var spStmt = new StoredProcStatement("usp_gl_getReconciledTotalByBKCode");
                spStmt.Parameters.Add(new Parameter("p_glb_bank_code", bankCode));

                var idbc = spStmt.Command;
                idbc.Connection = Conn;

                da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(dt);

                if (!dt.Rows.Count.Equals(0))
                {
                    if (!dt.Rows[0]["glb_amount"].Equals(DBNull.Value))
                        total = decimal.Parse(dt.Rows[0]["glb_amount"].ToString());
                    else
                        total = decimal.Zero;
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Bank Account's Reconciled Total from the database", se);
            }
            finally
            {
                if (Conn != null && Conn.State.Equals(ConnectionState.Open))
                {
                    Conn.Close();
                }
            }

            return total;
        }

        /// <summary>
        /// Same shape as GetReconciledTotal but calls the unreconciled-total procedure; no rows or
        /// DBNull again give 0.
        /// </summary>
        public decimal GetUnreconciledTotal(string bankCode)
        {
            decimal total = new decimal();
            DataTable dt = new DataTable();
            IDbConnection Conn = null;
            DbDataAdapter da = null;

            try
            {
                Conn = SqlManager.CreateConnection(true);

                var spStmt = new StoredProcStatement("usp_gl_getUnReconciledTotalByBKCode");
                spStmt.Parameters.Add(new Parameter("p_glb_bank_code", bankCode));

                var idbc = spStmt.Command;
                idbc.Connection = Conn;

                da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(dt);

                if (!dt.Rows.Count.Equals(0))
                {
                    if (!dt.Rows[0]["glb_amount"].Equals(DBNull.Value))
                        total = decimal.Parse(dt.Rows[0]["glb_amount"].ToString());
                    else
                        total = decimal.Zero;
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Bank Account's Reconciled Total from the database", se);
            }
            finally
            {
                if (Conn != null && Conn.State.Equals(ConnectionState.Open))
                {
                    Conn.Close();
                }
            }

            return total;
        }

        /// <summary>
        /// Inserts a single bank item through usp_gl_glb_AddItem on its own connection, with no
        /// transaction. The payee argument is stored as the rec reference.
        /// </summary>
        public void BringForward(string bank, string reference, string payee, string narrative, string type, DateTime tranDate, decimal amount)
        {
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_glb_AddItem");
                sp.Parameters.Add(new Parameter("p_glb_amount", amount));
                sp.Parameters.Add(new Parameter("p_glb_bk_code", bank));
                sp.Parameters.Add(new Parameter("p_glb_date", tranDate));
                sp.Parameters.Add(new Parameter("p_glb_nar", narrative));
                sp.Parameters.Add(new Parameter("p_glb_rec_ref", payee));
                sp.Parameters.Add(new Parameter("p_glb_ref", reference));
                sp.Parameters.Add(new Parameter("p_glb_type", type));

                var idbc = sp.Command;
                idbc.Connection = conn;

                SqlManager.ExecuteNonQuery(idbc);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Failed to bring forward balances", se);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the caller's transaction and that transaction's connection, so it sees the work
        /// already done in that unit. The scalar result is cast straight to string.
        /// </summary>
        private string GetGLAcctNo(string bankCode, IDbTransaction tran )
        {
            string result = "";
            IDbCommand idbc = null;

            try
            {

                var sp = new StoredProcStatement("usp_gl_getBankGLAcct");
                sp.Parameters.Add(new Parameter("p_glb_bk_code", bankCode));

                idbc = sp.Command;
                idbc.Connection = tran.Connection;
                idbc.Transaction = tran;

                result = (string)SqlManager.ExecuteScalar(idbc);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Bank's corresponding GL Account No from the database", se);
            }
            
            return result;
        }

        /// <summary>
        /// Posts a balanced journal in one transaction. A bank line of +amount is followed by an
        /// offset line of -(amount - gstAmount) on glAcctNo and, when GST is non-zero, a GST line
        /// of -gstAmount. For example, 110 with GST 10 gives +110, -100 and -10, summing to 0. It
        /// then links the first new ledger row to a bank rec record and, if a statement item was
        /// given, reconciles the two. Returns the bank rec id, or null.
        /// </summary>
        public int? AddItem(string bankCode, string itemNo, string reconciliationReference, DateTime tranDate, string narrative, decimal amount, decimal gstAmount, string glAcctNo, string yearInd, DateTime ybd, int periodNo, string userID, int? statementItemId = null, string gstStatusCode = null)
        {
            int? bankRecId = null;
            string jrnlNo = "";
            string acctNo = "";
            // Counter for glf_br_trans_no, so the lines are numbered 1, 2 and, when there is GST,
            // 3.
            int trans = 1;
            string type = "DE";
            // The country code is the first character of bankCode, so bankCode must be non-empty.
            // This runs before the try, so a bad code surfaces unwrapped.
            string countryCode = bankCode.Substring(0, 1);

            GeneralLedgerDataset.ChartHistoryRow cr;
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {

                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // JournalManager receives the same transaction for numbering and for the journal
                // update, so the journal number and its rows commit or roll back with the rest.
                JournalManager jm = new JournalManager();

                // first create a General Journal type DE
                jrnlNo = jm.GetNextJournalNo("GJ", tran);

                GeneralLedgerDataset ds = new GeneralLedgerDataset();

                acctNo = "";

                // The bank's own GL account is looked up within the same transaction and used for
                // the first line.
                acctNo = GetGLAcctNo(bankCode, tran);

                // bank account part
                cr = ds.ChartHistory.NewChartHistoryRow();

                cr.glf_ID = 1;
                cr.glf_jrnl_no = jrnlNo;
                cr.glf_source_no = 0;
                cr.glf_br_trans_no = trans++;
                cr.glf_type = type;
                cr.glf_year_ind = yearInd;
                cr.glf_ybd = ybd;
                cr.glf_pno = periodNo;
                cr.glf_date = tranDate;
                cr.glf_acct_no = acctNo;
                cr.glf_bank_no = bankCode;
                cr.glf_ref = itemNo;
                cr.glf_nar = narrative;
                // The bank line carries the amount exactly as given, including its sign.
                cr.glf_amount = amount;
                cr.glf_act_date = DateTime.Now;
                cr.glf_act_user = userID;
                cr.glf_audit_no = 0;

                ds.ChartHistory.AddChartHistoryRow(cr);


                // income/expense part
                cr = ds.ChartHistory.NewChartHistoryRow();

                cr.glf_ID = 2;
                cr.glf_jrnl_no = jrnlNo;
                cr.glf_source_no = 0;
                cr.glf_br_trans_no = trans++;
                cr.glf_type = type;
                cr.glf_year_ind = yearInd;
                cr.glf_ybd = ybd;
                cr.glf_pno = periodNo;
                cr.glf_date = tranDate;
                cr.glf_acct_no = glAcctNo;
                cr.glf_bank_no = bankCode;
                cr.glf_ref = itemNo;
                cr.glf_nar = narrative;
                // The offset line excludes the GST portion. With amount 110 and GST 10 it is -100,
                // leaving the -10 for the GST line.
                cr.glf_amount = -1 * (amount - gstAmount);
                cr.glf_act_date = DateTime.Now;
                cr.glf_act_user = userID;
                cr.glf_audit_no = 0;
                // The GST status is set only on the offset line, not on the bank or GST lines.
                cr.glf_gst_status = gstStatusCode;

                ds.ChartHistory.AddChartHistoryRow(cr);

                // GST part
                if (!gstAmount.Equals(decimal.Zero))
                {
                    // The third line is built only when gstAmount is non-zero. With zero GST the
                    // journal has two lines, and +amount and -amount still balance.
                    cr = ds.ChartHistory.NewChartHistoryRow();

                    cr.glf_ID = 3;
                    cr.glf_jrnl_no = jrnlNo;
                    cr.glf_source_no = 0;
                    cr.glf_br_trans_no = trans++;
                    cr.glf_type = type;
                    cr.glf_year_ind = yearInd;
                    cr.glf_ybd = ybd;
                    cr.glf_pno = periodNo;
                    cr.glf_date = tranDate;
                    // The GST account comes from ParametersManager, chosen by whether the status
                    // code contains "E" (case-sensitive) and by the country code. A blank status
                    // gives an empty account number. This lookup does not get the transaction.
                    cr.glf_acct_no = !string.IsNullOrWhiteSpace(gstStatusCode)
                        ? new ParametersManager().GetGstAccountForCompany(gstStatusCode.Contains("E"), countryCode)
                        : string.Empty;
                    cr.glf_bank_no = bankCode;
                    cr.glf_ref = itemNo;
                    cr.glf_nar = narrative;
                    cr.glf_amount = -1 * gstAmount;
                    cr.glf_act_date = DateTime.Now;
                    cr.glf_act_user = userID;
                    cr.glf_audit_no = 0;
                    // Links the GST line to the bank line with glf_ID 1.
                    cr.glf_parentId = 1;

                    ds.ChartHistory.AddChartHistoryRow(cr);
                }

                // Writes the journal rows inside the transaction and returns a list of codes. Only
                // the first code is used below.
                List<int> trnCodes = jm.UpdateGLJournal(ds, tran);

                // Update Bank Reconciliation Record
                if (trnCodes.Count > 0)
                {
                    // Attaches the reconciliation reference to the bank record behind the first
                    // journal code. The scalar it returns becomes the bank rec id.
                    var sp = new StoredProcStatement("usp_gl_glb_UpdateRecReference");

                    sp.Parameters.Add(new Parameter("p_glf_ID", trnCodes[0]));
                    sp.Parameters.Add(new Parameter("p_glb_rec_ref", reconciliationReference));
                    sp.Parameters.Add(new Parameter("p_user_id", userID));

                    IDbCommand idbc = sp.Command;
                    idbc.Connection = conn;
                    idbc.Transaction = tran;

                    var result = SqlManager.ExecuteScalar(idbc);

                    // Only an int result sets the id. Null, DBNull or any other type leaves
                    // bankRecId null, so the reconcile step is skipped and null is returned.
                    if (result is int)
                        bankRecId = (int)result;
                }

                // Reconcile if needed
                if (statementItemId.HasValue && bankRecId.HasValue)
                    Reconcile(tran, new List<int> { statementItemId.Value }, new List<int> { bankRecId.Value }, userID, reconciliationReference);

                // The commit covers the journal, the reference update and the optional reconcile
                // together.
                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Failed to Add Item", se);
            }
            finally
            {
                // The connection is closed here whenever it exists, but is not disposed.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return bankRecId;
        }

        /// <summary>
        /// Core reconcile on the caller's transaction. Both id lists are sent as comma-joined text;
        /// for example, [3, 7] becomes "3,7" and an empty list becomes "". Any exception is
        /// wrapped, and the command is disposed in all cases.
        /// </summary>
        private void Reconcile(IDbTransaction tran, List<int> statementItemIds, List<int> bankRecItemIds, string user, string reference = "")
        {
            IDbCommand idbc = null;

            try
            {
                var sp = new StoredProcStatement("srvbr_reconcile");
                sp.Parameters.Add(new Parameter("p_bank_rec_ids", string.Join(",", bankRecItemIds)));
                sp.Parameters.Add(new Parameter("p_bank_statement_ids", string.Join(",", statementItemIds)));
                sp.Parameters.Add(new Parameter("p_reconciliation_reference", reference));
                sp.Parameters.Add(new Parameter("p_login_user", user));

                idbc = sp.Command;
                idbc.Connection = tran.Connection;
                idbc.Transaction = tran;

                SqlManager.ExecuteNonQuery(idbc);
            }
            catch (System.Exception ex)
            {
                throw new ServiceException("Failed to reconcile", ex);
            }
            finally
            {
                if (idbc != null)
                {
                    idbc.Dispose();
                    idbc = null;
                }
            }
        }

        /// <summary>
        /// Public form that runs the core reconcile in its own transaction. Both lists go in one
        /// call, and the procedure works out how statement and bank rec ids pair up.
        /// </summary>
        public void Reconcile(List<int> statementItemIds, List<int> bankRecItemIds, string user, string reference = "")
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                Reconcile(tran, statementItemIds, bankRecItemIds, user, reference);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Failed to reconcile", se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Reconciles the quick-match rows the user marked w_reconcile "Y", one call per row
        /// pairing its bsit_id with its glb_id. Every call shares the transaction and the
        /// reference. For example, rows marked Y, N and Y give two calls, and a failure on the
        /// second rolls back the first.
        /// </summary>
        public void Reconcile(GLBankRecDataSet.QuickMatchDataTable quickMatch, string user, string reference = "")
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                foreach (var row in quickMatch.Where(r => r.w_reconcile == "Y"))
                {
                    Reconcile(tran, new List<int> { row.bsit_id }, new List<int> { row.glb_id }, user, reference);
                }

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Failed to reconcile", se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Return type of Unreconcile. It is serializable so it can be passed back by value.
        /// </summary>
        [Serializable]
        public class UnreconcileResult
        {
            /// <summary>
            /// Both lists start empty rather than null, so callers can read them even when the
            /// procedure returns no rows.
            /// </summary>
            public UnreconcileResult()
            {
                StatementIds = new List<int>();
                BankRecIds = new List<int>();
            }

            public List<int> StatementIds { get; set; }
            public List<int> BankRecIds { get; set; }
        }

        /// <summary>
        /// Either id may be null and is then sent as DBNull. Runs without a transaction. Collects
        /// the first column of the first result set as statement ids and of the second as bank rec
        /// ids.
        /// </summary>
        public UnreconcileResult Unreconcile(int? statementItemId, int? bankRecItemId, string user)
        {
            IDbConnection conn = null;
            IDbCommand idbc = null;
            UnreconcileResult result = new UnreconcileResult();

            try
            {
                conn = SqlManager.CreateConnection(true);

                var sp = new StoredProcStatement("srvbr_unreconcile");
                sp.Parameters.Add(new Parameter("p_bsit_id", statementItemId.HasValue ? (object)statementItemId : DBNull.Value));
                sp.Parameters.Add(new Parameter("p_glb_id", bankRecItemId.HasValue ? (object)bankRecItemId : DBNull.Value));
                sp.Parameters.Add(new Parameter("p_login_user", user));

                idbc = sp.Command;
                idbc.Connection = conn;

                using (var rdr = SqlManager.ExecuteReader(idbc))
                {
                    while (rdr.Read())
                    {
                        result.StatementIds.Add(rdr.GetInt32(0));
                    }
                    // Moves the reader to the second result set. Its boolean result is not checked
                    // before the second loop reads.
                    rdr.NextResult();
                    while (rdr.Read())
                    {
                        result.BankRecIds.Add(rdr.GetInt32(0));
                    }
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Failed to unreconcile", se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
                idbc.Dispose();
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Fills three typed tables from one call. The mappings send the unnamed result sets Table,
        /// Table1 and Table2 into the head, item and reconciled-items tables. Without them, Fill
        /// would create new tables with those default names instead.
        /// </summary>
        public GLBankRecDataSet GetBankStatementItemDetails(int id)
        {
            var result = new GLBankRecDataSet();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_bsit_GetDetails");
                sp.Parameters.Add(new Parameter("p_bsit_id", id));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.TableMappings.Add("Table", result.GL_Bank_Statement_Head.TableName);
                da.TableMappings.Add("Table1", result.GL_Bank_Statement_Item.TableName);
                da.TableMappings.Add("Table2", result.RecdItems.TableName);
                da.Fill(result);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Bank Statement Item Detail Search Error", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Two result sets are mapped into statement items and UnRecdItems. includeDaysReconciled
        /// is passed to the procedure as p_days_reconciled.
        /// </summary>
        public GLBankRecDataSet GetUnreconciledItems(string bank, int includeDaysReconciled)
        {
            var result = new GLBankRecDataSet();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_GetBankRecUnreconciled");
                sp.Parameters.Add(new Parameter("p_bank", bank));
                sp.Parameters.Add(new Parameter("p_days_reconciled", includeDaysReconciled));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.TableMappings.Add("Table", result.GL_Bank_Statement_Item.TableName);
                da.TableMappings.Add("Table1", result.UnRecdItems.TableName);
                da.Fill(result);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unreconciled Items Search Error", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the quick-match table that Reconcile(QuickMatchDataTable, ...) consumes. That
        /// overload acts only on rows whose w_reconcile is "Y".
        /// </summary>
        public GLBankRecDataSet.QuickMatchDataTable GetReconciliationQuickMatch(string bank)
        {
            var result = new GLBankRecDataSet.QuickMatchDataTable();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_gl_GetBankRecQuickMatch");
                sp.Parameters.Add(new Parameter("p_bank", bank));

                var idbc = sp.Command;
                idbc.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(idbc);
                da.Fill(result);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Reconciliation Quick Match Search Error", se);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one bank rec id and an adjustment string to a procedure, with no transaction. The
        /// using block disposes the connection, and the finally disposes the command even if the
        /// call fails.
        /// </summary>
        public void UpdateBankRecAdjustment(int bankRecId, string adjustment)
        {
            using (IDbConnection conn = SqlManager.CreateConnection(true))
            {
                IDbCommand idbc = null;
                try
                {
                    var sp = new StoredProcStatement("srvbr_bruadj");
                    sp.Parameters.Add(new Parameter("p_bank_rec_id", bankRecId));
                    sp.Parameters.Add(new Parameter("p_adjustment", adjustment));

                    idbc = sp.Command;
                    idbc.Connection = conn;

                    SqlManager.ExecuteNonQuery(idbc);
                }
                catch (System.Exception ex)
                {
                    throw new ServiceException("Failed to update record as adjustment", ex);
                }
                finally
                {
                    if (idbc != null) { idbc.Dispose(); idbc = null; }
                }
            }
        }
    }
}
