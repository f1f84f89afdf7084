/*
 * A fixed-size, centred splash form: the image fills the space, with a message label and a 0–100
 * progress bar docked below it. Callers push each step through UpdateProgressBar and close the
 * form with CloseScreen.
 */
using System.Drawing;
using System.Windows.Forms;
using Leap.Timesheet.Shell.Properties;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// The splash window that shows the start-up's progress.
    /// </summary>
    public class ProgressDialog : Form
    {
        readonly System.Windows.Forms.Label _message;
        readonly ProgressBar _progressBar;

        public ProgressDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "LEAP Timesheet";
            ClientSize = new Size(400, 260);
            var splash = new PictureBox { Image = Resources.LEAP_Timesheet_Splash, Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            _message = new System.Windows.Forms.Label { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
            _progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 18, Maximum = 100 };
            // Docking runs in reverse order of addition, so the progress bar added last takes the
            // very bottom, the message sits above it, and the picture fills what is left.
            Controls.Add(splash);
            Controls.Add(_message);
            Controls.Add(_progressBar);
        }

        /// <summary>
        /// Shows the progress and its message at once.
        /// </summary>
        public void UpdateProgressBar(int progress, string message)
        {
            // ProgressBar throws ArgumentOutOfRangeException for values outside 0–100.
            _progressBar.Value = progress;
            _message.Text = message;
            // Repaints at once, so each step shows even while the UI thread is busy with start-up
            // work rather than pumping messages.
            Refresh();
        }

        public void CloseScreen()
        {
            Close();
        }
    }
}
