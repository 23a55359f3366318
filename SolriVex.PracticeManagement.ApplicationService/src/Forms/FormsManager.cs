/*
 * Serves form definitions and form records, including branded forms, through stored procedures.
 * GetFormDefinitions opens and closes its own connection. Every other method hands SqlHelper the
 * procedure name, the table or the parameter values, and the message to raise on failure. Boolean
 * options are turned into the strings "Y" or "N" before they reach a procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.DataSets;

using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.Forms
{
	public class FormsManager :MarshalByRefObject
	{
		/// <summary>
		/// Fills only the FormDefinition table, on a connection that finally closes. A
		/// SystemException becomes a ServiceException carrying the search error message.
		/// </summary>
		public FormsDataSet GetFormDefinitions()
		{
			FormsDataSet ds = new FormsDataSet();
			IDbConnection conn = null;
			try
			{
				conn = SqlManager.CreateConnection(true);

				StoredProcStatement sp = new StoredProcStatement("usp_fd_GetFormDefinitions");
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.FormDefinition);
			}
			catch(System.SystemException sExc)
			{
				throw new ServiceException("Form Definition Search Error", sExc);
			}
			finally
			{
				if (conn != null) 
				{
					conn.Close();
				}
			}
			return ds;
		}

        /// <summary>
        /// Passes the column names wpb_id and wpb_brand to SqlHelper.UpdateRecords along with
        /// gsp_rm_wp_Update. UpdateFormsBranded passes null in that position.
        /// </summary>
        public void UpdateForms(FormsDataSet.FormsDataTable forms)
        {
            SqlHelper.UpdateRecords("gsp_rm_wp_Update", forms, "Unable to update record(s)", "", new List<string>() { "wpb_id", "wpb_brand" }, null);
        }

		public void DeleteForms(DeleteDataSet delDS)
		{
			SqlHelper.DeleteRecords("gsp_rm_wp_Delete", delDS, "p_wp_act_date", "p_wp_act_user", "p_wp_id", "Unable to delete form(s)");
		}

        /// <summary>
        /// Called with no arguments, it sends p_include_invisible as "Y" and p_include_brands as
        /// "N".
        /// </summary>
        public FormsDataSet.FormsDataTable GetAllForms(bool includeInvisible = true, bool includeBrands = false)
        {
            return SqlHelper.FillDataTable<FormsDataSet.FormsDataTable>(
                "usp_rm_wp_GetAll",
                new Dictionary<string, object>
                {
                    { "p_include_invisible", includeInvisible ? "Y" : "N" },
                    { "p_include_brands", includeBrands ? "Y" : "N" },
                },
                "Unable to retrieve forms");
        }

        /// <summary>
        /// brand defaults to an empty string, which is sent as is and not as DBNull.
        /// </summary>
        public FormsDataSet.FormsDataTable SearchFormsByFormNo(string formNo, string brand = "", bool includeInvisible = true)
        {
            return SqlHelper.FillDataTable<FormsDataSet.FormsDataTable>(
                "usp_rm_wp_SearchByFormNo",
                new Dictionary<string, object>
                {
                    { "p_form_no", formNo },
                    { "p_brand", brand },
                    { "p_include_invisible", includeInvisible ? "Y" : "N" },
                },
                "Unable to retrieve forms");
        }

        /// <summary>
        /// Only the form number is sent; unlike the other searches, there is no visibility flag.
        /// </summary>
        public FormsDataSet.FormsDataTable SearchFormsByBrandParent(string formNo)
        {
            return SqlHelper.FillDataTable<FormsDataSet.FormsDataTable>(
                "usp_rm_wp_SearchByBrandParent",
                new Dictionary<string, object>
                {
                    { "p_form_no", formNo }
                },
                "Unable to retrieve forms");
        }

        public FormsDataSet.FormsDataTable SearchFormsByTemplate( string wpTemplate, bool includeInvisible = true )
        {
            return SqlHelper.FillDataTable<FormsDataSet.FormsDataTable>(
                "usp_rm_wp_SearchByTemplate",
                new Dictionary<string, object>
                {
                    { "p_wp_template", wpTemplate },
                    { "p_include_invisible", includeInvisible ? "Y" : "N" },
                },
                "Unable to retrieve forms");
        }

        /// <summary>
        /// Branded rows go to gsp_rm_wpb_Update with the same empty string argument as UpdateForms
        /// but no column list.
        /// </summary>
        public void UpdateFormsBranded(FormsDataSet.Forms_BrandDataTable formsBrandedDT)
        {
            SqlHelper.UpdateRecords(
                "gsp_rm_wpb_Update",
                formsBrandedDT,
                "Error updating branded forms",
                "",
                null,
                null);
        }

        /// <summary>
        /// The branded counterpart of DeleteForms, using gsp_rm_wpb_Delete and parameter names
        /// prefixed p_wpb_.
        /// </summary>
        public void DeleteFormsBranded(DeleteDataSet delDS)
        {
            SqlHelper.DeleteRecords("gsp_rm_wpb_Delete", delDS, "p_wpb_act_date", "p_wpb_act_user", "p_wpb_id", "Unable to delete branded form(s)");
        }
	}
}
