using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Leap.Timesheet.Grid
{
    /// <summary>
    /// The grid of a worksheet view. Tab leaves the cell, which commits its edit, and moves on one
    /// cell, or two when CheckTabAgain says the next cell is to be skipped; Tab on the last cell
    /// raises LastCellTabOff instead.
    /// </summary>
    public class TimesheetDataGridView : DataGridView
    {
        /// <summary>
        /// The grid on show.
        /// </summary>
        public static TimesheetDataGridView CurrentGridView { get; set; }

        public event EventHandler LastCellTabOff;

        public Func<int, bool> CheckTabAgain { get; set; }

        internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        bool _focusInEditor;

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
        /// Text columns get the grid's text cells, which raise CellParsing: Mono does not.
        /// </summary>
        protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
        {
            if (IsMono && e.Column.CellTemplate != null && e.Column.CellTemplate.GetType() == typeof(DataGridViewTextBoxCell))
            {
                e.Column.CellTemplate = new TimesheetTextBoxCell { Style = e.Column.CellTemplate.Style };
            }
            base.OnColumnAdded(e);
        }

        /// <summary>
        /// Mono tells the editor its row only after EditingControlShowing, and its combo box editor
        /// starts on its first item: the editor gets its row, and a combo box the cell's value,
        /// before the event.
        /// </summary>
        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            if (IsMono)
            {
                ((IDataGridViewEditingControl)e.Control).EditingControlRowIndex = CurrentCell.RowIndex;
                var comboBox = e.Control as ComboBox;
                if (comboBox != null)
                {
                    comboBox.SelectedItem = CurrentCell.FormattedValue;
                }
            }
            base.OnEditingControlShowing(e);
        }

        /// <summary>
        /// Mono raises no RowHeaderMouseDoubleClick and leaves the current cell where it was: a
        /// double click on a row header makes that row current and raises it.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            HitTestInfo hit = HitTest(e.X, e.Y);
            if (IsMono && hit.Type == DataGridViewHitTestType.RowHeader && ColumnCount > 0)
            {
                CurrentCell = this[CurrentCell == null ? 0 : CurrentCell.ColumnIndex, hit.RowIndex];
                OnRowHeaderMouseDoubleClick(new DataGridViewCellMouseEventArgs(-1, hit.RowIndex, e.X, e.Y, e));
            }
        }

        internal void ParseCell(DataGridViewCellParsingEventArgs e)
        {
            OnCellParsing(e);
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
        /// The framework raises CellEnter for the current cell when the focus comes into the grid
        /// from outside, and Mono does not: the grid raises it when the focus did not come back
        /// from the cell's editor.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            bool fromEditor = _focusInEditor;
            _focusInEditor = false;
            if (IsMono && !fromEditor && CurrentCell != null)
            {
                OnCellEnter(new DataGridViewCellEventArgs(CurrentCell.ColumnIndex, CurrentCell.RowIndex));
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            _focusInEditor = IsCurrentCellInEditMode;
            base.OnLostFocus(e);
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

        /// <summary>
        /// Mono's Escape cancels the edit but leaves the focus in the editor it takes away, where a
        /// click on the grid does not take it back: the grid takes it, as it does elsewhere.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Tab)
            {
                return ProcessTab();
            }
            bool editing = IsCurrentCellInEditMode;
            bool processed = base.ProcessDialogKey(keyData);
            if (IsMono && keyData == Keys.Escape && editing)
            {
                Focus();
            }
            return processed;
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
            PerformOnCellLeave();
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

    /// <summary>
    /// The grid's text cell. On Mono it does what the framework does elsewhere: an edit is parsed
    /// through the grid's CellParsing first, and edited in a control of the cell's EditType (Mono's
    /// text cell keeps a text box of its own, whatever EditType says).
    /// </summary>
    public class TimesheetTextBoxCell : DataGridViewTextBoxCell
    {
        static readonly FieldInfo EditingControl = typeof(DataGridViewTextBoxCell).GetField("editingControl", BindingFlags.NonPublic | BindingFlags.Instance);

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            if (EditingControl != null)
            {
                var control = EditingControl.GetValue(this) as Control;
                if (control == null || control.IsDisposed || control.GetType() != EditType)
                {
                    EditingControl.SetValue(this, Activator.CreateInstance(EditType));
                }
            }
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            var grid = DataGridView as TimesheetDataGridView;
            if (grid != null && TimesheetDataGridView.IsMono)
            {
                var e = new DataGridViewCellParsingEventArgs(RowIndex, ColumnIndex, formattedValue, BoundType, cellStyle);
                grid.ParseCell(e);
                if (e.ParsingApplied)
                {
                    return e.Value;
                }
            }
            return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        /// <summary>
        /// The type of the bound property, which Mono leaves out of ValueType.
        /// </summary>
        Type BoundType
        {
            get
            {
                object item = OwningRow.DataBoundItem;
                PropertyDescriptor property = item == null ? null : TypeDescriptor.GetProperties(item)[OwningColumn.DataPropertyName];
                return property == null ? ValueType : property.PropertyType;
            }
        }
    }
}
