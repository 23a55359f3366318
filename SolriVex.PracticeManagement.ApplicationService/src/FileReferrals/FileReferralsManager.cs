/*
 * Reads and writes file referrals through stored procedures. The reads cover a single id, a file,
 * the filtered tree lists, an audit trail and a validation check. The writes save or delete
 * batches inside one transaction and set the unread flag. Most methods build a
 * StoredProcStatement, attach its command to a connection from SqlManager, fill a typed table or
 * read output parameters, and rethrow SystemException failures as ServiceException. Bulk change
 * takes two calls: GetCommonForBulkChange collapses many referrals into one row in which differing
 * fields hold markers. UpdateInBulk then copies the non-marker values from that row back onto the
 * same referrals and saves them through UpdateFileReferral.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using referralConstants = SolriVex.PracticeManagement.DataSets.FileReferralsDataSet.File_ReferralsDataTable;

namespace SolriVex.PracticeManagement.ApplicationService.FileReferrals
{
    /// <summary>
    /// Holds no fields, so each call opens and closes its own connection and calls share no state.
    /// Deriving from MarshalByRefObject lets callers in another application domain use an instance
    /// by reference.
    /// </summary>
    public class FileReferralsManager : MarshalByRefObject
    {
        #region Insert/Update/Delete File Referrals

        /// <summary>
        /// Saves every Added or Modified row of the table in one transaction and returns the
        /// p_ref_id value that each call leaves behind, in row order. For example, rows that are
        /// Added, Unchanged and Modified produce two procedure calls and a two-item list. Rows are
        /// never accepted here, so their RowState is left as it was.
        /// </summary>
        public List<int> UpdateFileReferral(FileReferralsDataSet.File_ReferralsDataTable fileRefDT, string userID)
        {
            var affectedIDs = new List<int>();
            IDbConnection sqlCn = null;
            IDbTransaction transaction = null;
            try
            {
                // The transaction is bound to this connection, and each command below is attached
                // to transaction.Connection so all calls run inside it.
                sqlCn = SqlManager.CreateConnection(true);
                transaction = sqlCn.BeginTransaction();

                foreach (FileReferralsDataSet.File_ReferralsRow fileRefRow in fileRefDT)
                {
                    string action = "";
                    // Only Added and Modified map to an action; Unchanged, Deleted and Detached
                    // rows hit continue, which skips to the next row of the foreach.
                    switch (fileRefRow.RowState)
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

                    var cmd = new StoredProcStatement("usp_rm_ref_Update");
                    cmd.Parameters.Add(new Parameter("p_action", action));
                    cmd.Parameters.Add(new Parameter("p_ref_act_date", fileRefRow.ref_act_date));
                    cmd.Parameters.Add(new Parameter("p_ref_act_user", userID));
                    cmd.Parameters.Add(new Parameter("p_ref_file_ind", fileRefRow.ref_file_ind));
                    cmd.Parameters.Add(new Parameter("p_ref_file_no", fileRefRow.ref_file_no));
                    // Sent as InputOutput so the procedure can write the id back; it is read after
                    // execution, once the loop step has run.
                    cmd.Parameters.Add(new Parameter("p_ref_id", fileRefRow.ref_id, ParameterDirection.InputOutput));
                    cmd.Parameters.Add(new Parameter("p_ref_issue_type", fileRefRow.ref_issue_type));
                    // Typed-row accessors throw StrongTypingException on a DBNull column, so this
                    // one is checked first and sent as DBNull. The other columns use plain
                    // accessors, so a null in any of them throws while parameters are being built
                    // and aborts the whole batch.
                    cmd.Parameters.Add(new Parameter("p_ref_letter_of_instruction", fileRefRow.Isref_letter_of_instructionNull() ? DBNull.Value : (object)fileRefRow.ref_letter_of_instruction));
                    cmd.Parameters.Add(new Parameter("p_ref_reason", fileRefRow.ref_reason));
                    cmd.Parameters.Add(new Parameter("p_ref_remarks", fileRefRow.ref_remarks));
                    cmd.Parameters.Add(new Parameter("p_ref_priority", fileRefRow.ref_priority));
                    cmd.Parameters.Add(new Parameter("p_ref_last_referred_by", fileRefRow.ref_last_referred_by));
                    cmd.Parameters.Add(new Parameter("p_ref_last_referred_date", fileRefRow.ref_last_referred_date));
                    cmd.Parameters.Add(new Parameter("p_wt_referred_to", fileRefRow.wt_referred_to));

                    var dbCmd = cmd.Command;
                    dbCmd.Connection = transaction.Connection;
                    dbCmd.Transaction = transaction;
                    SqlManager.ExecuteNonQuery(dbCmd);

                    // The lookup key has an "@" prefix that the added name lacks, so a rename must
                    // change both. If the procedure leaves DBNull here, the int cast throws
                    // InvalidCastException, a SystemException, and the batch is rolled back.
                    affectedIDs.Add((int)((IDataParameter)dbCmd.Parameters["@p_ref_id"]).Value);

                }
                // Commits only after every row has succeeded; one failing row undoes all the
                // earlier rows in the batch.
                transaction.Commit();
            }
            catch (SystemException sysEx)
            {
                try
                {
                    // If the connection or the transaction was never created, transaction is null.
                    // The exception that Rollback then raises is swallowed below, so the
                    // ServiceException still reaches the caller.
                    transaction.Rollback();
                }
                catch
                {
                    //Do nothing.  Just rollback
                }

                // Only SystemException-derived errors are caught; the original error becomes the
                // inner exception.
                throw new ServiceException("Unable to update file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    // Close is called only when the connection is still open.
                    if (sqlCn.State.Equals(ConnectionState.Open))
                    {
                        sqlCn.Close();
                    }
                }
            }

            return affectedIDs;
        }

        /// <summary>
        /// Marks a referral read or unread for a set of resources, which are sent as one
        /// comma-joined string. An empty sequence sends ""; a null one makes string.Join throw
        /// ArgumentNullException before any database call. The last argument is the failure message
        /// handed to SqlHelper.
        /// </summary>
        public void SetReferralUnread(int referralId, IEnumerable<string> resources, bool unreadFlag, string actUser)
        {
            var dict = new Dictionary<string, object>
            {
                { "p_referral_id", referralId },
                { "p_referral_resources", string.Join(",", resources) },
                { "p_unread_flag", unreadFlag },
                { "p_act_user", actUser }
            };

            SqlHelper.ExecuteNonQuery("usp_rm_ref_SetUnread", dict, "Unable to update referral unread flag");
        }

        /// <summary>
        /// Returns the referral with the given id as a typed table. If nothing matches, Fill leaves
        /// the table empty and no exception is raised. The connection is created before the try, so
        /// an error there is not wrapped in ServiceException.
        /// </summary>
        public FileReferralsDataSet.File_ReferralsDataTable GetById(int referralId)
        {
            IDbConnection sqlCn = SqlManager.CreateConnection(true);
            var fileRefDT = new FileReferralsDataSet.File_ReferralsDataTable();

            var cmd = new StoredProcStatement("usp_rm_ref_GetById");
            cmd.Parameters.Add(new Parameter("p_ref_id", referralId));
            try
            {
                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;
                var da = SqlManager.CreateDataAdapter(dbCmd);
                da.Fill(fileRefDT);
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to retrieve file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    sqlCn.Close();
                    ;
                }
            }
            return fileRefDT;
        }

        /// <summary>
        /// Shorthand for file-only referrals: cabinet items are excluded, the user and security
        /// levels are sent as empty strings, and the denial flag is discarded.
        /// </summary>
        public FileReferralsDataSet.File_ReferralsDataTable GetByFile(string fileInd, string fileNo)
        {
            return GetByFile(fileInd, fileNo, false, "", "", out var cabinetSecurityDenied);
        }

        /// <summary>
        /// Loads a file's referrals and, when includeCabinetReferrals is true, its cabinet items
        /// too. The procedure also reports through an output parameter whether cabinet security
        /// denied any of them.
        /// </summary>
        public FileReferralsDataSet.File_ReferralsDataTable GetByFile(string fileInd, string fileNo, bool includeCabinetReferrals, string userId, string secLevel, out bool cabinetSecurityDenied)
        {
            IDbConnection sqlCn = SqlManager.CreateConnection(true);
            var fileRefDT = new FileReferralsDataSet.File_ReferralsDataTable();
            // Set before the call so the flag is false unless the procedure explicitly reports
            // "Y".
            cabinetSecurityDenied = false;
            try
            {
                var cmd = new StoredProcStatement("usp_rm_ref_GetByFile");
                cmd.Parameters.Add(new Parameter("p_ref_file_ind", fileInd));
                cmd.Parameters.Add(new Parameter("p_ref_file_no", fileNo));
                // Booleans go to these procedures as the strings "Y" and "N".
                cmd.Parameters.Add(new Parameter("p_include_cabinet_items", includeCabinetReferrals ? "Y" : "N"));
                cmd.Parameters.Add(new Parameter("p_userid", userId));
                cmd.Parameters.Add(new Parameter("p_sec_levels", secLevel));
                cmd.Parameters.Add(new Parameter("p_cabinet_security_denied", "", ParameterDirection.Output));

                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;

                var da = SqlManager.CreateDataAdapter(dbCmd);
                da.Fill(fileRefDT);

                // Output parameters are filled only after the result reader is closed, which Fill
                // does, so this read must stay after Fill. DBNull converts to "", so any value
                // other than "y" or "Y" means not denied.
                cabinetSecurityDenied = ((IDataParameter)dbCmd.Parameters["@p_cabinet_security_denied"]).Value.ToString().ToUpper() == "Y";
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to retrieve file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    sqlCn.Close();
                    ;
                }
            }
            return fileRefDT;
        }

        /// <summary>
        /// Returns the referral tree, with up to maxRecords rows, that the user may see under the
        /// given security levels, narrowed by the optional filters. Empty strings and false are the
        /// "no filter" values the procedure receives by default.
        /// </summary>
        public FileReferralsDataSet.Referrals_TreeDataTable GetTreeList(int maxRecords, string userId, string secLevels, string referredTo = "", bool unreadOnly = false, string referReason = "", string firstReferredBy = "", string lastReferredBy = "")
        {
            IDbConnection sqlCn = SqlManager.CreateConnection(true);
            var fileRefDT = new FileReferralsDataSet.Referrals_TreeDataTable();

            var cmd = new StoredProcStatement("usp_rm_ref_GetTreeList");
            cmd.Parameters.Add(new Parameter("p_userid", userId));
            cmd.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            cmd.Parameters.Add(new Parameter("p_max_records", maxRecords));
            cmd.Parameters.Add(new Parameter("p_referred_to", referredTo));
            cmd.Parameters.Add(new Parameter("p_unread_only", unreadOnly ? "Y" : "N"));
            cmd.Parameters.Add(new Parameter("p_ref_reason", referReason));
            // The first-referred-by filter is sent as p_ref_ins_user. This parameter and the next
            // are not sent by the two narrower methods below, which call the same procedure.
            cmd.Parameters.Add(new Parameter("p_ref_ins_user", firstReferredBy));
            cmd.Parameters.Add(new Parameter("p_ref_last_referred_by", lastReferredBy));
            try
            {
                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;
                var da = SqlManager.CreateDataAdapter(dbCmd);
                da.Fill(fileRefDT);
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to retrieve file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    sqlCn.Close();
                }
            }
            return fileRefDT;
        }

        /// <summary>
        /// Calls the same tree procedure filtered only by recipient and unread state, with an empty
        /// reason. It does not send the two referred-by parameters.
        /// </summary>
        public FileReferralsDataSet.Referrals_TreeDataTable GetTreeListByReferredTo(string referredTo, bool unreadOnly, int maxRecords, string userId, string secLevels)
        {
            IDbConnection sqlCn = SqlManager.CreateConnection(true);
            var fileRefDT = new FileReferralsDataSet.Referrals_TreeDataTable();

            var cmd = new StoredProcStatement("usp_rm_ref_GetTreeList");
            cmd.Parameters.Add(new Parameter("p_referred_to", referredTo));
            cmd.Parameters.Add(new Parameter("p_unread_only", unreadOnly ? "Y" : "N"));
            cmd.Parameters.Add(new Parameter("p_ref_reason", ""));
            cmd.Parameters.Add(new Parameter("p_userid", userId));
            cmd.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            cmd.Parameters.Add(new Parameter("p_max_records", maxRecords));
            try
            {
                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;
                var da = SqlManager.CreateDataAdapter(dbCmd);
                da.Fill(fileRefDT);
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to retrieve file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    sqlCn.Close();
                    ;
                }
            }
            return fileRefDT;
        }

        /// <summary>
        /// Calls the same tree procedure filtered only by reason, with an empty recipient and
        /// unread set to "N".
        /// </summary>
        public FileReferralsDataSet.Referrals_TreeDataTable GetTreeListByReferReason(string referReason, int maxRecords, string userId, string secLevels)
        {
            IDbConnection sqlCn = SqlManager.CreateConnection(true);
            var fileRefDT = new FileReferralsDataSet.Referrals_TreeDataTable();

            var cmd = new StoredProcStatement("usp_rm_ref_GetTreeList");
            cmd.Parameters.Add(new Parameter("p_referred_to", ""));
            cmd.Parameters.Add(new Parameter("p_unread_only", "N"));
            cmd.Parameters.Add(new Parameter("p_ref_reason", referReason));
            cmd.Parameters.Add(new Parameter("p_userid", userId));
            cmd.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            cmd.Parameters.Add(new Parameter("p_max_records", maxRecords));
            try
            {
                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;
                var da = SqlManager.CreateDataAdapter(dbCmd);
                da.Fill(fileRefDT);
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to retrieve file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    sqlCn.Close();
                    ;
                }
            }
            return fileRefDT;
        }

        /// <summary>
        /// Deletes every row of delDS.Delete, whatever its RowState, in one transaction, recording
        /// each row's act date and user. An empty table commits a transaction that made no calls.
        /// On failure the rollback, wrapping and close follow the same pattern as
        /// UpdateFileReferral.
        /// </summary>
        public void DeleteFileReferral(DeleteDataSet delDS)
        {
            IDbConnection sqlCn = null;
            IDbTransaction transaction = null;
            try
            {
                sqlCn = SqlManager.CreateConnection(true);
                transaction = sqlCn.BeginTransaction();

                foreach (DeleteDataSet.DeleteRow deleteRow in delDS.Delete)
                {
                    var cmd = new StoredProcStatement("usp_rm_ref_Delete");
                    // The action string is lowercase here, while UpdateFileReferral sends "Add"
                    // and "Modify" to a different procedure.
                    cmd.Parameters.Add(new Parameter("p_action", "delete"));
                    cmd.Parameters.Add(new Parameter("p_ref_act_date", deleteRow.act_date));
                    cmd.Parameters.Add(new Parameter("p_ref_act_user", deleteRow.act_user));
                    cmd.Parameters.Add(new Parameter("p_ref_id", deleteRow.id));

                    var dbCmd = cmd.Command;
                    dbCmd.Connection = transaction.Connection;
                    dbCmd.Transaction = transaction;

                    SqlManager.ExecuteNonQuery(dbCmd);
                }
                transaction.Commit();
            }
            catch (SystemException sysEx)
            {
                try
                {
                    transaction.Rollback();
                }
                catch
                {
                    //Do nothing.  Just rollback
                }

                throw new ServiceException("Unable to delete file referral(s)", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    if (sqlCn.State.Equals(ConnectionState.Open))
                    {
                        sqlCn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the referrals of the given folio and cabinet numbers. Each list is sent as a
        /// comma-joined string; for example, folios [12, 40] and no cabinets send "12,40" and "".
        /// </summary>
        internal FileReferralsDataSet.File_ReferralsDataTable GetByFolioAndCabinetNos(List<int> folioNos, List<int> cabinetNos)
        {
            return SqlHelper
                .FillDataTable<FileReferralsDataSet.File_ReferralsDataTable>(
                    "usp_rm_ref_GetByFileNos",
                    new Dictionary<string, object>
                    {
                        { "p_folio_nos", string.Join(",", folioNos) },
                        { "p_cabinet_nos", string.Join(",", cabinetNos) }
                    },
                    "Unable to retrieve data"
                );
        }

        /// <summary>
        /// Returns a one-row table that describes what the referrals of these folios and cabinets
        /// have in common. Unlike the Get methods, which return an empty table, it throws
        /// ServiceException when no referral matches.
        /// </summary>
        public FileReferralsDataSet.File_ReferralsDataTable GetCommonForBulkChange(List<int> folioNos, List<int> cabinetNos, string userId)
        {
            var foliosForBulkChangeReferralCabinet = GetByFolioAndCabinetNos(folioNos, cabinetNos);

            if (foliosForBulkChangeReferralCabinet.Rows.Count == 0)
            {
                throw new ServiceException("No Referrals found");
            }

            return BulkPopulateCommonFields(foliosForBulkChangeReferralCabinet, userId);
        }

        /// <summary>
        /// Builds a single new row: the first referral is copied whole, and each later referral
        /// resets any field that differs to that field's "mixed" marker. The markers are "" for
        /// strings, 0 for priority, today's date for last referred date, DBNull for the letter of
        /// instruction and reason description, and "" for wt_referred_to. BulkUpdateFields treats
        /// these same values as "leave unchanged".
        /// </summary>
        private FileReferralsDataSet.File_ReferralsDataTable BulkPopulateCommonFields(FileReferralsDataSet.File_ReferralsDataTable referralsToBulkChange, string userId)
        {
            var commonPropertyDt = new FileReferralsDataSet.File_ReferralsDataTable();
            // The row stays detached until the end of the method; it is added to a table only
            // after all comparisons are done.
            FileReferralsDataSet.File_ReferralsRow commonProperties = commonPropertyDt.NewFile_ReferralsRow();

            var firstRow = true;

            foreach (FileReferralsDataSet.File_ReferralsRow referral in referralsToBulkChange.Rows)
            {
                if (firstRow)
                {
                    // ItemArray copies every column value of the first referral. The identity and
                    // audit fields are then overwritten, because the row stands for many referrals
                    // and is stamped with today's date and the caller's user.
                    commonProperties.ItemArray = referral.ItemArray;
                    commonProperties.ref_act_date = commonProperties.ref_ins_date = DateTime.Today;
                    commonProperties.ref_act_user = commonProperties.ref_ins_user = userId;
                    commonProperties.ref_id = 0;
                    commonProperties.ref_file_ind = "";
                    commonProperties.ref_file_no = "";
                    firstRow = false;
                }
                else // change just those field where the value is differnt
                {
                    // These string and number fields are read through plain accessors, so each
                    // must be non-null in every referral or the comparison throws.
                    if (commonProperties.ref_issue_type != referral.ref_issue_type)
                    {
                        commonProperties.ref_issue_type = "";
                    }
                    if (commonProperties.ref_last_referred_by != referral.ref_last_referred_by)
                    {
                        commonProperties.ref_last_referred_by = "";
                    }
                    if (commonProperties.ref_last_referred_date != referral.ref_last_referred_date)
                    {
                        // Today doubles as the mixed marker, so a last referred date that is
                        // really today in every row cannot be told apart from a mixed one.
                        commonProperties.ref_last_referred_date = DateTime.Today;
                    }
                    // Once the common value is DBNull it stays DBNull: a null in any referral, or
                    // a difference from a non-null common value, clears it. For example, "A", "A",
                    // null ends as DBNull.
                    if (referral.Isref_letter_of_instructionNull() ||
                        !commonProperties.Isref_letter_of_instructionNull() && commonProperties.ref_letter_of_instruction != referral.ref_letter_of_instruction)
                    {
                        commonProperties.Setref_letter_of_instructionNull();
                    }
                    if (commonProperties.ref_priority != referral.ref_priority)
                    {
                        commonProperties.ref_priority = 0;
                    }
                    if (commonProperties.ref_reason != referral.ref_reason)
                    {
                        commonProperties.ref_reason = "";
                    }
                    if (commonProperties.ref_remarks != referral.ref_remarks)
                    {
                        commonProperties.ref_remarks = "";
                    }
                    if (referral.Iswt_ref_reason_descNull() || (!commonProperties.Iswt_ref_reason_descNull() && commonProperties.wt_ref_reason_desc != referral.wt_ref_reason_desc))
                    {
                        commonProperties.Setwt_ref_reason_descNull();
                    }
                    // Unlike the reason description, the mixed marker here is "" rather than
                    // DBNull. If the first referral had DBNull, the common value stays DBNull
                    // because the second half of the test is false.
                    if (referral.Iswt_referred_toNull() || (!commonProperties.Iswt_referred_toNull() && commonProperties.wt_referred_to != referral.wt_referred_to))
                    {
                        commonProperties.wt_referred_to = "";
                    }
                }
            }

            // Adding the row to a new table gives it the Added state; callers send this table back
            // to UpdateInBulk, which uses only row 0.
            commonPropertyDt.AddFile_ReferralsRow(commonProperties);
            return commonPropertyDt;
        }

        /// <summary>
        /// Re-reads the referrals for the same folio and cabinet numbers instead of trusting any
        /// the caller holds. It copies the edited common values onto them and saves them through
        /// UpdateFileReferral. commonPropertiesDt must hold at least one row, and the returned ids
        /// are discarded.
        /// </summary>
        public void UpdateInBulk(List<int> folioNos, List<int> cabinetNos, FileReferralsDataSet.File_ReferralsDataTable commonPropertiesDt, string userId)
        {
            var bulkReferrals = GetByFolioAndCabinetNos(folioNos, cabinetNos);

            if (bulkReferrals.Rows.Count == 0)
            {
                throw new ServiceException("No Referrals found");
            }

            // Rows loaded by Fill start out Unchanged; UpdateFileReferral only sends Added or
            // Modified rows, so the edits made here are what get each referral saved.
            BulkUpdateFields(bulkReferrals, commonPropertiesDt[0], userId);
            UpdateFileReferral(bulkReferrals, userId);
        }

        /// <summary>
        /// Writes onto every referral each field of rowWithChanges that is not its mixed marker, so
        /// the fields left mixed keep each referral's own value. For example, priorities 2, 2 and 5
        /// collapse to 0 and are left alone, but if the user sets 3, every referral gets 3.
        /// </summary>
        private void BulkUpdateFields(FileReferralsDataSet.File_ReferralsDataTable bulkReferralDt, FileReferralsDataSet.File_ReferralsRow rowWithChanges, string userId)
        {
            foreach (FileReferralsDataSet.File_ReferralsRow referral in bulkReferralDt.Rows)
            {
                // The acting user is stamped on every referral, even when no field changes.
                referral.ref_act_user = userId;
                if (rowWithChanges.ref_issue_type != "")
                {
                    referral.ref_issue_type = rowWithChanges.ref_issue_type;
                }
                if (rowWithChanges.ref_last_referred_by != "")
                {
                    referral.ref_last_referred_by = rowWithChanges.ref_last_referred_by;
                }
                // A date equal to today is read as the mixed marker, so today cannot be applied as
                // a new last referred date through this path.
                if (rowWithChanges.ref_last_referred_date != DateTime.Today)
                {
                    referral.ref_last_referred_date = rowWithChanges.ref_last_referred_date;
                }
                if (!rowWithChanges.Isref_letter_of_instructionNull())
                {
                    referral.ref_letter_of_instruction = rowWithChanges.ref_letter_of_instruction;
                }
                // 0 is the "mixed" marker set by BulkPopulateCommonFields, so only a non-zero
                // priority is copied onto every referral.
                if (rowWithChanges.ref_priority != 0)
                {
                    referral.ref_priority = rowWithChanges.ref_priority;
                }
                if (rowWithChanges.ref_reason != "")
                {
                    referral.ref_reason = rowWithChanges.ref_reason;
                }
                if (rowWithChanges.ref_remarks != "")
                {
                    referral.ref_remarks = rowWithChanges.ref_remarks;
                }
                if (!rowWithChanges.Iswt_ref_reason_descNull())
                {
                    referral.wt_ref_reason_desc = rowWithChanges.wt_ref_reason_desc;
                }
                // Both DBNull and "" mean mixed here, which matches the two ways
                // BulkPopulateCommonFields can leave this field.
                if (!rowWithChanges.Iswt_referred_toNull() && rowWithChanges.wt_referred_to != "")
                {
                    referral.wt_referred_to = rowWithChanges.wt_referred_to;
                }
            }
        }

        /// <summary>
        /// Returns the change history of one file's referrals, filled into the AuditTrail table of
        /// a new dataset. The caller's user id is passed as p_ref_act_user.
        /// </summary>
        public AuditTrailDataSet GetAuditTrail(string fileInd, string fileNo, string userId)
        {
            var auditTrailDs = new AuditTrailDataSet();
            IDbConnection sqlCn = null;
            try
            {
                sqlCn = SqlManager.CreateConnection(true);
                var cmd = new StoredProcStatement("usp_rm_ref_AuditByFile");

                cmd.Parameters.Add(new Parameter("p_ref_act_user", userId));
                cmd.Parameters.Add(new Parameter("p_ref_file_ind", fileInd));
                cmd.Parameters.Add(new Parameter("p_ref_file_no", fileNo));

                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;

                var da = SqlManager.CreateDataAdapter(dbCmd);
                da.Fill(auditTrailDs.AuditTrail);
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to retrieve audit trail for table: File_Referrals", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    if (sqlCn.State.Equals(ConnectionState.Open))
                    {
                        sqlCn.Close();
                    }
                }
            }
            return auditTrailDs;
        }

        /// <summary>
        /// Asks the procedure whether the file can be referred and returns its verdict as true only
        /// for "Y". It also reports the message, whether the item sits in a referred cabinet, and
        /// the id, indicator and number of any existing referral. Every out value is preset, so the
        /// defaults (false, "", -1) hold when the procedure leaves a field unchanged.
        /// </summary>
        public bool ValidateFileReferral(string fileInd, string fileNo, string userId, out string validationMessage, out bool itemIsInReferredCabinet, out int existingReferralId, out string existingReferralFileInd, out string existingReferralFileNo)
        {
            var isValid = false;
            validationMessage = "";
            itemIsInReferredCabinet = false;
            existingReferralId = -1;
            existingReferralFileInd = "";
            existingReferralFileNo = "";

            IDbConnection sqlCn = null;
            try
            {
                sqlCn = SqlManager.CreateConnection(true);
                var cmd = new StoredProcStatement("usp_rm_ref_ValidateFileReferral");
                // Unlike the other procedures, these parameter names have no "p_" prefix, apart
                // from p_userid; the reads below use the same names with "@".
                cmd.Parameters.Add(new Parameter("file_ind", fileInd));
                cmd.Parameters.Add(new Parameter("file_no", fileNo));
                cmd.Parameters.Add(new Parameter("p_userid", userId));
                // Sent as "N", so the procedure is asked to report an item in a cabinet through
                // item_is_in_referred_cabinet rather than fail on it.
                cmd.Parameters.Add(new Parameter("fail_on_item_in_cabinet", "N"));
                cmd.Parameters.Add(new Parameter("is_valid", "", ParameterDirection.Output));
                cmd.Parameters.Add(new Parameter("validation_message", "", ParameterDirection.Output, -1));
                cmd.Parameters.Add(new Parameter("item_is_in_referred_cabinet", "", ParameterDirection.Output));
                cmd.Parameters.Add(new Parameter("existing_referral_id", -1, ParameterDirection.Output));
                cmd.Parameters.Add(new Parameter("existing_referral_file_ind", "", ParameterDirection.Output));
                cmd.Parameters.Add(new Parameter("existing_referral_file_no", "", ParameterDirection.Output, 20));

                var dbCmd = cmd.Command;
                dbCmd.Connection = sqlCn;
                SqlManager.ExecuteNonQuery(dbCmd);

                isValid = ((IDataParameter)dbCmd.Parameters["@is_valid"]).Value.ToString().ToUpper() == "Y";
                validationMessage = ((IDataParameter)dbCmd.Parameters["@validation_message"]).Value.ToString();
                itemIsInReferredCabinet = ((IDataParameter)dbCmd.Parameters["@item_is_in_referred_cabinet"]).Value.ToString().ToUpper() == "Y";
                // If the procedure returns DBNull here, the int cast throws InvalidCastException,
                // which is wrapped as a validation failure.
                existingReferralId = (int)((IDataParameter)dbCmd.Parameters["@existing_referral_id"]).Value;
                existingReferralFileInd = ((IDataParameter)dbCmd.Parameters["@existing_referral_file_ind"]).Value.ToString();
                existingReferralFileNo = ((IDataParameter)dbCmd.Parameters["@existing_referral_file_no"]).Value.ToString();
            }
            catch (SystemException sysEx)
            {
                throw new ServiceException("Unable to validate file referral", sysEx);
            }
            finally
            {
                if (sqlCn != null)
                {
                    if (sqlCn.State.Equals(ConnectionState.Open))
                    {
                        sqlCn.Close();
                    }
                }
            }
            return isValid;
        }

        #endregion
    }
}
