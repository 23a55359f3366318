/*
 * Reads and writes template view data through named stored procedures, loading results into a
 * typed TemplateViewsDataSet. Any SystemException is rethrown as a ServiceException with a fixed
 * message. The class has no fields, so calls share no state, and every method that opens a
 * connection closes it in its finally block. Saving sends only the added and modified rows of the
 * Template_View table inside one transaction. The internal overload lets a caller that already
 * owns a transaction take part in it. Deletion works either row by row from a DeleteDataSet or by
 * template name in one call.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using System.Collections.Generic;

namespace SolriVex.PracticeManagement.ApplicationService.TemplateViews
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another application domain reach it by
    /// reference.
    /// </summary>
    public class TemplateViewsManager : MarshalByRefObject
    {
        public TemplateViewsManager()
        {
        }

        /// <summary>
        /// Unlike the three-argument overload, this one calls the procedure with suffix 2 and also
        /// passes p_resource_type. The fill, connection handling and error wrapping are left to
        /// SqlHelper.FillDataTable, which receives the error message to use.
        /// </summary>
        public TemplateViewsDataSet GetTemplateViewValues(string user, int matter, string systemType,string resourceType)
        {   
            return  SqlHelper.FillDataTable<TemplateViewsDataSet,TemplateViewsDataSet.Template_View_ValueDataTable>(
                        "usp_dm_tv_GetValuesByMatter2",
                       new Dictionary<string, object>() {
                                      { "p_user",user},
                                      { "p_cma_matter", matter},
                                      { "p_system_type", systemType},
                                      { "p_resource_type", resourceType},
                                      { "p_currency_format", true }},
                        "Load Template View Values Error");
        }

         /// <summary>
         /// Fills only the Template_View_Value table of a new dataset; the other tables stay empty.
         /// </summary>
         public TemplateViewsDataSet GetTemplateViewValues(string user, int matter, string systemType)
        {   
           TemplateViewsDataSet tvds = new TemplateViewsDataSet();
           IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_dm_tv_GetValuesByMatter");

                statement.Parameters.Add(new Parameter("p_cma_matter", matter));
                statement.Parameters.Add(new Parameter("p_user", user));
                statement.Parameters.Add(new Parameter("p_system_type", systemType));
                statement.Parameters.Add(new Parameter("p_currency_format", true));

                IDbCommand cmd = statement.Command;
                cmd.Connection = connection;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
                // Parameters are matched by name, so the order in which they are added above does
                // not matter to the command.
                adapter.Fill(tvds.Template_View_Value);
            }
            catch (SystemException ex)
            {
                // Only SystemException is wrapped; other exception types pass through unchanged,
                // and the connection is still closed by the finally block.
                throw new ServiceException("Load Template View Values Error", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return tvds;
	    }

        /// <summary>
        /// Loads the Template_View rows for one template into a fresh dataset. These are the rows
        /// that UpdateTemplateViews later writes back.
        /// </summary>
        public TemplateViewsDataSet GetTemplateViews(string template)
        {     
            TemplateViewsDataSet tvds = new TemplateViewsDataSet();
            IDbConnection connection = SqlManager.CreateConnection(true);
            
            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_dm_tv_GetByTemplate");

                statement.Parameters.Add(new Parameter("p_tv_template", template));

                IDbCommand cmd = statement.Command;
                cmd.Connection = connection;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(tvds.Template_View);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Load Template View Error", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return tvds;
        }

        /// <summary>
        /// Opens a connection, runs the row-by-row save inside a single transaction and commits
        /// only after every row has succeeded.
        /// </summary>
        public void UpdateTemplateViews(TemplateViewsDataSet ds)
        {   
            IDbConnection connection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // BeginTransaction needs an open connection. If it throws, tran is still null and
                // the later Rollback call fails inside the empty catch.
                tran = connection.BeginTransaction();

                UpdateTemplateViews(ds, tran);

                tran.Commit();
            }
            catch (SystemException ex)
            {
                // Errors from Rollback are swallowed so that the original failure is the one
                // wrapped and rethrown.
                try
                {
                    tran.Rollback();
                }
                catch {}

                throw new ServiceException("Unable to update template views", ex);
            }
            finally
            {
                // The connection is closed only when it is still open.
                if (connection.State.Equals(ConnectionState.Open))
                    connection.Close();
            }
        }

        /// <summary>
        /// The caller owns the transaction: this method neither commits nor rolls back. Every
        /// command runs on the transaction's own connection.
        /// </summary>
        internal void UpdateTemplateViews(TemplateViewsDataSet ds,IDbTransaction tran)
        {
            if(ds.Template_View == null)
                return;

            foreach(TemplateViewsDataSet.Template_ViewRow row in ds.Template_View.Rows)
            {   
                string action = "";
            
                // Only Added and Modified rows produce a call. Deleted, Unchanged and Detached
                // rows hit the default branch and are skipped; deletion goes through
                // DeleteTemplateView instead.
                switch(row.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        // The timestamp is written into the row itself before the parameters are
                        // read, so the new row and the database receive the same value.
                        row.tv_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }
        
                // A single procedure serves both cases; p_action, "Add" or "Modify", tells it
                // whether to insert or update.
                StoredProcStatement statement = new StoredProcStatement("gsp_dm_tv_Update");

                statement.Parameters.Add(new Parameter("p_action", action));
                statement.Parameters.Add(new Parameter("p_tv_id", row.tv_id));
                statement.Parameters.Add(new Parameter("p_tv_template", row.tv_template));
                statement.Parameters.Add(new Parameter("p_tv_group", row.tv_group));
                statement.Parameters.Add(new Parameter("p_tv_seq", row.tv_seq));
                statement.Parameters.Add(new Parameter("p_tv_variable", row.tv_variable));
                statement.Parameters.Add(new Parameter("p_tv_label", row.tv_label));
                statement.Parameters.Add(new Parameter("p_tv_act_date", row.tv_act_date));
                statement.Parameters.Add(new Parameter("p_tv_act_user", row.tv_act_user));
                statement.Parameters.Add(new Parameter("p_tv_directive", row.tv_directive));
                statement.Parameters.Add(new Parameter("p_tv_template_mtm", row.tv_template_mtm));
                statement.Parameters.Add(new Parameter("p_tv_event", row.tv_event));
                statement.Parameters.Add(new Parameter("p_tv_hidden", row.tv_hidden));
                statement.Parameters.Add(new Parameter("p_tv_resource_types", row.tv_resource_types));
                statement.Parameters.Add(new Parameter("p_tv_system_types", row.tv_system_types));

                IDbCommand cmd = statement.Command;
                // A command inside a transaction must use that transaction's connection, so both
                // are set from tran.
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }


        /// <summary>
        /// Issues one gsp_dm_tv_Delete call per row of dds.Delete. No transaction wraps the loop,
        /// so rows deleted before a failure stay deleted.
        /// </summary>
        public void DeleteTemplateView(DeleteDataSet dds)
        {   
            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {    
                // An empty Delete table runs no command; the connection is just opened and closed.
                foreach(DeleteDataSet.DeleteRow row in dds.Delete.Rows)
                {
                    StoredProcStatement statement = new StoredProcStatement("gsp_dm_tv_Delete");
                    statement.Parameters.Add(new Parameter("p_action","Delete" ));
                    statement.Parameters.Add(new Parameter("p_tv_id", row.id));
                    // The row's act_date and act_user are passed through unchanged, not stamped
                    // here as an added row is in the save path.
                    statement.Parameters.Add(new Parameter("p_tv_act_date", row.act_date));
                    statement.Parameters.Add(new Parameter("p_tv_act_user", row.act_user));

                    IDbCommand cmd = statement.Command;
                    cmd.Connection = connection;

                    SqlManager.ExecuteNonQuery(cmd);
                }
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to delete template view", ex);
            }
            finally 
            {
                // Unlike UpdateTemplateViews, this closes the connection without first checking
                // its state.
                connection.Close();
            }
        }

        /// <summary>
        /// Uses a different procedure from the row-based overload and passes only the template
        /// name, with no id, action date or user.
        /// </summary>
        public void DeleteTemplateView(string template)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);
            try {

                StoredProcStatement statement = new StoredProcStatement("usp_dm_tv_Delete");

                statement.Parameters.Add(new Parameter("p_tv_template", template));

                IDbCommand cmd = statement.Command;
                cmd.Connection = connection;

                SqlManager.ExecuteNonQuery(cmd);

            } catch (SystemException ex) {
                throw new ServiceException("Unable to delete template view", ex);
            } finally {
                connection.Close();

            }
        }
    }
}
