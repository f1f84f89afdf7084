/*
 * Tests of the worksheet bar and view bar check several behaviours. A tab makes its sheet active
 * and puts its grid in the grid panel, and a staff member opens as an extra worksheet that can be
 * closed. The chosen view of time entries or cost recoveries holds across sheets. Most tests start
 * through Ui.Open. The last edits the server's data file before start-up, so the cost recovery
 * view is never offered.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.Common.Controls;
using Leap.Timesheet.ObjectModel;
using Xunit;

namespace Leap.Timesheet.Tests
{
    public class WorksheetTests
    {
        [Fact]
        public void IncompleteSheetHoldsTheUsersIncompleteEntriesAndATabShowsItsGrid()
        {
            Ui.Open((server, session) =>
            {
                // At start, the user's own tab is checked. The Incomplete tab switches to a sheet
                // of 2 rows whose grid replaces the shown one.
                Assert.True(((ToolStripButton)session.Item<HeaderToolStrip>("Alice Smith")).Checked);
                session.Click(session.Item<HeaderToolStrip>("Incomplete"));

                Assert.IsType<WorksheetIncomplete>(session.Sheet);
                Assert.Equal(2, session.Grid.RowCount);
                Assert.True(session.MainForm.GridViewPanel.Controls.Contains(session.Grid));
                Assert.True(((ToolStripButton)session.Item<HeaderToolStrip>("Incomplete")).Checked);
            });
        }

        [Fact]
        public void StaffMemberOpensInANewTabAndCloseRemovesItButNeverTheUsersOwn()
        {
            Ui.Open((server, session) =>
            {
                // The poll allows for the third worksheet appearing some time after the click.
                session.Click(session.Item<SheetViewToolStrip>("Ben Jones"));
                Assert.True(Session.PumpUntil(() => session.Application.Worksheets.Count() == 3));
                Assert.Equal("Ben Jones", session.Sheet.Name);
                Assert.Equal(4, session.Grid.RowCount);
                DataGridView bensGrid = session.Grid;

                // Closing removes the sheet and its grid and returns to the user's own sheet.
                session.Click("Close Worksheet");
                Assert.Equal(2, session.Application.Worksheets.Count());
                Assert.False(session.MainForm.GridViewPanel.Controls.Contains(bensGrid));
                Assert.Equal("Alice Smith", session.Sheet.Name);

                // Closing the user's own sheet does nothing, leaving the user's tab and
                // Incomplete.
                session.Click("Close Worksheet");
                Assert.Equal(2, session.Application.Worksheets.Count());
                Assert.Equal(new[] { "Alice Smith", "Incomplete" }, session.MainForm.WorksheetBarPanel.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Select(i => i.Text));
            });
        }

        [Fact]
        public void ViewBarSwitchesEverySheetBetweenTimeEntriesAndCostRecoveries()
        {
            Ui.Open((server, session) =>
            {
                // The cost recovery view has 9 columns against 8 for time entries. The choice is
                // kept when another sheet is shown.
                session.Click("Cost Recoveries");
                Assert.Equal(9, session.Grid.ColumnCount);
                Assert.Equal(5, session.Grid.RowCount);
                Assert.Same(session.Application.CostRecoveryGridView, session.Sheet.WorksheetGridViews.ViewSelected);

                session.Click(session.Item<HeaderToolStrip>("Incomplete"));
                Assert.Equal(9, session.Grid.ColumnCount);

                session.Click("Time Entries");
                Assert.Equal(8, session.Grid.ColumnCount);
                Assert.Equal(2, session.Grid.RowCount);
            });
        }

        [Fact]
        public void WithoutCostRecoveriesTheViewIsNeverOffered()
        {
            Ui.Run(() =>
            {
                using (var server = new TestServer())
                {
                    server.Stop();
                    // The server is stopped so the flag in its data file can be changed, then
                    // restarted so that it reads the changed file before the session opens.
                    File.WriteAllText(server.DataFile, File.ReadAllText(server.DataFile).Replace("costRecoveryEnabled=\"true\"", "costRecoveryEnabled=\"false\""));
                    server.Start();
                    using (var session = new Session(server).Open())
                    {
                        Assert.Equal(new[] { "Time Entries" }, session.MainForm.ViewToolBarPanel.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Select(i => i.Text));
                        // Even when selected directly, the view stays on time entries, as the 8
                        // columns show.
                        session.Application.WorksheetViewBar.SelectView(Types.CostRecovery);
                        Session.Pump();
                        Assert.Equal(8, session.Grid.ColumnCount);
                    }
                }
            });
        }
    }
}
