using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using SolriVex.PracticeManagement.OutlookAddIn.Common;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    public partial class SeparateRegionTaskItem
    {
        /// <summary>
        /// Takes the task the region is shown for, follows its saves and custom actions, and fills the panel.
        /// A task already saved for a server keeps that server.
        /// </summary>
        private void SeparateRegionTaskItem_FormRegionShowing(object sender, EventArgs e)
        {
            try
            {
                _obj = this.OutlookItem;
                _item = (Outlook.TaskItem)_obj;
                _taskItem = new TaskItemWrapper(_item);
                _item.Write += Item_Write;
                _item.CustomAction += Item_CustomAction;
                _serverAssociationLocked = _taskItem.IsSolriVexItem;

                RefreshServerList();
                RefreshDisplay();
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }
    }
}
