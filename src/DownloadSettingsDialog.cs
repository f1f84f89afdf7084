using System;
using System.Windows.Forms;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// Asks how many days of entries to download; DownloadDays keeps its default unless OK is
    /// pressed.
    /// </summary>
    public class DownloadSettingsDialog : Form
    {
        readonly NumericUpDown _days = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 7, Width = 80 };

        public DownloadSettingsDialog()
        {
            Text = "Download Settings";
            DownloadDays = 7;
            DialogLayout.Arrange(this, new[] { "Days:" }, new Control[] { _days }, OK_Click);
        }

        public int DownloadDays { get; private set; }

        void OK_Click(object sender, EventArgs e)
        {
            DownloadDays = (int)_days.Value;
            DialogResult = DialogResult.OK;
        }
    }
}
