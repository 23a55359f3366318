using O = Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    public partial class TaskItemEventWrapper
    {
        public TaskItemEventWrapper(O.TaskItem taskItem)
        {
            _taskItem = taskItem;
            _taskItem.Write += TaskItem_Write;
            _taskItem.Unload += TaskItem_Unload;
        }

        private void TaskItem_Write(ref bool cancel)
        {
            OnWrite(ref cancel);
        }

        /// <summary>
        /// Outlook has let go of the item, so the wrapper lets go of it too.
        /// </summary>
        private void TaskItem_Unload()
        {
            OnUnload();
            Dispose();
        }

        public void Dispose()
        {
            if (_taskItem != null)
            {
                _taskItem.Write -= TaskItem_Write;
                _taskItem.Unload -= TaskItem_Unload;
                _taskItem = null;
            }
        }
    }
}
