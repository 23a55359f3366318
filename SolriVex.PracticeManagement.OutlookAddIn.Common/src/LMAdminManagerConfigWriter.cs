/*
 * Saves an app service's common name, group or client directory, URL and an admin flag to an XML
 * location file under the roaming application data folder. It can also copy the same record into a
 * per-email file under ProgramData. Both public setters call one private routine and differ only
 * in the flag they pass: true for the admin variant, false for the local one. Setting the
 * auto-login address beforehand turns on the second write, and it stays set for every later call
 * on the same instance.
 */
using System;
using System.IO;
using System.Linq;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    public class LMAdminManagerConfigWriter
    {
        /// <summary>
        /// The file name is appended without a separator, so a replacement directory must end in a
        /// backslash. If APPDATA is unset, the path starts with the backslash.
        /// </summary>
        private string _configDirectory = Environment.GetEnvironmentVariable("APPDATA") + "\\SolriVex\\PracticeManagement\\";
        private string _configFile = "OutlookAddInLocations.xml";

        private string _configDirectoryProgramData = Environment.GetEnvironmentVariable("ProgramData") + "\\SolriVex\\PracticeManagement\\";


        private string _autoLoginEmailAddress;

        public string ConfigDirectory
        {
            get { return _configDirectory; }
            set { _configDirectory = value; }
        }
        public string ConfigFile
        {
            get { return _configFile; }
            set { _configFile = value; }
        }

        public string AutoLoginEmailAddress
        {
            // The property is write-only. Null or the literal "undefined" leaves any earlier
            // address in place, so once set it cannot be cleared.
            set { if (value != null && value != "undefined") _autoLoginEmailAddress = value; }
        }
        public void SetConfigRecordAdmin(string appServiceCommonName, string lmAdminGroup, string lmAdminURL)
        {
            SetConfigRecord(appServiceCommonName, lmAdminGroup, lmAdminURL, true);
        }

        public void SetConfigRecordLocal(string appServiceCommonName, string clientDir, string appServiceURL)
        {
            SetConfigRecord(appServiceCommonName, clientDir, appServiceURL, false);
        }

        private void SetConfigRecord(string appServiceCommonName, string groupOrClientDir, string url, bool lmAdmin)
        {
            if(!Directory.Exists(_configDirectory))
            {
                Directory.CreateDirectory(_configDirectory);
            }

            OutlookAddinLocationDataSet locationData = new OutlookAddinLocationDataSet();
            // Existing rows are loaded first so that other services' records survive the rewrite.
            // With no file present, the data set starts empty.
            if (File.Exists(_configDirectory + _configFile))
            {
                locationData.ReadXml(_configDirectory + _configFile);
            }

            // The lookup ignores case, so "Alpha" and "ALPHA" update the same row. A match has
            // every field overwritten, including the stored casing of the name.
            OutlookAddinLocationDataSet.AppServiceRow appService = locationData.AppService.FirstOrDefault(r => r.CommonName.Equals(appServiceCommonName, StringComparison.OrdinalIgnoreCase));
            if (appService == null)
            {
                appService = locationData.AppService.AddAppServiceRow(appServiceCommonName, groupOrClientDir, url, lmAdmin);
            }
            else
            {
                appService.CommonName = appServiceCommonName;
                appService.GroupOrClientDir = groupOrClientDir;
                appService.URL = url;
                appService.LMAdmin = lmAdmin;
            }

            // Pending edits are committed in memory, then the whole data set is written back over
            // the file.
            locationData.AcceptChanges();
            locationData.WriteXml(_configDirectory + _configFile);

            if (_autoLoginEmailAddress != null)
            {
                string AutoconfigFile = $"OutlookAddInLocations-{_autoLoginEmailAddress}.xml";
                if (!Directory.Exists(_configDirectoryProgramData))
                {
                    Directory.CreateDirectory(_configDirectoryProgramData);
                }

                OutlookAddinLocationDataSet autoLocationData = new OutlookAddinLocationDataSet();
                if (File.Exists($"{_configDirectoryProgramData}{AutoconfigFile}"))
                {
                    autoLocationData.ReadXml($"{_configDirectoryProgramData}{AutoconfigFile}");
                }

                // This is the same case-insensitive insert-or-update, applied to the per-address
                // file separately from the main one.
                appService = autoLocationData.AppService.FirstOrDefault(r => r.CommonName.Equals(appServiceCommonName, StringComparison.OrdinalIgnoreCase));
                if (appService == null)
                {
                    appService = autoLocationData.AppService.AddAppServiceRow(appServiceCommonName, groupOrClientDir, url, lmAdmin);
                }
                else
                {
                    appService.CommonName = appServiceCommonName;
                    appService.GroupOrClientDir = groupOrClientDir;
                    appService.URL = url;
                    appService.LMAdmin = lmAdmin;
                }

                autoLocationData.AcceptChanges();
                autoLocationData.WriteXml($"{_configDirectoryProgramData}{AutoconfigFile}");
            }
        }
    }
}
