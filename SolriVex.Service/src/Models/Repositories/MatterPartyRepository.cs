/*
 * Maps matter party rows between PartyManager's PartyDataSet (its VMatterParty1 table) and
 * MatterParty models, and supports lookup by matter or by id, creation and deletion. Reads turn
 * rows into models through ConvertDataRowsToModel. Add writes the model into the blank row from
 * GetNewParty through UpdateDataRow, then saves it with UpdateParties. Delete reads the record
 * first so the delete row can carry its ChangeDate. Get and Delete report a missing record as
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Party;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Service.Models.Repositories.Interfaces;

namespace SolriVex.Service.Models.Repositories
{
    public class MatterPartyRepository : IRepositoryGet<MatterParty, int>,
                                         IRepositoryAdd<MatterParty, int>,
                                         IRepositoryDelete<int>,
                                         IRepositoryDataConverter<MatterParty, PartyDataSet.VMatterParty1Row>
    {
        #region Get All

        public List<MatterParty> GetByMatterNo(int matterNo)
        {
            PartyManager pm = new PartyManager();
            // The "M" argument goes to the search as given; UpdateDataRow writes the same "M" into
            // cmp_party_ind on every row it fills.
            PartyDataSet parties = pm.SearchPartiesByFileNo(matterNo, "M");
            return ConvertDataRowsToModel(parties.VMatterParty1);
        }

        #endregion

        #region Get
        public MatterParty Get(int matterPartyId)
        {
            PartyManager apartyRecord = new PartyManager();
            PartyDataSet partyRecords;

            try
            {
                partyRecords = apartyRecord.GetPartyRecord(matterPartyId);
            }
            catch (ServiceException ex)
            {
                // Only the manager's exact not-found message becomes KeyNotFoundException; any
                // other ServiceException is rethrown with its original stack by the bare throw.
                if (ex.Message == "Matter party record not found")
                    throw new KeyNotFoundException($"Matter party {matterPartyId} not found");
                else throw;
            }

            // An empty table is also treated as not found, so callers see one exception type for
            // both ways a record can be missing.
            if (partyRecords.VMatterParty1.Count == 0)
                throw new KeyNotFoundException($"Matter party {matterPartyId} not found");

            return ConvertDataRowsToModel(partyRecords.VMatterParty1).First();
        }

        #endregion

        #region Add

        public int Add(MatterParty newValue, string userId)
        {
            PartyManager pm = new PartyManager();
            PartyDataSet dataSet = pm.GetNewParty();

            // Indexing [0] needs GetNewParty to return at least one row; the model's values
            // overwrite that row before UpdateParties saves it and its int result is returned.
            UpdateDataRow(newValue, dataSet.VMatterParty1[0]);

            return pm.UpdateParties(dataSet);
        }

        #endregion

        #region Delete

        public void Delete(int matterPartyID, string userId)
        {
            DeleteDataSet ds = new DeleteDataSet();
            PartyManager pm = new PartyManager();
            // Errors from GetPartyRecord are not translated here as they are in Get. Only an empty
            // table, or a row whose converted MatterPartyID has no value, becomes
            // KeyNotFoundException.
            PartyDataSet partyData = pm.GetPartyRecord(matterPartyID);
            var party = ConvertDataRowsToModel(partyData.VMatterParty1).FirstOrDefault();
            if (party != null && party.MatterPartyID.HasValue)
            {
                // The delete row carries the record's stored change date with the id and user,
                // which is why the record is read before DeleteParty runs.
                ds.Delete.AddDeleteRow(party.MatterPartyID.Value, party.ChangeDate, userId);
            }
            else
            {
                throw new KeyNotFoundException("Failed to find MatterParty to delete");
            }

            pm.DeleteParty(ds);
        }

        #endregion

        #region Data Converters
        /// <summary>
        /// Converts rows one to one in order, so an empty table gives an empty list; cmp_party_ind
        /// is not read back into the model.
        /// </summary>
        public List<MatterParty> ConvertDataRowsToModel(IEnumerable<PartyDataSet.VMatterParty1Row> rows)
        {
            return rows.Select(dr => new MatterParty
            {
                MatterPartyID = dr.cmp_ID,
                MatterNo = dr.cmp_matter,
                PartyType = dr.cmp_type,
                EntityId = dr.cmp_person,
                ChangeUser = dr.cmp_act_usr,
                Remarks = dr.cmp_remarks,
                ChangeDate = dr.cmp_act_date
            }).ToList();
        }

        public void UpdateDataRow(MatterParty model, PartyDataSet.VMatterParty1Row row)
        {
            // The nullable ID and matter number are copied only when set, so otherwise the row
            // keeps what GetNewParty gave it; the other columns are always overwritten from the
            // model.
            if (model.MatterPartyID.HasValue) row.cmp_ID = model.MatterPartyID.Value;
            if (model.MatterNo.HasValue) row.cmp_matter = model.MatterNo.Value;
            row.cmp_type = model.PartyType;
            row.cmp_person = model.EntityId;
            row.cmp_act_usr = model.ChangeUser;
            row.cmp_remarks = model.Remarks;
            row.cmp_act_date = model.ChangeDate;
            // The indicator is fixed to "M" whatever the model holds, matching the value
            // GetByMatterNo searches with.
            row.cmp_party_ind = "M";
        }
        #endregion

    }
}
