using System;
using System.ComponentModel.Composition;
using SolriVex.Admin.Common;

namespace SolriVex.Admin.Extensibility
{
    /// <summary>
    /// Exported through MEF so the admin host can discover this provider; IisMgr is filled in by
    /// composition before any member is called.
    /// </summary>
    [Export(typeof(IAdminExtensibilityV1))]
    public class AdminExtensiblityProvider : MarshalByRefObject, IAdminExtensibilityV1
    {
        [Import]
        public IAdminIisMgrV1 IisMgr
        {
            get;
            set;
        }

        public System.Version MinimumAdminVersion
        {
            get
            { 
                // Must match the cutoff used in UpgradeApplication so both agree on which release
                // changed the defaults.
                return new System.Version("10.7.5263");
            }
        }
        /// <summary>
        /// Nothing to do for new applications; they take the newer defaults as they are.
        /// </summary>
        public void AddApplication(string site, string application, string localPath)
        {
        }

        public void UpgradeApplication(string site, string application, string localPath, String oldVersion, string newVersion)
        {
            // If upgrading from a version before 10.7, then explicitly enable "Always Running".  This
            // is done because when the defaults changed in 10.7, the changed value only applies to new
            // apps, not an upgrade to existing apps. We don't want this behavior as it is a semantic
            // change to the app and therefore could introduce risk when it has already been validated.
            //
            if (new System.Version(oldVersion) < new System.Version("10.7.5263"))
            {
                // NotSupportedException means the server lacks the setting; the upgrade then
                // proceeds without it.
                try
                {
                    IisMgr.SetAlwaysRunning(site, application, true);
                }
                catch (NotSupportedException)
                {
                }
            }                
        }

        public void RemoveApplication(string site, string application, string localPath)
        {
        }

        /// <summary>
        /// External component can flag that their package should or should not change the default AlwaysRunning setting.
        /// Dynamic based on framework installation default
        /// </summary>
        public Nullable<Boolean> PackageDefaultAlwaysRunning
        {
            get
            {
                try
                {
                    // Used only as a probe: any NotSupportedException reports false, otherwise
                    // true, so this never yields null.
                    IisMgr.CheckIfAlwaysRunningIsSupported();
                }
                catch (NotSupportedException)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
