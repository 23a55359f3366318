using System;
using System.Linq;
using System.Windows.Forms;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.Common;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// Asks, as a mail is sent, whether to save it to a folio: Yes saves it to the chosen server's file, No sends
    /// it unsaved, Cancel stops the send.
    /// </summary>
    public class SaveEmailFolioForm : Form
    {
        private readonly ComboBox cboServer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 100, Top = 12, Width = 220 };
        private readonly ComboBox cboFileType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 100, Top = 40, Width = 120 };
        private readonly TextBox txtFileNo = new TextBox { Left = 100, Top = 68, Width = 120 };
        private readonly CheckBox chkAddBringUp = new CheckBox { Text = "Add a bring-up", Left = 100, Top = 96, Width = 200 };

        public SaveEmailFolioForm()
        {
            Text = "Save Email to SolriVex Folio";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(340, 160);
            cboServer.Items.AddRange(new RemotingEntryConfigManager().GetConfig().RemotingEntryConfigDataTable
                .Select(r => (object)r.AppServiceCommonName).ToArray());
            cboFileType.Items.AddRange(Enum.GetValues(typeof(FileInd)).Cast<FileInd>().Where(f => f != FileInd.Unknown)
                .Select(f => (object)FileIndHelper.FileIndToDescription(f)).Distinct().ToArray());
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Server", Left = 12, Top = 15, Width = 85 }, cboServer,
                new Label { Text = "File Type", Left = 12, Top = 43, Width = 85 }, cboFileType,
                new Label { Text = "File No", Left = 12, Top = 71, Width = 85 }, txtFileNo,
                chkAddBringUp,
                new Button { Text = "Save", DialogResult = DialogResult.Yes, Left = 12, Top = 126, Width = 100 },
                new Button { Text = "Don't Save", DialogResult = DialogResult.No, Left = 120, Top = 126, Width = 100 },
                new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 228, Top = 126, Width = 100 }
            });
        }

        public string Server
        {
            get { return cboServer.Text; }
            set { cboServer.SelectedItem = value; }
        }

        public FileInd FileType
        {
            get { return FileIndHelper.FileIndFromDescription(cboFileType.Text); }
            set { cboFileType.SelectedItem = FileIndHelper.FileIndToDescription(value); }
        }

        /// <summary>0 where no number is given.</summary>
        public int FileNo
        {
            get { return int.TryParse(txtFileNo.Text.Trim(), out var fileNo) ? fileNo : 0; }
            set { txtFileNo.Text = value == 0 ? "" : value.ToString(); }
        }

        public bool AddBringUp
        {
            get { return chkAddBringUp.Checked; }
            set { chkAddBringUp.Checked = value; }
        }
    }
}
