using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Controls;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// Chooses the folders and the dates whose mail is synced again with the folios.
    /// </summary>
    public class frmOutlookFolderLookUp : Form
    {
        private readonly CheckedListBox lstFolders = new CheckedListBox { Left = 12, Top = 12, Width = 300, Height = 60, CheckOnClick = true };
        private readonly cntDateEdit dteFrom = new cntDateEdit { Left = 100, Top = 82 };
        private readonly cntDateEdit dteTo = new cntDateEdit { Left = 100, Top = 110 };
        private readonly List<MAPIFolder> _folders;

        public frmOutlookFolderLookUp()
        {
            Text = "Re-sync Emails with Folios";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(324, 176);
            var session = Globals.ThisAddIn.Application.GetNamespace("MAPI");
            _folders = new List<MAPIFolder> { session.GetDefaultFolder(OlDefaultFolders.olFolderInbox), session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail) };
            lstFolders.Items.AddRange(_folders.Select(f => (object)f.Name).ToArray());
            dteFrom.NullableDate = DateTime.Today;
            dteTo.NullableDate = DateTime.Today;
            Controls.AddRange(new Control[] { lstFolders,
                new Label { Text = "From", Left = 12, Top = 85, Width = 85 }, dteFrom,
                new Label { Text = "To", Left = 12, Top = 113, Width = 85 }, dteTo,
                new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 126, Top = 142, Width = 90 },
                new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 222, Top = 142, Width = 90 } });
        }

        public List<MAPIFolder> SelectedFolders
        {
            get { return lstFolders.CheckedIndices.Cast<int>().Select(i => _folders[i]).ToList(); }
        }

        public DateTime FromDate
        {
            get { return dteFrom.NullableDate ?? DateTime.Today; }
        }

        public DateTime ToDate
        {
            get { return dteTo.NullableDate ?? DateTime.Today; }
        }
    }
}
