// Stand-in for the application and MAPI namespace of the Microsoft Outlook COM interop assembly
// (Microsoft.Office.Interop.Outlook), which no registry serves. Outlook is a whole host program; this plain stand-in
// keeps one store in memory (its default folders and their items), the open explorers and inspectors, and raises
// the application's ItemSend and ItemLoad events as Outlook does. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9, olFolderTasks = 13, olFolderDrafts = 16 }

    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olTaskItem = 3 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void ApplicationEvents_11_ItemLoadEventHandler(object Item);

    public class Application
    {
        private readonly NameSpace _session;

        public Application()
        {
            _session = new NameSpace(this);
            Explorers = new Explorers(this);
            Inspectors = new Inspectors(this);
        }

        /// <summary>The version of Outlook 2016 and later.</summary>
        public string Version => "16.0.0.0";

        public Explorers Explorers { get; }

        public Inspectors Inspectors { get; }

        /// <summary>Raised before a mail is sent; a handler may cancel the send.</summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>Raised when an item is loaded into memory to be shown (in an inspector or a selection).</summary>
        public event ApplicationEvents_11_ItemLoadEventHandler ItemLoad;

        /// <summary>"MAPI" is the only namespace Outlook has.</summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Outlook has no namespace '" + Type + "'.", nameof(Type));
            return _session;
        }

        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem: return new MailItem { Application = this };
                case OlItemType.olAppointmentItem: return new AppointmentItem { Application = this };
                case OlItemType.olTaskItem: return new TaskItem { Application = this };
                default: throw new ArgumentOutOfRangeException(nameof(ItemType));
            }
        }

        internal bool OnItemSend(object item)
        {
            var cancel = false;
            Raise(ItemSend, h => h(item, ref cancel));
            return !cancel;
        }

        internal void OnItemLoad(object item) => Raise(ItemLoad, h => h(item));

        /// <summary>
        /// Calls each handler in turn. Outlook goes on when an add-in's handler fails (the COM call returns an error
        /// that Outlook ignores); so does the stand-in, writing the failure to the trace.
        /// </summary>
        internal static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (T handler in handlers.GetInvocationList())
            {
                try { call(handler); }
                catch (Exception ex) { Trace.WriteLine("Outlook ignored a failing event handler: " + ex); }
            }
        }
    }

    /// <summary>The MAPI namespace: the default store with its default folders.</summary>
    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, Folder> _folders = new Dictionary<OlDefaultFolders, Folder>();

        internal NameSpace(Application application)
        {
            foreach (var folder in new[] { (OlDefaultFolders.olFolderInbox, "Inbox"), (OlDefaultFolders.olFolderSentMail, "Sent Items"),
                (OlDefaultFolders.olFolderDrafts, "Drafts"), (OlDefaultFolders.olFolderCalendar, "Calendar"), (OlDefaultFolders.olFolderTasks, "Tasks") })
                _folders[folder.Item1] = new Folder(application, folder.Item2);
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => _folders[FolderType];

        /// <summary>The saved item of that entry id in any folder of the store.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            return _folders.Values.SelectMany(f => f.Items.List).FirstOrDefault(i => i.EntryID == EntryIDItem)
                ?? throw new ArgumentException("The item with entry id '" + EntryIDItem + "' could not be found.");
        }
    }
}
