// Stand-in for the windows of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook):
// explorers (with their selection) and inspectors (with the item they show and their form regions), kept in memory
// by the application. Opening one raises NewExplorer or NewInspector; Activate and Close raise the window's events
// (the other window events are there to be connected to; the stand-in draws no windows, so nothing raises them).
// As in Outlook, a mail's inspector edits the mail with Word: its editor is a document of the Word stand-in over the
// mail's body. Only the members the callers use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlContextMenu { olItemContextMenu = 0 }

    public enum OlFormRegionMode { olFormRegionRead = 0, olFormRegionCompose = 1, olFormRegionPreview = 2 }

    public enum OlFormRegionSize { olFormRegionTypeSeparate = 0, olFormRegionTypeAdjoining = 1 }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public delegate void WindowEventHandler();

    public delegate void WindowCancelEventHandler(ref bool Cancel);

    public delegate void WindowSwitchEventHandler(object NewItem, ref bool Cancel);

    public delegate void InspectorEvents_10_PageChangeEventHandler(ref string ActivePageName);

    public delegate void ExplorerEvents_10_BeforeItemPasteEventHandler(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel);

    public delegate void FormRegionEvents_CloseEventHandler();

    public class Explorers : MarshalByRefObject, IEnumerable
    {
        private readonly Application _application;
        private readonly List<Explorer> _explorers = new List<Explorer>();

        internal Explorers(Application application) { _application = application; }

        public int Count => _explorers.Count;

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        /// <summary>Opens an explorer on a folder.</summary>
        public Explorer Add(object Folder)
        {
            var explorer = new Explorer(_application, this, (MAPIFolder)Folder);
            _explorers.Add(explorer);
            Application.Raise(NewExplorer, h => h(explorer));
            return explorer;
        }

        internal void Remove(Explorer explorer) => _explorers.Remove(explorer);

        public IEnumerator GetEnumerator() => _explorers.ToArray().GetEnumerator();
    }

    public interface ExplorerEvents_10_Event
    {
        event WindowEventHandler Activate;
        event WindowEventHandler Deactivate;
        event WindowEventHandler Close;
        event WindowEventHandler FolderSwitch;
        event WindowSwitchEventHandler BeforeFolderSwitch;
        event WindowEventHandler ViewSwitch;
        event WindowSwitchEventHandler BeforeViewSwitch;
        event WindowEventHandler SelectionChange;
        event WindowCancelEventHandler BeforeMaximize;
        event WindowCancelEventHandler BeforeMinimize;
        event WindowCancelEventHandler BeforeMove;
        event WindowCancelEventHandler BeforeSize;
        event WindowCancelEventHandler BeforeItemCopy;
        event WindowCancelEventHandler BeforeItemCut;
        event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
    }

    public class Explorer : MarshalByRefObject, ExplorerEvents_10_Event
    {
        private readonly Application _application;
        private readonly Explorers _owner;
        private WindowEventHandler _activate, _close;

        internal Explorer(Application application, Explorers owner, MAPIFolder folder)
        {
            _application = application;
            _owner = owner;
            CurrentFolder = folder;
            Selection = new Selection(this);
        }

        public MAPIFolder CurrentFolder { get; }

        public Selection Selection { get; }

        event WindowEventHandler ExplorerEvents_10_Event.Activate { add => _activate += value; remove => _activate -= value; }
        event WindowEventHandler ExplorerEvents_10_Event.Close { add => _close += value; remove => _close -= value; }
        public event WindowEventHandler Deactivate, FolderSwitch, ViewSwitch, SelectionChange;
        public event WindowSwitchEventHandler BeforeFolderSwitch, BeforeViewSwitch;
        public event WindowCancelEventHandler BeforeMaximize, BeforeMinimize, BeforeMove, BeforeSize, BeforeItemCopy, BeforeItemCut;
        public event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;

        /// <summary>Adds an item to the selection; its item is loaded to be shown.</summary>
        public void AddToSelection(object Item)
        {
            Selection.Items.Add(Item);
            _application.OnItemLoad(Item);
            Application.Raise(SelectionChange, h => h());
        }

        public void Activate() => Application.Raise(_activate, h => h());

        public void Close()
        {
            _owner.Remove(this);
            Application.Raise(_close, h => h());
        }
    }

    /// <summary>The items selected in an explorer, 1-based.</summary>
    public class Selection : IEnumerable
    {
        internal Selection(Explorer parent) { Parent = parent; }

        internal List<object> Items { get; } = new List<object>();

        public object Parent { get; }

        public int Count => Items.Count;

        public object this[object Index] => Items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Inspectors : MarshalByRefObject, IEnumerable
    {
        private readonly Application _application;
        private readonly List<Inspector> _inspectors = new List<Inspector>();

        internal Inspectors(Application application) { _application = application; }

        public int Count => _inspectors.Count;

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>Opens an inspector on an item; the item is loaded to be shown first.</summary>
        public Inspector Add(object Item)
        {
            _application.OnItemLoad(Item);
            var inspector = new Inspector(this, Item);
            _inspectors.Add(inspector);
            Application.Raise(NewInspector, h => h(inspector));
            return inspector;
        }

        internal void Remove(Inspector inspector) => _inspectors.Remove(inspector);

        public IEnumerator GetEnumerator() => _inspectors.ToArray().GetEnumerator();
    }

    public interface InspectorEvents_10_Event
    {
        event WindowEventHandler Activate;
        event WindowEventHandler Deactivate;
        event WindowEventHandler Close;
        event InspectorEvents_10_PageChangeEventHandler PageChange;
        event WindowCancelEventHandler BeforeMaximize;
        event WindowCancelEventHandler BeforeMinimize;
        event WindowCancelEventHandler BeforeMove;
        event WindowCancelEventHandler BeforeSize;
    }

    public class Inspector : MarshalByRefObject, InspectorEvents_10_Event
    {
        private readonly Inspectors _owner;
        private WindowEventHandler _activate, _close;
        private Word.Document _editor;

        internal Inspector(Inspectors owner, object item)
        {
            _owner = owner;
            CurrentItem = item;
        }

        public object CurrentItem { get; }

        /// <summary>The page shown: the item's own page (null) or a form region's.</summary>
        public string CurrentFormPage { get; private set; }

        event WindowEventHandler InspectorEvents_10_Event.Activate { add => _activate += value; remove => _activate -= value; }
        event WindowEventHandler InspectorEvents_10_Event.Close { add => _close += value; remove => _close -= value; }
        public event WindowEventHandler Deactivate;
        public event InspectorEvents_10_PageChangeEventHandler PageChange;
        public event WindowCancelEventHandler BeforeMaximize, BeforeMinimize, BeforeMove, BeforeSize;

        /// <summary>Whether Word edits the item: a mail's, as Outlook edits mail.</summary>
        public bool IsWordMail() => CurrentItem is MailItem;

        /// <summary>The Word document being edited: the mail's body; none for other items.</summary>
        public object WordEditor => CurrentItem is MailItem mail ? _editor ?? (_editor = new Word.Document(() => mail.Body, text => mail.Body = text)) : null;

        public void SetCurrentFormPage(string PageName)
        {
            CurrentFormPage = PageName;
            var page = PageName;
            Application.Raise(PageChange, h => h(ref page));
        }

        public void Activate() => Application.Raise(_activate, h => h());

        /// <summary>Closes the window, saving or discarding its item, which is then unloaded.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            _owner.Remove(this);
            Application.Raise(_close, h => h());
            (CurrentItem as OutlookItem)?.Close(SaveMode);
        }
    }

    /// <summary>A form region shown in an inspector; closed with its inspector.</summary>
    public class FormRegion
    {
        public FormRegion(Inspector inspector)
        {
            Inspector = inspector;
            ((InspectorEvents_10_Event)inspector).Close += () => Application.Raise(Close, h => h());
        }

        public Inspector Inspector { get; }

        public object Item => Inspector.CurrentItem;

        public event FormRegionEvents_CloseEventHandler Close;
    }
}
