/*
 * Contract for hooks run when an application at a site path is added, upgraded or removed, plus a
 * minimum admin version and an optional always-running default.
 */
using System;


namespace SolriVex.Admin.Common
{
  public interface IAdminExtensibilityV1
  {
    void AddApplication(string site, string application, string localPath);

    void UpgradeApplication(string site, string application, string localPath,
      string oldVersion, string newVersion);

    void RemoveApplication(string site, string application, string localPath);

    Version MinimumAdminVersion { get; }

    bool? PackageDefaultAlwaysRunning { get; }

  }
}
