/*
 * Reads, creates and saves client attribute rows of an EntityAttributeDataSet through stored
 * procedures. GetClientAttributes fills the EntityAttributes table for one client number, and
 * GetNewClientAttribute returns a dataset holding one blank row in the Added state.
 * UpdateAttributes takes such a dataset back and, inside one transaction, sends each added or
 * modified row to UpdateAttribute and each deleted row to the transactional DeleteAttribute. The
 * public DeleteAttribute wraps that same transactional overload in a transaction of its own. Each
 * public method turns a SystemException into a ServiceException and closes the connection if it is
 * still open.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;

namespace SolriVex.PracticeManagement.ApplicationService.Attributes
{
    /// <summary>
    /// Summary description for AttributeManager.
    /// </summary>
    public class AttributeManager : MarshalByRefObject
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AttributeManager()
        {
        }

        /// <summary>
        /// Gets client attributes
        /// </summary>
        /// <param name="entityNo">entityNo</param>
        public EntityAttributeDataSet GetClientAttributes(string entityNo)
        {
            EntityAttributeDataSet ds = new EntityAttributeDataSet();

            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement stmt = new StoredProcStatement("usp_en_cl_GetEntityAttributes");
                stmt.Parameters.Add(new Parameter("p_cl_client_no", entityNo));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                // Fill loads whatever rows the procedure returns into EntityAttributes; when the
                // client has no attributes the table is left empty and the empty dataset is
                // returned.
                da.Fill(ds.EntityAttributes);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve entity attributes", e);
            }
            finally
            {
                // conn stays null when CreateConnection throws, so this null check keeps the
                // finally block from raising a new error that would replace the original one.
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Gets new cl attribute 
        /// </summary>
        /// <param name="actUser">actUser</param>
        public EntityAttributeDataSet GetNewClientAttribute(string actUser)
        {
            // dataset
            EntityAttributeDataSet ds = new EntityAttributeDataSet();

            // empty row w/default data
            EntityAttributeDataSet.EntityAttributesRow attributesRow = ds.EntityAttributes.NewEntityAttributesRow();
            attributesRow.cl_act_date = System.DateTime.Now;
            attributesRow.cl_act_usr = actUser;
            attributesRow.cl_attr = "";
            attributesRow.cl_client_no = "";
            attributesRow.cl_id = 0;
            attributesRow.cl_remarks = "";
            attributesRow.cl_type = "";

            // Adding the row leaves it in the Added state, so passing this dataset back to
            // UpdateAttributes sends it to gsp_en_cl_Update with action "Add".
            ds.EntityAttributes.AddEntityAttributesRow(attributesRow);

            return ds;
        }

        /// <summary>
        /// Updates client attributes
        /// </summary>
        /// <param name="ds">ds</param>
        /// <param name="actUser">actUser</param>
        public void UpdateAttributes(EntityAttributeDataSet ds, string actUser)
        {
            IDbConnection conn = null;
            IDbTransaction trans = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // All rows share this one transaction, so a failure on any row rolls back the rows
                // already sent.
                trans = conn.BeginTransaction();

                foreach (EntityAttributeDataSet.EntityAttributesRow dr in ds.EntityAttributes)
                {
                    // Rows in any other state, such as Unchanged, match no case and send nothing
                    // to the database.
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            {
                                UpdateAttribute("Add", dr, trans);
                                break;
                            }
                        case DataRowState.Modified:
                            {
                                UpdateAttribute("Modify", dr, trans);
                                break;
                            }
                        case DataRowState.Deleted:
                            {
                                // reject change to get the original row data
                                dr.RejectChanges();
                                // A Deleted row's fields cannot be read, which is why
                                // RejectChanges runs first; it returns the row to Unchanged with
                                // its original values, so the row stays in the caller's dataset as
                                // Unchanged afterwards.
                                DeleteAttribute(GeneralManager.GetDeleteDataSet(dr.cl_id, dr.cl_act_date, actUser), trans);
                                break;
                            }
                    }
                }

                trans.Commit();
            }
            catch (SystemException e)
            {
                // Roll back the transaction
                try
                {
                    // trans is still null if the connection or transaction could not be created;
                    // the exception that Rollback then raises is swallowed by the empty catch, so
                    // the original error is the one wrapped below.
                    trans.Rollback();
                }
                catch
                { }

                // Only SystemException is caught here; other exceptions leave the method without
                // the explicit rollback and without being wrapped.
                throw new ServiceException("Unable to add attribute to client", e);
            }
            finally
            {
                // close the connection
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Updates attribute
        /// </summary>
        /// <param name="action">action</param>
        /// <param name="dr">dr</param>
        /// <param name="trans">trans</param>
        internal void UpdateAttribute(string action, EntityAttributeDataSet.EntityAttributesRow dr, IDbTransaction trans)
        {
            // Add and Modify go to the same procedure; only p_action tells them apart, and every
            // column of the row is passed either way.
            StoredProcStatement stmt = new StoredProcStatement("gsp_en_cl_Update");
            stmt.Parameters.Add(new Parameter("p_action", action));
            stmt.Parameters.Add(new Parameter("p_cl_act_date", dr.cl_act_date));
            stmt.Parameters.Add(new Parameter("p_cl_act_usr", dr.cl_act_usr));
            stmt.Parameters.Add(new Parameter("p_cl_attr", dr.cl_attr));
            stmt.Parameters.Add(new Parameter("p_cl_client_no", dr.cl_client_no));
            stmt.Parameters.Add(new Parameter("p_cl_date", dr.cl_date));
            stmt.Parameters.Add(new Parameter("p_cl_id", dr.cl_id));
            stmt.Parameters.Add(new Parameter("p_cl_remarks", dr.cl_remarks));
            stmt.Parameters.Add(new Parameter("p_cl_type", dr.cl_type));

            IDbCommand cmd = stmt.Command;
            // Binding the command to the transaction's connection and to the transaction itself
            // makes this call part of the caller's unit of work, which the caller commits or rolls
            // back.
            cmd.Connection = trans.Connection;
            cmd.Transaction = trans;

            SqlManager.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Deletes attribute
        /// </summary>
        /// <param name="dds">dds</param>
        public void DeleteAttribute(DeleteDataSet dds)
        {
            IDbConnection conn = null;
            IDbTransaction trans = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                trans = conn.BeginTransaction();

                // The standalone delete opens its own transaction so that all rows of dds are
                // removed together or not at all.
                DeleteAttribute(dds, trans);

                trans.Commit();
            }
            catch (SystemException e)
            {
                // Roll back the transaction
                try
                {
                    trans.Rollback();
                }
                catch
                { }

                throw new ServiceException("Unable to delete entity attribute", e);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes attribute
        /// </summary>
        /// <param name="dds">dds</param>
        /// <param name="trans">trans</param>
        internal void DeleteAttribute(DeleteDataSet dds, IDbTransaction trans)
        {
            // One gsp_en_cl_Delete call is made per row; an empty Delete table makes no calls, and
            // the caller's transaction then commits with nothing done.
            foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
            {
                StoredProcStatement stmt = new StoredProcStatement("gsp_en_cl_Delete");
                // Only the id, activity date and user go to the procedure, with p_action fixed to
                // Delete.
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_cl_act_date", dr.act_date));
                stmt.Parameters.Add(new Parameter("p_cl_act_usr", dr.act_user));
                stmt.Parameters.Add(new Parameter("p_cl_id", dr.id));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = trans.Connection;
                cmd.Transaction = trans;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }

    }
}
