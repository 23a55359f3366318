using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Outlook2007
{
    /// <summary>
    /// Holds the selection the context menu acts on. The menu closes before its button's click
    /// arrives, so the selection is kept until a button has acted on it and then cleared.
    /// </summary>
    public class ContextMenuHandler
    {
        Microsoft.Office.Interop.Outlook.Selection _contextSelection;

        public void Application_ContextMenuClose(OlContextMenu contextMenu)
        {
            // Nothing is cleared here: the click comes after the close, and clears the selection
            // once it has acted.
        }

        void ConnectFileButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (_contextSelection != null)
            {
                TaskItemContextMenu.ConnectToFile(_contextSelection);
                _contextSelection = null;
            }
        }

        void ActionBupButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (_contextSelection != null)
            {
                TaskItemContextMenu.ActionBup(_contextSelection);
                _contextSelection = null;
            }
        }

        void DeleteBupButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (_contextSelection != null)
            {
                TaskItemContextMenu.DeleteBup(_contextSelection);
                _contextSelection = null;
            }
        }
    }
}
