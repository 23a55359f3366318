/*
 * Reads and writes purchase orders, their lines and their receipts through stored procedures.
 * Every public method follows the same pattern: it opens a connection from SqlManager and builds a
 * StoredProcStatement with named parameters. It then either fills one table of a new typed DataSet
 * or executes non-queries. SavePurchaseOrder writes the header, then the lines, then the receipts
 * in one transaction, and passes the header id on to the child rows. DeletePurchaseOrders also
 * runs all its calls in one transaction. Any SystemException is wrapped in a ServiceException, and
 * the finally block closes the connection only if it is still open. No state is kept between
 * calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using Exception = System.Exception;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Purchasing
{
	/// <summary>
	/// Purchasing Module manager
	/// </summary>
	public class PurchasingManager : MarshalByRefObject
	{
		/// <summary>
		/// Fills FormData from the procedure with the caller's orders string and login user. The
		/// orders string is passed through unchanged, so its format is whatever the procedure
		/// expects.
		/// </summary>
		public FormsDataSet GeneratePurchaseOrder(string orders, string loginUser)
		{
			FormsDataSet ds = new FormsDataSet();

			IDbConnection con = null;
			try
			{
				// Each method gets its own connection and closes it in its finally block, so no
				// connection outlives a call.
				con = SqlManager.CreateConnection(true);
				StoredProcStatement statement = new StoredProcStatement("srvpu_puppo");
				statement.Parameters.Add(new Parameter("w_idx", orders));
				statement.Parameters.Add(new Parameter("w_login_user ", loginUser));
				IDbCommand cmd = statement.Command;
				cmd.Connection = con;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				// Only FormData is filled; the other tables of the returned FormsDataSet stay
				// empty.
				da.Fill(ds.FormData);
			}
			catch (SystemException e)
			{
				// Only SystemException and its subclasses, such as SqlException, are wrapped here;
				// other exception types reach the caller unwrapped.
				throw new ServiceException("Create  print information", e);
			}
			finally
			{
				if (con != null)
				{
					// The state check means a connection that is already closed, or never opened,
					// is left as it is rather than closed a second time.
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// Loads a single purchase order header into Purchase_Orders; callers get a
		/// ServiceException unless exactly one row comes back.
		/// </summary>
		public PurchaseOrdersDataSet GetPurchaseOrder(int po_id)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			IDbTransaction tran = null;
		  try
		  {
				con = SqlManager.CreateConnection(true);
				StoredProcStatement statement = new StoredProcStatement("usp_po_po_GetPurchaseOrder");
				statement.Parameters.Add(new Parameter("p_po_id", po_id));
				IDbCommand cmd = statement.Command;
				cmd.Connection = con;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_Orders);

				// Zero rows, meaning no such po_id, and two or more rows are both treated as not
				// found. For example, a po_id with no record fills 0 rows and this throws.
				if (ds.Purchase_Orders.Rows.Count != 1)
				{
					throw new ServiceException("Purchase order record not found", null);
				}
			}

			catch (SystemException e)
			{
				try
				{
					// Any failure of the rollback is swallowed, so the ServiceException below is
					// what the caller sees.
					tran.Rollback();
				}
				catch{}

				throw new ServiceException("Get purchase order error", e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}


		/// <summary>
		/// Returns the header's po_id. For a new header this is the sequence number, which the
		/// procedure's output value can replace. For a modified header it is the row's own po_id.
		/// It is 0 when Purchase_Orders has no rows.
		/// </summary>
		public int SavePurchaseOrder(PurchaseOrdersDataSet ds, string userid)
		{
			int retv = 0; // po_id

			IDbConnection con = null;
			IDbTransaction tran = null;
			try
			{
				con = SqlManager.CreateConnection(true);
				// BeginTransaction needs an open connection, so this relies on
				// CreateConnection(true) returning one. The sequence lookup, the header, the lines
				// and the receipts all run in this transaction, so one failing call rolls back the
				// writes made through it.
				tran = con.BeginTransaction();

				StoredProcStatement statement;
				IDbCommand cmd;

				// fill Purchase_Orders table with Added/Modified row
				// should only be one
				string action = "";
				// Only row 0 of Purchase_Orders is read; any further header rows are ignored.
				if (ds.Purchase_Orders.Rows.Count > 0)
				{
					// Any RowState other than Added or Modified leaves action as an empty string
					// and retv as 0, and the header call below still runs with those values.
					switch (ds.Purchase_Orders[0].RowState)
					{
						case DataRowState.Added:
							action = "Add";
							ParametersManager parametersManager = new ParametersManager();
							// The transaction is passed so that the sequence lookup runs on this
							// connection and inside this transaction.
							retv = parametersManager.GetNextSequenceNumber("PO", tran);
							break;

						case DataRowState.Modified:
							action = "Modify";
							retv = ds.Purchase_Orders[0].po_id;
							break;

					}

					statement = new StoredProcStatement("gsp_po_po_Update"); // order is very important here

					statement.Parameters.Add(new Parameter("p_action", action));
					// Input and output: the id chosen above goes in, and the procedure may return
					// the id it actually stored, which is read back after execution.
					statement.Parameters.Add(new Parameter("p_po_id", retv, ParameterDirection.InputOutput));
					statement.Parameters.Add(new Parameter("p_po_exp_type", ds.Purchase_Orders[0].po_exp_type));
					// Typed-row getters throw when a column is DBNull, so nullable columns are
					// tested with their Is...Null method and sent as DBNull.Value. A DBNull in any
					// column read without such a test throws, and that exception is wrapped and
					// triggers the rollback.
					if (ds.Purchase_Orders[0].Ispo_matterNull())
					{
						statement.Parameters.Add(new Parameter("p_po_matter", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_po_matter", ds.Purchase_Orders[0].po_matter));
					}
					if (ds.Purchase_Orders[0].Ispo_gl_acct_noNull())
					{
						statement.Parameters.Add(new Parameter("p_po_gl_acct_no", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_po_gl_acct_no", ds.Purchase_Orders[0].po_gl_acct_no));
					}
					// The audit user comes from the userid argument, not from the row.
					statement.Parameters.Add(new Parameter("p_po_act_user", userid));
					statement.Parameters.Add(new Parameter("p_po_assigned_userid", ds.Purchase_Orders[0].po_assigned_userid));
					statement.Parameters.Add(new Parameter("p_po_contact", ds.Purchase_Orders[0].po_contact));
					statement.Parameters.Add(new Parameter("p_po_date", ds.Purchase_Orders[0].po_date));
					if (ds.Purchase_Orders[0].Ispo_date_requiredNull())
					{
						statement.Parameters.Add(new Parameter("p_po_date_required", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_po_date_required", ds.Purchase_Orders[0].po_date_required));
					}
					statement.Parameters.Add(new Parameter("p_po_delivery_address", ds.Purchase_Orders[0].po_delivery_address));
					statement.Parameters.Add(new Parameter("p_po_delivery_instructions", ds.Purchase_Orders[0].po_delivery_instructions));
					statement.Parameters.Add(new Parameter("p_po_invoiced", ds.Purchase_Orders[0].po_invoiced));
					statement.Parameters.Add(new Parameter("p_po_invoice_amount", ds.Purchase_Orders[0].po_invoice_amount));
					statement.Parameters.Add(new Parameter("p_po_invoice_gst", ds.Purchase_Orders[0].po_invoice_gst));
					if (ds.Purchase_Orders[0].Ispo_invoice_dateNull())
					{
						statement.Parameters.Add(new Parameter("p_po_invoice_date", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_po_invoice_date", ds.Purchase_Orders[0].po_invoice_date));
					}
					statement.Parameters.Add(new Parameter("p_po_invoice_no", ds.Purchase_Orders[0].po_invoice_no));
					statement.Parameters.Add(new Parameter("p_po_invoicing_entity", ds.Purchase_Orders[0].po_invoicing_entity));
					statement.Parameters.Add(new Parameter("p_po_issue_type", ds.Purchase_Orders[0].po_issue_type));
					statement.Parameters.Add(new Parameter("p_po_ordered_userid", ds.Purchase_Orders[0].po_ordered_userid));
					statement.Parameters.Add(new Parameter("p_po_approved_userid", ds.Purchase_Orders[0].po_approved_userid));
					statement.Parameters.Add(new Parameter("p_po_provider", ds.Purchase_Orders[0].po_provider));
					statement.Parameters.Add(new Parameter("p_po_ref_no", ds.Purchase_Orders[0].po_ref_no));
					statement.Parameters.Add(new Parameter("p_po_status", ds.Purchase_Orders[0].po_status));
					statement.Parameters.Add(new Parameter("p_po_unread", ds.Purchase_Orders[0].po_unread));
					statement.Parameters.Add(new Parameter("p_po_notes", ds.Purchase_Orders[0].po_notes));
					statement.Parameters.Add(new Parameter("p_po_work_unit", ds.Purchase_Orders[0].po_work_unit));
					statement.Parameters.Add(new Parameter("p_po_escalated", ds.Purchase_Orders[0].po_escalated));
					if (ds.Purchase_Orders[0].Ispo_escalated_dateNull())
					{
						statement.Parameters.Add(new Parameter("p_po_escalated_date", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_po_escalated_date", ds.Purchase_Orders[0].po_escalated_date));
					}
					statement.Parameters.Add(new Parameter("p_po_act_date", ds.Purchase_Orders[0].po_act_date));

					cmd = statement.Command;
					cmd.Connection = con;
					cmd.Transaction = tran;
					// The command is bound to both the connection and the transaction. A command
					// on a connection with a pending transaction must carry that transaction, or
					// execution fails.
					SqlManager.ExecuteNonQuery(cmd);

					// RowState is still Added here because nothing has called AcceptChanges, so
					// this check matches the Add branch above.
					if (ds.Purchase_Orders[0].RowState == DataRowState.Added)
					{
						// The parameter is looked up by its '@'-prefixed name, which is the form
						// the command built from the statement carries.
						IDataParameter idParam  = (IDataParameter)cmd.Parameters["@p_po_id"];
						idParam = (IDataParameter)cmd.Parameters["@p_po_id"];
						// If the procedure returns DBNull, retv keeps the sequence number.
						// Otherwise the (int) cast requires the value to be a boxed int.
						if (idParam.Value != DBNull.Value)
						{
							retv = (int)idParam.Value;  
						}
					}
				} // end Purchase Order update

				// process Purchase_Order_Lines

				// do LINES updates //
				foreach (PurchaseOrdersDataSet.Purchase_Order_LinesRow row in ds.Purchase_Order_Lines.Rows)
				{
					// The action is reset on every pass so that no value carries over from the
					// previous row.
					action = "";
					// New lines send DBNull as pol_id; only modified lines send their existing id.
					object pol_id = DBNull.Value;
					// Deleted and Unchanged rows are skipped before any column is read. A Deleted
					// row's current values cannot be read, so the order of this check matters.
					switch (row.RowState)
					{
						case DataRowState.Added:
							action = "Add";
							break;

						case DataRowState.Modified:
							action = "Modify";
							pol_id = row.pol_id;
							break;

						default:
							continue;
					}

					statement = new StoredProcStatement("gsp_po_pol_Update");

					statement.Parameters.Add(new Parameter("p_action", action));
					// p_pol_id is input only; the id the procedure gives a new line is not read
					// back into the row.
					statement.Parameters.Add(new Parameter("p_pol_id", pol_id));
					// A nonzero retv overrides each line's own pol_po_id. For example, a new
					// header that got id 1234 puts every added or modified line under 1234. With
					// no header row, retv is 0 and each line keeps its own pol_po_id.
					statement.Parameters.Add(new Parameter("p_pol_po_id", retv != 0 ? retv : row.pol_po_id));
					statement.Parameters.Add(new Parameter("p_pol_exp_type", row.pol_exp_type));
					// The same DBNull handling as the header applies to the nullable line columns.
					if (row.Ispol_matterNull())
					{
						statement.Parameters.Add(new Parameter("p_pol_matter", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_pol_matter", row.pol_matter));
					}
					if (row.Ispol_gl_acct_noNull())
					{
						statement.Parameters.Add(new Parameter("p_pol_gl_acct_no", DBNull.Value));
					}
					else
					{
						statement.Parameters.Add(new Parameter("p_pol_gl_acct_no", row.pol_gl_acct_no));
					}
					statement.Parameters.Add(new Parameter("p_pol_class", row.pol_class));
					statement.Parameters.Add(new Parameter("p_pol_qty_ordered", row.pol_qty_ordered));
					statement.Parameters.Add(new Parameter("p_pol_unit_cost", row.pol_unit_cost));
					statement.Parameters.Add(new Parameter("p_pol_unit_gst", row.pol_unit_gst));
					statement.Parameters.Add(new Parameter("p_pol_total_cost", row.pol_total_cost));
					statement.Parameters.Add(new Parameter("p_pol_total_gst", row.pol_total_gst));
					statement.Parameters.Add(new Parameter("p_pol_details", row.pol_details));
					statement.Parameters.Add(new Parameter("p_pol_act_date", row.pol_act_date));
					// Lines take the audit user from userid, like the header.
					statement.Parameters.Add(new Parameter("p_pol_act_user", userid));

					cmd = statement.Command;
					cmd.Connection = con;
					cmd.Transaction = tran;
					SqlManager.ExecuteNonQuery(cmd);
				} // end of Purchase_Order_Lines


				// do LINES RECEIPT updates //
				foreach (PurchaseOrdersDataSet.Purchase_Order_ReceiptsRow row in ds.Purchase_Order_Receipts.Rows)
				{
					// Receipts follow the same Added/Modified filter as lines; rows in any other
					// state are skipped.
					action = "";
					switch (row.RowState)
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

						statement = new StoredProcStatement("gsp_po_por_Update");

						statement.Parameters.Add(new Parameter("p_action", action));
						// p_por_id is sent as DBNull for both Add and Modify, so which receipt a
						// Modify affects depends on the procedure and the other parameters.
						statement.Parameters.Add(new Parameter("p_por_id", DBNull.Value));
						// The same override as for lines: a nonzero header id replaces the row's
						// own por_po_id.
						statement.Parameters.Add(new Parameter("p_por_po_id", retv != 0 ? retv : row.por_po_id));
						// por_pol_id is taken from the row as is. No line id is read back earlier
						// in this method, so a receipt must already hold the line id it should be
						// stored against.
						statement.Parameters.Add(new Parameter("p_por_pol_id", row.por_pol_id));
						statement.Parameters.Add(new Parameter("p_por_date", row.por_date));
						statement.Parameters.Add(new Parameter("p_por_qty_received", row.por_qty_received));
						statement.Parameters.Add(new Parameter("p_por_received_as_ordered", row.por_received_as_ordered));
						statement.Parameters.Add(new Parameter("p_por_notes", row.por_notes));
						statement.Parameters.Add(new Parameter("p_por_act_date", row.por_act_date));
						// Unlike the header and the lines, receipts take their audit user from the
						// row's por_act_user rather than from userid.
						statement.Parameters.Add(new Parameter("p_por_act_user", row.por_act_user));

						cmd = statement.Command;
						cmd.Connection = con;
						cmd.Transaction = tran;
						SqlManager.ExecuteNonQuery(cmd);
					} // end of Purchase_Order_Receipts
					// Commit is reached only if every header, line and receipt call succeeded. The
					// method does not call AcceptChanges, so the caller's DataSet keeps its Added
					// and Modified states.
					tran.Commit();

				} // end of transaction

			catch (SystemException e)
			{
				try
				{
					// tran is null if the failure happened before BeginTransaction returned. The
					// resulting exception is swallowed, like any other rollback failure.
					tran.Rollback();
				}
				catch{}

				// The original exception is kept as the inner exception, so the database error
				// stays available to the caller.
				throw new ServiceException("Unable to save purchase order", e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			// Only reached after a successful commit; every failure path throws instead.
			return retv;
		}


		/// <summary>
		/// Bulk delete of purchase orders
		/// </summary>
		/// <param name="dds">Delete DataSet</param>

		public void DeletePurchaseOrders(DeleteDataSet dds)
		{
			// Every row of the Delete table becomes one gsp_po_po_Delete call, whatever its
			// RowState. All calls share one transaction, so any failure undoes the whole batch.
			IDbConnection con = null;
			IDbTransaction tran = null;

			try
			{
				con = SqlManager.CreateConnection(true);
				tran = con.BeginTransaction();

				// An empty Delete table runs no procedure calls and commits an empty transaction.
				foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
				{
					StoredProcStatement statement = new StoredProcStatement("gsp_po_po_Delete");
					statement.Parameters.Add(new Parameter("p_action", "Delete"));
					// The audit date and user come from each delete row, not from a method
					// argument.
					statement.Parameters.Add(new Parameter("p_po_act_date", row.act_date));
					statement.Parameters.Add(new Parameter("p_po_act_user", row.act_user));
					statement.Parameters.Add(new Parameter("p_po_id", row.id));

					IDbCommand cmd = statement.Command;
					// tran.Connection is the connection opened above, so this binds the command to
					// the same connection and transaction.
					cmd.Connection = tran.Connection;
					cmd.Transaction = tran;

					SqlManager.ExecuteNonQuery(cmd);
				}
				tran.Commit();
			}
			catch (SystemException e)
			{
				try
				{
					// Any failure of the rollback is ignored, so the ServiceException below is
					// what the caller sees.
					tran.Rollback();
				}
				catch{}

				throw new ServiceException("Delete purchase order error", e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
		}


		/// <summary>
		/// Fills Purchase_Order_Lines for one order; the optional flag selects outstanding lines
		/// only.
		/// </summary>
		public PurchaseOrdersDataSet GetPurchaseOrderLines(int orderNo, bool outstandingOnly= false)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);


				StoredProcStatement statement = new StoredProcStatement("usp_po_pol_GetPurchaseOrderLines");
				statement.Parameters.Add(new Parameter("p_pol_po_id", orderNo));
				// The bool is sent as the string "Y" or "N"; for example, outstandingOnly true
				// sends "Y".
				statement.Parameters.Add(new Parameter("p_outstanding", outstandingOnly ? "Y" : "N"));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_Order_Lines); 
			}
			catch (SystemException e)
			{
				// The message combines a fixed prefix, shared by the read methods below, with the
				// inner message. The inner exception is also attached.
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// Fills Purchase_Order_Receipts for one line; lineNo is sent as the receipt's line id.
		/// </summary>
		public PurchaseOrdersDataSet GetPurchaseOrderReceipts(int lineNo)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);


				StoredProcStatement statement = new StoredProcStatement("usp_pol_por_GetPurchaseOrderReceipts");
				statement.Parameters.Add(new Parameter("p_por_pol_id", lineNo));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_Order_Receipts); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// Fills the same Purchase_Order_Receipts table, but selected by order id, covering the
		/// receipts of all lines of that order.
		/// </summary>
		public PurchaseOrdersDataSet GetPurchaseOrderReceiptsByOrder(int orderNo)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);


				StoredProcStatement statement = new StoredProcStatement("usp_pol_por_GetPurchaseOrderReceiptsByOrder");
				statement.Parameters.Add(new Parameter("p_por_po_id", orderNo));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_Order_Receipts); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}


		/// <summary>
		/// The search methods below all fill Purchase_OrderSearch, not Purchase_Orders. They pass
		/// their filter values straight to the procedure, which decides how date, closed and
		/// maxRecords are applied.
		/// </summary>
		public PurchaseOrdersDataSet SearchByPurchaseOrderNo(int orderNo, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByOrderNo");
				// The order number is sent as p_po_id alongside the same date, closed and limit
				// filters that the other searches use.
				statement.Parameters.Add(new Parameter("p_po_id", orderNo));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));
	
				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// Takes neither date nor record limit; the lookup is by id together with an entity id, and
		/// the procedure decides how that pair filters the result.
		/// </summary>
		public PurchaseOrdersDataSet SearchByIdAndEntity(int id, string entityid)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByIdForExternalEntity");
				statement.Parameters.Add(new Parameter("p_po_id", id));
				statement.Parameters.Add(new Parameter("p_entity_id", entityid));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}


		/// <summary>
		/// The same parameter names as SearchByExternalEntity, but a different procedure, so the
		/// two searches can return different rows for the same entity value.
		/// </summary>
		public PurchaseOrdersDataSet SearchByEntity(string entity, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);


				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByEntity");
				statement.Parameters.Add(new Parameter("p_po_entity", entity));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// The entity string goes into p_po_entity, exactly as in SearchByEntity; only the
		/// procedure differs.
		/// </summary>
		public PurchaseOrdersDataSet SearchByExternalEntity(string entity, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);


				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByExternalEntity");
				statement.Parameters.Add(new Parameter("p_po_entity", entity));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// orderedBy is matched against the header's ordered-user column through
		/// p_po_ordered_userid.
		/// </summary>
		public PurchaseOrdersDataSet SearchByOrderedBy(string orderedBy, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByOrderedBy");
				statement.Parameters.Add(new Parameter("p_po_ordered_userid", orderedBy));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// assignedTo goes into p_po_assigned_userid, the same column that SavePurchaseOrder writes
		/// from po_assigned_userid.
		/// </summary>
		public PurchaseOrdersDataSet SearchByAssignedTo(string assignedTo, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByAssignedTo");
				statement.Parameters.Add(new Parameter("p_po_assigned_userid", assignedTo));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}

		/// <summary>
		/// The category is sent as p_po_class, the same parameter name that the line save uses for
		/// pol_class.
		/// </summary>
		public PurchaseOrdersDataSet SearchByCategory(string category, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByCategory");
				statement.Parameters.Add(new Parameter("p_po_class", category));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}


		/// <summary>
		/// The matter number is sent as an int, while the save passes po_matter from the row, or
		/// DBNull when the row holds no matter.
		/// </summary>
		public PurchaseOrdersDataSet SearchByMatter(int matter, DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByMatter");
				statement.Parameters.Add(new Parameter("p_po_matter", matter));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}



		/// <summary>
		/// The only search here without a closed filter; status, date and the limit are all it
		/// sends.
		/// </summary>
		public PurchaseOrdersDataSet SearchByStatus(string status, DateTime date, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchByStatus");
				statement.Parameters.Add(new Parameter("p_po_status", status));
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}



		/// <summary>
		/// The same date, closed and limit filters as the other searches, with no key value.
		/// </summary>
		public PurchaseOrdersDataSet SearchAll(DateTime date, string closed, int maxRecords)
		{
			PurchaseOrdersDataSet ds = new PurchaseOrdersDataSet();

			IDbConnection con = null;
			try
			{
				con = SqlManager.CreateConnection(true);

				StoredProcStatement statement = new StoredProcStatement("usp_po_po_SearchAll");
				statement.Parameters.Add(new Parameter("p_po_date", date));
				statement.Parameters.Add(new Parameter("p_po_closed", closed));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = statement.Command;
				cmd.Connection = con;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Purchase_OrderSearch); 
			}
			catch (SystemException e)
			{
				throw new ServiceException("PurchasingManager.Search Error:\n " + e.Message, e);
			}
			finally
			{
				if (con != null)
				{
					if (con.State.Equals(ConnectionState.Open)) con.Close();
				}
			}
			return ds;
		}


	} // end class
}
