using System.Collections.Generic;


namespace SolriVex.Admin.Common
{
  public class ConfigSetting
  {
    public ConfigSetting(string key, string value, bool? showInAdmin = false, string dataType = "string")
    {
      Key = key;
      Value = value;
      // A null showInAdmin is treated as false, so ShowInAdmin is never left unset.
      ShowInAdmin = showInAdmin.HasValue ? showInAdmin.Value : false;
      // An explicit null data type falls back to "string", the same as leaving it out.
      DataType = dataType ?? "string";
    }

    public string Key { get; set; }

    public string Value { get; set; }

    public bool ShowInAdmin { get; set; }

    public string DataType { get; set; }
  }

  public class WebAppInfo
  {
    public WebAppInfo(string name, string server, string serverSite, string appPoolName,
      AppPoolState state, string accessUrl)
    {
      Name = name;
      Server = server;
      ServerSite = serverSite;
      AppPoolName = appPoolName;
      State = state;
      AccessUrl = accessUrl;

      // Defaults describe a plain web app until SolriVex details are filled in, so no string or
      // list starts null.
      IsSolriVexApp = false;
      SolriVexAppVersion = string.Empty;
      AppConfigEntries = new List<ConfigSetting>();
      Application = string.Empty;
      // "Auto" is the description shown when no key has been set.
      AuthenticationKeyDescription = "Auto";
      RequireSsl = false;
      AlwaysRunning = false;
    }

    // ===================================
    // SolriVex Related info
    // ===================================
    public bool IsSolriVexApp { get; set; }

    public string SolriVexAppVersion { get; set; }

    // ===================================
    // IIS Related info
    // ===================================
    public string AppPoolName { get; set; }

    public AppPoolState State { get; set; }

    /// <summary>
    /// Text form of State, e.g. AppPoolState.Stopping gives "Stopping".
    /// </summary>
    public string StateDescription
    {
      get { return State.ToString(); }
    }

    /// <summary>
    /// Display URL for ease of access from UI
    /// </summary>
    public string AccessUrl { get; set; }

    // ===================================
    // Server Related info
    // ===================================
    // The server name is mostly to tell the user which webserver we are actually talking about
    public string Server { get; set; }

    public string ServerSite { get; set; }

    // ===================================
    // Application Info related
    // ===================================
    public string Name { get; set; }

    public string Application { get; set; }

    public List<ConfigSetting> AppConfigEntries { get; set; }

    public string AuthenticationKeyDescription { get; set; }

    public bool RequireSsl { get; set; }

    public bool AlwaysRunning { get; set; }
  }

  public enum AppPoolState
  {
    Started,
    Starting,
    Stopped,
    Stopping,
    /// <summary>
    /// Used when the pool state cannot be mapped to the other values.
    /// </summary>
    Unknown
  }
}
