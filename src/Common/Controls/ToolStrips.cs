using System.Windows.Forms;

namespace Leap.Timesheet.Common.Controls
{
    /// <summary>
    /// The strip of worksheet tabs.
    /// </summary>
    public class HeaderToolStrip : ToolStrip
    {
        public HeaderToolStrip()
        {
            GripStyle = ToolStripGripStyle.Hidden;
        }
    }

    /// <summary>
    /// A strip of the main window's tool bar or view bar.
    /// </summary>
    public class SheetViewToolStrip : ToolStrip
    {
        public SheetViewToolStrip()
        {
            GripStyle = ToolStripGripStyle.Hidden;
        }
    }
}
