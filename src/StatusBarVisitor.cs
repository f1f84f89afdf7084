/*
 * Builds a WinForms StatusStrip from a status bar model by double dispatch: Visit(StatusBar)
 * creates the strip and calls Accept on each item, which calls back into the matching Visit
 * overload to append a native item. Label and progress bar items subscribe to their model's change
 * events, so later changes are copied onto the native item through handlers built with the
 * captured synchronization context. Visit(StatusBar) must run first, because every other Visit
 * adds to the strip it creates.
 */
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Control = Leap.Timesheet.ObjectModel.Control;
using Label = Leap.Timesheet.ObjectModel.Label;
using ProgressBar = Leap.Timesheet.ObjectModel.ProgressBar;
using StatusBar = Leap.Timesheet.ObjectModel.StatusBar;

namespace Leap.Timesheet.Shell {
    public class StatusBarVisitor : IStatusBarVisitor {
// ReSharper disable InconsistentNaming
        readonly System.Threading.SynchronizationContext _context = System.Threading.SynchronizationContext.Current;
// ReSharper restore InconsistentNaming
        StatusStrip _statusStrip;

        public StatusStrip StatusStrip {
            get { return _statusStrip; }
        }

        private ImageList GetImageList() {
            var imageList = new ImageList();
            return imageList;
        }

        /// <summary>
        /// Each call creates a new strip, so the strip returned by StatusStrip is the one from the
        /// latest visit.
        /// </summary>
        public void Visit(StatusBar bar) {
            _statusStrip = new StatusStrip();
            _statusStrip.ImageList = ImageFactory.ImageList;
            // Removing the handler before adding it leaves a single subscription when this visitor
            // visits the same bar again, so an item added later is appended once rather than once
            // per visit.
            bar.Items.ControlAdded -= Items_ControlAdded;
            bar.Items.ControlAdded += Items_ControlAdded;
            
            foreach (var control in bar.Items) {
                control.Accept(this);
            }
        }

        /// <summary>
        /// Controls added to the model after the first visit are appended at the end of the current
        /// strip.
        /// </summary>
        void Items_ControlAdded(object sender, DataEventArgs<Control> e) {
            e.Data.Accept(this);
        }

        public void Visit(Label label) {
            var toolStripStatusLabel = new ToolStripStatusLabel();
            label.TextChanged += VisitorUtilities.ConstructHandler(
                () => toolStripStatusLabel.Text = label.Text, _context);
            label.ImageChanged += VisitorUtilities.ConstructHandler(
                () => toolStripStatusLabel.ImageIndex = ImageFactory.ImageList.Images.IndexOfKey(label.Image.ToString()), _context);
            label.VisibleChanged += VisitorUtilities.ConstructHandler(
                () => toolStripStatusLabel.Visible = label.Visible, _context);

            toolStripStatusLabel.Text = label.Text;
            // IndexOfKey returns -1 when no image has this key, and that leaves the label without
            // an image.
            toolStripStatusLabel.ImageIndex = ImageFactory.ImageList.Images.IndexOfKey(label.Image.ToString());
            toolStripStatusLabel.DisplayStyle = ToolStripItemDisplayStyleFactory.GetDisplayStyle(label.DisplayStyle);
            toolStripStatusLabel.Spring = label.Spring;
            toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            _statusStrip.Items.Add(toolStripStatusLabel);
        }

        public void Visit(ProgressBar progressBar) {
            var toolStripProgressBar = new ToolStripProgressBar();
            toolStripProgressBar.Step = 1;
            // Maximum is set before Value, so model values from 0 to 100 are accepted; a value
            // outside that range makes the Value assignment throw.
            toolStripProgressBar.Maximum = 100;
            toolStripProgressBar.Visible = progressBar.Visible;
            toolStripProgressBar.Value = progressBar.Value;
            progressBar.ValueChanged += VisitorUtilities.ConstructHandler(
                () => toolStripProgressBar.Value = progressBar.Value, _context);
            progressBar.VisibleChanged += VisitorUtilities.ConstructHandler(
                () => toolStripProgressBar.Visible = progressBar.Visible, _context);
            _statusStrip.Items.Add(toolStripProgressBar);
        }

        /// <summary>
        /// The separator is added at once, so it stands where the model has it.
        /// </summary>
        public void Visit(Separator separator) {
            _statusStrip.Items.Add(new ToolStripSeparator());
        }
    }
}
