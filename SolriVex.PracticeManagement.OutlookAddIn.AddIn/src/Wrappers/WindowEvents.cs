using Microsoft.Office.Interop.Outlook;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers
{
    public partial class ExplorerWrapper
    {
        public ExplorerWrapper(Explorer explorer, bool safeModeAtStartup)
        {
            Explorer = explorer;
            _safeModeAtStartup = safeModeAtStartup;
            _serverHelper = new ServerDropDownHelper();
            ConnectEvents();
        }

        private void ConnectEvents()
        {
            var events = (ExplorerEvents_10_Event)Explorer;
            events.Close += ExplorerWrapper_Close;
            events.Activate += ExplorerWrapper_Activate;
            events.Deactivate += ExplorerWrapper_Deactivate;
            events.ViewSwitch += ExplorerWrapper_ViewSwitch;
            events.BeforeViewSwitch += ExplorerWrapper_BeforeViewSwitch;
            events.SelectionChange += ExplorerWrapper_SelectionChange;
            events.FolderSwitch += ExplorerWrapper_FolderSwitch;
            events.BeforeFolderSwitch += ExplorerWrapper_BeforeFolderSwitch;
            events.BeforeSize += ExplorerWrapper_BeforeSize;
            events.BeforeMove += ExplorerWrapper_BeforeMove;
            events.BeforeMinimize += ExplorerWrapper_BeforeMinimize;
            events.BeforeMaximize += ExplorerWrapper_BeforeMaximize;
            events.BeforeItemPaste += ExplorerWrapper_BeforeItemPaste;
            events.BeforeItemCut += ExplorerWrapper_BeforeItemCut;
            events.BeforeItemCopy += ExplorerWrapper_BeforeItemCopy;
        }

        private void DisconnectEvents()
        {
            var events = (ExplorerEvents_10_Event)Explorer;
            events.Close -= ExplorerWrapper_Close;
            events.Activate -= ExplorerWrapper_Activate;
            events.Deactivate -= ExplorerWrapper_Deactivate;
            events.ViewSwitch -= ExplorerWrapper_ViewSwitch;
            events.BeforeViewSwitch -= ExplorerWrapper_BeforeViewSwitch;
            events.SelectionChange -= ExplorerWrapper_SelectionChange;
            events.FolderSwitch -= ExplorerWrapper_FolderSwitch;
            events.BeforeFolderSwitch -= ExplorerWrapper_BeforeFolderSwitch;
            events.BeforeSize -= ExplorerWrapper_BeforeSize;
            events.BeforeMove -= ExplorerWrapper_BeforeMove;
            events.BeforeMinimize -= ExplorerWrapper_BeforeMinimize;
            events.BeforeMaximize -= ExplorerWrapper_BeforeMaximize;
            events.BeforeItemPaste -= ExplorerWrapper_BeforeItemPaste;
            events.BeforeItemCut -= ExplorerWrapper_BeforeItemCut;
            events.BeforeItemCopy -= ExplorerWrapper_BeforeItemCopy;
        }
    }

    public partial class InspectorWrapper
    {
        private void ConnectEvents()
        {
            var events = (InspectorEvents_10_Event)Inspector;
            events.Close += InspectorWrapper_Close;
            events.Activate += InspectorWrapper_Activate;
            events.Deactivate += InspectorWrapper_Deactivate;
            events.PageChange += InspectorWrapper_PageChange;
            events.BeforeSize += InspectorWrapper_BeforeSize;
            events.BeforeMove += InspectorWrapper_BeforeMove;
            events.BeforeMinimize += InspectorWrapper_BeforeMinimize;
            events.BeforeMaximize += InspectorWrapper_BeforeMaximize;
        }

        private void DisconnectEvents()
        {
            var events = (InspectorEvents_10_Event)Inspector;
            events.Close -= InspectorWrapper_Close;
            events.Activate -= InspectorWrapper_Activate;
            events.Deactivate -= InspectorWrapper_Deactivate;
            events.PageChange -= InspectorWrapper_PageChange;
            events.BeforeSize -= InspectorWrapper_BeforeSize;
            events.BeforeMove -= InspectorWrapper_BeforeMove;
            events.BeforeMinimize -= InspectorWrapper_BeforeMinimize;
            events.BeforeMaximize -= InspectorWrapper_BeforeMaximize;
        }
    }
}
