using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace SolriVex.Register.Tests
{
    public class OutlookRegistryDataTests
    {
        const string Settings = @"Software\Microsoft\Office\16.0\User Settings\SolriVex_OutlookAddIn";

        [Fact]
        public void RegisterWritesCreateEntriesAndUnregisterTurnsThemIntoDeletes()
        {
            // Mono keeps HKLM under MONO_REGISTRY_PATH: a fresh one per run, read on first use.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
            try
            {
                Assert.Throws<Exception>(() => OutlookRegistryData.RegisterAddInGlobal(@"C:\AddIn"));

                Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\InstallRoot").Close();
                OutlookRegistryData.RegisterAddInGlobal(@"C:\AddIn");

                using (var key = Registry.LocalMachine.OpenSubKey(Settings))
                using (var addIn = key.OpenSubKey(@"Create\Software\Microsoft\Office\Outlook\Addins\SolriVex.OutlookAddIn"))
                using (var region = key.OpenSubKey(@"Create\Software\Microsoft\Office\Outlook\FormRegions\IPM.Task"))
                {
                    Assert.Equal(1, key.GetValue("Count"));
                    Assert.Equal(@"C:\AddIn\SolriVex.OutlookAddIn.vsto|vstolocal", addIn.GetValue("Manifest"));
                    Assert.Equal(3, addIn.GetValue("LoadBehavior"));
                    Assert.Equal("=SolriVex.OutlookAddIn", region.GetValue("OutlookAddIn.AddIn.SeparateRegionTaskItem"));
                }
                // Versions without an InstallRoot are left alone.
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\15.0\User Settings"));

                OutlookRegistryData.UnRegisterAddInGlobal();

                using (var key = Registry.LocalMachine.OpenSubKey(Settings))
                {
                    Assert.Equal(2, key.GetValue("Count"));
                    Assert.Null(key.OpenSubKey("Create"));
                    Assert.NotNull(key.OpenSubKey(@"Delete\Software\Microsoft\Office\Outlook\Addins\SolriVex.OutlookAddIn"));
                    Assert.NotNull(key.OpenSubKey(@"Delete\Software\Microsoft\Office\Outlook\FormRegions\IPM.Task\OutlookAddIn.AddIn.SeparateRegionTaskItem"));
                }
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
