/*
 * Edits a ServerSettings object in place. The constructor fills two text boxes from it and has
 * DialogLayout build the form, with OK wired to OK_Click. That handler writes the values back and
 * sets DialogResult only when both pass its checks. Cancel closes the form through its own
 * DialogResult and writes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Control = System.Windows.Forms.Control;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// Asks for the server's address and port; OK takes them only when both are valid.
    /// </summary>
    public class ServerSettingsDialog : Form
    {
        readonly ServerSettings _serverSettings;
        readonly TextBox _address = new TextBox { Width = 200 };
        readonly TextBox _port = new TextBox { Width = 80 };

        public ServerSettingsDialog(ServerSettings serverSettings)
        {
            _serverSettings = serverSettings;
            Text = "Server Settings";
            _address.Text = serverSettings.Address;
            // A port of 0 or less shows as an empty box, so the user has to type one.
            _port.Text = serverSettings.Port > 0 ? serverSettings.Port.ToString() : string.Empty;
            DialogLayout.Arrange(this, new[] { "Address:", "Port:" }, new Control[] { _address, _port }, OK_Click);
        }

        void OK_Click(object sender, EventArgs e)
        {
            int port;
            if (_address.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Enter the address of the server.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Text such as "abc" or "70000" warns and returns without setting DialogResult, so the
            // dialog stays open.
            if (!int.TryParse(_port.Text.Trim(), out port) || port < 1 || port > 65535)
            {
                MessageBox.Show(this, "Enter a port between 1 and 65535.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Written only after both checks pass, so a rejected entry leaves the settings
            // unchanged.
            _serverSettings.Address = _address.Text.Trim();
            _serverSettings.Port = port;
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// Lays out the start-up dialogs: labelled fields, then OK and Cancel.
    /// </summary>
    internal static class DialogLayout
    {
        public static void Arrange(Form form, string[] labels, Control[] fields, EventHandler ok)
        {
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            // Height is 30 per field plus 60: two fields give 120, and the buttons sit at y = 85.
            form.ClientSize = new Size(320, 30 * fields.Length + 60);
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].Location = new Point(100, 15 + 30 * i);
                // Labels sit 3 pixels below their fields to line up with the text. labels needs at
                // least as many entries as fields, or indexing throws.
                form.Controls.Add(new System.Windows.Forms.Label { Text = labels[i], Location = new Point(12, 18 + 30 * i), AutoSize = true });
                form.Controls.Add(fields[i]);
            }
            var okButton = new System.Windows.Forms.Button { Text = "OK", Location = new Point(150, 30 * fields.Length + 25) };
            // Cancel closes the form through its DialogResult alone, while OK has none, so it
            // closes only when its handler sets DialogResult.
            var cancelButton = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 30 * fields.Length + 25) };
            okButton.Click += ok;
            form.Controls.Add(okButton);
            form.Controls.Add(cancelButton);
            // Enter presses OK and Escape presses Cancel.
            form.AcceptButton = okButton;
            form.CancelButton = cancelButton;
        }
    }
}
