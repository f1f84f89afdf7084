/*
 * Turns the model's menu bar into a WinForms MenuStrip by visiting each item. _parent holds the
 * collection the next item is added to. It is reset to the strip's items for each top-level item,
 * and switched to a drop-down's items while that drop-down's children are visited. Each item
 * copies the model's text, enabled state and keys. Later changes to text and enabled state, and
 * clicks, are routed through ConstructHandler with the captured context.
 */
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Application = Leap.Timesheet.ObjectModel.Application;
using Button = Leap.Timesheet.ObjectModel.Button;
using Control = Leap.Timesheet.ObjectModel.Control;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// Builds the main menu from the model's menu bar and keeps its items in step. Captures the
    /// context at construction, so it must be created on the UI thread.
    /// </summary>
    public class MenuBarVisitor : IMenuBarVisitor
    {
        readonly SynchronizationContext _context = SynchronizationContext.Current;
        MenuStrip _menuStrip;
        /// <summary>
        /// The item collection that CreateItem and separators add to. It changes as the visitor
        /// goes down into drop-downs.
        /// </summary>
        ToolStripItemCollection _parent;

        public MenuBarVisitor(Application application)
        {
        }

        public MenuStrip MenuStrip
        {
            get { return _menuStrip; }
        }

        public void Visit(MenuBar bar)
        {
            _menuStrip = new MenuStrip();
            foreach (Control control in bar.Items)
            {
                // Reset before each top-level item, because visiting a drop-down leaves _parent
                // pointing at that drop-down's items.
                _parent = _menuStrip.Items;
                control.Accept(this);
            }
        }

        public void Visit(DropDownButton menu)
        {
            // A drop-down is made as a menu item like a button. Its children are then added under
            // it.
            ToolStripMenuItem item = CreateItem(menu);
            _parent = item.DropDownItems;
            foreach (Control control in menu.Items)
            {
                control.Accept(this);
            }
        }

        public void Visit(Button button)
        {
            ToolStripMenuItem item = CreateItem(button);
            item.Click += VisitorUtilities.ConstructHandler(button.Execute, _context);
        }

        public void Visit(Separator separator)
        {
            _parent.Add(new ToolStripSeparator());
        }

        ToolStripMenuItem CreateItem(Button button)
        {
            var item = new ToolStripMenuItem(button.Text) { Enabled = button.Enabled, ShortcutKeys = button.Keys };
            // These handlers keep the menu item in step when the model button's text or enabled
            // state changes later.
            button.TextChanged += VisitorUtilities.ConstructHandler(() => item.Text = button.Text, _context);
            button.EnableChanged += VisitorUtilities.ConstructHandler(() => item.Enabled = button.Enabled, _context);
            _parent.Add(item);
            return item;
        }
    }
}
