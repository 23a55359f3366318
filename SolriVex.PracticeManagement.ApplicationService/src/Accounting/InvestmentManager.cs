/*
 * Writes investment history and journal changes, and reads investment statement data, through
 * stored procedures on a connection that SqlManager.CreateConnection(true) makes for each public
 * call. Each write opens a transaction, runs its procedure calls on that transaction and commits.
 * A SystemException triggers a rollback and is rethrown wrapped in a ServiceException. The
 * internal overloads take an existing transaction, so callers can batch them with other work and
 * keep commit and rollback to themselves. The two withholding tax report methods only forward to a
 * new NZ_WT_ReportGenerator.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
	/// <summary>
	/// Manager class for the Investment Register.
	/// </summary>
	public class InvestmentManager : MarshalByRefObject
	{
        public InvestmentManager()
        {
        }

		/// <summary>
		/// Runs the internal overload inside a transaction of its own, so the single
		/// srvcm_investupd call either commits or is rolled back.
		/// </summary>
		public   void UpdateTransaction(string Action, int ID, string Details, DateTime Date, string UserID)
		{
			IDbConnection c=null;
			IDbTransaction tran=null;
			try
			{
				c = SqlManager.CreateConnection( true );
				tran= c.BeginTransaction();  

				UpdateTransaction(Action, ID, Details, Date, UserID, tran);

				tran.Commit();
			}
			catch ( System.SystemException systemException )
			{
				// The empty inner catch stops a failed rollback, or a tran that is still null
				// because the connection or transaction could not be created, from hiding the
				// exception that is wrapped below.
				try{tran.Rollback();}catch{}
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to update Investment Journal transaction details"	, systemException );
			}
			finally
			{
				if( c != null && c.State.Equals(System.Data.ConnectionState.Open ) )
				{
					c.Close();
				}
			}
		}

		/// <summary>
		/// Sends the action, id, narrative, date and user to srvcm_investupd on the caller's
		/// transaction and that transaction's connection; it neither commits nor rolls back, so the
		/// outcome belongs to the caller.
		/// </summary>
		internal  void UpdateTransaction(string Action, int ID, string Narrative, DateTime Date, string UserID, IDbTransaction tran)
		{
			StoredProcStatement stm=new StoredProcStatement("srvcm_investupd");
			stm.Parameters.Add(new Parameter("w_action"	, Action));
			stm.Parameters.Add(new Parameter("w_id"			, ID));
			stm.Parameters.Add(new Parameter("w_nar"		, Narrative));
			stm.Parameters.Add(new Parameter("w_date"		, Date));
			stm.Parameters.Add(new Parameter("w_login_user", UserID));

			IDbCommand cmd=stm.Command;
			cmd.Connection=tran.Connection;
			cmd.Transaction=tran;
			SqlManager.ExecuteNonQuery(cmd);
		}


		/// <summary>
		/// Allocates one journal number with the IJ prefix, stamps it on every added or modified
		/// History row, saves those rows and returns the number; the numbering call is given the
		/// same transaction as the save.
		/// </summary>
		public   string SaveInvestmentJournal(InvestmentRegisterDataSet ds)
		{
			string JournalNo="";
			IDbConnection c=null;
			IDbTransaction tran=null;
			try
			{
				c = SqlManager.CreateConnection( true );
				tran= c.BeginTransaction();

				JournalManager manager = new JournalManager();
				JournalNo=manager.GetNextJournalNo("IJ", tran );
				foreach(InvestmentRegisterDataSet.HistoryRow row in ds.History.Rows)
				{
						if(row.RowState==DataRowState.Added || row.RowState==DataRowState.Modified)
						{
							// Stamping happens on the caller's dataset before GetChanges, so the
							// copied rows carry the number; the caller's rows keep it even if the
							// save later fails, because nothing here undoes the assignment or
							// calls AcceptChanges.
							row.cmih_jrnl_no=JournalNo;
						}
				}
	
				InvestmentRegisterDataSet changes = (InvestmentRegisterDataSet)ds.GetChanges(DataRowState.Added | DataRowState.Modified);
				// GetChanges returns null when no row is added or modified; the journal number is
				// then still allocated and returned, but no row is written.
				if(changes != null)
				{
					UpdateJournal(changes, tran );
				}

				tran.Commit();
			}
			catch ( System.SystemException systemException )
			{
				try{tran.Rollback();}catch{}
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to save the investment journal"	, systemException );
			}
			finally
			{
				if( c != null  )
				{
					c.Close();
				}
			}
			return JournalNo;
		}

		/// <summary>
		/// Calls gsp_ma_cmih_Update once for each History row on the given transaction. Any row not
		/// in the Added state is sent as Modify, so callers should pass only added or modified
		/// rows, as SaveInvestmentJournal does through GetChanges.
		/// </summary>
		internal  void UpdateJournal(InvestmentRegisterDataSet ds, IDbTransaction tran)
		{
			IDbCommand cmd = null;
			foreach(InvestmentRegisterDataSet.HistoryRow cmih in ds.History.Rows)
			{
				// A new statement is built for each row so the previous row's parameters are not
				// carried over.
				StoredProcStatement stm=new StoredProcStatement("gsp_ma_cmih_Update");
				if (cmih.RowState.Equals(DataRowState.Added))
				{
					stm.Parameters.Add(new Parameter("p_action"			, "Add"));
				}
				else
				{
					stm.Parameters.Add(new Parameter("p_action"			, "Modify"));
				}
				stm.Parameters.Add(new Parameter("p_cmih_act_dat"	, cmih.cmih_act_dat));
				stm.Parameters.Add(new Parameter("p_cmih_act_usr"	, cmih.cmih_act_usr));
				stm.Parameters.Add(new Parameter("p_cmih_amount"	, cmih.cmih_amount));
				stm.Parameters.Add(new Parameter("p_cmih_audit_no"	, cmih.cmih_audit_no));
				stm.Parameters.Add(new Parameter("p_cmih_bal"		, cmih.cmih_bal));
				stm.Parameters.Add(new Parameter("p_cmih_date"		, cmih.cmih_date));
				stm.Parameters.Add(new Parameter("p_cmih_details"	, cmih.cmih_details));
				stm.Parameters.Add(new Parameter("p_cmih_id"		, cmih.cmih_ID));
				stm.Parameters.Add(new Parameter("p_cmih_jrnl_no"	, cmih.cmih_jrnl_no));
				stm.Parameters.Add(new Parameter("p_cmih_matter"	, cmih.cmih_matter));
				stm.Parameters.Add(new Parameter("p_cmih_min"		, cmih.cmih_min));
				stm.Parameters.Add(new Parameter("p_cmih_pno"		, cmih.cmih_pno));
				stm.Parameters.Add(new Parameter("p_cmih_ref_no"	, cmih.cmih_ref_no));
				stm.Parameters.Add(new Parameter("p_cmih_tr_type"	, cmih.cmih_tr_type));
				stm.Parameters.Add(new Parameter("p_cmih_ybd"		, cmih.cmih_ybd));
				stm.Parameters.Add(new Parameter("p_cmih_authorised_by"	, cmih.cmih_authorised_by));
				stm.Parameters.Add(new Parameter("p_cmih_db_acct"	, cmih.cmih_db_acct));
				stm.Parameters.Add(new Parameter("p_cmih_db_name"	, cmih.cmih_db_name));
				stm.Parameters.Add(new Parameter("p_cmih_credited"	, cmih.cmih_credited));
				stm.Parameters.Add(new Parameter("p_cmih_print"		, cmih.cmih_print));
				cmd=stm.Command;
				cmd.Connection=tran.Connection;
				cmd.Transaction=tran;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}


		/// <summary>
		/// Reads statement rows for one investment into the FormData table of a new FormsDataSet;
		/// no transaction is opened because nothing is written.
		/// </summary>
		public FormsDataSet PrintInvestmentStatement(int id)
		{
			IDbConnection c = null;
			FormsDataSet reportDataSet = new FormsDataSet();
			try
			{
				c = SqlManager.CreateConnection( true );

				StoredProcStatement stm=new StoredProcStatement("srvcm_cmpitr");
				stm.Parameters.Add(new Parameter("w_option", "S"	));
				stm.Parameters.Add(new Parameter("w_id"		, id	));
				// Both date bounds are sent as DBNull, so the procedure receives no date range for
				// this statement.
				stm.Parameters.Add(new Parameter("w_daf"	, DBNull.Value));
				stm.Parameters.Add(new Parameter("w_dat"	, DBNull.Value));
				stm.Parameters.Add(new Parameter("w_type"	, "A"	));

				IDbCommand cmd=stm.Command;
				cmd.Connection=c;

				DbDataAdapter sqlDA = SqlManager.CreateDataAdapter( cmd );
				sqlDA.Fill(reportDataSet.FormData );
			}
			catch ( System.SystemException systemException )
			{
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to obtain statement data"	, systemException );
			}
			finally
			{
				if( c != null && c.State.Equals(System.Data.ConnectionState.Open ) )
				{
					c.Close();
				}
			}
			return reportDataSet;
		}

		/// <summary>
		/// Calls the same srvcm_investupd procedure as UpdateTransaction, in a transaction of its
		/// own, with an empty narrative and today's date; the Action value passed through decides
		/// what the procedure does.
		/// </summary>
		public void IncludeExcludeInvestment(string Action, int ID, string UserID) 
		{
			string eMsg="";
			IDbConnection c=null;
			IDbTransaction tran=null;
			IDbCommand cmd = null;
			try
			{
				c = SqlManager.CreateConnection( true );
				tran= c.BeginTransaction();  

				StoredProcStatement stm=new StoredProcStatement("srvcm_investupd");
				stm.Parameters.Add(new Parameter("w_action"	, Action));
				stm.Parameters.Add(new Parameter("w_id"			, ID));
				stm.Parameters.Add(new Parameter("w_nar"		, ""));
				stm.Parameters.Add(new Parameter("w_date"		, DateTime.Today));
				stm.Parameters.Add(new Parameter("w_login_user", UserID));
				cmd=stm.Command;
				cmd.Connection=c;
				cmd.Transaction=tran;
				SqlManager.ExecuteNonQuery(cmd);

				tran.Commit();
			}
			catch(SystemException sysE)
			{
				try{tran.Rollback();}catch{}
				eMsg += "JournalManager.IncludeExcludeInvestment: Unable to update Investment History.\n";
				throw new ServiceException(eMsg, sysE);
			}
			finally
			{
				if(c!=null)
				{
					if(c.State.Equals(ConnectionState.Open))
					{
						c.Close();
					}
				}
			}
		}

        /// <summary>
        /// Forwards to a fresh NZ_WT_ReportGenerator, with contact defaulting to an empty string
        /// and originalQuery to true; the arguments are reordered so that contact and originalQuery
        /// come before the date range.
        /// </summary>
        public DataSet GenerateNZ_RWT_Report(bool originalFormat, DateTime dateFrom, DateTime dateTo, string contact = "", bool originalQuery = true)
        {
            NZ_WithholdingTax.NZ_WT_ReportGenerator gen = new NZ_WithholdingTax.NZ_WT_ReportGenerator();
            return gen.GenerateRWTReport(originalFormat, contact, originalQuery, dateFrom, dateTo);
        }

        /// <summary>
        /// Works like GenerateNZ_RWT_Report but calls GenerateNRWTReport, with the same defaults
        /// and argument order.
        /// </summary>
        public DataSet GenerateNZ_NRWT_Report(bool originalFormat, DateTime dateFrom, DateTime dateTo, string contact = "", bool originalQuery = true)
        {
            NZ_WithholdingTax.NZ_WT_ReportGenerator gen = new NZ_WithholdingTax.NZ_WT_ReportGenerator();
            return gen.GenerateNRWTReport(originalFormat, contact, originalQuery, dateFrom, dateTo);
        }
	}
}
