using Microsoft.Win32;
using System;

namespace SolriVex.Register;

public class OutlookRegistryData
{
  public OutlookRegistryData() { }

  public const string ADD_IN_NAME = "SolriVex_OutlookAddIn";
  public const string REG_INSTALLROOT = "Software\\Microsoft\\Office\\{0}\\Outlook\\InstallRoot";
  public const string REG_USER_SETTINGS = "Software\\Microsoft\\Office\\{0}\\User Settings";
  public const string REG_INSTALLROOT_64 = "Software\\Wow6432Node\\Microsoft\\Office\\{0}\\Outlook\\InstallRoot";
  public const string REG_USER_SETTINGS_64 = "Software\\Wow6432Node\\Microsoft\\Office\\{0}\\User Settings";
  /// <summary>
  /// Order sets the order versions are visited; each entry fills the {0} slot of the path templates
  /// above.
  /// </summary>
  public static string[] OFFICE_VERSIONS = new string[] { "20.0", "19.0", "18.0", "17.0", "16.0", "15.0", "14.0", "12.0" };

  /// <summary>
  /// Registers for every version whose InstallRoot key exists under HKLM, and throws only when none
  /// exists.
  /// </summary>
  public static void RegisterAddInGlobal(string manifestDir)
  {
    var registryData = new OutlookRegistryCollection();

    // Note: there may be more than one configured Office/Outlook version
    // so iterate through the registry data and register for each
    var hasValidOffice = false;
    foreach (var rd in registryData)
    {
      if (rd.InstallRootExists())
      {
        hasValidOffice = true;
        rd.RegisterAddIn(manifestDir);
      }
    }

    // If no Outlook installation has been detected, throw an exception
    if (!hasValidOffice)
      throw new Exception("Internal error: Could not find Outlook registry data. Has Outlook been installed?");
  }

  /// <summary>
  /// Writes delete instructions only for versions that already hold a Create section, and never
  /// throws when none is found.
  /// </summary>
  public static void UnRegisterAddInGlobal()
  {
    var registryData = new OutlookRegistryCollection();
    foreach (var rd in registryData)
    {
      if (rd.AddInIsRegistered())
      {
        rd.UnRegisterAddIn();
      }
    }
  }


  public string InstallRoot { get; set; }
  public string UserSettings { get; set; }

  /// <summary>
  /// Opened read-only, so this probe needs no write access to HKLM.
  /// </summary>
  public bool InstallRootExists()
  {
    using (var installRootKey = Registry.LocalMachine.OpenSubKey(InstallRoot))
    {
      return installRootKey != null;
    }
  }
  
  public bool AddInIsRegistered()
  {
    using (var createKey = Registry.LocalMachine.OpenSubKey($"{UserSettings}\\{ADD_IN_NAME}\\Create"))
    {
      return createKey != null;
    }
  }

  /// <summary>
  /// Requires the UserSettings key to be writable under HKLM; the earlier Ensure call keeps the
  /// OpenSubKey below from returning null.
  /// </summary>
  public void RegisterAddIn(string manifestDir)
  {
    // ensure the root user settings key exists
    EnsureUserSettingsExists();

    // open/create key used for registering Add-In
    RegistryKey userSettingsKey = null;
    RegistryKey instructionKey = null;
    RegistryKey rootKey=null;
    try
    {
      // attempt to open the specified registry key.
      userSettingsKey = Registry.LocalMachine.OpenSubKey(UserSettings, true);
      instructionKey = userSettingsKey.OpenSubKey(ADD_IN_NAME, true);

      // if the key does not exist, create it.  If it exixts,
      // cleanup the registry to prepare for writing new entries
      if (instructionKey == null)
      {
        instructionKey = userSettingsKey.CreateSubKey(ADD_IN_NAME);
      }
      else
      {
        // Clears pending delete instructions so a re-register does not also remove what it is
        // about to create; ArgumentException means there was no Delete section.
        try
        {
          instructionKey.DeleteSubKeyTree("Delete");
        }
        catch (ArgumentException) { }
      }

      // access the instruction section and update counter
      IncrementCounter(instructionKey);

      // write registery entries
      AddCreateKeys(instructionKey,manifestDir);
    }
    finally
    {
      // Close all registry keys
      userSettingsKey?.Dispose();
      instructionKey?.Dispose();
      rootKey?.Dispose();
    }
  }

  /// <summary>
  /// Mirrors RegisterAddIn but clears the Create section and writes Delete entries; when
  /// UserSettings is missing nothing is written.
  /// </summary>
  public void UnRegisterAddIn()
  {
      // open/create key used for registering Add-In

      RegistryKey userSettingsKey = null;
      RegistryKey instructionKey  = null;
      RegistryKey rootKey         = null;

      try {
         // attempt to open the specified registry key.
         userSettingsKey            = Registry.LocalMachine.OpenSubKey (UserSettings, true);
         if (userSettingsKey != null) {
            instructionKey          = userSettingsKey.OpenSubKey (ADD_IN_NAME, true);

            // if the key does not exist, create it.  If it exixts,
            // cleanup the registry to prepare for writing new entries

            if (instructionKey == null) {
               instructionKey       = userSettingsKey.CreateSubKey (ADD_IN_NAME);
            }
            else 
            {
               try {
                  instructionKey.DeleteSubKeyTree ("Create");
               }
               catch (ArgumentException) {}
            }

            // access the instruction section and update counter

            IncrementCounter (instructionKey);

            // write registery entries

            AddDeleteKeys (instructionKey);
         }
      }   
      finally {
         // Close all registry keys
         userSettingsKey?.Close ();
         instructionKey?.Close ();
         rootKey?.Close ();
      }
   }

  private void EnsureUserSettingsExists()
  {
    using (var userSettingsKey = Registry.LocalMachine.OpenSubKey(UserSettings))
    {
      // Ensure root "User Settings" key exists
      if (userSettingsKey == null)
      {
        Registry.LocalMachine.CreateSubKey(UserSettings).Dispose();
      }
    }
  }

  /// <summary>
  /// A missing Count starts at 1; at Int32.MaxValue the value resets to 1 rather than overflowing,
  /// so either way the stored value changes.
  /// </summary>
  private void IncrementCounter(RegistryKey instructionKey)
  {
    // Increment the counter that contains the number of registry actions
    // to be performed by Outlook
    var count = 1;
    var countObj = instructionKey.GetValue("Count");

    if (countObj != null)
    {
      // and lets not overflow the value
      if ((int)countObj != Int32.MaxValue)
        count = ((int)countObj) + 1;
    }

    instructionKey.SetValue("Count", count);
  }
  /// <summary>
  /// Paths under "Create" are the keys Outlook creates in each user's hive.
  /// </summary>
  private void AddCreateKeys(RegistryKey instructionKey, string manifestDir)
  {
      // ensure manifestDir does not contain trailing white spaces
      manifestDir = manifestDir.Trim();

      // ensure manifestDir ends with a '\' so that the canonical path is valid when connecting to it
      if (!manifestDir.EndsWith("\\"))
      {
          manifestDir = manifestDir + "\\";
      }

      // Add paths for registry keys that will be modified/created
      var addInKeyPath = "Create\\Software\\Microsoft\\Office\\Outlook\\Addins\\SolriVex.OutlookAddIn";
      var securityKeyPath = "Create\\Software\\Microsoft\\VSTO\\Security\\Inclusion\\0ae3630b-bce6-446d-ba7a-a11bfb23765d";
      var formRegionKeyPath = "Create\\Software\\Microsoft\\Office\\Outlook\\FormRegions\\IPM.Task";

      // Create registry keys
      var addInKey = instructionKey.CreateSubKey(addInKeyPath);
      addInKey.SetValue("CommandLineSafe", 0x1, RegistryValueKind.DWord);
      addInKey.SetValue("Description", "SolriVex.OutlookAddIn", RegistryValueKind.String);
      addInKey.SetValue("FriendlyName", "SolriVex.OutlookAddIn", RegistryValueKind.String);
	  // 3 makes Outlook load the add-in at startup.
	  addInKey.SetValue("LoadBehavior", 0x3, RegistryValueKind.DWord);
	  addInKey.SetValue("Manifest", manifestDir + "SolriVex.OutlookAddIn.vsto|vstolocal", RegistryValueKind.String);

      var securityKey = instructionKey.CreateSubKey(securityKeyPath);
	  securityKey.SetValue(
        "PublicKey",
		@"<RSAKeyValue><Modulus>tr39leUPej0zGhwYffSQBHzw/eijM2PW+gerlhzQzIg6dhys0tB2U3k4peaYxm8eRaSF5BMKmoenm6k1HAnYUezYwjtUN1mp8M+7NtwObd6Ih8T3AyVpf6wen0nakR5pW+LMVriSI86pOcFgx2+x6fJNCq6f5A19IpGXCdk848k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", //certificate key
        RegistryValueKind.String);
	  // The URL must point at the same .vsto file as the Manifest value above.
	  securityKey.SetValue("URL", "file:" + manifestDir + "SolriVex.OutlookAddIn.vsto", RegistryValueKind.String);

      var formRegionKey = instructionKey.CreateSubKey(formRegionKeyPath);
      formRegionKey.SetValue("OutlookAddIn.AddIn.SeparateRegionTaskItem", "=SolriVex.OutlookAddIn", RegistryValueKind.String);
  }

  /// <summary>
  /// The Delete paths must match the Create paths in AddCreateKeys, except the form region one ends
  /// at the value name, so only that entry is removed from IPM.Task.
  /// </summary>
  private void AddDeleteKeys(RegistryKey instructionKey)
  {
      // Add paths for registry keys that will be deleted
      var addInKeyPath = "Delete\\Software\\Microsoft\\Office\\Outlook\\Addins\\SolriVex.OutlookAddIn";
      var securityKeyPath = "Delete\\Software\\Microsoft\\VSTO\\Security\\Inclusion\\0ae3630b-bce6-446d-ba7a-a11bfb23765d";
      var formRegionKeyPath = "Delete\\Software\\Microsoft\\Office\\Outlook\\FormRegions\\IPM.Task\\OutlookAddIn.AddIn.SeparateRegionTaskItem";

      // Give Outlook instructions to delete keys so they are removed from the registry when
      // the instructions are cleared out of the registry
      instructionKey.CreateSubKey(addInKeyPath);
      instructionKey.CreateSubKey(securityKeyPath);
      instructionKey.CreateSubKey(formRegionKeyPath);
  }
}
