/*
 * Connects the cost-recovery grid model, taken from the worksheet, to a WinForms DataGridView
 * through the base controller's binding source. Model events for columns and rows are run through
 * VisitorUtilities.InvokeHandler with _syncContext and then applied to _bindingSource or to the
 * grid's column collection. Before a reload, the current row's UUIDString and column index are
 * stored, so LoadRowsImpl can put the current cell back after the rows are added again. Grid
 * events set the active row and column, convert typed text to model types, sort on header clicks
 * through RowComparer, and attach editing controls. The attached text box becomes the target of
 * the edit-menu commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.Common;
using Leap.Timesheet.Common.Controls;
using Leap.Timesheet.Grid;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Events;
using Application = Leap.Timesheet.ObjectModel.Application;
using TimesheetDataGridView = Leap.Timesheet.Grid.TimesheetDataGridView;

namespace Leap.Timesheet.Shell
{
    public class CostRecoveryGridViewController : GridViewController
    {
        /// <summary>
        /// Model-side grid view whose column and row events drive this controller; all of its
        /// subscriptions are made in the constructor.
        /// </summary>
        private readonly CostRecoveryGridView _gridView;
        private readonly Application _application;
        private readonly Worksheet _worksheet;

        /// <summary>
        /// Set only while LoadRowsImpl rebuilds the binding source. The RowAdded and RowRemoved
        /// handlers do nothing while it is true, so a reload is not changed by them.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Text box of the current editing control, captured in DataGridView_EditingControlShowing.
        /// Cut, copy, paste, select all and undo act on it. It is null when the editor is not a
        /// text box, and then those commands do nothing.
        /// </summary>
        private TextBox _currentTextBox;
        /// <summary>
        /// Row index of the combo box editing control, recorded when that control is shown. It is
        /// -1 for any other editor, which makes cb_SelectedValueChanged ignore all changes.
        /// </summary>
        private int _personalExpenseCurrentRowIndex = -1;
        /// <summary>
        /// Tracks keyboard focus through GotFocus and LostFocus; DataGridView_CellEnter ignores
        /// cell entries while it is false.
        /// </summary>
        private bool _isFocused;
        /// <summary>
        /// True when the last entered column was a Client column; CheckTabAgain only answers true
        /// while it is set.
        /// </summary>
        private bool _checkMatter;
        /// <summary>
        /// Identity of the current row, saved before a reload so LoadRowsImpl can find the same
        /// record again even if its index moved after a sort.
        /// </summary>
        private string _currentRowUUID;
        /// <summary>
        /// Column of the current cell saved with _currentRowUUID. It is reused unchanged after a
        /// reload.
        /// </summary>
        private int _currentColumnIndex;

        /// <summary>
        /// Subscribes to the model's events first, then builds the columns and rows from the
        /// model's current state.
        /// </summary>
        public CostRecoveryGridViewController(Application application, Worksheet worksheet)
            : base(application)
        {
            _application = application;
            _worksheet = worksheet;
            _gridView = worksheet.WorksheetGridViews.CostRecoveryGrid;

            _gridView.ColumnsCleared += CostRecoveryGridView_ColumnsCleared;
            _gridView.ColumnAdded += CostRecoveryGridView_ColumnAdded;
            _gridView.RowsLoaded += CostRecoveryGridView_RowsLoaded;
            _gridView.RowRefreshed += CostRecoveryGridView_RowRefreshed;
            _gridView.RowFocused += CostRecoveryGridView_RowFocused;
            _gridView.RowAdded += CostRecoveryGridView_RowAdded;
            _gridView.ColumnFocused += CostRecoveryGridView_ColumnFocused;
            _gridView.RowRemoved += CostRecoveryGridView_RowRemoved;
            _gridView.Activated += CostRecoveryGridView_Activated;
            _gridView.EditSelectedCellText += CostRecoveryGridView_EditSelectedCellText;

            LoadColumns(application.CostRecoveryColumns.ToList());

            // Rebuilds the grid columns each time the application's cost-recovery column list
            // raises Loaded.
            application.CostRecoveryColumns.Loaded += (sender, e) =>
                                                          {
                                                              LoadColumns(application.CostRecoveryColumns.ToList());
                                                          };

            DataGridView.GotFocus += DataGridView_GotFocus;
            DataGridView.LostFocus += DataGridView_LostFocus;

            _gridView.Leave += ViewGrid_Leave;
            application.Worksheets.WorksheetLeave += HandleWorkSheetLeave;
            // The model calls this delegate when it needs the records behind the cells the user
            // has selected.
            _gridView.NotifyGetSelectedCostRecoveries = GetSelectedCostRecoveries;
            LoadRows();
        }

        /// <summary>
        /// Saves the current row UUID and column when the grid loses focus, so a later reload
        /// reselects the same cell. If the bound item is null, the UUID saved earlier is kept.
        /// </summary>
        private void ViewGrid_Leave(object sender, EventArgs e)
        {
            if (DataGridView.Rows == null || DataGridView.CurrentCell == null)
            {
                return;
            }

            var currentRow = (CostRecovery)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;

            _currentColumnIndex = DataGridView.CurrentCell.ColumnIndex;
            if (currentRow != null)
            {
                _currentRowUUID = currentRow.UUIDString;
            }
        }

        /// <summary>
        /// Returns the bound item of each row that has at least one selected cell. Each row appears
        /// once, in ascending row order; selected cells in rows 3, 1 and 3 give the items of rows 1
        /// and 3. An item that is not an IRow becomes a null entry.
        /// </summary>
        private List<IRow> GetSelectedCostRecoveries()
        {
            if (DataGridView.SelectedCells == null || DataGridView.SelectedCells.Count == 0)
            {
                return new List<IRow>();
            }

            var rowIndices = (from DataGridViewCell c in DataGridView.SelectedCells select c.RowIndex).Distinct().OrderBy(r => r);

            return (from i in rowIndices
                    select DataGridView.Rows[i].DataBoundItem as IRow).ToList();
        }

        /// <summary>
        /// Saves the same position as ViewGrid_Leave when a worksheet is left. The only worksheets
        /// skipped are staff worksheets other than this controller's own; any non-staff worksheet
        /// also causes the save.
        /// </summary>
        private void HandleWorkSheetLeave(object sender, DataEventArgs<Worksheet> e)
        {
            Worksheet worksheet = e.Data;

            if (worksheet is WorksheetStaff && worksheet != _worksheet)
            {
                return;
            }

            if (DataGridView.Rows == null || DataGridView.CurrentCell == null)
            {
                return;
            }

            var currentRow = (CostRecovery)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;

            _currentColumnIndex = DataGridView.CurrentCell.ColumnIndex;
            if (currentRow != null)
            {
                _currentRowUUID = currentRow.UUIDString;
            }
        }

        /// <summary>
        /// Passed to DataGridView.CheckTabAgain on focus. It returns true only if the last entered
        /// column was Client, the column after columnIndex is also a Client column, and the current
        /// cell already holds a Matter with a positive Id. With five columns, index 2 checks column
        /// 3, and index 4 returns false.
        /// </summary>
        private bool CheckTabAgain(int columnIndex)
        {
            if (Application.CostRecoveryColumns == null)
            {
                return false;
            }
            // Rejects indices outside the column list and the last column, which has no next one.
            if (columnIndex < 0 || columnIndex >= Application.CostRecoveryColumns.Count - 1)
            {
                return false;
            }

            Column nextColumn = Application.CostRecoveryColumns[columnIndex + 1];
            if (nextColumn == null)
            {
                return false;
            }

            if (!_checkMatter || nextColumn.ColumnType != ColumnType.Client)
            {
                return false;
            }

            // CellParsing turns typed text into a Matter, so this holds a Matter only after the
            // cell's value has been parsed.
            Matter matter = DataGridView.CurrentCell.Value as Matter;
            return matter != null && matter.Id > 0;
        }

        private void DataGridView_GotFocus(object sender, EventArgs e)
        {
            // Set again each time the grid gains focus, which points the grid's tab check at this
            // controller.
            DataGridView.CheckTabAgain = CheckTabAgain;
            _isFocused = true;
        }

        private void DataGridView_LostFocus(object sender, EventArgs e)
        {
            _isFocused = false;
        }

        public override void LoadRows()
        {
            // Runs the reload through _syncContext, so the binding source is changed on the
            // context the handlers use.
            VisitorUtilities.InvokeHandler(LoadRowsImpl, _syncContext);
        }

        /// <summary>
        /// Rebuilds the binding source from the model rows, then makes the row with the saved UUID
        /// current. Rows that are not CostRecovery are skipped and not counted. So for model rows
        /// [A, X, B], where X is another type and B has the saved UUID, B gets index 1. If no row
        /// matches, rowIndex stays 0 and the first row becomes current.
        /// </summary>
        private void LoadRowsImpl()
        {
            _isLoading = true;
            int rowIndex = 0;
            try
            {
                int n = 0;
                _bindingSource.Clear();
                // Iterates over a copy, so any change to the model's list during the adds cannot
                // disturb the enumeration.
                var rows = new List<IRow>(Application.CostRecoveryGridView.Rows);
                foreach (IRow row in rows)
                {

                    var cr = row as CostRecovery;
                    if (cr != null)
                    {
                        _bindingSource.Add(cr);
                        if (cr.UUIDString == _currentRowUUID)
                        {
                            rowIndex = n;
                        }
                        n++;
                    }
                }
            }
            finally
            {
                // Cleared in finally, so a failed add cannot leave row events suppressed for good.
                _isLoading = false;
            }
            try
            {
                // Only the row index is checked. _currentColumnIndex is used as it was saved, so
                // an out-of-range value ends in the catch below along with the row case.
                if (DataGridView.Rows.Count > 0 && rowIndex < DataGridView.Rows.Count)
                {
                    DataGridView.CurrentCell = DataGridView[_currentColumnIndex, rowIndex];
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                //// in certain instances, DataGridView.Rows may still be loading. this try-catch statement handles specifically that instance
                //// will throw System.ArgumentOutOfRangeException {"Value must be positive and below the number of items in the list.}
            }
        }

        /// <summary>
        /// Maps each model column type to a WinForms column and stores the model Column in Tag.
        /// CellEnter, EditingControlShowing and comboBox_SelectedValueChanged read it back from
        /// there. Client, Matter and Task columns all use FindButtonTextBoxColumn.
        /// </summary>
        protected override DataGridViewColumn CreateColumn(Column column)
        {
            DataGridViewColumn dgvc;

            switch (column.ColumnType)
            {
                case ColumnType.Memo:
                    dgvc = new MemoColumn();
                    break;
                case ColumnType.Client:
                    dgvc = new FindButtonTextBoxColumn();
                    break;
                case ColumnType.Matter:
                    dgvc = new FindButtonTextBoxColumn();
                    break;
                case ColumnType.Task:
                    dgvc = new FindButtonTextBoxColumn();
                    break;
                case ColumnType.ComboBox:
                    dgvc = new DataGridViewComboBoxColumn();
                    var dataComboBoxColumn = (ComboBoxColumn)column;
                    var dataGridViewComboBoxColumn = (DataGridViewComboBoxColumn)dgvc;
                    // DisplayStyle Nothing draws the cell as plain text and shows no drop-down
                    // button until the cell is edited.
                    dataGridViewComboBoxColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    dataGridViewComboBoxColumn.DataPropertyName = column.PropertyName;
                    dataGridViewComboBoxColumn.DataSource = dataComboBoxColumn.DataSource;
                    break;
                case ColumnType.CostRecoveryComboBox:
                    dgvc = new DataGridViewComboBoxColumn();
                    var costRecoveryComboBoxColumn = (CostRecoveryComboBoxColumn)column;
                    var costRecoveryDataGridViewComboBoxColumn = (DataGridViewComboBoxColumn)dgvc;
                    costRecoveryDataGridViewComboBoxColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    costRecoveryDataGridViewComboBoxColumn.DataPropertyName = column.PropertyName;
                    costRecoveryDataGridViewComboBoxColumn.DataSource = costRecoveryComboBoxColumn.DataSource;
                    break;
                case ColumnType.Boolean:
                    var checkBoxColumn = new DataGridViewCheckBoxColumn();
                    // Read-only check boxes are drawn flat and grey so they look different from
                    // editable ones.
                    if (column.IsReadOnly)
                    {
                        checkBoxColumn.FlatStyle = FlatStyle.Flat;
                        checkBoxColumn.CellTemplate.Style.ForeColor = Color.Gray;
                    }
                    dgvc = checkBoxColumn;
                    break;
                case ColumnType.Time:
                case ColumnType.Currency:
                    dgvc = new DataGridViewTextBoxColumn();
                    // Time and currency values are right-aligned so their digits line up.
                    dgvc.CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    break;
                default:
                    dgvc = new DataGridViewTextBoxColumn();
                    break;
            }

            // The common settings are applied after the switch, so every column type gets them;
            // for the combo box types DataPropertyName is set a second time with the same value.
            dgvc.Tag = column;
            dgvc.Name = column.Key;
            dgvc.Width = column.Width;
            dgvc.Resizable = DataGridViewTriState.True;
            dgvc.HeaderText = column.HeaderText;
            // Programmatic sort mode stops the grid from sorting itself;
            // DataGridView_ColumnHeaderMouseClick sorts the model and sets the sort glyph.
            dgvc.SortMode = DataGridViewColumnSortMode.Programmatic;
            dgvc.ReadOnly = column.IsReadOnly;
            dgvc.DataPropertyName = column.PropertyName;
            if (column.HasFormatting)
            {
                dgvc.CellTemplate.Style.Format = column.Format;
            }

            return dgvc;
        }

        void CostRecoveryGridView_Activated(object sender, EventArgs e)
        {
            // Brings the grid forward and disables the edit menu until an editing control turns it
            // back on.
            DataGridView.BringToFront();

            Application.ChangeEditMenuStatus(false);
        }

        void CostRecoveryGridView_RowRemoved(object sender, DataEventArgs<IRow> e)
        {
            // Ignored during a reload, because LoadRowsImpl rebuilds the whole binding source from
            // the model anyway.
            VisitorUtilities.InvokeHandler(
                () =>
                {
                    if (!_isLoading)
                    {
                        _bindingSource.Remove((CostRecovery)e.Data);
                    }
                }, _syncContext);
        }

        void CostRecoveryGridView_ColumnFocused(object sender, DataEventArgs<int> e)
        {
            if (DataGridView.CurrentRow == null)
            {
                return;
            }
            // e.Data is a column index; the current row is kept and only the column changes.
            VisitorUtilities.InvokeHandler(() => SelectCell(e.Data, DataGridView.CurrentRow.Index), _syncContext);
        }

        void CostRecoveryGridView_RowAdded(object sender, DataEventArgs<IRow> e)
        {
            VisitorUtilities.InvokeHandler(
                () =>
                {
                    if (!_isLoading)
                    {
                        // The Contains check keeps a record that is already bound from showing
                        // twice.
                        if (!_bindingSource.Contains((CostRecovery)e.Data))
                        {
                            _bindingSource.Add((CostRecovery)e.Data);
                        }
                    }
                }, _syncContext);
        }

        void CostRecoveryGridView_RowFocused(object sender, DataEventArgs<IRow> e)
        {
            VisitorUtilities.InvokeHandler(
                 () => SelectCell(DataGridView.CurrentCellAddress.X, _bindingSource.IndexOf((CostRecovery)e.Data)), _syncContext);
        }

        void CostRecoveryGridView_RowRefreshed(object sender, DataEventArgs<IRow> e)
        {
            VisitorUtilities.InvokeHandler(
                () => RefreshRow(_bindingSource.IndexOf((CostRecovery)e.Data)), _syncContext);
        }

        /// <summary>
        /// Captures the current position before the reload.
        /// </summary>
        void CostRecoveryGridView_RowsLoaded(object sender, EventArgs e)
        {
            if (DataGridView.Rows != null && DataGridView.CurrentCell != null)
            {
                _currentColumnIndex = DataGridView.CurrentCell.ColumnIndex;

                // Checks that the current row index is still valid before reading its item; the
                // position saved here is used by the LoadRows call below.
                if (DataGridView.Rows.Count > DataGridView.CurrentCell.RowIndex)
                {
                    var currentRow = (CostRecovery)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;

                    if (currentRow != null)
                    {
                        _currentRowUUID = currentRow.UUIDString;
                    }
                }
            }
            LoadRows();
        }

        void CostRecoveryGridView_ColumnAdded(object sender, DataEventArgs<Column> e)
        {
            // Appends at the end, so grid column indexes follow the order of the events. The
            // header click handler assumes these indexes match the positions in
            // CostRecoveryColumns.
            DataGridViewColumn dgvc = CreateColumn(e.Data);

            DataGridView.Columns.Add(dgvc);
        }

        void CostRecoveryGridView_ColumnsCleared(object sender, EventArgs e)
        {
            DataGridView.Columns.Clear();
        }

        protected override void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
        }

        protected override void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }

        #region Event Handler for DataGridView

        protected override void DataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores cell entries unless the cost-recovery view is selected, the grid has focus,
            // and this controller's worksheet is the active one.
            if (!Application.CostRecoveryGridView.IsSelected || !_isFocused)
            {
                return;
            }

            if (Application.Worksheets.ActiveWorksheet != _worksheet)
            {
                return;
            }

            // The bypass flags work once: a single entry with either flag set skips processing and
            // clears both flags.
            if (!Application.CostRecoveryGridView.ByPassCellEnter && !Application.Worksheets.ActiveWorksheet.ByPassCellEnter)
            {
                ProcessDataGridView_CellEnter(e.RowIndex, e.ColumnIndex);
            }
            else
            {
                Application.CostRecoveryGridView.ByPassCellEnter = false;
                Application.Worksheets.ActiveWorksheet.ByPassCellEnter = false;
            }
        }

        /// <summary>
        /// Makes the entered row and column the model's active ones, then starts editing. Nothing
        /// happens while a cost recovery is being added, or when the row has no IRow bound to it.
        /// </summary>
        protected void ProcessDataGridView_CellEnter(int rowIndex, int columnIndex)
        {
            DataGridViewRow dgvr = DataGridView.Rows[rowIndex];

            if (!string.IsNullOrEmpty(Application.UserAddingCostRecovery))
            {
                LogHelper.LogInfo(string.Format(
                    "Bypassed Enter Cell - Adding CR Row: {0} : {1} : {2}",
                    rowIndex,
                    columnIndex,
                    DataGridView.Rows.Count));
                return;
            }

            if (dgvr.DataBoundItem == null)
            {
                return;
            }

            var row = dgvr.DataBoundItem as IRow;

            if (row == null)
            {
                LogHelper.LogInfo(string.Format(
                    "Bypassed Enter Cell - Empty Active Roll (CR): {0} : {1} : {2}",
                    rowIndex,
                    columnIndex,
                    DataGridView.Rows.Count));
                return;
            }

            if (Application.CostRecoveryGridView.ActiveRow != null)
            {
                var lastActiveRow = Application.CostRecoveryGridView.ActiveRow as CostRecovery;
                string currentRowId;

                var currentRow = row as CostRecovery;
                if (currentRow != null)
                {
                    currentRowId = currentRow.UUIDString;
                }
                else
                {
                    currentRowId = string.Empty;
                }
                // When the user moves away from a dirty record to a different one, that record is
                // marked WaitingForResponse. Staying on the same record leaves it as it is. A
                // non-CostRecovery row compares as an empty id.
                if (lastActiveRow != null && lastActiveRow.IsDirty)
                {
                    if (lastActiveRow.UUIDString != currentRowId)
                    {
                        lastActiveRow.WaitingForResponse = true;
                    }
                }
            }

            Application.CostRecoveryGridView.ActiveRow = row;

            var column = (Column)DataGridView.Columns[columnIndex].Tag;
            Application.CostRecoveryGridView.ActiveColumn = column;
            
            if (column != null)
            {
                // Remembered for CheckTabAgain, which runs when the user tabs out of this cell.
                _checkMatter = column.ColumnType == ColumnType.Client;

                if (!column.IsReadOnly)
                {
                    // Editable columns marked HighlightWhenEntered start editing with all text
                    // selected; every other case starts editing without selecting the text.
                    if (column.HighlightWhenEntered)
                    {
                        _dataGridView.BeginEdit(true);
                        return;
                    }
                }
                else
                {
                    // Read-only columns disable the edit menu, since there is no text to change.
                    Application.ChangeEditMenuStatus(false);
                }
                _dataGridView.BeginEdit(false);
            }
            else
            {
                _dataGridView.BeginEdit(false);
            }
        }

        /// <summary>
        /// Detaches the auto-text component when leaving a memo column, then commits the edit. Any
        /// error is logged and not rethrown, so leaving a cell is never blocked.
        /// </summary>
        protected override void DataGridView_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (Application.CostRecoveryActiveColumn != null && Application.CostRecoveryActiveColumn.ColumnType == ColumnType.Memo)
                {
                    _autoTextComponent.TextComponent = null;
                }
                _dataGridView.EndEdit();
            }
            catch (Exception ex)
            {
                LogHelper.LogError("CostRecoveryGreidView: DataGridView_CellLeave", ex);
            }
        }

        protected override void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
        }

        /// <summary>
        /// Converts the text typed into a cell into the model type the column is bound to. Types
        /// that are not handled are left to the grid's default parsing.
        /// </summary>
        protected override void DataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            if (e.DesiredType.Equals(typeof(Matter)))
            {
                e.Value = Matter.Parse((string)e.Value);
                e.ParsingApplied = true;
            }
            else if (e.DesiredType.Equals(typeof(Task)))
            {
                var task = Task.Parse((string)e.Value);
                if (Task.IsNullOrEmpty(task))
                {
                    // An empty or unparsed task is replaced with the result of FindTask called
                    // with empty arguments.
                    task = Application.FindProvider.FindTask(null, Task.Empty, string.Empty);
                }
                e.Value = task;
                e.ParsingApplied = true;
            }
            else if (e.DesiredType.Equals(typeof(PaymentMethod)))
            {
                e.Value = PaymentMethod.Parse((string)e.Value);
                e.ParsingApplied = true;
            }
            else if (e.DesiredType.Equals(typeof(TimeSpan)))
            {
                try
                {
                    if (!string.IsNullOrEmpty(e.Value.ToString()))
                    {
                        // Text is read as decimal hours and rounded to whole minutes. For example,
                        // "1.5" gives 90 minutes and "0.25" gives 15; text that is not a number
                        // falls into the catch and leaves parsing to the grid.
                        decimal hours = Convert.ToDecimal(e.Value);
                        int minutes = Convert.ToInt32(hours * 60);
                        e.Value = new TimeSpan(0, minutes, 0);
                    }
                    else
                    {
                        e.Value = new TimeSpan(0, 0, 0);
                    }
                    e.ParsingApplied = true;
                }
                catch
                {
                    e.ParsingApplied = false;
                }
            }
            else if (e.DesiredType.Equals(typeof(Int32)))
            {
                // Only empty text is turned into 0; any other text is left to the default parsing.
                if (string.IsNullOrEmpty(e.Value.ToString()))
                {
                    e.Value = 0;
                    e.ParsingApplied = true;
                }
            }
        }

        /// <summary>
        /// Toggles the sort direction and sorts the model's rows, not the grid. The rows are then
        /// reloaded and the glyph is set. Only Ascending switches to Descending; None or Descending
        /// switches to Ascending. The model column is found by the grid column index.
        /// </summary>
        protected override void DataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridViewColumn viewGridColumn = DataGridView.Columns[e.ColumnIndex];
            Column column = Application.CostRecoveryColumns[e.ColumnIndex];
            SortOrder sortOrder;

            if (viewGridColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
            {
                sortOrder = SortOrder.Descending;
            }
            else
            {
                sortOrder = SortOrder.Ascending;
            }

            if (column.ColumnType == ColumnType.Date)
            {
                // Dates are formatted "yyyy/MM/dd" so that text order matches date order, whatever
                // the column's display format is.
                Application.CostRecoveryGridView.Rows.Sort(new RowComparer(sortOrder, column.PropertyName, "yyyy/MM/dd"));
            }
            else
            {
                Application.CostRecoveryGridView.Rows.Sort(new RowComparer(sortOrder, column.PropertyName, column.Format));
            }

            LoadRows();

            // The glyph is set after the reload so the next click can read the direction that was
            // used.
            viewGridColumn.HeaderCell.SortGlyphDirection = sortOrder;
        }

        /// <summary>
        /// Sets up the editing control for the current column, but only when the selected view bar
        /// is "Cost Recoveries". Handlers are removed before they are added, so a reused editing
        /// control is never subscribed twice. The order of the branches matters:
        /// DataGridViewComboBoxEditingControl is itself a ComboBox, so it has to be tested before
        /// the general ComboBox branch.
        /// </summary>
        protected override void DataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridViewColumn column = DataGridView.Columns[DataGridView.CurrentCellAddress.X];
            var findTextBoxColumn = column.Tag as CostRecoveryFindTextBoxColumn;
            string viewBar = Application.SelectedViewBar;
            _personalExpenseCurrentRowIndex = -1;
            _currentTextBox = null;

            try
            {
                if (viewBar.Equals("Cost Recoveries"))
                {
                    if (findTextBoxColumn != null)
                    {
                        // A find column's editor is cast to both FindTextBox and TextBox; its
                        // auto-complete suggestions come from the column's string collection.
                        var findTextBox = (FindTextBox)e.Control;
                        findTextBox.Find -= findTextBox_Find;
                        findTextBox.Find += findTextBox_Find;

                        var textBox = (TextBox)e.Control;
                        _currentTextBox = textBox;

                        textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                        textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                        textBox.AutoCompleteCustomSource = findTextBoxColumn.AutoCompleteStringCollection;
                    }
                    else if (e.Control is MemoTextBox)
                    {
                        _autoTextComponent.TextComponent = e.Control as TextBox;
                        _currentTextBox = _autoTextComponent.TextComponent;
                    }
                    else if (e.Control is DataGridViewComboBoxEditingControl)
                    {
                        var cb = e.Control as ComboBox;
                        var editingControl = cb as DataGridViewComboBoxEditingControl;
                        if (editingControl != null)
                        {
                            // Records which row this combo box edits, so cb_SelectedValueChanged
                            // can ignore changes that arrive for a different row.
                            _personalExpenseCurrentRowIndex = editingControl.EditingControlRowIndex;
                        }

                        cb.SelectedValueChanged -= cb_SelectedValueChanged;
                        cb.SelectedValueChanged += cb_SelectedValueChanged;
                    }
                    else if (e.Control is TextBox)
                    {
                        var textBox = (TextBox)e.Control;
                        _currentTextBox = textBox;

                        // Plain text cells have auto-complete turned off, so suggestions left over
                        // from a find column do not carry over to them.
                        textBox.AutoCompleteMode = AutoCompleteMode.None;
                        textBox.AutoCompleteSource = AutoCompleteSource.None;
                        textBox.AutoCompleteCustomSource = null;

                    }
                    else if (e.Control is ComboBox)
                    {
                        var cb = e.Control as ComboBox;
                        cb.SelectedValueChanged -= comboBox_SelectedValueChanged;
                        cb.SelectedValueChanged += comboBox_SelectedValueChanged;
                    }

                    // The edit menu is enabled only when a text box is being edited and that text
                    // box is writable.
                    if (_currentTextBox != null)
                    {
                        Application.ChangeEditMenuStatus(!_currentTextBox.ReadOnly);
                    }
                    else
                    {
                        Application.ChangeEditMenuStatus(false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error has occured in DataGridView_EditingControlShowing ... ", ex);
            }
        }

        /// <summary>
        /// Applies the chosen personal-expense type to the active record, but only if the record
        /// accepts it for its task. Otherwise the selection is set back to the index equal to the
        /// record's current PersonalExpense value, which relies on that value matching its position
        /// in the list. Changes that come from another row are ignored.
        /// </summary>
        private void cb_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                var cb = sender as ComboBox;
                var cr = Application.CostRecoveryActiveRow as CostRecovery;

                if (cb.SelectedItem == null)
                {
                    return;
                }

                if (cr == null)
                {
                    return;
                }
                var editingControl = cb as DataGridViewComboBoxEditingControl;
                int index;
                if (editingControl != null)
                {
                    index = editingControl.EditingControlRowIndex;
                }
                else
                {
                    index = -1;
                }
                //// it is to avoid row index being changed accidently
                if (_personalExpenseCurrentRowIndex >= 0 && index == _personalExpenseCurrentRowIndex)
                {
                    var expenseType = cr.ConvertToExpenseType((string)cb.SelectedValue);
                    if (cr.ValidateTaskAndCRTypeRelation(expenseType))
                    {
                        if (cr.PersonalExpense != expenseType)
                        {
                            cr.PersonalExpense = expenseType;
                        }
                    }
                    else
                    {
                        cb.SelectedIndex = Convert.ToInt32(cr.PersonalExpense);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:cb_SelectedValueChanged - Error", ex);
            }
        }

        void findTextBox_Find(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;

            // Passes the typed text to the model's find handling.
            Application.CostRecoveryGridView.ProcessFind(textBox.Text);
        }

        private void comboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // Sends the chosen index to the model's combo box column that is stored in the current
            // column's Tag.
            var cb = sender as ComboBox;
            DataGridViewColumn column = DataGridView.Columns[DataGridView.CurrentCellAddress.X];
            var comboBoxColumn = column.Tag as CostRecoveryComboBoxColumn;
            comboBoxColumn.SelectIndex(cb.SelectedIndex);
        }

        protected override void DataGridView_LastCellTabOff(object sender, EventArgs e)
        {
            // Tabbing past the last cell commits the edit first and then asks the application for
            // a new cost recovery.
            DataGridView.EndEdit();
            _application.NewCostRecovery();
        }

        protected override void DataGridView_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        /// <summary>
        /// Makes the current grid row read-only when its record is read-only. This handler never
        /// sets the row back to editable.
        /// </summary>
        protected override void DataGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (DataGridView.CurrentRow == null)
            {
                return;
            }
            if (DataGridView.CurrentRow.Index == -1)
            {
                return;
            }

            var costRecovery = (CostRecovery)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;
            if (costRecovery == null)
            {
                return;
            }
            if (costRecovery.IsReadOnly)
            {
                DataGridView.Rows[DataGridView.CurrentRow.Index].ReadOnly = true;
            }
        }

        #endregion Event Handler for DataGridView

        #region Cost Recovery Sheet Command

        /// <summary>
        /// Carries out an edit-menu command on _currentTextBox. Methods that are not listed are
        /// ignored, and each command does nothing when no text box is being edited.
        /// </summary>
        void CostRecoveryGridView_EditSelectedCellText(object sender, EventArgs e)
        {
            var editTextArgs = (EditTextArgs)e;

            switch (editTextArgs.Method)
            {
                case EditTextMethod.Cut:
                    {
                        CutSelectedText();
                        break;
                    }

                case EditTextMethod.Copy:
                    {
                        CopySelectedText();
                        break;
                    }

                case EditTextMethod.Paste:
                    {
                        PasteSelectedText();
                        break;
                    }

                case EditTextMethod.SelectAll:
                    {
                        SelectAllText();
                        break;
                    }

                case EditTextMethod.Undo:
                    {
                        Undo();
                        break;
                    }
            }
        }

        private void Undo()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Undo();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:Undo - Error occurs when undo changes in the selected cell.", ex);
            }
        }

        private void PasteSelectedText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Paste();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:PasteSelectedText - Error occurs when pasting text in the selected cell.", ex);
            }
        }

        private void SelectAllText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.SelectAll();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:SelectAllText - Error occurs when selecting all text in the active cell.", ex);
            }
        }

        private void CutSelectedText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Cut();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:CutSelectedText - Error occurs when cutting text in the selected cell.", ex);
            }
        }

        private void CopySelectedText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Copy();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:CopySelectedText - Error occurs when copying the selected cell.", ex);
            }
        }

        #endregion

        #region class RowComparer
        /// <summary>
        /// Orders model rows for a column by the text that GetValue returns for them, reversed for
        /// a descending sort.
        /// </summary>
        private sealed class RowComparer : IComparer<IRow>
        {
            private string _propertyName;
            private string _format;
            /// <summary>
            /// The constructor sets this to -1 for Descending and to 1 for Ascending.
            /// </summary>
            private static int sortOrderModifier = 1;

            public RowComparer(SortOrder sortOrder, string propertyName, string format)
            {
                _propertyName = propertyName;
                _format = format;

                if (sortOrder == SortOrder.Descending)
                {
                    sortOrderModifier = -1;
                }
                else if (sortOrder == SortOrder.Ascending)
                {
                    sortOrderModifier = 1;
                }
            }

            /// <summary>
            /// Compares the two rows by the text GetValue returns for the column property and
            /// format; values that both read as numbers compare as numbers. Dates are passed the
            /// "yyyy/MM/dd" format so that text order matches date order. Both arguments are cast
            /// to CostRecovery, so a row of any other type in the list throws here.
            /// </summary>
            public int Compare(IRow x, IRow y)
            {
                var cr1 = (CostRecovery)x;
                var cr2 = (CostRecovery)y;

                string s1 = cr1.GetValue(_propertyName, _format);
                string s2 = cr2.GetValue(_propertyName, _format);
                decimal d1;
                decimal d2;
                int result;
                // Numbers compare by value, so "10" sorts after "9", while text would put it
                // first. If either value is not a number, both are compared as culture-sensitive
                // text.
                if (decimal.TryParse(s1, out d1) && decimal.TryParse(s2, out d2))
                {
                    result = d1.CompareTo(d2);
                }
                else
                {
                    result = String.Compare(s1, s2);
                }

                // Multiplying by -1 reverses the order for a descending sort.
                return result * sortOrderModifier;
            }
        }
        #endregion
    }
}
