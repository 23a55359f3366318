// Stand-in for Microsoft.Web.Administration's ApplicationPool and its settings (see ServerManager.cs), kept as
// <add> elements under <applicationPools>. No worker process runs here: a pool's state (Started unless stopped) is
// kept on its element and written to the store at once by Start and Stop, as IIS's run-time state outlives a
// ServerManager.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pools) : base(pools, "add")
        {
        }

        internal override ApplicationPool Wrap(XElement element)
        {
            return new ApplicationPool(element);
        }

        public ApplicationPool this[string name] { get { return Named(name); } }

        public ApplicationPool Add(string name)
        {
            return Add(new XElement("add", new XAttribute("name", name)));
        }
    }

    public sealed class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element)
            : base(element, "name", "", "managedRuntimeVersion", "v4.0", "managedPipelineMode", ManagedPipelineMode.Integrated,
                  "autoStart", true, "startMode", 0, "state", ObjectState.Started)
        {
        }

        public string Name { get { return Get<string>("name"); } }

        public string ManagedRuntimeVersion
        {
            get { return Get<string>("managedRuntimeVersion"); }
            set { SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return Get<ManagedPipelineMode>("managedPipelineMode"); }
            set { SetAttributeValue("managedPipelineMode", value); }
        }

        public bool AutoStart
        {
            get { return Get<bool>("autoStart"); }
            set { SetAttributeValue("autoStart", value); }
        }

        public ApplicationPoolProcessModel ProcessModel { get { return new ApplicationPoolProcessModel(Child("processModel")); } }

        public ApplicationPoolRecycling Recycling { get { return new ApplicationPoolRecycling(Child("recycling")); } }

        public ObjectState State { get { return Get<ObjectState>("state"); } }

        public ObjectState Start()
        {
            return SetState(ObjectState.Started);
        }

        public ObjectState Stop()
        {
            return SetState(ObjectState.Stopped);
        }

        private ObjectState SetState(ObjectState state)
        {
            SetAttributeValue("state", state);
            var path = ServerManager.StorePath;
            if (File.Exists(path))
            {
                var doc = XDocument.Load(path);
                var stored = doc.Root.Element("system.applicationHost").Element("applicationPools").Elements("add")
                    .FirstOrDefault(p => string.Equals((string)p.Attribute("name"), Name, StringComparison.OrdinalIgnoreCase));
                if (stored != null)
                {
                    stored.SetAttributeValue("state", state.ToString());
                    doc.Save(path);
                }
            }
            return state;
        }
    }

    public sealed class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element)
            : base(element, "identityType", ProcessModelIdentityType.ApplicationPoolIdentity, "userName", "", "idleTimeout", TimeSpan.FromMinutes(20))
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get { return Get<ProcessModelIdentityType>("identityType"); }
            set { SetAttributeValue("identityType", value); }
        }

        public string UserName { get { return Get<string>("userName"); } }

        public TimeSpan IdleTimeout
        {
            get { return Get<TimeSpan>("idleTimeout"); }
            set { SetAttributeValue("idleTimeout", value); }
        }
    }

    public sealed class ApplicationPoolRecycling : ConfigurationElement
    {
        internal ApplicationPoolRecycling(XElement element) : base(element)
        {
        }

        public ApplicationPoolPeriodicRestart PeriodicRestart { get { return new ApplicationPoolPeriodicRestart(Child("periodicRestart")); } }
    }

    public sealed class ApplicationPoolPeriodicRestart : ConfigurationElement
    {
        internal ApplicationPoolPeriodicRestart(XElement element) : base(element, "time", TimeSpan.FromHours(29))
        {
        }

        public TimeSpan Time
        {
            get { return Get<TimeSpan>("time"); }
            set { SetAttributeValue("time", value); }
        }

        public ScheduleCollection Schedule { get { return new ScheduleCollection(Child("schedule")); } }
    }

    public sealed class ScheduleCollection : ConfigurationElementCollectionBase<Schedule>
    {
        internal ScheduleCollection(XElement schedule) : base(schedule, "add")
        {
        }

        internal override Schedule Wrap(XElement element)
        {
            return new Schedule(element);
        }

        public Schedule Add(TimeSpan time)
        {
            var schedule = Add(new XElement("add"));
            schedule.Time = time;
            return schedule;
        }
    }

    public sealed class Schedule : ConfigurationElement
    {
        internal Schedule(XElement element) : base(element, "value", TimeSpan.Zero)
        {
        }

        public TimeSpan Time
        {
            get { return Get<TimeSpan>("value"); }
            set { SetAttributeValue("value", value); }
        }
    }
}
