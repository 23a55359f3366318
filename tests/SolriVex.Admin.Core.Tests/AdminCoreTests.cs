using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Web.Administration;
using SolriVex.Admin.Common;
using Xunit;

namespace SolriVex.Admin.Core.Tests
{
    /// <summary>
    /// Each test has its own IIS store (the stand-in's APPLICATIONHOST_CONFIG), %SystemDrive% (the default site's
    /// root) and %ProgramFiles(x86)% (the packages) under a temporary folder.
    /// </summary>
    public class AdminCoreTests : IDisposable
    {
        private const string Site = "Default Web Site";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "admin-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IisManager _iis = new IisManager();

        public AdminCoreTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", Path.Combine(_root, "applicationHost.config"));
            Environment.SetEnvironmentVariable("SystemDrive", _root);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(_root, "pf"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void AddAdminApplicationUnzipsThePackageAndListsItAsAdmin()
        {
            var package = Path.Combine(_root, "package");
            Directory.CreateDirectory(Path.Combine(package, "bin"));
            File.WriteAllText(Path.Combine(package, "web.config"), Config("LMWebAdmin"));
            File.Copy(typeof(IisManager).Assembly.Location, Path.Combine(package, "bin", "SolriVex.Admin.Core.dll"));
            ZipFile.CreateFromDirectory(package, package + ".zip");

            _iis.AddAdminApplication(Site, "Admin", package + ".zip", requireSsl: true);

            var admin = _iis.GetAdminApplications().Single();
            Assert.Equal("Admin", admin.Name);
            Assert.Equal(typeof(IisManager).Assembly.GetName().Version.ToString(3), admin.SolriVexAppVersion);
            Assert.True(admin.RequireSsl);
        }

        [Fact]
        public void RenrorioInstallsItsPackageWithThePlugInAndUpgradesByTheToolsVersion()
        {
            Assert.Equal("Added 'Default Web Site\\Admin'", Renrorio("-add Admin"));
            Assert.True(File.Exists(Path.Combine(_root, "inetpub", "wwwroot", "Admin", "bin", "SolriVex.Admin.Extensibility.dll")));

            // 014 reads the app's version from the first SolriVex DLL its bin lists, the engine's or the plug-in's.
            Assert.Equal("Application 'Default Web Site\\Admin' was not upgraded as it is already on current version '10.7.5263'", Renrorio("-upgrade Admin"));
        }

        [Fact]
        public void AddApplicationWritesTheGivenSettingsIntoThePackagesConfig()
        {
            var app = AddShop(new ConfigSetting("URL", "https://shop.test"));

            Assert.Equal("Shop", app.Application);
            Assert.Equal("https://shop.test", app.AppConfigEntries.Single(c => c.Key == "Url").Value);
            Assert.Equal("10", app.AppConfigEntries.Single(c => c.Key == "Timeout").Value);
        }

        [Fact]
        public void UpgradeApplicationInstallsTheNewVersionKeepingSettingsAndMachineKey()
        {
            AddShop(new ConfigSetting("Url", "https://shop.test"));
            var config = new ConfigManager();
            var configPath = _iis.GetAppConfigPath(Site, "Shop");
            var machineKey = config.GenerateMachineKeyXml();
            config.SetAuthenticationKey(configPath, machineKey);
            MakePackage("2.0.0");

            _iis.UpgradeApplication(Site, "Shop", "2.0.0");

            var appDir = Path.GetDirectoryName(configPath);
            Assert.True(File.Exists(Path.Combine(appDir, "2.0.0.txt")));
            Assert.False(File.Exists(Path.Combine(appDir, "1.0.0.txt")));
            Assert.Equal("https://shop.test", config.GetAppConfigsFromConfigFile(configPath).Single(c => c.Key == "Url").Value);
            Assert.Equal(machineKey, config.GetAuthenticationKeyFromConfigFile(configPath));
        }

        [Fact]
        public void RemoveWebApplicationDropsTheApplicationItsFolderAndPool()
        {
            AddShop();
            var appDir = Path.GetDirectoryName(_iis.GetAppConfigPath(Site, "Shop"));

            Assert.True(_iis.RemoveWebApplication(Site, "Shop"));

            Assert.Equal("", _iis.GetAppConfigPath(Site, "Shop"));
            Assert.False(Directory.Exists(appDir));
            using (var iis = new ServerManager())
                Assert.Null(iis.ApplicationPools["Shop"]);
        }

        [Fact]
        public void GetPackageByIdLoadsAPluginThatAcceptsThisAdminVersion()
        {
            MakePackage("1.0.0");

            var package = new PackagesManager().GetPackageById("Shop_1-0-0");

            // The plug-in's default, found by asking IIS through the host: without the plug-in it is false.
            Assert.True(package.AlwaysRunning);
            Assert.Equal("10", package.AppConfigEntries.Single(c => c.Key == "Timeout").Value);
        }

        [Fact]
        public void GetPackageByIdRefusesAPluginThatNeedsANewerAdmin()
        {
            // Built under another assembly name, so that the runtime can't take the real plug-in beside the tests for it.
            var plugin = Path.Combine(_root, "Needs99.dll");
            var options = new CompilerParameters(new[] { "System.dll", "System.ComponentModel.Composition.dll", typeof(IAdminExtensibilityV1).Assembly.Location }, plugin);
            Assert.False(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, PluginNeedingAdmin99).Errors.HasErrors);
            File.Copy(plugin, Path.Combine(MakePackage("1.0.0"), "SolriVex.Admin.Extensibility.dll"), true);

            var e = Assert.Throws<ApplicationException>(() => new PackagesManager().GetPackageById("Shop_1-0-0"));
            Assert.Contains("minimum admin version of 99.0", e.Message);
        }

        private const string PluginNeedingAdmin99 = @"
[System.ComponentModel.Composition.Export(typeof(SolriVex.Admin.Common.IAdminExtensibilityV1))]
public class Plugin : System.MarshalByRefObject, SolriVex.Admin.Common.IAdminExtensibilityV1
{
    public System.Version MinimumAdminVersion { get { return new System.Version(99, 0); } }
    public bool? PackageDefaultAlwaysRunning { get { return null; } }
    public void AddApplication(string site, string application, string localPath) { }
    public void UpgradeApplication(string site, string application, string localPath, string oldVersion, string newVersion) { }
    public void RemoveApplication(string site, string application, string localPath) { }
}";

        private WebAppInfo AddShop(params ConfigSetting[] settings)
        {
            MakePackage("1.0.0");
            // A LocalSystem pool: granting folder rights to a pool account needs Windows accounts, which Mono can't map.
            using (var iis = new ServerManager())
            {
                iis.ApplicationPools.Add("Shop").ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                iis.CommitChanges();
            }
            return _iis.AddApplication(Site, "Shop", "1.0.0", "Shop", settings.ToList(), false, null);
        }

        /// <summary>Package Shop at the version, with two settings, a marker file and the plug-in; returns its bin folder.</summary>
        private static string MakePackage(string version)
        {
            var dir = Path.Combine(new PackagesManager().GetWebAppsPath(), "Shop", version);
            var bin = Path.Combine(dir, "bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(dir, "web.config"),
                Config("Shop", "<add key='Url' value='http://localhost' showInAdmin='true' /><add key='Timeout' value='10' />"));
            File.WriteAllText(Path.Combine(dir, version + ".txt"), version);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolriVex.Admin.Extensibility.dll"), Path.Combine(bin, "SolriVex.Admin.Extensibility.dll"));
            return bin;
        }

        /// <summary>Runs 032's renrorio.exe in its build folder, beside SyvoNoService.zip, as the README starts it.</summary>
        private static string Renrorio(string args)
        {
            var bin = Path.GetDirectoryName(new Uri(typeof(AdminCoreTests).Assembly.CodeBase).LocalPath);
            var start = new ProcessStartInfo("mono", "renrorio.exe " + args + " -nopause")
            {
                WorkingDirectory = Path.GetFullPath(Path.Combine(bin, "../../../..", "SolriVex.Admin.Setup.Cmd", "bin", "Debug")),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(start))
                return p.StandardOutput.ReadToEnd().Trim();
        }

        private static string Config(string package, string settings = "")
        {
            return "<configuration><solriVex><applicationPackage name='" + package + "' /><settings>" + settings + "</settings></solriVex></configuration>";
        }
    }
}
