using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The SolriVex properties of a mail: the file it is filed to, how its folio is made, the mail's template
    /// and the entities it was written to.
    /// </summary>
    public class MailItemWrapper : PropertyAccessorWrapper
    {
        private static readonly string[] Names =
        {
            "FileInd", "FileNo", "FolioCreate", "FolioImportant", "FolioDiscoverable", "ProcessMTM", "AddBringup",
            "DataVersion", "Template", "SMS", "Entities", "WebAddIn"
        };

        public MailItemWrapper(MailItem mailItem)
        {
            OutlookMailItem = mailItem;
        }

        public MailItem OutlookMailItem { get; private set; }

        protected override UserProperties Properties
        {
            get { return OutlookMailItem.UserProperties; }
        }

        protected override string[] PropertyNames
        {
            get { return Names; }
        }

        public string FileInd { get { return GetText("FileInd"); } set { SetText("FileInd", value); } }

        /// <summary>-1 for no file.</summary>
        public int FileNo { get { return GetNumber("FileNo"); } set { SetNumber("FileNo", value); } }

        public bool FolioCreate { get { return GetFlag("FolioCreate"); } set { SetFlag("FolioCreate", value); } }

        public bool FolioImportant { get { return GetFlag("FolioImportant"); } set { SetFlag("FolioImportant", value); } }

        public bool FolioDiscoverable { get { return GetFlag("FolioDiscoverable"); } set { SetFlag("FolioDiscoverable", value); } }

        public bool ProcessMTM { get { return GetFlag("ProcessMTM"); } set { SetFlag("ProcessMTM", value); } }

        public bool AddBringup { get { return GetFlag("AddBringup"); } set { SetFlag("AddBringup", value); } }

        /// <summary>The version of these properties' layout; the add-in reads "1.0".</summary>
        public string DataVersion { get { return GetText("DataVersion"); } set { SetText("DataVersion", value); } }

        public string Template { get { return GetText("Template"); } set { SetText("Template", value); } }

        /// <summary>Whether the mail is a text message, which carries no folio attachments.</summary>
        public bool SMS { get { return GetFlag("SMS"); } set { SetFlag("SMS", value); } }

        /// <summary>Set on a mail the web add-in files itself.</summary>
        public string LMWebAddIn { get { return GetText("WebAddIn"); } set { SetText("WebAddIn", value); } }

        public void SetPropertyDefaults()
        {
            AddMissingProperties();
        }

        protected override string Default(string name)
        {
            switch (name)
            {
                case "FileNo": return "-1";
                case "DataVersion": return "1.0";
                case "FolioCreate": case "FolioImportant": case "FolioDiscoverable": case "ProcessMTM": case "AddBringup": case "SMS":
                    return bool.FalseString;
                case "FileInd": case "Template": return "";
                default: return null;
            }
        }

        /// <summary>The entities the mail was written to: their file numbers, stored comma-separated.</summary>
        public List<EmailEntity> GetEntities()
        {
            return GetText("Entities").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(n => new EmailEntity { FileNo = int.Parse(n.Trim(), CultureInfo.InvariantCulture) }).ToList();
        }
    }

    /// <summary>An entity a mail was written to.</summary>
    public class EmailEntity
    {
        public int FileNo { get; set; }
    }
}
