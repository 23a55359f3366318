/*
 * Creates, reads, saves and deletes box records for a matter. NewBox prepares an unsaved row, and
 * the read methods fill a fresh BoxDataSet from stored procedures. UpdateBoxes writes all pending
 * changes in one transaction through a CommandBuilder that maps procedure parameters to columns of
 * the Boxes table.
 */
using System;
using System.Data;
using SolriVex.Litigation.DataSets;
using SolriVex.Sql;

namespace SolriVex.Litigation.DataLayer
{
	/// <summary>
	/// Summary description for BoxDA.
	/// </summary>
	public sealed class BoxDA : MarshalByRefObject, IBoxDA
	{
		public BoxDA()
		{
		}

		/// <summary>
		/// Builds an in-memory row with empty strings, the current time in both dates, id 0 and a
		/// null return date. Adding it to the table gives it the Added state; nothing is written
		/// until the dataset is passed to UpdateBoxes.
		/// </summary>
		public BoxDataSet NewBox(int matterNumber, string actionUser)
		{
			BoxDataSet dataSet = new BoxDataSet();
			BoxDataSet.BoxesRow row = dataSet.Boxes.NewBoxesRow();


			row.bx_act_date = DateTime.Now;
			row.bx_act_user = actionUser;
			row.bx_box_no = "";
			row.bx_id = 0;
			row.bx_location = "";
			row.bx_matter_no = matterNumber;
			row.bx_recd_date = DateTime.Now;
			row.bx_recd_from = "";
			row.bx_remarks = "";
			row.Setbx_ret_dateNull();

			dataSet.Boxes.AddBoxesRow(row);

			return dataSet;
		}

		public BoxDataSet GetBox(int matterNumber, string boxNumber)
		{
			BoxDataSet dataSet = new BoxDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_bx_GetBox");

			storedProcedure.AddParameter("p_bx_matter_no", matterNumber);
			storedProcedure.AddParameter("p_bx_box_no", boxNumber);

			// The matter and box numbers are put into the fault message, for example "Failed to
			// get box. Matter Number: 12, Box Number: A3".
			string faultMessage = string.Format("Failed to get box. Matter Number: {0}, Box Number: {1}", matterNumber, boxNumber);
			DataHelper.FillDataTable(dataSet.Boxes, storedProcedure, faultMessage);

			return dataSet;
		}

		public BoxDataSet GetBoxes(int matterNumber)
		{
			BoxDataSet dataSet = new BoxDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_bx_GetBoxes");

			storedProcedure.AddParameter("p_bx_matter_no", matterNumber);
			DataHelper.FillDataTable(dataSet.Boxes, storedProcedure, "Failed to get boxes");

			return dataSet;
		}

		public BoxDataSet UpdateBoxes(BoxDataSet boxes, string actionUser)
		{
			IDbConnection connection = SqlManager.CreateConnection(false);
			IDbTransaction transaction = null;

			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();
				// The dataset returned by the private overload replaces the argument and is what
				// this method returns, so callers should use the returned dataset.
				boxes = UpdateBoxes(boxes, connection, transaction, actionUser);
				transaction.Commit();
			}
			catch (Exception exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}

				string faultMessage = "Failed to update boxes";
				// A failure that DataHelper recognises as a duplicate key gets an extra note about
				// the box number; every other failure keeps the plain message.
				if (DataHelper.DuplicateKeyException(exception))
					faultMessage += ", box number already exists.";

				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(faultMessage, exception);
			}
			finally
			{
				DataHelper.CloseConnection(connection);
			}

			return boxes;
		}

		/// <summary>
		/// Deletes one box by id in a standalone call, outside the transaction that UpdateBoxes
		/// uses.
		/// </summary>
		public void DeleteBox(int boxId, DateTime actionDate, string actionUser)
		{
			StoredProcedure storedProcedure = new StoredProcedure("gsp_ls_bx_Delete");
			
			storedProcedure.AddParameter("p_action", "Delete");
			storedProcedure.AddParameter("p_bx_act_date", actionDate);
			storedProcedure.AddParameter("p_bx_act_user", actionUser);
			storedProcedure.AddParameter("p_bx_id", boxId);

			DataHelper.Update(storedProcedure, "Failed to delete box");
		}

		/// <summary>
		/// Each column is bound by name with a SQL type and a size. VarChar columns give their
		/// length, for example 20 for bx_box_no, while Int and DateTime columns use 0. The key
		/// column and the action user go to the constructor instead of being added as parameters.
		/// </summary>
		static private BoxDataSet UpdateBoxes(BoxDataSet boxes, IDbConnection connection, IDbTransaction transaction, string actionUser)
		{
			CommandBuilder commandBuilder = new CommandBuilder(connection, transaction, "ls", "bx", actionUser, "bx_id");
			commandBuilder.AddParameter("p_bx_box_no", SqlDbType.VarChar, 20, "bx_box_no");
			commandBuilder.AddParameter("p_bx_location", SqlDbType.VarChar, 30, "bx_location");
			commandBuilder.AddParameter("p_bx_matter_no", SqlDbType.Int, 0, "bx_matter_no");
			commandBuilder.AddParameter("p_bx_recd_date", SqlDbType.DateTime, 0, "bx_recd_date");
			commandBuilder.AddParameter("p_bx_recd_from", SqlDbType.VarChar, 50, "bx_recd_from");
			commandBuilder.AddParameter("p_bx_remarks", SqlDbType.VarChar, 50, "bx_remarks");
			commandBuilder.AddParameter("p_bx_ret_date", SqlDbType.DateTime, 0, "bx_ret_date");

			return (BoxDataSet)commandBuilder.Update(boxes, "Boxes");
		}
	}
}
