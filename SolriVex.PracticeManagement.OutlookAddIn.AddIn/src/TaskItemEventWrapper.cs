/*
 * Holds an Outlook TaskItem and exposes Write and Unload events, raised through OnWrite and
 * OnUnload, which pass this wrapper as sender.
 */
using System;

using O = Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    // Wraps task item events
    // Sends notification when changes are made
    public partial class TaskItemEventWrapper : IDisposable
    {
        #region Properties

        O.TaskItem _taskItem;

        public O.TaskItem OutlookTaskItem
        {
            get
            {
                return _taskItem;
            }
        }

        #endregion Properties

        #region Events

        public event TaskItemWrite Write;

        /// <summary>
        /// Passes cancel by reference, so any subscriber may set it to true and the caller sees
        /// that, and with no subscribers it stays unchanged.
        /// </summary>
        private void OnWrite(ref bool cancel)
        {
            if (Write != null)
            {
                Write(this, ref cancel);
            }
        }

        public event TaskItemUnload Unload;

        private void OnUnload()
        {
            if (Unload != null)
            {
                Unload(this);
            }
        }

        #endregion Events
    }
}
