// Stand-in for the Visual Studio Tools for Office (VSTO) runtime's add-in side (Microsoft.Office.Tools.Outlook,
// Microsoft.Office.Tools, Microsoft.VisualStudio.Tools.Applications.Runtime), which no registry serves. Inside Office
// the runtime creates the add-in class with a Factory and the host's service provider, then drives it through
// IEntryPoint: Initialize, InitializeDataBindings, FinishInitialization (which raises Startup), the ribbon and
// automation requests, and OnShutdown (which raises Shutdown). Whoever hosts the add-in here plays that runtime.
// Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the class the runtime starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { Index = index; }

        public int Index { get; }
    }

    /// <summary>The calls the runtime makes into an add-in, in this order.</summary>
    public interface IEntryPoint
    {
        void Initialize();
        void InitializeDataBindings();
        void FinishInitialization();
        object RequestComAddInAutomationService();
        IRibbonExtensibility CreateRibbonExtensibilityObject();
        void OnShutdown();
    }

    /// <summary>A document's cache of data members (Outlook add-ins have none).</summary>
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>The add-in's custom task panes (the add-in shows none).</summary>
    public sealed class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit() { }

        public void EndInit() { }

        public void Dispose() { }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    public abstract class OutlookAddInBase : IEntryPoint
    {
        private readonly Factory _factory;
        private readonly IServiceProvider _serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _factory = factory;
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>None: Outlook add-ins have no document to cache data in.</summary>
        protected ICachedDataHost DataHost => null;

        protected virtual void Initialize() { }

        protected virtual void InitializeDataBindings() { }

        protected virtual void FinishInitialization() { }

        protected virtual object RequestComAddInAutomationService() => null;

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        protected void BeginInit() { }

        protected void EndInit() { }

        /// <summary>A host object (such as the Application) from the host's service provider.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)_serviceProvider.GetService(type);

        /// <summary>The form regions shown in a window, as a collection of the given type.</summary>
        public FormRegionCollectionBase GetFormRegions(object window, Type collectionType)
        {
            IList<IFormRegion> regions = _factory.Regions.Where(r => r.OutlookFormRegion.Inspector == window).Cast<IFormRegion>().ToList();
            return (FormRegionCollectionBase)Activator.CreateInstance(collectionType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { regions }, null);
        }

        void IEntryPoint.Initialize() => Initialize();
        void IEntryPoint.InitializeDataBindings() => InitializeDataBindings();
        void IEntryPoint.FinishInitialization() => FinishInitialization();
        object IEntryPoint.RequestComAddInAutomationService() => RequestComAddInAutomationService();
        IRibbonExtensibility IEntryPoint.CreateRibbonExtensibilityObject() => CreateRibbonExtensibilityObject();
        void IEntryPoint.OnShutdown() => OnShutdown();
    }

    /// <summary>Makes the runtime's objects for an add-in and keeps its open form regions.</summary>
    public class Factory
    {
        internal List<FormRegionBase> Regions { get; } = new List<FormRegionBase>();

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
            => new CustomTaskPaneCollection();

        public FormRegionManifest CreateFormRegionManifest() => new FormRegionManifest();

        public FormRegionInitializingEventArgs CreateFormRegionInitializingEventArgs(object outlookItem, Interop.Outlook.OlFormRegionMode formRegionMode, Interop.Outlook.OlFormRegionSize formRegionSize, bool cancel)
            => new FormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize) { Cancel = cancel };
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory { }

    /// <summary>The ribbons made with the ribbon designer (the add-in's ribbons are XML, so it has none).</summary>
    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory) { }

        /// <summary>The designer ribbons of a window: one collection serves every window.</summary>
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase => (T)this;
    }
}
