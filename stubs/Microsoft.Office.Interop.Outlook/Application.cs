// Stand-in for the application and MAPI namespace of the Microsoft Outlook COM interop assembly
// (Microsoft.Office.Interop.Outlook), which no registry serves. Outlook is a whole host program; this plain stand-in
// keeps one store in memory (its default folders and their items), the open explorers and inspectors, and raises
// the application's ItemSend and ItemLoad events as Outlook does. Outlook runs once: as its COM class hands out the
// running Outlook, a new Application reaches the one that runs in the process, from any application domain (the
// running one is registered, as COM's running object table would hold it, in an environment variable: its marshalled
// reference), and starts Outlook when none runs. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9, olFolderTasks = 13, olFolderDrafts = 16 }

    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olTaskItem = 3 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void ApplicationEvents_11_ItemLoadEventHandler(object Item);

    public class Application : MarshalByRefObject
    {
        private const string RunningOutlook = "OUTLOOK_STANDIN_RUNNING";
        private readonly Application _running;
        private readonly NameSpace _session;
        private readonly Explorers _explorers;
        private readonly Inspectors _inspectors;
        private ApplicationEvents_11_ItemSendEventHandler _itemSend;
        private ApplicationEvents_11_ItemLoadEventHandler _itemLoad;

        /// <summary>The running Outlook, or a new one started when none runs.</summary>
        public Application()
        {
            _running = Running();
            if (_running != null) return;
            _running = this;
            _session = new NameSpace(this);
            _explorers = new Explorers(this);
            _inspectors = new Inspectors(this);
            using (var reference = new MemoryStream())
            {
                new BinaryFormatter().Serialize(reference, RemotingServices.Marshal(this));
                Environment.SetEnvironmentVariable(RunningOutlook, Process.GetCurrentProcess().Id + ":" + Convert.ToBase64String(reference.ToArray()));
            }
        }

        private static Application Running()
        {
            var entry = (Environment.GetEnvironmentVariable(RunningOutlook) ?? "").Split(':');
            if (entry[0] != Process.GetCurrentProcess().Id.ToString()) return null;
            using (var reference = new MemoryStream(Convert.FromBase64String(entry[1])))
            {
                var running = new BinaryFormatter().Deserialize(reference);
                return (Application)(running is ObjRef marshalled ? RemotingServices.Unmarshal(marshalled) : running);
            }
        }

        private bool IsRunning => ReferenceEquals(_running, this);

        /// <summary>Outlook runs until it quits.</summary>
        public override object InitializeLifetimeService() => null;

        /// <summary>The version of Outlook 2016 and later.</summary>
        public string Version => "16.0.0.0";

        public Explorers Explorers => IsRunning ? _explorers : _running.Explorers;

        public Inspectors Inspectors => IsRunning ? _inspectors : _running.Inspectors;

        /// <summary>Raised before a mail is sent; a handler may cancel the send.</summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend
        {
            add { if (IsRunning) _itemSend += value; else _running.ItemSend += value; }
            remove { if (IsRunning) _itemSend -= value; else _running.ItemSend -= value; }
        }

        /// <summary>Raised when an item is loaded into memory to be shown (in an inspector or a selection).</summary>
        public event ApplicationEvents_11_ItemLoadEventHandler ItemLoad
        {
            add { if (IsRunning) _itemLoad += value; else _running.ItemLoad += value; }
            remove { if (IsRunning) _itemLoad -= value; else _running.ItemLoad -= value; }
        }

        /// <summary>"MAPI" is the only namespace Outlook has.</summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!IsRunning) return _running.GetNamespace(Type);
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Outlook has no namespace '" + Type + "'.", nameof(Type));
            return _session;
        }

        public object CreateItem(OlItemType ItemType)
        {
            if (!IsRunning) return _running.CreateItem(ItemType);
            switch (ItemType)
            {
                case OlItemType.olMailItem: return new MailItem { Application = this };
                case OlItemType.olAppointmentItem: return new AppointmentItem { Application = this };
                case OlItemType.olTaskItem: return new TaskItem { Application = this };
                default: throw new ArgumentOutOfRangeException(nameof(ItemType));
            }
        }

        /// <summary>Outlook closes: a new Application then starts a new one.</summary>
        public void Quit()
        {
            if (!IsRunning)
            {
                _running.Quit();
                return;
            }
            Environment.SetEnvironmentVariable(RunningOutlook, null);
            RemotingServices.Disconnect(this);
        }

        internal bool OnItemSend(object item)
        {
            var cancel = false;
            Raise(_itemSend, h => h(item, ref cancel));
            return !cancel;
        }

        internal void OnItemLoad(object item) => Raise(_itemLoad, h => h(item));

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
    public class NameSpace : MarshalByRefObject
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
