/*
 * Maps the object model's DisplayStyle onto the WinForms ToolStripItemDisplayStyle with a single
 * static switch.
 */
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Shell
{
    public class ToolStripItemDisplayStyleFactory
    {
        public static ToolStripItemDisplayStyle GetDisplayStyle(DisplayStyle style)
        {
            switch (style)
            {
                case DisplayStyle.Image:
                    return ToolStripItemDisplayStyle.Image;
                case DisplayStyle.ImageAndText:
                    return ToolStripItemDisplayStyle.ImageAndText;
                // Any other value, including an undefined enum value, falls back to text only.
                default:
                    return ToolStripItemDisplayStyle.Text;
            }
        }
    }
}
