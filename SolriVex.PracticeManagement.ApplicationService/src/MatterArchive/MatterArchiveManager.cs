/*
 * Reads and writes matter archive records through stored procedures and returns the results as
 * typed data sets. Each search or get method except GetMatterArchive opens its own connection from
 * SqlManager, binds its arguments as stored procedure parameters, fills one table of a new data
 * set through a data adapter, and closes the connection in a finally block. Any SystemException is
 * rethrown wrapped in a ServiceException. The cmv searches fill ArchiveMatters and the mai
 * searches fill ArchiveIndex, so callers must read the table their method fills. Writes pair a
 * public method that owns a transaction with an internal overload that takes one, which lets the
 * update path send deleted rows down the delete path inside the same transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;		
using SolriVex.Common;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.MatterArchive
{	
	/// <summary>Conducts various data retrieval and manipulation activities on Practice Management backend store for the Matter Archive "visual" entity.</summary>
	public class MatterArchiveManager : MarshalByRefObject
	{
		/// <summary>Persistent public parameter-less no-operation constructor required for instantiation by .NET remoting subsystem.</summary> 
		public MatterArchiveManager() {}

		/// <summary>Retrieves a data set containing the matter archives for the passed in entity.</summary>
		/// <param name="entityNo">A string containing the entity (client) for which to retrieve matter archives.</param>
		/// <param name="maxRecords">An int containing the maximum number of records to retrieve.</param>
		/// <returns>A data set containing the matching matter archives.</returns>
		public MatterArchiveDataSet SearchByEntity(string entityNo, int maxRecords)
		{
			// The connection is created before the try block. A failure here is therefore thrown
			// as is, not wrapped in a ServiceException, and the finally block never runs for it.
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				// Parameter names must match those the stored procedure declares. maxRecords is
				// passed through unchanged, so the procedure decides how zero or a negative value
				// is treated.
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_cmv_SearchByEntity");
				stmt.Parameters.Add(new Parameter("p_cmv_client", entityNo));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// Only ArchiveMatters is filled, and every other table of the returned data set
				// stays empty. An entity with no archives gives an empty table, not null.
				adapter.Fill(ds.ArchiveMatters);
				// Returning inside try still lets the finally block close the connection before
				// the caller gets the data set.
				return ds;
			}
			catch (System.SystemException e)
			{
				// SqlException and the other DbException types derive from SystemException, so
				// database errors land here and keep the original as the inner exception.
				// Exceptions outside the SystemException hierarchy escape unwrapped.
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve matter archives", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// Follows the same steps as SearchByEntity but keys on the archive location string instead
		/// of the client.
		/// </summary>
		public MatterArchiveDataSet SearchByLocation(string location, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_cmv_SearchByLocation");
				stmt.Parameters.Add(new Parameter("p_cmv_location", location));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveMatters);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve matter archives", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// The matter number is bound as an integer parameter, not as text.
		/// </summary>
		public MatterArchiveDataSet SearchByMatterNo(int matterNo, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_cmv_SearchByMatterNo");
				stmt.Parameters.Add(new Parameter("p_cmv_matter", matterNo));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveMatters);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve matter archives", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// Matching the description text is left to the stored procedure; this method only forwards
		/// the string.
		/// </summary>
		public MatterArchiveDataSet SearchByMatterDescription(string matterDescription, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_cmv_SearchByMatterDescription");
				stmt.Parameters.Add(new Parameter("p_cmv_desc", matterDescription));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveMatters);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve matter archives", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// Searches by archive number and fills ArchiveMatters. SearchFromArchiveNo below takes the
		/// same kind of key but reads the index procedure into ArchiveIndex.
		/// </summary>
		public MatterArchiveDataSet SearchByArchiveNo(int archiveNo, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_cmv_SearchByArchiveNo");
				stmt.Parameters.Add(new Parameter("p_cmv_arch_no", archiveNo));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveMatters);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve matter archives", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		public MatterArchiveDataSet SearchFromArchiveNo(int archiveNo, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				// From here on, the searches call mai procedures and fill ArchiveIndex instead of
				// ArchiveMatters, so callers must read a different table of the returned data set.
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchbyIndex");
				stmt.Parameters.Add(new Parameter("p_from_arch_no", archiveNo));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}
		
		/// <summary>
		/// The parameter name must match this procedure's declaration, which differs from the one
		/// SearchByMatterNo binds for the same kind of value.
		/// </summary>
		public MatterArchiveDataSet SearchFromMatterNo(int matterNo, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchbyMatterNo");
				stmt.Parameters.Add(new Parameter("p_matter_no", matterNo));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		public MatterArchiveDataSet SearchIndexByMatterDescription(string matterDesc, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchbyMatterDescription");
				stmt.Parameters.Add(new Parameter("p_matter_description", matterDesc));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// This is the index counterpart of SearchByEntity: it takes a client string but fills
		/// ArchiveIndex.
		/// </summary>
		public MatterArchiveDataSet SearchIndexByClient(string client, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchbyClient");
				stmt.Parameters.Add(new Parameter("p_client", client));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		public MatterArchiveDataSet SearchIndexByLocation(string location, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchbyLocation");
				stmt.Parameters.Add(new Parameter("p_location", location));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// Either bound may be null. A null bound is sent as DBNull, so the procedure receives SQL
		/// NULL for that end of the range.
		/// </summary>
		public MatterArchiveDataSet SearchIndexByProposedDestroyDate(DateTime? from, DateTime? to, bool excludeDestroyedArchives, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchByProposedDestroyDate");
				// The cast to object gives the conditional expression a common type. DBNull and
				// DateTime have no conversion between them, so the line does not compile without
				// it.
				stmt.Parameters.Add(new Parameter("p_from", from == null ? DBNull.Value : (object)from.Value));
				stmt.Parameters.Add(new Parameter("p_to", to == null ? DBNull.Value : (object)to.Value));
				stmt.Parameters.Add(new Parameter("p_exclude_actual_destroyed", excludeDestroyedArchives));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>
		/// Handles null bounds the same way as the proposed-date search but has no flag to exclude
		/// destroyed archives.
		/// </summary>
		public MatterArchiveDataSet SearchIndexByActualDestroyDate(DateTime? from, DateTime? to, int maxRecords)
		{
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				MatterArchiveDataSet ds = new MatterArchiveDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_ma_mai_SearchByActualDestroyDate");
				stmt.Parameters.Add(new Parameter("p_from", from == null ? DBNull.Value : (object)from.Value));
				stmt.Parameters.Add(new Parameter("p_to", to == null ? DBNull.Value : (object)to.Value));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveIndex);
				return ds;
			}
			catch (System.SystemException e)
			{
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matters", e);
			}
			finally	{ if (cn != null) cn.Close(); }
		}

		/// <summary>Retrieves a data set to facilitate the adding of a "new" matter archive.</summary>
		/// <param name="actUser">A string containing the name of the user requesting the new data worked upon for later submission.</param>
		/// <returns>A data set typed on matter archive entities containing a single defaulted row.</returns>
		public MatterArchiveDataSet GetMatterArchive(string actUser)
		{
			// No database access happens here. The row exists only in the returned data set until
			// it is passed to UpdateArchiveMatters.
			MatterArchiveDataSet ds = new MatterArchiveDataSet();
			MatterArchiveDataSet.ArchiveMattersRow dr = ds.ArchiveMatters.NewArchiveMattersRow();
			// Takes local time from DateTime.Now. UpdateArchiveMatters later sends this value as
			// p_cmv_act_date.
			dr.cmv_act_date = DateTime.Now;
			dr.cmv_act_usr = actUser;
			// Every string and number column that UpdateArchiveMatters reads through a typed
			// getter gets a value here. The date columns are left unset and reach the update
			// through the null checks and indexer reads there.
			dr.cmv_arch_no = 0;
			dr.cmv_client = "";
			dr.cmv_desc = "";
			dr.cmv_image_ref = "";
			dr.cmv_location = "";
			dr.cmv_office = "";
			dr.cmv_matter = 0;
			dr.cmv_no_parts = 0;
			dr.cmv_missing = "";	
			// Adding the row leaves its RowState as Added, so UpdateArchiveMatters sends it with
			// action "Add".
			ds.ArchiveMatters.AddArchiveMattersRow(dr);
			return ds;
		}

		/// <summary>Retrieves a data set containing the matter archives for the passed in matter number.</summary>
		/// <param name="matter">An int containing the matter number for which to retrieve matter archives.</param>
		/// <returns>A data set containing the matter archives of the matter.</returns>
		public MatterArchiveDataSet GetArchiveMatters(int matter)
		{
			// The data set is created before the connection so it can be returned after the
			// finally block. An empty result gives an empty ArchiveMatters table.
			MatterArchiveDataSet ds = new MatterArchiveDataSet();
			
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				StoredProcStatement stmt = new StoredProcStatement ("usp_ma_cmv_GetMatterArchive");
				// Only the matter number is passed, with no record limit, so the adapter loads
				// every row the procedure returns for that matter.
				stmt.Parameters.Add (new Parameter ("p_cmv_matter", matter));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveMatters);
			}
			catch (System.SystemException e) {
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve purged matters", e);
			}
			finally
			{ if (cn != null) if (!cn.State.Equals(ConnectionState.Closed)) cn.Close(); }

			return ds;
		}

		/// <summary>Retrieves a data set containing the matter archives for the passed in entity.</summary>
		/// <param name="entityID">A string containing the entity (client) for which to retrieve matter archives.</param>
		/// <returns>A data set containing the matter archives of the entity.</returns>
		public MatterArchiveDataSet GetArchiveMatters(string entityID)
		{
			MatterArchiveDataSet ds = new MatterArchiveDataSet();
			
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				// This overload takes a string and calls the entity-based procedure. An int
				// argument resolves to the matter-number overload above, so the argument type
				// chooses the query.
				StoredProcStatement stmt = new StoredProcStatement ("usp_ma_cmv_GetMatterArchiveByEntity");
				stmt.Parameters.Add (new Parameter ("p_cmv_client", entityID));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveMatters);
			}
			catch (System.SystemException e) {
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve purged matters", e);
			}
			finally
			{ if (cn != null) if (!cn.State.Equals(ConnectionState.Closed)) cn.Close(); }

			return ds;
		}

		/// <summary>
		/// Fills ArchiveCosts for one matter, with MaxRecords forwarded to the procedure. The
		/// capitalised parameter names are only local names and have no effect on binding.
		/// </summary>
		public MatterArchiveDataSet GetArchivedCosts(int Matter, int MaxRecords)
		{
			MatterArchiveDataSet ds = new MatterArchiveDataSet();
			
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				StoredProcStatement stmt = new StoredProcStatement ("usp_ma_cmv_GetCosts");
				stmt.Parameters.Add (new Parameter ("p_matter", Matter));
				stmt.Parameters.Add (new Parameter ("p_max_records", MaxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveCosts);
			}
			catch (System.SystemException e) {
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matter costs", e);
			}
			finally
			{ if (cn != null) if (!cn.State.Equals(ConnectionState.Closed)) cn.Close(); }

			return ds;
		}

		/// <summary>
		/// Follows the same shape as GetArchivedCosts but fills ArchiveTrust from the trust
		/// procedure.
		/// </summary>
		public MatterArchiveDataSet GetArchivedTrust(int Matter, int MaxRecords)
		{
			MatterArchiveDataSet ds = new MatterArchiveDataSet();

			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				StoredProcStatement stmt = new StoredProcStatement ("usp_ma_cmv_GetTrust");
				stmt.Parameters.Add (new Parameter ("p_matter", Matter));
				stmt.Parameters.Add (new Parameter ("p_max_records", MaxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveTrust);
			}
			catch (System.SystemException e) {
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matter costs", e);
			}
			finally
			{ if (cn != null) if (!cn.State.Equals(ConnectionState.Closed)) cn.Close(); }

			return ds;
		}

		/// <summary>
		/// Calls an rm procedure rather than an ma one, yet still fills the ArchiveFolios table of
		/// this data set.
		/// </summary>
		public MatterArchiveDataSet GetArchivedFolios(int Matter, int MaxRecords)
		{
			MatterArchiveDataSet ds = new MatterArchiveDataSet();

			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				StoredProcStatement stmt = new StoredProcStatement ("usp_rm_mfo_GetArchivedByMatter");
				stmt.Parameters.Add (new Parameter ("p_matter", Matter));
				stmt.Parameters.Add (new Parameter ("p_max_records", MaxRecords));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.ArchiveFolios);
			}
			catch (System.SystemException e) {
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived matter folios", e);
			}
			finally
			{ if (cn != null) if (!cn.State.Equals(ConnectionState.Closed)) cn.Close(); }

			return ds;
		}

		/// <summary>
		/// Returns an untyped DataSet. The adapter creates one table per result set, named Table,
		/// Table1 and so on by default, with columns taken from whatever the procedure returns.
		/// </summary>
		public DataSet GetArchivedBillHistory(int matter)
		{
			DataSet ds = new DataSet();
			
			IDbConnection cn = SqlManager.CreateConnection(true);
			try
			{
				StoredProcStatement stmt = new StoredProcStatement ("usp_ma_mb_GetArchivedBillHistory");
				stmt.Parameters.Add (new Parameter ("p_mb_matter", matter));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = cn;
				System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds);
			}
			catch (System.SystemException e) {
				throw new ApplicationService.Exception.ServiceException("Unable to retrieve archived bill history", e);
			}
			finally
			{ if (cn != null) if (!cn.State.Equals(ConnectionState.Closed)) cn.Close(); }
			return ds;
		}


		/// <summary>Updates the matter archive with changes passed in the update data set as expected (i.e. database reflects changes).</summary>
		/// <param name="ds">A matter archive data set containing changes to persist to the backend data store.</param>
		/// <param name="actUser">A string containing the name of the user that is performing this update.</param>
		/// <exception cref="SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException">Thrown if an error occurs during matter archive updating.  Actual error is contained in inner exception.</exception>
		public void UpdateArchiveMatters(MatterArchiveDataSet ds, string actUser)
		{
			// The connection is created outside the try, so a connection failure is thrown
			// directly rather than as a ServiceException.
			IDbConnection cn = SqlManager.CreateConnection(true);
			IDbTransaction trans = null;
			try
			{
				// ReadUncommitted lets reads inside this transaction see rows that other sessions
				// have not yet committed. It does not change how this transaction's own writes are
				// committed or rolled back.
				trans = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
				// Inserts, updates and deletes for the whole data set run in this one transaction,
				// so a failure on any row rolls back the rows already sent.
				UpdateArchiveMatters(ds, actUser, trans);
				trans.Commit();
			}
			catch (System.SystemException e)
			{
				// trans stays null if BeginTransaction itself threw, which is why it is checked
				// before rolling back.
				if (trans != null) trans.Rollback();
				throw new ApplicationService.Exception.ServiceException("Unable to update matter archives", e);
			}
			finally	{ cn.Close(); }
		}

		/// <summary>
		/// Expects a live transaction with its Connection set, because each command takes its
		/// connection from it. The caller owns commit and rollback.
		/// </summary>
		internal void UpdateArchiveMatters(MatterArchiveDataSet ds, string actUser, IDbTransaction trans)
		{
			foreach (MatterArchiveDataSet.ArchiveMattersRow dr in ds.ArchiveMatters)
			{
				// Starts empty. Rows in a state the switch does not handle, such as Unchanged,
				// keep the empty string and still reach gsp_ma_cmv_Update with it.
				string action = "";
				switch (dr.RowState)
				{
					case DataRowState.Added:	action = "Add"; break;
					case DataRowState.Modified:	action = "Modify"; break;
					// The current values of a deleted row cannot be read, so RejectChanges first
					// restores the row to Unchanged with its original values. For example, a
					// deleted row for matter 1234 becomes a delete set for 1234, sent through
					// DeleteMatterArchive on the same transaction. The continue then skips the
					// update call, and the row stays Unchanged in the passed data set.
					case DataRowState.Deleted:	dr.RejectChanges();  DeleteMatterArchive(GeneralManager.GetDeleteDataSet(dr.cmv_matter, dr.cmv_act_date, actUser), trans); continue;
				}
				StoredProcStatement stmt = new StoredProcStatement ("gsp_ma_cmv_Update");
				stmt.Parameters.Add (new Parameter ("p_action", action));
				stmt.Parameters.Add (new Parameter ("p_cmv_act_date", dr.cmv_act_date));
				// Records the user passed to this method, not the cmv_act_usr value stored in the
				// row.
				stmt.Parameters.Add (new Parameter ("p_cmv_act_usr", actUser));
				stmt.Parameters.Add (new Parameter ("p_cmv_arch_no", dr.cmv_arch_no));
				stmt.Parameters.Add (new Parameter ("p_cmv_client", dr.cmv_client));
				// These date columns are read through the untyped indexer, so a DBNull value
				// passes through as is instead of making a typed getter throw.
				stmt.Parameters.Add (new Parameter ("p_cmv_date_arc", dr["cmv_date_arc"]));
				stmt.Parameters.Add (new Parameter ("p_cmv_date_op", dr["cmv_date_op"]));
				stmt.Parameters.Add (new Parameter ("p_cmv_date_cl", dr["cmv_date_cl"]));
				stmt.Parameters.Add (new Parameter ("p_cmv_desc", dr.cmv_desc));
				// The typed getter for cmv_destroy_date throws when the column is null, so the
				// null check must come first and send DBNull instead.
				if (dr.Iscmv_destroy_dateNull()) stmt.Parameters.Add (new Parameter ("p_cmv_destroy_date", DBNull.Value)); 
				else stmt.Parameters.Add (new Parameter ("p_cmv_destroy_date", dr.cmv_destroy_date));
                // Applies the same null handling as a conditional expression. The object cast
                // gives both branches a common type.
                stmt.Parameters.Add(new Parameter("p_cmv_destroy_date_actual", dr.Iscmv_destroy_date_actualNull()? DBNull.Value: (object)dr.cmv_destroy_date_actual));
				stmt.Parameters.Add (new Parameter ("p_cmv_image_ref", dr.cmv_image_ref));
				stmt.Parameters.Add (new Parameter ("p_cmv_location", dr.cmv_location));
				stmt.Parameters.Add (new Parameter ("p_cmv_matter", dr.cmv_matter));
				stmt.Parameters.Add (new Parameter ("p_cmv_missing", dr.cmv_missing));
				stmt.Parameters.Add (new Parameter ("p_cmv_no_parts", dr.cmv_no_parts));
				if (dr.Iscmv_review_dateNull()) stmt.Parameters.Add (new Parameter ("p_cmv_review_date", DBNull.Value)); 
				else stmt.Parameters.Add (new Parameter ("p_cmv_review_date", dr.cmv_review_date));
				stmt.Parameters.Add (new Parameter ("p_cmv_office", dr.cmv_office));
				IDbCommand cmd = stmt.Command;
				// Both Transaction and Connection must be set for the command to run inside the
				// transaction.
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>Deletes the matter archive and associated with passed in matter number.</summary>
		/// <param name="dds">A delete data set containing a single matter archive to delete.</param>
		/// <exception cref="SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException">Thrown if an error occurs during matter archive deleting.  Actual error is contained in inner exception.</exception>
		public void DeleteMatterArchive(DeleteDataSet dds)
		{
			// Uses the default isolation level of BeginTransaction, unlike the ReadUncommitted
			// level the update path requests.
			IDbConnection cn = SqlManager.CreateConnection(true);
			IDbTransaction trans = null;
			try
			{
				trans = cn.BeginTransaction();
				DeleteMatterArchive(dds, trans);
				trans.Commit();
			}
			catch (System.SystemException e)
			{
				try { trans.Rollback(); }	// may not be initialized if the begin transaction failed
				catch {}
				throw new ApplicationService.Exception.ServiceException("Unable to delete matter archive", e);
			}
			finally
			{ if (cn.State.Equals(ConnectionState.Open)) cn.Close(); }
		}

		/// <summary>
		/// Sends one gsp_ma_cmv_Delete call per row of the Delete table, using the row's id as the
		/// matter number. An empty table sends nothing.
		/// </summary>
		internal void DeleteMatterArchive(DeleteDataSet dds, IDbTransaction trans)
		{
			foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
			{
				StoredProcStatement stmt = new StoredProcStatement ("gsp_ma_cmv_Delete");
				// The action is fixed to "Delete". The act date and user come from the delete set,
				// not from the current time or the caller.
				stmt.Parameters.Add (new Parameter ("p_action", "Delete"));
				stmt.Parameters.Add (new Parameter ("p_cmv_act_date", dr.act_date));
				stmt.Parameters.Add (new Parameter ("p_cmv_act_usr", dr.act_user));
				stmt.Parameters.Add (new Parameter ("p_cmv_matter", dr.id));
				IDbCommand cmd = stmt.Command;
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
	}
}
