/*
 * Holds a package's name, version, always-running flag (false unless set) and config settings,
 * which the constructor starts as an empty list.
 */
using System;
using System.Collections.Generic;


namespace SolriVex.Admin.Common
{

  public class ApplicationPackageInfo
  {
    public ApplicationPackageInfo(string name, Version appVersion)
    {
      Name = name;
      AppVersion = appVersion;
      AppConfigEntries = new List<ConfigSetting>();
    }

    public string Id
    {
      get
      {
        // Name "Shop" with version 1.2.3 gives "Shop_1-2-3"; a null AppVersion throws here.
        return String.Format("{0}_{1}",
          Name,
          AppVersion.ToString().Replace('.', '-'));
      }
    }

    public string Name { get; set; }

    public Version AppVersion { get; set; }

    // Default is false
    public bool AlwaysRunning { get; set; }

    public List<ConfigSetting> AppConfigEntries { get; set; }
  }

}
