using System;
using System.Reflection;
using System.Windows.Forms;
using Leap.Timesheet.Grid;

namespace Leap.Timesheet.Common.Controls
{
    /// <summary>
    /// A text column edited in a FindTextBox.
    /// </summary>
    public class FindButtonTextBoxColumn : DataGridViewColumn
    {
        public FindButtonTextBoxColumn() : base(new FindButtonTextBoxCell())
        {
        }
    }

    public class FindButtonTextBoxCell : ParsingTextBoxCell
    {
        public override Type EditType
        {
            get { return typeof(FindTextBox); }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            EditingControls.Attach(this);
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }
    }

    /// <summary>
    /// Mono's text box cell edits in a control of its own, whatever its EditType says: the cell is
    /// handed a control of its EditType before it is edited. Elsewhere EditType is used as it is.
    /// </summary>
    internal static class EditingControls
    {
        static readonly FieldInfo EditingControl = typeof(DataGridViewTextBoxCell).GetField("editingControl", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Attach(DataGridViewTextBoxCell cell)
        {
            if (EditingControl == null)
            {
                return;
            }
            var control = EditingControl.GetValue(cell) as Control;
            if (control == null || control.IsDisposed || control.GetType() != cell.EditType)
            {
                EditingControl.SetValue(cell, Activator.CreateInstance(cell.EditType));
            }
        }
    }

    /// <summary>
    /// The editor of a find column: a text box with a small find button; the button or F3 raises
    /// Find, and the cell then shows what was found.
    /// </summary>
    public class FindTextBox : DataGridViewTextBoxEditingControl
    {
        public event EventHandler Find;

        public FindTextBox()
        {
            BorderStyle = BorderStyle.None;
            var button = new System.Windows.Forms.Button { Text = "...", Dock = DockStyle.Right, Width = 20, Cursor = Cursors.Default, TabStop = false };
            button.Click += (sender, e) => OnFind();
            Controls.Add(button);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F3)
            {
                OnFind();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        void OnFind()
        {
            if (Find != null)
            {
                Find(this, EventArgs.Empty);
            }
            if (EditingControlDataGridView != null)
            {
                EditingControlDataGridView.RefreshEdit();
            }
        }
    }

    /// <summary>
    /// A text column edited in a MemoTextBox.
    /// </summary>
    public class MemoColumn : DataGridViewColumn
    {
        public MemoColumn() : base(new MemoCell())
        {
        }
    }

    public class MemoCell : ParsingTextBoxCell
    {
        public override Type EditType
        {
            get { return typeof(MemoTextBox); }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            EditingControls.Attach(this);
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }
    }

    /// <summary>
    /// The editor of a memo column.
    /// </summary>
    public class MemoTextBox : DataGridViewTextBoxEditingControl
    {
        public MemoTextBox()
        {
            BorderStyle = BorderStyle.None;
        }
    }
}
