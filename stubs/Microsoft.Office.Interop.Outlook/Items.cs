// Stand-in for the items of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook): what mail,
// appointment and task items share (the OutlookItem base class is the stand-in's own). An item keeps its user
// properties in memory; saving raises Write (a handler may cancel), stamps the item and stores it in its folder.
// Like COM objects, the items reach another application domain (the client's) by reference. Only the members the
// callers use.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public enum OlActionShowOn { olDontShow = 0, olMenu = 1, olMenuAndToolbar = 2 }

    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);

    public delegate void ItemEvents_10_CustomActionEventHandler(object Action, object Response, ref bool Cancel);

    public delegate void ItemEvents_10_UnloadEventHandler();

    public abstract class OutlookItem : MarshalByRefObject
    {
        /// <summary>How Outlook reports a date that is not set.</summary>
        internal static readonly DateTime None = new DateTime(4501, 1, 1);

        private string _subject;

        /// <summary>The Outlook whose store the item is saved into; none for an item made with new.</summary>
        internal Application Application { get; set; }

        internal MAPIFolder Folder { get; set; }

        internal abstract OlDefaultFolders DefaultFolder { get; }

        public string EntryID { get; private set; }

        public UserProperties UserProperties { get; } = new UserProperties();

        public string Subject { get => _subject; set { _subject = value; Saved = false; } }

        public bool Saved { get; protected set; }

        public DateTime LastModificationTime { get; private set; } = None;

        public event ItemEvents_10_WriteEventHandler Write;

        public event ItemEvents_10_CustomActionEventHandler CustomAction;

        public event ItemEvents_10_UnloadEventHandler Unload;

        public void Save()
        {
            var cancel = false;
            Application.Raise(Write, h => h(ref cancel));
            if (cancel) return;
            EntryID = EntryID ?? Guid.NewGuid().ToString("N").ToUpperInvariant();
            LastModificationTime = DateTime.Now;
            Saved = true;
            if (Application == null) return;
            Folder = Folder ?? Application.GetNamespace("MAPI").GetDefaultFolder(DefaultFolder);
            Folder.Items.Store(this);
        }

        public void Delete()
        {
            Folder?.Items.List.Remove(this);
            Folder = null;
        }

        /// <summary>Closes the item (saving it first with olSave); it is then unloaded.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave) Save();
            Application.Raise(Unload, h => h());
        }

        internal bool OnCustomAction(Action action)
        {
            var cancel = false;
            Application.Raise(CustomAction, h => h(action, null, ref cancel));
            return !cancel;
        }
    }

    public class AppointmentItem : OutlookItem
    {
        private string _location;

        internal override OlDefaultFolders DefaultFolder => OlDefaultFolders.olFolderCalendar;

        public string Location { get => _location; set { _location = value; Saved = false; } }
    }

    public class TaskItem : OutlookItem
    {
        private string _body;
        private DateTime _dueDate = None;
        private bool _reminderSet;

        public TaskItem() { Actions = new Actions(this); }

        internal override OlDefaultFolders DefaultFolder => OlDefaultFolders.olFolderTasks;

        public string Body { get => _body; set { _body = value; Saved = false; } }

        public DateTime DueDate { get => _dueDate; set { _dueDate = value; Saved = false; } }

        public bool ReminderSet { get => _reminderSet; set { _reminderSet = value; Saved = false; } }

        public Actions Actions { get; }
    }

    /// <summary>The custom actions of an item.</summary>
    public class Actions
    {
        private readonly OutlookItem _item;

        internal Actions(OutlookItem item) { _item = item; }

        public Action Add() => new Action(_item);
    }

    public class Action
    {
        private readonly OutlookItem _item;

        internal Action(OutlookItem item) { _item = item; }

        public string Name { get; set; }

        public OlActionShowOn ShowOn { get; set; }

        /// <summary>Runs the action on its item, raising the item's CustomAction; a custom action makes no response item here.</summary>
        public object Execute()
        {
            _item.OnCustomAction(this);
            return null;
        }
    }
}
