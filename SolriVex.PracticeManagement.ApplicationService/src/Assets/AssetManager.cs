/*
 * Runs the asset module's stored procedures to search, read, save and delete assets along with
 * their purchase, sale, depreciation and control rows. It also looks up type, company, location
 * and entity descriptions through ParametersManager and EntityManager. Methods that reach the
 * database open their own connection with SqlManager.CreateConnection(true) and bind a
 * StoredProcStatement's Command to it. They then either fill tables of a fresh AssetsDataSet or
 * execute the command, and close the connection in finally if it is still open. The class keeps no
 * fields, so calls share no state. Save and delete methods commit only after their last procedure,
 * roll back on failure and rethrow as ServiceException wrapping the original exception.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;


namespace SolriVex.PracticeManagement.ApplicationService.Assets
{
	/// <summary>Manages Assets</summary>

	public class AssetManager : MarshalByRefObject
	{


		/// <summary>
		/// Shared body of the SearchBy methods. The caller builds the procedure and its parameters;
		/// this method attaches a new connection, fills only the Assets table and returns it. A
		/// procedure that matches nothing yields an empty table, not null. Any SystemException from
		/// connecting or filling is rethrown as ServiceException "Asset Search Error", with the
		/// original as inner exception.
		/// </summary>
		private AssetsDataSet Search(StoredProcStatement sp) 
		{
			AssetsDataSet ds = new AssetsDataSet(); 

			// Declared outside the try so the finally block can see it; it stays null if
			// CreateConnection throws, which the null check below allows for.
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				// DbDataAdapter.Fill opens a closed connection itself and closes it again
				// afterwards, but leaves an already open connection open. Closing in finally
				// therefore matters whenever the connection is handed back open.
				da.Fill(ds.Assets);		
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Asset Search Error", ex);
			}
			finally
			{
				// Both checks are needed: cn is null when connection creation failed, and Close is
				// only called while the state is Open.
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Appends a trailing % only when the input has none, so "A12" becomes "A12%" while "A%2"
		/// is sent as it is. The pattern and MaxRecords go to usp_as_SearchByAssetNo. A null
		/// AssetNo throws NullReferenceException here, outside any try, so it is not wrapped in
		/// ServiceException.
		/// </summary>
		public AssetsDataSet SearchByAssetNo(string AssetNo,int MaxRecords) 
		{
			string lvAssetNo = AssetNo;
			if(lvAssetNo.IndexOf("%") < 0) 
				lvAssetNo = lvAssetNo + "%";

			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchByAssetNo");
			sp.Parameters.Add(new Parameter("p_as_asset_no", lvAssetNo));	
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}

		/// <summary>
		/// Uses the same wildcard rule as SearchByAssetNo: "PC" becomes "PC%", an input already
		/// containing % is left untouched, and null throws before any database work.
		/// </summary>
		public AssetsDataSet SearchByAssetType(string AssetType,int MaxRecords) 
		{
			string lvAssetType = AssetType;
			if(lvAssetType.IndexOf("%") < 0) 
				lvAssetType = lvAssetType + "%";

			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchByAssetType");
			sp.Parameters.Add(new Parameter("p_as_type", lvAssetType));
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}

		public AssetsDataSet SearchByShortDesc(string ShortDesc,int MaxRecords) 
		{
			// Wraps the text in % on both sides without checking for existing wildcards, so "pump"
			// becomes "%pump%" and "p%" becomes "%p%%". A null argument concatenates as empty and
			// becomes "%%".
			ShortDesc = "%" + ShortDesc + "%";
			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchByShortDesc");
			sp.Parameters.Add(new Parameter("p_as_sdesc", ShortDesc));
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}


		public AssetsDataSet SearchByBarCode(string BarCode,int MaxRecords) 
		{
			// Always appends %, even when one is already present, so "BC1" becomes "BC1%"; a null
			// argument becomes "%".
			BarCode = BarCode + "%";
			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchByBarcode");
			sp.Parameters.Add(new Parameter("p_as_bc_no", BarCode));	
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}

		public AssetsDataSet SearchBySerialNo(string SerialNo,int MaxRecords) 
		{
			// Same unconditional trailing % as SearchByBarCode: "SN9" becomes "SN9%".
			SerialNo = SerialNo + "%";
			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchBySerialNo");
			sp.Parameters.Add(new Parameter("p_as_serial_no", SerialNo));	
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}

		public AssetsDataSet SearchByDesc(string Description,int MaxRecords) 
		{
			// Same two-sided wrapping as SearchByShortDesc, here sent as the full description
			// parameter p_as_desc.
			Description = "%" + Description + "%";
			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchByDesc");
			sp.Parameters.Add(new Parameter("p_as_desc", Description));
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}

		public AssetsDataSet SearchByLocation(string Location,int MaxRecords) 
		{
			// Unlike the other searches, Location is passed unchanged, with no % added.
			StoredProcStatement sp = new StoredProcStatement("usp_as_SearchByLocation");
			sp.Parameters.Add(new Parameter("p_as_Location", Location));
			sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
			return this.Search(sp);
		}

		/// <summary>Generate next assest number</summary>
		/// <param name="company">Company</param>
		/// <returns>Asset Number</returns>

		public string GetNextAssetNo(string company)
		{

			string AssetNo = null;
			IDbConnection cn = null;
			
			try
			{
				cn = SqlManager.CreateConnection(true);

				// Uses one connection and one procedure call: the company goes in, and the result
				// comes back through an output parameter rather than a result set.
				StoredProcStatement sp = new StoredProcStatement("usp_as_as_GetNextAssetNo"); 
				sp.Parameters.Add(new Parameter("p_as_co",company));

				// Output parameter declared as a string of size 10, starting as DBNull; the value
				// read back after execution comes from it.
				sp.Parameters.Add(new Parameter("p_as_next_no", DBNull.Value, ParameterDirection.Output,	DbType.String,10));

				DataSet  AssetDataSet = new DataSet();

				IDbCommand cmd = sp.Command;
				cmd.Connection= cn;
				
				// ExecuteReader is used only to run the procedure; no rows are read here, and the
				// result is taken from the output parameter afterwards.
				SqlManager.ExecuteReader(cmd);

				// The command's parameter is looked up under the "@"-prefixed name, not the bare
				// name given to Parameter above.
				IDataParameter Param  = (IDataParameter) cmd.Parameters["@p_as_next_no"];
				// If the output comes back as DBNull, ToString gives an empty string, so a
				// completed call returns "" rather than null in that case.
				AssetNo = Param.Value.ToString();
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Asset Number Generation Error", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}

			return AssetNo;
		}

        /// <summary>
        /// Loads an asset by number and, only when it exists, its purchases, sales and depreciation
        /// rows, all on one connection and into one AssetsDataSet. Unlike GetAsset(string) it adds
        /// the Depreciation table. An unknown number returns a dataset whose tables are all empty.
        /// </summary>
        public AssetsDataSet GetAssetPurchasesSalesAndDepreciations(string assetNo)
        {
            var assetsDataSet = new AssetsDataSet();
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = SqlManager.CreateConnection(true);

                var storedProcStatement = new StoredProcStatement("usp_as_getAssetByNo");
                storedProcStatement.Parameters.Add(new Parameter("p_as_asset_no", assetNo));

                var cmd = storedProcStatement.Command;
                cmd.Connection = dbConnection;

                var dbDataAdapter = SqlManager.CreateDataAdapter(cmd);
                // The row count after this fill decides whether the three child tables are loaded
                // at all.
                dbDataAdapter.Fill(assetsDataSet.Assets);

                if (assetsDataSet.Assets.Rows.Count > 0)
                {
                    // clear parameters to get new ones
                    storedProcStatement.Parameters.Clear();
                    // A fresh StoredProcStatement per procedure gives each call its own parameter
                    // list; each new command is rebound to the same connection.
                    storedProcStatement = new StoredProcStatement("usp_as_getPurchases");
                    storedProcStatement.Parameters.Add(new Parameter("p_as_asset_no", assetNo));
                    cmd = storedProcStatement.Command;
                    cmd.Connection = dbConnection;
                    dbDataAdapter = SqlManager.CreateDataAdapter(cmd);
                    dbDataAdapter.Fill(assetsDataSet.Purchase);

                    // clear parameters to get new ones
                    storedProcStatement.Parameters.Clear();
                    storedProcStatement = new StoredProcStatement("usp_as_getSales");
                    storedProcStatement.Parameters.Add(new Parameter("p_as_asset_no", assetNo));
                    cmd = storedProcStatement.Command;
                    cmd.Connection = dbConnection;
                    dbDataAdapter = SqlManager.CreateDataAdapter(cmd);
                    dbDataAdapter.Fill(assetsDataSet.Sale);

                    // clear parameters to get new ones
                    storedProcStatement.Parameters.Clear();
                    storedProcStatement = new StoredProcStatement("usp_as_getDepTrans");
                    storedProcStatement.Parameters.Add(new Parameter("p_as_asset_no", assetNo));
                    // Passes a fixed p_max_records of 10000, where GetDepTrans takes this value
                    // from its caller.
                    storedProcStatement.Parameters.Add(new Parameter("p_max_records", 10000));
                    cmd = storedProcStatement.Command;
                    cmd.Connection = dbConnection;
                    dbDataAdapter = SqlManager.CreateDataAdapter(cmd);
                    dbDataAdapter.Fill(assetsDataSet.Depreciation);
                }
            }
            catch (SystemException ex)
            {
                // A failure in any of the four fills discards the partly filled dataset and
                // surfaces as one ServiceException.
                throw new ServiceException("Get Asset Error", ex);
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

            return assetsDataSet;
        }

		/// <summary>Gets an Asset by AssetNo</summary>
		/// <param name="AssetNo">Asset Number</param>
		/// <returns>Asset Data</returns>

		public AssetsDataSet GetAsset(string AssetNo)
		{

			// Filled with the asset row and, when one exists, its purchases and sales;
			// depreciation is not loaded here.
			AssetsDataSet dsAsset = new AssetsDataSet();
			
			string lvAssetNo = "";

			IDbConnection cn = null;

			if(!AssetNo.Equals(null))
				lvAssetNo = AssetNo;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				// The asset number goes to usp_as_getAssetByNo, and the same number keys the
				// purchase and sale queries below.
				StoredProcStatement sp = new StoredProcStatement("usp_as_getAssetByNo"); 
				sp.Parameters.Add(new Parameter("p_as_asset_no", lvAssetNo));
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(dsAsset.Assets);
				
				// Child tables are fetched only after the asset is found, so an unknown number
				// costs one procedure call and returns empty tables.
				if(dsAsset.Assets.Rows.Count>0)
				{
					// clear parameters to get new ones
					sp.Parameters.Clear();
					sp = new StoredProcStatement("usp_as_getPurchases");
					sp.Parameters.Add(new Parameter("p_as_asset_no", lvAssetNo));
					cmd = sp.Command;
					cmd.Connection = cn;

					da = SqlManager.CreateDataAdapter(cmd);
					da.Fill(dsAsset.Purchase);

					// clear parameters to get new ones
					sp.Parameters.Clear();
					sp = new StoredProcStatement("usp_as_getSales");
					sp.Parameters.Add(new Parameter("p_as_asset_no", lvAssetNo));
					cmd = sp.Command;
					cmd.Connection = cn;

					da = SqlManager.CreateDataAdapter(cmd);
					da.Fill(dsAsset.Sale);
				}		
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Get Asset Error", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}

			return dsAsset;
		}

		/// <summary>Gets an Asset by AssetID</summary>
		/// <param name="AssetID">Asset ID</param>
		/// <returns>Asset Data</returns>
		public AssetsDataSet GetAsset(int AssetID)
		{

			int lvAssetID = 0;

			// Follows the same flow as GetAsset(string) but is keyed by ID through
			// usp_as_getAssetByID.
			AssetsDataSet dsAsset = new AssetsDataSet();
			
			IDbConnection cn = null;

			if(!AssetID.Equals(null))
				lvAssetID = AssetID;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				StoredProcStatement sp = new StoredProcStatement("usp_as_getAssetByID"); 
				sp.Parameters.Add(new Parameter("p_as_id", lvAssetID));
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(dsAsset.Assets);
				
				if(dsAsset.Assets.Rows.Count>0)
				{
					// clear parameters to get new ones
					sp.Parameters.Clear();
					sp = new StoredProcStatement("usp_as_getPurchases");
					// Purchases and sales are keyed by asset number, not ID, so the number is
					// taken from the first asset row just loaded. This is why the child fills must
					// come after the asset fill.
					sp.Parameters.Add(new Parameter("p_as_asset_no", dsAsset.Assets[0].as_asset_no));
					cmd = sp.Command;
					cmd.Connection = cn;

					da = SqlManager.CreateDataAdapter(cmd);
					da.Fill(dsAsset.Purchase);

					// clear parameters to get new ones
					sp.Parameters.Clear();
					sp = new StoredProcStatement("usp_as_getSales");
					sp.Parameters.Add(new Parameter("p_as_asset_no", dsAsset.Assets[0].as_asset_no));
					cmd = sp.Command;
					cmd.Connection = cn;

					da = SqlManager.CreateDataAdapter(cmd);
					da.Fill(dsAsset.Sale);
				}	
				
			}
			catch(SystemException ex) 
			{
				// Unlike the search and number-generation errors, this message carries the inner
				// exception's text after a newline, as do the single-table getters below.
				throw new ServiceException("AssetManager.GetAsset Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return dsAsset;
		}

		/// <summary>Gets Depreciation Trasctions for an Asset</summary>
		/// <returns>Depreciation Transactions</returns>

		public AssetsDataSet GetDepTrans(string AssetNo, int MaxRecords)
		{

			// Fills only the Depreciation table; MaxRecords is passed through as p_max_records.
			AssetsDataSet dsAsset = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				StoredProcStatement sp = new StoredProcStatement("usp_as_getDepTrans"); 
				sp.Parameters.Add(new Parameter("p_as_asset_no", AssetNo));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(dsAsset.Depreciation);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetDepTrans Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return dsAsset;
		}

		/// <summary>Gets all Purchases for an Asset</summary>
		/// <returns>Purchases</returns>
		public AssetsDataSet GetPurchases(string AssetNo)
		{
			// Fills only the Purchase table, with the rows usp_as_getPurchases returns for the
			// asset number.
			AssetsDataSet ds = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				StoredProcStatement sp = new StoredProcStatement("usp_as_getPurchases");
				sp.Parameters.Add(new Parameter("p_as_asset_no", AssetNo));

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetPurchases Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return ds;
		}

		/// <summary>Gets Purchase for an Asset with PurchaseID</summary>
		/// <returns>Purchases</returns>
		public AssetsDataSet GetPurchase(int PurchaseID)
		{
			AssetsDataSet ds = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				// Fetches a single purchase by its own key p_asp_id rather than by asset number;
				// the result still arrives as a Purchase table, which may hold zero rows.
				StoredProcStatement sp = new StoredProcStatement("usp_as_getPurchase");
				sp.Parameters.Add(new Parameter("p_asp_id", PurchaseID));

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetPurchases Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return ds;
		}

		/// <summary>Gets all sales for Asset</summary>
		/// <returns>All asset sales</returns>
		public AssetsDataSet GetSales(string AssetNo)
		{
			AssetsDataSet ds = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				// Sales for an asset number go into the Sale table only.
				StoredProcStatement sp = new StoredProcStatement("usp_as_getSales");
				sp.Parameters.Add(new Parameter("p_as_asset_no", AssetNo));

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Sale);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetSale Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return ds;
		}

		/// <summary>Gets Sales for an Asset For SaleID</summary>
		/// <returns>Asset Sales</returns>
		
		public AssetsDataSet GetSale(int SaleID)
		{
			AssetsDataSet ds = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				// Fetches a single sale by p_ass_id into the Sale table.
				StoredProcStatement sp = new StoredProcStatement("usp_as_getSale");
				sp.Parameters.Add(new Parameter("p_ass_id", SaleID));

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Sale);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetSale Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return ds;
		}

		/// <summary>Gets all asset children</summary>
		/// <returns>Asset Children</returns>

		public AssetsDataSet GetChildren(string AssetNo, int MaxRecords)
		{
			AssetsDataSet ds = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				// The returned rows land in the Assets table, so children come back in the same
				// row shape as assets themselves, with p_max_records passed through.
				StoredProcStatement sp = new StoredProcStatement("usp_as_getChildren");
				sp.Parameters.Add(new Parameter("p_as_asset_no", AssetNo));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Assets);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetChildren Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return ds;
		}
		/// <summary>Gets Asset Control Operations</summary>
		/// <param name="AssetNo">Asset No</param>
		/// <param name="MaxRecords"> No of records</param>
		/// <returns>Asset Control Information</returns>

		public AssetsDataSet GetAssetControl(string AssetNo, int MaxRecords)
		{
			AssetsDataSet ds = new AssetsDataSet();
			
			IDbConnection cn = null;

			try
			{
				cn = SqlManager.CreateConnection(true); 

				// Fills only the Control table of the returned dataset.
				StoredProcStatement sp = new StoredProcStatement("usp_as_getAssetControl");
				sp.Parameters.Add(new Parameter("p_as_asset_no", AssetNo));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Control);
				
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("AssetManager.GetAssetControl Error:\n" + ex.Message, ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
			
			return ds;
		}

		/// <summary>
		/// Maps one typed Assets row onto the parameters of gsp_as_as_Update; the same procedure
		/// both adds and modifies, chosen by p_action. UpdateAsset and
		/// UpdateAssetAndPurchaseAndDisposal run the returned command inside their transaction.
		/// </summary>
		private StoredProcStatement spUpdateAsset(AssetsDataSet.AssetsRow dr) 
		{

			StoredProcStatement sp = new StoredProcStatement("gsp_as_as_Update"); 

			// Only rows in Added state are sent as "Add"; every other state, Unchanged included,
			// is sent as "Modify".
			if(dr.RowState.Equals(DataRowState.Added))  
				sp.Parameters.Add(new Parameter("p_action", "Add"));
			else sp.Parameters.Add(new Parameter("p_action", "Modify"));

			sp.Parameters.Add(new Parameter("p_as_act_date", dr.as_act_date)); 
			sp.Parameters.Add(new Parameter("p_as_act_usr", dr.as_act_usr));
			sp.Parameters.Add(new Parameter("p_as_asset_no", dr.as_asset_no));
			sp.Parameters.Add(new Parameter("p_as_bc_no", dr.as_bc_no)); 
			sp.Parameters.Add(new Parameter("p_as_co", dr.as_co));
 
			// Reading the typed property of a DBNull column on a typed DataSet row throws.
			// Nullable columns are therefore tested with their Is...Null method and sent as
			// DBNull.Value, while columns read directly must hold values.
			if(dr.Isas_date_warrantyNull())	
				sp.Parameters.Add(new Parameter("p_as_date_warranty", DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_date_warranty", dr.as_date_warranty));

			sp.Parameters.Add(new Parameter("p_as_dep_meth", dr.as_dep_meth));
			sp.Parameters.Add(new Parameter("p_as_dep_rate", dr.as_dep_rate));
			sp.Parameters.Add(new Parameter("p_as_desc", dr.as_desc));

			if(dr.Isas_dlvNull())	
				sp.Parameters.Add(new Parameter("p_as_dlv", DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_dlv", dr.as_dlv));

			if(dr.Isas_fault_contactNull())	
				sp.Parameters.Add(new Parameter("p_as_fault_contact", DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_fault_contact", dr.as_fault_contact));
			// Sent as InputOutput; UpdateAssetAndPurchaseAndDisposal reads this parameter back
			// after execution to get the asset's ID.
			sp.Parameters.Add(new Parameter("p_as_id", dr.as_ID, ParameterDirection.InputOutput));
			sp.Parameters.Add(new Parameter("p_as_ins_policy", dr.as_ins_policy));

			if(dr.Isas_insure_dateNull())	
				sp.Parameters.Add(new Parameter("p_as_insure_date", DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_insure_date", dr.as_insure_date));

			if(dr.Isas_insurerNull())	
				sp.Parameters.Add(new Parameter("p_as_insurer", DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_insurer", dr.as_insurer));
			
			sp.Parameters.Add(new Parameter("p_as_location", dr.as_location));
			sp.Parameters.Add(new Parameter("p_as_min_dep_v", dr.as_min_dep_v));
			sp.Parameters.Add(new Parameter("p_as_model_no", dr.as_model_no));

			if(dr.Isas_parentNull())
				sp.Parameters.Add(new Parameter("p_as_parent", DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_parent", dr.as_parent));

			sp.Parameters.Add(new Parameter("p_as_part_no", dr.as_part_no));
			sp.Parameters.Add(new Parameter("p_as_policy_details", dr.as_policy_details));
			sp.Parameters.Add(new Parameter("p_as_reg_no", dr.as_reg_no));

			if(dr.Isas_replacement_dateNull())	
				sp.Parameters.Add(new Parameter("p_as_replacement_date",DBNull.Value));
			else sp.Parameters.Add(new Parameter("p_as_replacement_date", dr.as_replacement_date));

			sp.Parameters.Add(new Parameter("p_as_sdesc", dr.as_sdesc));
			sp.Parameters.Add(new Parameter("p_as_serial_no", dr.as_serial_no));
			sp.Parameters.Add(new Parameter("p_as_type", dr.as_type));
			sp.Parameters.Add(new Parameter("p_as_warranty", dr.as_warranty));
			sp.Parameters.Add(new Parameter("p_as_as_gl_acct", dr.as_as_gl_acct));
			sp.Parameters.Add(new Parameter("p_as_dep_gl_acct", dr.as_dep_gl_acct));

			return sp; 
		}

		/// <summary>Updates Asset information</summary>
		/// <param name="ds">Assets dataset</param>
		public void UpdateAsset(AssetsDataSet ds)
		{
			// Saves every Assets row through gsp_as_as_Update inside one transaction, which is
			// committed after the last row or rolled back on the first failure.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				// The transaction is started on the new connection, and each command below must be
				// given it explicitly.
				tn = cn.BeginTransaction();

				foreach (AssetsDataSet.AssetsRow dr in ds.Assets.Rows)
				{
					StoredProcStatement sp = spUpdateAsset(dr);
					IDbCommand cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					// Rows are sent in table order; an empty table commits an empty transaction.
					SqlManager.ExecuteNonQuery(cmd);
				}

				tn.Commit();
			}	
			catch(SystemException ex) 
			{
				// Rollback errors are swallowed so the ServiceException below carries the original
				// failure. This also covers tn still being null when the connection could not be
				// created.
				try
				{
					tn.Rollback();
				}
				catch{}
				
				throw new ServiceException("Unable to update Assets Table", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}
		/// <summary>
		/// Maps a Purchase row to gsp_as_asp_Update with the same Add/Modify choice as
		/// spUpdateAsset. p_asp_id is input only, and no column is null-checked, so every column
		/// must hold a value.
		/// </summary>
		private StoredProcStatement spUpdateAssetPurchase(AssetsDataSet.PurchaseRow dr) 
		{

			StoredProcStatement sp = new StoredProcStatement("gsp_as_asp_Update");

			if(dr.RowState.Equals(DataRowState.Added))  
				sp.Parameters.Add(new Parameter("p_action", "Add"));
			else sp.Parameters.Add(new Parameter("p_action", "Modify"));

			sp.Parameters.Add(new Parameter("p_asp_act_date", dr.asp_act_date));
			sp.Parameters.Add(new Parameter("p_asp_act_usr", dr.asp_act_usr));
			sp.Parameters.Add(new Parameter("p_asp_asset_no", dr.asp_asset_no));
			sp.Parameters.Add(new Parameter("p_asp_id", dr.asp_id));
			sp.Parameters.Add(new Parameter("p_asp_purch_da", dr.asp_purch_da));
			sp.Parameters.Add(new Parameter("p_asp_purch_fr", dr.asp_purch_fr));
			sp.Parameters.Add(new Parameter("p_asp_purch_pr", dr.asp_purch_pr));

			return sp; 
		}

		/// <summary>
		/// Maps a Sale row to gsp_as_ass_Update in the same way; the ID and all sale amounts are
		/// read without null checks.
		/// </summary>
		private StoredProcStatement spUpdateAssetSale(AssetsDataSet.SaleRow dr) 
		{

			StoredProcStatement sp = new StoredProcStatement("gsp_as_ass_Update");

			if(dr.RowState.Equals(DataRowState.Added))  
				sp.Parameters.Add(new Parameter("p_action", "Add"));
			else sp.Parameters.Add(new Parameter("p_action", "Modify"));

			sp.Parameters.Add(new Parameter("p_ass_act_date", dr.ass_act_date));
			sp.Parameters.Add(new Parameter("p_ass_act_usr", dr.ass_act_usr));
			sp.Parameters.Add(new Parameter("p_ass_asset_no", dr.ass_asset_no));
			sp.Parameters.Add(new Parameter("p_ass_id", dr.ass_id));
			sp.Parameters.Add(new Parameter("p_ass_sold_to", dr.ass_sold_to));
			sp.Parameters.Add(new Parameter("p_ass_sold_da", dr.ass_sold_da));
			sp.Parameters.Add(new Parameter("p_ass_sold_pr", dr.ass_sold_pr));
			sp.Parameters.Add(new Parameter("p_ass_cost_pr", dr.ass_cost_pr));
			sp.Parameters.Add(new Parameter("p_ass_acct_dep", dr.ass_acct_dep));
			sp.Parameters.Add(new Parameter("p_ass_rec_dep", dr.ass_rec_dep));
		    sp.Parameters.Add(new Parameter("p_ass_sale_pol", dr.ass_sale_pol));

			return sp; 
		}

		/// <summary>Update Asset Purchases Table</summary>
		/// <param name="ds">Purchase data set</param>
		public void UpdateAssetPurchase(AssetsDataSet ds)
		{
			// Applies the same transactional pattern as UpdateAsset to the Purchase table, through
			// spUpdateAssetPurchase.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				tn = cn.BeginTransaction();

				foreach (AssetsDataSet.PurchaseRow dr in ds.Purchase.Rows)
				{
					StoredProcStatement sp = spUpdateAssetPurchase(dr);
					IDbCommand cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				tn.Commit();
			}	
			catch(SystemException ex) 
			{
				try
				{
					tn.Rollback();
				}
				catch{}
				
				throw new ServiceException("Unable to update Asset Purchases Table", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}

		/// <summary>Update Asset and Purchases</summary>
		/// <param name="ds">Asset dataset</param>
		public void UpdateAssetAndPurchaseAndDisposal(AssetsDataSet ds)
		{
			// *!*UPDATE MULTIPLE NOT SUPPORTED
			if(ds.Assets.Rows.Count>1)
				throw new ServiceException("Unable to update multiple Assets and Purchases simulataneously");

			// The count check above rejects more than one asset row before any connection is
			// opened. The asset, its purchases and its sales are then saved in one transaction, in
			// that order, because the later rows are stamped with values taken from the saved
			// asset.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);
				tn = cn.BeginTransaction();

				int MasterInt = 0;
				string MasterAssetNo = "";

				// With zero asset rows this indexer throws inside the try, so the transaction is
				// rolled back and a ServiceException is raised.
				AssetsDataSet.AssetsRow dr = ds.Assets[0];

				// Save the Asset information first

				StoredProcStatement sp = spUpdateAsset(dr);
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;
				cmd.Transaction = tn;

				// This must run before the purchase and sale loops, since the asset's ID is read
				// back from this command's @p_as_id InputOutput parameter.
				SqlManager.ExecuteNonQuery(cmd);

				// Get MasterID and MasterAssetNo
				MasterInt = (int)((SqlParameter) cmd.Parameters["@p_as_id"]).Value;
				// The cast above needs the command's parameter to be a SqlParameter holding a
				// non-null int. The asset number is copied from the row as it was sent.
				MasterAssetNo = dr.as_asset_no;
				// Fill MasterID and Parent in Purchases table before saving it s
				foreach (AssetsDataSet.PurchaseRow di in ds.Purchase.Rows)
				{
					// Each purchase row in the caller's dataset is overwritten with the asset's ID
					// as asp_id and its number as asp_asset_No before its parameters are built.
					// These row changes remain even if the save later rolls back.
					di["asp_id"]=MasterInt;
					di["asp_asset_No"]=MasterAssetNo;

					sp = spUpdateAssetPurchase(di);
					cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}
				
				// Save Asset Disposal
			
				foreach (AssetsDataSet.SaleRow disposalDataRow in ds.Sale.Rows)
				{
					// Sale rows get only the asset number; their own ass_id is sent unchanged.
					disposalDataRow["ass_asset_no"]=MasterAssetNo;

					sp = spUpdateAssetSale(disposalDataRow);
					cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				// One commit covers the asset, its purchases and its sales together.
				tn.Commit();
			}	
			catch(SystemException ex) 
			{
				try
				{
					tn.Rollback();
				}
				catch{}
				
				throw new ServiceException("Unable to update Asset Purchases Table", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}

		/// <summary>Update Asset Sales Table</summary>
		/// <param name="ds">Sales data set</param>
		public void UpdateAssetSale(AssetsDataSet ds)
		{
			// Applies the same transactional pattern as UpdateAsset to the Sale table, through
			// spUpdateAssetSale.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				tn = cn.BeginTransaction();

				foreach (AssetsDataSet.SaleRow dr in ds.Sale.Rows)
				{
					StoredProcStatement sp = spUpdateAssetSale(dr);
					IDbCommand cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				tn.Commit();
			}	
			catch(SystemException ex) 
			{
				try
				{
					tn.Rollback();
				}
				catch{}
				
				throw new ServiceException("Unable to update Asset Sales Table", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}

		/// <summary>Delete Asset</summary>
		/// <param name="dds">Asset Dataset</param>
		public void DeleteAsset(DeleteDataSet dds)
		{
			// Deletes one asset per Delete row through gsp_as_as_Delete, passing that row's date,
			// user and id; all rows share one transaction.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				tn = cn.BeginTransaction();

				foreach (DeleteDataSet.DeleteRow dd in dds.Delete.Rows)
				{
					StoredProcStatement sp = new StoredProcStatement("gsp_as_as_Delete");
					// p_action is always "Delete" here, unlike the Add/Modify switch in the update
					// builders.
					sp.Parameters.Add(new Parameter("p_action", "Delete"));
	
					sp.Parameters.Add(new Parameter("p_as_act_date", dd.act_date));
					sp.Parameters.Add(new Parameter("p_as_act_usr", dd.act_user));
					sp.Parameters.Add(new Parameter("p_as_id", dd.id));

					IDbCommand cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				tn.Commit();
			}	
			catch(System.Exception ex) 
			{
				try
				{
					tn.Rollback();
				}
				catch{}

				// The catch above takes System.Exception rather than SystemException, so any
				// failure rolls back and is wrapped.
				throw new ServiceException("Unable to delete Asset", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}
		/// <summary>Delete Asset Purchase</summary>
		/// <param name="dds">Asset Purchase Dataset</param>
		public void DeleteAssetPurchase(DeleteDataSet dds)
		{
			// Works like DeleteAsset for purchases, passing each DeleteRow id as p_asp_id to
			// gsp_as_asp_Delete.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				tn = cn.BeginTransaction();

				foreach (DeleteDataSet.DeleteRow dd in dds.Delete.Rows)
				{
					StoredProcStatement sp = new StoredProcStatement("gsp_as_asp_Delete");
					sp.Parameters.Add(new Parameter("p_action", "Delete"));
	
					sp.Parameters.Add(new Parameter("p_asp_act_date", dd.act_date));
					sp.Parameters.Add(new Parameter("p_asp_act_usr", dd.act_user));
					sp.Parameters.Add(new Parameter("p_asp_id", dd.id));

					IDbCommand cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				tn.Commit();
			}	
			catch(System.Exception ex) 
			{
				try
				{
					tn.Rollback();
				}
				catch{}

				throw new ServiceException("Unable to delete Asset Purchase", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}

		/// <summary>Delete Asset Sale</summary>
		/// <param name="dds">Asset Sale Dataset</param>
		public void DeleteAssetSale(DeleteDataSet dds)
		{
			// Works like DeleteAsset for sales, passing each id as p_ass_id to gsp_as_ass_Delete.
			IDbConnection cn = null;
			IDbTransaction tn = null;

			try
			{
				cn = SqlManager.CreateConnection(true);

				tn = cn.BeginTransaction();

				foreach (DeleteDataSet.DeleteRow dd in dds.Delete.Rows)
				{
					StoredProcStatement sp = new StoredProcStatement("gsp_as_ass_Delete");
					sp.Parameters.Add(new Parameter("p_action", "Delete"));
	
					sp.Parameters.Add(new Parameter("p_ass_act_date", dd.act_date));
					sp.Parameters.Add(new Parameter("p_ass_act_usr", dd.act_user));
					sp.Parameters.Add(new Parameter("p_ass_id", dd.id));

					IDbCommand cmd = sp.Command;
					cmd.Connection = cn;
					cmd.Transaction = tn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				tn.Commit();
			}	
			catch(System.Exception ex) 
			{
				try
				{
					tn.Rollback();
				}
				catch{}

				throw new ServiceException("Unable to delete Asset Sale", ex);
			}
			finally
			{
				if(cn != null)
				{
					if(cn.State.Equals(ConnectionState.Open))
						cn.Close();
				}
			}
		}

		// OTHER FUNCTIONS

		/// <summary>Validates assetNo and retrieves the corresponding description</summary>
		/// <param name="AssetNo">Asset Number</param>
		/// <returns>Asset description</returns>

		public string ValidateAssetNo(string AssetNo)
		{
			// Returns null for an empty number without touching the database, null when no asset
			// is found, and otherwise the first row's as_desc. A null AssetNo throws on Length,
			// outside any try. GetAsset also loads purchases and sales for a found asset, though
			// only the description is used.
			string ReturnValue = null;
			if(!AssetNo.Length.Equals(0))
			{
			    // invoke get function
				AssetsDataSet ds = GetAsset(AssetNo);

				// if record found, get description
				if(ds.Assets.Rows.Count > 0)
					ReturnValue = ds.Assets[0]["as_desc"].ToString();
			}
			return ReturnValue;
		}
		/// <summary>Validates Asset Type</summary>
		/// <param name="Type">Asset Type</param>
		/// <returns>Type Description</returns>
		public string ValidateType(string Type)
		{
			// Looks up parameter type "AT" for the given code through ParametersManager, passing
			// true as the third argument as it stands. It returns the first match's Par_Descript,
			// or null when nothing matches.
			string ReturnValue = null;

			try
			{
					
				ParametersManager pm = new ParametersManager();
				ParametersDataSet ds = pm.SearchByParTypeAndCode("AT", Type, true);

				if(ds.Parameters.Rows.Count>0)
					ReturnValue = ds.Parameters[0].Par_Descript;
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Unable to validate Asset Type", ex);
			}

			return ReturnValue;
		}
		/// <summary>
		/// Performs the same lookup under parameter type "CO", using the two-argument overload.
		/// </summary>
		public string ValidateCompany(string co)
		{
			string ReturnValue = null;

			try
			{
					
				ParametersManager pm = new ParametersManager();
				ParametersDataSet ds = pm.SearchByParTypeAndCode("CO", co);

				if(ds.Parameters.Rows.Count>0)
					ReturnValue = ds.Parameters[0].Par_Descript;
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Unable to validate Asset Type", ex);
			}

			return ReturnValue;
		}
		/// <summary>Validates Location</summary>
		/// <param name="Location">Asset Location</param>
		/// <returns>Location Description</returns>

		public string ValidateLocation(string Location)
		{
			string ReturnValue = null;

			try
			{	
				ParametersManager pm = new ParametersManager();
				// Checks the location under parameter type "AL"; a null result means no matching
				// code.
				ParametersDataSet ds = pm.SearchByParTypeAndCode("AL", Location);


				if(ds.Parameters.Rows.Count>0)
					ReturnValue = ds.Parameters[0].Par_Descript;
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Unable to obtain Asset Location information from the database", ex);
			}

			return ReturnValue;
		}

		/// <summary>Validates Enity</summary>
		/// <param name="Entity">Asset Entity Code</param>
		/// <returns>Entity Name</returns>

		public string ValidateEntity(string Entity) 
		{
			// Stays null when Entity is empty or no entity row is found; once a row exists it
			// becomes a string, possibly empty.
			string EntityName = null;

			try
			{
				// A null Entity throws here, inside the try, so it surfaces as ServiceException.
				if(!Entity.Equals(""))
				{
					EntityManager pm = new EntityManager();
					// Only the first entity row's name fields are used, even if more rows come
					// back.
					EntityDetailsDataSet ds = pm.GetEntityDetails(Entity, null);


					if(ds.Entity.Rows.Count>0)
					{
						EntityName = "";
						if(!ds.Entity[0].cm_ch_name1.Length.Equals(0))
						{
							if(!EntityName.Length.Equals(0))
								EntityName = EntityName + " ";
							EntityName = EntityName + ds.Entity[0].cm_ch_name1;
						}
						// Names are joined with one space only when both parts are present: "Ann"
						// and "Lee" give "Ann Lee", an empty first name with "Lee" gives "Lee",
						// and two empty parts give "".
						if(!ds.Entity[0].cm_surname1.Length.Equals(0))
						{
							if(!EntityName.Length.Equals(0))
								EntityName = EntityName + " ";
							EntityName = EntityName + ds.Entity[0].cm_surname1;
						}
					}
				}
			}
			catch(SystemException ex) 
			{
				throw new ServiceException("Unable to obtain Enity Description from the database", ex);
			}
			return EntityName;
		}
		
		/// <summary>
		/// The answer is the scalar returned by srvcm_IsPostingAssetToPriorPeriod for the two
		/// dates, unboxed to bool.
		/// </summary>
		public bool IsAssetDepreciationPostedToPriorPeriod(DateTime depreciationRaiseDate, DateTime today)
        {
            IDbConnection dbConnection = null;

            try
            {
                dbConnection = SqlManager.CreateConnection(true); 

                StoredProcStatement storedProcStatement = new StoredProcStatement("srvcm_IsPostingAssetToPriorPeriod");

                storedProcStatement.Parameters.Add(new Parameter("p_depr_date", depreciationRaiseDate));
                storedProcStatement.Parameters.Add(new Parameter("p_today", today));
                // Output parameter starting at 0; the method's return value comes from
                // ExecuteScalar instead.
                storedProcStatement.Parameters.Add(new Parameter("result", 0, ParameterDirection.Output));

                IDbCommand command = storedProcStatement.Command;
                command.Connection = dbConnection;

                // When the returned object is null the unboxing throws NullReferenceException, and
                // when it is not a bool it throws InvalidCastException. Both are SystemException,
                // so they become ServiceException, and the finally block still closes the
                // connection.
                return (bool)SqlManager.ExecuteScalar(command);
            }
            catch(SystemException ex) 
            {
                throw new ServiceException("Failed to verify if posting to the prior period.", ex);
            }
            finally
            {
                if(dbConnection != null)
                {
                    if(dbConnection.State.Equals(ConnectionState.Open))
                    {
                        dbConnection.Close();
                    }
                }
            }
        }
	}	
}
