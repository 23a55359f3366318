/*
 * Request bodies for the admin web API: creating an application from a package name and version,
 * updating its settings, posting authentication keys for listed ids, and upgrading listed
 * applications to one version.
 */
using System.Collections.Generic;

using SolriVex.Admin.Common;


namespace SolriVex.Admin.Web.Models
{
  public class ApplicationsPostRequest
  {
    public string AppPackageName { get; set; }

    public string AppPackageVersion { get; set; }

    public string AppName { get; set; }

    public bool RequireSsl { get; set; }

    public bool? AlwaysRunning { get; set; }

    public List<ConfigSetting> AppConfigEntries { get; set; }
  }

  public class ApplicationsUpdateRequest
  {
    /// <summary>
    /// Nullable, so an omitted field can be told apart from an explicit false.
    /// </summary>
    public bool? RequireSsl { get; set; }

    public bool? AlwaysRunning { get; set; }

    public List<ConfigSetting> AppConfigEntries { get; set; }
  }

  public class AuthenticationKeyPostRequest
  {
    public string Mode { get; set; }

    public List<string> Ids { get; set; }

    public string KeyXml { get; set; }
  }

  public class UpgradeApplicationRequest
  {
    public List<string> ApplicationsToUpgrade { get; set; }

    public string NewVersion { get; set; }
  }
}
