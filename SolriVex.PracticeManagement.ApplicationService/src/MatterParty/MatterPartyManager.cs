/*
 * Adds invitation records that link entities to a matter. It can also invite related entities
 * whose relationship reason is in a given list. GenerateInvitations stores its connection and
 * transaction in the _conn and _tran fields. GenerateInvitation and AddInvitation depend on those
 * fields, so AddInvitation works only while GenerateInvitations has set them. All invitations from
 * one call are committed together or rolled back together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.RelatedEntities;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sinks;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.MatterParty
{
    public class MatterPartyManager : MarshalByRefObject
    {

        /// <summary>
        /// Replaced at each GenerateInvitations call. AddInvitation reads it, so one instance
        /// should run only one GenerateInvitations call at a time.
        /// </summary>
        private IDbConnection _conn;

        /// <summary>
        /// The transaction that AddInvitation attaches to every insert. It is committed or rolled
        /// back by GenerateInvitations.
        /// </summary>
        private IDbTransaction _tran;

        public MatterPartyManager()
        {
        }

        /// <summary>
        /// relationships, onlyNonPeople and filter apply to every entity in the list. Only the
        /// entity numbers change from one GenerateInvitation call to the next.
        /// </summary>
        public void GenerateInvitations(List<string> entities, int matterNo, List<string> relationships, bool onlyNonPeople, string filter, string actUser)
        {
            _conn = SqlManager.CreateConnection(true);
            
            try
            {
                _tran = _conn.BeginTransaction();

                foreach (string entityNo in entities)
                {
                    GenerateInvitation(entityNo, matterNo, relationships, onlyNonPeople, filter, actUser);
                }
                
                _tran.Commit();

            }
            catch(SystemException se)
            {
                // A failing rollback is ignored, so the caller sees the original error rather than
                // the rollback failure.
                try
                {
                    _tran.Rollback();
                }
                catch
                {
                }
                // Only a SystemException triggers the rollback. Any other exception skips it and
                // goes straight to the finally block, which closes the connection.
                throw new Exception.ServiceException("Error adding invitation", se);
                
            }
            finally
            {
                if (_conn.State.Equals(ConnectionState.Open))
                {
                    _conn.Close();
                }
            }
        }
        
        /// <summary>
        /// With onlyNonPeople, the entity is invited only when its type is non-null and does not
        /// start with "P". Related entities are collected in either case, even when the entity
        /// itself was skipped.
        /// </summary>
        private void GenerateInvitation(string entityNo, int matterNo, List<string> relationships, bool onlyNonPeople, string filter, string actUser)
        {
            List<string> relatedEntities = new List<string>();

            if (onlyNonPeople)
            {
                string entityType = this.GetEntityType(entityNo);

                // GetEntityType returns an empty string when no details row exists. An empty
                // string does not start with "P", so such an entity is still invited.
                if (entityType != null && !entityType.StartsWith("P"))
                {
                    AddInvitation(matterNo, entityNo, actUser);
                }
            }
            else
            {
                AddInvitation(matterNo, entityNo, actUser);
            }

            if (relationships != null && relationships.Count > 0)
            {
                RelatedEntitiesManager relatedEntitiesManager = new RelatedEntitiesManager();

                // onlyNonPeople is passed to the related entity lookup, and the children it
                // returns are not checked for type again here.
                RelatedEntitiesDataSet relatedEntitiesDataSet = relatedEntitiesManager.GetRelatedEntitiesByAttributes(entityNo, filter, false, onlyNonPeople);
                
                foreach (RelatedEntitiesDataSet.RelatedEntitiesRow row in relatedEntitiesDataSet.RelatedEntities)
                {
                    if (this.FindRelationship(row.cmre_reason, relationships) && !relatedEntities.Contains(row.cmre_child))
                    {
                                                // Duplicate children are skipped, so a child
                                                // reached through two matching relationships is
                                                // added once.
                                                relatedEntities.Add(row.cmre_child);
                    }
                }
            }
            
            // relatedEntities is local to this call. A child shared by two entities in the list,
            // or one that is also in the list itself, is therefore invited more than once.
            foreach (string person in relatedEntities)
            {
                AddInvitation(matterNo, person, actUser);
            }


        }
        
        /// <summary>
        /// Returns true on an exact, case-sensitive string match with any item in the list.
        /// </summary>
        private bool FindRelationship(string relationship, List<string> relationships)
        {
            foreach (string item in relationships)
            {
                if (item == relationship)
                {
                    return true;
                }
            }

            return false;
        }
        
        private string GetEntityType(string entityNo)
        {
            string type = "";

            Entity.EntityManager entityManager = new Entity.EntityManager();

            EntityDetailsDataSet ds = entityManager.GetEntityDetails(entityNo, null);

            if (ds.Entity.Rows.Count > 0)
            {
                type = ds.Entity[0].cm_type;
            }
            return type;
        }
        
        /// <summary>
        /// Inserts one invitation with status "CR" through gsp_ma_cmat_Update, using action "Add"
        /// and id 0. It runs on the shared _conn and _tran, so it becomes part of the caller's
        /// transaction. The two DateTime.Now reads are separate calls and may differ slightly.
        /// </summary>
        private void AddInvitation(int matterNo, string person, string actUser)
        {
            StoredProcStatement sql = new StoredProcStatement("gsp_ma_cmat_Update");

            sql.Parameters.Add(new Parameter("p_action", "Add"));
            sql.Parameters.Add(new Parameter("p_cmat_act_date", DateTime.Now));
            sql.Parameters.Add(new Parameter("p_cmat_act_user", actUser));
            sql.Parameters.Add(new Parameter("p_cmat_id", 0));
            sql.Parameters.Add(new Parameter("p_cmat_matter", matterNo));
            sql.Parameters.Add(new Parameter("p_cmat_person", person));
            sql.Parameters.Add(new Parameter("p_cmat_remarks", ""));
            sql.Parameters.Add(new Parameter("p_cmat_status", "CR"));
            sql.Parameters.Add(new Parameter("p_cmat_status_date", DateTime.Now));

            IDbCommand cmd = sql.Command;
            cmd.Connection = _conn;
            cmd.Transaction = _tran;
            
            SqlManager.ExecuteNonQuery(cmd);
        }


    }

}
