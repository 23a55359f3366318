using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties
{
    /// <summary>
    /// The user's add-in settings, kept in the user's configuration file by Save.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The server the add-in uses when an item names none.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultServer
        {
            get { return (string)this["DefaultServer"]; }
            set { this["DefaultServer"] = value; }
        }

        /// <summary>Whether sending a mail not filed by SolriVex offers to save it to a folio.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OutboundMailSaveShowDialog
        {
            get { return (bool)this["OutboundMailSaveShowDialog"]; }
            set { this["OutboundMailSaveShowDialog"] = value; }
        }

        /// <summary>Whether that offer is made only when the subject names a file.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool OutboundMailSaveCheckSubject
        {
            get { return (bool)this["OutboundMailSaveCheckSubject"]; }
            set { this["OutboundMailSaveCheckSubject"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowRequestSystemOptions
        {
            get { return (bool)this["ShowRequestSystemOptions"]; }
            set { this["ShowRequestSystemOptions"] = value; }
        }

        /// <summary>Outlook in online (not cached) mode: the mail properties are then kept by the server, not synced here.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PropertyAutoSave
        {
            get { return (bool)this["PropertyAutoSave"]; }
            set { this["PropertyAutoSave"] = value; }
        }

        /// <summary>Safe mode, read when Outlook starts: no outbound mail handling, variables or MTM processing.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PropertySafeMode
        {
            get { return (bool)this["PropertySafeMode"]; }
            set { this["PropertySafeMode"] = value; }
        }

        /// <summary>Minutes between two syncs of the mail with the folios.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public int FolioAutoSyncInterval
        {
            get { return (int)this["FolioAutoSyncInterval"]; }
            set { this["FolioAutoSyncInterval"] = value; }
        }

        /// <summary>The subject rules as JSON; empty for the reader's own rules.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MailSubjectReaderRules
        {
            get { return (string)this["MailSubjectReaderRules"]; }
            set { this["MailSubjectReaderRules"] = value; }
        }

        public List<MailSubjectReaderRule> GetMailSubjectReaderRules()
        {
            return string.IsNullOrEmpty(MailSubjectReaderRules)
                ? new List<MailSubjectReaderRule>()
                : JsonConvert.DeserializeObject<List<MailSubjectReaderRule>>(MailSubjectReaderRules);
        }

        /// <summary>No rules leaves the reader's own rules in force.</summary>
        public void SetMailSubjectReaderRules(List<MailSubjectReaderRule> rules)
        {
            MailSubjectReaderRules = rules == null || rules.Count == 0 ? "" : JsonConvert.SerializeObject(rules);
        }
    }
}
