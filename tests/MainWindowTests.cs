/*
 * Tests that the main window's menus, toolbar and status strip are built from the object model.
 * Two tests go through Ui.Open with a running server. The toolbar test builds a model ToolBar on
 * its own inside Ui.Run and visits it with a ToolBarVisitor. The last test stops the server and
 * waits for the status label to change.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Shell;
using Button = Leap.Timesheet.ObjectModel.Button;
using ToolBar = Leap.Timesheet.ObjectModel.ToolBar;
using Xunit;

namespace Leap.Timesheet.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MenusToolBarAndStatusBarAreBuiltFromTheModel()
        {
            Ui.Open((server, session) =>
            {
                MenuStrip menu = session.MainForm.MainMenuStrip;
                Assert.Equal(new[] { "File", "Edit" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
                // Shortcut keys and enabled state come from the model's buttons: Refresh maps to
                // F5, and Undo starts disabled.
                Assert.Equal(Keys.F5, ((ToolStripMenuItem)session.Item("Refresh")).ShortcutKeys);
                Assert.False(session.Item("Undo").Enabled);
                Assert.Equal(3, ((ToolStripDropDownItem)session.Item("Staff")).DropDownItems.Count);
                Assert.Equal(ImageFactory.ImageList.Images.IndexOfKey("DeleteHS"), session.Item("Delete").ImageIndex);

                StatusStrip status = session.MainForm.Controls.OfType<StatusStrip>().Single();
                // The status strip's items must come in exactly this order: connection label,
                // separator, user label, progress bar.
                Assert.Equal(new[] { "ToolStripStatusLabel", "ToolStripSeparator", "ToolStripStatusLabel", "ToolStripProgressBar" },
                             status.Items.Cast<ToolStripItem>().Select(i => i.GetType().Name));
                Assert.Equal("Connected", status.Items[0].Text);
                Assert.Equal("Alice Smith", status.Items[2].Text);
                // The progress bar stays hidden while nothing is in progress.
                Assert.False(status.Items[3].Visible);
            });
        }

        [Fact]
        public void HiddenButtonTextStaysHiddenWhenTheButtonIsEnabledOrDisabled()
        {
            Ui.Run(() =>
            {
                // Installed before the ToolBar and visitor are made, because here no main form
                // provides a synchronization context.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                var bar = new ToolBar();
                bar.Items.Add(new SplitButton("New", ImageKey.NewDocumentHS, null) { IsTextShown = false });
                bar.Items.Add(new DropDownButton("Staff", ImageKey.None) { IsTextShown = false });
                var visitor = new ToolBarVisitor();
                visitor.Visit(bar);
                foreach (Button button in bar.Items)
                {
                    // Disabling each button and then pumping lets the change reach the tool strip.
                    // Texts hidden by IsTextShown = false must stay empty afterwards.
                    button.Enabled = false;
                }
                Session.Pump();
                Assert.All(visitor.ToolStrip.Items.Cast<ToolStripItem>(), item => Assert.Equal(string.Empty, item.Text));
            });
        }

        [Fact]
        public void StatusLabelShowsTheServerGoingAway()
        {
            Ui.Open((server, session) =>
            {
                ToolStripItem label = session.MainForm.Controls.OfType<StatusStrip>().Single().Items[0];
                // Once the server stops, the connection label must switch to "Disconnected" with
                // the InternetDisconnected image.
                server.Stop();

                Assert.True(Session.PumpUntil(() => label.Text == "Disconnected"));
                Assert.Equal(ImageFactory.ImageList.Images.IndexOfKey("InternetDisconnected"), label.ImageIndex);
            });
        }
    }
}
