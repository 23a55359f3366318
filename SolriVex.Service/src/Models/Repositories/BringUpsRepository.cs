/*
 * Maps bring-up records between the BringUpsManager's typed datasets and the BringUp model, and
 * offers search, add and delete on top of that mapping. Get runs a search and converts the search
 * dataset's rows. Add fills a fresh dataset through AddRowsToDataSet and passes it to
 * UpdateBringUps. Delete reloads the record first so the delete request can carry its stored
 * change date. The row mappers read the same columns, turning "Y" flags into booleans and null
 * date columns into null. AddRowsToDataSet writes the values back the other way, using "Y" and
 * "N".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Service.Models.Repositories
{
    public class BringUpsRepository
    {
        /// <summary>
        /// Every filter is passed straight to SearchByVarious, and the resulting
        /// BringUpsSearchDataSet is converted by the overload that reads typed wt_ columns; an
        /// empty search gives an empty list, not null.
        /// </summary>
        public List<BringUp> Get(int? bringUpId = null, string fileInd = null, string fileNo = null, DateTime? dateFrom = null, DateTime? dateTo = null, bool showActioned = false, bool? clientWebAccessFlag = null, string delegatedUser = null, string owner = null, int maxRecords = 0, string filterUser = null)
        {
            var mgr = new BringUpsManager();
            var result = mgr.SearchByVarious(bringUpId, fileInd, fileNo, dateFrom, dateTo, showActioned, clientWebAccessFlag, delegatedUser, owner, maxRecords, filterUser);    // Perform a search
            return DataSetToBringUps(result);
        }

        /// <summary>
        /// Returns whatever UpdateBringUps writes into its ref int; if that call leaves it
        /// untouched, the caller gets -1.
        /// </summary>
        public int Add(BringUp bringUp)
        {
            var bringUpsMgr = new BringUpsManager();
            var ds = bringUpsMgr.GetNewBringUpRecord();
            // The record returned by GetNewBringUpRecord may already hold rows, so the table is
            // emptied first; afterwards only the model's own row is sent for update.
            ds.Tables[0].Rows.Clear();
            
            // Make it accept an empty record without generating errors
            var bringUps = new List<BringUp>();
            bringUps.Add(bringUp);

            AddRowsToDataSet(bringUps, ds);

            int value = -1;
            DateTime changeDate = DateTime.Now;
            
            // changeDate starts as the current time and is passed by reference; any value written
            // back into it is not used after the call.
            bringUpsMgr.UpdateBringUps(ds, ref changeDate, ref value);
            return value;
        }
        
        /// <summary>
        /// The record is loaded again, rather than deleted by id alone, so that the delete row can
        /// carry its stored ChangeDate together with the acting user.
        /// </summary>
        public void Delete(int bringUpId, string userId)
        {
            var ds = new DeleteDataSet();
            var mgr = new BringUpsManager();			
            var dsM = mgr.GetBringUpRecord(bringUpId);
            var bringUp = DataSetToBringUp(dsM);
            // Both an empty result (no mapped row, so null) and a row without an id end in the
            // KeyNotFoundException below.
            if (bringUp != null)
            {
                if (bringUp.BringUpId != null)
                {
                    ds.Delete.AddDeleteRow((Int32)bringUp.BringUpId, bringUp.ChangeDate, userId);
                    mgr.DeleteBringUp(ds);
                    return;
                }
            }
            throw new KeyNotFoundException("Failed to find BringUp to delete");
        }

        /// <summary>
        /// Takes the first mapped row or null when the To_Do_List table is empty; any further rows
        /// are ignored.
        /// </summary>
        private BringUp DataSetToBringUp(BringUpsDataSet ds)
        {
            var matters = DataSetToBringUps(ds);
            return matters.FirstOrDefault();
        }

        private List<BringUp> DataSetToBringUps(BringUpsDataSet dsMR)
        {
            return DataSetToBringUps(dsMR.To_Do_List);
        }

        /// <summary>
        /// The two date columns are tested for null before being read, because a typed getter
        /// throws on a null column; they become null in the model instead. A flag is true only for
        /// "Y" in any case ("y" counts), so "N", "" or any other value gives false. The four
        /// derived values are read by column name through the base DataRow indexer; a DBNull there
        /// becomes "" through ToString, which also makes Actioned false.
        /// </summary>
        private List<BringUp> DataSetToBringUps(BringUpsDataSet.To_Do_ListDataTable tbl)
        {
            var matters = tbl.Select(m => new BringUp
            {
                BringUpId = m.tdl_item_no,
                DelegatedUser = m.tdl_officer,
                Priority = m.tdl_priority,
                Details = m.tdl_details,
                CompleteBy = m.tdl_limit_date,
                FileNo = m.tdl_ref_no,
                FileInd = m.tdl_ref_ind,
                ChangeUser = m.tdl_act_user,
                ChangeDate = m.tdl_act_date,
                Owner = m.tdl_owner,
                ReminderFlag = m.tdl_reminder_flag.Equals("Y", StringComparison.OrdinalIgnoreCase),
                ReminderDateTime = !m.Istdl_reminder_datetimeNull() ? m.tdl_reminder_datetime : (DateTime?)null,
                NextWorkflowEvent = m.tdl_nxt_act,
                NextWorkflowTask = m.tdl_nxt_task,
                EstimatedTime = m.tdl_est_time,
                OriginalOfficer = m.tdl_orig_officer,
                OriginalCompleteBy = !m.Istdl_orig_limit_dateNull() ? m.tdl_orig_limit_date : (DateTime?)null,
                OverrideWorkflowTemplate = m.tdl_override_template,
                ClientWebAccessFlag = m.tdl_client_web_access.Equals("Y", StringComparison.OrdinalIgnoreCase),

                DerivedValues = new BringUpDerivedValues
                                {
                                    Actioned = ((System.Data.DataRow)m)["wt_actioned"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase),
                                    ReferenceType = ((System.Data.DataRow)m)["wt_type"].ToString(),
                                    ReferenceName = ((System.Data.DataRow)m)["wt_reference"].ToString(),
                                    WorkType = ((System.Data.DataRow)m)["Work_Type"].ToString()
                                }
            }).ToList();

            return matters;
        }

        /// <summary>
        /// Same mapping as the To_Do_List overload, except that wt_type, wt_reference and Work_Type
        /// come from typed properties of the search row. wt_actioned is still read by name through
        /// the base DataRow indexer.
        /// </summary>
        private List<BringUp> DataSetToBringUps(BringUpsSearchDataSet ds)
        {
            var matters = ds.BringUps.Select(m => new BringUp
            {
                BringUpId = m.tdl_item_no,
                DelegatedUser = m.tdl_officer,
                Priority = m.tdl_priority,
                Details = m.tdl_details,
                CompleteBy = m.tdl_limit_date,
                FileNo = m.tdl_ref_no,
                FileInd = m.tdl_ref_ind,
                ChangeUser = m.tdl_act_user,
                ChangeDate = m.tdl_act_date,
                Owner = m.tdl_owner,
                ReminderFlag = m.tdl_reminder_flag.Equals("Y", StringComparison.OrdinalIgnoreCase),
                ReminderDateTime = !m.Istdl_reminder_datetimeNull() ? m.tdl_reminder_datetime : (DateTime?)null,
                NextWorkflowEvent = m.tdl_nxt_act,
                NextWorkflowTask = m.tdl_nxt_task,
                EstimatedTime = m.tdl_est_time,
                OriginalOfficer = m.tdl_orig_officer,
                OriginalCompleteBy = !m.Istdl_orig_limit_dateNull() ? m.tdl_orig_limit_date : (DateTime?)null,
                OverrideWorkflowTemplate = m.tdl_override_template,
                ClientWebAccessFlag = m.tdl_client_web_access.Equals("Y", StringComparison.OrdinalIgnoreCase),

                DerivedValues = new BringUpDerivedValues
                {
                    Actioned = ((System.Data.DataRow)m)["wt_actioned"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase),
                    ReferenceType = m.wt_type,
                    ReferenceName = m.wt_reference,
                    WorkType = m.Work_Type
                }
            }).ToList();

            return matters;
        }

        /// <summary>
        /// Rows are built with the typed NewTo_Do_ListRow and added to the first table of the
        /// dataset, which is cast to To_Do_ListDataTable; if that table is of another type, the
        /// cast throws. Each row is added in the Added state, so all of them reach UpdateBringUps
        /// as inserts.
        /// </summary>
        private void AddRowsToDataSet(List<BringUp> bringUps, BringUpsDataSet dsBringUps)
        {
            var tbl = (BringUpsDataSet.To_Do_ListDataTable) dsBringUps.Tables[0];

            // Shared by the whole loop, so temporary keys never repeat within one call. For models
            // with ids 5, null and null, the rows get 5, -1 and -2.
            int tempPrimaryKey = -1;

            foreach (BringUp bringUp in bringUps)
            {
                BringUpsDataSet.To_Do_ListRow row = tbl.NewTo_Do_ListRow();

                // If this is a new row, we need to generate a temporary unique (IE -1) primary key.  Subsequent new rows will have it -2, -3, etc as needed.
                // After we have updated the rows, we need the new primary keys back in the model.  Because of our temporary ID, this means they can be identified later.
                if (bringUp.BringUpId.HasValue)
                {
                    row.tdl_item_no = bringUp.BringUpId.Value;
                }
                else
                {
                    row.tdl_item_no = tempPrimaryKey--;
                }

                row.tdl_officer = bringUp.DelegatedUser;
                row.tdl_priority = bringUp.Priority;
                row.tdl_details = bringUp.Details;
                row.tdl_limit_date = bringUp.CompleteBy;
                row.tdl_ref_no = bringUp.FileNo;
                row.tdl_ref_ind = bringUp.FileInd;
                row.tdl_act_user = bringUp.ChangeUser;
                row.tdl_act_date = bringUp.ChangeDate;
                row.tdl_owner = bringUp.Owner;
                row.tdl_nxt_act = bringUp.NextWorkflowEvent;
                row.tdl_nxt_task = bringUp.NextWorkflowTask;
                // This column is always set to an empty string, because the model has no field for
                // it.
                row.tdl_ol_ref = "";
                row.tdl_est_time = bringUp.EstimatedTime;
                row.tdl_orig_officer = bringUp.OriginalOfficer;
                // Null model dates are stored as DB nulls through the Set...Null methods, because
                // a typed setter cannot take null.
                if (bringUp.OriginalCompleteBy.HasValue)
                {
                    row.tdl_orig_limit_date = bringUp.OriginalCompleteBy.Value;
                }
                else
                {
                    row.Settdl_orig_limit_dateNull();
                }
                row.tdl_override_template = bringUp.OverrideWorkflowTemplate;
                // Written as "Y" or "N", the form the readers above turn back into booleans.
                row.tdl_reminder_flag = bringUp.ReminderFlag ? "Y" : "N";
                if (bringUp.ReminderDateTime.HasValue)
                {
                    row.tdl_reminder_datetime = bringUp.ReminderDateTime.Value;
                }
                else
                {
                    row.Settdl_reminder_datetimeNull();
                }

                row.tdl_client_web_access = bringUp.ClientWebAccessFlag ? "Y" : "N";

                tbl.AddTo_Do_ListRow(row);
            }
        }
    }
}
