using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace SolriVex.Admin.Core.Extensibility
{
    /// <summary>
    /// This class is going to be in charge of running all of our related calls for the extensbility stuff.
    /// We need extra care taken when defending against missing dlls, behaviors that are unsupported and other 
    /// potential choke cases.  In addition, we need to allow for consumers to add in new features without
    /// the need for upgrading the admin site.
    /// </summary>
    [Export]
    class AdminExtensibilityHost : MarshalByRefObject, Common.IAdminExtensibilityV1, IDisposable
    {
        private const string EXTENSIBILITY_DLL_NAME = "SolriVex.Admin.Extensibility.dll";
        private AppDomain _privateAppDomain;

        /// <summary>
        /// Gets an extensibility host that is of the appropriate type for the currently usable version
        /// for this version of admin that is running.  If the extensibility implementation has issues
        /// the system should exception.  If there is no implementation, it returns a host
        /// without an implementation.
        /// </summary>
        /// <param name="appPath">Path of the app.</param>
        /// <returns>
        /// The extensibility host as appropriate by the user.
        /// </returns>
        public static AdminExtensibilityHost GetHostForApp(string appPath)
        {
            // The bin folder copy takes precedence over one in the application root.
            string appBinPath = Path.Combine(appPath, "bin", EXTENSIBILITY_DLL_NAME);

            // We can also look in the root of the application for this extensibility dll.
            string appRootPath = Path.Combine(appPath, EXTENSIBILITY_DLL_NAME);

            string dllPath = null;
            if (File.Exists(appBinPath))
            {
                dllPath = appBinPath;
            }
            else if (File.Exists(appRootPath))
            {
                dllPath = appRootPath;
            }
            else
            {
                // Just return a non-implemented host
                return new AdminExtensibilityHost();
            }

            AppDomain temporaryAppDomain = null;
            try
            {
                var setup = new AppDomainSetup();
                // The new domain probes the admin's own bin path so it can load this assembly to
                // create the composer.
                setup.ApplicationBase = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;

                // Create a new temporary app domain every time to load/verify required version, and then be unloaded.
                temporaryAppDomain = AppDomain.CreateDomain("Extensibility - " + Guid.NewGuid().ToString(), AppDomain.CurrentDomain.Evidence, setup);
                var newHost = new AdminExtensibilityHost();
                newHost._privateAppDomain = temporaryAppDomain;

                // The composer runs inside the temporary domain, so the plug-in assembly is loaded
                // there and not in the admin's domain, letting it be unloaded later.
                var composer = (AdminExtensibilityHostComposer)temporaryAppDomain.CreateInstanceAndUnwrap(
                    typeof(AdminExtensibilityHostComposer).Assembly.FullName,
                    typeof(AdminExtensibilityHostComposer).FullName);

                // Now to execute that object
                composer.Compose(newHost, dllPath);

                // The caller owns the returned host and must dispose it to unload the domain.
                return newHost;
            }
            catch (Exception)
            {
                // On any failure, including the version check in Compose, the domain is unloaded
                // before rethrowing so it does not leak.
                if (temporaryAppDomain != null)
                {
                    AppDomain.Unload(temporaryAppDomain);
                    temporaryAppDomain = null;
                }

                throw;
            }
        }

        /// <summary>
        /// AllowDefault lets composition succeed with Endpoint left null when the plug-in exports
        /// no implementation.
        /// </summary>
        [Import(AllowDefault = true)]
        public Common.IAdminExtensibilityV1 Endpoint { get; set; }

        public Version MinimumAdminVersion 
        {  
            get
            {
                // Without a plug-in, the admin's own version is returned, so the version check in
                // Compose always passes.
                if (this.Endpoint == null)
                {
                    // This should be the same as the current version.
                    return Assembly.GetExecutingAssembly().GetName().Version;
                }

                return Endpoint.MinimumAdminVersion;
            }
        }

        public void AddApplication(string site, string application, string localPath)
        {
            if (this.Endpoint == null) { return; }

            this.Endpoint.AddApplication(site, application, localPath);            
        }

        public void UpgradeApplication(string site, string application, string localPath, string oldVersion, string newVersion)
        {
            if (this.Endpoint == null) { return; }

            this.Endpoint.UpgradeApplication(site, application, localPath, oldVersion, newVersion);
        }

        public void RemoveApplication(string site, string application, string localPath)
        {
            if (this.Endpoint == null) { return; }

            this.Endpoint.RemoveApplication(site, application, localPath);
        }

        public bool? PackageDefaultAlwaysRunning
        {
            get
            {
                // A plug-in that exposes no value is treated as false, so this never returns null
                // despite the nullable type.
                if (this.Endpoint == null || !this.Endpoint.PackageDefaultAlwaysRunning.HasValue)
                {
                    return false;
                }

                return this.Endpoint.PackageDefaultAlwaysRunning.Value;
            }
        }

        /// <summary>
        /// If 'disposing' is true, unloads the app domain the extensibility parts run in,
        /// unless it has already been unloaded.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Clearing the field makes repeated Dispose calls do nothing.
            if (disposing && _privateAppDomain != null)
            {
                AppDomain.Unload(_privateAppDomain);
                _privateAppDomain = null;
            }
        }

        /// <summary>
        /// Cleans up the items attached to the AdminExtensibilityHost instance (unloading the app domain if one exists).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// This needs to be marshall by reference, because our implementation is by reference too.
    /// </summary>
    public class AdminExtensibilityHostComposer : MarshalByRefObject
    {
        /// <summary>
        /// Kept equal to the host's constant of the same name.
        /// </summary>
        private const string EXTENSIBILITY_DLL_NAME = "SolriVex.Admin.Extensibility.dll";

        public string GetIdentity()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Passes the AdminExtensibilityHost object and knowledge about the Extensibility DLL to Composer
        /// so that it can compose the AdminExtensibilityHost object so it can use the Extensiblity PlugIns.
        /// </summary>
        internal void Compose(AdminExtensibilityHost host, string dllPath)
        {
            // Both catalogs are needed: the plug-in supplies the Endpoint export and this assembly
            // supplies the exported host type.
            var catalog = new AggregateCatalog()
            {
                Catalogs =
                {
                    // AssemblyCatalogs are what bring in the PlugIns from the assembly.
                    new AssemblyCatalog(dllPath),
                    new AssemblyCatalog(typeof(AdminExtensibilityHost).Assembly)
                }
            };

            CompositionContainer _container = new CompositionContainer(catalog);

            // Fills Endpoint on the host passed in from the calling domain, since the host is
            // marshalled by reference.
            _container.ComposeParts(host);

            // Now we should probably verify that we should be running this!
            var adminVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Runs after composition so a plug-in demanding a newer admin makes GetHostForApp
            // throw and unload the domain.
            if (host.MinimumAdminVersion > adminVersion)
            {
                throw new ApplicationException(string.Format("Application requires minimum admin version of {0}. Detected admin version: {1}.",
                    host.MinimumAdminVersion,
                    adminVersion));
            }
        }
    }
}
