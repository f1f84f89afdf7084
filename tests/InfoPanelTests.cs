/*
 * Tests for the two bottom panels of the main window. The matter info panel must follow the active
 * row and switch control type with the view. The performance panel must reflect edited time. Both
 * wait with Session.PumpUntil where the panel updates after a save or on its timer.
 */
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.MatterInfo;
using Xunit;

namespace Leap.Timesheet.Tests
{
    public class InfoPanelTests
    {
        static ListBox Activities(Control panel)
        {
            // Single throws unless the panel's first control holds exactly one ListBox.
            return panel.Controls[0].Controls.OfType<ListBox>().Single();
        }

        [Fact]
        public void MatterInfoFollowsTheActiveRowAndASaveOnItsMatterAddsToItsActivities()
        {
            Ui.Open((server, session) =>
            {
                Panel panel = session.MainForm.BottomPanel;
                session.Grid.CurrentCell = session.Grid[4, 2];
                Session.Pump();
                Assert.Contains("1002  Mei Lin", Session.Text(panel));
                Assert.Contains("Purchase of 14 Harbour Street", Session.Text(panel));
                Assert.Single(Activities(panel).Items);

                session.Grid.CurrentCell = session.Grid[4, 0];
                Session.Pump();
                Assert.Equal(3, Activities(panel).Items.Count);
                // The first activity starts with row 0's date, the task code, and 01:30.
                Assert.StartsWith(session.Grid[0, 0].FormattedValue + "  ATT  01:30", (string)Activities(panel).Items[0]);

                // Moving row 2 onto matter 1001 and leaving it saves the row, and the saved entry
                // then shows as a fourth activity for row 0's matter.
                session.Type(1, 2, "1001");
                session.Grid.CurrentCell = session.Grid[4, 0];
                Assert.True(Session.PumpUntil(() => Activities(panel).Items.Count == 4));

                session.Click("Cost Recoveries");
                Assert.IsType<CostRecoveryMatterInfoControl>(panel.Controls[0]);
                session.Grid.CurrentCell = session.Grid[4, 1];
                Session.Pump();
                Assert.Contains("1002  Mei Lin", Session.Text(panel));
                Assert.Contains("125.50", (string)Activities(panel).Items[0]);
            });
        }

        [Fact]
        public void PerformanceShowsTheTimeRecordedTodayAndThisWeek()
        {
            Ui.Open((server, session) =>
            {
                Panel panel = session.MainForm.BottomRightPanel;
                Assert.True(Session.PumpUntil(() => Session.Text(panel).Contains("Today:  01:30")));

                // Row 0 is today's only entry at 1:30, and 2.25 hours becomes 02:15 (0.25 h = 15
                // min).
                session.Type(5, 0, "2.25");
                session.Tab();
                Assert.True(Session.PumpUntil(() => Session.Text(panel).Contains("Today:  02:15")));
            });
        }
    }
}
