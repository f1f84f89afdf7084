/*
 * Builds a TimesheetDataGridView, binds it to an ObjectModel.BindingSource, attaches as-you-type
 * spell checking, and routes the grid's events to handlers that subclasses must supply. The
 * constructor captures the current SynchronizationContext, and binding-source callbacks pass it to
 * VisitorUtilities.InvokeHandler with the code that touches the grid. Subclasses fill columns
 * through LoadColumns, which calls their CreateColumn once per Column, and fill rows through
 * LoadRows. Row colors come from each bound IRow, and column width changes are copied back into
 * the Column kept in the grid column's Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Keyoti.RapidSpell;
using Keyoti.RapidSpell.Grid;
using Leap.Timesheet.Grid;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Common;
using System.Drawing;
using System.Linq;

namespace Leap.Timesheet.Shell
{
    public abstract class GridViewController
    {
        readonly ObjectModel.Application _application;
        /// <summary>
        /// Taken from SynchronizationContext.Current on the constructing thread, so it is null if
        /// that thread has no context installed.
        /// </summary>
        protected readonly SynchronizationContext _syncContext;
        protected readonly AutoTextComponent _autoTextComponent;

        readonly DataGridView_AYT_Manager _spellManager;
        readonly RapidSpellAsYouType _spellChecker;

        public TimesheetDataGridView DataGridView { get { return _dataGridView; } }
        protected readonly TimesheetDataGridView _dataGridView;

        protected readonly ObjectModel.BindingSource _bindingSource;

        protected ObjectModel.Application Application { get { return _application; } }

        public GridViewController(ObjectModel.Application application)
        {
            _application = application;
            // The context is captured before any event is wired, so every later handler sees the
            // constructing thread's context.
            this._syncContext = SynchronizationContext.Current;

            this._dataGridView = new TimesheetDataGridView();
            _autoTextComponent = new ObjectModel.AutoTextComponent(application.AutoTextCollection);

            DataGridView.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.DataGridView_CellParsing);
            DataGridView.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.DataGridView_EditingControlShowing);
            DataGridView.LastCellTabOff += DataGridView_LastCellTabOff;
            DataGridView.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellEnter);
            DataGridView.RowPrePaint += DataGridView_RowPrePaint;
            DataGridView.RowHeaderMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.DataGridView_RowHeaderMouseDoubleClick);
            DataGridView.CellPainting += DataGridView_CellPainting;
            DataGridView.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridView_ColumnHeaderMouseClick);
            DataGridView.CellBeginEdit += DataGridView_CellBeginEdit;
            DataGridView.CellEndEdit += DataGridView_CellEndEdit;
            DataGridView.CellLeave += DataGridView_CellLeave;
            DataGridView.SelectionChanged += DataGridView_SelectionChanged;
            DataGridView.ColumnWidthChanged += DataGridView_ColumnWidthChanged;

            // The binding source is given the grid, and its ItemChanged subscription is made
            // before it becomes the DataSource.
            this._bindingSource = new ObjectModel.BindingSource(DataGridView);
            this._bindingSource.ItemChanged += BindingSource_ItemChanged;
            this.DataGridView.DataSource = this._bindingSource;

            // The spell checker reads the main dictionary from the data directory and the user
            // dictionary from the user file path, and offers user words as suggestions.
            this._spellChecker = new RapidSpellAsYouType();
            this._spellChecker.DictFilePath = GeneralUtilities.DataDirectory + "\\main.dict";
            this._spellChecker.UserDictionaryFile = GeneralUtilities.UserFilePath;
            this._spellChecker.IncludeUserDictionaryInSuggestions = true;

            // The manager links the spell checker to this grid so checking follows cell edits.
            this._spellManager = new DataGridView_AYT_Manager();
            this._spellManager.DataGridView = DataGridView;
            this._spellManager.RapidSpellAsYouType = this._spellChecker;
        }

        public abstract void LoadRows();

        /// <summary>
        /// Existing columns are cleared first, so calling this again replaces the layout instead of
        /// appending to it; grid columns follow the list order.
        /// </summary>
        protected void LoadColumns(List<Column> columns)
        {
            DataGridView.Columns.Clear();

            foreach (Column item in columns)
            {                
                DataGridViewColumn column = this.CreateColumn(item);
                DataGridView.Columns.Add(column);
            }
        }

        /// <summary>
        /// Only the row index is range-checked, so columnIndex must already be valid. For example,
        /// with the current cell at (2,5), SelectCell(2,5) does nothing while SelectCell(3,5) moves
        /// there and opens the editor.
        /// </summary>
        protected void SelectCell(int columnIndex, int rowIndex)
        {
            if (rowIndex < DataGridView.Rows.Count && rowIndex>= 0 )
            {
            Point location = DataGridView.CurrentCellAddress;
            if (location.X != columnIndex || DataGridView.CurrentCellAddress.Y != rowIndex)
            {
                // The move happens only when this grid is the one recorded as
                // TimesheetDataGridView.CurrentGridView.
                if (TimesheetDataGridView.CurrentGridView == DataGridView)
                {
                    DataGridView.CurrentCell = DataGridView[columnIndex, rowIndex];
                    // Passing false starts editing without selecting all of the cell's text.
                    DataGridView.BeginEdit(false);
                }
            }
            }
        }

        /// <summary>
        /// The row repaint is handed to InvokeHandler with the captured context rather than run
        /// directly in the event.
        /// </summary>
        protected void BindingSource_ItemChanged(object sender, ItemChangedArgs e)
        {
            System.Action handler = () =>
            {
                RefreshRow(e.Index);
            };
            VisitorUtilities.InvokeHandler(handler, _syncContext);
        }

        /// <summary>
        /// Indexes outside the grid are ignored; with RowCount 5, index 7 or -1 leaves the grid
        /// untouched.
        /// </summary>
        protected void RefreshRow(int index)
        {
            if (index >= 0 && index < DataGridView.RowCount)
            {
                DataGridView.InvalidateRow(index);
            }
        }

        /// <summary>
        /// Clears the binding source through the same InvokeHandler path used for item changes.
        /// </summary>
        protected void BindingSource_Reset(object sender, EventArgs e)
        {
            System.Action handler = () =>
            {
                this._bindingSource.Clear();
            };
            VisitorUtilities.InvokeHandler(handler, _syncContext);
        }

        protected abstract DataGridViewColumn CreateColumn(Column column);

        void DataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // Only columns whose Tag holds a Column have their new width recorded; others are
            // skipped.
            Column column = e.Column.Tag as Column;
            if (column != null)
            {
                column.Width = e.Column.Width;
            }
        }

        /// <summary>
        /// Negative row indexes are skipped, and every bound item must be an IRow because the cast
        /// has no check. Its Color becomes the row's background before each paint.
        /// </summary>
        protected void DataGridView_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                IRow row = (IRow)this._dataGridView.Rows[e.RowIndex].DataBoundItem;
                this.DataGridView.Rows[e.RowIndex].DefaultCellStyle.BackColor = row.Color;
            }
        }

        /// <summary>
        /// All of the abstract handlers below are subscribed in the constructor, so each subclass
        /// must implement every one of them.
        /// </summary>
        protected abstract void DataGridView_SelectionChanged(object sender, EventArgs e);

        protected abstract void DataGridView_CellLeave(object sender, DataGridViewCellEventArgs e);

        protected abstract void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e);

        protected abstract void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e);

        protected abstract void DataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e);

        protected abstract void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e);

        protected abstract void DataGridView_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e);

        protected abstract void DataGridView_CellEnter(object sender, DataGridViewCellEventArgs e);

        protected abstract void DataGridView_LastCellTabOff(object sender, EventArgs e);

        protected abstract void DataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e);

        protected abstract void DataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e);

    }
}
