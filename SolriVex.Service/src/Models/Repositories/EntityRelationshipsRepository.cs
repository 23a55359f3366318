/*
 * Gives add, update, delete and search access to relationship records between entities, working
 * through RelatedEntitiesManager and its RelatedEntitiesDataSet. Add and Update both copy the
 * model's editable fields into a dataset row through UpdateDataRow before saving with
 * UpdateRelatedEntities. Update and Delete reload the stored row by id first and throw
 * KeyNotFoundException when it is absent. Delete also needs that row's cmre_act_date to build its
 * delete request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.RelatedEntities;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Service.Models.Repositories
{
    public class EntityRelationshipsRepository
    {
        /// <summary>
        /// Builds a new, detached dataset with one added row and returns the integer that
        /// UpdateRelatedEntities gives back for it.
        /// </summary>
        public int Add(EntityRelationship newRelationship, string userId)
        {
            if (newRelationship == null)
            {
                throw new ArgumentNullException(nameof(newRelationship), "Cannot add entity relationship with null object.");
            }
            
            var mgr = new RelatedEntitiesManager();
            
            var ds = new RelatedEntitiesDataSet();
            var row =  ds.RelatedEntities.NewRelatedEntitiesRow();
            UpdateDataRow(newRelationship, row);
            // The change date is stamped only on add; UpdateDataRow never writes it.
            row.cmre_act_date = DateTime.Now;
            ds.RelatedEntities.AddRelatedEntitiesRow(row);
            return mgr.UpdateRelatedEntities(ds, userId);            
        }

        public void Update(EntityRelationship updatedRelationship, string userId)
        {
            if (updatedRelationship == null)
            {
                throw new ArgumentNullException(nameof(updatedRelationship), "Cannot update entity relationship with null object.");
            }

            if (!updatedRelationship.RelationshipId.HasValue)
            {
                throw new ArgumentException("Cannot update entity relationship without RelationshipId specified.", $"{nameof(updatedRelationship)}.{nameof(updatedRelationship.RelationshipId)}");
            }           

            var mgr = new RelatedEntitiesManager();
            // Only the first row returned for the id is changed. It keeps the cmre_act_date loaded
            // from storage, so the save sends the stored change date, not a new one.
            var ds = mgr.GetRelatedEntityByID(updatedRelationship.RelationshipId.Value);
            if (ds.RelatedEntities.Count == 0)
            {
                throw new KeyNotFoundException($"Could not find entity relationship {updatedRelationship.RelationshipId.Value} to update.");
            }

            UpdateDataRow(updatedRelationship, ds.RelatedEntities[0]);
            mgr.UpdateRelatedEntities(ds, userId);
        }

        public void Delete(int relationshipId, string userId)
        {
            var mgr = new RelatedEntitiesManager();
            var ds = mgr.GetRelatedEntityByID(relationshipId);
            if (ds.RelatedEntities.Count == 0)
            {
                throw new KeyNotFoundException($"Could not find entity relationship {relationshipId} to delete.");
            }

            // The delete request pairs the id with the stored change date and the acting user.
            var deleteDs = GeneralManager.GetDeleteDataSet(relationshipId, ds.RelatedEntities[0].cmre_act_date, userId);
            mgr.DeleteRelatedEntities(deleteDs);
        }

        /// <summary>
        /// Each filter left null is passed as null to SearchByVarious; an empty result gives an
        /// empty list.
        /// </summary>
        public List<EntityRelationship> Get(int? relationshipId = null, string parentEntity = null, string childEntity = null, string reason = null)
        {
            var mgr = new RelatedEntitiesManager();
            var ds = mgr.SearchByVarious(relationshipId, parentEntity, childEntity, reason);
            return ConvertDataRowsToModel(ds.RelatedEntities);
        }

        private List<EntityRelationship> ConvertDataRowsToModel(IEnumerable<RelatedEntitiesDataSet.RelatedEntitiesRow> relationshipRows)
        {
            return relationshipRows.Select(row => new EntityRelationship
            {
                RelationshipId = row.cmre_id,
                ParentId = row.cmre_parent,
                ChildId = row.cmre_child,
                ReasonId = row.cmre_reason,
                Remarks = row.cmre_remarks,
                ChangeUser = row.cmre_act_user,
                ChangeDate = row.cmre_act_date
            }).ToList();
        }

        /// <summary>
        /// Copies the parent, child, reason, remarks and change user only. The id and change date
        /// are left as the row already has them, so an update cannot move a relationship to another
        /// id.
        /// </summary>
        private void UpdateDataRow(EntityRelationship relationship, RelatedEntitiesDataSet.RelatedEntitiesRow row)
        {
            row.cmre_parent = relationship.ParentId;
            row.cmre_child = relationship.ChildId;
            row.cmre_reason = relationship.ReasonId;
            row.cmre_remarks = relationship.Remarks;
            row.cmre_act_user = relationship.ChangeUser;
        }
    }
}
