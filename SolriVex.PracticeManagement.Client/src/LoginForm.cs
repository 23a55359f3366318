using System.Drawing;
using System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>The login prompt: the user and password for a server; OK logs in, Cancel cancels.</summary>
    internal class LoginForm : Form
    {
        private readonly TextBox _user = new TextBox { Location = new Point(90, 12), Width = 180 };
        private readonly TextBox _password = new TextBox { Location = new Point(90, 40), Width = 180, UseSystemPasswordChar = true };

        public LoginForm(string userId, string appServiceName)
        {
            Text = "SolriVex login - " + appServiceName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(285, 105);
            _user.Text = userId;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(114, 72) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(195, 72) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User", Location = new Point(12, 15), AutoSize = true }, _user,
                new Label { Text = "Password", Location = new Point(12, 43), AutoSize = true }, _password, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string UserId
        {
            get { return _user.Text.Trim(); }
        }

        public string Password
        {
            get { return _password.Text; }
        }
    }
}
