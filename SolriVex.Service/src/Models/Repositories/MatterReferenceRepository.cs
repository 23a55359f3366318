/*
 * Maps matter references between MatterManager's data sets and MatterReference models, and
 * supports creation, lookup by id or by matter, and deletion. Single-record reads and writes use
 * the MatterReferences table of MatterReferenceDataSet, while the matter search returns a separate
 * VMatter_Ref table. ConvertDataRowsToModel therefore has one overload for each row type, both
 * with the same mapping. Add writes the model into the blank row from GetNewMatterReference
 * through UpdateDataRow before UpdateMatterReference saves it. Delete re-reads the record to get
 * the change date the delete row needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Service.Models.Repositories.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Matter;

namespace SolriVex.Service.Models.Repositories
{
    public class MatterReferenceRepository : IRepositoryAdd<MatterReference, int>,
                                   IRepositoryGet<MatterReference, int>,
                                   IRepositoryDelete<int>
    {
        #region Add

        public int Add(MatterReference newValue, string userId)
        {
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue", "Cannot add a matter reference with a null object");
            }

            // MatterNo is required because UpdateDataRow skips an unset MatterNo, which would
            // leave the new row's matter at whatever GetNewMatterReference supplied.
            if (!newValue.MatterNo.HasValue)
            {
                throw new ArgumentException("Cannot add a matter reference without specifying MatterNo", "newValue.MatterNo");
            }

            MatterManager mm = new MatterManager();
            MatterReferenceDataSet matterReferenceDataSet = mm.GetNewMatterReference();

            // Indexing [0] needs GetNewMatterReference to return a table with at least one row.
            UpdateDataRow(newValue, matterReferenceDataSet.MatterReferences[0]);

            int id = mm.UpdateMatterReference(matterReferenceDataSet);
            return id;
        }

        #endregion

        #region Get

        public MatterReference Get(int id)
        {
            MatterManager mm = new MatterManager();
            MatterReferenceDataSet mrDataSet;
            // The exception filter catches only the exact not-found message. Any other
            // ServiceException passes through without being caught.
            try
            {
                mrDataSet = mm.GetMatterRefRecord(id);
            }
            catch (ServiceException ex) when (ex.Message == "Matter References record not found")
            {
                throw new KeyNotFoundException($"Could not find matter reference with id {id}");
            }

            // An empty data set, or the manager's not-found error, means no record with this id. It
            // is reported as not found rather than returned as null.
            if (mrDataSet.MatterReferences.Count == 0)
            {
                throw new KeyNotFoundException($"Could not find matter reference with id {id}");
            }

            return ConvertDataRowsToModel(mrDataSet.MatterReferences).First();
        }

        /// <summary>
        /// There is no not-found check here: a matter whose search table is empty gives an empty
        /// list rather than an exception.
        /// </summary>
        public List<MatterReference> GetByMatterNo(int matterNo)
        {
            MatterManager mm = new MatterManager();
            var refs = mm.SearchMatterRefByMatterNo(matterNo);
            return ConvertDataRowsToModel(refs.VMatter_Ref);
        }

        #endregion

        #region Delete

        public void Delete(int id, string userId)
        {
            var mm = new MatterManager();
            // The manager's not-found ServiceException is not translated here, unlike in Get, so
            // it reaches the caller as is; only an empty table becomes KeyNotFoundException.
            MatterReferenceDataSet ref1 = mm.GetMatterRefRecord(id);
            if (ref1.MatterReferences.Count == 0)
            {
                throw new KeyNotFoundException("Failed to find MatterReference to delete");
            }

            DeleteDataSet ds = new DeleteDataSet();
            // The delete row pairs the requested id with the stored change date of the first
            // returned row and the acting user.
            ds.Delete.AddDeleteRow(id, ref1.MatterReferences[0].cmrf_act_date, userId);

            mm.DeleteMatterReference(ds);
        }


        #endregion

        #region Data Converters

        /// <summary>
        /// Used for rows from GetMatterRefRecord; rows convert one to one in order.
        /// </summary>
        public List<MatterReference> ConvertDataRowsToModel(IEnumerable<MatterReferenceDataSet.MatterReferencesRow> rows)
        {
            return rows.Select(m => new MatterReference
            {
                MatterRefID = m.cmrf_id,
                MatterNo = m.cmrf_matter,
                ReferenceType = m.cmrf_type,
                ReferenceCode = m.cmrf_ref,
                ChangeUser = m.cmrf_act_usr,
                Remarks = m.cmrf_remarks,
                Details = m.cmrf_details7,
                ChangeDate = m.cmrf_act_date
            }).ToList();
        }

        /// <summary>
        /// Same mapping as the overload above, but for the search table's rows, whose id column is
        /// named cmrf_ID rather than cmrf_id.
        /// </summary>
        public List<MatterReference> ConvertDataRowsToModel(IEnumerable<MatterReferenceSearchDataSet.VMatter_RefRow> rows)
        {
            return rows.Select(m => new MatterReference
            {
                MatterRefID = m.cmrf_ID,
                MatterNo = m.cmrf_matter,
                ReferenceType = m.cmrf_type,
                ReferenceCode = m.cmrf_ref,
                ChangeUser = m.cmrf_act_usr,
                Remarks = m.cmrf_remarks,
                Details = m.cmrf_details7,
                ChangeDate = m.cmrf_act_date
            }).ToList();
        }

        public void UpdateDataRow(MatterReference model, MatterReferenceDataSet.MatterReferencesRow row)
        {
            // An unset MatterRefID or MatterNo leaves the row's existing value; every other column
            // is overwritten from the model without a check.
            if (model.MatterRefID.HasValue) row.cmrf_id = model.MatterRefID.Value;
            if (model.MatterNo.HasValue) row.cmrf_matter = model.MatterNo.Value;
            row.cmrf_type = model.ReferenceType;
            row.cmrf_ref = model.ReferenceCode;
            row.cmrf_remarks = model.Remarks;
            row.cmrf_details7 = model.Details;
            row.cmrf_act_usr = model.ChangeUser;
            row.cmrf_act_date = model.ChangeDate;
        }
        #endregion

    }
}
