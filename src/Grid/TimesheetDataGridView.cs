using System;
using System.Windows.Forms;

namespace Leap.Timesheet.Grid
{
    /// <summary>
    /// The grid of a worksheet view. Tab commits the edit and moves on one cell, or two when
    /// CheckTabAgain says the next cell is to be skipped; Tab on the last cell raises
    /// LastCellTabOff instead.
    /// </summary>
    public class TimesheetDataGridView : DataGridView
    {
        /// <summary>
        /// The grid on show.
        /// </summary>
        public static TimesheetDataGridView CurrentGridView { get; set; }

        public event EventHandler LastCellTabOff;

        public Func<int, bool> CheckTabAgain { get; set; }

        static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        bool _entering;

        public TimesheetDataGridView()
        {
            Dock = DockStyle.Fill;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersWidth = 24;
            // The controllers call Invoke on the grid at once, which needs its window handle.
            CreateHandle();
        }

        /// <summary>
        /// Mono hands every cell of a column the style object of the column's template: a cell
        /// gets its own copy before it is painted, so a style set on one cell stays on that cell.
        /// </summary>
        protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
        {
            foreach (DataGridViewCell cell in Rows[e.RowIndex].Cells)
            {
                if (cell.HasStyle && cell.Style == cell.OwningColumn.CellTemplate.Style)
                {
                    cell.Style = new DataGridViewCellStyle(cell.Style);
                }
            }
            base.OnRowPrePaint(e);
        }

        /// <summary>
        /// The framework raises CellEnter for the current cell when the focus enters the grid, and
        /// Mono does not: the grid raises it once the focus has arrived.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            _entering = IsMono;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (_entering && CurrentCell != null)
            {
                _entering = false;
                OnCellEnter(new DataGridViewCellEventArgs(CurrentCell.ColumnIndex, CurrentCell.RowIndex));
            }
        }

        /// <summary>
        /// Raises CellLeave for the current cell and commits its edit.
        /// </summary>
        public void PerformOnCellLeave()
        {
            if (CurrentCell != null)
            {
                OnCellLeave(new DataGridViewCellEventArgs(CurrentCell.ColumnIndex, CurrentCell.RowIndex));
                EndEdit();
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            return keyData == Keys.Tab ? ProcessTab() : base.ProcessDialogKey(keyData);
        }

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            return e.KeyData == Keys.Tab ? ProcessTab() : base.ProcessDataGridViewKey(e);
        }

        bool ProcessTab()
        {
            if (CurrentCell == null)
            {
                return false;
            }
            EndEdit();
            int column = CurrentCell.ColumnIndex;
            int row = CurrentCell.RowIndex;
            if (column == ColumnCount - 1 && row == RowCount - 1)
            {
                if (LastCellTabOff != null)
                {
                    LastCellTabOff(this, EventArgs.Empty);
                }
                return true;
            }
            bool again = CheckTabAgain != null && CheckTabAgain(column);
            MoveNext();
            if (again)
            {
                MoveNext();
            }
            return true;
        }

        void MoveNext()
        {
            int column = CurrentCell.ColumnIndex + 1;
            int row = CurrentCell.RowIndex;
            if (column == ColumnCount)
            {
                if (row == RowCount - 1)
                {
                    return;
                }
                column = 0;
                row++;
            }
            CurrentCell = this[column, row];
        }
    }
}
