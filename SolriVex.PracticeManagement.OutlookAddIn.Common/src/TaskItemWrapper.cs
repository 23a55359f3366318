using System;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The SolriVex properties of a task that stands for a bring-up: the file, the bring-up, when and by whom it
    /// was last actioned, when it was last in step with SolriVex, and its workflow, owner and estimate.
    /// </summary>
    public class TaskItemWrapper : PropertyAccessorWrapper, IDisposable
    {
        private static readonly string[] Names =
        {
            "FileInd", "FileNo", "BringUpID", "ActDate", "ActDateSynchronise", "ActUser", "ReminderFlagSet",
            "OverrideTemplate", "NextEvent", "NextTask", "Owner", "DelegatedUser", "EstimatedTime"
        };

        public TaskItemWrapper(TaskItem taskItem)
        {
            OutlookTaskItem = taskItem;
        }

        public TaskItem OutlookTaskItem { get; private set; }

        protected override UserProperties Properties
        {
            get { return OutlookTaskItem.UserProperties; }
        }

        protected override string[] PropertyNames
        {
            get { return Names; }
        }

        public string FileInd { get { return GetText("FileInd"); } set { SetText("FileInd", value); } }

        public string FileNo { get { return GetText("FileNo"); } set { SetText("FileNo", value); } }

        public int BringUpID { get { return GetNumber("BringUpID"); } set { SetNumber("BringUpID", value); } }

        /// <summary>Whether the task has no bring-up yet.</summary>
        public bool IsBringUpIDNull
        {
            get { return GetText("BringUpID").Length == 0; }
        }

        public DateTime ActDate { get { return GetDate("ActDate"); } set { SetDate("ActDate", value); } }

        /// <summary>The task's last modification time when it was last saved to or from SolriVex.</summary>
        public DateTime ActDateSynchronise { get { return GetDate("ActDateSynchronise"); } set { SetDate("ActDateSynchronise", value); } }

        public string ActUser { get { return GetText("ActUser"); } set { SetText("ActUser", value); } }

        /// <summary>Whether the bring-up's reminder is still to be dismissed.</summary>
        public bool ReminderFlagSet { get { return GetFlag("ReminderFlagSet"); } set { SetFlag("ReminderFlagSet", value); } }

        public string OverrideTemplate { get { return GetText("OverrideTemplate"); } set { SetText("OverrideTemplate", value); } }

        public string NextEvent { get { return GetText("NextEvent"); } set { SetText("NextEvent", value); } }

        public string NextTask { get { return GetText("NextTask"); } set { SetText("NextTask", value); } }

        public string Owner { get { return GetText("Owner"); } set { SetText("Owner", value); } }

        public string DelegatedUser { get { return GetText("DelegatedUser"); } set { SetText("DelegatedUser", value); } }

        /// <summary>In whole minutes.</summary>
        public int EstimatedTime { get { return GetNumber("EstimatedTime"); } set { SetNumber("EstimatedTime", value); } }

        /// <summary>A new association has no bring-up and has never been in step with SolriVex.</summary>
        public void SetDefaults()
        {
            AddMissingProperties();
        }

        protected override string Default(string name)
        {
            switch (name)
            {
                case "BringUpID": return null;
                case "ActDate": case "ActDateSynchronise": return DateTime.MinValue.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                case "ReminderFlagSet": return bool.FalseString;
                case "EstimatedTime": return "0";
                default: return "";
            }
        }

        /// <summary>Lets go of the task.</summary>
        public void Dispose()
        {
            OutlookTaskItem = null;
        }
    }
}
