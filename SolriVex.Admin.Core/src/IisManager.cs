/*
 * Creates, upgrades, lists and removes SolriVex web applications in local IIS through
 * Microsoft.Web.Administration, and also handles application pools, sites, SSL flags,
 * always-running start mode and folder access rules. Each public operation opens its own
 * ServerManager, finds the site and application by case-insensitive name, stages its changes and
 * commits them. Most operations return a WebAppInfo built by FetchAppInfo after committing, so the
 * result reflects the saved configuration. The upgrade paths stop the application pool, replace
 * the content folder, then start the pool again. The add and upgrade paths hand control to an
 * AdminExtensibilityHost loaded from the application folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using Microsoft.Web.Administration;
using SolriVex.Admin.Core.Extensibility;
using SolriVex.Admin.Common;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;

namespace SolriVex.Admin.Core
{
    /// <summary>
    /// Exported for MEF composition under IAdminIisMgrV1; deriving from MarshalByRefObject lets a
    /// caller in another AppDomain use the instance by reference instead of a serialized copy.
    /// </summary>
    [Export(typeof(IAdminIisMgrV1))]
    public class IisManager : MarshalByRefObject, IAdminIisMgrV1
    {
        /// <summary>
        /// Registers an existing folder as an IIS application under "/appName", chooses or creates
        /// its pool, and commits everything in one ServerManager session. Throws ArgumentException
        /// for bad input and ApplicationException when no usable site exists.
        /// </summary>
        public WebAppInfo ConvertDirectoryToApplication(string dir, string site = "", string appName = "", string appPoolName = "", string managedRunTimeVersion = "v4.0")
        {
            if (string.IsNullOrWhiteSpace(dir))
                throw new ArgumentNullException("dir", "Failed to create IIS application, parameter 'dir' not specified.");
            
            // With no name given, the last non-empty path segment is used. For example,
            // "C:\sites\shop\" splits into "C:", "sites", "shop" and gives "shop".
            if (string.IsNullOrWhiteSpace(appName))
                appName = dir.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Last();

            // Names longer than 64 characters are rejected before any IIS object is touched.
            if (appName.Length > 64)
                throw new ArgumentException("Application Name cannot be more than 64 characters long.", "appName");

            bool managedRunTimeVersionIsValid = true;
            managedRunTimeVersionIsValid = managedRunTimeVersion.StartsWith("v");
            // The version must be "v" followed by something System.Version can parse. "v4.0"
            // passes because "4.0" parses. "4.0" fails the prefix test. "v4" fails because Version
            // needs at least major and minor parts and throws on "4".
            if (managedRunTimeVersionIsValid)
            {
                try
                {
                    new Version(managedRunTimeVersion.Substring(1));
                }
                catch
                {
                    managedRunTimeVersionIsValid = false;
                }
            }

            if (!managedRunTimeVersionIsValid)
                throw new ArgumentException("Managed run time version is in invalid format, expect something like v1.1, v2.0, v4.0, etc.", "managedRunTimeVersion");

            // ServerManager holds the staged edits; nothing reaches applicationHost.config until
            // CommitChanges near the end of this block.
            using (var iisMgr = new ServerManager())
            {
                Site objSite = null;

                // With no site named, "Default Web Site" is preferred, then the first configured
                // site. If IIS has no sites at all, the method throws.
                if (string.IsNullOrWhiteSpace(site))
                {
                    objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals("Default Web Site", StringComparison.OrdinalIgnoreCase));
                    if (objSite == null)
                        objSite = iisMgr.Sites.FirstOrDefault();

                    if (objSite == null)
                        throw new ApplicationException("Failed to create IIS application, could not find any sites configured in IIS.");
                }
                else
                {
                    objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                    if (objSite == null)
                        throw new ApplicationException(string.Format("Failed to create IIS application, could not find site {0}.", site));
                }

                // An application already at "/appName" is reused instead of being added twice.
                // addedApp records whether one was created here, which decides the pool name
                // default below.
                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.Equals("/" + appName, StringComparison.OrdinalIgnoreCase));
                bool addedApp = false;
                if (objApp == null)
                {
                    objApp = objSite.Applications.Add("/" + appName, dir);
                    addedApp = true;
                }

                ApplicationPool objAppPool = null;

                // A newly created application with no pool name gets a pool named after itself.
                // For example, "shop" uses or creates a pool called "shop".
                if (string.IsNullOrWhiteSpace(appPoolName) && addedApp)
                    appPoolName = appName;

                // An existing application with no pool name is matched to the pool it already
                // uses.
                if (string.IsNullOrWhiteSpace(appPoolName))
                {
                    objAppPool = iisMgr.ApplicationPools.FirstOrDefault(p => p.Name.Equals(objApp.ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    objAppPool = iisMgr.ApplicationPools.FirstOrDefault(p => p.Name.Equals(appPoolName, StringComparison.OrdinalIgnoreCase));
                }

                // When no pool matches, one is created with ApplicationPoolIdentity and the
                // application is switched to it.
                if (objAppPool == null)
                {
                    objAppPool = iisMgr.ApplicationPools.Add(appPoolName);
                    objAppPool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
                    objApp.ApplicationPoolName = objAppPool.Name;
                }
                
                // Runtime version, integrated pipeline and recycle settings are written to
                // whichever pool was selected, so an existing shared pool is overwritten with
                // these values too.
                objAppPool.ManagedRuntimeVersion = managedRunTimeVersion;
                objAppPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;

                SetAppPoolRecycleSettings(objAppPool);

                iisMgr.CommitChanges();

                // Read back after the commit, so the returned info shows the saved configuration.
                return FetchAppInfo(iisMgr, objSite, objApp);
            }
        }

        /// <summary>
        /// Deploys a zipped admin package into a subfolder of the site's root content folder,
        /// registers it as an application, and locks it to Windows authentication. Unlike
        /// ConvertDirectoryToApplication, the site must be named and must exist.
        /// </summary>
        public WebAppInfo AddAdminApplication(string site, string appName, string appPackageZipPath, bool requireSsl = false)
        {
            if (string.IsNullOrWhiteSpace(appName))
                throw new ArgumentException("Application Name must be specified");

            if (appName.Length > 64)
                throw new ArgumentException("Application Name cannot be more than 64 characters long");

            using(var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));

                if (objSite == null)
                    throw new ApplicationException(string.Format("Could not find site '{0}'", site));
                
                // The folder is built from the first application's first virtual directory,
                // normally the site root, with environment variables expanded. For example,
                // "%SystemDrive%\inetpub\wwwroot" with appName "LMWebAdmin" becomes
                // "C:\inetpub\wwwroot\LMWebAdmin".
                var physicalPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables(objSite.Applications.First().VirtualDirectories.First().PhysicalPath), appName);

                if(!System.IO.Directory.Exists(physicalPath))
                {
                    System.IO.Directory.CreateDirectory(physicalPath);
                }

                // Files are extracted before the application is registered; existing files with
                // the same relative names are overwritten.
                ExtractZipFileToFolder(appPackageZipPath, physicalPath);

                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.Equals("/" + appName, StringComparison.OrdinalIgnoreCase));
                if (objApp == null)
                {
                    objApp = objSite.Applications.Add("/" + appName, physicalPath);
                }

                // A pool named exactly like the application is reused as is. Otherwise a new v4.0
                // integrated pool running as LocalService is created.
                var appPools = iisMgr.ApplicationPools.Where(p => p.Name.Equals(appName, StringComparison.OrdinalIgnoreCase));
                if (appPools.Count() > 0)
                {
                    objApp.ApplicationPoolName = appPools.First().Name;
                }
                else
                {
                    var appPool = iisMgr.ApplicationPools.Add(appName);

                    appPool.ManagedRuntimeVersion = "v4.0";
                    appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalService;

                    objApp.ApplicationPoolName = appPool.Name;
                }

                // Both authentication sections are addressed through the location path
                // "site/appName", so the change applies only to this application.
                var config = iisMgr.GetApplicationHostConfiguration();
                
                var anonymousAuthenticationSection = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", string.Format("{0}/{1}", site, appName));
                var windowsAuthenticationSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication", string.Format("{0}/{1}", site, appName));

                // Anonymous access is turned off and Windows authentication on, so requests must
                // carry Windows credentials.
                anonymousAuthenticationSection["enabled"] = false;
                windowsAuthenticationSection["enabled"] = true;

                // SetSsl only stages the sslFlags change here; the shared CommitChanges below
                // saves it together with the application and pool.
                SetSsl(iisMgr, site, appName, requireSsl);

                iisMgr.CommitChanges();

                return FetchAppInfo(iisMgr, objSite, objApp);
            }
        }

        /// <summary>
        /// Replaces the content of an existing admin application with a new zip package, keeping
        /// its IIS registration. Returns null when the site or application is not found; every
        /// other failure is rethrown wrapped with the application name.
        /// </summary>
        public WebAppInfo UpgradeAdminApplication(string site, string appName, string appPackageZipPath)
        {
            try
            {

                using (var iisMgr = new ServerManager())
                {
                    var siteObj = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                    if (siteObj == null)
                        return null;

                    // Paths are compared without the leading slash, so "/LMWebAdmin" matches
                    // appName "LMWebAdmin".
                    var appObj = siteObj.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(appName, StringComparison.OrdinalIgnoreCase));
                    if (appObj == null)
                        return null;

                    var appPool = FindApplicationPool(iisMgr, appObj);

                    // The pool name is listed once per application that uses it. Skip(1).Any() is
                    // true when two or more applications share the pool, so firstAppInPool is true
                    // only when this application is the sole user. Only then is the pool stopped.
                    bool firstAppInPool = (SitesUsingAppPool(iisMgr, appObj.ApplicationPoolName).Skip(1).Any()) == false;

                    if (firstAppInPool)
                        StopAppPool(appPool);

                    // Only the first virtual directory's folder is replaced.
                    var vdir = appObj.VirtualDirectories.FirstOrDefault();
                    if (vdir == null)
                        throw new Exception("No virtual directory configured");

                    var path = Environment.ExpandEnvironmentVariables(vdir.PhysicalPath);

                    try
                    {
                        if (Directory.Exists(path))
                        {
                            //Back-up existing version...
                            var backup = Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(path) + "-" + Path.GetRandomFileName());
                            // The current folder is moved aside to "name-random" in the same
                            // parent before it is deleted. This frees the original path even if
                            // the delete that follows fails.
                            Directory.Move(path, backup);

                            //Try to cleanup the (previous) backup stuff...
                            try
                            {
                                // A backup that cannot be deleted does not stop the upgrade.
                                Directory.Delete(backup, true);
                            }
                            catch (Exception)
                            {
                                // The backup folder is left in place when it cannot be removed.
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failure to move the folder aside is reported as a delete failure that
                        // includes the folder path and the original message.
                        throw new Exception("Failed to delete directory " + path
                            + ". You may need to manually delete this directory and try again. "
                            + ex.Message, ex);
                    }

                    // After the move the original path no longer exists, so an empty folder is
                    // created for extraction.
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    ExtractZipFileToFolder(appPackageZipPath, path);

                    // The pool is started again only when this method stopped it.
                    if (firstAppInPool)
                        StartAppPool(appPool);

                    return FetchAppInfo(iisMgr, siteObj, appObj);
                }
            }
            catch (Exception ex)
            {
                // Wraps the exception; the null returns above are not exceptions and pass through
                // unchanged.
                throw new Exception("Error upgrading " + appName + " : " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Yields the pool name once for every application, across all sites, whose pool name
        /// matches case-insensitively. Callers look at how many entries come back, so two
        /// applications in the same site produce two entries.
        /// </summary>
        private static IEnumerable<string> SitesUsingAppPool(ServerManager iisMgr, string appPoolName)
        {
            return (from s in iisMgr.Sites
                    from a in s.Applications
                    select a.ApplicationPoolName
                    ).Where(name => string.Equals(name, appPoolName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Resolves the application's pool by case-insensitive name and throws when it is missing,
        /// so callers can use the result without a null check.
        /// </summary>
        private static ApplicationPool FindApplicationPool(ServerManager iisMgr, Application app)
        {
            string appPoolName = app.ApplicationPoolName;
            var objAppPool = iisMgr.ApplicationPools.FirstOrDefault(p => p.Name.Equals(appPoolName, StringComparison.OrdinalIgnoreCase));
            if (objAppPool == null)
                throw new Exception("Cannot find Application pool '" + appPoolName + "'");

            return objAppPool;
        }

        private static void StopAppPool(ApplicationPool appPool)
        {
            AppPoolStartOrStop(appPool, ObjectState.Stopped);
        }

        private static void StartAppPool(ApplicationPool appPool)
        {
            AppPoolStartOrStop(appPool, ObjectState.Started);
        }

        /// <summary>
        /// A pool operation may wait up to 5 minutes, checking state every 100 ms, which is at most
        /// about 3000 polls.
        /// </summary>
        private static readonly TimeSpan AppPoolOperationTimeout = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan AppPoolOperationPollingInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Moves a pool to Started or Stopped and blocks until IIS reports that state. Any other
        /// target is rejected. Throws TimeoutException if either wait runs past
        /// AppPoolOperationTimeout.
        /// </summary>
        private static void AppPoolStartOrStop(ApplicationPool appPool, ObjectState desiredState)
        {
            if (desiredState != ObjectState.Started && desiredState != ObjectState.Stopped)
                throw new ArgumentException("Must be Started or Stopped", "desiredState");

            var appPoolName = appPool.Name;
            var description = desiredState == ObjectState.Started ? "Start" : "Stop";

            ObjectState currentState;
            // First waits for any settled state, Started or Stopped, so Start or Stop is not
            // issued while a transition is still running.
            if (!WaitForAppPool(appPool, desiredState: null, currentState: out currentState))
                throw new System.TimeoutException(string.Format("Failed to {0} Application Pool '{1}'. Application pool still '{2}' before any action requested"
                							, description, appPoolName, currentState));

            // Start or Stop is called only when the settled state differs. Stopping a pool that is
            // already stopped just goes on to the confirming wait.
            if (currentState != desiredState)
            {
                if (desiredState == ObjectState.Started)
                    appPool.Start();
                else
                    appPool.Stop();
            }

            // Confirms the requested state was reached. The timeout message reports the last state
            // that was seen.
            if (!WaitForAppPool(appPool, desiredState: desiredState, currentState: out currentState))
                throw new System.TimeoutException(string.Format("Failed to {0} Application Pool '{1}'. Application pool still '{2}'"
                							, description, appPoolName, currentState));
        }

        /// <summary>
        /// Polls appPool.State until it matches desiredState, or, when desiredState is null, until
        /// it is Started or Stopped. Returns false once more than AppPoolOperationTimeout has
        /// passed; currentState always holds the last value read.
        /// </summary>
        private static bool WaitForAppPool(ApplicationPool appPool, ObjectState? desiredState, out ObjectState currentState)
        {
            var StartTime = DateTime.Now;
            do
            {
                //Re-evaluate update state
                currentState = appPool.State;

                if (desiredState.HasValue)
                {
                    if (currentState == desiredState.Value)
                        return true;
                }
                else
                {
                    if (currentState == ObjectState.Stopped || currentState == ObjectState.Started)
                        return true;
                }

                // Elapsed time is checked after each state read, so the last poll happens just
                // after the timeout expires.
                if (DateTime.Now - StartTime > AppPoolOperationTimeout)
                    return false;

                Thread.Sleep(AppPoolOperationPollingInterval);
            } while (true);
        }

        /// <summary>
        /// Streams every entry of the zip into destFolder, creating subfolders as needed and
        /// overwriting files that already exist. Throws InvalidDataException and stops at the first
        /// entry that would land outside destFolder.
        /// </summary>
        private static void ExtractZipFileToFolder(string srcZipFile, string destFolder)
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            // A trailing separator is added so the prefix test below compares whole folder names.
            // Without it, "C:\a\app2\x" would pass as a child of "C:\a\app".
            var destRoot = System.IO.Path.GetFullPath(destFolder);
            if (!destRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                destRoot += System.IO.Path.DirectorySeparatorChar;

            using (var zipInputStream = new ZipInputStream(System.IO.File.OpenRead(srcZipFile)))
            {
                ZipEntry zipEntry;

                while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                {
                    // Each entry is resolved to a full path before any write. For example, with
                    // destFolder "C:\a\app", the entry "../x.txt" resolves to "C:\a\x.txt", which
                    // does not start with "C:\a\app\", so the method throws.
                    var entryPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(destFolder, zipEntry.Name));
                    if (!entryPath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException(string.Format("Package entry '{0}' resolves outside of the destination folder.", zipEntry.Name));

                    // An entry such as "css/site.css" gives dirName "css", so "destFolder\css" is
                    // created before the file is written.
                    var dirName = System.IO.Path.GetDirectoryName(zipEntry.Name);
                    var fileName = System.IO.Path.GetFileName(zipEntry.Name);

                    if (!string.IsNullOrEmpty(dirName))
                    {
                        var outputFolder = System.IO.Path.Combine(destFolder, dirName);

                        if(!Directory.Exists(outputFolder))
                        {
                            Directory.CreateDirectory(outputFolder);
                        }
                    }

                    // Folder-only entries such as "css/" have an empty file name and produce no
                    // file. ZipInputStream reads only the current entry's data, so CopyTo writes
                    // just that entry.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        using (var outputStream = System.IO.File.Create(entryPath))
                        {
                            zipInputStream.CopyTo(outputStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the applications named "LMWebAdmin" that contain a SolriVex dll. Sites are chosen
        /// as follows: all sites by default, only specificSite when allSites is false and a name is
        /// given, otherwise only "Default Web Site".
        /// </summary>
        public List<WebAppInfo> GetAdminApplications(bool allSites = true, string specificSite = null)
        {
            var result = new List<WebAppInfo>();
            using (var iisMgr = new ServerManager())
            {
                IEnumerable<Site> sites;
                if (allSites)
                {
                    sites = iisMgr.Sites.AsEnumerable();
                }
                else if (!string.IsNullOrWhiteSpace(specificSite))
                {
                    sites = iisMgr.Sites.Where(s => s.Name.Equals(specificSite, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    sites = iisMgr.Sites.Where(s => s.Name.Equals("Default Web Site", StringComparison.OrdinalIgnoreCase));
                }
                #region Original Implementation

                foreach (var site in sites)
                {
                    foreach (var app in site.Applications)
                    {
                        // FetchAppInfo is called for every application, so each one costs an SSL
                        // section read, a pool lookup and a bin folder scan.
                        var appInfo = FetchAppInfo(iisMgr, site, app);
                        // IsSolriVexApp is set by FetchAppInfo only when a matching dll is found
                        // under bin.
                        if (appInfo.IsSolriVexApp && appInfo.Application.Equals("LMWebAdmin", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Add(appInfo);
                        }
                    }
                }
                #endregion
            }

            return result;
        }
        #region Extra Manager Methods
        /// <summary>
        /// Add Application Pool to local Iis Server.
        /// </summary>
        /// <param name="appPoolName">AppPool Name.</param>
        public void AddAppPool(string appPoolName, string managedRuntimeVersion)
        {
            // A pool is added only when no pool has that name; an existing pool is left untouched.
            // Its identity is not set here, so IIS defaults apply.
            ServerManager serverManager = new ServerManager();
            if (serverManager.ApplicationPools[appPoolName] == null)
            {
                ApplicationPool newPool = serverManager.ApplicationPools.Add(appPoolName);
                newPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                newPool.ManagedRuntimeVersion = managedRuntimeVersion;
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Add a web site to local Iis.
        /// </summary>
        /// <param name="webSiteName">web site name.</param>
        /// <param name="appPoolName">exiting app pool name.</param>
        /// <param name="physicalPath">web binaries.</param>
        /// <param name="port">web site port</param>
        /// <param name="hostName">host name.</param>
        public bool AddWebSite(string webSiteName, 
            string appPoolName, 
            string physicalPath,
            bool https,
            int port,
            string hostName)
        {
            // Creates a site with one binding and places its root application in appPoolName.
            // Returns false without changes when a site with that name already exists.
            ServerManager serverManager = new ServerManager();
            if(serverManager.Sites[webSiteName] == null)
            {
                string protocal = https ? "https" : "http"; 
                // The binding has the form "ip:port:host" with all addresses. For example, port
                // 8080 and host "shop.local" give "*:8080:shop.local".
                Site newSite = serverManager.Sites.Add(webSiteName,
                    protocal,
                    "*:" + port + ":" + hostName,
                    physicalPath);
                // Sites.Add creates the root application, which is index 0, and that application
                // is assigned to the given pool.
                newSite.Applications[0].ApplicationPoolName = appPoolName;

                serverManager.CommitChanges();
                return true;
            }

            return false;
        }
        #endregion

        #region per-application updates
        /// <summary>
        /// Installs a package version into "siteRoot\appName", applies config entries, registers
        /// the application and pool, sets SSL and always-running, commits, grants folder
        /// permissions, then calls the package's AddApplication hook.
        /// </summary>
        public WebAppInfo AddApplication(string site, string appPackageName, string appPackageVersion, string appName, List<ConfigSetting> appConfigEntries, bool requireSsl, bool? alwaysRunning)
        {
            if (string.IsNullOrWhiteSpace(appName))
                throw new ArgumentException("Application Name must be specified");

            if (appName.Length > 64)
                throw new ArgumentException("Application Name cannot be more than 64 characters long");

            var packageManager = new PackagesManager();
            var configManager = new ConfigManager();

            // When the caller leaves alwaysRunning null, the package's own default is read from
            // the installed package folder for that name and version.
            if (alwaysRunning == null)
            {
                using (var extensibilityHost = AdminExtensibilityHost.GetHostForApp(Path.Combine(packageManager.GetWebAppsPath(), appPackageName, appPackageVersion)))
                    alwaysRunning = extensibilityHost.PackageDefaultAlwaysRunning;
            }

            // Fails early with NotSupportedException, before any files or IIS changes, when
            // always-running is requested but IIS cannot store it.
            if (alwaysRunning != null && alwaysRunning.Value)
                CheckIfAlwaysRunningIsSupported();
            
            using (var iisMgr = new ServerManager())
            {
                // First throws InvalidOperationException when the site does not exist.
                var objSite = iisMgr.Sites.First(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                var physicalPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables(objSite.Applications.First().VirtualDirectories.First().PhysicalPath), appName);

                if (!System.IO.Directory.Exists(physicalPath))
                {
                    System.IO.Directory.CreateDirectory(physicalPath);
                }

                // The package is installed into the folder first, then the config entries are
                // applied to the web.config it contains.
                packageManager.InstallPackage(appPackageName, appPackageVersion, physicalPath);
                configManager.ApplyConfigTransforms(System.IO.Path.Combine(physicalPath, "web.config"), appConfigEntries);

                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.Equals("/" + appName, StringComparison.OrdinalIgnoreCase));
                if (objApp == null)
                {
                    objApp = objSite.Applications.Add("/" + appName, physicalPath);
                }

                // An existing pool named like the application is reused and also gets the recycle
                // settings. Otherwise a v4.0 integrated pool with ApplicationPoolIdentity is
                // created.
                var appPools = iisMgr.ApplicationPools.Where(p => p.Name.Equals(appName, StringComparison.OrdinalIgnoreCase));
                if (appPools.Count() > 0)
                {
                    objApp.ApplicationPoolName = appPools.First().Name;
                    SetAppPoolRecycleSettings(appPools.First());
                }
                else
                {
                    var appPool = iisMgr.ApplicationPools.Add(appName);

                    appPool.ManagedRuntimeVersion = "v4.0";
                    appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    appPool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
                    SetAppPoolRecycleSettings(appPool);

                    objApp.ApplicationPoolName = appPool.Name;
                }

                SetSsl(iisMgr, site, appName, requireSsl);

                //NOTE: For some reason, if always running is specified the act of setting always running to the application causes there to not be an accurate value of the "sslFlags"
                //Therefore AlwaysRunning must be set after SSL.
                //This may be related to the Iis Rewrite module.

                try
                {
                    SetAlwaysRunning(iisMgr, objApp, alwaysRunning.Value);
                }
                catch (NotSupportedException)
                {
                    // Lack of support is ignored only when always-running was not requested.
                    if (alwaysRunning.Value)
                        throw;

                    // Intentionally ignore exception if alwaysRunning not supported
                    // because this app will not be loaded by the ApplicationInitialization module.
                }

                // Saves the application, pool, SSL and start-mode changes before folder
                // permissions are granted and the extensibility hook runs.
                iisMgr.CommitChanges();

                // Grants the pool identity Modify on app_data and temp, when those folders exist.
                SetFolderPermissionsForTypicalApp(iisMgr, objApp.ApplicationPoolName, physicalPath);

                // Lets the installed package run its own add logic, using the final site, name and
                // folder.
                using(var extensibilityHost = AdminExtensibilityHost.GetHostForApp(physicalPath))
                {
                    extensibilityHost.AddApplication(site, appName, physicalPath);
                }

                return FetchAppInfo(iisMgr, objSite, objApp);
            }
        }

        /// <summary>
        /// Upgrades an existing application to newVersion of the package named in its web.config,
        /// keeping its settings and authentication key. Returns null when the application is not
        /// found; a missing site throws from First.
        /// </summary>
        public WebAppInfo UpgradeApplication(string site, string application, string newVersion)
        {
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.First(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(application, StringComparison.OrdinalIgnoreCase));

                if (objApp == null)
                    return null;

                var packageManager = new PackagesManager();
                var configManager = new ConfigManager();

                //Load exiting app configuration.
                var appConfigPath = GetAppConfigPath(site, application);
                // Only the first virtual directory's folder receives the new package.
                var physicalPath = Environment.ExpandEnvironmentVariables(objApp.VirtualDirectories.First().PhysicalPath);

                List<ConfigSetting> existingAppSettings = new List<ConfigSetting>();
                string packageName = string.Empty;
                string authKey = string.Empty;

                // GetAppConfigPath opens its own ServerManager. A missing web.config leaves
                // packageName empty, which fails the check just below.
                if (System.IO.File.Exists(appConfigPath))
                {
                    var appConfig = XDocument.Load(appConfigPath);
                    existingAppSettings = configManager.GetAppConfigsFromConfigFile(appConfig);
                    packageName = configManager.GetPackageNameFromConfigFile(appConfig);
                    authKey = configManager.GetAuthenticationKeyFromConfigFile(appConfig);
                }

                if (string.IsNullOrWhiteSpace(packageName))
                    throw new ApplicationException(string.Format("Could not update application '{0}'. No PackageName entry could be found in the config.", application));

                //See what version of the package is installed currently
                var oldVersion = string.Empty;

                if (System.IO.Directory.Exists(physicalPath))
                {
                    var binPath = System.IO.Path.Combine(physicalPath, "bin");
                    if (System.IO.Directory.Exists(binPath))
                    {
                        var mainDll = System.IO.Directory.EnumerateFiles(binPath).FirstOrDefault(f => System.IO.Path.GetFileName(f).ToLower().Contains("solrivex") && f.ToLower().EndsWith(".dll"));
                        if (mainDll != null)
                        {
                            var ver = FileVersionInfo.GetVersionInfo(mainDll).FileVersion.Split('.');
                            if (ver.Length >= 3)
                            {
                                oldVersion = string.Format("{0}.{1}.{2}", ver[0], ver[1], ver[2]);    //Just the first 3 numbers.
                            }
                        }
                    }
                }

                ApplicationPool objAppPool;
                try
                {
                    // Unlike UpgradeAdminApplication, the pool is always stopped, even when other
                    // applications share it.
                    objAppPool = FindApplicationPool(iisMgr, objApp);
                    StopAppPool(objAppPool);
                }
                catch (Exception ex)
                {
                    throw new Exception("Upgrade Error - " + ex.Message, ex);
                }

                //Try to delete the whole folder
                try
                {
                    // Every virtual directory folder is deleted recursively. Any failure aborts
                    // the upgrade and leaves the pool stopped.
                    foreach (var folder in objApp.VirtualDirectories.Select(v => Environment.ExpandEnvironmentVariables(v.PhysicalPath)))
                    {
                        Directory.Delete(folder, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(string.Format("Upgrade Error - Failed to delete application directory {0} Error: {1} You may need to manually remove this directory and re-add the application.", physicalPath, ex.Message));
                }

                packageManager.InstallPackage(packageName, newVersion, physicalPath);

                // The saved app settings and authentication key are written back into the
                // web.config of the new package.
                configManager.ApplyConfigTransforms(appConfigPath, existingAppSettings);
                configManager.SetAuthenticationKey(appConfigPath, authKey);

                // If the pool is not running or starting, the method waits up to 5000 ms for it to
                // leave Stopping or Unknown, reapplies the recycle settings, commits, and starts
                // it when it is Stopped.
                if (objAppPool.State != ObjectState.Started && objAppPool.State != ObjectState.Starting)
                {
                    SpinWait.SpinUntil(() => { return objAppPool.State != ObjectState.Stopping && objAppPool.State != ObjectState.Unknown; }, 5000);
                    SetAppPoolRecycleSettings(objAppPool);
                    iisMgr.CommitChanges();

                    if (objAppPool.State == ObjectState.Stopped)
                        objAppPool.Start();
                }

                // Permissions are reapplied because the folders were recreated by the package
                // install.
                SetFolderPermissionsForTypicalApp(iisMgr, objAppPool.Name, physicalPath);

                using(var extensibilityHost = AdminExtensibilityHost.GetHostForApp(physicalPath))
                {
                    // The hook receives both versions, so the package can run migrations between
                    // them, for example from "3.2.1" to newVersion.
                    extensibilityHost.UpgradeApplication(site, application, physicalPath, oldVersion, newVersion);
                }

                return FetchAppInfo(iisMgr, objSite, objApp);
            }
        }

        /// <summary>
        /// Turns off idle shutdown and time-based recycling, since a zero IdleTimeout and a zero
        /// PeriodicRestart.Time disable them. It then replaces any recycle schedule with a single
        /// daily recycle at 00:01.
        /// </summary>
        private void SetAppPoolRecycleSettings(ApplicationPool appPool)
        {
            appPool.ProcessModel.IdleTimeout = TimeSpan.Zero;
            appPool.Recycling.PeriodicRestart.Time = TimeSpan.Zero;
            appPool.Recycling.PeriodicRestart.Schedule.Clear();
            appPool.Recycling.PeriodicRestart.Schedule.Add(new TimeSpan(0, 1, 0));
        }

        /// <summary>
        /// Commits only when the site and application exist and the SSL requirement actually
        /// changed; otherwise it returns quietly.
        /// </summary>
        public void SetSsl(string site, string appName, bool requireSsl)
        {
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                if (objSite == null)
                    return;

                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(appName, StringComparison.OrdinalIgnoreCase));
                if (objApp == null)
                    return;

                if (SetSsl(iisMgr, site, appName, requireSsl))
                    iisMgr.CommitChanges();
            }
        }

        /// <summary>
        /// Stages the Ssl bit of sslFlags for location "site/appName" and returns whether anything
        /// changed; the caller must commit. For example, flags Ssl|Ssl128 with requireSsl false
        /// become Ssl128, and other bits are kept.
        /// </summary>
        private bool SetSsl(ServerManager server, string site, string appName, bool requireSsl)
        {
            var accessSection = server.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", string.Format("{0}/{1}", site, appName));
            var sslFlags = (SslFlags)accessSection["sslFlags"];

            if (sslFlags.HasFlag(SslFlags.Ssl) != requireSsl)
            {
                if (requireSsl)
                {
                    sslFlags |= SslFlags.Ssl;
                }
                else
                {
                    sslFlags &= ~(SslFlags.Ssl);
                }

                accessSection["sslFlags"] = sslFlags;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the site or application is missing; otherwise it stages the setting
        /// and commits.
        /// </summary>
        public void SetAlwaysRunning(string site, string appName, bool alwaysRunning)
        {
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                if (objSite == null)
                    return;

                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(appName, StringComparison.OrdinalIgnoreCase));
                if (objApp == null)
                    return;

                SetAlwaysRunning(iisMgr, objApp, alwaysRunning);
                iisMgr.CommitChanges();
            }
        }

        /// <summary>
        /// Configuration attribute names for pool start mode and application preload. FetchAppInfo
        /// reads them back, and CheckIfAlwaysRunningIsSupported probes them.
        /// </summary>
        private const string ATTRIBUTE_NAME_START_MODE = "startMode";
        private const string ATTRIBUTE_NAME_PRELOAD = "preloadEnabled";

        /// <summary>
        /// Numeric startMode values: 0 starts the pool on demand, 1 keeps it always running.
        /// </summary>
        private const int ATTRIBUTE_VALUE_START_MODE_ON_DEMAND = 0;
        private const int ATTRIBUTE_VALUE_START_MODE_ALWAYS_RUNNING = 1;

        /// <summary>
        /// Always-running needs both the pool's startMode and the application's preloadEnabled.
        /// Disabling clears preloadEnabled but resets startMode only when this application is the
        /// pool's only user, so other applications in a shared pool keep their running pool.
        /// </summary>
        private void SetAlwaysRunning(ServerManager server, Application app, bool alwaysRunning)
        {
            var appPool = server.ApplicationPools.FirstOrDefault(p => p.Name.Equals(app.ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
            if (appPool == null)
                throw new ApplicationException(string.Format("Could not find ApplicationPool for application '{0}'", app));

            // Throws NotSupportedException before any attribute is written when the setting cannot
            // be stored.
            CheckIfAlwaysRunningIsSupported();

            if (alwaysRunning)
            {
                appPool.AutoStart = true;   // Must be set due to startMode="AlwaysRunning" - See http://stackoverflow.com/questions/16895679/setting-startmode-to-alwaysrunning-in-applicationhost-config-causes-errors
                                            // startMode="AlwaysRunning" may be possible now if we write policy directly to the config files. However changing applicaiton
                                            // HostingEnvironment setting won't let us configure that until web.config transformations are possible.
                appPool.SetAttributeValue(ATTRIBUTE_NAME_START_MODE, ATTRIBUTE_VALUE_START_MODE_ALWAYS_RUNNING);
            }
            else
            {
                if (GetAppPoolAppCount(server, app.ApplicationPoolName) == 1)
                    appPool.SetAttributeValue(ATTRIBUTE_NAME_START_MODE, ATTRIBUTE_VALUE_START_MODE_ON_DEMAND);
            }
            app.SetAttributeValue(ATTRIBUTE_NAME_PRELOAD, alwaysRunning);
        }

        /// <summary>
        /// Probes the first site, application and pool for the preloadEnabled and startMode
        /// attributes. If either read throws, support is treated as missing and
        /// NotSupportedException is raised. An empty IIS configuration raises ApplicationException
        /// instead.
        /// </summary>
        public void CheckIfAlwaysRunningIsSupported()
        {
            using (var iisMgr = new ServerManager())
            {
                var site = iisMgr.Sites.FirstOrDefault();
                if (site == null)
                    throw new ApplicationException("Cannot determine if 'Always Running' is supported, IIS is not configured with any sites.");
                
                var appPool = iisMgr.ApplicationPools.FirstOrDefault();
                if (appPool == null)
                    throw new ApplicationException("Cannot determine if 'Always Running' is supported, IIS is not configured with any application pools.");
                
                var app = site.Applications.FirstOrDefault();
                if (app == null)
                    throw new ApplicationException("Cannot determine if 'Always Running' is supported, IIS is not configured with any applications.");

                // Determine if the configuration for always running is supported by testing for existence of the setting
                try
                {
                    app.GetAttribute(ATTRIBUTE_NAME_PRELOAD);
                    appPool.GetAttribute(ATTRIBUTE_NAME_START_MODE);
                }
                catch (Exception)
                {
                    throw new NotSupportedException("IIS 'Always Running' not supported. Verify that 'Application Initialization' is installed and the IIS version is 7.5 or later.");
                }
            }
        }

        /// <summary>
        /// Returns the expanded path of web.config in the application's first virtual directory, or
        /// an empty string when the site, application or virtual directory is not found.
        /// </summary>
        public string GetAppConfigPath(string site, string app)
        {
            var result = string.Empty;
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                if (objSite != null)
                {
                    var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(app, StringComparison.OrdinalIgnoreCase));
                    if (objApp != null)
                    {
                        var objVDir = objApp.VirtualDirectories.FirstOrDefault();
                        if (objVDir != null)
                        {
                            result = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables(objVDir.PhysicalPath), "web.config");
                        }
                    }
                }
            }

            return result;
        }
        #endregion per-application updates

        /// <summary>
        /// Returns all non-admin LM applications in a given website.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public List<WebAppInfo> GetAllApplications(string site)
        {
            // The opposite filter to GetAdminApplications, limited to one site: SolriVex
            // applications not named "LMWebAdmin". An unknown site gives an empty list.
            var result = new List<WebAppInfo>();
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.FirstOrDefault(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                if (objSite != null)
                {
                    foreach(var app in objSite.Applications)
                    {
                        var appInfo = FetchAppInfo(iisMgr, objSite, app);
                        if (appInfo.IsSolriVexApp && !appInfo.Application.Equals("LMWebAdmin", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Add(appInfo);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Site lookup uses First, so an unknown site throws InvalidOperationException.
        /// </summary>
        public WebAppInfo GetApplicationDetails(string site, string appName)
        {
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.First(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(appName, StringComparison.OrdinalIgnoreCase));

                return FetchAppInfo(iisMgr, objSite, objApp);
            }
        }

        /// <summary>
        /// Returns the package versions available to every listed application, that is, the
        /// intersection of the version lists. For example, {1.0, 1.1, 2.0} and {1.1, 2.0} give
        /// {1.1, 2.0}.
        /// </summary>
        public List<string> GetUpgradeVersions(string site, List<string> appNames)
        {
            //Determine the config file for each, get the package name, and check what versions are available.

            //Dedupe appNames...
            var configManager = new ConfigManager();
            var packageManager = new PackagesManager();

            // Names are lowercased before Distinct, so "Shop" and "shop" are processed once; the
            // path match below is case-insensitive anyway.
            List<string> uniqueNames = appNames.Select(a => a.ToLower()).Distinct().ToList();

            List<string> result = null;

            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.First(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                
                foreach (var app in uniqueNames)
                {
                    var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(app, StringComparison.OrdinalIgnoreCase));
                    var appPhysicalPath = Environment.ExpandEnvironmentVariables(objApp.VirtualDirectories.First().PhysicalPath);
                    var appConfigPath = Path.Combine(appPhysicalPath, "web.config");

                    string packageName = configManager.GetPackageNameFromConfigFile(appConfigPath);
                    // If any application has no package name in its config, the whole result
                    // becomes an empty list.
                    if (string.IsNullOrWhiteSpace(packageName))
                    {
                        result = new List<string>();
                        break;
                    }
                        

                    // Get list of package versions for current application
                    var appVersions = packageManager.GetVersionsByPackageName(packageName).Select(v => v.ToString()).ToList();

                    // The first application seeds the result; each later one narrows it.
                    if (result == null)
                        result = appVersions;
                    else
                    {
                        // Get common set of versions among all applications
                        result = result.Intersect(appVersions).ToList();

                        // Once no versions are left in common, the remaining applications cannot
                        // add any, so the loop stops.
                        if (result.Count == 0)
                            break;
                    }
                }
            }

            // An empty appNames list leaves result null and ends as an empty list.
            if (result == null)
                result = new List<string>();

            return result;
        }

        /// <summary>
        /// Counts applications in all sites whose pool name matches case-insensitively. Used to
        /// tell whether a pool is shared or no longer used.
        /// </summary>
        private int GetAppPoolAppCount(ServerManager server, string appPoolName)
        {
            int appPoolAppCount = 0;
            foreach (var site in server.Sites)
            {
                foreach (var app in site.Applications)
                {
                    if (app.ApplicationPoolName.Equals(appPoolName, StringComparison.OrdinalIgnoreCase))
                        appPoolAppCount++;
                }
            }

            return appPoolAppCount;
        }

        /// <summary>
        /// Builds the WebAppInfo for one application: its display name, its URL chosen from the
        /// site bindings, pool state, SSL and always-running flags, and, for SolriVex apps, the
        /// version and config-derived properties.
        /// </summary>
        private WebAppInfo FetchAppInfo(ServerManager server, Site site, Application app)
        {
            //Determine if binding is encrypted or not
            var accessSection = server.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", string.Format("{0}{1}", site.Name, app.Path));
            // The location is the site name followed by the application path, for example "Default
            // Web Site/shop", or "Default Web Site/" for the root application.
            var sslFlags = (SslFlags)accessSection["sslFlags"];

            bool appRequiresSsl = sslFlags.HasFlag(SslFlags.Ssl);

            // https bindings count only when the application requires SSL. Ranking: https on 443
            // is 4, other https is 3, http on 80 is 2, other http is 1. For example, with
            // https:443 and http:8080 and no SSL, only http:8080 remains.
            var defaultBinding = site.Bindings.Where(b => (b.Protocol == "https" && appRequiresSsl) || b.Protocol == "http")
                                    .OrderByDescending(b =>
                                        (b.Protocol == "https" && b.EndPoint.Port == 443 ? 4 :
                                            (b.Protocol == "https" ? 3 :
                                                (b.Protocol == "http" && b.EndPoint.Port == 80 ? 2 :
                                                    (b.Protocol == "http" ? 1 : -1
                                                    )
                                                )
                                            )
                                        )
                                    )
                                    .FirstOrDefault();

            var appUrl = string.Empty;
            if (defaultBinding != null)
            {
                var port = string.Empty;
                if ((defaultBinding.Protocol == "https" && defaultBinding.EndPoint.Port != 443) || (defaultBinding.Protocol == "http" && defaultBinding.EndPoint.Port != 80))
                    port = ":" + defaultBinding.EndPoint.Port;

                appUrl = string.Format("{0}://{1}{2}{3}", defaultBinding.Protocol, Environment.MachineName, port, app.Path);
            }

            // A missing pool, or a State read that throws, leaves the state at Unknown instead of
            // failing the listing.
            var appPool = server.ApplicationPools.FirstOrDefault(p => p.Name.Equals(app.ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
            var appPoolState = ObjectState.Unknown;
            try
            {
                appPoolState = appPool.State;
            }
            catch (Exception)
            {
            }

            // Only the four settled and transitional states are mapped; any other ObjectState is
            // reported as Unknown.
            var appPoolStateNormalized = AppPoolState.Unknown;
            switch (appPoolState)
            {
                case ObjectState.Started:
                    appPoolStateNormalized = AppPoolState.Started;
                    break;
                case ObjectState.Starting:
                    appPoolStateNormalized = AppPoolState.Starting;
                    break;
                case ObjectState.Stopped:
                    appPoolStateNormalized = AppPoolState.Stopped;
                    break;
                case ObjectState.Stopping:
                    appPoolStateNormalized = AppPoolState.Stopping;
                    break;
            }

            // The root application "/" is shown under the site name; other applications are shown
            // by their path without the leading slash.
            var appInfo = new WebAppInfo(
                                    app.Path == "/" ? site.Name : app.Path.TrimStart('/'),
                                    Environment.MachineName,
                                    site.Name,
                                    app.ApplicationPoolName,
                                    appPoolStateNormalized,
                                    appUrl);

            appInfo.RequireSsl = appRequiresSsl;

            try
            {
                // Reported as true only when the pool's startMode is 1 and the application's
                // preloadEnabled is true.
                appInfo.AlwaysRunning =    (int)appPool.GetAttributeValue(ATTRIBUTE_NAME_START_MODE) == ATTRIBUTE_VALUE_START_MODE_ALWAYS_RUNNING
                                        && (bool)app.GetAttributeValue(ATTRIBUTE_NAME_PRELOAD);
            }
            catch (Exception)
            {
                // If the configuration is missing or invalid then AlwaysRunning is disabled
                appInfo.AlwaysRunning = false;
            }

            var vdir = app.VirtualDirectories.FirstOrDefault();
            if (vdir != null)
            {
                var appPhysicalPath = Environment.ExpandEnvironmentVariables(vdir.PhysicalPath);
                if (Directory.Exists(appPhysicalPath))
                {
                    var binPath = Path.Combine(appPhysicalPath, "bin");
                    if (Directory.Exists(binPath))
                    {
                        // An application counts as SolriVex when its bin folder holds a dll whose
                        // file name contains "solrivex" in any case. The first match found
                        // supplies the version.
                        var mainDll = Directory.EnumerateFiles(binPath).FirstOrDefault(f => Path.GetFileName(f).ToLower().Contains("solrivex") && f.ToLower().EndsWith(".dll"));
                        if (mainDll != null)
                        {
                            appInfo.IsSolriVexApp = true;

                            var ver = FileVersionInfo.GetVersionInfo(mainDll).FileVersion.Split('.');
                            if (ver.Length >= 3)
                            {
                                appInfo.SolriVexAppVersion = string.Format("{0}.{1}.{2}", ver[0], ver[1], ver[2]);    //Just the first 3 numbers.
                            }
                            // Remaining properties are filled from the application's web.config.
                            ConfigManager configManager = new ConfigManager();
                            configManager.SetAppInfoPropertiesFromConfigFile(appInfo, Path.Combine(appPhysicalPath, "web.config"));
                        }
                    }
                }
            }

            return appInfo;
        }

        /// <summary>
        /// Returns true if successful, false if site/app not found.
        /// Throws exceptions on failure.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public bool RemoveWebApplication(string site, string appName)
        {
            // The package's RemoveApplication hook runs first, while its files still exist. The
            // application and its location settings are then removed and committed, its folders
            // deleted, and finally its pool removed when no application uses it any more.
            using (var iisMgr = new ServerManager())
            {
                var objSite = iisMgr.Sites.First(s => s.Name.Equals(site, StringComparison.OrdinalIgnoreCase));
                if (objSite == null)
                    return false;

                var objApp = objSite.Applications.FirstOrDefault(a => a.Path.TrimStart('/').Equals(appName, StringComparison.OrdinalIgnoreCase));
                if (objApp == null)
                    return false;

                // Folder paths are captured before the application is removed from the
                // configuration.
                var vDirectories = objApp.VirtualDirectories.Select(v => Environment.ExpandEnvironmentVariables(v.PhysicalPath)).ToList();

                using (var extensibilityHost = AdminExtensibilityHost.GetHostForApp(vDirectories.FirstOrDefault()))
                {
                    extensibilityHost.RemoveApplication(site, appName, vDirectories.FirstOrDefault());
                }

                string appPoolName = objApp.ApplicationPoolName;

                // Removing the application does not remove its location section, such as SSL or
                // authentication settings, so that is removed separately when present.
                objSite.Applications.Remove(objApp);
                var config = iisMgr.GetApplicationHostConfiguration();
                if(config.GetLocationPaths().Any(path => path.Equals(string.Format("{0}{1}", objSite.Name, objApp.Path))))
                {
                    config.RemoveLocationPath(string.Format("{0}{1}", objSite.Name, objApp.Path));
                }
                iisMgr.CommitChanges();

                //Delete physical content directory.
                foreach (var dir in vDirectories)
                {
                    // Folders are deleted only after the IIS change is committed, so IIS no longer
                    // points at them.
                    if (Directory.Exists(dir))
                    {
                        Directory.Delete(dir, true);
                    }
                }

                // Pools named "DefaultAppPool" or starting with ".NET" or "Classic .NET", in any
                // case, are never removed.
                appPoolName = appPoolName.ToUpper();
                if (!appPoolName.StartsWith(".NET") && appPoolName != "DEFAULTAPPPOOL" && !appPoolName.StartsWith("CLASSIC .NET"))
                {
                    var appPool = iisMgr.ApplicationPools.FirstOrDefault(p => p.Name.Equals(appPoolName, StringComparison.OrdinalIgnoreCase));
                    if (appPool != null)
                    {
                        // The count is taken after the application's removal was committed, so 0
                        // means no application in any site still uses the pool.
                        if (GetAppPoolAppCount(iisMgr, appPool.Name) == 0)
                        {
                            iisMgr.ApplicationPools.Remove(appPool);
                            iisMgr.CommitChanges();
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Public entry point that opens its own ServerManager for the pool lookup.
        /// </summary>
        public void SetFolderPermissions(string appPoolName, List<string> directoriesForPermissions)
        {
            using (var iisMgr = new ServerManager())
            {
                SetFolderPermissions(iisMgr, appPoolName, directoriesForPermissions);
            }
        }

        /// <summary>
        /// Only app_data and temp folders that exist are passed on; if neither exists, no rule is
        /// written.
        /// </summary>
        private void SetFolderPermissionsForTypicalApp(ServerManager server, string appPoolName, string appPath)
        {
            var dirsForPermissions = new List<string>();
            var appDataPath = Path.Combine(appPath, "app_data");
            var appTempDataPath = Path.Combine(appPath, "temp");

            if (Directory.Exists(appDataPath))
                dirsForPermissions.Add(appDataPath);
            
            if (Directory.Exists(appTempDataPath))
                dirsForPermissions.Add(appTempDataPath);

            SetFolderPermissions(server, appPoolName, dirsForPermissions);
        }

        /// <summary>
        /// Grants the pool's run-as identity Modify on each existing folder. Pools running as
        /// LocalSystem, or with an unknown pool name, are skipped.
        /// </summary>
        private void SetFolderPermissions(ServerManager server, string appPoolName, List<string> directoriesForPermissions)
        {
            var appPool = server.ApplicationPools.FirstOrDefault(p => p.Name.Equals(appPoolName, StringComparison.OrdinalIgnoreCase));
            if (appPool != null)
            {
                if (appPool.ProcessModel.IdentityType != ProcessModelIdentityType.LocalSystem)
                {
                    var identity = string.Empty;
                    switch (appPool.ProcessModel.IdentityType)
                    {
                        case ProcessModelIdentityType.ApplicationPoolIdentity:
                            // ApplicationPoolIdentity maps to the pool's virtual account. For
                            // example, pool "shop" gives "IIS AppPool\shop".
                            identity = string.Format(@"IIS AppPool\{0}", appPool.Name);
                            break;
                        case ProcessModelIdentityType.LocalService:
                            identity = "LOCAL SERVICE";
                            break;
                        case ProcessModelIdentityType.NetworkService:
                            identity = "NETWORK SERVICE";
                            break;
                        case ProcessModelIdentityType.SpecificUser:
                            identity = appPool.ProcessModel.UserName;
                            break;
                    }

                    if (!string.IsNullOrEmpty(identity))
                    {
                        //translate user name to sid (auto retry as it might fail)
                        int retryTimes = 2;
                        // The account name is resolved to a SID as a check before any folder is
                        // changed. A failure waits 500 ms; a failure on the second attempt is
                        // raised as ApplicationException.
                        for (var i=0; i<retryTimes; i++)
                        {
                            try
                            {
                                new NTAccount(identity).Translate(typeof(SecurityIdentifier));
                            }
                            catch (Exception ex)
                            {
                                if (i == (retryTimes - 1))
                                {
                                    throw new ApplicationException(string.Format("Error translating SID for user {0}. {1}", identity, ex.Message), ex);
                                }
                                Thread.Sleep(500);
                            }
                        }
                        foreach (var dir in directoriesForPermissions)
                        {
                            if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                            {
                                DirectoryInfo folderInfo = new DirectoryInfo(dir);
                                DirectorySecurity folderSecurity = folderInfo.GetAccessControl();
                                // Modify with container and object inheritance and no propagation
                                // flags applies to the folder, its subfolders and its files.
                                FileSystemAccessRule modifyRule = new FileSystemAccessRule(identity, FileSystemRights.Modify, InheritanceFlags.ContainerInherit|InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow);
                                folderSecurity.CanonicalizeDacl();
                                // SetAccessRule replaces any existing Allow rules for this
                                // identity on the folder instead of adding to them.
                                folderSecurity.SetAccessRule(modifyRule);
                                folderInfo.SetAccessControl(folderSecurity);
                            }
                        }
                    }
                }
            }
        }
    }
}
