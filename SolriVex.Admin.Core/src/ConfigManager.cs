/*
 * Reads and edits an XML configuration file: the package name, the key/value settings under
 * solriVex/settings, and the system.web machineKey element. Most readers come in pairs: a path
 * overload loads the file or returns an empty result when it is absent, and an XDocument overload
 * runs the XPath query. Having both lets SetAppInfoPropertiesFromConfigFile load one document and
 * share it across several queries. SetAuthenticationKey and ApplyConfigTransforms each load the
 * file, change the tree in memory and save it back to the same path. GenerateMachineKeyXml builds
 * a machineKey element whose XML text can be passed to SetAuthenticationKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.XPath;
using SolriVex.Admin.Common;

namespace SolriVex.Admin.Core
{
    public class ConfigManager
    {
        public String GetPackageNameFromConfigFile(string configFile)
        {
            if (File.Exists(configFile))
            {
                return GetPackageNameFromConfigFile(XDocument.Load(configFile));
            }

            return String.Empty;
        }

        public String GetPackageNameFromConfigFile(XDocument configDoc)
        {
            var packageName = "";
            // The [@name] predicate matches only an applicationPackage that carries a name
            // attribute, so the Attribute call below cannot return null; when several match, the
            // first is used.
            var element = configDoc.XPathSelectElement("/configuration/solriVex/applicationPackage[@name]");
            if (element != null)
            {
                packageName = element.Attribute("name").Value;
            }
            return packageName;
        }

        public List<ConfigSetting> GetAppConfigsFromConfigFile(string configFile)
        {
            if (!File.Exists(configFile))
            {
                return new List<ConfigSetting>();
            }

            return GetAppConfigsFromConfigFile(XDocument.Load(configFile));
        }

        public List<ConfigSetting> GetAppConfigsFromConfigFile(XDocument configDoc)
        {
            // Only add elements having both key and value are read; AppConfigKeyComparer makes
            // Distinct keep the first element for each exact key, so a later duplicate is dropped.
            // Convert.ToBoolean throws FormatException on a showInAdmin other than true or false
            // in any case, while a missing showInAdmin or dataType becomes null.
            return (from setting in
                        configDoc.XPathSelectElements("/configuration/solriVex/settings/add[@key][@value]").Distinct(new AppConfigKeyComparer())
                    select new ConfigSetting(setting.Attribute("key").Value, setting.Attribute("value").Value, setting.Attribute("showInAdmin") == null ? null : (Boolean?)Convert.ToBoolean(setting.Attribute("showInAdmin").Value), setting.Attribute("dataType") != null ? setting.Attribute("dataType").Value : null)).ToList();
        }

        /// <summary>
        /// Builds a masked label instead of the key itself: "None" without a machineKey
        /// validationKey, otherwise "..." plus the last four characters, so a key ending in A1B2
        /// shows as "...A1B2".
        /// </summary>
        private string GetAuthenticationKeyDescriptionFromConfigFile(XDocument configDoc)
        {
            var key = "None";

            var element = configDoc.XPathSelectElement("/configuration/system.web/machineKey[@validationKey]");
            if (element != null)
            {
                var validationKey = element.Attribute("validationKey").Value;
                var validationKeyReverse = validationKey.Substring(validationKey.Length - 4, 4);
                key = "..." + validationKeyReverse.Substring(validationKeyReverse.Length - 4, 4);
            }
            return key;
        }

        public String GetAuthenticationKeyFromConfigFile(string configPath)
        {
            if (!File.Exists(configPath))
            {
                return String.Empty;
            }

            return GetAuthenticationKeyFromConfigFile(XDocument.Load(configPath));
        }

        /// <summary>
        /// Returns the whole machineKey element serialised as XML, all attributes included, which
        /// is the form SetAuthenticationKey takes.
        /// </summary>
        public String GetAuthenticationKeyFromConfigFile(XDocument configDoc)
        {
            XElement element = null;
            element = configDoc.XPathSelectElement("/configuration/system.web/machineKey[@validationKey]");
            if (element != null)
            {
                return element.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns false without writing when the file is missing or has no configuration root;
        /// otherwise it creates system.web and machineKey as needed, saves, and returns true.
        /// </summary>
        public bool SetAuthenticationKey(string configPath, string authKeyElementXml)
        {
            var success = false;

            if (File.Exists(configPath))
            {
                var doc = XDocument.Load(configPath);
                var configEl = doc.XPathSelectElement("/configuration");
                if (configEl != null)
                {
                    var systemWebElement = configEl.XPathSelectElement("system.web");
                    if (systemWebElement == null)
                    {
                        systemWebElement = new XElement("system.web");
                        configEl.Add(systemWebElement);
                    }

                    var machineKeyElement = systemWebElement.XPathSelectElement("machineKey");
                    if (machineKeyElement == null)
                    {
                        machineKeyElement = new XElement("machineKey");
                        systemWebElement.Add(machineKeyElement);
                    }

                    //Swap in new Element
                    if (!String.IsNullOrEmpty(authKeyElementXml))
                    {
                        // ReplaceAll drops the existing attributes and children of machineKey and
                        // copies in only the attributes of the parsed element, ignoring its name
                        // and children; malformed XML throws here before Save, leaving the file
                        // untouched.
                        machineKeyElement.ReplaceAll(XElement.Load(new StringReader(authKeyElementXml)).Attributes());
                    }
                    else
                    {
                        // Removing machineKey, even one just created above, still leaves
                        // system.web in place, including one added a few lines earlier.
                        machineKeyElement.Remove(); //remove element to use default key
                    }

                    doc.Save(configPath);

                    success = true;
                }
            }

            return success;
        }

        public string GenerateMachineKeyXml()
        {
            var settingDoc = new XDocument();
            settingDoc.Add(new XElement("machineKey"));
            // 512 bits become 64 random bytes written as 128 hex characters; the 256-bit
            // decryption key becomes 64 characters.
            settingDoc.Root.Add(new XAttribute("validationKey", this.GetRandomKey(512)));
            settingDoc.Root.Add(new XAttribute("decryptionKey", this.GetRandomKey(256)));
            settingDoc.Root.Add(new XAttribute("validation", "SHA1"));
            return settingDoc.ToString();
        }

        private string GetRandomKey(int bitLength)
        {
            var rng = RandomNumberGenerator.Create();
            // Integer division truncates a length that is not a multiple of eight, so 12 bits
            // yield one byte.
            var keyBytes = new byte[bitLength / 8];
            rng.GetBytes(keyBytes);
            // BitConverter gives upper-case hex pairs separated by hyphens, such as 0A-FF, which
            // the Replace turns into 0AFF.
            return BitConverter.ToString(keyBytes).Replace("-", "");
        }

        /// <summary>
        /// All three properties are filled from one loaded document; without the file they get the
        /// same defaults the readers use, an empty list, an empty name and "None".
        /// </summary>
        public void SetAppInfoPropertiesFromConfigFile(WebAppInfo app, string configPath)
        {
            if (File.Exists(configPath))
            {
                var doc = XDocument.Load(configPath);
                app.AppConfigEntries = GetAppConfigsFromConfigFile(doc);
                app.Application = GetPackageNameFromConfigFile(doc);
                app.AuthenticationKeyDescription = GetAuthenticationKeyDescriptionFromConfigFile(doc);
            }
            else
            {
                app.AppConfigEntries = new List<ConfigSetting>();
                app.Application = String.Empty;
                app.AuthenticationKeyDescription = "None";
            }
        }

        public void ApplyConfigTransforms(string configPath, List<ConfigSetting> appConfigEntries)
        {
            // Nothing is loaded or saved when the file is missing or the list is empty; a null
            // list throws.
            if (File.Exists(configPath) && appConfigEntries.Count > 0)
            {
                var doc = XDocument.Load(configPath);
                var appConfigElements = doc.XPathSelectElements("/configuration/solriVex/settings/add[@key][@value]");

                foreach (var configEntry in appConfigEntries)
                {
                    // Keys match ignoring case here, unlike the exact match used by Distinct when
                    // reading, so every element whose key matches, duplicates included, gets the
                    // new value; an entry with no matching element is skipped and no element is
                    // added.
                    foreach (var element in appConfigElements.Where(e => e.Attribute("key").Value.Equals(configEntry.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        element.Attribute("value").Value = configEntry.Value;
                    }
                }

                doc.Save(configPath);
            }
        }

        /// <summary>
        /// Two elements are equal only when both have a key attribute with the same exact value; an
        /// element without a key hashes to -1 and equals nothing, not even itself.
        /// </summary>
        private class AppConfigKeyComparer : IEqualityComparer<XElement>
        {
            public bool Equals(XElement x, XElement y)
            {
                var keyX = x.Attribute("key");
                var keyY = y.Attribute("key");
                return (keyX != null && keyY != null && keyX.Value == keyY.Value);
            }

            public int GetHashCode(XElement obj)
            {
                var key = obj.Attribute("key");
                return key != null ? key.Value.GetHashCode() : -1;
            }
        }
    }
}
