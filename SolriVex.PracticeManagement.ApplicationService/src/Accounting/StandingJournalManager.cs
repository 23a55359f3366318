/*
 * Saves, deletes and reads standing journal headers and their transaction lines through stored
 * procedures, each public call on its own connection from SqlManager.CreateConnection(true). The
 * write methods walk a dataset's rows and make one procedure call per row on a single transaction.
 * They commit only after every call succeeds, so a failure rolls back the whole batch and is
 * rethrown as a ServiceException. The read methods fill one table of a new StandingJournalDataSet.
 * Three of them share usp_gl_getStdgJrnlHdr, choose the lookup with p_type and pass DBNull for the
 * selector arguments they do not use. Every method closes an open connection in finally.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
	/// <summary>
	/// Accounting Manager classes.
	/// </summary>
	public class StandingJournalManager : MarshalByRefObject
	{
		#region UpdateJournal
		/// <summary>
		/// Writes every added or modified Journal row through gsp_gl_glsh_Update, then every added
		/// or modified Transactions row through gsp_gl_glsjt_Update, all in one transaction, so
		/// either all rows of both tables are saved or none are. Removals go through
		/// DeleteStandardJournal and DeleteStandardTransaction with a DeleteDataSet instead.
		/// </summary>
		public  void UpdateJournal(SolriVex.PracticeManagement.DataSets.StandingJournalDataSet ds, string actUser)
		{
			string eMsg="";
			string tableName="";
			string action="";
			IDbCommand cmd = null;
			IDbConnection connection = null;
			IDbTransaction transaction = null;
			StoredProcStatement statement=new StoredProcStatement();
			try
			{
				connection = SqlManager.CreateConnection( true );
				transaction= connection.BeginTransaction();

				foreach(DataRow row in ds.Journal.Rows)
				{
					switch(row.RowState)
					{
						case DataRowState.Added:
							action="Add";
							break;
						case DataRowState.Modified:
							action="Modify";
							break;
						default:
							// Any other state, such as Unchanged or Deleted, is skipped; reading a
							// deleted row's fields would throw, so such rows must not reach the
							// parameter code below.
							continue;
					}
					SolriVex.PracticeManagement.DataSets.StandingJournalDataSet.JournalRow journRow=(SolriVex.PracticeManagement.DataSets.StandingJournalDataSet.JournalRow)row;

					// A new statement is built for every row so the previous row's parameters are
					// not carried over.
					statement=new StoredProcStatement("gsp_gl_glsh_Update");				
					statement.Parameters.Add(new Parameter("p_action"			, action));
					statement.Parameters.Add(new Parameter("p_glsh_act_date"	, journRow.glsh_act_date));
					// The header's audit user comes from actUser, not from the row, whereas the
					// transaction lines below use each row's own glsjt_act_user.
					statement.Parameters.Add(new Parameter("p_glsh_act_user"	, actUser));
					statement.Parameters.Add(new Parameter("p_glsh_amountc"		, journRow.glsh_amountc));
					statement.Parameters.Add(new Parameter("p_glsh_amountd"		, journRow.glsh_amountd));
					statement.Parameters.Add(new Parameter("p_glsh_basis"		, journRow.glsh_basis));
					// The four date columns may be null, and a typed dataset property throws
					// StrongTypingException when read on a null value, so each one is checked
					// first and sent as DBNull. The other columns are read directly, so a null in
					// any of them throws; because StrongTypingException is a DataException, the
					// catch below then rolls back the whole save.
					if(journRow.Isglsh_date_fiNull())
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_fi"		, DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_fi"		, journRow.glsh_date_fi));
					}
					if(journRow.Isglsh_date_lcNull())
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_lc"		, DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_lc"		, journRow.glsh_date_lc));
					}
					if(journRow.Isglsh_date_reNull())
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_re"		, DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_re"		, journRow.glsh_date_re));
					}
					if(journRow.Isglsh_date_stNull())
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_st"		, DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_glsh_date_st"		, journRow.glsh_date_st));
					}
					statement.Parameters.Add(new Parameter("p_glsh_freq"		, journRow.glsh_freq));
					statement.Parameters.Add(new Parameter("p_glsh_freq_ind"	, journRow.glsh_freq_ind));
					statement.Parameters.Add(new Parameter("p_glsh_id"			, journRow.glsh_ID));
					statement.Parameters.Add(new Parameter("p_glsh_jrnl_no"		, journRow.glsh_jrnl_no));
					statement.Parameters.Add(new Parameter("p_glsh_nar"			, journRow.glsh_nar));
					statement.Parameters.Add(new Parameter("p_glsh_ref_no"		, journRow.glsh_ref_no));
					statement.Parameters.Add(new Parameter("p_glsh_remarks"		, journRow.glsh_remarks));
					cmd=statement.Command;
					cmd.Connection=connection;
					cmd.Transaction=transaction;
					SqlManager.ExecuteNonQuery(cmd);
				}

				// Lines are written after all headers on the same transaction, so a line that
				// belongs to a new header is sent only after that header's call has run.
				foreach(DataRow row in ds.Transactions.Rows)
				{
					switch(row.RowState)
					{
						case DataRowState.Added:
							action="Add";
							break;
						case DataRowState.Modified:
							action="Modify";
							break;
						default:
							continue;
					}
					SolriVex.PracticeManagement.DataSets.StandingJournalDataSet.TransactionsRow transRow=(SolriVex.PracticeManagement.DataSets.StandingJournalDataSet.TransactionsRow)row;

					statement=new StoredProcStatement("gsp_gl_glsjt_Update");				
					statement.Parameters.Add(new Parameter("p_action"			, action));
					statement.Parameters.Add(new Parameter("p_glsjt_acct_no"	, transRow.glsjt_acct_no));
					statement.Parameters.Add(new Parameter("p_glsjt_act_date"	, transRow.glsjt_act_date));
					statement.Parameters.Add(new Parameter("p_glsjt_act_user"	, transRow.glsjt_act_user));
					statement.Parameters.Add(new Parameter("p_glsjt_amount"		, transRow.glsjt_amount));
					statement.Parameters.Add(new Parameter("p_glsjt_id"			, transRow.glsjt_ID));
					statement.Parameters.Add(new Parameter("p_glsjt_jrnl_no"	, transRow.glsjt_jrnl_no));
					statement.Parameters.Add(new Parameter("p_glsjt_mv_code"	, transRow.glsjt_mv_code));
					cmd=statement.Command;
					cmd.Connection=connection;
					cmd.Transaction=transaction;
					SqlManager.ExecuteNonQuery(cmd);
				}
				// Commit comes only after both loops finish; a dataset with no added or modified
				// rows commits an empty transaction.
				transaction.Commit();
			}
			catch(SystemException sysE)
			{
				// Rollback failures, including a null transaction when the connection could not be
				// opened, are swallowed so that the original exception is the one wrapped.
				try{transaction.Rollback();}catch{}
				eMsg += "StandingJournalManager.updateStandardJrnl: Unable to update "
					+ tableName + " Table.\n";
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(eMsg, sysE );
			}
			finally
			{
				if( connection != null )
				{
					if(connection.State.Equals(ConnectionState.Open ) )
					{
						connection.Close();
					}
				}
			}
		}
		#endregion

		#region DeleteStandardJournal
		/// <summary>
		/// Deletes one standing journal header per DeleteRow through gsp_gl_glsh_Delete, sending
		/// the row's act_date and act_user with its id. All rows share one transaction, and an
		/// empty Delete table commits without calling the procedure.
		/// </summary>
		public  void DeleteStandardJournal(SolriVex.PracticeManagement.DataSets.DeleteDataSet dds)
		{
			string eMsg="";
			IDbCommand cmd = null;
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection( true );
				transaction= connection.BeginTransaction();

				foreach(SolriVex.PracticeManagement.DataSets.DeleteDataSet.DeleteRow row in dds.Delete.Rows)
				{
					StoredProcStatement statement=new StoredProcStatement("gsp_gl_glsh_Delete");
					statement.Parameters.Add(new Parameter("p_action"			, "Delete"	));
					statement.Parameters.Add(new Parameter("p_glsh_act_date"	, row.act_date	));
					statement.Parameters.Add(new Parameter("p_glsh_act_user"	, row.act_user	));
					statement.Parameters.Add(new Parameter("p_glsh_id"			, row.id	));
					cmd=statement.Command;
					cmd.Connection=connection;
					cmd.Transaction=transaction;
					SqlManager.ExecuteNonQuery(cmd);
				}
				transaction.Commit();
			}
			catch(DataException dE)
			{
				try{transaction.Rollback();}catch{}
				eMsg += "StandingJournalManager.DeleteStandardJournal: Unable to delete Standard Journal.\n";
				throw new ServiceException(eMsg, dE);
			}
			catch (SystemException sysE)
			{
				try{transaction.Rollback();}catch{}
				eMsg += "StandingJournalManager.DeleteStandardJournal: Unable to delete Standard Journal.\n";
				throw new ServiceException(eMsg, sysE);
			}
			finally
			{
				if(connection!=null)
				{
					if(connection.State.Equals(ConnectionState.Open))
					{
						connection.Close();
					}
				}
			}
		}
		#endregion

		#region DeleteStandardTransaction
		/// <summary>
		/// Follows the same pattern as DeleteStandardJournal, but each DeleteRow id names a
		/// transaction line, removed through gsp_gl_glsjt_Delete; all rows share one transaction.
		/// </summary>
		public  void DeleteStandardTransaction(SolriVex.PracticeManagement.DataSets.DeleteDataSet dds)
		{
			IDbConnection connection = null;
			IDbCommand cmd = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection( true );
				transaction= connection.BeginTransaction();

				foreach(SolriVex.PracticeManagement.DataSets.DeleteDataSet.DeleteRow row in dds.Delete.Rows)
				{
					StoredProcStatement statement=new StoredProcStatement("gsp_gl_glsjt_Delete");
					statement.Parameters.Add(new Parameter("p_action"			, "Delete"	));
					statement.Parameters.Add(new Parameter("p_glsjt_act_date"	, row.act_date	));
					statement.Parameters.Add(new Parameter("p_glsjt_act_user"	, row.act_user	));
					statement.Parameters.Add(new Parameter("p_glsjt_id"			, row.id	));
					cmd=statement.Command;
					cmd.Connection=connection;
					cmd.Transaction=transaction;
					SqlManager.ExecuteNonQuery(cmd);
				}
				transaction.Commit();
			}
			catch(DataException sqlE)
			{
				try{transaction.Rollback();}catch{}
				string eMsg ="";
				eMsg += "StandingJournalManager.DeleteStandardTransaction: Unable to delete Standard Journal Transaction.\n";
				throw new ServiceException(eMsg, sqlE);
			}
			catch (SystemException esE)
			{
				try{transaction.Rollback();}catch{}
				string dMsg="StandingJournalManager.deleteStandardJrnlTrans: Unable to delete record from Standard Journal Transactions Table.\n";
				throw new ServiceException(dMsg, esE);
			}
			finally
			{
				if(connection!=null)
				{
					if(connection.State.Equals(ConnectionState.Open))
					{
						connection.Close();
					}
				}
			}
		}
		#endregion

		#region GetAllStandardJournals
		/// <summary>
		/// Returns the header list chosen with p_type ALL, with maxRecords passed to the procedure
		/// as the row cap; only the Journal table is filled, so the returned Transactions table
		/// stays empty.
		/// </summary>
		public  SolriVex.PracticeManagement.DataSets.StandingJournalDataSet GetAllStandardJournals(int maxRecords)
		{
			SolriVex.PracticeManagement.DataSets.StandingJournalDataSet dataSet=new SolriVex.PracticeManagement.DataSets.StandingJournalDataSet();
			IDbConnection c = null;
			IDbCommand cmd = null;
			try
			{
				c = SqlManager.CreateConnection( true );
				StoredProcStatement stm=new StoredProcStatement("usp_gl_getStdgJrnlHdr");
				stm.Parameters.Add(new Parameter("p_type"		, "ALL"	));
				stm.Parameters.Add(new Parameter("p_jrnl_no"	, DBNull.Value));
                stm.Parameters.Add(new Parameter("p_next_review", DBNull.Value));
				stm.Parameters.Add(new Parameter("p_max_records", maxRecords	));
				cmd=stm.Command;
				cmd.Connection=c;

				DbDataAdapter sqlDA = SqlManager.CreateDataAdapter( cmd );
				sqlDA.Fill(dataSet.Journal );
			}
			catch ( System.SystemException systemException )
			{
				string eMsg = "";
				eMsg += "StandingJournalManager.GetAllStandardJournals: Unable to obtain Standard Journal records.\n";
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(eMsg, systemException );
			}
			finally
			{
				if( c != null )
				{
					if( c.State.Equals(System.Data.ConnectionState.Open ) )
					{
						c.Close();
					}
				}
			}
			return dataSet;
		}
		#endregion

		#region GetTransactions
		/// <summary>
		/// Fills only the Transactions table with the lines of one journal number; the Journal
		/// table of the result is left empty, so a caller that needs both calls this and a header
		/// lookup.
		/// </summary>
		public  SolriVex.PracticeManagement.DataSets.StandingJournalDataSet GetTransactions(string journalNo)
		{
			SolriVex.PracticeManagement.DataSets.StandingJournalDataSet dataSet=new SolriVex.PracticeManagement.DataSets.StandingJournalDataSet();
			IDbConnection c = null;
			IDbCommand cmd = null;
			try
			{
				c = SqlManager.CreateConnection( true );
				StoredProcStatement stm=new StoredProcStatement("usp_gl_getStdgJrnlTrans");
				stm.Parameters.Add(new Parameter("p_jrnl_no"	, journalNo	));
				cmd=stm.Command;
				cmd.Connection=c;

				DbDataAdapter sqlDA = SqlManager.CreateDataAdapter( cmd );
				sqlDA.Fill(dataSet.Transactions );
			}
			catch ( System.SystemException systemException )
			{
				string eMsg = "";
				eMsg += "StandingJournalManager.GetAllStandardJournals: Unable to obtain Standard Journal records.\n";
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(eMsg, systemException );
			}
			finally
			{
				if( c != null )
				{
					if( c.State.Equals(System.Data.ConnectionState.Open ) )
					{
						c.Close();
					}
				}
			}
			return dataSet;
		}
		#endregion

		#region GetStandardJournal
		/// <summary>
		/// Looks up headers for one journal number with p_type JOURNAL; when the procedure yields
		/// no rows, an empty Journal table is returned rather than an error.
		/// </summary>
		public  SolriVex.PracticeManagement.DataSets.StandingJournalDataSet GetStandardJournal(string jrnlNo, int maxRecords)
		{
			SolriVex.PracticeManagement.DataSets.StandingJournalDataSet dataSet=new SolriVex.PracticeManagement.DataSets.StandingJournalDataSet();
			IDbConnection c = null;
			try
			{
				c = SqlManager.CreateConnection( true );
				StoredProcStatement stm=new StoredProcStatement("usp_gl_getStdgJrnlHdr");
				stm.Parameters.Add(new Parameter("p_type", "JOURNAL") );
				stm.Parameters.Add(new Parameter("p_jrnl_no", jrnlNo));
                stm.Parameters.Add(new Parameter("p_next_review", DBNull.Value));
				stm.Parameters.Add(new Parameter("p_max_records", maxRecords) );
				IDbCommand cmd=stm.Command;
				cmd.Connection=c;

				DbDataAdapter sqlDA = SqlManager.CreateDataAdapter( cmd );
				sqlDA.Fill(dataSet.Journal );
			}
			catch ( System.SystemException systemException )
			{
				string eMsg = "";
				eMsg += "StandingJournalManager.GetStandardJournal: Unable to obtain Standard Journal.\n";
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(eMsg, systemException );
			}
			finally
			{
				if( c != null )
				{
					if( c.State.Equals(System.Data.ConnectionState.Open ) )
					{
						c.Close();
					}
				}
			}
			return dataSet;
		}
		#endregion

		#region GetStandardJournal
		/// <summary>
		/// This overload selects headers by review date with p_type NEXTREVIEW; the procedure makes
		/// the comparison against nextReview and applies maxRecords.
		/// </summary>
		public  SolriVex.PracticeManagement.DataSets.StandingJournalDataSet GetStandardJournal(DateTime nextReview, int maxRecords)
		{
			SolriVex.PracticeManagement.DataSets.StandingJournalDataSet dataSet=new SolriVex.PracticeManagement.DataSets.StandingJournalDataSet();
			IDbConnection c = null;
			IDbCommand cmd = null;
			try
			{
				c = SqlManager.CreateConnection( true );
				StoredProcStatement stm=new StoredProcStatement("usp_gl_getStdgJrnlHdr");
				stm.Parameters.Add(new Parameter("p_type"		, "NEXTREVIEW"	));
				stm.Parameters.Add(new Parameter("p_jrnl_no"	, DBNull.Value));
				stm.Parameters.Add(new Parameter("p_next_review", nextReview	));
				stm.Parameters.Add(new Parameter("p_max_records", maxRecords	));
				cmd=stm.Command;
				cmd.Connection=c;	

				DbDataAdapter sqlDA = SqlManager.CreateDataAdapter( cmd );
				sqlDA.Fill(dataSet.Journal );
			}
			catch ( System.SystemException systemException )
			{
				string eMsg = "";
				eMsg += "StandingJournalManager.GetStandardJournal: Unable to obtain Standard Journal from the database.\n";
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(eMsg, systemException );
			}
			finally
			{
				if( c != null )
				{
					if( c.State.Equals(System.Data.ConnectionState.Open ) )
					{
						c.Close();
					}
				}
			}
			return dataSet;
		}
		#endregion

		#region ValidateJournalNo
		/// <summary>
		/// Returns true when usp_gl_validateJournalNo yields at least one row, whatever that row
		/// holds, and false for zero rows; the procedure alone decides what a returned row means.
		/// </summary>
		public  bool ValidateJournalNo(string journalNo)
		{
			bool retVal=false;
			IDbConnection c = null;
			DataTable dataSet=new DataTable();
			try
			{
				c = SqlManager.CreateConnection( true );
				StoredProcStatement stm=new StoredProcStatement("usp_gl_validateJournalNo");
				stm.Parameters.Add(new Parameter("p_jrnl_no", journalNo) );
				IDbCommand cmd=stm.Command;
				cmd.Connection=c;	

				DbDataAdapter sqlDA = SqlManager.CreateDataAdapter( cmd );
				sqlDA.Fill(dataSet );
				if(dataSet.Rows.Count>0)
				{
					retVal=true;
				}
			}
			catch ( System.SystemException systemException )
			{
				throw new  SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to validate Journal No"	, systemException );
			}
			finally
			{
				if( c != null )
				{
					if( c.State.Equals(System.Data.ConnectionState.Open ) )
					{
						c.Close();
					}
				}
			}
			return retVal;
		}
		#endregion
	}
}
