using System;
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.OutlookAddIn.Common;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>Bring-ups: the Outlook tasks that stand for them, and those added from a mail.</summary>
    public partial class AddInEntryPoint
    {
        /// <summary>
        /// Saves the task as its bring-up (a new one for a task without), its file, details, due date, workflow, owner,
        /// delegate, estimate and reminder; an existing bring-up only while its action date is the task's. The task
        /// keeps the bring-up's number, action date and user.
        /// </summary>
        public void SaveBringUp(TaskItemWrapper task, ref bool cancel)
        {
            var manager = new BringUpsManager();
            var outlookTask = task.OutlookTaskItem;
            var bringUps = task.IsBringUpIDNull ? manager.GetNewBringUpRecord() : manager.GetBringUpRecord(task.BringUpID);
            var row = bringUps.To_Do_List[0];
            if (!task.IsBringUpIDNull)
            {
                row.tdl_act_date = task.ActDate;
            }
            row.tdl_ref_ind = task.FileInd;
            row.tdl_ref_no = task.FileNo;
            row.tdl_details = outlookTask.Body;
            row.tdl_limit_date = outlookTask.DueDate.Date;
            row.tdl_override_template = task.OverrideTemplate;
            row.tdl_nxt_act = task.NextEvent;
            row.tdl_nxt_task = task.NextTask;
            row.tdl_owner = task.Owner;
            row.tdl_officer = task.DelegatedUser;
            row.tdl_est_time = task.EstimatedTime;
            row.tdl_ol_ref = outlookTask.EntryID ?? "";
            row.tdl_reminder_flag = outlookTask.ReminderSet ? "Y" : "N";
            row.tdl_act_user = Username;

            var actDate = DateTime.Now;
            var itemNo = row.tdl_item_no;
            manager.UpdateBringUps(bringUps, ref actDate, ref itemNo);
            task.BringUpID = itemNo;
            task.ActDate = actDate;
            task.ActUser = Username;
            task.ReminderFlagSet = outlookTask.ReminderSet;
        }

        /// <summary>The task's reminder was dismissed in Outlook: its bring-up's reminder is turned off.</summary>
        public void DismissBringUpReminder(TaskItemWrapper task)
        {
            if (task.IsBringUpIDNull)
            {
                return;
            }

            var manager = new BringUpsManager();
            var bringUps = manager.GetBringUpRecord(task.BringUpID);
            var row = bringUps.To_Do_List[0];
            row.tdl_act_date = task.ActDate;
            row.tdl_reminder_flag = "N";
            row.tdl_act_user = Username;
            var actDate = DateTime.Now;
            var itemNo = row.tdl_item_no;
            manager.UpdateBringUps(bringUps, ref actDate, ref itemNo);
            task.ActDate = actDate;
        }

        /// <summary>Deletes the bring-up while its action date is the one given.</summary>
        public void DeleteBringUp(int bringUpId, DateTime actDate)
        {
            var delete = new DeleteDataSet();
            delete.Delete.AddDeleteRow(bringUpId, actDate, Username);
            new BringUpsManager().DeleteBringUp(delete);
        }

        /// <summary>A bring-up of the file for the user, due today.</summary>
        public void AddBringup(string fileInd, int fileNo, string description)
        {
            var manager = new BringUpsManager();
            var bringUps = manager.GetNewBringUpRecord();
            var row = bringUps.To_Do_List[0];
            row.tdl_ref_ind = fileInd;
            row.tdl_ref_no = fileNo.ToString();
            row.tdl_details = description;
            row.tdl_limit_date = DateTime.Today;
            row.tdl_owner = Username;
            row.tdl_officer = Username;
            row.tdl_act_user = Username;
            manager.UpdateBringUps(bringUps);
        }
    }
}
