using System;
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

    public class FindButtonTextBoxCell : TimesheetTextBoxCell
    {
        public override Type EditType
        {
            get { return typeof(FindTextBox); }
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

    public class MemoCell : TimesheetTextBoxCell
    {
        public override Type EditType
        {
            get { return typeof(MemoTextBox); }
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
