/*
 * Runs the stored procedures that search, read, update and create records of file movements, and
 * can return receipt form data for the movements it creates. The search methods funnel through one
 * private runner that fills a fresh dataset on its own connection. The batch check-out and
 * check-in methods open one connection and transaction, pass that transaction to private overloads
 * so that every movement and the receipt read share it, and commit once at the end. Most methods
 * wrap a SystemException from the database in a ServiceException and close only a connection they
 * opened themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;


namespace SolriVex.PracticeManagement.ApplicationService.Movements
{
	
	/// <summary>
	/// Deriving from MarshalByRefObject lets code in another application domain use an instance
	/// through a proxy rather than a copy. The class has no fields, so each call opens its own
	/// connection or borrows one from a transaction it is handed.
	/// </summary>
	public class MovementsManager : MarshalByRefObject
	{

        #region Pivate methods

        /// <summary>
        /// Shared runner for both search methods. It binds a new connection to the prepared
        /// procedure's command, fills the VMovements table of a new dataset and returns that
        /// dataset. A SystemException is wrapped in a ServiceException, and the connection is
        /// closed either way.
        /// </summary>
        private MovementsSearchDataSet ExecuteSearch(StoredProcStatement sp)
        {

            MovementsSearchDataSet visitPurposesSearch = new MovementsSearchDataSet();



            IDbConnection cn = SqlManager.CreateConnection(true);

            try
            {
                // The command is read once into cmd, so the connection is set on the same object
                // that the adapter then runs.
                IDbCommand cmd = sp.Command;
                cmd.Connection = cn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);

                // The dataset is new, so the table holds only this search's rows. A search that
                // matches nothing returns an empty table, not an error.
                da.Fill(visitPurposesSearch.VMovements);

            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Movements Search Error", ex);

            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }

            return visitPurposesSearch;

        }



        #endregion

        #region Public methods

        #region Search

        /// <summary>
        /// Finds movements for one folio number by passing it as p_folio_no to the search
        /// procedure.
        /// </summary>
        public MovementsSearchDataSet SearchByFolioNo(int folio_no)
        {


            StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_SearchByFolioNo");

            sp.Parameters.Add(new Parameter("p_folio_no", folio_no));

            return ExecuteSearch(sp);


        }

        /// <summary>
        /// Finds movements for one file part. Type, item number and part number go to
        /// p_mv_item_type, p_mv_item_no and p_mv_part_no, in that order.
        /// </summary>
        public MovementsSearchDataSet SearchByFile(string type, int itemNo, int partNo)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_SearchByFile");
            sp.Parameters.Add(new Parameter("p_mv_item_type", type));
            sp.Parameters.Add(new Parameter("p_mv_item_no", itemNo));
            sp.Parameters.Add(new Parameter("p_mv_part_no", partNo));

            return ExecuteSearch(sp);
        }

        #endregion


        /// <summary>
        /// Returns one file's release details as a standalone data table rather than a dataset.
        /// Errors are wrapped with a release-details message, and the connection is closed only if
        /// it is still open.
        /// </summary>
        public CurrentReleaseDetailsDataSet.CurrentReleaseDetailsDataTable GetCurrentReleaseDetails(int fileNo)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            CurrentReleaseDetailsDataSet.CurrentReleaseDetailsDataTable currentReleaseDetails = new CurrentReleaseDetailsDataSet.CurrentReleaseDetailsDataTable();

            try
            {

                StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_GetCurrentReleaseDetails");

                sp.Parameters.Add(new Parameter("p_file_no", fileNo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = cn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);

                da.Fill(currentReleaseDetails);

            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Unable to retrieve release details", ex);

            }
            finally
            {
                if (cn.State.Equals(ConnectionState.Open))
                {
                    cn.Close();
                }
            }


            return currentReleaseDetails;


        }


        /// <summary>
        /// Writes a file's current release details in a transaction of its own and returns the
        /// movement ID that the procedure sets in its output parameter. userID is sent twice, once
        /// as the acting user and once as the officer.
        /// </summary>
        public int UpdateCurrentReleaseDetails(int fileNo, string userID, DateTime deedActDate, DateTime movementActDate, string moveTo, string remarks, DateTime dateMoved, string issueToResource, string issueToClient, string issueToClientShortName, string issueType, string deliveryLocation)
        {
            IDbConnection cn = null;
            IDbTransaction tr = null;
            var movementID = 0;

            try
            {

                cn = SqlManager.CreateConnection(true);
                // The transaction begins before the command is built, so the command can be bound
                // to it below. Commit runs only after the output value has been read.
                tr = cn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_UpdateCurrentReleaseDetails");

                sp.Parameters.Add(new Parameter("p_file_no", fileNo));
                sp.Parameters.Add(new Parameter("p_act_user", userID));
                sp.Parameters.Add(new Parameter("p_dr_act_date", deedActDate));
                sp.Parameters.Add(new Parameter("p_mv_act_date", movementActDate));
                sp.Parameters.Add(new Parameter("p_mv_date_moved", dateMoved));
                sp.Parameters.Add(new Parameter("p_mv_delivery_loc", deliveryLocation));
                sp.Parameters.Add(new Parameter("p_mv_officer_id", userID));
                sp.Parameters.Add(new Parameter("p_mv_remarks", remarks));
                sp.Parameters.Add(new Parameter("p_mv_to", moveTo));
                sp.Parameters.Add(new Parameter("p_mv_to_resource_id", issueToResource));
                sp.Parameters.Add(new Parameter("p_mv_to_entity_id", issueToClient));
                sp.Parameters.Add(new Parameter("p_issue_to_client_sname", issueToClientShortName));
                sp.Parameters.Add(new Parameter("p_issue_type", issueType));
                // 0 is only the value sent in. The caller gets whatever the procedure writes back.
                sp.Parameters.Add(new Parameter("p_mv_ID", 0, ParameterDirection.Output));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tr.Connection;
                cmd.Transaction = tr;

                SqlManager.ExecuteNonQuery(cmd);
                IDataParameter p = (IDataParameter)cmd.Parameters["@p_mv_ID"];
                // If the procedure leaves the output as DBNull, this cast throws, the catch below
                // rolls back and nothing is committed.
                movementID = (int)p.Value;

                tr.Commit();

            }
            catch (System.Exception e)
            {
                // If CreateConnection or BeginTransaction failed, tr is still null. The exception
                // from Rollback is then swallowed so that the first error is the one rethrown.
                // Unlike the other methods, this catch takes every exception and does not wrap it
                // in a ServiceException.
                try
                {
                    tr.Rollback();
                }
                catch { };
                throw e;
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }

            return movementID;
        }


		
        /// <summary>
        /// Updates one movement from the first row of the table, and any later rows are ignored. An
        /// empty table throws on movementsTable[0] before any connection is opened.
        /// </summary>
        public void UpdateMovement(MovementsDataSet.MovementsDataTable movementsTable, string actUser)
        {
            StoredProcStatement sp = new StoredProcStatement("gsp_rm_mv_Update");


            sp.Parameters.Add(new Parameter("p_action", "Update"));
            sp.Parameters.Add(new Parameter("p_mv_act_date", movementsTable[0].mv_act_date));
            sp.Parameters.Add(new Parameter("p_mv_act_user", actUser));
            sp.Parameters.Add(new Parameter("p_mv_date_moved", movementsTable[0].mv_date_moved));
            sp.Parameters.Add(new Parameter("p_mv_delivery_loc", movementsTable[0].mv_delivery_loc));
            sp.Parameters.Add(new Parameter("p_mv_id", movementsTable[0].mv_ID));
            sp.Parameters.Add(new Parameter("p_mv_item_no", movementsTable[0].mv_item_no));
            sp.Parameters.Add(new Parameter("p_mv_item_type", movementsTable[0].mv_item_type));
            sp.Parameters.Add(new Parameter("p_mv_officer_id", movementsTable[0].mv_Officer_Id));
            sp.Parameters.Add(new Parameter("p_mv_part_no", movementsTable[0].mv_part_no));
            sp.Parameters.Add(new Parameter("p_mv_remarks", movementsTable[0].mv_remarks));
            sp.Parameters.Add(new Parameter("p_mv_to", movementsTable[0].mv_to));
            sp.Parameters.Add(new Parameter("p_mv_to_entity_id", movementsTable[0].mv_to_entity_id));
            sp.Parameters.Add(new Parameter("p_mv_to_resource_id", movementsTable[0].mv_to_resource_id));
            sp.Parameters.Add(new Parameter("p_mv_type", movementsTable[0].mv_type));


            // There is no transaction and no catch here, so a database error reaches the caller
            // unwrapped. The finally block still closes the connection.
            IDbConnection cn = SqlManager.CreateConnection(true);
            try
            {
                // Command builds a new command on each read, so the one given the connection is kept.
                IDbCommand cmd = sp.Command;
                cmd.Connection = cn;
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }

        }


        /// <summary>
        /// This method is used to check out a list of files.
        /// </summary>
        public FormsDataSet CheckOutFiles(string fileInd, List<int> fileNos, string moveTo, string remarks, DateTime dateMoved, string issueToResource, string issueToClient, string issueToClientShortName, string issueType, string deliveryLocation, string userID, bool fetchReceipt)
        {
            // Subject files, marked "S", are refused before any connection is opened.
            if (fileInd == "S")
            {
                throw new ServiceException("Cannot check out multiple subject files at once");
            }

            IDbConnection cn = null;
            IDbTransaction tr = null;
            FormsDataSet receiptData = new FormsDataSet();
            List<int> movementIDs = new List<int>();

            // Receives each file's next-request output, which this method never reads.
            int nextFileRequest = 0;

            try
            {


                cn = SqlManager.CreateConnection(true);
                // Every movement is written in this one transaction, so either all of fileNos is
                // checked out or none is. If one file fails, the helper's own catch rolls back
                // this shared transaction, which also undoes the files written before it.
                tr = cn.BeginTransaction();

                foreach (int fileNo in fileNos)
                {
                    // The part number is fixed at 0 and the type at Issue. The helper writes
                    // through tr and leaves the commit and the close to this method.
                    int movementId = CreateMovementRecord(fileInd, fileNo, 0, StatementMovementType.Issue, moveTo, remarks, dateMoved, issueToResource, issueToClient, issueToClientShortName, issueType, deliveryLocation, out nextFileRequest, userID, tr);
                    movementIDs.Add(movementId);

                }

                if (fetchReceipt)
                {
                    // The IDs are joined with commas and no spaces: movements 12, 15 and 20 give
                    // "12,15,20". An empty fileNos gives an empty string.
                    string movementIdList = "";

                    foreach (int id in movementIDs)
                    {
                        if (movementIdList.Length > 0)
                            movementIdList += ",";
                        movementIdList += id.ToString();
                    }


                    // The receipt is read on the same transaction before Commit, so it can see the
                    // movements just written but not yet committed.
                    receiptData = GetMovementReceiptFormsData(movementIdList, tr);

                }
                // Commit comes after the receipt read, so a failure while fetching the receipt
                // also rolls back all the movements.
                tr.Commit();

            }
            catch (System.SystemException ex)
            {
                try
                {
                    tr.Rollback();
                }
                catch { };
                throw new ServiceException("Unable to check out items", ex);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }

            return receiptData;

        }

        /// <summary>
        /// Use to check out all parts of specified file
        /// </summary>
        public FormsDataSet CheckOutAllFileParts(string fileInd, int fileNo, string moveTo, string remarks, DateTime dateMoved, string issueToResource, string issueToClient, string issueToClientShortName, string issueType, string deliveryLocation, string userID, bool fetchReceipt)
        {
            // Checks out every part of one file with a single call to the move-all-parts
            // procedure, without an explicit transaction. When fetchReceipt is set, the same call
            // both writes the movements and returns the receipt rows that fill FormData. Otherwise
            // the procedure is only executed.
            IDbConnection cn = null;
            FormsDataSet receiptData = new FormsDataSet();

            try
            {

                cn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_MoveAllParts");
                sp.Parameters.Add(new Parameter("p_mv_act_user", userID));
                sp.Parameters.Add(new Parameter("p_mv_date_moved", dateMoved));
                sp.Parameters.Add(new Parameter("p_mv_delivery_loc", deliveryLocation));
                sp.Parameters.Add(new Parameter("p_mv_item_no", fileNo));
                sp.Parameters.Add(new Parameter("p_mv_item_type", fileInd));
                sp.Parameters.Add(new Parameter("p_mv_officer_id", userID));
                sp.Parameters.Add(new Parameter("p_mv_remarks", remarks));
                sp.Parameters.Add(new Parameter("p_mv_to", moveTo));
                sp.Parameters.Add(new Parameter("p_mv_to_resource_id", issueToResource));
                sp.Parameters.Add(new Parameter("p_mv_to_entity_id", issueToClient));
                sp.Parameters.Add(new Parameter("p_issue_to_client_sname", issueToClientShortName));
                sp.Parameters.Add(new Parameter("p_mv_type", StatementMovementType.Issue));
                sp.Parameters.Add(new Parameter("p_issue_type", issueType));
                // Sent as an empty input here. Only the check-in path reads this parameter back.
                sp.Parameters.Add(new Parameter("p_next_file_requests", ""));

                IDbCommand cmd = sp.Command;
                cmd.Connection = cn;

                if (fetchReceipt)
                {

                    DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                    da.Fill(receiptData.FormData);

                }
                else
                {
                    cmd.ExecuteNonQuery();
                }

            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Could not check-out all file parts", ex);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }

            return receiptData;


        }

        /// <summary>
        /// Use to check in all parts of specified file
        /// </summary>
        public FormsDataSet CheckInAllFileParts(string fileInd, int fileNo, DateTime dateMoved, string userID, bool fetchReceipt, out string[] nextFileRequests)
        {
            // Checks in every part of one file through the same move-all-parts procedure, with the
            // Return type and blank issue fields. Pending requests come back through
            // nextFileRequests.
            IDbConnection cn = null;
            FormsDataSet receiptData = new FormsDataSet();
            string strReturn = "";
            // Starts as an empty array, so a caller gets no requests unless the procedure returns
            // a non-blank list.
            nextFileRequests = new string[] { };

            try
            {

                cn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_MoveAllParts");
                sp.Parameters.Add(new Parameter("p_mv_act_user", userID));
                sp.Parameters.Add(new Parameter("p_mv_date_moved", dateMoved));
                sp.Parameters.Add(new Parameter("p_mv_delivery_loc", ""));
                sp.Parameters.Add(new Parameter("p_mv_item_no", fileNo));
                sp.Parameters.Add(new Parameter("p_mv_item_type", fileInd));
                sp.Parameters.Add(new Parameter("p_mv_officer_id", userID));
                sp.Parameters.Add(new Parameter("p_mv_remarks", ""));
                sp.Parameters.Add(new Parameter("p_mv_to", ""));
                sp.Parameters.Add(new Parameter("p_mv_to_resource_id", ""));
                sp.Parameters.Add(new Parameter("p_mv_to_entity_id", ""));
                sp.Parameters.Add(new Parameter("p_issue_to_client_sname", ""));
                sp.Parameters.Add(new Parameter("p_mv_type", StatementMovementType.Return));
                sp.Parameters.Add(new Parameter("p_issue_type", ""));
                // Declared as an output of size 1024, which limits how long a comma-separated
                // request list the procedure can hand back.
                sp.Parameters.Add(new Parameter("p_next_file_requests", strReturn, ParameterDirection.Output, 1024));

                IDbCommand cmd = sp.Command;
                cmd.Connection = cn;

                if (fetchReceipt)
                {

                    DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                    da.Fill(receiptData.FormData);
                    da.Dispose();

                }
                else
                {
                    cmd.ExecuteNonQuery();

                }
                // The output is read after whichever of Fill or ExecuteNonQuery ran has finished.
                // A DBNull value makes the string cast throw, and the catch below then reports it
                // as a ServiceException.
                IDataParameter nextFileRequest = (IDataParameter)cmd.Parameters["@p_next_file_requests"];
                strReturn = (string)nextFileRequest.Value;

                if (strReturn.Trim().Length > 0)
                {
                    // Splits on commas only, so "104,117" gives two entries. Spaces around the
                    // commas stay inside the entries.
                    nextFileRequests = strReturn.Split(',');
                }


            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Could not check-in all file parts", ex);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }

            return receiptData;


        }

        /// <summary>
        /// This method is used to check in a list of files
        /// </summary>
        public FormsDataSet ReturnFiles(string fileInd, List<int> fileNos, DateTime dateMoved, out List<int> nextRequestIDs, string userID, bool fetchReceipt)
        {
            if (fileInd == "S")
            {
                throw new ServiceException("Cannot check in multiple subject files at once");
            }

            // Mirrors CheckOutFiles for check-in: one shared transaction, the Return type and
            // blank issue fields. It also collects the pending request that each return reports.
            IDbConnection cn = null;
            IDbTransaction tr = null;
            FormsDataSet receiptData = new FormsDataSet();
            List<int> movementIDs = new List<int>();
            nextRequestIDs = new List<int>();

            int nextFileRequest = 0;

            try
            {


                cn = SqlManager.CreateConnection(true);
                tr = cn.BeginTransaction();

                foreach (int fileNo in fileNos)
                {
                    // The helper replaces the blank moveTo with its checked-in marker because the
                    // type is Return.
                    int movementId = CreateMovementRecord(fileInd, fileNo, 0, StatementMovementType.Return, "", "", dateMoved, "", "", "", "", "", out nextFileRequest, userID, tr);
                    movementIDs.Add(movementId);
                    // Only positive values are kept, so a file with no pending request, reported
                    // as 0, adds nothing. For example, outputs 0, 31 and 0 leave nextRequestIDs as
                    // [31].
                    if (nextFileRequest > 0)
                    {
                        nextRequestIDs.Add(nextFileRequest);
                    }
                }

                if (fetchReceipt)
                {
                    string movementIdList = "";

                    foreach (int id in movementIDs)
                    {
                        if (movementIdList.Length > 0)
                            movementIdList += ",";
                        movementIdList += id.ToString();
                    }

                    receiptData = GetMovementReceiptFormsData(movementIdList, tr);

                }


                tr.Commit();

            }
            catch (System.SystemException ex)
            {
                try
                {
                    tr.Rollback();
                }
                catch { };
                throw new ServiceException("Unable to check in items", ex);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }

            return receiptData;

        }



        /// <summary>
        /// Creates one movement on its own connection and transaction, committed before it returns,
        /// by calling the private overload without an outer transaction.
        /// </summary>
        public int CreateMovementRecord(string fileInd, int fileNo, int partNo, string movementType,
                                         string moveTo, string remarks, DateTime dateMoved, string issueToResource, string issueToClient,
                                         string issueToClientShortName, string issueType, string deliveryLocation, out int nextFileRequest, string userId)
        {
            return CreateMovementRecord(fileInd, fileNo, partNo, movementType, moveTo, remarks, dateMoved, issueToResource, issueToClient, issueToClientShortName, issueType, deliveryLocation, out nextFileRequest, userId, null);
        }

        /// <summary>
        /// As above, but when outerTr is given the movement is written inside that transaction,
        /// which is neither committed nor closed here.
        /// </summary>
        private int CreateMovementRecord(string fileInd, int fileNo, int partNo, string movementType,
                                         string moveTo, string remarks, DateTime dateMoved, string issueToResource, string issueToClient,
                                         string issueToClientShortName, string issueType, string deliveryLocation, out int nextFileRequest, string userId, IDbTransaction outerTr)
        {

            IDbConnection cn = null;
            IDbTransaction tr = null;
            int movementID = -1;

            nextFileRequest = 0;

            try
            {

                // moveTo depends on the type. Issue and Permanant keep the caller's value, Return
                // stores a fixed checked-in marker, and any other type stores an empty string.
                switch (movementType)
                {
                    case StatementMovementType.Issue:
                    case StatementMovementType.Permanant:
                        break;
                    case StatementMovementType.Return:
                        moveTo = "*** Checked In ***";
                        break;
                    default:
                        moveTo = "";
                        break;
                }

                // With an outer transaction, its connection is reused and no new transaction
                // begins. Without one, a connection and a transaction are opened here and belong
                // to this call.
                cn = outerTr != null ? outerTr.Connection : SqlManager.CreateConnection(true);
                tr = outerTr ?? cn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("usp_rm_mv_CreateMovement");

                sp.Parameters.Add(new Parameter("p_mv_act_user", userId));
                sp.Parameters.Add(new Parameter("p_mv_date_moved", dateMoved));
                // -1 is the value sent in. After execution it is replaced by whatever the
                // procedure sets.
                sp.Parameters.Add(new Parameter("p_mv_id", movementID, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_mv_item_type", fileInd));
                sp.Parameters.Add(new Parameter("p_mv_item_no", fileNo));
                sp.Parameters.Add(new Parameter("p_mv_part_no", partNo));
                sp.Parameters.Add(new Parameter("p_mv_officer_id", userId));
                sp.Parameters.Add(new Parameter("p_mv_remarks", remarks));
                sp.Parameters.Add(new Parameter("p_mv_to", moveTo));
                sp.Parameters.Add(new Parameter("p_mv_type", movementType));
                sp.Parameters.Add(new Parameter("p_mv_to_resource_id", issueToResource));
                sp.Parameters.Add(new Parameter("p_mv_to_entity_id", issueToClient));
                sp.Parameters.Add(new Parameter("p_mv_delivery_loc", deliveryLocation));
                sp.Parameters.Add(new Parameter("p_issue_to_client_sname", issueToClientShortName));

                sp.Parameters.Add(new Parameter("p_issue_type", issueType));
                sp.Parameters.Add(new Parameter("p_next_file_request", nextFileRequest, ParameterDirection.InputOutput));



                IDbCommand cmd = sp.Command;
                cmd.Connection = tr.Connection;
                cmd.Transaction = tr;

                SqlManager.ExecuteNonQuery(cmd);
                // Commits only when this call owns the transaction. An outer transaction is
                // committed by the code that began it.
                if (outerTr == null)
                    tr.Commit();

                // Both output values are read only after the commit, if any. The casts need the procedure
                // to have set an integer in each, because a DBNull value makes the cast throw.
                movementID = (int)((IDataParameter)cmd.Parameters["@p_mv_id"]).Value;
                nextFileRequest = (int)((IDataParameter)cmd.Parameters["@p_next_file_request"]).Value;

            }
            catch (System.SystemException e)
            {
                try
                {
                    // This rolls back whichever transaction is in use, including an outer one. A
                    // failure in a batch therefore undoes the caller's earlier work in that
                    // transaction too.
                    tr.Rollback();
                }
                catch (System.SystemException) { };
                throw new ServiceException("Unable to create file movement", e);
            }
            finally
            {
                // Closes the connection only when this call opened it. The connection of an outer
                // transaction stays open for the caller.
                if (outerTr == null)
                    cn.Close();
            }

            return movementID;



        }



        #region GetMovementReceiptFormsData
        /// <summary>
        /// Fetches receipt form rows for a comma-separated list of movement IDs, such as
        /// "12,15,20", on a connection of its own.
        /// </summary>
        public FormsDataSet GetMovementReceiptFormsData(string movementIDs)
        {
            return GetMovementReceiptFormsData(movementIDs, null);
        }

        /// <summary>
        /// As above, but when outerTr is given the data is read inside that transaction, whose
        /// connection is left open.
        /// </summary>
        private FormsDataSet GetMovementReceiptFormsData(string movementIDs, IDbTransaction outerTr)
        {

            FormsDataSet forms = new FormsDataSet();
            IDbConnection cn = null;

            try
            {

                // Borrowing the outer connection and setting the command's Transaction lets the
                // read see rows written earlier in that transaction. With no outer transaction,
                // Transaction is set to null.
                cn = outerTr != null ? outerTr.Connection : SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvrm_mvwp");
                sp.Parameters.Add(new Parameter("p_mv_id_list", movementIDs));

                IDbCommand cmd = sp.Command;
                cmd.Connection = cn;
                cmd.Transaction = outerTr;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(forms.FormData);



            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Unable to obtain file movement data", ex);
            }
            finally
            {
                // Only a connection opened by this call is closed. A borrowed one is left open for
                // the caller.
                if (cn != null && outerTr == null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }
            return forms;

        }
        #endregion

        #endregion



    }
}
