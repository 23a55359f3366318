/*
 * Reads, searches, creates, updates and deletes matter attendance records, matter services and
 * service components. Each step builds a stored procedure statement with named parameters and runs
 * it through SqlManager. The public write methods open a connection, start a transaction and call
 * internal overloads that bind every command to that transaction and its connection. They then
 * commit, or roll back and rethrow the failure wrapped in a ServiceException. The internal update
 * methods pick an action string ("Add" or "Modify") from each row's RowState, so one update
 * procedure handles both inserts and edits. The read methods fill typed datasets through a data
 * adapter without a transaction and close the connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
	/// <summary>
	/// Matter manager.<br />
	/// </summary>
	/// 
	public partial class MatterManager : MarshalByRefObject
	{
		#region Attendances

		/// <summary>
		/// Loads one attendance record by id inside the caller's transaction. Any row count other
		/// than exactly one throws a ServiceException, whether that is zero for an unknown id or
		/// several. Callers can therefore index Matter_Attendances[0] without checking.
		/// </summary>
		internal MatterAttendancesDataSet GetMatterAttendancesRecord(int cmat_id, IDbTransaction tran)
		{
			MatterAttendancesDataSet ds = new MatterAttendancesDataSet();
			SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_cmat_GetMatterAttendanceRecord");
			sp.Parameters.Add(new Parameter("p_cmat_id ", cmat_id));
			IDbCommand cmd = sp.Command;
			// Setting both the transaction and its connection makes the read run inside the
			// caller's open transaction instead of on a separate connection.
			cmd.Transaction = tran;
			cmd.Connection = tran.Connection;
			DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
			da.Fill(ds.Matter_Attendances);

			if (ds.Matter_Attendances.Rows.Count != 1)
			{
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Matter attendance record not found");
			}
			return ds;
		}

        /// <summary>
		/// Get New attendee dataset
		/// </summary>
		/// <returns></returns>
		public MatterAttendancesDataSet GetNewMatterAttendance()
		{
			// Builds an unsaved attendance with blank strings, zero ids and the current time and
			// date. Because the row is added to the table, its RowState is Added, so passing this
			// dataset to UpdateMatterAttendances sends it with action "Add".
			MatterAttendancesDataSet ds = new MatterAttendancesDataSet();
			MatterAttendancesDataSet.Matter_AttendancesRow row = ds.Matter_Attendances.NewMatter_AttendancesRow();
            // For Added rows this value is replaced with DateTime.Now again in
            // UpdateMatterAttendances, so the time set here is not the one that gets saved.
            row.cmat_act_date = DateTime.Now;
			row.cmat_act_user = "";
			row.cmat_id = 0;
			row.cmat_matter = 0;
			row.cmat_person = "";
			row.cmat_remarks = "";
			row.cmat_status = "";
			// Today carries only the date part, while the activity date above keeps the time of
			// day.
			row.cmat_status_date = System.DateTime.Today;

			ds.Matter_Attendances.Rows.Add(row);
			return ds;
		}

        /// <summary>
        /// Shared by both attendance searches. It opens its own connection with no transaction,
        /// fills the MatterAttendances table and closes the connection in finally. A
        /// SystemException from opening or filling is rethrown as a ServiceException.
        /// </summary>
        private MatterAttendancesSearchDataSet ExecuteMatterAttendancesSearch(SolriVex.Sql.Statements.StoredProcStatement sp)
        {
            MatterAttendancesSearchDataSet ds = new MatterAttendancesSearchDataSet();

            IDbConnection conn = null;

            try
            {
                // Created inside the try, so a failure here leaves conn null, and the null check
                // in finally covers that case.
                conn = SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.MatterAttendances);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Matter attendance search error", ex);
            }
            finally
            {
                if (conn != null) conn.Close();
            }

            return ds;
        }

        public MatterAttendancesSearchDataSet SearchMatterAttendancesByMatterNo(int matterNo)
        {
            // Returns every attendance linked to the given matter number.
            SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_cmat_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_cmat_matter", matterNo));

            return ExecuteMatterAttendancesSearch(sp);
        }


        public MatterAttendancesSearchDataSet SearchMatterAttendancesByEntity(string entityNo)
        {
            // The entity number is passed as the person parameter, matching the cmat_person column
            // that GetNewMatterAttendance fills.
            SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_cmat_SearchByEntity");
            sp.Parameters.Add(new Parameter("p_cmat_person", entityNo));

            return ExecuteMatterAttendancesSearch(sp);
        }

        /// <summary>
        /// Works in two phases inside one transaction. First it loads each attendee by id and
        /// records that row's id and stored act_date, together with the caller's userid, in a
        /// DeleteDataSet. Then it runs one delete call per collected row and commits. An empty list
        /// adds no rows, so no delete command runs and an empty transaction is committed.
        /// </summary>
        public void DeleteAttendees(List<int> attendeeList, String userid)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            DeleteDataSet ds = new DeleteDataSet();

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                foreach (int id in attendeeList)
                {
                    // Throws if the id does not match exactly one record. Because this happens
                    // before any delete runs, no deletes are issued for the batch.
                    MatterAttendancesDataSet matAttendance = GetMatterAttendancesRecord(id, tran);

                    DeleteDataSet.DeleteRow attendeeRow = ds.Delete.NewDeleteRow();
                    attendeeRow.id = matAttendance.Matter_Attendances[0].cmat_id;
                    // The activity date comes from the stored record as just read, not from the
                    // caller.
                    attendeeRow.act_date = matAttendance.Matter_Attendances[0].cmat_act_date;
                    attendeeRow.act_user = userid;

                    ds.Delete.AddDeleteRow(attendeeRow);
                }

                DeleteMatterAttendances(ds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // Rollback has its own try so that a failing rollback cannot replace the original
                // exception. If BeginTransaction threw, tran is null and the resulting
                // NullReferenceException is a SystemException, which is caught here.
                try { tran.Rollback(); }
                catch (SystemException) { }

                String msg = "Unable to delete attendees";
                throw new ServiceException(msg, e);
            }
            finally
            {
                // Closes only a connection that is still open.
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }
        }

        /// <summary>
        /// Sets the same status on every listed attendee inside one transaction. Each record is
        /// loaded, its status, status date (date only) and act user are changed, and it is saved at
        /// once. Editing a loaded row makes it Modified, so UpdateMatterAttendances sends action
        /// "Modify". If a later id fails with a SystemException, the updates already made for
        /// earlier ids are rolled back with it.
        /// </summary>
        public void UpdateAttendeeStatus(List <int> attendeeList, String newStatus, String userid)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                
                foreach (int id in attendeeList)
                {
                    MatterAttendancesDataSet matAttendance = GetMatterAttendancesRecord(id, tran);
                    matAttendance.Matter_Attendances[0].cmat_status = newStatus;
                    matAttendance.Matter_Attendances[0].cmat_status_date = System.DateTime.Today;
                    matAttendance.Matter_Attendances[0].cmat_act_user = userid;
                    UpdateMatterAttendances(matAttendance, tran);
                }
                
                tran.Commit();
            }
            catch (SystemException e)
            {
                try { tran.Rollback(); }
                catch (SystemException) { }

                String msg = "Unable to update status";
                throw new ServiceException(msg, e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }
        }

        /// <summary>
        /// Saves a caller-edited attendance dataset in its own transaction. BeginTransaction is
        /// called without an argument here, so the connection's default isolation level applies,
        /// unlike the ReadUncommitted used by the list-based methods.
        /// </summary>
        public void UpdateMatterAttendances(MatterAttendancesDataSet dsMatterAttendance)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                UpdateMatterAttendances(dsMatterAttendance, tran);
                tran.Commit();
            }
            catch (SystemException e) 
            {
                // The bare catch discards any rollback error so that the wrapped exception below
                // reports the original failure.
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Unable to add/update matter parties", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }
        }

        /// <summary>
        /// Sends each row to gsp_ma_cmat_Update on the caller's transaction. The switch sets the
        /// action: Added rows get "Add" and a fresh act date, Modified rows get "Modify", and
        /// Deleted rows are skipped. There is no default case, so rows in any other state, such as
        /// Unchanged, keep an empty action string and are still sent.
        /// </summary>
        internal void UpdateMatterAttendances(MatterAttendancesDataSet dsMatterAttendance, IDbTransaction trans)
        {
                foreach (MatterAttendancesDataSet.Matter_AttendancesRow row in dsMatterAttendance.Matter_Attendances.Rows)
                {
                    String action = "";

                    switch (row.RowState)
                    {

                        case DataRowState.Added:
                            row.cmat_act_date = System.DateTime.Now;
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        case DataRowState.Deleted:
                            // A Deleted row's current values cannot be read through the typed
                            // properties, so skipping it here also avoids reading them in the
                            // parameter list below.
                            continue;
                    }

                    // A new statement is built for each row, so parameters never carry over from
                    // one row to the next.
                    SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_cmat_Update");

                    sp.Parameters.Add(new Parameter("p_action", action));
                    sp.Parameters.Add(new Parameter("p_cmat_act_date", row.cmat_act_date));
                    sp.Parameters.Add(new Parameter("p_cmat_act_user", row.cmat_act_user));
                    sp.Parameters.Add(new Parameter("p_cmat_id", row.cmat_id));
                    sp.Parameters.Add(new Parameter("p_cmat_matter", row.cmat_matter));
                    sp.Parameters.Add(new Parameter("p_cmat_person", row.cmat_person));
                    sp.Parameters.Add(new Parameter("p_cmat_remarks", row.cmat_remarks));
                    sp.Parameters.Add(new Parameter("p_cmat_status", row.cmat_status));
                    sp.Parameters.Add(new Parameter("p_cmat_status_date", row.cmat_status_date));

                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = trans;
                    cmd.Connection = trans.Connection;
                    SqlManager.ExecuteNonQuery(cmd);
                }
        }

        /// <summary>
        /// Issues one gsp_ma_cmat_Delete call per DeleteDataSet row, passing the id, act date and
        /// act user on the caller's transaction. An empty set issues nothing.
        /// </summary>
        private void DeleteMatterAttendances(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_cmat_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_cmat_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_cmat_act_user", row.act_user));
                sp.Parameters.Add(new Parameter("p_cmat_id", row.id));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        

        #endregion

        #region Matter Services
        /// <summary>
        /// Fills every service for one matter on a plain connection with no transaction, and closes
        /// that connection in finally.
        /// </summary>
        public MatterServiceDataSet GetAllMatterServices(int matterNo)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                MatterServiceDataSet ds = new MatterServiceDataSet();

                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_ms_GetAllMatterServices");
                sp.Parameters.Add(new Parameter("p_ms_matter", matterNo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.MatterServices);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve new service no", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }

        }

        /// <summary>
		/// Gets a new Service with the next Service No for the Matter
		/// </summary>
		/// <param name="matterNo"></param>
		/// <param name="actUser"></param>
		/// <returns></returns>
		public MatterServiceDataSet GetMatterService(int matterNo, string actUser)
		{
			// Fetches the next service number on its own short-lived connection, which is closed
			// before the new row is built. Only ms_service_no and ms_act_user come from the lookup
			// and the arguments. The other fields get blanks, zeros or the current time, and the
			// row is added with RowState Added.
			IDbConnection conn = SqlManager.CreateConnection(true);

            MatterServiceDataSet ds = new MatterServiceDataSet();
            MatterServiceDataSet.MatterServicesRow row = ds.MatterServices.NewMatterServicesRow();

			int serviceNo;

			try
			{
				SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_ms_GetNextServiceNo");
				sp.Parameters.Add(new Parameter("p_cmac_matter", matterNo));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;

				// The scalar is unboxed straight to int. A null result throws
				// NullReferenceException and a DBNull or non-int result throws
				// InvalidCastException; both are SystemExceptions and are wrapped below.
				serviceNo = (int)SqlManager.ExecuteScalar(cmd);
				
			}
			catch (SystemException e)
			{
                throw new ServiceException("Unable to retrieve new service no", e);
			}
			finally
			{
				if (conn.State.Equals(ConnectionState.Open)) conn.Close();
			}

			row.ms_act_date		= System.DateTime.Now;
			row.ms_act_user		= actUser;
			row.ms_code			= "";
			row.ms_cst_dis		= 0;
			row.ms_cst_fee		= 0;
            row.ms_date = System.DateTime.Now;
			row.ms_details		= "";
			row.ms_est_dis		= 0;
			row.ms_est_fee		= 0;
			row.ms_grant_bal	= 0;
			row.ms_id			= 0;
			row.ms_lawyer		= "";
			row.ms_matter		= 0;
			row.ms_service_no	= serviceNo;
			// The two completion dates start as DBNull through the typed null setters.
			// UpdateMatterServices reads them through the row indexer, so the null reaches the
			// procedure without a typed-property error.
			row.Setms_completedNull();
			row.Setms_est_completedNull();
			ds.MatterServices.AddMatterServicesRow(row);

			return ds;
		}

        /// <summary>
        /// Looks up one service by matter and service number. The result may hold no rows, since
        /// the row count is not checked.
        /// </summary>
        public MatterServiceDataSet GetMatterService(int matterNo, int serviceNo)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                MatterServiceDataSet ds = new MatterServiceDataSet();

                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_ms_GetMatterService");
                sp.Parameters.Add(new Parameter("p_ms_matter", matterNo));
                sp.Parameters.Add(new Parameter("p_ms_service_no", serviceNo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.MatterServices);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve matter service", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }

        }

		/// <summary>
		/// Gets the Matter Service Components by Service No
		/// </summary>
		/// <param name="matter"></param>
		/// <param name="serviceNo"></param>
		/// <returns></returns>
		public MatterComponentDataSet GetMatterServiceComponents(int matter, int serviceNo)
		{
			// Fills all components of one service of one matter. The connection is closed only if
			// it was created and is still open.
			IDbConnection conn =  SqlManager.CreateConnection(true);

			try
			{
				MatterComponentDataSet ds = new MatterComponentDataSet();

                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_ms_GetMatterServiceComponents");
				sp.Parameters.Add(new Parameter("p_mcc_matter", matter));
				sp.Parameters.Add(new Parameter("p_mcc_service_no", serviceNo));


				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.MatterComponents);

				return ds;
			}
			catch (SystemException e)
			{
                throw new ServiceException("Unable to retrieve Components for Matter Service No: " + serviceNo.ToString(), e);
			}
			finally
			{
				if (conn != null) 
					if(conn.State.Equals(ConnectionState.Open)) conn.Close();
			}

		}

        /// <summary>
        /// Loads one component by its id. The dataset is returned even when no row matched, so
        /// callers must check the row count themselves.
        /// </summary>
        public MatterComponentDataSet GetMatterServiceComponent(int ID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterComponentDataSet ds = new MatterComponentDataSet();

            try
            {
                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_mcc_GetMatterServiceComponent");
                sp.Parameters.Add(new Parameter("p_mcc_id", ID));


                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.MatterComponents);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Matter Service Component.", e);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Saves a service and its three component tables in one ReadUncommitted transaction, in a
        /// fixed order: services, then time, then scale, then disbursement components. Any dataset
        /// passed as null is skipped. actUser is sent as the act user for every saved row, whatever
        /// the rows themselves hold.
        /// </summary>
        public void UpdateAllServices(MatterServiceDataSet dsService,
                                      MatterComponentDataSet dsTime,
                                      MatterComponentDataSet dsScale,
                                      MatterComponentDataSet dsDisb,
                                      string actUser)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                if (dsService != null)
                {
                    UpdateMatterServices(dsService.MatterServices, actUser, tran);
                }
                if (dsTime != null)
                {
                    UpdateMatterComponents(dsTime.MatterComponents, actUser, tran);
                }
                if (dsScale != null)
                {
                    UpdateMatterComponents(dsScale.MatterComponents, actUser, tran);
                }
                if (dsDisb != null)
                {
                    UpdateMatterComponents(dsDisb.MatterComponents, actUser, tran);
                }

                tran.Commit();
            }
            catch (SystemException e)
            {
                // tran is null when BeginTransaction itself failed, and this check avoids calling
                // Rollback in that case.
                try { if (tran != null) { tran.Rollback(); } }
                catch (SystemException) { }

                string msg = "Unable to update services";
                throw new ServiceException(msg, e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }

        }

        /// <summary>
        /// Single-table wrapper that runs the internal overload inside its own ReadUncommitted
        /// transaction.
        /// </summary>
        public void UpdateMatterServices(MatterServiceDataSet ds, string actUser)
        {
            MatterServiceDataSet.MatterServicesDataTable dt = ds.MatterServices;
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                UpdateMatterServices(dt, actUser, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try { if (tran != null) { tran.Rollback(); } }
                catch (SystemException) { }

                throw new ServiceException("Unable to update matter services", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }
        }

        /// <summary>
        /// A null table is a no-op. Added and Modified rows go to gsp_ma_ms_Update with "Add" or
        /// "Modify". Deleted rows are routed to the delete procedure. Unchanged rows, and any other
        /// state, are skipped by the default case.
        /// </summary>
        internal void UpdateMatterServices(MatterServiceDataSet.MatterServicesDataTable dt, string actUser, IDbTransaction trans)
        {
            if (dt == null) { return; }

			foreach (MatterServiceDataSet.MatterServicesRow row in dt)
			{
				string action = "";

				switch (row.RowState)
				{

					case DataRowState.Added:
						action = "Add";
						break;
					case DataRowState.Modified:
						action = "Modify";
						break;
					case DataRowState.Deleted:
						// RejectChanges returns the row to its original, Unchanged values, so that
						// ms_id, ms_act_date and ms_act_user can be read for the delete. The row
						// stays in the local table afterward.
						row.RejectChanges();
                        DeleteMatterService(SolriVex.PracticeManagement.ApplicationService.General.GeneralManager.GetDeleteDataSet(row.ms_id, row.ms_act_date, row.ms_act_user), trans);
						continue;
					default:
						continue;
				}

				SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_ms_Update");

				sp.Parameters.Add(new Parameter("p_action", action));
				// Unlike attendances, the service's act date is not reset on add; the row's own
				// value is sent.
				sp.Parameters.Add(new Parameter("p_ms_act_date", row.ms_act_date));
				// The actUser argument, not the row's ms_act_user, is recorded as the acting user.
				sp.Parameters.Add(new Parameter("p_ms_act_user", actUser));
				sp.Parameters.Add(new Parameter("p_ms_code", row.ms_code));
				// The nullable date columns are read through the indexer so that DBNull is passed
				// as is. The typed properties would throw on a null value.
				sp.Parameters.Add(new Parameter("p_ms_completed", row["ms_completed"]));
				sp.Parameters.Add(new Parameter("p_ms_cst_dis", row.ms_cst_dis));
				sp.Parameters.Add(new Parameter("p_ms_cst_fee", row.ms_cst_fee));
				sp.Parameters.Add(new Parameter("p_ms_date", row["ms_date"]));
				sp.Parameters.Add(new Parameter("p_ms_details", row.ms_details));
				sp.Parameters.Add(new Parameter("p_ms_est_completed", row["ms_est_completed"]));
				sp.Parameters.Add(new Parameter("p_ms_est_dis", row.ms_est_dis));
				sp.Parameters.Add(new Parameter("p_ms_est_fee", row.ms_est_fee));
				sp.Parameters.Add(new Parameter("p_ms_grant_bal", row.ms_grant_bal));
				sp.Parameters.Add(new Parameter("p_ms_id", row.ms_id));
				sp.Parameters.Add(new Parameter("p_ms_lawyer", row.ms_lawyer));
				sp.Parameters.Add(new Parameter("p_ms_matter", row.ms_matter));
				sp.Parameters.Add(new Parameter("p_ms_service_no", row.ms_service_no));

				IDbCommand cmd = sp.Command;
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

        /// <summary>
        /// Runs the transaction overload in its own transaction using the connection's default
        /// isolation level.
        /// </summary>
        public void DeleteMatterService(DeleteDataSet dds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                DeleteMatterService(dds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Unable to delete matter service", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }
        }
        /// <summary>
        /// Issues one gsp_ma_ms_Delete call per row on the caller's transaction, with id, act date
        /// and act user taken from the DeleteDataSet.
        /// </summary>
        internal void DeleteMatterService(DeleteDataSet dds, IDbTransaction trans)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_ms_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_ms_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_ms_act_user", row.act_user));
                sp.Parameters.Add(new Parameter("p_ms_id", row.id));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Same flow as UpdateMatterServices but for component rows. Added and Modified rows go to
        /// gsp_ma_mcc_Update, Deleted rows are restored and sent to DeleteMatterComponent, and
        /// other states are skipped. A null table does nothing.
        /// </summary>
        internal void UpdateMatterComponents(MatterComponentDataSet.MatterComponentsDataTable dt, string actUser, IDbTransaction trans)
        {
            if (dt == null) { return; }

            foreach (MatterComponentDataSet.MatterComponentsRow row in dt)
            {
                string action = "";

                switch (row.RowState)
                {

                    case DataRowState.Added:
                        action = "Add";
                        // mcc_par_type is derived from mcc_base only for new rows; modified rows
                        // send the value they already hold.
                        row.mcc_par_type = GetComponentParType(row.mcc_base);
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    case DataRowState.Deleted:
                        row.RejectChanges();
                        // The DeleteDataSet is built from the restored original id, act date and
                        // act user, so the delete targets the row as it was loaded.
                        DeleteMatterComponent(SolriVex.PracticeManagement.ApplicationService.General.GeneralManager.GetDeleteDataSet(row.mcc_id, row.mcc_act_date, row.mcc_act_user), trans);
                        continue;
                    default:
                        continue;
                }

                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_mcc_Update");

                sp.Parameters.Add(new Parameter("p_action", action));
                // The act date is read through the indexer, so a DBNull value is passed as is
                // rather than failing on the typed property.
                sp.Parameters.Add(new Parameter("p_mcc_act_date", row["mcc_act_date"]));
                // As with services, the caller's actUser replaces the row's own act user.
                sp.Parameters.Add(new Parameter("p_mcc_act_user", actUser));
                sp.Parameters.Add(new Parameter("p_mcc_base", row.mcc_base));
                sp.Parameters.Add(new Parameter("p_mcc_est_amount", row.mcc_est_amount));
                sp.Parameters.Add(new Parameter("p_mcc_est_units", row.mcc_est_units));
                sp.Parameters.Add(new Parameter("p_mcc_exp_type", row.mcc_exp_type));
                sp.Parameters.Add(new Parameter("p_mcc_gst", row.mcc_gst));
                sp.Parameters.Add(new Parameter("p_mcc_id", row.mcc_id));
                sp.Parameters.Add(new Parameter("p_mcc_matter", row.mcc_matter));
                sp.Parameters.Add(new Parameter("p_mcc_par_type", row.mcc_par_type));
                sp.Parameters.Add(new Parameter("p_mcc_rate", row.mcc_rate));
                sp.Parameters.Add(new Parameter("p_mcc_remarks", row.mcc_remarks));
                sp.Parameters.Add(new Parameter("p_mcc_service_no", row.mcc_service_no));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }
        /// <summary>
        /// Public entry point that wraps the transaction overload of DeleteMatterComponent in a
        /// transaction using the connection's default isolation level, rolling back and rethrowing
        /// as ServiceException on a SystemException.
        /// </summary>
        public void DeleteMatterComponent(DeleteDataSet dds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                DeleteMatterComponent(dds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Unable to delete matter component", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) conn.Close();
            }
        }

        #endregion
    }

}
