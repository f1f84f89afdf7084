using System;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Event arguments carrying one value.
    /// </summary>
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    /// <summary>
    /// Raised by the binding source when a bound item changes.
    /// </summary>
    public class ItemChangedArgs : EventArgs
    {
        public ItemChangedArgs(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}

namespace Leap.Timesheet.ObjectModel.Events
{
    /// <summary>
    /// The edit menu commands that act on the text of the cell being edited.
    /// </summary>
    public enum EditTextMethod
    {
        Undo,
        Cut,
        Copy,
        Paste,
        SelectAll
    }

    /// <summary>
    /// Arguments of a view's EditSelectedCellText event.
    /// </summary>
    public class EditTextArgs : EventArgs
    {
        public EditTextArgs(EditTextMethod method)
        {
            Method = method;
        }

        public EditTextMethod Method { get; private set; }
    }
}
