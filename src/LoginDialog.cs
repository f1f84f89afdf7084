/*
 * Collects a user name and password into the LoginResult it is given, and shows the server status
 * as a label.
 */
using System;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Control = System.Windows.Forms.Control;
using Leap.Timesheet.ObjectModel.Interface;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// Asks for the user's name and password, and shows whether the server answers.
    /// </summary>
    public class LoginDialog : Form
    {
        readonly LoginResult _loginResult;
        readonly TextBox _userName = new TextBox { Width = 200 };
        readonly TextBox _password = new TextBox { Width = 200, UseSystemPasswordChar = true };

        public LoginDialog(LoginResult loginResult, ServerStatus serverStatus)
        {
            _loginResult = loginResult;
            Text = "Login";
            _userName.Text = loginResult.UserName;
            // The label shows the ServerStatus value's ToString text.
            var status = new System.Windows.Forms.Label { Text = serverStatus.ToString(), AutoSize = true };
            DialogLayout.Arrange(this, new[] { "Server:", "User name:", "Password:" }, new Control[] { status, _userName, _password }, OK_Click);
            // When the name is already filled in, the cursor starts in the password box.
            ActiveControl = string.IsNullOrEmpty(_userName.Text) ? _userName : _password;
        }

        void OK_Click(object sender, EventArgs e)
        {
            // A name that is empty or only spaces shows a warning and keeps the dialog open.
            if (_userName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Enter your user name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The name is stored trimmed and the password exactly as typed. Only an accepted OK
            // writes to the LoginResult.
            _loginResult.UserName = _userName.Text.Trim();
            _loginResult.Password = _password.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
