/*
 * Reads and writes parent/child entity relationships through stored procedures. The two public
 * write methods each open a connection and a transaction and pass the transaction to a private
 * overload that turns dataset rows into stored procedure calls. They then commit, or on a
 * SystemException roll back and rethrow it wrapped in a ServiceException. The save overload sends
 * rows marked deleted through the private delete overload inside the same transaction, so a batch
 * of adds, edits and deletes commits or rolls back as one unit. Most read methods open their own
 * connection without a transaction, run one procedure to fill a typed table, an untyped DataSet or
 * a list, and close the connection in finally; SearchByVarious hands its query to
 * SqlHelper.FillDataTable instead.
 */
using System;
using System.Collections.Generic;
using System.Data;

using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;

namespace SolriVex.PracticeManagement.ApplicationService.RelatedEntities
{
    /// <summary>
    /// Responsible for acting as a facade for all operations related to the
    /// Related Entities relationships and their primary consumers.
    /// </summary>
    public class RelatedEntitiesManager : MarshalByRefObject
    {

        /// <summary>
        /// Saves every pending change in the RelatedEntities table of the dataset in one
        /// transaction and returns the id from the last added or modified row that the procedure
        /// reported back, or 0 if there was none. UserID is recorded as the acting user on adds and
        /// edits, and is also passed on for deletes.
        /// </summary>
        public int UpdateRelatedEntities(RelatedEntitiesDataSet ds, string UserID)
        {
            int id = 0;
            // Both start as null so that the catch and finally blocks can run whichever step
            // failed, including CreateConnection itself.
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                id = UpdateRelatedEntities(ds, UserID, tran);

                // Commit is reached only if every row was saved; any failure in the loop skips it
                // and goes to the catch block.
                tran.Commit();

            }
            catch (System.SystemException se)
            {
                // If the failure came before BeginTransaction, tran is still null, and the
                // exception from Rollback is swallowed here. The caller then still gets the
                // original failure as the inner exception of the ServiceException.
                try { tran.Rollback();  }
                catch (System.Exception) {}

                string message = @"Unable to update Related Entities. " +
                                 @"Addtional messages may provide more information.";
                // Only exceptions derived from System.SystemException are wrapped here; other
                // exception types leave the method without this rollback.
                throw new ServiceException(message, se);
            }
            finally
            {
                // The connection is closed only when it is still open, so a connection that failed
                // to open, or was closed elsewhere, is left alone.
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// Walks every row in the table and decides from its RowState what to send to the database.
        /// The returned id is overwritten by each add or modify whose output parameter comes back
        /// non-null. So for an added row that gets id 41 followed by a modified row with id 7, the
        /// result is 7. Deleted rows never change the result.
        /// </summary>
        private int UpdateRelatedEntities(RelatedEntitiesDataSet ds, string UserID, IDbTransaction tran)
        {
            int id = 0;

            foreach (RelatedEntitiesDataSet.RelatedEntitiesRow row
                in ds.RelatedEntities)
            {
                // Either "Add" or "Modify" once the switch falls through; deleted and other rows
                // leave the loop iteration with continue.
                string action = "";

                switch (row.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    case DataRowState.Deleted:
                        // Undoes the deletion in memory so that cmre_id and cmre_act_date can be
                        // read; ADO.NET throws when you read current values of a row in the
                        // Deleted state. As a result the row ends up Unchanged in the caller's
                        // dataset.
                        row.RejectChanges();
                        // The deletion goes through the same transaction as the adds and edits, so
                        // a later failing row also rolls back deletes already sent.
                        DeleteDataSet dds = GeneralManager.GetDeleteDataSet(row.cmre_id, row.cmre_act_date, UserID);
                        DeleteRelatedEntities(dds, tran);
                        continue;
                    default:
                        // Unchanged and detached rows need no database work and are skipped.
                        continue;
                }

                /////////////////////////////////////////////////////////
                // Save record to database
                /////////////////////////////////////////////////////////
                StoredProcStatement cmd = new StoredProcStatement(
                    "gsp_en_cmre_Update");

                // A single update procedure handles both inserts and edits; p_action tells it
                // which one to do.
                cmd.Parameters.Add(new Parameter("p_action",
                                    action));
                cmd.Parameters.Add(new Parameter("p_cmre_act_date",
                                    row.cmre_act_date));
                cmd.Parameters.Add(new Parameter("p_cmre_act_user",
                                    UserID));
                cmd.Parameters.Add(new Parameter("p_cmre_child",
                                    row.cmre_child));
                // InputOutput so the procedure can write back an id, for example the one it
                // assigns to a newly added row; it is read back after execution.
                cmd.Parameters.Add(new Parameter("p_cmre_id",
                                    row.cmre_id, ParameterDirection.InputOutput));
                cmd.Parameters.Add(new Parameter("p_cmre_parent",
                                    row.cmre_parent));
                cmd.Parameters.Add(new Parameter("p_cmre_reason",
                                    row.cmre_reason));
                cmd.Parameters.Add(new Parameter("p_cmre_remarks",
                                    row.cmre_remarks));

                //Execute the command within the transaction
                IDbCommand sqlCmd = cmd.Command;
                // Binding the command to the transaction's connection and transaction makes it
                // part of the caller's unit of work instead of running on its own.
                sqlCmd.Connection = tran.Connection;
                sqlCmd.Transaction = tran;
                SqlManager.ExecuteNonQuery(sqlCmd);

                // The parameter is looked up by its '@'-prefixed name, while it was added without
                // the prefix above.
                IDataParameter param = sqlCmd.Parameters["@p_cmre_id"]
                    as IDataParameter;

                // A DBNull output leaves id unchanged from the previous row. A non-null value must
                // be a boxed int or the cast throws, and the outer method then wraps that failure.
                if (param != null && param.Value != DBNull.Value)
                {
                    id = (int)param.Value;
                }
            }
            return id;
        }

        /// <summary>
        /// Public entry point for deleting relationships listed in a DeleteDataSet. It uses the
        /// same connection, transaction, rollback and wrapping steps as the public save method, but
        /// returns nothing.
        /// </summary>
        public void DeleteRelatedEntities(DeleteDataSet dds)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                DeleteRelatedEntities(dds, tran);

                tran.Commit();

            }
            catch (System.SystemException se)
            {
                // The inner catch swallows the failure when tran was never created, so the
                // original exception is the one reported.
                try { tran.Rollback(); }
                catch (System.Exception) { }

                string message = @"Unable to delete Related Entity. " +
                                 @"Addtional messages may provide more information.";
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Issues one gsp_en_cmre_Delete call per row of the Delete table inside the given
        /// transaction. An empty table sends nothing. The acting date and user come from each row
        /// rather than from a separate argument.
        /// </summary>
        private void DeleteRelatedEntities(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                /////////////////////////////////////////////////////////
                // Delete record from database
                /////////////////////////////////////////////////////////
                StoredProcStatement cmd = new StoredProcStatement(
                    "gsp_en_cmre_Delete");

                // The delete procedure also receives an action value, fixed to "Delete" here.
                cmd.Parameters.Add(new Parameter("p_action",
                                    @"Delete"));
                cmd.Parameters.Add(new Parameter("p_cmre_act_date",
                                    row.act_date));
                cmd.Parameters.Add(new Parameter("p_cmre_act_user",
                                    row.act_user));
                cmd.Parameters.Add(new Parameter("p_cmre_id",
                                    row.id));

                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = tran.Connection;
                sqlCmd.Transaction = tran;
                SqlManager.ExecuteNonQuery(sqlCmd);
            }
        }

        /// <summary>
        /// Queries the database for a Related Entities based on the 
        /// specified parameter.
        /// </summary>
        /// <param name="Parent">Parent</param>
        public RelatedEntitiesDataSet GetRelatedEntitiesByParent(string Parent)
        {
            // A plain read: no transaction is opened, and the connection is closed in finally
            // after the adapter fills the typed table. A parent with no relationships yields an
            // empty table rather than an error.
            IDbConnection conn = null;
            var ds = new RelatedEntitiesDataSet();

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement cmd =
                    new StoredProcStatement(@"usp_en_cmre_GetRelatedEntitiesByParent");
                cmd.Parameters.Add(new Parameter("p_cmre_parent",
                                    Parent));
            
                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(sqlCmd);
                // The results go into the RelatedEntities table of the typed dataset, so the
                // procedure's columns are matched to that table's columns.
                adapter.Fill(ds.RelatedEntities);
            }
            catch (System.SystemException se)
            {
                string message = "Unable to retrieve related entities for parent entity: " + Parent;
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Queries the database for a Related Entities based on the 
        /// specified parameter.
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <returns>EntityRelationChild</returns>
        public List<EntityRelationChild> GetChildEntities(string parent)
        {
            // Unlike the other reads, this one builds EntityRelationChild objects straight from a
            // data reader instead of filling a dataset.
            IDbConnection conn = null;
            var ds = new List<EntityRelationChild>();

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement cmd =
                    new StoredProcStatement(@"usp_en_cmre_GetRelatedEntitiesByParent2");
                cmd.Parameters.Add(new Parameter("p_cmre_parent",
                                    parent));

                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                // The reader is disposed by the using block before finally closes the connection.
                using (var dr = sqlCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Columns are read by position, so the procedure must return the id,
                        // reason code, name, reason description and a child flag in that order.
                        // The typed getters expect non-null values of matching types; an invalid
                        // cast is a SystemException and is wrapped below. The id and reason code
                        // are upper-cased, so "ab12" is returned as "AB12".
                        ds.Add(new EntityRelationChild
                        {
                            EntityId = dr.GetString(0)
                                            .ToUpper(),
                            ReasonCode = dr.GetString(1)
                                            .ToUpper(),
                            EntityName = dr.GetString(2),
                            ReasonDescription = dr.GetString(3),
                            HasChildren = dr.GetBoolean(4)
                        });
                    }
                }
            }
            catch (System.SystemException se)
            {
                string message =
                    "Unable to retrieve related entities for parent entity: " +
                    parent;
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Queries the database for a Related Entities based on the 
        /// specified parameter.
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="reason">Reason</param>
        public RelatedEntitiesDataSet GetRelatedEntitiesByParentAndReason(string parent, string reason)
        {
            // Same pattern as the parent-only lookup, with the reason as a second filter passed to
            // its own procedure.
            IDbConnection conn = null;
            var ds = new RelatedEntitiesDataSet();

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement cmd =
                    new StoredProcStatement(@"usp_en_cmre_GetRelatedEntitiesByParentAndReason");
                cmd.Parameters.Add(new Parameter("p_cmre_parent",
                                    parent));
                cmd.Parameters.Add(new Parameter("p_cmre_reason",
                                    reason));
            
                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(sqlCmd);
                adapter.Fill(ds.RelatedEntities);
            }
            catch (System.SystemException se)
            {
                string message = "Unable to retrieve related entities for parent entity: " + parent;
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Queries the database for a Related Entities based on the 
        /// specified parameter.
        /// </summary>
        /// <param name="id">ID</param>
        public RelatedEntitiesDataSet GetRelatedEntityByID(int id)
        {
            // Fills the typed table with the row matching the id; an unknown id gives an empty
            // table. The id appears in the error message when the read fails.
            IDbConnection conn = null;
            var ds = new RelatedEntitiesDataSet();

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement cmd =
                    new StoredProcStatement(@"usp_en_cmre_GetRelatedEntityByID");
                cmd.Parameters.Add(new Parameter("p_cmre_id",
                                    id));
            
                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(sqlCmd);
                adapter.Fill(ds.RelatedEntities);
            }
            catch (System.SystemException se)
            {
                string message = "Unable to retrieve related entities for id: " + id.ToString();
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Queries the database for a Related Entities based on the 
        /// specified parameters.
        /// </summary>
        /// <param name="relationshipId">Relationship ID</param>
        /// <param name="parentEntity">Parent entity</param>
        /// <param name="childEntity">Child entity</param>
        /// <param name="reason">Reason</param>
        public RelatedEntitiesDataSet SearchByVarious(int? relationshipId=null, string parentEntity=null, string childEntity=null, string reason=null)
        {
            // Each filter defaults to null and is passed under its procedure parameter name; how
            // nulls are handled is left to SqlHelper.FillDataTable and the procedure. The last
            // argument is the error text given to the helper.
            return SqlHelper.FillDataTable<RelatedEntitiesDataSet, RelatedEntitiesDataSet.RelatedEntitiesDataTable>(
                "usp_en_cmre_SearchByVarious",
                new Dictionary<string, object> {
                    { "p_cmre_id", relationshipId },
                    { "p_cmre_parent", parentEntity},
                    { "p_cmre_child", childEntity },
                    {"p_cmre_reason", reason }
                },
                "Error fetching entity relationships");
        }

        /// <summary>
        /// Queries the database for a Related Entities based on the 
        /// specified parameter.
        /// </summary>
        /// <param name="Parent">Parent</param>
        public System.Data.DataSet GetPreviousRelationshipsByParent(string Parent)
        {
            // Reads from the cmrh procedure rather than cmre, and fills an untyped DataSet. Result
            // tables therefore get the adapter's default names and the columns the procedure
            // returns.
            IDbConnection conn = null;
            var ds = new System.Data.DataSet();

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement cmd =
                    new StoredProcStatement(@"usp_en_cmrh_GetRelatedEntitiesByParent");
                cmd.Parameters.Add(new Parameter("p_cmrh_parent",
                                    Parent));

                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(sqlCmd);
                adapter.Fill(ds);
            }
            catch (System.SystemException se)
            {
                string message = "Unable to retrieve previous relationships for parent entity: " + Parent;
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        ///<summary>
        ///Gets the list of attributes from the database given the specified filters.
        ///</summary>
        ///<param name="Parent">Parent</param>
        ///<param name="Attribute">Attribute</param>
        ///<param name="NotAttribute">Include entities with attribute?</param>
        ///<param name="ExcludeNonPeople">Exclude companies?</param>
        public RelatedEntitiesDataSet GetRelatedEntitiesByAttributes(string Parent, string Attribute, bool NotAttribute, bool ExcludeNonPeople)
        {
            // Both boolean filters are sent as "Y" or "N" strings rather than as booleans.
            IDbConnection conn = null;
            var ds = new RelatedEntitiesDataSet();

            try
            {
                //Create parameters
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement cmd =
                    new StoredProcStatement(@"usp_en_cmre_GetRelatedEntitiesByAttributes");
                cmd.Parameters.Add(new Parameter("p_cmre_parent",
                                    Parent));
                cmd.Parameters.Add(new Parameter("p_cl_attr",
                                    Attribute));
                cmd.Parameters.Add(new Parameter("p_notAttribute",
                                    NotAttribute ? "Y" : "N"));
                cmd.Parameters.Add(new Parameter("p_excludeNonPeople",
                                    ExcludeNonPeople ? "Y" : "N"));

                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(sqlCmd);
                adapter.Fill(ds.RelatedEntities);
            }
            catch (System.SystemException se)
            {
                string message = "Unable to retrieve related entities";
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Multi-parent overload. It joins the parent ids and relationship codes into
        /// comma-separated strings and passes them, with the attribute filters, to srvcm_cmaddcn,
        /// returning whatever tables it produces.
        /// </summary>
        public DataSet GetRelatedEntitiesByAttributes(
            List<string> ParentIDList,
            string AttributeType,
            string AttributeCode, 
            bool NotAttribute, 
            bool ExcludeNonPeople,
            bool ExcludePlural,
            List<string> Relationships)
        {
            // Builds the list without a leading comma: ["A1","B2","C3"] becomes "A1,B2,C3", and an
            // empty list gives an empty string.
            var IDs = string.Empty;
            foreach (var id in ParentIDList)
            {
                IDs += (IDs == string.Empty ? "" : ",") + id;
            }
            var Relations = string.Empty;
            foreach (var rel in Relationships)
            {
                Relations += (Relations == string.Empty ? "" : ",") + rel;
            }

            // Checked before any connection is opened. The ServiceException is thrown outside the
            // try block, so it reaches the caller as is rather than being wrapped again.
            if (IDs.Length > 8000)
            {
                throw new ServiceException(@"Too many entities were selected. Reduce the number of selected entities and retry");
            }
            IDbConnection conn = null;

            var ds = new DataSet();
            // Constraint checking is turned off on the untyped result set before it is filled.
            ds.EnforceConstraints = false;

            try
            {
                //Create parameters
                conn = SqlManager.CreateConnection(true);

                var cmd = new StoredProcStatement(@"srvcm_cmaddcn");
                cmd.Parameters.Add(new Parameter(@"w_list", IDs));
                cmd.Parameters.Add(new Parameter(@"w_op_list", Relations));
                // The company and plural exclusions are sent as "Y" or "N".
                cmd.Parameters.Add(new Parameter(@"w_excl_company", ExcludeNonPeople ? "Y" : "N"));
                cmd.Parameters.Add(new Parameter(@"w_excl_plural", ExcludePlural ? "Y" : "N"));
                // Unlike the other flags, the negation is sent as the word "Not" or an empty
                // string.
                cmd.Parameters.Add(new Parameter(@"w_not", NotAttribute ? "Not" : ""));
                cmd.Parameters.Add(new Parameter(@"w_attr_type", AttributeType));
                cmd.Parameters.Add(new Parameter(@"w_attr_code", AttributeCode));

                IDbCommand sqlCmd = cmd.Command;
                sqlCmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(sqlCmd);
                // Fill adds one table per result set returned by the procedure, under the
                // adapter's default table names.
                adapter.Fill(ds);

            }
            catch (System.SystemException se)
            {
                string message = "Unable to retrieve related entities";
                throw new ServiceException(message, se);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(
                        ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return ds;
        }
    }
}
