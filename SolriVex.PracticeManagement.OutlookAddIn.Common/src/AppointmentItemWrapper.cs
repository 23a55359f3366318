using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The SolriVex properties of an appointment: its type, the file it is for, the court details and its id.
    /// </summary>
    public class AppointmentItemWrapper : PropertyAccessorWrapper
    {
        private static readonly string[] Names = { "FileInd", "FileNo", "Type", "Judge", "Parties", "Barrister", "ItemID" };

        public AppointmentItemWrapper(AppointmentItem appointmentItem)
        {
            AppointmentItem = appointmentItem;
        }

        public AppointmentItem AppointmentItem { get; private set; }

        protected override UserProperties Properties
        {
            get { return AppointmentItem.UserProperties; }
        }

        protected override string[] PropertyNames
        {
            get { return Names; }
        }

        public string FileInd { get { return GetText("FileInd"); } set { SetText("FileInd", value); } }

        public int FileNo { get { return GetNumber("FileNo"); } set { SetNumber("FileNo", value); } }

        /// <summary>General, Leave Applied, Training or Court.</summary>
        public string Type { get { return GetText("Type"); } set { SetText("Type", value); } }

        public string Judge { get { return GetText("Judge"); } set { SetText("Judge", value); } }

        public string Parties { get { return GetText("Parties"); } set { SetText("Parties", value); } }

        public string Barrister { get { return GetText("Barrister"); } set { SetText("Barrister", value); } }

        public string ItemID { get { return GetText("ItemID"); } set { SetText("ItemID", value); } }

        public void SetDefaults()
        {
            AddMissingProperties();
        }

        protected override string Default(string name)
        {
            switch (name)
            {
                case "FileNo": return "0";
                case "Type": return "General";
                default: return "";
            }
        }
    }
}
