using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>
    /// The list dialog of every lookup: the rows a search found, each a code and its description; OK or a double
    /// click picks the selected row.
    /// </summary>
    internal class LookupForm : Form
    {
        private readonly ListView _rows = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        private LookupForm(string title, IEnumerable<KeyValuePair<string, string>> rows)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 320);
            _rows.Columns.Add("Code", 110);
            _rows.Columns.Add("Description", 320);
            foreach (var row in rows)
            {
                _rows.Items.Add(new ListViewItem(new[] { row.Key, row.Value }));
            }
            _rows.DoubleClick += (sender, e) => { if (_rows.SelectedItems.Count > 0) DialogResult = DialogResult.OK; };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(_rows);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Shows the rows; true with the code and description of the row picked, false when none is.</summary>
        public static bool Pick(string title, IEnumerable<KeyValuePair<string, string>> rows, ref string code, ref string description)
        {
            using (var form = new LookupForm(title, rows))
            {
                if (form.ShowDialog() != DialogResult.OK || form._rows.SelectedItems.Count == 0)
                {
                    return false;
                }

                code = form._rows.SelectedItems[0].SubItems[0].Text;
                description = form._rows.SelectedItems[0].SubItems[1].Text;
                return true;
            }
        }
    }
}
