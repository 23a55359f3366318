using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using Xunit;
using Forms = System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.Tests
{
    /// <summary>A display for WinForms: the one there is, else an Xvfb server of its own.</summary>
    public sealed class Display : IDisposable
    {
        private readonly Process _xvfb;

        public Display()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            if (_xvfb == null) return;
            _xvfb.Kill();
            _xvfb.WaitForExit();
        }
    }

    /// <summary>The tests that show windows share one display, one at a time.</summary>
    [CollectionDefinition("Outlook")]
    public class OutlookCollection : ICollectionFixture<Display>
    {
    }

    [Collection("Outlook")]
    public class ThisAddInTests
    {
        private class Host : IServiceProvider
        {
            public readonly Application Outlook = new Application();
            public object GetService(Type type) { return type == typeof(Application) ? Outlook : null; }
        }

        private class Control : Microsoft.Office.Core.IRibbonControl
        {
            public string Id { get; set; }
            public object Context { get; set; }
        }

        // Started as the VSTO runtime starts it, the add-in wraps each window Outlook opens (its ribbon answers for
        // it) and clears the reminder flag of a SolriVex task whose reminder was dismissed in Outlook, though no
        // client is found; once shut down it does neither.
        [Fact]
        public void StartAndShutdown_FollowWindowsAndTasksOnlyInBetween()
        {
            var shown = new List<string>();
            var dialogs = new Forms.Timer { Interval = 500 };
            dialogs.Tick += (sender, e) => { foreach (Forms.Form f in new ArrayList(Forms.Application.OpenForms)) { shown.Add(f.Text); f.Close(); } };
            dialogs.Start();
            var host = new Host();
            IEntryPoint addIn = new ThisAddIn(new Factory(), host);
            addIn.Initialize();
            addIn.InitializeDataBindings();
            addIn.FinishInitialization();
            var ribbon = (RibbonManager)addIn.CreateRibbonExtensibilityObject();
            var task = (TaskItem)host.Outlook.CreateItem(OlItemType.olTaskItem);
            var bringUp = new TaskItemWrapper(task);
            bringUp.SetDefaults();
            bringUp.AppServiceName = "PracticeManagement Production";
            bringUp.ReminderFlagSet = true;
            task.Save();

            var window = host.Outlook.Inspectors.Add(host.Outlook.CreateItem(OlItemType.olAppointmentItem));
            task.Save();

            Assert.False(ribbon.Group_GetVisible(new Control { Id = "detailsGroup", Context = window }));
            Assert.False(bringUp.ReminderFlagSet);

            addIn.OnShutdown();
            window = host.Outlook.Inspectors.Add(host.Outlook.CreateItem(OlItemType.olAppointmentItem));
            bringUp.ReminderFlagSet = true;
            task.Save();

            Assert.True(ribbon.Group_GetVisible(new Control { Id = "detailsGroup", Context = window }));
            Assert.True(bringUp.ReminderFlagSet);
            dialogs.Dispose();
            host.Outlook.Quit();
            Assert.Empty(shown);
        }
    }
}
