using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The binding source of a grid whose columns come from the model. Its list takes the type of
    /// the first row added, so the grid binds to that type's properties, and it raises ItemChanged
    /// when a bound row changes.
    /// </summary>
    public class BindingSource : System.Windows.Forms.BindingSource
    {
        public event EventHandler<ItemChangedArgs> ItemChanged;

        public BindingSource(DataGridView dataGridView)
        {
            dataGridView.AutoGenerateColumns = false;
        }

        public override int Add(object value)
        {
            if (DataSource == null)
            {
                DataSource = Activator.CreateInstance(typeof(BindingList<>).MakeGenericType(value.GetType()));
            }
            return base.Add(value);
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
