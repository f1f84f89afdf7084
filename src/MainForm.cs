using System;
using System.Windows.Forms;
using Leap.Timesheet.Shell.Properties;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// The main window: panels for the tool bar, the worksheet tabs, the view bar, the grids and
    /// the info panels; UIController adds the menu and the status strip.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "LEAP Timesheet";
            Icon = Resources.Icon16;
            ClientSize = new System.Drawing.Size(1000, 640);
            StartPosition = FormStartPosition.CenterScreen;

            GridViewPanel = new Panel { Dock = DockStyle.Fill };
            BottomPanel = new Panel { Dock = DockStyle.Fill };
            BottomRightPanel = new Panel { Dock = DockStyle.Right, Width = 260 };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 150 };
            bottom.Controls.Add(BottomPanel);
            bottom.Controls.Add(BottomRightPanel);
            ViewToolBarPanel = new Panel { Dock = DockStyle.Top, Height = 25 };
            WorksheetBarPanel = new Panel { Dock = DockStyle.Top, Height = 25 };
            ToolBarPanel = new Panel { Dock = DockStyle.Top, Height = 25 };

            Controls.Add(GridViewPanel);
            Controls.Add(bottom);
            Controls.Add(ViewToolBarPanel);
            Controls.Add(WorksheetBarPanel);
            Controls.Add(ToolBarPanel);
        }

        public Panel ToolBarPanel { get; private set; }
        public Panel ViewToolBarPanel { get; private set; }
        public Panel WorksheetBarPanel { get; private set; }
        public Panel GridViewPanel { get; private set; }
        public Panel BottomPanel { get; private set; }
        public Panel BottomRightPanel { get; private set; }

        /// <summary>
        /// The menu strip that UIController adds is the main menu, whose shortcut keys the window
        /// handles.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is MenuStrip)
            {
                MainMenuStrip = (MenuStrip)e.Control;
            }
        }

        public void InvokeIfRequired(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
