using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader.WinForm
{
    /// <summary>
    /// Edits the rules that find a file in a mail's subject: file type, kind of rule and the rule's text, one row a
    /// rule. DataSource holds the edited rules after OK.
    /// </summary>
    public class MailSubjectReaderRules : Form
    {
        private readonly BindingList<MailSubjectReaderRule> _rules = new BindingList<MailSubjectReaderRule>();
        private readonly DataGridView gridRules = new DataGridView { Left = 12, Top = 12, Width = 460, Height = 200, AutoGenerateColumns = false };

        public MailSubjectReaderRules()
        {
            Text = "Subject Rules";
            ClientSize = new System.Drawing.Size(484, 256);
            gridRules.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "File Type", DataPropertyName = "FileType", DataSource = Enum.GetValues(typeof(FileInd)).Cast<FileInd>().Distinct().ToList(), Width = 120 });
            gridRules.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "Rule Type", DataPropertyName = "RuleType", DataSource = Enum.GetValues(typeof(MailSubjectReaderRuleType)), Width = 100 });
            gridRules.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Rule", DataPropertyName = "Rule", Width = 200 });
            gridRules.DataSource = _rules;
            Controls.AddRange(new Control[] { gridRules,
                new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 286, Top = 222, Width = 90 },
                new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 382, Top = 222, Width = 90 } });
        }

        public List<MailSubjectReaderRule> DataSource
        {
            get { return _rules.Where(r => !string.IsNullOrEmpty(r.Rule)).ToList(); }
            set
            {
                _rules.Clear();
                foreach (var rule in value)
                    _rules.Add(rule);
            }
        }
    }
}
