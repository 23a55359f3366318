using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Outlook2007
{
    /// <summary>
    /// Holds the selection the context menu acts on; every button does nothing once the menu has
    /// closed and the selection is cleared.
    /// </summary>
    public class ContextMenuHandler
    {
        Microsoft.Office.Interop.Outlook.Selection _contextSelection;

        public void Application_ContextMenuClose(OlContextMenu contextMenu)
        {
            // Clearing here stops a late click from acting on an earlier selection.
            _contextSelection = null;
        }

        void ConnectFileButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (_contextSelection != null)
            {
                TaskItemContextMenu.ConnectToFile(_contextSelection);
            }
        }

        void ActionBupButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (_contextSelection != null)
            {
                TaskItemContextMenu.ActionBup(_contextSelection);
            }
        }

        void DeleteBupButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (_contextSelection != null)
            {
                TaskItemContextMenu.DeleteBup(_contextSelection);
            }
        }
    }
}
