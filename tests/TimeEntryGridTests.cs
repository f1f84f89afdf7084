/*
 * Grid tests open the program on a server of their own through Ui.Open, then act on the user's
 * worksheet with Session helpers. These helpers set the current cell, type into the editor, press
 * keys or raise mouse events, and each one pumps the message loop afterwards. Results are read
 * from the bound TimeEntry objects through Entry and from the grid's cells. For saves and deletes,
 * results are read from the server's data file, polled with PumpUntil.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Xunit;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The time entry grid of the user's own worksheet. Columns: 0 Date, 1 Matter, 2 Client, 3 Task,
    /// 4 Memo, 5 Elapsed, 6 Rate, 7 Fixed Fee; row 7 is billed.
    /// </summary>
    public class TimeEntryGridTests
    {
        /// <summary>
        /// Row indexes follow the grid's current order, so they shift when rows are sorted, added
        /// or removed.
        /// </summary>
        static TimeEntry Entry(Session session, int row)
        {
            return (TimeEntry)session.Grid.Rows[row].DataBoundItem;
        }

        [Fact]
        public void TypedMatterResolvesItsClientAndTabSkipsTheClientColumn()
        {
            Ui.Open((server, session) =>
            {
                // A known matter fills the client cell, and Tab goes from the matter straight to
                // the task column.
                session.Type(1, 2, "1004");
                session.Tab();

                Assert.Equal("Anil Patel", session.Grid[2, 2].FormattedValue);
                Assert.Equal(3, session.Grid.CurrentCell.ColumnIndex);

                // An unknown number leaves a matter with Id 0, and Tab then stops on the client
                // column instead of skipping it.
                session.Type(1, 2, "77");
                session.Tab();
                Assert.Equal(0, Entry(session, 2).Matter.Id);
                Assert.Equal(2, session.Grid.CurrentCell.ColumnIndex);
            });
        }

        [Fact]
        public void FindFillsTheMatterFromPartOfAClientsNameAndAnEmptyTaskTakesTheDefault()
        {
            Ui.Open((server, session) =>
            {
                session.Type(1, 2, "riverside");
                // F3 looks up the matter from the typed text, here only part of a client's name.
                session.Press(Keys.F3);
                Assert.Equal("1003", Entry(session, 2).Matter.Number);

                // Clearing the task and leaving the cell gives the default task code, not an empty
                // task.
                session.Type(3, 2, "");
                session.Tab();
                Assert.Equal("GEN", Entry(session, 2).Task.Code);
            });
        }

        [Fact]
        public void ElapsedIsTypedAsDecimalHoursAndShownAsHoursAndMinutes()
        {
            Ui.Open((server, session) =>
            {
                // Decimal hours are converted to time: 1.5 h is 90 minutes, shown as 01:30. An
                // empty value counts as zero.
                session.Type(5, 1, "1.5");
                session.Tab();
                Assert.Equal("01:30", session.Grid[5, 1].FormattedValue);

                session.Type(5, 1, "");
                session.Tab();
                Assert.Equal("00:00", session.Grid[5, 1].FormattedValue);
            });
        }

        [Fact]
        public void MemoExpandsAutoText()
        {
            Ui.Open((server, session) =>
            {
                // Leaving the memo cell expands the abbreviation, so the stored memo differs from
                // the typed text.
                session.Type(4, 1, "Call ltr");
                session.Tab();
                Assert.Equal("Call letter to", Entry(session, 1).Memo);
            });
        }

        [Fact]
        public void RateComboListsTheStaffMembersRatesAndAChoiceChangesTheRate()
        {
            Ui.Open((server, session) =>
            {
                session.Grid.CurrentCell = session.Grid[6, 1];
                // BeginEdit opens the rate combo; the pump lets the edit settle before its items
                // and selection are read.
                session.Grid.BeginEdit(false);
                Session.Pump();
                var comboBox = (ComboBox)session.Grid.EditingControl;
                Assert.Equal(new[] { "Partner", "Standard" }, comboBox.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal("Standard", comboBox.SelectedItem);

                // The choice reaches the entry only when the cell is left, hence the Tab before
                // the check.
                comboBox.SelectedItem = "Partner";
                session.Tab();
                Assert.Equal("Partner", Entry(session, 1).Rate.Name);
            });
        }

        [Fact]
        public void FixedFeeLocksElapsedAndBilledRowsAreReadOnly()
        {
            Ui.Open((server, session) =>
            {
                // Ticking fixed fee on row 1 locks that row's elapsed cell only; row 2 stays
                // editable.
                session.Grid[7, 1].Value = true;
                session.Grid.Invalidate();
                Session.Pump();
                Assert.True(session.Grid[5, 1].ReadOnly);
                Assert.False(session.Grid[5, 2].ReadOnly);

                // Moving onto the billed row starts no edit, and the whole row is read-only.
                session.Grid.CurrentCell = session.Grid[4, 7];
                Session.Pump();
                Assert.False(session.Grid.IsCurrentCellInEditMode);
                Assert.True(session.Grid.Rows[7].ReadOnly);
            });
        }

        [Fact]
        public void TabOffTheLastCellAddsAnEntryAndLeavingAnEditedRowSavesIt()
        {
            Ui.Open((server, session) =>
            {
                // From the last cell of the last of 8 rows, Tab adds a ninth entry dated today and
                // lands on its matter column.
                session.Grid.CurrentCell = session.Grid[7, 7];
                Session.Pump();
                session.Tab();
                Assert.Equal(9, session.Grid.RowCount);
                Assert.Equal(new Point(1, 8), session.Grid.CurrentCellAddress);
                Assert.Equal(DateTime.Today, Entry(session, 8).Date);

                session.Type(1, 8, "1006");
                session.Type(4, 8, "Registered the company");
                // Typing into row 0 leaves row 8, and leaving it is what saves it. The poll waits
                // for the memo to reach the data file, after which the entry has a server id and
                // is not dirty.
                session.Type(4, 0, "Meeting with trustees");
                Assert.True(Session.PumpUntil(() => server.Elements("timeEntry").Any(e => (string)e.Attribute("memo") == "Registered the company")));
                Assert.True(Entry(session, 8).Id > 0);
                Assert.False(Entry(session, 8).IsDirty);
            });
        }

        [Fact]
        public void DeleteRemovesTheRowBeingEditedButNotBilledOnesAndTheNextRowTakesItsPlace()
        {
            Ui.Open((server, session) =>
            {
                ViewGrid view = session.Sheet.WorksheetGridViews.TimeEntryGrid;
                string nextMemo = Entry(session, 6).Memo;
                // Retyping row 5's memo unchanged still puts it in edit, so Delete removes it
                // rather than the selected billed row 7.
                session.Type(4, 5, Entry(session, 5).Memo);
                session.Grid.Rows[7].Selected = true;
                session.Click("Delete");

                // After the delete, rows fall from 8 to 7. The billed row moves up to index 6, and
                // the former row 6 fills index 5 and becomes the active row.
                Assert.True(Session.PumpUntil(() => !server.Elements("timeEntry").Any(e => (int)e.Attribute("id") == 6)));
                Assert.Equal(7, session.Grid.RowCount);
                Assert.True(Entry(session, 6).IsReadOnly);
                Assert.Equal(7, server.Elements("timeEntry").Count(e => (int)e.Attribute("staff") == 1));
                Assert.Same(Entry(session, 5), view.ActiveRow);
                Assert.Equal(nextMemo, Entry(session, 5).Memo);

                session.Grid.CurrentCell = session.Grid[4, 2];
                Session.Pump();
                // ActiveRow follows the current cell to another row.
                Assert.Same(Entry(session, 2), view.ActiveRow);
            });
        }

        [Fact]
        public void RowHeaderDoubleClickStartsTheTimerAndAnotherPausesIt()
        {
            Ui.Open((server, session) =>
            {
                // A row header double click starts that entry's timer and enables Pause Timer. The
                // poll allows about 100 pumps of 50 ms for elapsed to pass 30 minutes.
                session.DoubleClickRowHeader(1);
                Assert.Equal(TimeEntryTimerState.Play, Entry(session, 1).TimerState);
                Assert.True(session.Item("Pause Timer").Enabled);
                Assert.True(Session.PumpUntil(() => Entry(session, 1).Elapsed > TimeSpan.FromMinutes(30)));

                // Starting row 2 pauses row 1, and a second double click on row 2 pauses it too.
                session.DoubleClickRowHeader(2);
                Assert.Equal(TimeEntryTimerState.Play, Entry(session, 2).TimerState);
                Assert.Equal(TimeEntryTimerState.Pause, Entry(session, 1).TimerState);
                session.DoubleClickRowHeader(2);
                Assert.Equal(TimeEntryTimerState.Pause, Entry(session, 2).TimerState);
            });
        }

        [Fact]
        public void HeaderClickSortsAscendingThenDescendingAndNumbersAsNumbers()
        {
            Ui.Open((server, session) =>
            {
                // With text order, "99" would sort between "1005" and "9999". As a number it must
                // come first.
                Entry(session, 0).Matter = Matter.Parse("99");
                session.ClickHeader(1);
                Assert.Equal(new[] { "99", "1001", "1001", "1002", "1003", "1004", "1005", "9999" }, Enumerable.Range(0, 8).Select(r => Entry(session, r).Matter.Number));

                // A second click on the same header reverses the order and shows a descending
                // glyph.
                session.ClickHeader(1);
                Assert.Equal("9999", Entry(session, 0).Matter.Number);
                Assert.Equal(SortOrder.Descending, session.Grid.Columns[1].HeaderCell.SortGlyphDirection);
            });
        }

        [Fact]
        public void EditMenuActsOnTheCellBeingEditedAndIsDisabledOnReadOnlyCells()
        {
            Ui.Open((server, session) =>
            {
                // Type leaves the memo editor open, so the Edit items act on its text. Cut empties
                // it after Select All, and Paste puts it back.
                session.Type(4, 1, "Letter to the bank");
                Assert.True(session.Item("Cut").Enabled);
                session.Click("Select All");
                session.Click("Cut");
                Assert.Equal(string.Empty, session.Grid.EditingControl.Text);
                session.Click("Paste");
                Assert.Equal("Letter to the bank", session.Grid.EditingControl.Text);

                // On the client cell Cut is disabled.
                session.Grid.CurrentCell = session.Grid[2, 1];
                Session.Pump();
                Assert.False(session.Item("Cut").Enabled);
            });
        }

        [Fact]
        public void RefreshReloadsTheEntriesAndKeepsTheCursorOnItsRow()
        {
            Ui.Open((server, session) =>
            {
                session.Grid.CurrentCell = session.Grid[4, 2];
                Session.Pump();
                TimeEntry before = Entry(session, 2);
                session.Click("Refresh");

                // Refresh binds new objects, so the poll waits for a different object in row 2.
                // The same UUID shows it is the same entry, and the cursor stays on row 2.
                Assert.True(Session.PumpUntil(() => Entry(session, 2) != before));
                Assert.Equal(before.UUIDString, Entry(session, 2).UUIDString);
                Assert.Equal(2, session.Grid.CurrentCellAddress.Y);
            });
        }
    }
}
