/*
 * Reads and writes folio storage and document records through stored procedures, and works out
 * which document service a folio or file belongs to. Each data method follows one pattern. It
 * builds a StoredProcStatement with named parameters and attaches a connection from
 * SqlManager.CreateConnection. It then fills a typed table, reads a scalar or runs a non-query,
 * wraps any SystemException in a ServiceException, and closes the connection in finally. Multi-row
 * writes come in pairs: a public method opens a connection and transaction, and an internal
 * overload that takes the IDbTransaction does the per-row work, so other code can enlist it in a
 * larger transaction. The manager holds no fields, so instances are interchangeable; as a
 * MarshalByRefObject it is used by reference across a remoting boundary, while the nested
 * Serializable result types travel by value.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Folios
{
    using SolriVex.PracticeManagement.ApplicationService.Exception;
    using SolriVex.PracticeManagement.ApplicationService.General;
    using SolriVex.PracticeManagement.ApplicationService.Parameters;
    using SolriVex.PracticeManagement.DataSets;
    using SolriVex.Sql;
    using SolriVex.Sql.Statements;
    using SolriVex.Sql.Tokens;
    using SolriVex.Sinks;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    /// <summary>
    /// Description:FoliosStorage management class.
    /// </summary>
    public class FoliosStorageManager : MarshalByRefObject
    {
        #region Folios_Storage DataSets
        /// <summary>
        /// GetFoliosStorageRecord.
        /// </summary>
        /// <param name="fs_id">int.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet GetFoliosStorageRecord(int fs_id)
        {
            // conn starts as null so the finally block can tell whether CreateConnection succeeded
            // before it tries to close anything.
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                FoliosStorageDataSet ds = new FoliosStorageDataSet();
                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_GetFolioStorageRecord");
                // Looks up exactly one storage record by its fs_id; only the Folios_Storage table
                // of the returned dataset is filled.
                sStmt.Parameters.Add(new Parameter("p_fs_id", fs_id));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(ds.Folios_Storage);

                // An empty result is raised as an error rather than returned, so on a normal
                // return a caller can rely on Folios_Storage.Rows[0] existing.
                if (ds.Folios_Storage.Rows.Count == 0)
                {
                    throw new ServiceException("Folio attachment record not found");
                }

                return ds;
            }
            catch (SystemException sysException)
            {
                // Any SystemException, which includes provider DbExceptions and cast failures, is
                // rethrown as a ServiceException with the original kept as the inner exception.
                throw new ServiceException("Get folio attachment error", sysException);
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
        /// CountByTypeAndID..
        /// </summary>
        /// <param name="storageType">string.</param>
        /// <param name="startingID">int.</param>
        /// <param name="endingID">int.</param>
        /// <param name="server">string.</param>
        /// <returns>int.</returns>
        public int CountByTypeAndID(string storageType, int startingID, int endingID, string server)
        {
            int totalRows = -1;
            IDbCommand command = null;

            // The statement is built before the try block, so a failure while adding parameters
            // reaches the caller unwrapped; the two id bounds, storage type and server are passed
            // to the count procedure as given.
            StoredProcStatement ssStmt =
                new StoredProcStatement("usp_rm_fs_CountFoliosStorageByTypeAndID");
            ssStmt.Parameters.Add(new Parameter("p_starting_storage_id", startingID));
            ssStmt.Parameters.Add(new Parameter("p_ending_storage_id", endingID));
            ssStmt.Parameters.Add(new Parameter("p_storage_type", storageType));
            ssStmt.Parameters.Add(new Parameter("p_server", server));

            try
            {
                // Cleanup goes through command.Connection rather than a separate variable, so the
                // finally block closes whatever connection was attached on the next line.
                command = ssStmt.Command;
                command.Connection = SqlManager.CreateConnection(true);
                // The (int) unboxing only succeeds when the scalar is a boxed Int32; a null,
                // DBNull or wider numeric result throws, and that exception becomes a
                // ServiceException below.
                totalRows = (int)SqlManager.ExecuteScalar(command);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Folio Storage Search Error", sysException);
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                }
            }

            return totalRows;
        }

        /// <summary>
        /// SearchByDocxIntegrityCheck.
        /// </summary>
        /// <param name="startingID">int.</param>
        /// <param name="endingID">int.</param>
        /// <param name="server">string.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchByDocxIntegrityCheck(int startingID, int endingID, string server, int maxRecords)
        {
            IDbCommand command = null;

            // Uses the same id range and server as CountByTypeAndID but no storage type, and adds
            // a maxRecords cap that is passed through to the procedure.
            StoredProcStatement ssStmt =
                new StoredProcStatement("usp_rm_fs_SearchFoliosStorageByDocxIntegrityCheck");
            ssStmt.Parameters.Add(new Parameter("p_starting_storage_id", startingID));
            ssStmt.Parameters.Add(new Parameter("p_ending_storage_id", endingID));
            ssStmt.Parameters.Add(new Parameter("p_server", server));
            ssStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

            // The dataset is created before the try block and returned after finally; a query with
            // no matches gives an empty table, not an exception.
            FoliosStorageDataSet ds = new FoliosStorageDataSet();

            try
            {
                command = ssStmt.Command;
                command.Connection = SqlManager.CreateConnection(true);
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(ds.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Folio Storage Search Error", sysException);
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// SearchByTypeAndID.
        /// </summary>
        /// <param name="storageType">string.</param>
        /// <param name="startingID">int.</param>
        /// <param name="endingID">int.</param>
        /// <param name="server">string.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchByTypeAndID(string storageType, int startingID, int endingID, string server, int maxRecords)
        {
            IDbCommand command = null;

            // Takes the same four filter values as CountByTypeAndID plus maxRecords, so the count
            // and this fetch are driven by identical inputs.
            StoredProcStatement ssStmt =
                new StoredProcStatement("usp_rm_fs_SearchFoliosStorageByTypeAndID");
            ssStmt.Parameters.Add(new Parameter("p_starting_storage_id", startingID));
            ssStmt.Parameters.Add(new Parameter("p_ending_storage_id", endingID));
            ssStmt.Parameters.Add(new Parameter("p_storage_type", storageType));
            ssStmt.Parameters.Add(new Parameter("p_server", server));
            ssStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

            FoliosStorageDataSet ds = new FoliosStorageDataSet();

            try
            {
                command = ssStmt.Command;
                command.Connection = SqlManager.CreateConnection(true);
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(ds.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Folio Storage Search Error", sysException);
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// SearchByFolioNo.
        /// </summary>
        /// <param name="folio_no">int.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchByFolioNo(int folio_no)
        {
            IDbCommand command = null;

            StoredProcStatement ssStmt =
                new StoredProcStatement("usp_rm_fs_SearchByFolioNo");
            // Returns every storage row for the folio number; DmsGetClientForFolio reads only the
            // first of them to choose a document service.
            ssStmt.Parameters.Add(new Parameter("p_folio_no", folio_no));

            FoliosStorageDataSet ds = new FoliosStorageDataSet();

            try
            {
                command = ssStmt.Command;
                command.Connection = SqlManager.CreateConnection(true);
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(ds.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Folio Storage Search Error", sysException);
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                }
            }

            return ds;
        }
        /// <summary>
        /// SearchAttachments.
        /// </summary>
        /// <param name="fileInd">string.</param>
        /// <param name="fileNo">int.</param>
        /// <param name="dateFrom">DateTime.</param>
        /// <param name="dateTo">DateTime.</param>
        /// <param name="templateType">string.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchAttachments(string fileInd, int fileNo, DateTime dateFrom, DateTime dateTo, string templateType)
        {
            IDbCommand command = null;

            StoredProcStatement ssStmt =
                new StoredProcStatement("usp_rm_fs_SearchAttachments");
            // All five filters are sent exactly as given, with no null handling, so the date
            // window always has concrete DateTime values at both ends.
            ssStmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
            ssStmt.Parameters.Add(new Parameter("p_file_no", fileNo));
            ssStmt.Parameters.Add(new Parameter("p_date_from", dateFrom));
            ssStmt.Parameters.Add(new Parameter("p_date_to", dateTo));
            ssStmt.Parameters.Add(new Parameter("p_template_type", templateType));

            FoliosStorageDataSet ds = new FoliosStorageDataSet();

            try
            {
                command = ssStmt.Command;
                command.Connection = SqlManager.CreateConnection(true);
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(ds.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Folio Storage Search Attachments Error", sysException);
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// SearchByFolioNos.
        /// </summary>
        /// <param name="folios">int[].</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet SearchByFolioNos(int[] folios)
        {
            // Collects one FolioDocument row per folio into a fresh DmsDataSet; there is no try
            // block, so a null folios array throws a NullReferenceException straight to the
            // caller.
            DmsDataSet ds = new DmsDataSet();

            // Each folio costs one SearchByFolio round trip, each on its own connection. For
            // example, [10, 11, 12] where 11 has no document rows yields two rows, for 10 and then
            // 12, in input order.
            foreach (int folio in folios)
            {
                DmsDataSet storageRecordForFolio = this.SearchByFolio(folio);

                if (storageRecordForFolio == null)
                {
                    continue;
                }

                // Only the first FolioDocument row per folio is kept; any further rows returned
                // for the same folio are dropped.
                DmsDataSet.FolioDocumentRow documentRow = storageRecordForFolio.FolioDocument.FirstOrDefault();

                if (documentRow == null)
                {
                    continue;
                }

                // A DataRow can belong to only one table, so the values are copied into a new row
                // of ds instead of adding documentRow itself; the copy enters ds in the Added row
                // state. Unlike the source dataset, ds does not have EnforceConstraints switched
                // off here.
                DmsDataSet.FolioDocumentRow addedRow = ds.FolioDocument.NewFolioDocumentRow();
                addedRow.ItemArray = (object[])documentRow.ItemArray.Clone();
                ds.FolioDocument.AddFolioDocumentRow(addedRow);
            }

            return ds;
        }


        /// <summary>
        /// SearchByFileNo.
        /// </summary>
        /// <param name="fileInd">string.</param>
        /// <param name="fileNo">nt.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchByFileNo(string fileInd, int fileNo)
        {
            FoliosStorageDataSet foliosStorageDataSet = new FoliosStorageDataSet();

            // The connection is created outside the try block, so a failure in CreateConnection
            // reaches the caller as is, not as a ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                IDbCommand command = null;
                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_SearchByFileNo");

                // The file indicator and matter number are sent under mfo-prefixed names, while
                // other methods send the same kind of values as p_file_ind and p_file_no.
                sStmt.Parameters.Add(new Parameter("p_mfo_file_ind", fileInd));
                sStmt.Parameters.Add(new Parameter("p_mfo_matter", fileNo));

                command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(foliosStorageDataSet.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Unable to get folios by file number", sysException);
            }
            finally
            {
                // The connection is closed only when its State is Open; a connection in any other
                // state is left as it is.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return foliosStorageDataSet;
        }
        /// <summary>
        /// SearchAll.
        /// </summary>
        /// <param name="archived">bool.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchAll(bool archived)
        {
            FoliosStorageDataSet foliosStorageDataSet = new FoliosStorageDataSet();

            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                IDbCommand command = null;
                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_SearchAll");

                // The bool is sent as the flag "Y" or "N"; for example SearchAll(true) sends "Y"
                // and SearchAll(false) sends "N".
                sStmt.Parameters.Add(new Parameter("p_archived", archived ? "Y" : "N"));

                command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(foliosStorageDataSet.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Unable to get folios by file number", sysException);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return foliosStorageDataSet;
        }

        /// <summary>
        /// SearchServerAndNullSizeCount.
        /// </summary>
        /// <param name="server">string.</param>
        /// <param name="startingId">int.</param>
        /// <returns>int.</returns>
        public int SearchServerAndNullSizeCount(string server, int startingId)
        {
            // As in SearchByFileNo, the connection is created before the try block, so its failure
            // is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                IDbCommand command = null;

                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_SearchServerAndNullSizeCount");
                sStmt.Parameters.Add(new Parameter("p_server", server));
                sStmt.Parameters.Add(new Parameter("p_starting_id", startingId));

                command = sStmt.Command;
                command.Connection = conn;
                // The return runs inside the try block; finally still closes the connection after
                // the scalar has been read, and the (int) unboxing needs a boxed Int32 result.
                return (int)SqlManager.ExecuteScalar(command);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Unable to get folios by server and null size", sysException);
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
        /// SearchServerAndNullSize.
        /// </summary>
        /// <param name="server">string.</param>
        /// <param name="startingId">int.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchServerAndNullSize(string server, int startingId, int maxRecords)
        {
            FoliosStorageDataSet foliosStorageDataSet = new FoliosStorageDataSet();

            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                IDbCommand command = null;

                // Takes the same server and startingId as SearchServerAndNullSizeCount, plus a
                // maxRecords cap for the number of rows filled.
                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_SearchServerAndNullSize");
                sStmt.Parameters.Add(new Parameter("p_server", server));
                sStmt.Parameters.Add(new Parameter("p_starting_id", startingId));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(foliosStorageDataSet.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Unable to get folios by server and null size", sysException);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return foliosStorageDataSet;
        }

        /// <summary>
        /// CountNullMailAttachmentCount.
        /// </summary>
        /// <param name="server">string.</param>
        /// <param name="startingId">int.</param>
        /// <returns>int.</returns>
        public int CountNullMailAttachmentCount(string server, int startingId)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                IDbCommand command = null;

                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_CountNullMailAttachmentCount");
                sStmt.Parameters.Add(new Parameter("p_server", server));
                sStmt.Parameters.Add(new Parameter("p_starting_id", startingId));

                command = sStmt.Command;
                command.Connection = conn;
                // Same count shape as SearchServerAndNullSizeCount with a different procedure; a
                // non-Int32 scalar fails the unboxing cast and is wrapped.
                return (int)SqlManager.ExecuteScalar(command);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Unable to get folios with null mail attachment count", sysException);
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
        /// SearchNullMailAttachmentCount.
        /// </summary>
        /// <param name="server">string.</param>
        /// <param name="startingId">int.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>FoliosStorageDataSet.</returns>
        public FoliosStorageDataSet SearchNullMailAttachmentCount(string server, int startingId, int maxRecords)
        {
            FoliosStorageDataSet foliosStorageDataSet = new FoliosStorageDataSet();

            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                IDbCommand command = null;

                // Row-returning partner of CountNullMailAttachmentCount, with the same server and
                // startingId plus maxRecords.
                StoredProcStatement sStmt = new StoredProcStatement("usp_rm_fs_SearchNullMailAttachmentCount");
                sStmt.Parameters.Add(new Parameter("p_server", server));
                sStmt.Parameters.Add(new Parameter("p_starting_id", startingId));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(foliosStorageDataSet.Folios_Storage);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Unable to get folios with null mail attachment count", sysException);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return foliosStorageDataSet;
        }

        /// <summary>
        /// UpdateFoliosStorage.
        /// </summary>
        /// <param name="dsFolioStorage">FoliosStorageDataSet.</param>
        /// <param name="user">string.</param>
        public void UpdateFoliosStorage(FoliosStorageDataSet dsFolioStorage, string user)
        {
            // The connection is created outside the try block, and tran stays null until
            // BeginTransaction succeeds.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // BeginTransaction needs an open connection, so this relies on
                // CreateConnection(true) returning one that is already open.
                tran = conn.BeginTransaction();
                // Every row write runs in this one transaction, so a failure on any row also rolls
                // back the rows written earlier in the same call. AcceptChanges is not called
                // afterwards, so the dataset keeps its row states after commit.
                this.UpdateFoliosStorage(dsFolioStorage, user, tran);
                tran.Commit();
            }
            catch (SystemException sysException)
            {
                // The empty catch swallows a failing Rollback, including the
                // NullReferenceException raised when BeginTransaction threw and tran is still
                // null, so the ServiceException carries the original error.
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Unable to update folios attachments", sysException);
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
        /// UpdateFoliosStorage.
        /// </summary>
        /// <param name="dsFolioStorage">DmsDataSet.</param>
        /// <param name="user">string.</param>
        public void UpdateFoliosStorage(DmsDataSet dsFolioStorage, string user)
        {
            // Same transaction wrapper as the FoliosStorageDataSet overload; only the dataset type
            // passed to the internal worker differs.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                this.UpdateFoliosStorage(dsFolioStorage, user, tran);
                tran.Commit();
            }
            catch (SystemException sysException)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Unable to update folios attachments", sysException);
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
        /// UpdateFoliosStorage.
        /// </summary>
        /// <param name="dsFolioStorage">FoliosStorageDataSet.</param>
        /// <param name="user">string.</param>
        /// <param name="tran">IDbTransaction.</param>
        internal void UpdateFoliosStorage(FoliosStorageDataSet dsFolioStorage, string user, IDbTransaction tran)
        {
            // action is declared outside the loop but is assigned on every path that reaches the
            // procedure call, because each case that does not set it ends in continue.
            string action = "";
            // A null table means there is nothing to write, so the method returns without using
            // the transaction.
            if (dsFolioStorage.Folios_Storage == null)
            {
                return;
            }

            // Deleted rows stay in Rows until AcceptChanges is called, which is how they reach the
            // Deleted case below.
            foreach (FoliosStorageDataSet.Folios_StorageRow row in dsFolioStorage.Folios_Storage.Rows)
            {
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        // An added row gets the current local time written into fs_act_date, so
                        // the caller's dataset holds the same timestamp that is sent to the
                        // procedure.
                        action = "Add";
                        row.fs_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        // A modified row keeps its existing fs_act_date, which is sent unchanged.
                        action = "Modify";
                        break;
                    case DataRowState.Deleted:
                        // Reading columns of a Deleted row throws DeletedRowInaccessibleException,
                        // so RejectChanges first restores it to Unchanged with its original
                        // values. As a side effect, the row is no longer marked deleted in the
                        // caller's dataset.
                        row.RejectChanges();
                        // Only a positive fs_id leads to a delete call; a deleted row whose fs_id
                        // is 0 or below is skipped with no database work.
                        if(row.fs_id > 0)
                        {
                            // The delete reuses GeneralManager.GetDeleteDataSet and the internal
                            // DeleteFolioStorage on the same transaction, so it commits or rolls
                            // back together with the adds and modifies.
                            this.DeleteFolioStorage(GeneralManager.GetDeleteDataSet(row.fs_id, row.fs_act_date, user), tran);
                        } 

                        continue;
                    // Unchanged and Detached rows make no call.
                    default:
                        continue;
                }

                // Added and Modified rows share one procedure, told apart by p_action "Add" or
                // "Modify", and both send the full set of column values.
                StoredProcStatement statement = new StoredProcStatement("usp_rm_fs_Update");
                statement.Parameters.Add(new Parameter("p_action", action));
                statement.Parameters.Add(new Parameter("p_fs_act_date", row.fs_act_date));
                statement.Parameters.Add(new Parameter("p_fs_act_user", user));
                statement.Parameters.Add(new Parameter("p_fs_folio_no", row.fs_folio_no));
                statement.Parameters.Add(new Parameter("p_fs_id", row.fs_id));
                statement.Parameters.Add(new Parameter("p_fs_locator", row.fs_locator));
                statement.Parameters.Add(new Parameter("p_fs_storage", row.fs_storage));
                statement.Parameters.Add(new Parameter("p_fs_server", row.fs_server));
                statement.Parameters.Add(new Parameter("p_fs_checksum", row.fs_checksum));
                statement.Parameters.Add(new Parameter("p_fs_client_web_access", row.fs_client_web_access));
                statement.Parameters.Add(new Parameter("p_fs_file_name", row.fs_file_name));
                statement.Parameters.Add(new Parameter("p_fs_status", row.fs_status));
                // Nullable columns are tested with the typed Is...Null methods, because reading a
                // null typed column throws StrongTypingException; DBNull.Value is sent in that
                // case, and the (object) cast gives both branches of the conditional the same
                // type.
                statement.Parameters.Add(new Parameter("p_fs_file_size", row.Isfs_file_sizeNull() ? DBNull.Value : (object)row.fs_file_size));
                statement.Parameters.Add(new Parameter("p_fs_mail_sent_on", row.Isfs_mail_sent_onNull() ? DBNull.Value : (object)row.fs_mail_sent_on));
                statement.Parameters.Add(new Parameter("p_fs_mail_attachment_count", row.Isfs_mail_attachment_countNull() ? DBNull.Value : (object)row.fs_mail_attachment_count));

                IDbCommand command = statement.Command;
                // Transaction and Connection both come from tran, so every row runs on the
                // transaction's own connection.
                command.Transaction = tran;
                command.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// UpdateFoliosStorage.
        /// </summary>
        /// <param name="dsFolioStorage">DmsDataSet.</param>
        /// <param name="user">string.</param>
        /// <param name="tran">IDbTransaction.</param>
        internal void UpdateFoliosStorage(DmsDataSet dsFolioStorage, string user, IDbTransaction tran)
        {
            // Same per-row rules as the FoliosStorageDataSet overload, applied to FolioDocument
            // rows; parameters are added in a slightly different order but under the same names.
            string action = "";
            if (dsFolioStorage.FolioDocument == null)
            {
                return;
            }

            foreach (DmsDataSet.FolioDocumentRow row in dsFolioStorage.FolioDocument.Rows)
            {
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        row.fs_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    // As above, the row is restored by RejectChanges before fs_id and fs_act_date
                    // can be read, and it stays undeleted in the caller's DmsDataSet.
                    case DataRowState.Deleted:
                        row.RejectChanges();
                        if (row.fs_id > 0)
                        {
                            this.DeleteFolioStorage(GeneralManager.GetDeleteDataSet(row.fs_id, row.fs_act_date, user), tran);
                        }

                        continue;
                    default:
                        continue;
                }

                // Shares usp_rm_fs_Update with the other overload, so either dataset type can add
                // or modify the same stored records.
                StoredProcStatement statement = new StoredProcStatement("usp_rm_fs_Update");
                statement.Parameters.Add(new Parameter("p_action", action));
                statement.Parameters.Add(new Parameter("p_fs_act_date", row.fs_act_date));
                statement.Parameters.Add(new Parameter("p_fs_act_user", user));
                statement.Parameters.Add(new Parameter("p_fs_folio_no", row.fs_folio_no));
                statement.Parameters.Add(new Parameter("p_fs_id", row.fs_id));
                statement.Parameters.Add(new Parameter("p_fs_locator", row.fs_locator));
                statement.Parameters.Add(new Parameter("p_fs_storage", row.fs_storage));
                statement.Parameters.Add(new Parameter("p_fs_server", row.fs_server));
                statement.Parameters.Add(new Parameter("p_fs_checksum", row.fs_checksum));
                statement.Parameters.Add(new Parameter("p_fs_client_web_access", row.fs_client_web_access));
                statement.Parameters.Add(new Parameter("p_fs_file_name", row.fs_file_name));
                statement.Parameters.Add(new Parameter("p_fs_file_size", row.Isfs_file_sizeNull() ? DBNull.Value : (object)row.fs_file_size));
                statement.Parameters.Add(new Parameter("p_fs_status", row.fs_status));
                statement.Parameters.Add(new Parameter("p_fs_mail_sent_on", row.Isfs_mail_sent_onNull() ? DBNull.Value : (object)row.fs_mail_sent_on));
                statement.Parameters.Add(new Parameter("p_fs_mail_attachment_count", row.Isfs_mail_attachment_countNull() ? DBNull.Value : (object)row.fs_mail_attachment_count));

                IDbCommand command = statement.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// DeleteFolioStorage.
        /// </summary>
        /// <param name="dds">DeleteDataSet.</param>
        public void DeleteFolioStorage(DeleteDataSet dds)
        {
            // Transaction wrapper around the internal overload; any failure rolls back every
            // delete row of the call.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                // The internal overload is given this transaction, so a single failing row undoes
                // the whole batch.
                this.DeleteFolioStorage(dds, tran);
                tran.Commit();
            }
            catch (SystemException sysException)
            {
                try
                {
                    // As in UpdateFoliosStorage, a failed or impossible rollback is swallowed so
                    // the original exception is the one wrapped.
                    tran.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Unable to delete folio attachment", sysException);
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
        /// DeleteFolioStorage.
        /// </summary>
        /// <param name="dds">DeleteDataSet.</param>
        /// <param name="tran">IDbTransaction.</param>
        internal void DeleteFolioStorage(DeleteDataSet dds, IDbTransaction tran)
        {
            // Makes one delete call per row in dds.Delete, each carrying that row's own id, action
            // date and user; an empty table makes no calls.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement statement = new StoredProcStatement("gsp_rm_fs_Delete");
                // The action is fixed to "Delete", and the row's act_date and act_user are sent as
                // the action date and user.
                statement.Parameters.Add(new Parameter("p_action", "Delete"));
                statement.Parameters.Add(new Parameter("p_fs_act_date", row.act_date));
                statement.Parameters.Add(new Parameter("p_fs_act_user", row.act_user));
                statement.Parameters.Add(new Parameter("p_fs_id ", row.id));

                IDbCommand command = statement.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(command);
            }
        }
        #endregion Folios_Storage DataSets

        #region DMS integration

        /// <summary>
        /// DmsParametersRowToServiceInfo.
        /// </summary>
        /// <param name="row">ParametersDataSet.ParametersRow.</param>
        /// <returns>DmsServiceInfo.</returns>
        private DmsServiceInfo DmsParametersRowToServiceInfo(ParametersDataSet.ParametersRow row)
        {
            // Passing null through lets callers hand in a FirstOrDefault result directly, so a
            // missing parameter record becomes a null DmsServiceInfo rather than an exception.
            if (row == null)
            {
                return null;
            }

            // Par_Code becomes the Mnemonic that the other lookups match on, and Par_parent
            // supplies the ServiceUrl.
            return new DmsServiceInfo()
                        {
                            Mnemonic = row.Par_Code,
                            ServiceUrl = row.Par_parent
                        };
        }

        /// <summary>
        /// DmsGetClientsForInDocumentSearching.
        /// </summary>
        /// <returns>List.</returns>
        public List<DmsServiceInfo> DmsGetClientsForInDocumentSearching()
        {
            ParametersManager manager = new ParametersManager();
            // Reads the same DS parameter list as DmsGetClients but keeps only rows whose Par_Flag
            // equals "Y" with case ignored, so "y" also qualifies.
            var maybeClients = manager.SearchByParType("DS", "ASC", true).Parameters
                .Where((p) => p.Par_Flag.Equals("Y", StringComparison.OrdinalIgnoreCase))
                .Select((r) => this.DmsParametersRowToServiceInfo(r));

            // ToList evaluates the Where and Select now, so the caller gets a finished list rather
            // than a deferred query over the parameter rows.
            return maybeClients.ToList();
        }
        #endregion

        /// <summary>
        /// DmsGetClients.
        /// </summary>
        /// <returns>List.</returns>
        public List<DmsServiceInfo> DmsGetClients()
        {
            ParametersManager manager = new ParametersManager();
            // Every DS parameter row becomes a DmsServiceInfo, whatever its flag; no row is
            // filtered out.
            var maybeClients = manager.SearchByParType("DS", "ASC", true).Parameters
                                .Select((r) => this.DmsParametersRowToServiceInfo(r));

            return maybeClients.ToList();
        }

        /// <summary>
        /// DmsGetClientByMnemonic.
        /// </summary>
        /// <param name="mnemonic">string.</param>
        /// <returns>DmsServiceInfo.</returns>
        public DmsServiceInfo DmsGetClientByMnemonic(string mnemonic)
        {
            ParametersManager manager = new ParametersManager();
            // Only the first matching DS record is used; if none has that code, the result is
            // null.
            var parRecordFound = manager.SearchByParTypeAndCode("DS", mnemonic).Parameters.FirstOrDefault();
            return this.DmsParametersRowToServiceInfo(parRecordFound);
        }

        /// <summary>
        /// DmsGetClientForFolio.
        /// </summary>
        /// <param name="folioId">int.</param>
        /// <param name="defaultServer">string.</param>
        /// <returns>DmsServiceInfo.</returns>
        public DmsServiceInfo DmsGetClientForFolio(int folioId, string defaultServer = "")
        {
            // The class holds no fields, so this new instance gives the same results as calling
            // through this.
            FoliosStorageManager storageManager = new FoliosStorageManager();
            // The first storage record's fs_server is taken as the folio's mnemonic; other storage
            // records for the same folio are not consulted.
            var firstFolioAttachmentRecord = storageManager.SearchByFolioNo(folioId).Folios_Storage.FirstOrDefault();

            // Once a storage record exists, its server wins. If that mnemonic has no DS record,
            // null is returned without trying defaultServer or the default.
            if (firstFolioAttachmentRecord != null)
            {
                return this.DmsGetClientByMnemonic(firstFolioAttachmentRecord.fs_server);
            }

            // A whitespace-only defaultServer counts as absent; for example "  " falls through to
            // DmsGetClientDefault.
            if (!string.IsNullOrWhiteSpace(defaultServer))
            {
                return this.DmsGetClientByMnemonic(defaultServer);
            }

            return this.DmsGetClientDefault();
        }

        /// <summary>
        /// DmsGetClientDefault.
        /// </summary>
        /// <returns>DmsServiceInfo.</returns>
        public DmsServiceInfo DmsGetClientDefault()
        {
            ParametersManager manager = new ParametersManager();
            // The default is resolved in two steps: the DM/DEFAULT record's Par_Descript names a
            // mnemonic, which is then looked up among the DS records.
            var defaultServerRecord = manager.SearchByParTypeAndCode("DM", "DEFAULT").Parameters.FirstOrDefault();

            // A missing DM/DEFAULT record and a blank description both lead to null.
            if (defaultServerRecord != null && !string.IsNullOrWhiteSpace(defaultServerRecord.Par_Descript))
            {
                return this.DmsGetClientByMnemonic(defaultServerRecord.Par_Descript);
            }

            return null;
        }

        /// <summary>
        /// DmsGetClientByFileAssociation.
        /// </summary>
        /// <param name="fileInd">string.</param>
        /// <param name="fileNo">int.</param>
        /// <param name="defaultServer">string.</param>
        /// <returns>DmsServiceInfo.</returns>
        public DmsServiceInfo DmsGetClientByFileAssociation(string fileInd, int fileNo, string defaultServer = "")
        {
            FoliosStorageManager storageManager = new FoliosStorageManager();
            // GetMnemonic returns an empty string rather than null when the file has no server, so
            // the IsNullOrWhiteSpace test covers both outcomes.
            string fileAssociatedMnemonic = storageManager.GetMnemonic(fileNo, fileInd);

            // Uses the same fallback order as DmsGetClientForFolio: the file's own association,
            // then defaultServer, then DM/DEFAULT.
            if (!string.IsNullOrWhiteSpace(fileAssociatedMnemonic))
            {
                return this.DmsGetClientByMnemonic(fileAssociatedMnemonic);
            }

            if (!string.IsNullOrWhiteSpace(defaultServer))
            {
                return this.DmsGetClientByMnemonic(defaultServer);
            }

            return this.DmsGetClientDefault();
        }

        /// <summary>
        /// CreateFolioStorageRecord.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="folioNo">int.</param>
        /// <param name="server">string.</param>
        /// <param name="serverPath">string.</param>
        /// <param name="storageCode">string.</param>
        /// <param name="finalise">bool.</param>
        /// <param name="clientWebAccess">bool.</param>
        /// <param name="fileName">string.</param>
        /// <param name="fileSize">long.</param>
        /// <param name="checksum">string.</param>
        /// <param name="mailSentOn">DateTime?.</param>
        /// <param name="mailAttachmentCount">int?.</param>
        /// <returns>DeleteDataSet.</returns>
        public DeleteDataSet CreateFolioStorageRecord(string user, int folioNo, string server, string serverPath, string storageCode, bool finalise, bool clientWebAccess, string fileName, long fileSize, string checksum, DateTime? mailSentOn, int? mailAttachmentCount)
        {
            // Inserts one storage record through a single non-query and returns the generated id
            // and date packed as a DeleteDataSet.
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_update");
                // p_fs_id goes in as 0 and is InputOutput, so the id the procedure assigns can be
                // read back after execution.
                statement.Parameters.Add(new Parameter("p_fs_id", 0, ParameterDirection.InputOutput));
                statement.Parameters.Add(new Parameter("p_action", "Add"));
                // The action date is seeded with the current local time but is also InputOutput,
                // so the date read back is whatever the procedure leaves in the parameter.
                statement.Parameters.Add(new Parameter("p_fs_act_date", DateTime.Now, ParameterDirection.InputOutput));
                statement.Parameters.Add(new Parameter("p_fs_act_user", user));
                statement.Parameters.Add(new Parameter("p_fs_folio_no", folioNo));
                // The locator is InputOutput with a size of 255, which bounds the string the
                // procedure can return through it.
                statement.Parameters.Add(new Parameter("p_fs_locator", serverPath, ParameterDirection.InputOutput, 255));
                statement.Parameters.Add(new Parameter("p_fs_mail_sent_on", mailSentOn.HasValue ? (object)mailSentOn.Value : DBNull.Value));
                // TrimStart('.') strips every leading dot; for example ".pdf" becomes "pdf" and
                // "..x" becomes "x". A null storageCode throws here and is wrapped as a
                // ServiceException.
                statement.Parameters.Add(new Parameter("p_fs_storage", storageCode.TrimStart('.')));
                statement.Parameters.Add(new Parameter("p_fs_server", server));
                // A null checksum is sent as an empty string, not DBNull; fileName below is
                // handled the same way.
                statement.Parameters.Add(new Parameter("p_fs_checksum", checksum ?? ""));
                statement.Parameters.Add(new Parameter("p_fs_client_web_access", (clientWebAccess ? "Y" : "N")));
                statement.Parameters.Add(new Parameter("p_fs_file_name", fileName ?? ""));
                // The explicit DbType.Int64 keeps the long file size typed as a 64-bit value.
                statement.Parameters.Add(new Parameter("p_fs_file_size", fileSize, DbType.Int64));
                statement.Parameters.Add(new Parameter("p_fs_mail_attachment_count", mailAttachmentCount.HasValue ? (object)mailAttachmentCount.Value : DBNull.Value));
                // finalise true stores status "Z", the same value Finalise writes; false stores an
                // empty status.
                statement.Parameters.Add(new Parameter("p_fs_status", (finalise ? "Z" : "")));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                // The result is shaped like the input of DeleteFolioStorage, so the returned set
                // can be handed straight to it.
                DeleteDataSet dds = new DeleteDataSet();
                DeleteDataSet.DeleteRow row = dds.Delete.NewDeleteRow();
                // Output values are looked up under "@"-prefixed names, which must match how
                // StoredProcStatement names its parameters. A name that is not found gives null
                // from the as-cast and a NullReferenceException on Value; the (int) cast needs a
                // boxed Int32.
                IDbDataParameter parameter = command.Parameters["@p_fs_id"] as IDbDataParameter;
                row.id = (int)parameter.Value;
                parameter = command.Parameters["@p_fs_act_date"] as IDbDataParameter;
                row.act_date = (DateTime)parameter.Value;
                parameter = command.Parameters["@p_fs_locator"] as IDbDataParameter;
                row.act_user = (string)parameter.Value;
                dds.Delete.AddDeleteRow(row);
                return dds;
            }
            catch(SystemException sysException)
            {
                throw new ServiceException("Unable to create folio storage record", sysException);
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
        /// Finalise.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="storageId">int.</param>
        /// <param name="cancel">bool.</param>
        public void Finalise(string user, int storageId, bool cancel)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_Finalise");
                statement.Parameters.Add(new Parameter("p_fs_id", storageId));
                statement.Parameters.Add(new Parameter("p_login_user", user));
                // Finalising writes status "Z" and cancelling writes an empty status, matching the
                // two values CreateFolioStorageRecord can store.
                statement.Parameters.Add(new Parameter("p_fs_status", (cancel ? "" : "Z")));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                return;
            }
            catch(SystemException sysException)
            {
                // The exception message tells the caller which of the two operations failed.
                if (cancel)
                {
                    throw new ServiceException("Failed to Cancel Finalise", sysException);
                }
                else
                {
                    throw new ServiceException("Failed to Finalise", sysException);
                }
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
        /// Checkin.
        /// </summary>
        /// <param name="storageId">int.</param>
        /// <param name="user">string.</param>
        /// <param name="date">DateTime.</param>
        /// <param name="fileSize">long.</param>
        /// <param name="mailAttachmentCount">int?.</param>
        public void Checkin(int storageId, string user, DateTime date, long fileSize, int? mailAttachmentCount)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_CheckIn");
                statement.Parameters.Add(new Parameter("p_fs_id", storageId));
                statement.Parameters.Add(new Parameter("p_fs_act_user", user));
                // The caller supplies the action date here, whereas CreateFolioStorageRecord uses
                // the current time.
                statement.Parameters.Add(new Parameter("p_fs_act_date", date));
                statement.Parameters.Add(new Parameter("p_fs_file_size", fileSize, DbType.Int64));
                // A null mailAttachmentCount is sent as DBNull, and the file size is typed as
                // Int64.
                statement.Parameters.Add(new Parameter("p_fs_mail_attachment_count", mailAttachmentCount.HasValue ? (object)mailAttachmentCount.Value : DBNull.Value));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                return;
            }
            catch(SystemException sysException)
            {
                throw new ServiceException("Failed to Check in", sysException);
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
        /// UndoCheckout.
        /// </summary>
        /// <param name="storageId">int.</param>
        /// <param name="user">string.</param>
        public void UndoCheckout(int storageId, string user)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // Sends only the storage id and the acting user; the procedure decides what
                // undoing the checkout changes.
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_UndoCheckOut");
                statement.Parameters.Add(new Parameter("p_fs_id", storageId));
                statement.Parameters.Add(new Parameter("p_fs_act_user", user));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                return;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to undo checkout", sysException);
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
        /// AmendInfoTypes.
        /// </summary>
        /// <param name="infoType">string.</param>
        /// <param name="folioIdList">string.</param>
        /// <param name="user">string.</param>
        public void AmendInfoTypes(string infoType, string folioIdList, string user)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("srvrm_upd_info_type");
                statement.Parameters.Add(new Parameter("p_info_type", infoType));
                // The id list is passed as one string in a single call; this method does not parse
                // or validate it.
                statement.Parameters.Add(new Parameter("p_list", folioIdList));
                statement.Parameters.Add(new Parameter("p_login_user", user));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                return;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to Amend Info Types", sysException);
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
        /// CheckoutDocument.
        /// </summary>
        /// <param name="storageId">int.</param>
        /// <param name="holder">string.</param>
        /// <param name="location">string.</param>
        /// <param name="fileType">string.</param>
        /// <param name="user">string.</param>
        /// <returns>object.</returns>
        public object CheckoutDocument(int storageId, string holder, string location, string fileType, string user)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_CheckOut");
                // Holder, file type and location are passed through; location is sent under the
                // p_file_name parameter.
                statement.Parameters.Add(new Parameter("p_holder", holder));
                statement.Parameters.Add(new Parameter("p_fs_id", storageId));
                statement.Parameters.Add(new Parameter("p_type", fileType));
                statement.Parameters.Add(new Parameter("p_file_name", location));
                // p_act_date is an Output parameter, and its value after execution becomes the
                // method's result.
                statement.Parameters.Add(new Parameter("p_act_date", DateTime.Now, ParameterDirection.Output));
                statement.Parameters.Add(new Parameter("p_act_user", user));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                // The result is an untyped object holding the output value as the provider returns
                // it, which may be DBNull.Value; it is null only when the parameter lookup fails.
                IDbDataParameter parameter = command.Parameters["@p_act_date"] as IDbDataParameter;
                object returnValue = null;

                if (parameter != null)
                {
                    returnValue = parameter.Value;
                }

                return returnValue;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to checkout document", sysException);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        #region Search Methods
        /// <summary>
        /// GetByStorageID.
        /// </summary>
        /// <param name="storageID">int.</param>
        /// <param name="userID">string.</param>
        /// <param name="secLevels">string.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetByStorageID(int storageID, string userID, string secLevels)
        {
            DmsDataSet dataSet = new DmsDataSet();

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetByStorageID2");
                // This overload also sends the user and security levels, and it calls a different
                // procedure from the single-argument GetByStorageID.
                sStmt.Parameters.Add(new Parameter("p_fs_id", storageID));
                sStmt.Parameters.Add(new Parameter("p_userid", userID));
                sStmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // EnforceConstraints is switched off before Fill, so rows that break the typed
                // FolioDocument constraints, such as nulls in non-null columns or duplicate keys,
                // load instead of raising ConstraintException.
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to search by folio storage ID", sysException);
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
        /// GetByStorageID.
        /// </summary>
        /// <param name="storageID">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetByStorageID(int storageID)
        {
            DmsDataSet dataSet = new DmsDataSet();

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetByStorageID");
                // The single-argument overload sends only the id, with no user or security-level
                // filter.
                sStmt.Parameters.Add(new Parameter("p_fs_id", storageID));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // Constraints are off for the same reason as in the other overload.
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to search by folio number", sysException);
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
        /// SearchByFolio.
        /// </summary>
        /// <param name="folioNo">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet SearchByFolio(int folioNo)
        {
            DmsDataSet dataSet = new DmsDataSet();

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_SearchByFolio");
                // SearchByFolioNos calls this once per folio and keeps only the first row of each
                // result.
                sStmt.Parameters.Add(new Parameter("p_folio_no", folioNo));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // Constraint checking is off while loading, so the returned dataset may hold rows
                // that the typed schema would reject.
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to search by folio number", sysException);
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
        /// GetStorageRecordsByFileName.
        /// </summary>
        /// <param name="list">string.</param>
        /// <param name="secLevels">string.</param>
        /// <param name="user">string.</param>
        /// <param name="regTypes">string.</param>
        /// <param name="dateFrom">DateTime?.</param>
        /// <param name="dateTo">DateTime?.</param>
        /// <param name="maxRecords">int.</param>
        /// <param name="server">string.</param>
        /// <param name="fileInd">string.</param>
        /// <param name="fileNo">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetStorageRecordsByFileName(string list, string secLevels, string user, string regTypes,
         DateTime? dateFrom, DateTime? dateTo, int maxRecords, string server, string fileInd, int fileNo)
        {
            DmsDataSet dataSet = new DmsDataSet();

            // A null or empty list returns an empty dataset at once, with no database call.
            if (list == null || list.Length == 0)
            {
                return dataSet;
            }

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetStorageRecordsByFileName");
                sStmt.Parameters.Add(new Parameter("p_list", list));
                sStmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));
                // A missing dateFrom is sent as DBNull rather than being left out, so the
                // procedure always receives the parameter; dateTo below follows the same rule.
                if (dateFrom.HasValue)
                {
                    sStmt.Parameters.Add(new Parameter("p_date_from", dateFrom.Value));
                }
                else
                {
                    sStmt.Parameters.Add(new Parameter("p_date_from", DBNull.Value));
                }

                if (dateTo.HasValue)
                {
                    sStmt.Parameters.Add(new Parameter("p_date_to", dateTo.Value));
                }
                else
                {
                    sStmt.Parameters.Add(new Parameter("p_date_to", DBNull.Value));
                }

                sStmt.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
                sStmt.Parameters.Add(new Parameter("p_userid", user));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
                sStmt.Parameters.Add(new Parameter("p_server", server));
                sStmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                // fileNo is always sent, including 0, alongside the server and file indicator
                // strings as given.
                sStmt.Parameters.Add(new Parameter("p_file_no", fileNo));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve storage records", sysException);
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
        /// GetStorageRecords. 
        /// </summary>
        /// <param name="storageIds">string.</param>
        /// <param name="secLevels">string.</param>
        /// <param name="user">string.</param>
        /// <param name="regTypes">string.</param>
        /// <param name="dateFrom">DateTime.</param>
        /// <param name="dateTo">DateTime.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetStorageRecords(string storageIds, string secLevels, string user, string regTypes,
            DateTime dateFrom, DateTime dateTo, int maxRecords)
        {
            DmsDataSet dataSet = new DmsDataSet();

            // Null or empty storageIds short-circuits to an empty dataset without a database call.
            if (storageIds == null || storageIds.Length == 0)
            {
                return dataSet;
            }

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetStorageRecords");
                sStmt.Parameters.Add(new Parameter("p_list", storageIds));
                sStmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));
                // Unlike GetStorageRecordsByFileName, both dates are non-nullable here and are
                // always sent as values.
                sStmt.Parameters.Add(new Parameter("p_date_from", dateFrom));
                sStmt.Parameters.Add(new Parameter("p_date_to", dateTo));
                sStmt.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
                sStmt.Parameters.Add(new Parameter("p_userid", user));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve storage records", sysException);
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
        /// UpdateArchivedStorageRecord.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="archiveId">int.</param>
        /// <param name="path">string.</param>
        /// <param name="attempt_failed">bool.</param>
        public void UpdateArchivedStorageRecord(string user, int archiveId, string path, bool attempt_failed)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_action");
                statement.Parameters.Add(new Parameter("p_login_user", user));
                statement.Parameters.Add(new Parameter("p_fa_id", archiveId));
                statement.Parameters.Add(new Parameter("p_new_locator", path));
                // The bool becomes the word "Failed" when true and "Passed" when false.
                statement.Parameters.Add(new Parameter("p_attempt_failed", (attempt_failed ? "Failed" : "Passed")));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                return;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to update archive storage record", sysException);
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
        /// GetArchivedFolioAction.
        /// </summary>
        /// <param name="folioArchiveId">int.</param>
        /// <returns>FoliosDataSet.FoliosArchDataTable.</returns>
        public FoliosDataSet.FoliosArchDataTable GetArchivedFolioAction(int folioArchiveId)
        {
            // table is null only while the Fill has not happened; if Fill throws, an exception
            // propagates, so a normal return always carries a table.
            FoliosDataSet.FoliosArchDataTable table = null;

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetArchiveAction");
                sStmt.Parameters.Add(new Parameter("p_fa_id", folioArchiveId));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                // The table is created on its own, not as part of a FoliosDataSet.
                table = new FoliosDataSet.FoliosArchDataTable();
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(table);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve archived record", sysException);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return table;
        }

        /// <summary>
        /// GetArchivedFolios.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="action">string.</param>
        /// <returns>DataSet.</returns>
        public DataSet GetArchivedFolios(string user, string action)
        {
            DataSet dataSet = new DataSet();
            // An untyped dataset with one empty table named "Table 1"; Fill adds the columns from
            // the result set, so the schema comes entirely from the procedure.
            dataSet.Tables.Add("Table 1");
            
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetActioned");
                sStmt.Parameters.Add(new Parameter("p_login_user", user));
                sStmt.Parameters.Add(new Parameter("p_action", action));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                da.Fill(dataSet.Tables[0]);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve archived records", sysException);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dataSet;
        }

        /// <summary>
        /// DeleteFoliosArch.
        /// </summary>
        /// <param name="dt">System.Data.DataTable.</param>
        /// <param name="user">string.</param>
        public void DeleteFoliosArch(DataTable dt, string user)
        {
            // Transaction wrapper: every fa_id in the table is deleted, or none are if one call
            // fails.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                this.DeleteFoliosArch(dt, user, tran);
                tran.Commit();
            }
            catch (SystemException sysException)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Delete Folios_Arch Error", sysException);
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
        /// DeleteFoliosArch.
        /// </summary>
        /// <param name="dt">System.Data.DataTable.</param>
        /// <param name="user">string.</param>
        /// <param name="tran">IDbTransaction.</param>
        internal void DeleteFoliosArch(DataTable dt, string user, IDbTransaction tran)
        {
            // Every row in dt is sent whatever its RowState. Field<int>("fa_id") throws if the
            // column is missing or null, and reading a Deleted row throws; either one stops the
            // loop and, under the public overload, rolls back the deletes already made.
            foreach (DataRow row in dt.Rows)
            {
                StoredProcStatement statement = new StoredProcStatement("usp_rm_dms_DeleteFoliosArch");
                statement.Parameters.Add(new Parameter("p_login_user", user));
                statement.Parameters.Add(new Parameter("p_fa_id", row.Field<int>("fa_id")));

                IDbCommand command = statement.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// GetCheckoutRecords.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetCheckoutRecords(string user, int maxRecords)
        {
            DmsDataSet dataSet = new DmsDataSet();

            // A null or empty user returns an empty dataset with no database call;
            // GetRecentDocuments and GetFinalisedDocuments apply the same guard.
            if (user == null || user.Length == 0)
            {
                return dataSet;
            }

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetCheckedOut");
                sStmt.Parameters.Add(new Parameter("p_user", user));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // Constraints are off while loading, as in the other DmsDataSet reads.
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve checked out records", sysException);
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
        /// GetRecentDocuments.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetRecentDocuments(string user, int maxRecords)
        {
            DmsDataSet dataSet = new DmsDataSet();

            if (user == null || user.Length == 0)
            {
                return dataSet;
            }

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetRecent");
                // Same user and maxRecords inputs as GetCheckoutRecords, sent to a different
                // procedure.
                sStmt.Parameters.Add(new Parameter("p_user", user));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve checked out records", sysException);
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
        /// GetFinalisedDocuments.
        /// </summary>
        /// <param name="user">string.</param>
        /// <param name="fromDate">DateTime.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>DmsDataSet.</returns>
        public DmsDataSet GetFinalisedDocuments(string user, DateTime fromDate, int maxRecords)
        {
            DmsDataSet dataSet = new DmsDataSet();

            if (user == null || user.Length == 0)
            {
                return dataSet;
            }

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetFinalised");
                sStmt.Parameters.Add(new Parameter("p_user", user));
                // fromDate is always sent as a value; there is no null form of it here.
                sStmt.Parameters.Add(new Parameter("p_from_date", fromDate));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                dataSet.EnforceConstraints = false;
                da.Fill(dataSet.FolioDocument);

                return dataSet;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve finalised records", sysException);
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
        /// GetMnemonic.
        /// </summary>
        /// <param name="fileNo">int.</param>
        /// <param name="fileInd">string.</param>
        /// <returns>string.</returns>
        public string GetMnemonic(int fileNo, string fileInd)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("srvdm_dms_server");
                statement.Parameters.Add(new Parameter("p_file_ind", fileInd));
                statement.Parameters.Add(new Parameter("p_file_no", fileNo));
                // The output parameter is seeded with DBNull and given a size of 9, which bounds
                // the length of the mnemonic the procedure can return.
                statement.Parameters.Add(new Parameter("p_dms_server", DBNull.Value, ParameterDirection.Output, 9));

                IDbCommand command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);

                IDbDataParameter parameter = command.Parameters["@p_dms_server"] as IDbDataParameter;

                string strRetValue = string.Empty;

                if (parameter != null)
                {
                    // DBNull becomes an empty string, and any other value is cast to string.
                    string result = parameter.Value == DBNull.Value ? "" : (string)parameter.Value;

                    // Only a non-empty result replaces the empty default, so callers get a string
                    // and never null; DmsGetClientByFileAssociation relies on that.
                    if (result.Length > 0)
                    {
                        strRetValue = result;
                    }
                }

                return strRetValue;
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to get mnemonic", sysException);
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
        /// GetStorageRecordsCountByServer.
        /// </summary>
        /// <param name="server">string.</param>
        /// <param name="dateFrom">DateTime?.</param>
        /// <param name="dateTo">DateTime?.</param>
        /// <param name="regTypes">string.</param>
        /// <param name="precedentType">string.</param>
        /// <param name="fileInd">string.</param>
        /// <param name="fileNo">int.</param>
        /// <param name="secLevels">string.</param>
        /// <param name="user">string.</param>
        /// <returns>int.</returns>
        public int GetStorageRecordsCountByServer(string server, DateTime? dateFrom, DateTime? dateTo, string regTypes,
            string precedentType, string fileInd, int fileNo, string secLevels, string user)
        {
            // totalRows keeps 0 only until the scalar is read; every path that does not assign it
            // throws.
            int totalRows = 0;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetStorageRecordsCountByServer");
                sStmt.Parameters.Add(new Parameter("p_server", server));
                // Unset dates are sent as DBNull; the other filters are passed through as given,
                // including fileNo 0.
                sStmt.Parameters.Add(new Parameter("p_date_from", dateFrom.HasValue ? (object)dateFrom.Value : DBNull.Value));
                sStmt.Parameters.Add(new Parameter("p_date_to", dateTo.HasValue ? (object)dateTo.Value : DBNull.Value));
                sStmt.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
                sStmt.Parameters.Add(new Parameter("p_precedent_type", precedentType));
                sStmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                sStmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                sStmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));
                sStmt.Parameters.Add(new Parameter("p_userid", user));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                object value = SqlManager.ExecuteScalar(command);

                // The type check turns a null, DBNull or non-Int32 scalar into a ServiceException
                // with its own message instead of an unboxing failure; for example, a count
                // returned as a 64-bit integer ends up in the else branch.
                if (value is int)
                {
                    totalRows = (int)value;
                }
                else
                {
                    throw new ServiceException("Failed to retrieve storage records count, result was of unexpected type");
                }
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve storage records count", sysException);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return totalRows;
        }

        /// <summary>
        /// GetStorageRecordsByServer.
        /// </summary>
        /// <param name="server">string.</param>
        /// <param name="dateFrom">DateTime?.</param>
        /// <param name="dateTo">DateTime?.</param>
        /// <param name="regTypes">string.</param>
        /// <param name="precedentType">string.</param>
        /// <param name="fileInd">string.</param>
        /// <param name="fileNo">int.</param>
        /// <param name="secLevels">string.</param>
        /// <param name="user">string.</param>
        /// <param name="maxRecords">int.</param>
        /// <returns>FoliosDataSet.FoliosTextSearchDataTable.</returns>
        public FoliosDataSet.FoliosTextSearchDataTable GetStorageRecordsByServer(string server, DateTime? dateFrom, DateTime? dateTo,
            string regTypes, string precedentType, string fileInd, int fileNo, string secLevels, string user, int maxRecords)
        {
            FoliosDataSet.FoliosTextSearchDataTable table = new FoliosDataSet.FoliosTextSearchDataTable();

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_GetStorageRecordsByServer");
                // Takes the same nine filter values as GetStorageRecordsCountByServer plus
                // maxRecords, and fills a FoliosTextSearchDataTable rather than a DmsDataSet.
                sStmt.Parameters.Add(new Parameter("p_server", server));
                sStmt.Parameters.Add(new Parameter("p_date_from", dateFrom.HasValue ? (object)dateFrom.Value : DBNull.Value));
                sStmt.Parameters.Add(new Parameter("p_date_to", dateTo.HasValue ? (object)dateTo.Value : DBNull.Value));
                sStmt.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
                sStmt.Parameters.Add(new Parameter("p_precedent_type", precedentType));
                sStmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                sStmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                sStmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));
                sStmt.Parameters.Add(new Parameter("p_userid", user));
                sStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // The standalone table receives the rows directly; no dataset wraps it.
                da.Fill(table);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to retrieve storage records", sysException);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return table;
        }

        /// <summary>
        /// CheckCreateNewVersion.
        /// </summary>
        /// <param name="folioNo">int.</param>
        /// <param name="user">string.</param>
        /// <param name="secLevels">string.</param>
        /// <returns>FoliosStorageManager.CheckCreateNewVersionResult.</returns>
        public FoliosStorageManager.CheckCreateNewVersionResult CheckCreateNewVersion(int folioNo, string user, string secLevels)
        {
            // Loads all FolioDocument rows for the folio, then decides in memory which rows the
            // user may see and whether anything blocks a new version.
            DmsDataSet dataSet = new DmsDataSet();

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sStmt =
                    new StoredProcStatement("usp_rm_dms_CheckCreateNewVersion");
                sStmt.Parameters.Add(new Parameter("p_folio_no", folioNo));

                IDbCommand command = sStmt.Command;
                command.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // EnforceConstraints is not switched off here, so the dataset keeps its default
                // constraint checking while loading.
                da.Fill(dataSet.FolioDocument);
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Failed to check previous folio version attachments", sysException);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            // Splitting on commas drops empty entries; for example "A,,B" gives two levels, A and
            // B. This runs after the try block, so a null secLevels raises a
            // NullReferenceException to the caller unwrapped.
            string[] userSecLevels = secLevels.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // allowedDocs is a fresh typed table that receives only the rows that pass
            // FoliosManager.UserHasFolioPermission.
            var allowedDocs = new DmsDataSet.FolioDocumentDataTable();
            // The overload of CopyToDataTable that loads into an existing table does not throw
            // when no rows pass the filter, and OverwriteChanges loads the copied rows as
            // unchanged values.
            dataSet.FolioDocument
                .Where((f) => FoliosManager.UserHasFolioPermission(f, user, secLevels)) 
                .CopyToDataTable(allowedDocs, LoadOption.OverwriteChanges);
            // DataSetHelper.EnforceDateTimeMode sets the copied table's date columns to
            // DataSetDateTime.Unspecified before the table is returned.
            DataSetHelper.EnforceDateTimeMode(allowedDocs, DataSetDateTime.Unspecified);

            // InsufficientSecurity is true when any row fails the permission check, and
            // CheckedOutToOtherUsers when any row has wt_checked_out "Y" with a holder other than
            // user, ignoring case. For example, three permitted rows, one checked out to another
            // holder, give three allowed rows, false, true, so Error is true.
            return new CheckCreateNewVersionResult(folioNo, 
                allowedDocs,
                dataSet.FolioDocument.Any((f) => !FoliosManager.UserHasFolioPermission(f, user, userSecLevels)), 
                dataSet.FolioDocument.Any((f) => !f.Iswt_checked_outNull() && f.wt_checked_out == "Y" && !f.fes_holder.Equals(user, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// GetFolioInfoForDms.
        /// </summary>
        /// <param name="folioNo">int.</param>
        /// <param name="user">string.</param>
        /// <returns>FoliosStorageManager.FolioInfoForDms.</returns>
        public FoliosStorageManager.FolioInfoForDms GetFolioInfoForDms(int folioNo, string user)
        {
            // The connection is created before the try block and is never null inside it, so
            // finally closes it without a null check.
            IDbConnection conn = SqlManager.CreateConnection(true);

            StoredProcStatement getVersionAttachmentsStmt = new StoredProcStatement("usp_rm_mfo_GetFolioInfoForDms");
            getVersionAttachmentsStmt.Parameters.Add(new Parameter("p_folio_no", folioNo));
            getVersionAttachmentsStmt.Parameters.Add(new Parameter("p_userid", user));

            try
            {
                IDbCommand command = getVersionAttachmentsStmt.Command;
                command.Connection = conn;
                DataTable table = new DataTable();
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);
                // A plain DataTable is used, and the columns are later read by name from the first
                // row.
                da.Fill(table);

                // A folio with no result rows yields null rather than an exception.
                if (table.Rows.Count == 0)
                {
                    return null;
                }

                // The attachment file name comes from FolioHelper.GetFileName, using the folio
                // number and user, not from the result row.
                string attachmentFileName = FolioHelper.GetFileName(
                                                FolioHelper.ParamCode.FOLIO_ATT,
                                                folioNo,
                                                null,
                                                user,
                                                true,
                                                true,
                                                true,
                                                "");
                // Field<string> returns null for a DBNull column, so location and status may be
                // null; only the first row is read.
                string attachmentFileLocation = table.Rows[0].Field<string>("FilePhysicalLocation");
                string attachmentFileStatus = table.Rows[0].Field<string>("FileStatus");
                return new FolioInfoForDms()
                {
                    FolioNo = folioNo,
                    AttachmentFileName = attachmentFileName,
                    AttachmentFileLocation = attachmentFileLocation,
                    AttachmentFileStatus = attachmentFileStatus
                };
            }
            catch (SystemException sysException)
            {
                throw new ServiceException("Error", sysException);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Immutable outcome of CheckCreateNewVersion: the constructor sets every property and
        /// Error is derived, so it can cross the remoting boundary by value as a consistent
        /// snapshot.
        /// </summary>
        [Serializable]
        public class CheckCreateNewVersionResult
        {
            public int FolioNo { get; private set; }
            /// <summary>
            /// Holds only the documents the user is permitted to see; rows hidden by security are
            /// counted only through InsufficientSecurity.
            /// </summary>
            public DmsDataSet.FolioDocumentDataTable DocumentsNeedingFinalising { get; private set; }
            public bool InsufficientSecurity { get; private set; }
            public bool CheckedOutToOtherUsers { get; private set; }
            /// <summary>
            /// Error is computed on each read and is true when either flag is set; neither flag can
            /// change after construction.
            /// </summary>
            public bool Error { get { return this.InsufficientSecurity || this.CheckedOutToOtherUsers; } }
            public CheckCreateNewVersionResult(int folioNo, DmsDataSet.FolioDocumentDataTable documentsNeedingFinalising, 
                bool insufficientSecurity, bool checkedOutToOtherUsers)
            {
                this.FolioNo = folioNo;
                this.DocumentsNeedingFinalising = documentsNeedingFinalising;
                this.InsufficientSecurity = insufficientSecurity;
                this.CheckedOutToOtherUsers = checkedOutToOtherUsers;
            }
        }
        #endregion Search Methods

        /// <summary>
        /// FolioInfoForDms.
        /// </summary>
        [Serializable]
        public class FolioInfoForDms
        {
            /// <summary>
            /// Filled by GetFolioInfoForDms: FolioNo echoes the requested folio, the file name is
            /// generated by FolioHelper, and location and status come from the first row returned
            /// by the procedure.
            /// </summary>
            public int FolioNo { get; set; }
            public string AttachmentFileName { get; set; }
            public string AttachmentFileLocation { get; set; }
            public string AttachmentFileStatus { get; set; }
        }

    }
}
