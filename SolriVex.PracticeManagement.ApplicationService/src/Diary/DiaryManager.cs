/*
 * Loads, creates, searches, saves and deletes diary records through stored procedures, and rewraps
 * any SystemException as a ServiceException. Reads use a data adapter on a fresh connection to
 * fill a typed DiaryDataSet, and the connection is closed in a finally block. The three searches
 * share ExecuteSearch and differ only in the procedure and its first parameter. Saves and deletes
 * each have a public method that opens a connection and a transaction, and a private overload that
 * makes one procedure call per row on the caller's transaction, so a batch commits or rolls back
 * as a whole. TransferAppointments loads each record, changes its officer and saves it through the
 * same private update path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using NLog;

namespace SolriVex.PracticeManagement.ApplicationService.Diary
{
    /// <summary>
    /// Class handles general DiaryManagement services.
    /// </summary>
    public class DiaryManager : MarshalByRefObject
    {
        /// <summary>
        /// Returns the matching diary row in a new DiaryDataSet, built from the
        /// usp_cm_di_GetDiaryRecord result for di_id.
        /// </summary>
        public DiaryDataSet GetDiaryRecord(int di_id)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                DiaryDataSet _ds = new DiaryDataSet();
                StoredProcStatement diarySP = new StoredProcStatement("usp_cm_di_GetDiaryRecord");
                diarySP.Parameters.Add(new Parameter("p_di_ID", di_id));

                IDbCommand diaryCommand = diarySP.Command;
                diaryCommand.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(diaryCommand);
                adapter.Fill(_ds.Diary);

                // An empty table means no record has this id, so it raises a ServiceException
                // instead of returning nothing; TransferAppointments relies on row 0 existing.
                if (_ds.Diary.Count == 0)
                {
                    throw new ServiceException("Diary record not found");
                }
                return _ds;
            }
            catch (SystemException e)
            {
                // Fill and connection failures of type SystemException are rethrown with the
                // original kept as the inner exception.
                throw new ServiceException("Failed to retrieve diary record", e);
            }
            finally
            {
                // Closes the connection whether the read succeeded or threw.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds an unsaved record filled with defaults, without touching the database. Because
        /// the row is added to the table, its RowState is Added, so passing this DataSet to
        /// UpdateDiary sends action "Add".
        /// </summary>
        public DiaryDataSet GetNewDiaryRecord()
        {
            DiaryDataSet.DiaryRow newRow = null;
            DiaryDataSet ds = null;
            try
            {
                ds = new DiaryDataSet();
                newRow = ds.Diary.NewDiaryRow();
                newRow.di_act_date = DateTime.Now;
                newRow.di_act_user = "";
                newRow.di_barrister = "";

                DateTime today = DateTime.Today;
                // The appointment starts at 09:00 today. For example, it runs from 09:00 to 09:15,
                // since di_date_to is derived from di_date.
                newRow.di_date = new DateTime(today.Year, today.Month, today.Day, 9, 0, 0);
                newRow.di_date_to = newRow.di_date.AddMinutes(15);
                newRow.di_details7 = "";
                // Placeholder id; when the record is saved, the Add path replaces it with the key
                // returned in p_di_id.
                newRow.di_ID = 0;
                newRow.di_ins_date = DateTime.Today;
                newRow.di_ins_usr = "";
                newRow.di_judge = "";
                newRow.di_location = "";
                newRow.di_matter = 0;
                newRow.di_officer = "";
                newRow.di_parties = "";
                newRow.di_personal = "N";
                newRow.di_set_alarm = 0;
                newRow.di_type = "G";

                ds.Diary.Rows.Add(newRow);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Create diary error", e);
            }
        }

        /// <summary>
        /// Binds the prepared statement to a new connection, fills the Diary table and returns it.
        /// A search with no matches returns an empty table rather than an error.
        /// </summary>
        private DiaryDataSet ExecuteSearch(StoredProcStatement sp)
        {
            IDbConnection conn = null;
            DiaryDataSet _ds = new DiaryDataSet();
            try
            {
                IDbCommand casemgrCommand = sp.Command;
                conn = SqlManager.CreateConnection(true);
                casemgrCommand.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(casemgrCommand);
                adapter.Fill(_ds.Diary);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Diary Search Error", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return _ds;
        }

        /// <summary>
        /// Passes all four arguments to the procedure unchanged; what day and max_records filter is
        /// decided there and not in this code.
        /// </summary>
        public DiaryDataSet SearchByAuthor(string di_officer, DateTime di_date, string day, int max_records)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cm_di_SearchByAuthor");
            sp.Parameters.Add(new Parameter("p_di_officer", di_officer));
            sp.Parameters.Add(new Parameter("p_di_date", di_date));
            sp.Parameters.Add(new Parameter("p_day", day));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            return ExecuteSearch(sp);
        }

        public DiaryDataSet SearchByMatterNo(int di_matter, DateTime di_date, string day, int max_records)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cm_di_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_di_matter", di_matter));
            sp.Parameters.Add(new Parameter("p_di_date", di_date));
            sp.Parameters.Add(new Parameter("p_day", day));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            return ExecuteSearch(sp);
        }

        public DiaryDataSet SearchByWorkUnit(string workUnit, DateTime di_date, string day, int max_records)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cm_di_SearchByWorkUnit");
            sp.Parameters.Add(new Parameter("w_workUnit", workUnit));
            sp.Parameters.Add(new Parameter("p_di_date", di_date));
            sp.Parameters.Add(new Parameter("p_day", day));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// This method updates the diary for officer to the new officer.
        /// </summary>
        public void TransferAppointments(List<int> appointmentList, string userid, string newOfficer)
        {
            // Every id is loaded by GetDiaryRecord on its own connection, and only the writes go
            // through transaction t. Commit is reached only after every id in the list has been
            // loaded and saved.
            IDbTransaction t = null;
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                // open a new transaction and execute the procedure
                t = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                // An empty list skips the loop and commits an empty transaction.
                foreach (int diaryId in appointmentList)
                {
                    DiaryDataSet ds = GetDiaryRecord(diaryId);
                    DiaryDataSet.DiaryDataTable _dt = ds.Diary;
                    // Changing the officer turns the row from Unchanged into Modified, which makes
                    // the private UpdateDiary send "Modify" for it.
                    _dt[0].di_officer = newOfficer;
                    // call gsp_cm_di_Update with passed transaction
                    UpdateDiary(ds, t, userid);
                }
                // Commit the Transaction
                t.Commit();
            }
            catch (SystemException e)
            {
                // roll it back
                if (t != null)
                {
                    t.Rollback();
                }

                string error = "Unable to transfer appointments.";

                throw new ServiceException(error, e);
            }
            finally
            {
                // Release connection
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// This method updates or adds records.
        /// The logic here only covers add, or update situations, not delete.
        /// </summary>
        public DiaryDataSet UpdateDiary(DiaryDataSet dsDiary, string user)
        {
            // Both arguments are checked before any connection is opened. An empty user is
            // rejected too, because it is written as p_di_act_user on every saved row.
            if (dsDiary == null)
            {
                throw new ArgumentNullException("dsDiary");
            }
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentNullException("user");
            }

            IDbConnection conn = SqlManager.CreateConnection(true);

            IDbTransaction t = null;

            try
            {
                // The connection is used straight away for BeginTransaction, so
                // SqlManager.CreateConnection(true) must return it open.
                t = conn.BeginTransaction();
                UpdateDiary(dsDiary, t, user);
                t.Commit();
                // Clears the pending state only once the transaction has committed, so the same
                // DataSet can be saved again without sending its rows twice.
                dsDiary.AcceptChanges();
                return dsDiary;
            }
            catch (SystemException e)
            {
                if (t != null)
                {
                    t.Rollback();
                }
                throw new ServiceException("Unable to update Diary", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        // Method overloads to update diary using passed transaction object
        private DiaryDataSet UpdateDiary(DiaryDataSet dsDiary, 
            IDbTransaction tran, string user)
        {
            // Makes one gsp_cm_di_Update call per Added or Modified row on the caller's
            // transaction. Unchanged, Deleted and Detached rows get an empty action and are
            // skipped, so deletions have to go through DeleteDiary. This overload does not call
            // AcceptChanges; only the public one does, after the commit.
            string action = "";

            foreach (DiaryDataSet.DiaryRow row in dsDiary.Diary.Rows)
            {
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        action = "";
                        break;
                }

                if (action.Length > 0)
                {
                    StoredProcStatement sp = new StoredProcStatement("gsp_cm_di_Update");
                    sp.Parameters.Add(new Parameter("p_action", action));
                    // act_date and id are InputOutput, so the values the procedure sets can be
                    // read back into the row after it runs.
                    sp.Parameters.Add(new Parameter("p_di_act_date", row.di_act_date, ParameterDirection.InputOutput));
                    // The audit user comes from the argument, not from the row's di_act_user.
                    sp.Parameters.Add(new Parameter("p_di_act_user", user));
                    sp.Parameters.Add(new Parameter("p_di_barrister", row.di_barrister));
                    sp.Parameters.Add(new Parameter("p_di_date", row.di_date));
                    sp.Parameters.Add(new Parameter("p_di_date_to", row.di_date_to));
                    sp.Parameters.Add(new Parameter("p_di_details7", row.di_details7));
                    sp.Parameters.Add(new Parameter("p_di_id", row.di_ID, ParameterDirection.InputOutput));
                    sp.Parameters.Add(new Parameter("p_di_ins_usr", row.di_ins_usr));
                    sp.Parameters.Add(new Parameter("p_di_judge", row.di_judge));
                    sp.Parameters.Add(new Parameter("p_di_location", row.di_location));
                    sp.Parameters.Add(new Parameter("p_di_matter", row.di_matter));
                    sp.Parameters.Add(new Parameter("p_di_officer", row.di_officer));
                    sp.Parameters.Add(new Parameter("p_di_parties", row.di_parties));
                    sp.Parameters.Add(new Parameter("p_di_personal", row.di_personal));
                    sp.Parameters.Add(new Parameter("p_di_set_alarm", row.di_set_alarm));
                    // Both time fields are always sent as empty strings.
                    sp.Parameters.Add(new Parameter("p_di_time", ""));
                    sp.Parameters.Add(new Parameter("p_di_time_to", ""));
                    sp.Parameters.Add(new Parameter("p_di_type", row.di_type));

                    IDbCommand tdCommand = sp.Command;
                    tdCommand.Transaction = tran;
                    // The command takes the transaction's connection, so the caller's transaction
                    // must still be active on a live connection.
                    tdCommand.Connection = tran.Connection;
                    SqlManager.ExecuteNonQuery(tdCommand);

                    // Output values are looked up under their @-prefixed names.
                    IDbDataParameter outParam = tdCommand.Parameters["@p_di_act_date"] as IDbDataParameter;
                    // Writing the returned date keeps the row's state, so an Added row is still
                    // Added when the check below runs.
                    row.di_act_date = (DateTime)outParam.Value;

                    // Only new rows take the generated key; modified rows keep the id they already
                    // have.
                    if (row.RowState == DataRowState.Added)
                    {
                        outParam = tdCommand.Parameters["@p_di_id"] as IDbDataParameter;
                        int pKey = (int)outParam.Value;
                        row.di_ID = pKey;
                    }
                }
            }

            return dsDiary;
        }

        /// <summary>
        /// This procedure does not check for any related records.
        /// It also does not perform any action as to whether the record exists or have been updated before deleting.
        /// </summary>
        public void DeleteDiary(DeleteDataSet dds)
        {
            // All rows of dds are deleted in one transaction, so a failure on any row rolls back
            // the deletions made before it.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction t = null;

            try
            {
                t = conn.BeginTransaction();
                DeleteDiary(dds, t);
                t.Commit();
            }
            catch (SystemException e)
            {
                if (t != null)
                {
                    t.Rollback();
                }
                throw new ServiceException("Delete diary record error", e);

            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        // same but overloaded to use passed transaction object
        private void DeleteDiary(DeleteDataSet dds, IDbTransaction tran)
        {
            // Makes one gsp_cm_di_Delete call per row of the Delete table, whatever its RowState,
            // passing action "Delete" and the row's act_date and act_user. An empty table makes no
            // calls, and the public overload then commits an empty transaction.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_cm_di_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_di_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_di_act_user", row.act_user));
                sp.Parameters.Add(new Parameter("p_di_id", row.id));

                IDbCommand tdCommand = sp.Command;
                tdCommand.Transaction = tran;
                tdCommand.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(tdCommand);
            }
        }

    }
}
