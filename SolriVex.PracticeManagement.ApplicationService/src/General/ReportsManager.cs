/*
 * Runs reporting stored procedures and hands their result sets back in datasets. Every public
 * method follows the same steps: open a connection through SqlManager, build a StoredProcStatement
 * with named parameters, attach its command to the connection, fill a dataset through an adapter,
 * and close the connection in a finally block. The first two methods fill one table of a typed
 * ReportsDataSet, while the rest fill an untyped DataSet whose tables the adapter creates from
 * whatever the procedure returns. A SystemException raised during these steps is rethrown as a
 * ServiceException carrying the original as its inner exception, and no state is kept between
 * calls.
 */
using System;
using System.Data;
using System.Data.Common;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
namespace SolriVex.PracticeManagement.ApplicationService.General
{
	/// <summary>
	/// Deriving from MarshalByRefObject means a caller in another application domain works through
	/// a proxy, so the queries run where the object was created.
	/// </summary>
	public class ReportsManager:MarshalByRefObject
	{
		/// <summary>
		/// This method gets the Firm Analysis data.
		/// </summary>
		/// <param name="analysisType">Analysis Type</param>
		/// <param name="dateFrom">From which date the report must begin</param>
		/// <param name="periodFrom">From which Period the report must begin</param>
		/// <param name="dateTo">Upto which date the report must be done</param>
		/// <param name="periodTo">Upto which Period the report must be done</param>
		/// <returns>ReportsDataSet</returns>
		public ReportsDataSet GetFirmAnalysisData(string analysisType,DateTime dateFrom,int periodFrom,DateTime dateTo,int periodTo)
		{
			#region variable declaration
			// The connection starts as null so the finally block can tell whether CreateConnection
			// ever returned; if it threw, there is nothing to close.
			IDbConnection conn = null;
			ReportsDataSet reportsDataSet = new ReportsDataSet();
			#endregion
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement statement  = new StoredProcStatement ("srvcm_get_firm");

				// Date and period bounds go in as separate pairs for the start and the end of the
				// range, and analysisType is passed through as p_filter.
				statement.Parameters.Add(new Parameter("p_datef",dateFrom));
				statement.Parameters.Add(new Parameter("p_periodf",periodFrom));
				statement.Parameters.Add(new Parameter("p_datet",dateTo));
				statement.Parameters.Add(new Parameter("p_periodt",periodTo));
				statement.Parameters.Add(new Parameter("p_filter",analysisType));				
				
				IDbCommand cmd = statement.Command;
				cmd .Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// If the connection is still closed at this point, Fill opens it for the call and
				// closes it afterwards; if it is already open, Fill leaves it open, which is why
				// the finally block checks the state.
				adapter.Fill(reportsDataSet.FirmAnalysis);
			}
			catch(System.SystemException ex)
			{
				// Only SystemException and its subclasses are wrapped here; any other exception
				// leaves the method unchanged.
				throw new ServiceException("Unable to obtain Firm Analysis Data",ex);
			}
			finally
			{
				// Closing only when the state is Open covers both a null connection and one that
				// Fill has already closed again.
				if(conn != null )
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}

			// Reached only when the fill succeeded; on failure the method leaves through the
			// ServiceException instead.
			return reportsDataSet;
		}

		/// <summary>
		/// Same sequence as the firm analysis query, but with no filter argument and filling the
		/// PartnerBillings table of the typed dataset.
		/// </summary>
		public ReportsDataSet GetPartnerBillingsData(DateTime dateFrom,int periodFrom,DateTime dateTo,int periodTo)
		{
			#region variable declaration
			IDbConnection conn = null;
			ReportsDataSet reportsDataSet = new ReportsDataSet();
			#endregion
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement statement  = new StoredProcStatement ("usp_ma_mc_GetPartnerBillings");

				statement.Parameters.Add(new Parameter("p_ybd_from",dateFrom));
				statement.Parameters.Add(new Parameter("p_pno_from",periodFrom));
				statement.Parameters.Add(new Parameter("p_ybd_to",dateTo));
				statement.Parameters.Add(new Parameter("p_pno_to",periodTo));
				
				IDbCommand cmd = statement.Command;
				cmd .Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(reportsDataSet.PartnerBillings);
			}
			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to obtain Firm Analysis Data",ex);
			}
			finally
			{
				if(conn != null )
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}

			return reportsDataSet;
		}

		/// <summary>
		/// Returns an untyped DataSet, so Fill names its tables Table, Table1 and so on for each
		/// result set, and callers must read them by those names or by index.
		/// </summary>
		public DataSet GetReportMatterValues(DateTime month, string workUnitFrom, string workUnitTo)
		{
			#region variable declaration
			IDbConnection conn = null;
			DataSet reportsDataSet = new DataSet();
			#endregion
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement statement  = new StoredProcStatement ("srvma_rc_matter_values");

				// The single month is passed as p_month_from only; this procedure receives no
				// upper month bound.
				statement.Parameters.Add(new Parameter("p_month_from",month));
				statement.Parameters.Add(new Parameter("p_work_unit_from",workUnitFrom));
				statement.Parameters.Add(new Parameter("p_work_unit_to",workUnitTo));

				IDbCommand cmd = statement.Command;
				cmd .Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(reportsDataSet);
			}
			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to obtain Matter Values Data",ex);
			}
			finally
			{
				if(conn != null )
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}

			return reportsDataSet;
		}

		/// <summary>
		/// Takes one month plus two independent work-unit ranges, one for matters and one for
		/// resources, and fills an untyped DataSet.
		/// </summary>
		public DataSet GetReportResourceAllocationsDetail(DateTime month, string matterWorkUnitFrom, 
			string matterWorkUnitTo, string resourceWorkUnitFrom, string resourceWorkUnitTo)

		{
			#region variable declaration
			IDbConnection conn = null;
			DataSet reportsDataSet = new DataSet();
			#endregion
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement statement  = new StoredProcStatement ("srvma_rc_matter_value_resource_allocations");

				// All five values are passed as given, with no checks on their order, so a range
				// whose from value sorts after its to value reaches the procedure unchanged.
				statement.Parameters.Add(new Parameter("p_month",month));
				statement.Parameters.Add(new Parameter("p_matter_work_unit_from",matterWorkUnitFrom));
				statement.Parameters.Add(new Parameter("p_matter_work_unit_to",matterWorkUnitTo));
				statement.Parameters.Add(new Parameter("p_resource_work_unit_from",resourceWorkUnitFrom));
				statement.Parameters.Add(new Parameter("p_resource_work_unit_to",resourceWorkUnitTo));

				IDbCommand cmd = statement.Command;
				cmd .Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(reportsDataSet);
			}
			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to obtain Resource Allocations Detail data",ex);
			}
			finally
			{
				if(conn != null )
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}

			return reportsDataSet;
		}

		/// <summary>
		/// Takes a month range and a single work-unit range, passed as the from and to pairs below.
		/// </summary>
		public DataSet GetReportResourceProductivity(DateTime monthFrom, DateTime monthTo, 
			string workUnitFrom, string workUnitTo)
		{
			#region variable declaration
			IDbConnection conn = null;
			DataSet reportsDataSet = new DataSet();
			#endregion
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement statement  = new StoredProcStatement ("srvma_rc_resource_productivity");

				statement.Parameters.Add(new Parameter("p_month_from",monthFrom));
				statement.Parameters.Add(new Parameter("p_month_to",monthTo));
				statement.Parameters.Add(new Parameter("p_work_unit_from",workUnitFrom));
				statement.Parameters.Add(new Parameter("p_work_unit_to",workUnitTo));

				IDbCommand cmd = statement.Command;
				cmd .Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(reportsDataSet);
			}
			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to obtain Resource Productivity data",ex);
			}
			finally
			{
				if(conn != null )
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}

			return reportsDataSet;
		}

		/// <summary>
		/// Summary counterpart of the allocations detail query: it takes a month range instead of a
		/// single month, alongside the same matter and resource work-unit ranges.
		/// </summary>
		public DataSet GetReportResourceAllocationsSummary(DateTime monthFrom, DateTime monthTo,
			string matterWorkUnitFrom, string matterWorkUnitTo, string resourceWorkUnitFrom, 
			string resourceWorkUnitTo)
		{
			#region variable declaration
			IDbConnection conn = null;
			DataSet reportsDataSet = new DataSet();
			#endregion
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement statement  = new StoredProcStatement 
					("srvma_rc_matter_value_resource_allocations_summary");

				statement.Parameters.Add(new Parameter("p_month_from",monthFrom));
				statement.Parameters.Add(new Parameter("p_month_to",monthTo));
				statement.Parameters.Add(new Parameter("p_matter_work_unit_from",matterWorkUnitFrom));
				statement.Parameters.Add(new Parameter("p_matter_work_unit_to",matterWorkUnitTo));
				statement.Parameters.Add(new Parameter("p_resource_work_unit_from",resourceWorkUnitFrom));
				statement.Parameters.Add(new Parameter("p_resource_work_unit_to",resourceWorkUnitTo));

				IDbCommand cmd = statement.Command;
				cmd .Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// As in the other untyped queries, whatever result sets the procedure returns
				// become default-named tables in the returned DataSet.
				adapter.Fill(reportsDataSet);
			}
			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to obtain Resource Allocations Summary data",ex);
			}
			finally
			{
				if(conn != null )
					if(conn.State.Equals(ConnectionState.Open))
						conn.Close();
			}

			return reportsDataSet;
		}
	}
}
