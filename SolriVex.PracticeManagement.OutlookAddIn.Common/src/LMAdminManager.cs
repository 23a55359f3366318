using System;
using System.IO;
using System.Linq;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// Where a SolriVex server's client is: its record in the add-in locations file that
    /// LMAdminManagerConfigWriter keeps (same folder and file).
    /// </summary>
    public class LMAdminManager
    {
        private string _configDirectory = Environment.GetEnvironmentVariable("APPDATA") + "\\SolriVex\\PracticeManagement\\";
        private string _configFile = "OutlookAddInLocations.xml";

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

        /// <summary>
        /// The client folder and server address recorded for the server (names compare without case). A record
        /// written for a SolriVex Admin group holds the group where a client folder would be.
        /// </summary>
        public LMDatabaseDetails GetDBDetails(string appServiceCommonName)
        {
            var appService = ReadLocations().AppService.FirstOrDefault(r => r.CommonName.Equals(appServiceCommonName, StringComparison.OrdinalIgnoreCase));
            if (appService == null)
            {
                throw new ApplicationException("No location is recorded for the SolriVex server '" + appServiceCommonName + "'.");
            }

            return new LMDatabaseDetails { ClientDir = appService.GroupOrClientDir, ServerURL = appService.URL };
        }

        /// <summary>The records of the locations file; none while the file does not exist.</summary>
        public OutlookAddinLocationDataSet ReadLocations()
        {
            var locationData = new OutlookAddinLocationDataSet();
            if (File.Exists(_configDirectory + _configFile))
            {
                locationData.ReadXml(_configDirectory + _configFile);
            }
            return locationData;
        }
    }

    public class LMDatabaseDetails
    {
        public string ClientDir { get; set; }

        /// <summary>The version of the client the server needs, where known.</summary>
        public string ClientVersion { get; set; }

        public string ServerURL { get; set; }
    }
}
