/*
 * Reads and writes label settings as three comma-separated strings through stored procedures,
 * mapping them to and from LabelDimensions by position. Reading takes the first row, splits each
 * column and parses fields by index. Writing joins each group with ConcatValues in the same order.
 * Both methods close the connection in finally and rewrap any SystemException as a
 * ServiceException carrying only its message.
 */
using System;
using System.Text;
using System.Data;

using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.Labels
{
	/// <summary>
	/// Loads label dimensions and provides them to other teirs
	/// </summary>
	public class LabelManager : MarshalByRefObject
	{
		public LabelManager()
		{
		}
		/// <summary>
		/// Gets the Label Dimension data from the PARAMETER table
		/// </summary>
		public LabelDimensions GetLabelDimensions()
		{
			// Starts from the constructor defaults, so a missing row or an empty column keeps
			// them.
			LabelDimensions dimency = new LabelDimensions();
			IDbConnection dbCn = null;
			try
			{	
				dbCn = SqlManager.CreateConnection(true);

				IDbCommand dbCmd = dbCn.CreateCommand();
				dbCmd.CommandText = "usp_ls_par_GetLabelDimensions";
				dbCmd.CommandType = CommandType.StoredProcedure;
				
				IDataReader reader = SqlManager.ExecuteReader(dbCmd);

				// With no row the defaults are returned, and finally still closes the connection.
				if(!reader.Read())
					return dimency;
				
				// Columns 0 to 2 must line up with p_par_details_1 to 3 in UpdateLabelDimensions.
				string dims1 = reader.GetString(0);
				string dims2 = reader.GetString(1);
				string dims3 = reader.GetString(2);

				if(dims1 != null && dims1 != "")
				{
					// A field missing from a non-empty string becomes 0 rather than its default,
					// so "15,7" sets Height and Width to 0.
					string[] list1 = dims1.Split(new Char [] {','});
					
					dimency.TopMargin = GetIntValue(list1, 0);
					dimency.SideMargin = GetIntValue(list1, 1);
					dimency.Height = GetIntValue(list1, 2);
					dimency.Width = GetIntValue(list1, 3);
				}

				if(dims2 != null && dims2 != "")
				{
					string[] list2 = dims2.Split(new Char [] {','});

					// Vertical comes before horizontal here, matching the write order.
					dimency.VerticalPitch = GetIntValue(list2, 0);
					dimency.HorizontalPitch = GetIntValue(list2, 1);
					dimency.NumberAcross = GetIntValue(list2, 2);
					dimency.NumberDown = GetIntValue(list2, 3);
				}

				if(dims3 != null && dims3 != "")
				{
					string[] list3 = dims3.Split(new Char[] {','});

					// A lone "Arial" gives LabelFontSize 0.
					dimency.LabelFont = GetStringValue(list3, 0);
					dimency.LabelFontSize = GetIntValue(list3, 1);
				}
			}
			catch(System.SystemException e)
			{
				throw new Exception.ServiceException(e.Message);
			}
			finally
			{
				if(dbCn != null)
					dbCn.Close();
			}

			return dimency;
		}
		/// <summary>
		/// Updates the Label Dimension records using the parameter "dimensions"
		/// </summary>
		/// <param name="dimensions">The Label Dimension to update</param>
		public void UpdateLabelDimensions(LabelDimensions dimensions)
		{
			IDbConnection dbCn = null;
			try
			{	
				dbCn = SqlManager.CreateConnection(true);

				// The value order in each group is the position GetLabelDimensions reads back.
				string dimensionString1 = ConcatValues(new object[] 
				{
					dimensions.TopMargin,									
					dimensions.SideMargin,
					dimensions.Height,								
					dimensions.Width
				});

				string dimensionString2 = ConcatValues(new object[] 
				{
					dimensions.VerticalPitch,									
					dimensions.HorizontalPitch,
					dimensions.NumberAcross,								
					dimensions.NumberDown
				});
				
				// A null LabelFont throws in ConcatValues, and that exception surfaces as a
				// ServiceException.
				string dimensionString3 = ConcatValues(new object[] 
				{
					dimensions.LabelFont,									
					dimensions.LabelFontSize
				});

				var sqlCmd = new Sql.Statements.StoredProcStatement("usp_ls_par_UpdateLabelDimensions");
				sqlCmd.Parameters.Add(new Parameter("p_par_details_1", dimensionString1));
				sqlCmd.Parameters.Add(new Parameter("p_par_details_2", dimensionString2));
				sqlCmd.Parameters.Add(new Parameter("p_par_details_3", dimensionString3));
				var dbCmd = sqlCmd.Command;
				// The command built from the statement has no connection until it is set here.
				dbCmd.Connection = dbCn;
				SqlManager.ExecuteNonQuery(dbCmd);
			}
			catch(System.SystemException e)
			{
				throw new Exception.ServiceException(e.Message);
			}
			finally
			{
				if(dbCn != null)
					dbCn.Close();
			}
		}

		/// <summary>
		/// Returns 0 for an index past the end or for non-numeric text. For ["15", " 7", "x"],
		/// index 1 gives 7, since int.Parse allows surrounding spaces, and index 2 gives 0. An
		/// OverflowException is not caught here.
		/// </summary>
		private int GetIntValue(string[] list, int index)
		{
			int result = 0;
			if (index >= list.Length)
				return result;
			try
			{
				result = int.Parse(list[index]);
			}
			catch(System.FormatException)
			{	
				return result;
			}
			return result;
		}

		/// <summary>
		/// Returns "" past the end, otherwise the element unchanged, spaces included.
		/// </summary>
		private string GetStringValue(string[] list, int index)
		{
			string result = "";

			if(index >= list.Length)
				return result;
			try
			{
				result = list[index].ToString();
			}
			catch(System.FormatException)
			{
				return result;
			}
			return result;
		}

		/// <summary>
		/// Joins the values with commas, then drops the trailing comma, so {15, 7, 38, 63} becomes
		/// "15,7,38,63". An empty array would make Remove throw, but both callers pass at least two
		/// values.
		/// </summary>
		private string ConcatValues(object[] values)
		{
			StringBuilder 	builder = new StringBuilder();
			foreach(object item in values)
			{
				builder.Append(item.ToString() + ",");
			}
			builder.Remove(builder.Length-1, 1);
			return builder.ToString();
		}
	}
}
