/*
 * Builds a WinForms ToolStrip from a toolbar model by double dispatch: each model control's Accept
 * calls back into the matching Visit overload. That overload creates a native item, copies its
 * state, hooks model change events and the native click to the model's Execute, then adds the item
 * to _parent. _parent is shared state naming the collection that new items go into. Split and
 * drop-down buttons point it at their own drop-down list while their children are visited.
 * Visit(ToolBar) must run first, because it creates the strip and sets _parent.
 */
using System;
using Leap.Timesheet.ObjectModel;
using System.Windows.Forms;
using Button = Leap.Timesheet.ObjectModel.Button;
using Control = Leap.Timesheet.ObjectModel.Control;
using ToolBar = Leap.Timesheet.ObjectModel.ToolBar;

namespace Leap.Timesheet.Shell
{
    public class ToolBarVisitor : IToolBarVisitor
    {
        ToolStrip _toolStrip;
        // ReSharper disable InconsistentNaming
        readonly System.Threading.SynchronizationContext _context = System.Threading.SynchronizationContext.Current;
        // ReSharper restore InconsistentNaming
        ToolStripItemCollection _parent;

        public ToolStrip ToolStrip
        {
            get { return _toolStrip; }
        }

        public void Visit(ToolBar bar)
        {
            // Dock Fill makes the strip take the whole of the container it is placed in, and the
            // shared image list lets image keys resolve by name.
            _toolStrip = new Common.Controls.SheetViewToolStrip {ImageList = ImageFactory.ImageList, Dock = DockStyle.Fill};
            bar.Items.ControlAdded += Items_ControlAdded;
            bar.Items.Cleared += Items_Cleared;

            _parent = ToolStrip.Items;
            foreach (var control in bar.Items)
            {
                control.Accept(this);
            }
        }

        /// <summary>
        /// A cleared model is mirrored by dropping every top-level native item, and their drop-down
        /// children go with them.
        /// </summary>
        void Items_Cleared(object sender, EventArgs e)
        {
            ToolStrip.Items.Clear();
        }

        /// <summary>
        /// _parent is reset first because a control added to the bar belongs at the top level, even
        /// if _parent was last pointed elsewhere. Both steps run together in one invocation with
        /// the captured context.
        /// </summary>
        void Items_ControlAdded(object sender, DataEventArgs<Control> e)
        {
            VisitorUtilities.InvokeHandler(() =>
            {
                _parent = ToolStrip.Items;
                e.Data.Accept(this);
            }, _context);
        }

        public void Visit(Button button)
        {
            var toolStripButton = new ToolStripMenuItem();
            toolStripButton.ShortcutKeys = button.Keys;
            toolStripButton.Text = button.Text;
            button.TextChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Text = button.Text, _context);
            toolStripButton.Enabled = button.Enabled;
            button.EnableChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Enabled = button.Enabled, _context);
            // With DisplayStyle None the image index keeps its default, and button.Image is not
            // read.
            if (button.DisplayStyle != ObjectModel.DisplayStyle.None)
            {
                toolStripButton.ImageIndex = ImageFactory.ImageList.Images.IndexOfKey(button.Image.ToString());
            }
            toolStripButton.DisplayStyle = ToolStripItemDisplayStyleFactory.GetDisplayStyle(button.DisplayStyle);
            // The native click runs the model's Execute through a handler built with the captured
            // context.
            toolStripButton.Click += VisitorUtilities.ConstructHandler(button.Execute, _context);
            _parent.Add(toolStripButton);
        }

        public void Visit(SplitButton button)
        {
            var toolStripButton = new ToolStripSplitButton();
            toolStripButton.DropDownDirection = ToolStripDropDownDirection.Default;
            toolStripButton.Enabled = button.Enabled;
            
            if (button.IsTextShown)
            {
                toolStripButton.Text = button.Text;
            }
            else
            {
                toolStripButton.Text = string.Empty;
            }
            
            if (button.IsToolTipShown)
            {
                toolStripButton.ToolTipText = button.ToolTipText;
            }
            else
            {
                toolStripButton.ToolTipText = string.Empty;
            }

            button.EnableChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Text = button.IsTextShown ? button.Text : string.Empty, _context);
            toolStripButton.ImageIndex = ImageFactory.ImageList.Images.IndexOfKey(button.Image.ToString());
            toolStripButton.DisplayStyle = ToolStripItemDisplayStyleFactory.GetDisplayStyle(button.DisplayStyle);
            button.TextChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Text = button.Text,_context);
            button.EnableChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Enabled = button.Enabled, _context);
            // ButtonClick fires only for the main part of the split button; a click on the arrow
            // opens the drop-down instead of running Execute.
            toolStripButton.ButtonClick += VisitorUtilities.ConstructHandler(button.Execute, _context);
            _parent.Add(toolStripButton);
            // Children are visited into this button's drop-down list. Afterwards _parent is set to
            // the strip's top-level items, not to whatever collection it held on entry.
            _parent = toolStripButton.DropDownItems;
            foreach (var control in button.Items)
            {
                control.Accept(this);
            }
            _parent = _toolStrip.Items;
        }

        public void Visit(DropDownButton button)
        {
            var toolStripButton = new ToolStripDropDownButton();
            toolStripButton.DropDownDirection = ToolStripDropDownDirection.Default;
            toolStripButton.Enabled = button.Enabled;
            
            if (button.IsTextShown)
            {
                toolStripButton.Text = button.Text;
            }
            else
            {
                toolStripButton.Text = string.Empty;
            }
            
            if (button.IsToolTipShown)
            {
                toolStripButton.ToolTipText = button.ToolTipText;
            }
            else
            {
                toolStripButton.ToolTipText = string.Empty;
            }

            button.EnableChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Text = button.IsTextShown ? button.Text : string.Empty, _context);
            toolStripButton.ImageIndex = ImageFactory.ImageList.Images.IndexOfKey(button.Image.ToString());
            toolStripButton.DisplayStyle = ToolStripItemDisplayStyleFactory.GetDisplayStyle(button.DisplayStyle);
            button.TextChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Text = button.Text, _context);
            button.EnableChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Enabled = button.Enabled, _context);
            _parent.Add(toolStripButton);
            // This uses the same redirection as for split buttons. A drop-down button gets no
            // Execute hookup, so clicking it only opens its list.
            _parent = toolStripButton.DropDownItems;
            foreach (var control in button.Items)
            {
                control.Accept(this);
            }
            _parent = _toolStrip.Items;
        }

        public void Visit(ToolTipButton button)
        {
            var toolStripButton = new ToolStripMenuItem();
            toolStripButton.ShortcutKeys = button.Keys;
            if (button.IsToolTipShown)
            {
                toolStripButton.ToolTipText = button.ToolTipText;
            }
            else
            {
                toolStripButton.ToolTipText = string.Empty;
            }

            // The display style here follows IsTextShown rather than the model's DisplayStyle:
            // image and text when text is shown, and image only otherwise.
            if (button.IsTextShown)
            {
                toolStripButton.Text = button.Text;
                toolStripButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            }
            else
            {
                toolStripButton.Text = string.Empty;
                toolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            button.TextChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Text = button.Text, _context);
            toolStripButton.Enabled = button.Enabled;
            button.EnableChanged += VisitorUtilities.ConstructHandler(() => toolStripButton.Enabled = button.Enabled, _context);
            // IndexOfKey returns -1 when the key is missing, and that leaves the item without an
            // image.
            toolStripButton.ImageIndex = ImageFactory.ImageList.Images.IndexOfKey(button.Image.ToString());
            toolStripButton.Click += VisitorUtilities.ConstructHandler(() => button.Execute(), _context);
            _parent.Add(toolStripButton);
        }

        public void Visit(Separator separator)
        {
            // The separator is added to _parent, so a separator inside a drop-down lands in that
            // drop-down's list.
            _parent.Add(new ToolStripSeparator());
        }
    }
}
