using System.Windows.Forms;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// The add-in's options where Outlook's main window has no ribbon (Outlook 2007): the settings of the
    /// ribbon's Options group, saved on OK.
    /// </summary>
    public class SolriVexAddInOptions : Form
    {
        private readonly CheckBox chkOutboundMail = new CheckBox { Text = "Offer to save sent mail", Left = 12, Top = 12, Width = 300 };
        private readonly CheckBox chkOutboundSubjectOnly = new CheckBox { Text = "Only when the subject names a file", Left = 12, Top = 38, Width = 300 };
        private readonly CheckBox chkShowRequestOptions = new CheckBox { Text = "Show request options", Left = 12, Top = 64, Width = 300 };
        private readonly CheckBox chkOutlookOnlineMode = new CheckBox { Text = "Outlook online mode", Left = 12, Top = 90, Width = 300 };
        private readonly CheckBox chkSafeMode = new CheckBox { Text = "Safe mode (after Outlook restarts)", Left = 12, Top = 116, Width = 300 };

        public SolriVexAddInOptions()
        {
            Text = "SolriVex Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(330, 180);
            chkOutboundMail.Checked = Settings.Default.OutboundMailSaveShowDialog;
            chkOutboundSubjectOnly.Checked = Settings.Default.OutboundMailSaveCheckSubject;
            chkShowRequestOptions.Checked = Settings.Default.ShowRequestSystemOptions;
            chkOutlookOnlineMode.Checked = Settings.Default.PropertyAutoSave;
            chkSafeMode.Checked = Settings.Default.PropertySafeMode;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 136, Top = 146, Width = 90 };
            ok.Click += (sender, e) =>
            {
                Settings.Default.OutboundMailSaveShowDialog = chkOutboundMail.Checked;
                Settings.Default.OutboundMailSaveCheckSubject = chkOutboundSubjectOnly.Checked;
                Settings.Default.ShowRequestSystemOptions = chkShowRequestOptions.Checked;
                Settings.Default.PropertyAutoSave = chkOutlookOnlineMode.Checked;
                Settings.Default.PropertySafeMode = chkSafeMode.Checked;
                Settings.Default.Save();
            };
            Controls.AddRange(new Control[] { chkOutboundMail, chkOutboundSubjectOnly, chkShowRequestOptions, chkOutlookOnlineMode, chkSafeMode, ok,
                new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 232, Top = 146, Width = 90 } });
        }
    }
}
