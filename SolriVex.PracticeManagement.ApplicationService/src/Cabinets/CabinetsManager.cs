/*
 * Reads and writes cabinets and their items through stored procedures and a few inline SQL
 * queries. Batch saves and deletes run each row's procedure inside one transaction per call,
 * committing only after every row succeeds. Any SystemException during a batch triggers a rollback
 * and is rethrown as a ServiceException. Reads fill typed tables from the CabinetsDataSet or
 * return scalars. When new cabinets and their items are saved, UpdateCabinets has to run before
 * UpdateCabinetItems so the items can carry the cabinet ids it returns.
 */
using System;
using System.Collections.Generic;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Dapper;
using SolriVex.PracticeManagement.DataSets;
using static SolriVex.PracticeManagement.DataSets.CabinetsDataSet;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Cabinets
{
	/// <summary>
	/// Holds no fields, so every method opens and closes its own connection and calls share no
	/// state; deriving from MarshalByRefObject lets callers in another application domain use it
	/// through a proxy.
	/// </summary>
	public class CabinetsManager:MarshalByRefObject
	{
		/// <summary>
		/// Returns one id per Added or Modified row, in table order, so the list lines up with the
		/// saved rows only. For example, rows [Unchanged, Added, Modified] give a list of two ids.
		/// </summary>
		public List<Int32> UpdateCabinets(CabinetsDataSet.CabinetsDataTable cabDT, string userID)
		{
			List<Int32> cabIDList = new List<Int32>(); //cabID may be a new value for inserted rows (needed for subsequent updates to Cabinet_items)

			IDbConnection conn = null;
			IDbTransaction txn = null;

			try
			{
				conn = SqlManager.CreateConnection();
				// The transaction is begun straight on the connection that was just created, and
				// every command below joins it, so a failure on any row undoes the rows already
				// written.
				txn = conn.BeginTransaction();
						
				foreach(CabinetsDataSet.CabinetsRow cabRow in cabDT)
				{
					string action = "";
					
					// Rows that are Unchanged, Deleted or Detached hit the default case, where
					// continue moves on to the next row without calling the procedure.
					switch(cabRow.RowState)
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

					StoredProcStatement cabUpdate = new StoredProcStatement("gsp_cab_cab_Update");
					
					cabUpdate.Parameters.Add(new Parameter("p_action", action));
					
					cabUpdate.Parameters.Add(new Parameter("p_cab_act_date", cabRow.cab_act_date));
					cabUpdate.Parameters.Add(new Parameter("p_cab_act_user", userID));
					cabUpdate.Parameters.Add(new Parameter("p_cab_file_ind", cabRow.cab_file_ind));
					cabUpdate.Parameters.Add(new Parameter("p_cab_file_no", cabRow.cab_file_no));
					cabUpdate.Parameters.Add(new Parameter("p_cab_finalised", cabRow.cab_finalised));
					// This is the only InputOutput parameter, so the procedure can write back the
					// id it assigns to an inserted row, which is read below.
					cabUpdate.Parameters.Add(new Parameter("p_cab_id", cabRow.cab_id, ParameterDirection.InputOutput));
                    cabUpdate.Parameters.Add(new Parameter("p_cab_name", cabRow.cab_name));
					cabUpdate.Parameters.Add(new Parameter("p_cab_notes", cabRow.cab_notes));
					cabUpdate.Parameters.Add(new Parameter("p_cab_sec_level", cabRow.cab_sec_level));

					IDbCommand cabUpdateCmd = cabUpdate.Command;
					cabUpdateCmd.Connection = txn.Connection;
					cabUpdateCmd.Transaction = txn;
					SqlManager.ExecuteNonQuery(cabUpdateCmd);
					
					// The output value is read under the "@"-prefixed name the parameter ends up
					// with in the command's collection, and the cast assumes the procedure always
					// leaves an integer there.
					cabIDList.Add((Int32)(cabUpdateCmd.Parameters["@p_cab_id"] as IDataParameter).Value);
				}

				txn.Commit();
			}
			catch (SystemException se)
			{
				// A failed rollback is swallowed so that the ServiceException still wraps the
				// original error; exceptions that do not derive from SystemException are not
				// caught and pass through unchanged.
				try
				{
					txn.Rollback();
				}
				catch
				{}

				throw new ServiceException("Unable to update cabinet(s)", se);
			}
			finally
			{
				// The connection is closed only if it is still open, and only when it was created
				// before the failure.
				if(conn != null)
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}		
			
			return cabIDList;
		}
		
		/// <summary>
		/// Uses the same Added/Modified filtering and single-transaction pattern as UpdateCabinets,
		/// but no ids are read back: p_cabi_id is input only.
		/// </summary>
		public void UpdateCabinetItems(CabinetsDataSet.Cabinet_ItemsDataTable cabItemDT, string userID)
		{
			IDbConnection conn = null;
			IDbTransaction txn = null;

			try
			{
				conn = SqlManager.CreateConnection();
				txn = conn.BeginTransaction();
						
				foreach(CabinetsDataSet.Cabinet_ItemsRow cabItemRow in cabItemDT)
				{
					string action = "";
					
					switch(cabItemRow.RowState)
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

					StoredProcStatement cabUpdate = new StoredProcStatement("gsp_cab_cabi_Update");
					
					cabUpdate.Parameters.Add(new Parameter("p_action", action));

                    cabUpdate.Parameters.Add(new Parameter("p_cabi_act_date", cabItemRow.cabi_act_date));
                    cabUpdate.Parameters.Add(new Parameter("p_cabi_act_user", userID));
                    cabUpdate.Parameters.Add(new Parameter("p_cabi_cab_id", cabItemRow.cabi_cab_id));
					cabUpdate.Parameters.Add(new Parameter("p_cabi_file_ind", cabItemRow.cabi_file_ind));
					cabUpdate.Parameters.Add(new Parameter("p_cabi_file_no", cabItemRow.cabi_file_no));
                    cabUpdate.Parameters.Add(new Parameter("p_cabi_id", cabItemRow.cabi_id));
					cabUpdate.Parameters.Add(new Parameter("p_cabi_sort_order", cabItemRow.cabi_sort_order));					
					// Saves always send an empty section; sections and sort positions are set one
					// item at a time through SetCabinetItemSortOrder.
					cabUpdate.Parameters.Add(new Parameter("p_cabi_section", string.Empty));					


					IDbCommand cabItemUpdateCmd = cabUpdate.Command;
					cabItemUpdateCmd.Connection = txn.Connection;
					cabItemUpdateCmd.Transaction = txn;
					SqlManager.ExecuteNonQuery(cabItemUpdateCmd);
					
				}

				txn.Commit();
			}
			catch (SystemException se)
			{
				try
				{
					txn.Rollback();
				}
				catch
				{}

				throw new ServiceException("Unable to update cabinet item(s)", se);
			}
			finally
			{
				if(conn != null)
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}		
			
		}
		
		/// <summary>
		/// The optional flag becomes "Y" or "N" for the procedure, and the user id and security
		/// levels are passed on, so the procedure can decide which rows the caller may see.
		/// </summary>
		public CabinetsDataTable GetCabinet(int cabinetID, string userId, string secLevels, bool includeFinalised = true)
		{
            return SqlHelper.FillDataTable<CabinetsDataTable>("usp_cab_cab_GetByID",
                new Dictionary<string, object>
                {
                    {"p_cab_id", cabinetID},
                    {"p_userid", userId},
                    {"p_sec_levels", secLevels},
                    {"p_include_finalised", includeFinalised ? "Y" : "N"}
                }, "Unable to retrieve cabinet");
		}

		public CabinetsDataTable SearchCabinetsByCreator(string createdBy, int maxRecords, string userId, string secLevels, bool includeFinalised = true)
		{
            return SqlHelper.FillDataTable<CabinetsDataTable>("usp_cab_cab_GetByCreator",
                new Dictionary<string, object>
                {
                    {"p_cab_ins_user", createdBy},
                    {"p_max_records", maxRecords},
                    {"p_userid", userId},
                    {"p_sec_levels", secLevels},
                    {"p_include_finalised", includeFinalised ? "Y" : "N"}
                }, "Unable to retrieve cabinet(s)");
		}
		
		public CabinetsDataTable SearchCabinetsByName(string name, int maxRecords, string userId, string secLevels, bool includeFinalised = true)
		{
            return SqlHelper.FillDataTable<CabinetsDataTable>("usp_cab_cab_GetByName",
                new Dictionary<string, object>
                {
                    {"p_cab_name", name},
                    {"p_max_records", maxRecords},
                    {"p_userid", userId},
                    {"p_sec_levels", secLevels},
                    {"p_include_finalised", includeFinalised ? "Y" : "N"}
                }, "Unable to retrieve cabinet(s)");
		}
		
		/// <summary>
		/// Matter searches use the cabinet file reference with indicator "M" and send the matter
		/// number as a string, so the match is against the stored file number text.
		/// </summary>
		public CabinetsDataTable SearchCabinetsByMatter(int matterNumber, int maxRecords, string userId, string secLevels, bool includeFinalised = true)
		{
            return SqlHelper.FillDataTable<CabinetsDataTable>("usp_cab_cab_GetByFileReference",
                new Dictionary<string, object>
                {
                    {"p_cab_file_ind", "M"},
                    {"p_cab_file_no", matterNumber.ToString()},
                    {"p_max_records", maxRecords},
                    {"p_userid", userId},
                    {"p_sec_levels", secLevels},
                    {"p_include_finalised", includeFinalised ? "Y" : "N"}
                }, "Unable to retrieve cabinet(s)");
		}

		/// <summary>
		/// Searches by folio number, passing includeFinalised through as the bool value itself.
		/// </summary>
		public CabinetsDataTable SearchCabinetsByFolio(int folioNo, string userId, string secLevels, bool includeFinalised)
		{
			return SqlHelper.FillDataTable<CabinetsDataTable>("usp_cab_cab_GetByFolio",
				new Dictionary<string, object>
				{
					{"p_folio_no", folioNo},
					{"p_userid", userId},
					{"p_sec_levels", secLevels},
					{"p_include_finalised", includeFinalised}
				}, "Unable to retrieve cabinet(s)");
		}

		/// <summary>
		/// Fills a fresh typed table on a connection without a transaction; the data adapter opens
		/// the connection for the fill, and the finally block closes it whether or not the fill
		/// succeeds.
		/// </summary>
		public Cabinet_ItemsDataTable GetCabinetItem(int cabinetItemID, string userId, string secLevels)
		{
			IDbConnection conn = SqlManager.CreateConnection();
			Cabinet_ItemsDataTable dt = new Cabinet_ItemsDataTable(); 
			StoredProcStatement sp = new StoredProcStatement("usp_cab_cabi_GetByID");
				
			sp.Parameters.Add(new Parameter("p_cabi_id", cabinetItemID));
			sp.Parameters.Add(new Parameter("p_userid", userId));
			sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
				
			try
			{				
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(dt);

				return dt;
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to retrieve cabinet items", se);
			}
			finally
			{	
				if(conn != null) 
					conn.Close();
			}
		}

		/// <summary>
		/// Works the same way as GetCabinetItem but filters by the owning cabinet, so the table may
		/// hold any number of items, including none.
		/// </summary>
		public Cabinet_ItemsDataTable SearchCabinetItemsByCabinet(int cabinetID, string userId, string secLevels)
		{
			IDbConnection conn = SqlManager.CreateConnection();
			Cabinet_ItemsDataTable dt = new Cabinet_ItemsDataTable(); 
			StoredProcStatement sp = new StoredProcStatement("usp_cab_cabi_GetByCabinet");
				
			sp.Parameters.Add(new Parameter("p_cab_id", cabinetID));
			sp.Parameters.Add(new Parameter("p_userid", userId));
			sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
				
			try
			{				
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(dt);

				return dt;
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to retrieve cabinet items", se);
			}
			finally
			{	
				if(conn != null) 
					conn.Close();
			}
		}
		
		/// <summary>
		/// Runs outside any transaction, so each call commits by itself; reordering many items
		/// takes one call, and one round trip, per item.
		/// </summary>
		public void SetCabinetItemSortOrder(int cabi_id, int cabi_sort_order, string cabi_section, string userId)
		{
			IDbConnection conn = SqlManager.CreateConnection();
			StoredProcStatement sp = new StoredProcStatement("usp_cab_cabi_SetSortOrder");
				
			sp.Parameters.Add(new Parameter("p_cabi_id", cabi_id));
			sp.Parameters.Add(new Parameter("p_cabi_sort_order", cabi_sort_order));
			sp.Parameters.Add(new Parameter("p_cabi_section", cabi_section));
			sp.Parameters.Add(new Parameter("p_userid", userId));
				
			try
			{				
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteNonQuery(cmd);

				return;
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to set cabinet item sort order", se);
			}
			finally
			{	
				if(conn != null) 
					conn.Close();
			}
		}

		/// <summary>
		/// Returns only the first column of the first row of the first result set, as text, or an
		/// empty string when that set has no rows. Extra rows and columns are ignored.
		/// </summary>
		public string GetCabinetContents(int cabinetID)
		{
			IDbConnection conn = SqlManager.CreateConnection();
			DataSet ds = new DataSet(); 
			StoredProcStatement sp = new StoredProcStatement("usp_cab_cab_GetFolios");
				
			sp.Parameters.Add(new Parameter("p_cab_id", cabinetID));
						
			try
			{				
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds);

				string contents = "";
				// If the procedure returns no result set at all, Tables[0] throws, and that error
				// is wrapped like any other failure.
				if (ds.Tables[0].Rows.Count > 0)
				{
					contents = ds.Tables[0].Rows[0][0].ToString();
				}
				return contents;
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to retrieve cabinet items", se);
			}
			finally
			{	
				if(conn != null) 
					conn.Close();
			}
		}

		/// <summary>
		/// Matches only folio items (file indicator "F") whose cabi_file_no is this number.
		/// The LEFT JOIN adds no columns and filters out no rows.
		/// </summary>
		public IEnumerable<int> GetCabinetsContainingFolio(int folioNo)
		{
			// Dapper buffers Query results by default, so the ids are fully read before the using
			// block disposes the connection.
			using (var connection = SqlManager.CreateConnection())
			{
				// With no DISTINCT, a cabinet id appears once for each matching item, so a folio
				// filed twice in one cabinet yields that id twice, next to each other because of
				// the ORDER BY.
				return connection.Query<int>(@"SELECT cabi_cab_id
                                            FROM cabinet_items
                                            LEFT JOIN Matter_folios ON cabi_file_ind = 'F' AND folio_no = cabi_file_no
                                            WHERE cabi_file_ind = 'F' AND cabi_file_no = @folioNo
                                            ORDER BY cabi_cab_id", new {folioNo}, commandTimeout: SqlManager.CommandTimeoutStandard);
			}
		}

		/// <summary>
		/// An empty cabinet yields 0 rather than NULL through ISNULL, so QuerySingle&lt;int&gt;
		/// always gets exactly one integer row to map.
		/// </summary>
		public int GetMaxSortOrderOfCabinetItem(int cabinetId)
		{
			using (var connection = SqlManager.CreateConnection())
			{
				return connection.QuerySingle<int>(@"SELECT ISNULL(MAX(cabi_sort_order),0) as cabi_sort_order
                                            FROM cabinet_items
                                            WHERE cabi_cab_id = @cabinetId", new {cabinetId}, commandTimeout: SqlManager.CommandTimeoutStandard);
			}
		}

		/// <summary>
		/// Deletes every row in the Delete table, with no row-state filter, inside one transaction;
		/// the acting user and date come from each row rather than from a method parameter.
		/// </summary>
		public void DeleteCabinets(DeleteDataSet delDS)
		{
			IDbConnection conn = null;
			IDbTransaction txn = null;

			try
			{
				conn = SqlManager.CreateConnection();
				txn = conn.BeginTransaction();
						
				// An empty Delete table runs no procedures and just commits an empty transaction.
				foreach(DeleteDataSet.DeleteRow delRow in delDS.Delete)
				{
					StoredProcStatement cabDelete = new StoredProcStatement("gsp_cab_cab_Delete");
					
					cabDelete.Parameters.Add(new Parameter("p_action", "delete"));
					
					cabDelete.Parameters.Add(new Parameter("p_cab_act_date", delRow.act_date));
					cabDelete.Parameters.Add(new Parameter("p_cab_act_user", delRow.act_user));
					cabDelete.Parameters.Add(new Parameter("p_cab_id", delRow.id));

					IDbCommand cabDeleteCmd = cabDelete.Command;
					cabDeleteCmd.Connection = txn.Connection;
					cabDeleteCmd.Transaction = txn;
					SqlManager.ExecuteNonQuery(cabDeleteCmd);
				}

				txn.Commit();
			}
			catch (SystemException se)
			{
				try
				{
					txn.Rollback();
				}
				catch
				{}

				throw new ServiceException("Unable to delete cabinet(s)", se);
			}
			finally
			{
				if(conn != null)
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}					
		}
		
		/// <summary>
		/// Mirrors DeleteCabinets for items, sending an empty section just as UpdateCabinetItems
		/// does.
		/// </summary>
		public void DeleteCabinetItems(DeleteDataSet delDS)
		{
			IDbConnection conn = null;
			IDbTransaction txn = null;

			try
			{
				conn = SqlManager.CreateConnection();
				txn = conn.BeginTransaction();
						
				foreach(DeleteDataSet.DeleteRow delRow in delDS.Delete)
				{
					StoredProcStatement cabDelete = new StoredProcStatement("gsp_cab_cabi_Delete");
					
					cabDelete.Parameters.Add(new Parameter("p_action", "delete"));
					
                    cabDelete.Parameters.Add(new Parameter("p_cabi_act_date", delRow.act_date));
                    cabDelete.Parameters.Add(new Parameter("p_cabi_act_user", delRow.act_user));
                    cabDelete.Parameters.Add(new Parameter("p_cabi_id", delRow.id));
					cabDelete.Parameters.Add(new Parameter("p_cabi_section", string.Empty));
					
					IDbCommand cabDeleteCmd = cabDelete.Command;
					cabDeleteCmd.Connection = txn.Connection;
					cabDeleteCmd.Transaction = txn;
					SqlManager.ExecuteNonQuery(cabDeleteCmd);
				}

				txn.Commit();
			}
			catch (SystemException se)
			{
				try
				{
					txn.Rollback();
				}
				catch
				{}

				throw new ServiceException("Unable to delete cabinet item(s)", se);
			}
			finally
			{
				if(conn != null)
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}	
		}
		
	    /// <summary>
	    /// Copies a cabinet and its items in a single procedure call, which is given the new file
	    /// reference, name, notes and a "Y"/"N" finalised flag. The procedure's scalar result comes
	    /// back as a nullable int.
	    /// </summary>
	    public int? CopyCabinetAndItems(int cabinetId, string fileInd, string fileNo, bool isFinalised, string name, string notes, string userId)
        {
            return SqlHelper.ExecuteScalar<Int32?>("usp_cab_cab_CopyCabinet",
                new Dictionary<string, object>
                {
                    {"p_cab_id", cabinetId},
                    {"p_cab_file_ind", fileInd},
                    {"p_cab_file_no", fileNo},
                    {"p_cab_finalised", isFinalised ? "Y" : "N"},
                    {"p_cab_name", name},
                    {"p_cab_notes", notes},
                    {"p_act_user", userId},
                }, "Unable to copy cabinet");
        }       
	}
}
