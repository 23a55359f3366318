// Stand-in for the form regions of the Visual Studio Tools for Office (VSTO) runtime (Microsoft.Office.Tools.Outlook),
// which no registry serves. A region class derives from FormRegionBase (a WinForms UserControl) and has a factory
// that Outlook asks whether to show it for an item and to create it; the runtime raises FormRegionShowing when
// Outlook is about to show it (IFormRegion.BeforeFormRegionShow) and FormRegionClosed, then disposes it, when its
// Outlook form region closes. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OL = Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Tools.Outlook
{
    public enum FormRegionKindConstants { Ole = 0, WindowsForms = 1 }

    public delegate void FormRegionInitializingEventHandler(object sender, FormRegionInitializingEventArgs e);

    public class FormRegionInitializingEventArgs : CancelEventArgs
    {
        internal FormRegionInitializingEventArgs(object outlookItem, OL.OlFormRegionMode mode, OL.OlFormRegionSize size)
        {
            OutlookItem = outlookItem;
            FormRegionMode = mode;
            FormRegionSize = size;
        }

        public object OutlookItem { get; }
        public OL.OlFormRegionMode FormRegionMode { get; }
        public OL.OlFormRegionSize FormRegionSize { get; }
    }

    public interface IFormRegion
    {
        /// <summary>Outlook is about to show the region.</summary>
        void BeforeFormRegionShow();
    }

    public interface IFormRegionFactory
    {
        FormRegionManifest Manifest { get; }
        FormRegionKindConstants Kind { get; }
        IFormRegion CreateFormRegion(OL.FormRegion formRegion);
        byte[] GetFormRegionStorage(object outlookItem, OL.OlFormRegionMode formRegionMode, OL.OlFormRegionSize formRegionSize);
        bool IsDisplayedForItem(object outlookItem, OL.OlFormRegionMode formRegionMode, OL.OlFormRegionSize formRegionSize);
    }

    public class FormRegionManifest
    {
        public string FormRegionName { get; set; }
        public FormRegionManifestIcons Icons { get; } = new FormRegionManifestIcons();
        public bool ShowReadingPane { get; set; } = true;
    }

    public class FormRegionManifestIcons
    {
        public Icon Page { get; set; }
    }

    /// <summary>The message classes (item kinds) a region is shown for.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FormRegionMessageClassAttribute : Attribute
    {
        public const string Task = "IPM.Task";

        public FormRegionMessageClassAttribute(string messageClass) { MessageClass = messageClass; }

        public string MessageClass { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FormRegionNameAttribute : Attribute
    {
        public FormRegionNameAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    public class FormRegionBase : UserControl, IFormRegion
    {
        private readonly Factory _runtime;

        public FormRegionBase(Factory factory, OL.FormRegion formRegion)
        {
            _runtime = factory;
            OutlookFormRegion = formRegion;
            factory.Regions.Add(this);
            formRegion.Close += () =>
            {
                FormRegionClosed?.Invoke(this, EventArgs.Empty);
                Dispose();
            };
        }

        public OL.FormRegion OutlookFormRegion { get; }

        public object OutlookItem => OutlookFormRegion.Item;

        /// <summary>The factory that made the region.</summary>
        public IFormRegionFactory Factory { get; set; }

        public event EventHandler FormRegionShowing;

        public event EventHandler FormRegionClosed;

        void IFormRegion.BeforeFormRegionShow() => FormRegionShowing?.Invoke(this, EventArgs.Empty);

        protected override void Dispose(bool disposing)
        {
            if (disposing) _runtime.Regions.Remove(this);
            base.Dispose(disposing);
        }
    }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list) { }
    }
}
