using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The binding source of a grid whose columns come from the model. Its list takes the type of
    /// the first row added, and it raises ItemChanged when a bound row changes.
    /// </summary>
    public class BindingSource : System.Windows.Forms.BindingSource
    {
        readonly DataGridView _dataGridView;

        public event EventHandler<ItemChangedArgs> ItemChanged;

        public BindingSource(DataGridView dataGridView)
        {
            _dataGridView = dataGridView;
            _dataGridView.AutoGenerateColumns = false;
        }

        /// <summary>
        /// The first row types the list; the grid then binds again, so its columns find the
        /// properties of that type.
        /// </summary>
        public override int Add(object value)
        {
            if (DataSource == null)
            {
                DataSource = Activator.CreateInstance(typeof(BindingList<>).MakeGenericType(value.GetType()));
                if (_dataGridView.DataSource == this)
                {
                    _dataGridView.DataSource = null;
                    _dataGridView.DataSource = this;
                }
            }
            return base.Add(value);
        }

        /// <summary>
        /// Mono moves the current cell off a removed row after the item has left the list but
        /// before its row leaves the grid, so the cell it enters, and edits, shows the item after
        /// the one it stands for: the grid leaves the row first, and enters the row that takes its
        /// place once it is gone.
        /// </summary>
        public override void Remove(object value)
        {
            DataGridViewCell current = _dataGridView.CurrentCell;
            if (!Grid.TimesheetDataGridView.IsMono || current == null || current.OwningRow.DataBoundItem != value)
            {
                base.Remove(value);
                return;
            }
            int column = current.ColumnIndex;
            int row = current.RowIndex;
            _dataGridView.CurrentCell = null;
            base.Remove(value);
            if (_dataGridView.RowCount > 0)
            {
                _dataGridView.CurrentCell = _dataGridView[column, Math.Min(row, _dataGridView.RowCount - 1)];
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            if (e.ListChangedType == ListChangedType.ItemChanged && ItemChanged != null)
            {
                ItemChanged(this, new ItemChangedArgs(e.NewIndex));
            }
        }
    }
}
