/*
 * Wraps the debtor-ledger stored procedures in one remotable class. Each public method gets a
 * connection from SqlManager and builds a StoredProcStatement with named parameters. It then
 * either fills one table of a typed DataSet through a data adapter, or runs a non-query. Reads run
 * without a transaction, and most writes begin one that commits at the end or rolls back in the
 * catch. DeleteInstallment, ReverseMatterBill and Refund run without one. The internal
 * UpdateDebtorsJournal and the private AmendBillingEntity take the caller's transaction, so a
 * public wrapper or SaveDebtorsJournal can join several steps under one commit. Most methods
 * rewrap SystemException as ServiceException; the two journal saves catch the ServiceException the
 * internal overload throws, and every public method closes its connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger;
using SolriVex.PracticeManagement.ApplicationService.Utilities;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
	/// <summary>
	/// Debtor-ledger service. Every public call opens its own connection, runs stored procedures
	/// and closes the connection before returning. Deriving from MarshalByRefObject lets remoting
	/// callers in another application domain call it through a proxy rather than receiving a copy.
	/// </summary>
	public class DebtorsManager : MarshalByRefObject
	{
		/// <summary>
		/// Statement rows for a range of entities. The MOP range is fixed from "" to "Z" and both
		/// day bounds are fixed at 0, so callers cannot narrow on those here.
		/// </summary>
		public FormsDataSet GetDebtorStatementData(string entityFrom, string entityTo,
			decimal val, DateTime dateTo, string option, DateTime dateFrom)
		{
			// Declared outside the try so the finally block can see it. It stays null if
			// CreateConnection throws, and the null check in finally relies on that. The same
			// pattern opens every public method below.
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				StoredProcStatement proc = new StoredProcStatement("srvcm_cmpcdsb");

				// The entity bounds, value, statement date and option pass through unchanged. What
				// w_value and w_option select is decided by the procedure, not here.
				proc.Parameters.Add(new Parameter("w_nof", 	entityFrom));
				proc.Parameters.Add(new Parameter("w_not", 	entityTo));
				proc.Parameters.Add(new Parameter("w_value",	val));
				proc.Parameters.Add(new Parameter("w_mc_date",	dateTo));
				proc.Parameters.Add(new Parameter("w_option",	option));
				proc.Parameters.Add(new Parameter("w_mopf", "" ));
				proc.Parameters.Add(new Parameter("w_mopt", "Z"));
				proc.Parameters.Add(new Parameter("w_no_daysf", 0));
				proc.Parameters.Add(new Parameter("w_no_dayst", 0));
				proc.Parameters.Add(new Parameter("w_dateFrom", dateFrom));

				// The command is bound to the connection before the adapter is built, so the fill
				// runs on the connection this method closes.
				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				// The adapter runs the procedure and loads its result rows into FormData. The same
				// read pattern repeats in every query method below.
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);
			}
			catch(SystemException ex)
			{
				// Only SystemException is wrapped. The original is kept as the inner exception, so
				// the database error still reaches the caller.
				throw new ServiceException("Unable to retrieve Debtors Statement data",ex);
			}
			finally
			{
				// The connection is closed only if it is open, so a failure inside
				// CreateConnection still reaches the catch without a second error here.
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			// Returned after finally has closed the connection. A filled DataSet holds its rows in
			// memory with no link to the connection, so the caller can use it afterwards.
			return myDataset;
		}

		/// <summary>
		/// Statement rows for one matter as of StatementDate, read through srvcm_cmpms. The string
		/// overload below covers a list of matters and uses a different procedure.
		/// </summary>
		public FormsDataSet GetDebtorsStatementData(int Matter,
			DateTime StatementDate)
		{
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				StoredProcStatement proc = new StoredProcStatement("srvcm_cmpms");

				proc.Parameters.Add(new Parameter("w_matter",	Matter));
				proc.Parameters.Add(new Parameter("w_mc_date",	StatementDate));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve Debtors Statement data",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Takes a list of matters passed as one string to the procedure. Its format is whatever
		/// srvcm_cmpmsm parses; this method does not split or check it.
		/// </summary>
		public FormsDataSet GetDebtorsStatementData(string matters,
			DateTime StatementDate)
		{
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				// A different procedure from the single-matter overload, with the list sent as
				// w_matter_list in place of w_matter.
				StoredProcStatement proc = new StoredProcStatement("srvcm_cmpmsm");

				proc.Parameters.Add(new Parameter("w_matter_list",	matters));
				proc.Parameters.Add(new Parameter("w_mc_date",		StatementDate));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve Debtors Statements data", ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Shares srvcm_cmpmois with GetItemisedStatementData. Only the option differs: "U" here,
		/// "A" there.
		/// </summary>
		public FormsDataSet GetOpenItemStatementData(int Matter)
		{
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);
		
				StoredProcStatement proc = new StoredProcStatement("srvcm_cmpmois");

				proc.Parameters.Add(new Parameter("w_matter",	Matter));
				proc.Parameters.Add(new Parameter("w_option",	"U"));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve Debtors Statement data",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Same procedure as GetOpenItemStatementData, but with option "A".
		/// </summary>
		public FormsDataSet GetItemisedStatementData(int Matter)
		{
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);
		
				StoredProcStatement proc = new StoredProcStatement("srvcm_cmpmois");

				proc.Parameters.Add(new Parameter("w_matter",	Matter));
				proc.Parameters.Add(new Parameter("w_option",	"A"));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve Debtors Statement data",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Reverses the bill named by Reference on one matter through srvcm_cmrmb. It is a single
		/// non-query with no transaction begun here, so nothing in this method groups it with other
		/// work.
		/// </summary>
		public void ReverseMatterBill(int Matter, string Reference, string UserID)
		{
			IDbConnection myConnection = null;
			IDbCommand	cmd = null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				StoredProcStatement proc = new StoredProcStatement("srvcm_cmrmb");

				proc.Parameters.Add(new Parameter("w_login_user",	UserID));
				proc.Parameters.Add(new Parameter("w_cma_matter",	Matter));
				proc.Parameters.Add(new Parameter("w_ref_no",		Reference));

				cmd = proc.Command;
				cmd.Connection = myConnection;

				// The call's return value is not used. Success simply means that no exception was
				// thrown.
				SqlManager.ExecuteNonQuery(cmd);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to reverse Matter Bill",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Applies one include or exclude action to a single ID inside its own transaction.
		/// </summary>
		public void IncludeExcludeTransaction(string Action, int ID, string Narrative, DateTime TranDate, string UserID)
		{
			// The connection, transaction and command are declared before the try, so the catch
			// and finally can reach whichever of them got created.
			IDbConnection myConnection = null;
			IDbTransaction txn = null;
			IDbCommand	cmd = null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
				// The transaction starts straight after the connection is created, which needs the
				// connection to be open at that point.
				txn = myConnection.BeginTransaction();

				StoredProcStatement proc = new StoredProcStatement("srvcm_debtorupd");

				proc.Parameters.Add(new Parameter("w_action",		Action));
				proc.Parameters.Add(new Parameter("w_id",			ID));
				proc.Parameters.Add(new Parameter("w_nar",			Narrative));
				proc.Parameters.Add(new Parameter("w_date",			TranDate));
				proc.Parameters.Add(new Parameter("w_login_user",	UserID));

				cmd = proc.Command;
				cmd.Connection = myConnection;
				// Binding the command to txn puts the update inside the transaction, so the
				// rollback below can undo it.
				cmd.Transaction = txn;

				SqlManager.ExecuteNonQuery(cmd);

				// Commit runs only after ExecuteNonQuery returns. An exception skips it and goes
				// to the catch.
				txn.Commit();
			}
			catch(SystemException ex)
			{
				// Rollback has its own try because txn is still null if CreateConnection or
				// BeginTransaction failed. The second error that then raises is swallowed, so the
				// ServiceException below carries the first one.
				try
				{
					txn.Rollback();
				}
				catch
				{
					// Do nothing
				}
				// The batch overload throws the same message, so the text alone does not show
				// which overload failed.
				throw new ServiceException("Unable to include/exclude Matter Bill",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Comma-separated form of the call above. Every ID runs in one transaction, so the batch
		/// commits whole or not at all.
		/// </summary>
		public void IncludeExcludeTransaction(string Action, string IDs, string Narrative, DateTime TranDate, string UserID)
		{
			IDbConnection myConnection = null;
			IDbTransaction txn = null;
			IDbCommand	cmd = null;

			try
			{
				// Only commas split the list. "3;8" stays one piece, and int.Parse throws
				// FormatException on it.
				char[] delim = {','};
				// Each piece is parsed with int.Parse, which accepts surrounding spaces. An empty
				// piece, as in "1,2,", raises FormatException; that is a SystemException, so the
				// whole batch rolls back.
				string[] idList = IDs.Split(delim);

				myConnection = SqlManager.CreateConnection(true);
				txn = myConnection.BeginTransaction();

				// Parsing happens inside the loop, after the transaction has begun. A bad ID found
				// late still undoes the updates already sent for earlier IDs.
				foreach (string item in idList)
				{
					// Example: IDs "3, 8,12" splits into "3", " 8" and "12", so the procedure is
					// called with 3, 8 and 12 in that order.
					int id = int.Parse(item);
					StoredProcStatement proc = new StoredProcStatement("srvcm_debtorupd");

					proc.Parameters.Add(new Parameter("w_action",		Action));
					proc.Parameters.Add(new Parameter("w_id",			id));
					proc.Parameters.Add(new Parameter("w_nar",			Narrative));
					proc.Parameters.Add(new Parameter("w_date",			TranDate));
					proc.Parameters.Add(new Parameter("w_login_user",	UserID));

					// A new command is built for each ID, but all of them share myConnection and
					// txn.
					cmd = proc.Command;
					cmd.Connection = myConnection;
					cmd.Transaction = txn;

					SqlManager.ExecuteNonQuery(cmd);
				}

				// Reached only after every ID has run, so one commit makes the whole list visible
				// at once.
				txn.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					// As in the single-ID overload, a null txn here throws, and that error is
					// ignored so the original failure is reported.
					txn.Rollback();
				}
				catch
				{
					// Do nothing
				}
				throw new ServiceException("Unable to include/exclude Matter Bill",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Reads what a receipt refund needs from srvcp_refund_rec's output parameters, not from
		/// its result rows. The reader is opened only to run the procedure, and closed before the
		/// outputs are read, as they are filled in only then.
		/// </summary>
		public ReceiptRefund GetRefundDetails(int Matter, string Bank, int ReceiptNo)
		{
			IDbConnection myConnection = null;
			IDbTransaction txn = null;
			// There is no using block, so the reader is closed explicitly straight after
			// execution.
			IDataReader reader;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
				txn = myConnection.BeginTransaction();

				StoredProcStatement proc = new StoredProcStatement("srvcp_refund_rec");

				proc.Parameters.Add(new Parameter("w_matter", Matter));
				proc.Parameters.Add(new Parameter("w_bank_no", Bank));
				proc.Parameters.Add(new Parameter("w_prec_no", ReceiptNo));
				// The sizes given here cap the string outputs. A longer value coming back from the
				// procedure would be cut to that length.
				proc.Parameters.Add(new Parameter("w_payc_client", "", ParameterDirection.Output, 9));
				proc.Parameters.Add(new Parameter("w_payc_payee", "", ParameterDirection.Output, 60));
				// The four currency outputs start at 0 with DbType.Currency and size 15. After the
				// call each is read back through the decimal converter.
				proc.Parameters.Add(new Parameter("w_i", 0, ParameterDirection.Output, DbType.Currency, 15));
				proc.Parameters.Add(new Parameter("w_d", 0, ParameterDirection.Output, DbType.Currency, 15));
				proc.Parameters.Add(new Parameter("w_f", 0, ParameterDirection.Output, DbType.Currency, 15));
				proc.Parameters.Add(new Parameter("w_g", 0, ParameterDirection.Output, DbType.Currency, 15));
				proc.Parameters.Add(new Parameter("w_bank_name", "", ParameterDirection.Output, 30));
				// w_chq_no is given no explicit DbType and is read back through the int converter.
				proc.Parameters.Add(new Parameter("w_chq_no", 0, ParameterDirection.Output, 15));
				proc.Parameters.Add(new Parameter("w_gl_acct", "", ParameterDirection.Output, 9));
				proc.Parameters.Add(new Parameter("w_verify_chq", "", ParameterDirection.Output, 1));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;
				cmd.Transaction = txn;

				reader = SqlManager.ExecuteReader(cmd);
				// The outputs are then looked up by their "@"-prefixed names. w_verify_chq is
				// compared after ToUpper, so "y" and "Y" both give true. The amounts go to
				// ReceiptRefund in the order d, f, g, i, with the interest output last.
				reader.Close();
				// The procedure returns the last cheque number used, and the refund takes the next
				// one. A last cheque of 1041 gives 1042; a null output becomes 0, so the refund
				// gets 1.
				var refund = new ReceiptRefund(
					ConvertOutputParameterValueToInt(GetOutputParameter(cmd, "@w_chq_no")) + 1,
					GetOutputParameterAsString(cmd, "@w_verify_chq").ToUpper() == "Y",
					GetOutputParameterAsString(cmd, "@w_payc_client"),
					GetOutputParameterAsString(cmd, "@w_payc_payee"),
					$"Refund of receipt: {ReceiptNo}",
					ConvertOutputParameterValueToDecimal(GetOutputParameter(cmd, "@w_d")),
					ConvertOutputParameterValueToDecimal(GetOutputParameter(cmd, "@w_f")),
					ConvertOutputParameterValueToDecimal(GetOutputParameter(cmd, "@w_g")),
					ConvertOutputParameterValueToDecimal(GetOutputParameter(cmd, "@w_i"))
					);

				// Commit comes after every conversion, so a FormatException from a converter rolls
				// the transaction back.
				txn.Commit();
				// The return sits inside the try, and the finally still closes the connection
				// before the caller gets the value.
				return refund;
			}
			catch(SystemException ex)
			{
				try
				{
					txn.Rollback();
				}
				catch
				{
					// Do nothing
				}
				throw new ServiceException("Unable to refund Matter Bill",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Maps DBNull to null so the converters below can treat "no value" as zero.
		/// </summary>
		static object GetOutputParameter(IDbCommand cmd, string parameterName)
		{
			// Looks the parameter up by name in the command's collection, which the
			// StoredProcStatement filled. The cast to IDataParameter gives access to Value.
			object result = ((IDataParameter)cmd.Parameters[parameterName]).Value;
			return result != DBNull.Value ? result : null;
		}

		static string GetOutputParameterAsString(IDbCommand cmd, string parameterName)
		{
			// Returns the ToString form of whatever GetOutputParameter yields, so a string output
			// comes back as its own text.
			return GetOutputParameter(cmd, parameterName).ToString();
		}

		/// <summary>
		/// A null output becomes 0. Any other value goes through its string form, so it must be
		/// text that decimal.Parse accepts.
		/// </summary>
		static decimal ConvertOutputParameterValueToDecimal(object value)
		{
			if (value == null) return decimal.Zero;

			// Example: an output of 125.50 becomes "125.50" and then 125.50m. ToString and Parse
			// both use the current culture, so the round trip matches on one thread.
			return decimal.Parse(value.ToString());
		}

		/// <summary>
		/// Same rule as the decimal converter: a null output becomes 0 and anything else is parsed
		/// from its string form.
		/// </summary>
		static int ConvertOutputParameterValueToInt(object value)
		{
			if (value == null) return 0;

			// Example: 1041 becomes "1041" and then 1041. Text holding a decimal point, such as
			// "1041.00", makes int.Parse throw FormatException.
			return int.Parse(value.ToString());
		}

		/// <summary>
		/// Posts a refund through srvcp_refund_rec_upd. The procedure runs whatever Method is, but
		/// the filled rows are returned only when Method is "Y" in any case.
		/// </summary>
		public FormsDataSet Refund(int Matter, string Bank, string Bill, string Method, DateTime TranDate,
									string Client, string Payee, string Details, decimal Interest,
									decimal Disbursements, decimal Fees, decimal GST, int Cheque,
									DateTime DueDate, string UserID, string Analysis = "",
									string Particulars = "", string Reference = "")
		{
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				StoredProcStatement proc = new StoredProcStatement("srvcp_refund_rec_upd");

				proc.Parameters.Add(new Parameter("w_login_user", UserID));
				proc.Parameters.Add(new Parameter("w_matter", Matter));
				proc.Parameters.Add(new Parameter("w_bank_no", Bank));
				proc.Parameters.Add(new Parameter("w_bill_no", Bill));
				// Method goes to the procedure as w_manual. After the call it is tested again to
				// decide whether the rows are returned.
				proc.Parameters.Add(new Parameter("w_manual", Method));
				proc.Parameters.Add(new Parameter("w_date", TranDate));
				proc.Parameters.Add(new Parameter("w_client", Client));
				proc.Parameters.Add(new Parameter("w_payee", Payee));
				proc.Parameters.Add(new Parameter("w_details", Details));
				proc.Parameters.Add(new Parameter("w_i", Interest));
				proc.Parameters.Add(new Parameter("w_d", Disbursements));
				proc.Parameters.Add(new Parameter("w_f", Fees));
				proc.Parameters.Add(new Parameter("w_g", GST));
				// Cheque is sent as given. GetRefundDetails supplies the last used number plus
				// one, and this method does not check it.
				proc.Parameters.Add(new Parameter("w_chq_no", Cheque));
				proc.Parameters.Add(new Parameter("w_due_date", DueDate));
				// Analysis, Particulars and Reference default to empty strings, so callers that
				// leave them out send "".
				proc.Parameters.Add(new Parameter("w_analysis", Analysis));
				proc.Parameters.Add(new Parameter("w_particulars", Particulars));
				proc.Parameters.Add(new Parameter("w_reference", Reference));

				IDbCommand cmd = proc.Command;
				// No transaction is begun here, unlike GetRefundDetails, so the posting is a
				// single call on its own connection.
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);

			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to update voucher",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			// When Method is anything other than "Y", the caller gets null even though the
			// procedure ran and its rows were filled.
			if(!Method.ToUpper().Equals("Y")) myDataset = null;
			// The ToUpper makes a lower-case "y" count as well, so the filled rows come back for
			// it. The connection is already closed by this point.
			return myDataset;
		}

		/// <summary>
		/// Lists every invoice for a matter in the MATTER-RECEIPT view. 9999999 stands in for "no
		/// limit" on the record count.
		/// </summary>
		public AccountsReceivableDataSet GetReceiptInvoices(int Matter)
		{
			// Fills UnpaidInvoices of AccountsReceivableDataSet. The GetInvoices family below
			// fills OpenItem of MatterInvoicesDataSet instead.
			AccountsReceivableDataSet ardataset = new AccountsReceivableDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoices");

				proc.Parameters.Add(new Parameter("p_by",				"MATTER-RECEIPT"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		Matter));
				// The billing entity is left as "" because p_by selects by matter.
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	""));
				proc.Parameters.Add(new Parameter("p_max_records",			9999999));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ardataset.UnpaidInvoices);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return ardataset;
		}

		/// <summary>
		/// Matter form: p_by "MATTER", the matter number and an empty billing entity, with
		/// MaxRecords sent as p_max_records.
		/// </summary>
		public MatterInvoicesDataSet GetInvoices(int Matter, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoices");

				proc.Parameters.Add(new Parameter("p_by",				"MATTER"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		Matter));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	""));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Debtor form of GetInvoices. The matter is sent as 0 and the billing entity carries the
		/// key, the reverse of the matter overload. The other MATTER/DEBTOR overload pairs below
		/// follow the same rule.
		/// </summary>
		public MatterInvoicesDataSet GetInvoices(string Debtor, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoices");

				proc.Parameters.Add(new Parameter("p_by",				"DEBTOR"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		0));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	Debtor));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Same parameters as GetInvoices(int, int), sent to the overdue procedure instead.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesOverdue(int Matter, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesOverdue");

				proc.Parameters.Add(new Parameter("p_by",				"MATTER"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		Matter));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	""));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Debtor form of the overdue query: matter 0 and the debtor as billing entity.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesOverdue(string Debtor, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesOverdue");

				proc.Parameters.Add(new Parameter("p_by",				"DEBTOR"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		0));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	Debtor));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Overdue invoices across a key range, filtered by MOP range, minimum balance, trust
		/// handling and days overdue. p_by is always "DEBTOR".
		/// </summary>
		public MatterInvoicesDataSet GetOverdueDebtorInvoices(string Type, string KeyFrom, string KeyTo,
			string MOPFrom, string MOPTo, decimal MinBalance, string IgnoreTrust, 
			int NoDaysOverdue, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetDebtorOverdueInvoices");

				proc.Parameters.Add(new Parameter("p_by",				"DEBTOR"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		0));
				proc.Parameters.Add(new Parameter("p_type",				Type));
				// The key and MOP ranges are sent as strings, so the procedure's comparison rules
				// decide which values fall inside them.
				proc.Parameters.Add(new Parameter("p_key_from",			KeyFrom));
				proc.Parameters.Add(new Parameter("p_key_to",			KeyTo));
				proc.Parameters.Add(new Parameter("p_mop_from",			MOPFrom));
				proc.Parameters.Add(new Parameter("p_mop_to",			MOPTo));
				proc.Parameters.Add(new Parameter("p_min_bal",			MinBalance));
				// IgnoreTrust is a string flag passed through unchanged. Its accepted values are
				// set by the procedure.
				proc.Parameters.Add(new Parameter("p_ignore_trust",		IgnoreTrust));
				proc.Parameters.Add(new Parameter("p_days_overdue",		NoDaysOverdue));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Adds p_moi_ref_no to the matter-keyed call, so the request is limited to invoices with
		/// that reference.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesByInvoiceNo(int Matter, string InvoiceNo, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesByInvoiceNo");

				proc.Parameters.Add(new Parameter("p_by",				"MATTER"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		Matter));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	""));
				proc.Parameters.Add(new Parameter("p_moi_ref_no",			InvoiceNo));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Debtor form of the reference lookup, with the same matter-0 rule.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesByInvoiceNo(string Debtor, string InvoiceNo, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesByInvoiceNo");

				proc.Parameters.Add(new Parameter("p_by",				"DEBTOR"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		0));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	Debtor));
				proc.Parameters.Add(new Parameter("p_moi_ref_no",			InvoiceNo));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Matter-keyed call to the in-credit procedure, filling OpenItem like the others.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesInCredit(int Matter, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesInCredit");

				proc.Parameters.Add(new Parameter("p_by",				"MATTER"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		Matter));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	""));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}


		/// <summary>
		/// Debtor form of the in-credit query.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesInCredit(string Debtor, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesInCredit");

				proc.Parameters.Add(new Parameter("p_by",				"DEBTOR"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		0));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	Debtor));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Matter-keyed call to the installment-status procedure.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesByInstallmentStatus(int Matter, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesByInstallmentStatus");

				proc.Parameters.Add(new Parameter("p_by",				"MATTER"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		Matter));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	""));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Debtor form of the installment-status query.
		/// </summary>
		public MatterInvoicesDataSet GetInvoicesByInstallmentStatus(string Debtor, int MaxRecords)
		{
			MatterInvoicesDataSet moidataset = new MatterInvoicesDataSet();
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
			
				StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_GetInvoicesByInstallmentStatus");

				proc.Parameters.Add(new Parameter("p_by",				"DEBTOR"));
				proc.Parameters.Add(new Parameter("p_moi_matter",		0));
				proc.Parameters.Add(new Parameter("p_moi_billing_entity",	Debtor));
				proc.Parameters.Add(new Parameter("p_max_records",			MaxRecords));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(moidataset.OpenItem);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Invoices by Debtor",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return moidataset;
		}

		/// <summary>
		/// Reads the installment rows for one matter and reference. UpdateInstallmentStatus can
		/// later write those rows back.
		/// </summary>
		public MatterInvoicesDataSet GetInstallment(int Matter, string ReferenceNo)
		{
			IDbConnection myConnection = null;
			MatterInvoicesDataSet myDataset = new MatterInvoicesDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);
		
				StoredProcStatement proc = new StoredProcStatement("usp_ma_ins_GetInstallment");

				proc.Parameters.Add(new Parameter("p_ins_matter",		Matter));
				proc.Parameters.Add(new Parameter("p_ins_ref_no",		ReferenceNo));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// Fills Installment, not OpenItem, although the DataSet type is the same one the
				// invoice queries use.
				adapter.Fill(myDataset.Installment);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to obtain Installment record",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Deletes one installment per DeleteRow. There is no transaction, so rows deleted before a
		/// failure stay deleted.
		/// </summary>
		public void DeleteInstallment(DeleteDataSet dds)
		{
			IDbConnection myConnection=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				// An empty Delete table still opens and closes a connection but makes no calls.
				foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
				{
					StoredProcStatement proc = new StoredProcStatement("gsp_ma_ins_Delete");

					// Each row is sent with the action fixed to "Delete", and the acting date and
					// user are taken from the row, not from an argument.
					proc.Parameters.Add(new Parameter("p_action",		 "Delete"));
					proc.Parameters.Add(new Parameter("p_ins_act_date",	row.act_date));
					proc.Parameters.Add(new Parameter("p_ins_act_user",	row.act_user));
					proc.Parameters.Add(new Parameter("p_ins_id",		row.id));

					IDbCommand cmd = proc.Command;
					cmd.Connection = myConnection;

					// Example: if the third of five rows fails, the first two stay deleted, and
					// the last two are never sent.
					SqlManager.ExecuteNonQuery(cmd);
				}
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to delete Installment record",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Writes only the Added and Modified installment rows, all in one transaction. Unchanged
		/// and Deleted rows are skipped; deletion goes through DeleteInstallment.
		/// </summary>
		public void UpdateInstallmentStatus(MatterInvoicesDataSet ds, string UserID)
		{
			IDbConnection myConnection=null;
			IDbTransaction tran = null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				// One transaction covers all rows, so a failure on any row undoes the writes
				// already sent for earlier ones.
				tran = myConnection.BeginTransaction();

				foreach (MatterInvoicesDataSet.InstallmentRow row in ds.Installment)
				{
					string action="";

					// Example: rows that are Added, Unchanged and Modified produce one ADD call
					// and one UPDATE call, and the Unchanged row is skipped.
					if (row.RowState.Equals(DataRowState.Added))
					{
						action = "ADD";
					}
					else if (row.RowState.Equals(DataRowState.Modified))
					{
						action = "UPDATE";
					}
					else
					{
						continue;
					}

					StoredProcStatement proc = new StoredProcStatement("gsp_ma_ins_Update");

					proc.Parameters.Add(new Parameter("p_action",		 action));
					// The remaining values come straight from the typed row. A DBNull in any of
					// these columns makes the property throw StrongTypingException, and the batch
					// rolls back.
					proc.Parameters.Add(new Parameter("p_ins_act_date",	 row.ins_act_date));
					// The acting user comes from the UserID argument, not from the row.
					proc.Parameters.Add(new Parameter("p_ins_act_user",	UserID));
					proc.Parameters.Add(new Parameter("p_ins_dd_reference",	 row.ins_dd_reference));
					proc.Parameters.Add(new Parameter("p_ins_first_installment", row.ins_first_installment));
					proc.Parameters.Add(new Parameter("p_ins_id",		 row.ins_ID));
					proc.Parameters.Add(new Parameter("p_ins_ins_bf",	 row.ins_ins_bf));
					proc.Parameters.Add(new Parameter("p_ins_installment",		 row.ins_installment));
					proc.Parameters.Add(new Parameter("p_ins_last_pay_date",	 row.ins_last_pay_date));
					proc.Parameters.Add(new Parameter("p_ins_matter",		 row.ins_matter));
					proc.Parameters.Add(new Parameter("p_ins_ref_no",		 row.ins_ref_no));
					proc.Parameters.Add(new Parameter("p_ins_remarks",		 row.ins_remarks));
					proc.Parameters.Add(new Parameter("p_ins_repayments",		 row.ins_repayments));
					proc.Parameters.Add(new Parameter("p_ins_start_date",		 row.ins_start_date));

					IDbCommand cmd = proc.Command;
					cmd.Connection = myConnection;
					cmd.Transaction = tran;

					SqlManager.ExecuteNonQuery(cmd);
				}
				// AcceptChanges is not called in this method, so RowState stays as it was. Sending
				// the same DataSet again repeats the ADD and UPDATE calls.
				tran.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
					//do nothing
				}
				throw new ServiceException("Unable to update Installment",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}

		}

		/// <summary>
		/// Moves one unpaid item, identified by RefNo, from one matter to another for the given YBD
		/// and period, in a single transaction.
		/// </summary>
		public void TransferUnpaidItem(int FromMatter, int ToMatter, string RefNo,
			DateTime YBD, int PeriodNo, string UserID)
		{
			IDbConnection myConnection=null;
			IDbTransaction tran = null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
				tran = myConnection.BeginTransaction();

				StoredProcStatement proc = new StoredProcStatement("srvcm_transferdb");

				proc.Parameters.Add(new Parameter("w_from_matter",	 FromMatter));
				proc.Parameters.Add(new Parameter("w_to_matter",	 ToMatter));
				proc.Parameters.Add(new Parameter("w_ref_no",	 RefNo));
				// YBD and PeriodNo pass to the procedure unchanged. This method does not check
				// them against each other.
				proc.Parameters.Add(new Parameter("w_ybd", YBD));
				proc.Parameters.Add(new Parameter("w_pno",		 PeriodNo));
				proc.Parameters.Add(new Parameter("w_login_user",		 UserID));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;
				cmd.Transaction = tran;

				SqlManager.ExecuteNonQuery(cmd);

				tran.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
					//do nothing
				}
				// Example: a move from matter 1201 to 1305 gives "Unable to tranfer Unpaid Item
				// from Matter:1201 to Matter: 1305".
				throw new ServiceException("Unable to tranfer Unpaid Item from Matter:"+FromMatter +
					" to Matter: " + ToMatter, ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Adjustment-notice data for a range of journal numbers, passed as strings, through
		/// srvcm_cmbjla.
		/// </summary>
		public FormsDataSet GetAdjustmentNotices(string JrnlNoFrom, string JrnlNoTo)
		{
			IDbConnection myConnection = null;
			FormsDataSet myDataset = new FormsDataSet();

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				StoredProcStatement proc = new StoredProcStatement("srvcm_cmbjla");

				proc.Parameters.Add(new Parameter("w_mbt_jrnl_nof",JrnlNoFrom));
				proc.Parameters.Add(new Parameter("w_mbt_jrnl_not",JrnlNoTo));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(myDataset.FormData);
			}
			catch(SystemException ex)
			{
				string msg="";

				// The message names the class and method and ends with a newline before it is
				// wrapped.
				msg += "DebtorsManager.GetAdjustmentNotices: Unable to obtain Adjustment Notices.\n";
				throw new ServiceException(msg,ex);
		
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Gives every new or changed BillHistory row one new "MD" journal number and saves the
		/// rows. The number is fetched on the same transaction, so it commits or rolls back with
		/// the rows. Returns that number.
		/// </summary>
		public string SaveDebtorsJournal(BillHistoryDataSet ds)
		{
			// Starts empty and is returned only after the commit. A failure throws instead, so
			// callers do not get the empty value back.
			string journalNo="";
			IDbConnection myConnection=null;
			IDbTransaction tran=null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				tran = myConnection.BeginTransaction();

				// JournalManager is created for each call and handed tran, so its number lookup
				// runs on this connection.
				JournalManager man = new JournalManager();

				// The number must be taken before the loop so that every row in this save shares
				// it.
				journalNo = man.GetNextJournalNo("MD", tran);

				foreach (BillHistoryDataSet.BillHistoryRow row in ds.BillHistory)
				{
					// Example: with rows that are Added, Modified and Unchanged, the first two get
					// journalNo and are saved. The third keeps its own number and is not sent.
					if (row.RowState == DataRowState.Added ||  row.RowState == DataRowState.Modified)
					{
						// Setting the column leaves an Added row Added and a Modified row
						// Modified, so the internal overload still picks them up.
						row.mb_jrnl_no = journalNo;
					}
				}
				// The internal overload writes on tran and throws ServiceException on failure,
				// which is the type this method catches. If the save fails, the rows still hold
				// the assigned number in memory.
				UpdateDebtorsJournal(ds, tran);

				tran.Commit();
			}
			catch(ServiceException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
					//do nothing
				}
				throw new ServiceException("Unable to save the debtors journal",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					// Closed whenever the connection exists, without the open-state check the
					// other methods make.
					myConnection.Close();
				}
			}
			return journalNo;
		}

		/// <summary>
		/// Saves the rows with the journal numbers they already have, in a fresh transaction.
		/// </summary>
		public void UpdateDebtorsJournal(BillHistoryDataSet ds)
		{
			StringBuilder msg = new StringBuilder("");
			IDbConnection myConnection=null;
			IDbTransaction txn=null;
			
			try
			{
				myConnection = SqlManager.CreateConnection(true);
				txn = myConnection.BeginTransaction();

				UpdateDebtorsJournal(ds, txn);

				txn.Commit();
				return;
			}
			catch(ServiceException e)
			{
				try
				{
					txn.Rollback();
				}
				catch
				{
					// Do nothing
				}

				// The new exception carries the outer and inner messages joined by a blank line.
				// It does not keep the exception chain itself.
				msg =  new StringBuilder(e.Message + "\n\n" + e.InnerException.Message);
				// Example: the text becomes "Unable to update Debtors Journal", a blank line, then
				// the database error's message. The internal overload always sets the inner
				// exception read here.
				throw new ServiceException(msg.ToString());
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Works on the caller's transaction and its connection and never commits. Committing or
		/// rolling back is the caller's job.
		/// </summary>
		internal void UpdateDebtorsJournal(BillHistoryDataSet ds, IDbTransaction tran)
		{
			// Reassigned on each row, and each row gets a fresh command from its own statement.
			IDbCommand cmd = null;

			try
			{
				foreach (BillHistoryDataSet.BillHistoryRow row in ds.BillHistory)
				{
					string action="";

					// Unchanged and Deleted rows are skipped, so this never removes journal rows.
					switch (row.RowState)
					{
						case DataRowState.Added : action = "Add"; break;
						case DataRowState.Modified : action = "Modify"; break;
						default :
							continue;
					}

					StoredProcStatement proc = new StoredProcStatement("gsp_ma_mb_Update");

					proc.Parameters.Add(new Parameter("p_action",		 action));
					proc.Parameters.Add(new Parameter("p_mb_act_date",	 row.mb_act_date));
					// The acting user comes from the row here, while UpdateInstallmentStatus takes
					// it from an argument.
					proc.Parameters.Add(new Parameter("p_mb_act_user",	 row.mb_act_user));
					proc.Parameters.Add(new Parameter("p_mb_amount",	 row.mb_amount));
					// The GST-exempt and GST-free amounts are always sent as null, whatever the
					// row holds.
					proc.Parameters.Add(new Parameter("p_mb_amount_gst_exempt",	 DBNull.Value));
					proc.Parameters.Add(new Parameter("p_mb_amount_gst_free",	 DBNull.Value));
					proc.Parameters.Add(new Parameter("p_mb_apply_inv",  row.mb_apply_inv));
					proc.Parameters.Add(new Parameter("p_mb_audit_no",	 row.mb_audit_no));
					proc.Parameters.Add(new Parameter("p_mb_bank_no",	 row.mb_bank_no));
					proc.Parameters.Add(new Parameter("p_mb_bill_seq",	 row.mb_bill_seq));
					proc.Parameters.Add(new Parameter("p_mb_billing_entity",	 row.mb_billing_entity));
					proc.Parameters.Add(new Parameter("p_mb_date",	 row.mb_date));
					proc.Parameters.Add(new Parameter("p_mb_deb_ac",	 row.mb_deb_ac));
					proc.Parameters.Add(new Parameter("p_mb_flag",	 row.mb_flag));
					// Typed-row properties throw StrongTypingException on a DBNull column, so
					// nullable columns are tested first and sent as DBNull. Only mb_gl_acct and
					// mb_trf_matter get this test.
					if (row.Ismb_gl_acctNull())
					{
						proc.Parameters.Add(new Parameter("p_mb_gl_acct",	 DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_mb_gl_acct",	 row.mb_gl_acct));
					}
					proc.Parameters.Add(new Parameter("p_mb_id",	 row.mb_ID));
					proc.Parameters.Add(new Parameter("p_mb_jrnl_no",	 row.mb_jrnl_no));
					proc.Parameters.Add(new Parameter("p_mb_matter",	 row.mb_matter));
					proc.Parameters.Add(new Parameter("p_mb_nar",	 row.mb_nar));
					proc.Parameters.Add(new Parameter("p_mb_person_no",	 row.mb_person_no));
					proc.Parameters.Add(new Parameter("p_mb_pno",	 row.mb_pno));
					proc.Parameters.Add(new Parameter("p_mb_prec_no",	 row.mb_prec_no));
					proc.Parameters.Add(new Parameter("p_mb_ref_no",	 row.mb_ref_no));
					proc.Parameters.Add(new Parameter("p_mb_sys",	 row.mb_sys));
					proc.Parameters.Add(new Parameter("p_mb_tr_type",	 row.mb_tr_type));
					if (row.Ismb_trf_matterNull())
					{
						proc.Parameters.Add(new Parameter("p_mb_trf_matter",	 DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_mb_trf_matter",	 row.mb_trf_matter));
					}
					proc.Parameters.Add(new Parameter("p_mb_voucher",	 row.mb_voucher));
					proc.Parameters.Add(new Parameter("p_mb_ybd",	 row.mb_ybd));

					cmd = proc.Command;
					// The connection is taken from the transaction, so the command runs on the
					// connection that owns tran.
					cmd.Connection = tran.Connection;
					cmd.Transaction = tran;

					SqlManager.ExecuteNonQuery(cmd);
				}
			}
			catch(SystemException ex)
			{
				// Every SystemException leaves as ServiceException, including
				// StrongTypingException from an untested column, and that is exactly the type both
				// callers catch.
				throw new ServiceException("Unable to update Debtors Journal",ex);
			}
		}

		/// <summary>
		/// Builds overdue-notice data through srvcm_cmpodn. It runs in a transaction that commits
		/// after the fill, because the call can also create bring-ups.
		/// </summary>
		public FormsDataSet OverdueNotices(string Type, string KeyFrom, string KeyTo, 
										string MOPFrom, string MOPTo, decimal Value, 
										int Days, int Print, string Ignore, string ShowInterest,
										string CreateBringUp, int DaysBringUp, string UserID, string NoticeUser, 
										List<Tuple<int, string>> InvoiceReferences = null)
		{
			FormsDataSet myDataset = new FormsDataSet();
			IDbConnection myConnection = null;
			IDbTransaction myTransaction = null;
			// With no references the document is empty and the procedure receives "". Otherwise
			// the shape is root/invoice/(matter, refno). For example, (1201, "INV7") becomes
			// <root><invoice><matter>1201</matter><refno>INV7</refno></invoice></root>, with
			// indentation added by ToString().
			XDocument invoiceRGandMatterRG = InvoiceReferences == null ?
				new XDocument() : new XDocument(
				new XElement("root",
					InvoiceReferences.Select(r =>
						new XElement("invoice",
							new XElement("matter", r.Item1),
							new XElement("refno", r.Item2)))));
			try
			{
				// The connection and transaction are opened only after the XML has been built. Any
				// failure from here on reaches the rollback below.
				myConnection = SqlManager.CreateConnection(true);
				myTransaction = myConnection.BeginTransaction();
		
				StoredProcStatement proc = new StoredProcStatement("srvcm_cmpodn");

				proc.Parameters.Add(new Parameter("w_rsequence",		Type));
				proc.Parameters.Add(new Parameter("w_keyf",				KeyFrom));
				proc.Parameters.Add(new Parameter("w_keyt",				KeyTo));
				proc.Parameters.Add(new Parameter("w_mopf",				MOPFrom));
				proc.Parameters.Add(new Parameter("w_mopt",				MOPTo));
				proc.Parameters.Add(new Parameter("w_value",			Value));
				proc.Parameters.Add(new Parameter("w_days",				Days));
				// Print is sent as an int, while Ignore, ShowInterest and CreateBringUp are sent
				// as strings, all unchanged.
				proc.Parameters.Add(new Parameter("w_print",			Print));
				proc.Parameters.Add(new Parameter("w_ignore",			Ignore));
				proc.Parameters.Add(new Parameter("w_show_int",			ShowInterest));
				proc.Parameters.Add(new Parameter("w_create_bup",		CreateBringUp));
				proc.Parameters.Add(new Parameter("w_days_bup",			DaysBringUp));
				proc.Parameters.Add(new Parameter("w_login_user",		UserID));
				proc.Parameters.Add(new Parameter("w_notice_user",		NoticeUser));
				// Example: references (1201, "INV7") and (1305, "INV9") give one root holding two
				// invoice elements, in list order.
				proc.Parameters.Add(new Parameter("w_invoice_and_matter_ref", invoiceRGandMatterRG.ToString()));

				IDbCommand cmd = proc.Command;
				cmd.Connection = myConnection;
				cmd.Transaction = myTransaction;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// Commit follows the fill. If reading the rows fails, whatever the procedure did
				// in this transaction is rolled back.
				adapter.Fill(myDataset.FormData);
				myTransaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					myTransaction.Rollback();
				}
				catch
				{
					// Do nothing
				}

				throw new ServiceException("Unable to obtain Overdue Notices data",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
			return myDataset;
		}

		/// <summary>
		/// Public wrapper that gives the private overload its own transaction.
		/// </summary>
		public void AmendBillingEntity(int ID, string BillingEntity, string UserID)
		{
			IDbConnection myConnection = null;
			IDbTransaction myTransaction = null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);
				myTransaction = myConnection.BeginTransaction();

				// The private overload has no catch of its own, so its exceptions reach the
				// rollback here.
				AmendBillingEntity(ID, BillingEntity, UserID,  myTransaction);

				myTransaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					myTransaction.Rollback();
				}
				catch
				{
					// Do nothing
				}
				throw new ServiceException("Unable to amend the billing entity",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Runs on the caller's transaction and connection, and does not commit.
		/// </summary>
		private void AmendBillingEntity(int ID, string BillingEntity, string UserID, 
			IDbTransaction tran)
		{
			// Assigned once below. There is no try here, so a failure passes straight up to the
			// caller's catch.
			IDbCommand	myCommand=null;

			StoredProcStatement proc = new StoredProcStatement("srvcm_tranbe");

			proc.Parameters.Add(new Parameter("w_recid",		ID));
			proc.Parameters.Add(new Parameter("w_new_entity",	BillingEntity));
			proc.Parameters.Add(new Parameter("w_login_user",	UserID));

			myCommand = proc.Command;
			// Using tran.Connection keeps the command on the connection that owns the caller's
			// transaction.
			myCommand.Connection = tran.Connection;
			myCommand.Transaction = tran;

			// Nothing is committed here, so a rollback by the caller undoes the entity change.
			SqlManager.ExecuteNonQuery(myCommand);
		}

		/// <summary>
		/// Sends every OpenItem row to usp_ma_moi_update, whatever its RowState, in one
		/// transaction. Nullable dates go as DBNull so they reach the procedure as null.
		/// </summary>
		public void UpdateOpenItem(MatterInvoicesDataSet ds)
		{
			IDbConnection myConnection=null;
			IDbTransaction tran = null;

			try
			{
				myConnection = SqlManager.CreateConnection(true);

				tran = myConnection.BeginTransaction();

				// Example: five OpenItem rows make five calls whatever their state. A Deleted row
				// cannot be read through its typed properties, and the resulting
				// DeletedRowInaccessibleException, a SystemException, rolls back the batch.
				foreach (MatterInvoicesDataSet.OpenItemRow row in ds.OpenItem)
				{
					StoredProcStatement proc = new StoredProcStatement("usp_ma_moi_update");

					// Five dates get this null test: act, cr, int, notice and status. Every other
					// column, moi_date included, is read directly.
					if (row.Ismoi_act_dateNull())
					{
						proc.Parameters.Add(new Parameter("p_moi_act_date", DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_moi_act_date",row.moi_act_date));
					}
					proc.Parameters.Add(new Parameter("p_moi_act_user",row.moi_act_user));
					proc.Parameters.Add(new Parameter("p_moi_amounts_1",row.moi_amounts_1));
					proc.Parameters.Add(new Parameter("p_moi_amounts_2",row.moi_amounts_2));
					proc.Parameters.Add(new Parameter("p_moi_amounts_3",row.moi_amounts_3));
					proc.Parameters.Add(new Parameter("p_moi_balance",row.moi_balance));
					proc.Parameters.Add(new Parameter("p_moi_billing_entity",row.moi_billing_entity));

					if (row.Ismoi_cr_dateNull())
					{
						proc.Parameters.Add(new Parameter("p_moi_cr_date", DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_moi_cr_date",row.moi_cr_date));
					}
					proc.Parameters.Add(new Parameter("p_moi_credits_1",row.moi_credits_1));
					proc.Parameters.Add(new Parameter("p_moi_credits_2",row.moi_credits_2));
					proc.Parameters.Add(new Parameter("p_moi_credits_3",row.moi_credits_3));
					proc.Parameters.Add(new Parameter("p_moi_date",row.moi_date));
					proc.Parameters.Add(new Parameter("p_moi_deb_ac",row.moi_deb_ac));
					proc.Parameters.Add(new Parameter("p_moi_gst_amount",row.moi_gst_amount));
					proc.Parameters.Add(new Parameter("p_moi_gst_credit",row.moi_gst_credit));
					proc.Parameters.Add(new Parameter("p_moi_id",row.moi_id));

					if (row.Ismoi_int_dateNull())
					{
						proc.Parameters.Add(new Parameter("p_moi_int_date",	DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_moi_int_date",row.moi_int_date));
					}

					proc.Parameters.Add(new Parameter("p_moi_matter",row.moi_matter));
					proc.Parameters.Add(new Parameter("p_moi_notice_amount",row.moi_notice_amount));

					if (row.Ismoi_notice_dateNull())
					{
						proc.Parameters.Add(new Parameter("p_moi_notice_date", DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_moi_notice_date",	row.moi_notice_date));
					}
					proc.Parameters.Add(new Parameter("p_moi_notice_no",row.moi_notice_no));
					proc.Parameters.Add(new Parameter("p_moi_payment_remarks",row.moi_payment_remarks));
					proc.Parameters.Add(new Parameter("p_moi_ref_no",row.moi_ref_no));
					proc.Parameters.Add(new Parameter("p_moi_status",row.moi_status));

					if (row.Ismoi_status_dateNull())
					{
						proc.Parameters.Add(new Parameter("p_moi_status_date",	DBNull.Value));
					}
					else
					{
						proc.Parameters.Add(new Parameter("p_moi_status_date",row.moi_status_date));
					}
					proc.Parameters.Add(new Parameter("p_moi_total_credits",row.moi_total_credits));
					proc.Parameters.Add(new Parameter("p_moi_total_debits",row.moi_total_debits));
					// moi_trf_matter is read without a null test, unlike mb_trf_matter in the
					// journal save.
					proc.Parameters.Add(new Parameter("p_moi_trf_matter",	row.moi_trf_matter));


					IDbCommand cmd = proc.Command;
					// tran.Connection is myConnection here, and taking it from the transaction
					// keeps the pair matched.
					cmd.Connection = tran.Connection;
					cmd.Transaction = tran;

					SqlManager.ExecuteNonQuery(cmd);
				}

				// Commits once after every row has been sent, and leaves each row's RowState as it
				// was.
				tran.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
					// Do nothing
				}
				throw new ServiceException("Unable to amend the billing entity",ex);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State.Equals(ConnectionState.Open))
					{
						myConnection.Close();
					}
				}
			}
		}
		#region Constructors

		/// <summary>
		/// No fields to set. Each public method opens its own connection and keeps nothing between
		/// calls, so one instance can serve repeated calls.
		/// </summary>
		public DebtorsManager() {}

		#endregion
	}
}
