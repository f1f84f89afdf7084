/*
 * xUnit tests that run the program through Ui.Open, which hands each test a server and a session.
 * Each test switches to the "Cost Recoveries" view and drives the grid with Type, Tab, Press and
 * Click. Results are checked against the bound CostRecovery rows, the grid's current cell, or the
 * costRecovery elements the server holds. Server-side effects are polled with Session.PumpUntil.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Xunit;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The cost recovery view. Columns: 0 Date, 1 Matter, 2 Client, 3 Type, 4 Memo, 5 Quantity,
    /// 6 Amount, 7 Payment Method, 8 Expense Type; row 4 is billed.
    /// </summary>
    public class CostRecoveryGridTests
    {
        /// <summary>
        /// Casts the row's bound item, so a row bound to anything else throws InvalidCastException.
        /// </summary>
        static CostRecovery Row(Session session, int row)
        {
            return (CostRecovery)session.Grid.Rows[row].DataBoundItem;
        }

        [Fact]
        public void TypedMatterResolvesItsClientTabSkipsTheClientAndTabFromTheLastColumnGoesOn()
        {
            Ui.Open((server, session) =>
            {
                session.Click("Cost Recoveries");
                // Entering matter 1005 and tabbing fills the Client column (2) and moves straight
                // to Type (3).
                session.Type(1, 1, "1005");
                session.Tab();
                Assert.Equal("George Evans", session.Grid[2, 1].FormattedValue);
                Assert.Equal(3, session.Grid.CurrentCell.ColumnIndex);

                // Tab from the last column (8) of row 1 wraps to column 0 of row 2.
                session.Grid.CurrentCell = session.Grid[8, 1];
                Session.Pump();
                session.Tab();
                Assert.Equal(new System.Drawing.Point(0, 2), session.Grid.CurrentCellAddress);
            });
        }

        [Fact]
        public void TypeFindQuantityAmountAndPaymentMethodAreReadFromWhatIsTyped()
        {
            Ui.Open((server, session) =>
            {
                session.Click("Cost Recoveries");
                // The partial text "trav" followed by F3 resolves to the task coded TRV.
                session.Type(3, 0, "trav");
                session.Press(Keys.F3);
                Assert.Equal("TRV", Row(session, 0).Task.Code);

                // An empty quantity reads as 0.
                session.Type(5, 0, "");
                session.Tab();
                Assert.Equal(0, Row(session, 0).Quantity);
                session.Type(6, 0, "7.5");
                session.Tab();
                Assert.Equal("7.50", session.Grid[6, 0].FormattedValue);
                session.Type(7, 0, "cHEQUE");
                session.Tab();
                // "cHEQUE" matches the single "Cheque" payment method regardless of case.
                Assert.Same(PaymentMethod.All.Single(p => p.Name == "Cheque"), Row(session, 0).PaymentMethod);
            });
        }

        [Fact]
        public void AmountSortsAsANumber()
        {
            Ui.Open((server, session) =>
            {
                session.Click("Cost Recoveries");
                session.ClickHeader(6);
                // Sorted as text the order would be 100, 12, 125.5, 25, 5, so this checks numeric
                // ascending order.
                Assert.Equal(new[] { 5m, 12m, 25m, 100m, 125.5m }, Enumerable.Range(0, 5).Select(r => Row(session, r).Amount));
            });
        }

        [Fact]
        public void PersonalIsRefusedOnATypeThatDoesNotAllowIt()
        {
            Ui.Open((server, session) =>
            {
                session.Click("Cost Recoveries");
                Action<int, string> choose = (row, expenseType) =>
                {
                    session.Grid.CurrentCell = session.Grid[8, row];
                    session.Grid.BeginEdit(false);
                    Session.Pump();
                    ((ComboBox)session.Grid.EditingControl).SelectedItem = expenseType;
                    session.Tab();
                };
                // Row 2's type refuses Personal, so the value stays Office. Row 3 is set to Office
                // first, so that the switch to Personal is a real change.
                choose(2, "Personal");
                Assert.Equal(ExpenseType.Office, Row(session, 2).PersonalExpense);

                choose(3, "Office");
                choose(3, "Personal");
                Assert.Equal(ExpenseType.Personal, Row(session, 3).PersonalExpense);
            });
        }

        [Fact]
        public void TabOffTheLastCellAddsACostRecoveryThatIsSavedWhenLeftAndDeletedAfterEscape()
        {
            Ui.Open((server, session) =>
            {
                session.Click("Cost Recoveries");
                // Tab from the last cell of the last row (4) adds row 5, grows RowCount from 5 to
                // 6, and lands on Matter (column 1) rather than Date.
                session.Grid.CurrentCell = session.Grid[8, 4];
                Session.Pump();
                session.Tab();
                Assert.Equal(6, session.Grid.RowCount);
                Assert.Equal(new System.Drawing.Point(1, 5), session.Grid.CurrentCellAddress);

                session.Type(1, 5, "1006");
                session.Type(4, 5, "Company search");
                // Editing row 0 leaves row 5, which is what sends the new cost recovery to the
                // server.
                session.Type(4, 0, "Copies of the trust deed");
                Assert.True(Session.PumpUntil(() => server.Elements("costRecovery").Any(e => (string)e.Attribute("memo") == "Company search")));

                session.Type(4, 5, "Company search");
                // Escape ends the edit before Delete, and the deletion must reach the server and
                // bring the grid back to 5 rows.
                session.Press(Keys.Escape);
                session.Click("Delete");
                Assert.True(Session.PumpUntil(() => !server.Elements("costRecovery").Any(e => (string)e.Attribute("memo") == "Company search")));
                Assert.Equal(5, session.Grid.RowCount);

                session.Grid.CurrentCell = session.Grid[4, 1];
                Session.Pump();
                // After the delete, moving to row 1 must make it the view's ActiveRow again.
                Assert.Same(Row(session, 1), session.Application.CostRecoveryGridView.ActiveRow);
            });
        }

        [Fact]
        public void EditMenuActsOnTheCellBeingEdited()
        {
            Ui.Open((server, session) =>
            {
                session.Click("Cost Recoveries");
                session.Type(4, 0, "Courier");
                // Select All and Cut act on the editing control's text, leaving it empty.
                session.Click("Select All");
                session.Click("Cut");
                Assert.Equal(string.Empty, session.Grid.EditingControl.Text);
            });
        }
    }
}

