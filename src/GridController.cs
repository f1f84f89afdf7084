/*
 * Keeps a WinForms TimesheetDataGridView in step with one worksheet's time-entry grid model, in
 * both directions. Model events such as columns cleared or added, rows loaded, added, removed,
 * refreshed or focused rebuild or repaint the grid through a BindingSource. Grid events such as
 * cell enter, selection, edits, header clicks and width changes write the active row and column,
 * selection, widths, rates and sort order back to the model. Work that reaches the grid from other
 * threads is sent to the UI thread through Control.Invoke or the SynchronizationContext captured
 * at construction. The _isLoading flag, set under lock(this) while the BindingSource is rebuilt,
 * tells the paint, selection and row add/remove handlers to skip their work, and the current cell
 * is saved by entry UUID and column index before reloads so that it can be restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Events;
using Leap.Timesheet.Common.Controls;
using Leap.Timesheet.Grid;
using Leap.Timesheet.MatterInfo;
using Leap.Timesheet.Common;
using Leap.Timesheet.Shell.Properties;
using Keyoti.RapidSpell.Grid;

using Application = Leap.Timesheet.ObjectModel.Application;
using BindingSource = Leap.Timesheet.ObjectModel.BindingSource;


namespace Leap.Timesheet.Shell
{	
	/// <summary>
	/// This class is a controller for GridView. 
	/// It associates GridView with GridViewModel
	/// </summary>	
	public class GridController
	{
		#region Member Variables
		/// <summary>
		/// Application services used throughout: the column list, the edit-menu state, timer
		/// control, the worksheet list, the find provider and creation of new time entries.
		/// </summary>
		private readonly Application _application;
		private readonly Worksheet _worksheet;                        
        /// <summary>
        /// Captured in the constructor; handlers that can be raised away from the UI thread pass
        /// their work to VisitorUtilities.InvokeHandler together with this context.
        /// </summary>
        private readonly System.Threading.SynchronizationContext _syncContext;
        /// <summary>
        /// Receives the memo editing text box in EditingControlShowing, and processes any pending
        /// auto text when a memo cell is left.
        /// </summary>
        private readonly AutoTextComponent _autoTextComponent;
        private readonly TimesheetDataGridView _dataGridView;
        /// <summary>
        /// Holds the TimeEntry objects shown in the grid and is the grid's DataSource; its indexes
        /// are used as grid row indexes by RowFocused, OnRowRefreshed, RowSelected and
        /// LoadRowsImpl.
        /// </summary>
        private readonly BindingSource _bindingSource;    
        /// <summary>
        /// Connects the as-you-type spell checker to this grid; set up once in the constructor.
        /// </summary>
        private readonly DataGridView_AYT_Manager _spellManager;
        private readonly Keyoti.RapidSpell.RapidSpellAsYouType _spellChecker;

        /// <summary>
        /// TimesheetDataGridView
        /// </summary>
        public TimesheetDataGridView DataGridView
        {
            get { return _dataGridView; }
        }
	
		/// <summary>
		/// Saved position of the current cell, as the entry's UUID plus the column index.
		/// ViewGrid_Leave, HandleWorkSheetLeave and ViewGrid_RowsLoaded write these fields, and
		/// LoadRowsImpl reads them to put the current cell back after a reload.
		/// </summary>
		private string _currentRowUUID = string.Empty;
        private int _currentColumnIndex;
        /// <summary>
        /// Text editing control of the cell being edited, or null when the editor is not a tracked
        /// text box; the Cut, Copy, Paste, SelectAll and Undo commands act on it.
        /// </summary>
        private TextBox _currentTextBox;
        /// <summary>
        /// True while the BindingSource is being cleared or filled. RowPrePaint, the selection
        /// mirroring in SelectionChanged, and the row add and remove handlers skip their work while
        /// it is set.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Set by GotFocus and cleared by LostFocus; cell-enter processing runs only while this
        /// flag is true.
        /// </summary>
        private bool _isFocused;
        /// <summary>
        /// Row index of the grid combo box editing control when it was shown, or -1 when the
        /// current editor is something else; cb_SelectedValueChanged applies a rate change only for
        /// this row.
        /// </summary>
        private int _userRateCurrentRowIndex = -1;
        /// <summary>
        /// True when the last processed cell entry was in a Matter column; CheckTabAgain reads it.
        /// </summary>
        private bool _checkMatter;
        #endregion

        #region Constructor
        /// <summary>
        /// GridController Constructor
        /// </summary>
        /// <param name="application"></param>
        /// <param name="worksheet"></param>
        public GridController(Application application, Worksheet worksheet)
		{	
			_application = application;
            _worksheet = worksheet;

            // The controller must be built on the UI thread. The context is captured before any
            // handler is attached, and a null context (no UI context on this thread) raises
            // InvalidOperationException.
            _syncContext = System.Threading.SynchronizationContext.Current;
            if (_syncContext == null)
            {
                throw new InvalidOperationException("GridController must be created on the UI thread");
            }

            _autoTextComponent = new AutoTextComponent(_application.AutoTextCollection);

            // The grid's own events are hooked here; each one feeds a handler below that keeps the
            // model's active row, column, selection and values in step with what the user does.
            _dataGridView = new TimesheetDataGridView();       
            _dataGridView.CellParsing += new DataGridViewCellParsingEventHandler(_dataGridView_CellParsing);
            _dataGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(_dataGridView_EditingControlShowing);
            _dataGridView.LastCellTabOff += new EventHandler(DataGridView_LastCellTabOff);

            _dataGridView.CellEnter +=new DataGridViewCellEventHandler(HandleDataGridView_CellEnter);
            _dataGridView.RowPrePaint +=new DataGridViewRowPrePaintEventHandler(_dataGridView_RowPrePaint);
            _dataGridView.RowHeaderMouseDoubleClick +=new DataGridViewCellMouseEventHandler(DataGridView_RowHeaderMouseDoubleClick);            
            _dataGridView.CellPainting += new DataGridViewCellPaintingEventHandler(DataGridView_CellPainting);
            _dataGridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(DataGridView_ColumnHeaderMouseClick);
            _dataGridView.CellBeginEdit += new DataGridViewCellCancelEventHandler(DataGridView_CellBeginEdit);
            _dataGridView.CellEndEdit += new DataGridViewCellEventHandler(DataGridView_CellEndEdit);
            _dataGridView.CellLeave += new DataGridViewCellEventHandler(DataGridView_CellLeave); 
            _dataGridView.SelectionChanged += new EventHandler(DataGridView_SelectionChanged);
            _dataGridView.ColumnWidthChanged += new DataGridViewColumnEventHandler(DataGridView_ColumnWidthChanged);
            _dataGridView.CurrentCellDirtyStateChanged += new EventHandler(DataGridView_CurrentCellDirtyStateChanged);
            _dataGridView.CellValidating += new DataGridViewCellValidatingEventHandler(DataGridView_CellValidating);
      
            _dataGridView.LostFocus += new EventHandler(DataGridView_LostFocus);
            _dataGridView.GotFocus += new EventHandler(DataGridView_GotFocus);
        
            // The BindingSource is built around the grid and then set as its DataSource; its
            // ItemChanged event repaints the changed row through the captured UI context.
            _bindingSource = new BindingSource(_dataGridView);
			_bindingSource.ItemChanged += new EventHandler<ItemChangedArgs>(_bindingSource_ItemChanged);
            _dataGridView.DataSource = _bindingSource;

			// Model-to-grid wiring: the worksheet's time entry grid model drives column rebuilds,
			// row reloads and focus moves, and NotifyGetSelectedTimeEntries lets the model ask
			// this controller for the selected entries in row order.
			ViewGrid gridView = _worksheet.WorksheetGridViews.TimeEntryGrid;
			gridView.ColumnsCleared += new EventHandler(ViewGrid_ColumnsCleared);
			gridView.ColumnAdded += new EventHandler<DataEventArgs<Column>>(ViewGrid_ColumnAdded);
            gridView.RowsLoaded += new EventHandler(ViewGrid_RowsLoaded);
			gridView.RowRefreshed += new EventHandler<DataEventArgs<IRow>>(OnRowRefreshed);
            gridView.RowFocused += new EventHandler<DataEventArgs<IRow>>(ViewGrid_RowFocused);
			gridView.ColumnFocused += new EventHandler<DataEventArgs<int>>(ViewGrid_ColumnFocused);
            gridView.RowAdded += new EventHandler<DataEventArgs<IRow>>(GridView_RowAdded);
			gridView.RowRemoved += new EventHandler<DataEventArgs<IRow>>(GridView_RowRemoved);

            gridView.Activated += new EventHandler(ViewGrid_Activated);            
			gridView.NotifyGetSelectedTimeEntries = GetSelectedTimeEntries;
			gridView.EditSelectedCellText += new EventHandler(ViewGrid_EditSelectedCellText);
			gridView.Leave += new EventHandler(ViewGrid_Leave);

			// spell checking support
            _spellChecker = new Keyoti.RapidSpell.RapidSpellAsYouType();
            // The main dictionary is read from the data directory. The user dictionary file is
            // prepared before it is assigned, so a missing or empty file is first replaced with a
            // copy of user.txt.
            _spellChecker.DictFilePath = GeneralUtilities.DataDirectory + @"\main.dict";
            PrepareUserDictionary();
            _spellChecker.UserDictionaryFile = GeneralUtilities.UserFilePath;
            _spellChecker.IncludeUserDictionaryInSuggestions = true;

            // The manager links the checker to this controller's grid, so text typed in its cells
            // is checked as it is typed.
            _spellManager = new DataGridView_AYT_Manager();
            _spellManager.DataGridView = DataGridView;
            _spellManager.RapidSpellAsYouType = _spellChecker;

            //self loaded global columns
            LoadColumns(_application.Columns.ToList());
            // Each later reload of the application's column list rebuilds every grid column from
            // scratch through LoadColumns.
            _application.Columns.Loaded += delegate(object sender, EventArgs e)
            {
                LoadColumns(_application.Columns.ToList());
            };

            // RefreshGrid repaints the whole grid and rebinds the items of the UseRate column.
            _application.RefreshGrid += new EventHandler(Instance_RefreshGrid);

            // Leaving this worksheet saves the current cell position for the next reload.
            _application.Worksheets.WorksheetLeave += new EventHandler<DataEventArgs<Worksheet>>(HandleWorkSheetLeave);

            // Rows load last, after the columns exist, so that LoadRowsImpl can address a cell by
            // the saved column index when it restores the current cell.
            LoadRows();
        }
        #endregion

        #region ViewGrid Related Events

        private void ViewGrid_RowsLoaded(object sender, EventArgs e)
        {
            // The current position is remembered before the rebind so that LoadRowsImpl can
            // restore it by UUID.
            if (DataGridView.Rows != null && DataGridView.CurrentCell != null)
            {
                _currentColumnIndex = DataGridView.CurrentCell.ColumnIndex;
                // The row index is checked against the row count before reading the bound item.
                // The column index is saved in any case, and the UUID is saved only when the row
                // still exists and carries an entry.
                if ((DataGridView.Rows.Count > DataGridView.CurrentCell.RowIndex))
                {
                    TimeEntry ent = (TimeEntry)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;
                    if (ent != null)
                    {
                        _currentRowUUID = ent.UUIDString;
                    }                    
                }
            }

            LoadRows();
        }

        /// <summary>
        /// Handle DataGridView_LastCellTabOff
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_LastCellTabOff(object sender, EventArgs e)
        {
            DataGridView.EndEdit();
            _application.NewTimeEntry();
        }


        /// <summary>
        /// Saves the same position as ViewGrid_RowsLoaded but without the row count check; when the
        /// row has no bound entry, the previously saved UUID stays in place.
        /// </summary>
        private void ViewGrid_Leave(object sender, EventArgs e)
        {
            if(DataGridView.Rows == null || DataGridView.CurrentCell == null)
            {
                return;
            }

            _currentColumnIndex = DataGridView.CurrentCell.ColumnIndex;
            TimeEntry ent = (TimeEntry)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;
            if (ent != null)
            {
                _currentRowUUID = ent.UUIDString;
            }


        }

        /// <summary>
        /// Returns one IRow for each row that has any selected cell, in ascending row order. For
        /// example, selected cells in rows 4, 2 and 4 give the distinct indexes [4, 2], which sort
        /// to [2, 4], so the list holds row 2's item and then row 4's. No selection gives an empty
        /// list, and a row whose item is not an IRow adds a null.
        /// </summary>
        private List<IRow> GetSelectedTimeEntries()
        {
            List<IRow> selectedEntries = new List<IRow>();

            if(DataGridView.SelectedCells == null || DataGridView.SelectedCells.Count == 0)
            {
                return selectedEntries;
            }

            List<int> rowIndexes = new List<int>();

            for(int i = 0; i < DataGridView.SelectedCells.Count; i++)
            {
                int rowIndex = DataGridView.SelectedCells[i].RowIndex;
                if(!rowIndexes.Contains(rowIndex))
                {
                    rowIndexes.Add(rowIndex);
                }
            }
            rowIndexes.Sort();

            foreach (int rowIndex in rowIndexes)
            {
                selectedEntries.Add(DataGridView.Rows[rowIndex].DataBoundItem as IRow);
            }

            return selectedEntries;
        }

        /// <summary>
        /// Refresh DataGridView when user change to another worksheet.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The arguments</param>
        private void HandleWorkSheetLeave(object sender, DataEventArgs<Worksheet> e)
        {
            Worksheet sheet = e.Data;

            //if it's not the active worksheet return
            if (sheet != _worksheet) { return; }

            if (DataGridView.Rows == null || DataGridView.CurrentCell == null)
            {
                return;
            }
            // The entry and column of the current cell are saved so that the next LoadRowsImpl can
            // restore them when this worksheet is shown again.
            TimeEntry ent = (TimeEntry)DataGridView.Rows[DataGridView.CurrentCell.RowIndex].DataBoundItem;
            _currentColumnIndex = DataGridView.CurrentCell.ColumnIndex;
            if (ent != null)
            {
                _currentRowUUID = ent.UUIDString;
            }
        }

        /// <summary>
        /// Check if the tab order is still on the same type column and if so, skip to the next cell
        /// </summary>
        /// <param name="columnIndex"></param>
        private bool CheckTabAgain(int columnIndex)
        {           
            if (_application.Columns == null)
            {
                return false;
            }

            // Grid column indexes are used as indexes into _application.Columns, which is the
            // order LoadColumns adds them in. The result is true only when the next column is of
            // Matter type, the cell last entered was in a Matter column, and the current cell
            // holds a Matter whose Id is positive. For example, index 2, a Matter column at 3 and
            // a current Matter with Id 15 give true; Id 0, a non-Matter value or the last column
            // give false.
            if (columnIndex >= 0 && columnIndex < _application.Columns.Count - 1)
            {
                columnIndex++;
                Column newCol = _application.Columns[columnIndex];
                if (newCol != null && _checkMatter && newCol.ColumnType == ColumnType.Matter)
                {
                    Matter matter = DataGridView.CurrentCell.Value as Matter;
                    if (matter != null && matter.Id > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The CheckTabAgain delegate is handed to the grid each time the grid gains focus, and the
        /// cell-enter gate held in _isFocused is opened.
        /// </summary>
        void DataGridView_GotFocus(object sender, EventArgs e)
        {
            DataGridView.CheckTabAgain = this.CheckTabAgain;

            _isFocused = true;

        }

        void DataGridView_LostFocus(object sender, EventArgs e)
        {
            _isFocused = false;
        }
        
        /// <summary>
        /// Check the check box column value changed and commit it and refresh the format
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Checking if this event was called for valid type column check of code
            Column column = _worksheet.WorksheetGridViews.TimeEntryGrid.ActiveColumn;
            if (column == null)
            {
                return;
            }

            // Only Boolean columns with a pending, uncommitted change go further; text and other
            // cells keep their edits until the cell is left.
            if (column.ColumnType != ColumnType.Boolean)
            {
                return;
            }
            
            if (DataGridView.IsCurrentCellDirty == false)
            {
                return;
            }

            // A check box change stays pending in the cell until it is committed. Committing here
            // pushes the new value to the bound entry at once, so IsFixedFee already holds the new
            // value when it is read below.
            DataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            if (column.PropertyName.Equals("IsFixedFee"))
            {
                TimeEntry entry = _worksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
                // Clearing IsFixedFee unlocks the Elapsed cell and restores its default colors.
                // Setting it is left to CellPainting, which locks and recolors that cell the next
                // time it paints.
                if (!entry.IsFixedFee)
                {
                    RefreshElapsedCell(false);
                }
            }
            
        }

        /// <summary>
        /// Copies user.txt from the current directory over the user dictionary file when that file
        /// is missing or empty, with overwrite allowed. Any exception is swallowed, so the checker
        /// starts with whatever file exists.
        /// </summary>
        private void PrepareUserDictionary()
        {
            try
            {
                FileInfo ufInfo = new FileInfo(GeneralUtilities.UserFilePath);
                if (!ufInfo.Exists || ufInfo.Length == 0)
                {
                    System.IO.File.Copy(Environment.CurrentDirectory + "\\user.txt", GeneralUtilities.UserFilePath, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the Elapsed cell of the current row to the given read-only state and resets its
        /// fore and selection colors to the grid defaults. This undoes the entry-colored style that
        /// CellPainting gives fixed-fee entries. Only the first cell whose column is named Elapsed
        /// is changed.
        /// </summary>
        private void RefreshElapsedCell(bool readOnly)
        {
            foreach (DataGridViewCell cell in DataGridView.CurrentRow.Cells)
            {
                if (cell.OwningColumn.Name.Equals("Elapsed"))
                {
                    cell.ReadOnly = readOnly;
                    cell.Style.ForeColor = DataGridView.DefaultCellStyle.ForeColor;
                    cell.Style.SelectionBackColor = DataGridView.DefaultCellStyle.SelectionBackColor;
                    cell.Style.SelectionForeColor = DataGridView.DefaultCellStyle.SelectionForeColor;
                    break;
                }
            }
        }

        /// <summary>
        /// refresh the column to apply the format code's color.
        /// </summary>
        private void Instance_RefreshGrid(object sender, EventArgs e)
        {
            try
            {
                // Invalidate makes every row repaint, so RowPrePaint and CellPainting apply the
                // entry colors again. The first column named UseRate then receives
                // TimeEntry.AllRates as its item list.
                _dataGridView.Invalidate();
                
                foreach (DataGridViewColumn dgc in _dataGridView.Columns)
                {
                    if (dgc.Name.Equals("UseRate"))
                    {
                        DataGridViewComboBoxColumn dgvc = (DataGridViewComboBoxColumn) dgc;
                        dgvc.DataSource = TimeEntry.AllRates;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogError("GridController:Instance_RefreshGrid() Error occurs in refreshing grid.", ex);
            }
        }

        /// <summary>
        /// Event when the timeslip cell lost focus occurred.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">e</param>
        private void DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                // The cell being validated is the one the user is leaving, and it is unselected
                // here. A failure is only logged and never cancels validation.
                DataGridViewCell c = DataGridView[e.ColumnIndex, e.RowIndex];
                c.Selected = false;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("DataGridView_CellValidating - Failed to unselect the cell that lost focus.", ex);
            }
      
        }

        /// <summary>
        /// Handle the event of if the user select the text for edit.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The edit text arguments</param>
        private void ViewGrid_EditSelectedCellText(object sender, EventArgs e)
        {
            EditTextArgs args = (EditTextArgs)e;

            // Each command acts on the text box of the cell being edited; any method other than
            // the five listed is ignored.
            switch (args.Method)
            {
                case EditTextMethod.Cut:
                    this.CutSelectedText();
                    break;
                case EditTextMethod.Copy:
                    this.CopySelectedText();
                    break;
                case EditTextMethod.Paste:
                    this.PasteSelectedText();
                    break;
                case EditTextMethod.SelectAll:
                    this.SelectAllText();
                    break;
                case EditTextMethod.Undo:
                    this.Undo();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Undo the last edit within the selected cell.
        /// </summary>
        private void Undo()
        {
            try
            {
                // When no text box is tracked, for example while a check box or combo cell is
                // current, the command does nothing; the four text commands below follow the same
                // rule.
                if (_currentTextBox != null)
                {
                    _currentTextBox.Undo();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("GridController:Undo - Error occurs when undo changes in the selected cell.", e);
            }


        }

        /// <summary>
        /// Paste the selected text in the active cell.
        /// </summary>
        private void PasteSelectedText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Paste();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("GridController:PasteSelectedText - Error occurs when pasting text in the selected cell.", e);
                
            }
        }

        /// <summary>
        /// Select all texts in the active cells.
        /// </summary>
        private void SelectAllText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    this._currentTextBox.SelectAll();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("GridController:SelectAllText - Error occurs when selecting all text in the active cell.", e);
                
            }
        }

        /// <summary>
        /// Cut the Selected Text in the active cell.
        /// </summary>
        private void CutSelectedText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Cut();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("GridController:CutSelectedText - Error occurs when cutting text in the selected cell.", e);

            }
        }

        /// <summary>
        /// Copy the selected text in the active cell.
        /// </summary>
        private void CopySelectedText()
        {
            try
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.Copy();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("GridController:CopySelectedText - Error occurs when copying the selected cell.", e);

            }
        }

        /// <summary>
        /// Handle Grid reset event when the data source change.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void _bindingSource_Reset(object sender, EventArgs e)
        {
            VisitorUtilities.InvokeHandler(new Action(ResetImpl), _syncContext);
        }

        /// <summary>
        /// Empties the BindingSource under the lock with _isLoading set, so the paint and row
        /// handlers raised by the clear skip their work.
        /// </summary>
        private void ResetImpl()
        {
            try
            {
                lock (this)
                {
                    _isLoading = true;
                    _bindingSource.Clear();                    
                    _isLoading = false;                    
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("GridController:_bindingSource_Reset - Error occurs when resetting the data source.", e);                
            }
        }

        /// <summary>
        /// Change the column width of the DataGridView
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The column event arguments</param>
        private void DataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                // Writes the new width back to the model Column kept in the grid column's Tag, so
                // that CreateColumn builds the column at this width when columns are rebuilt. Grid
                // columns without a Column tag are ignored.
                Column column = e.Column.Tag as Column;

                if (column != null)
                {
                    column.Width = e.Column.Width;
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:DataGridView_ColumnWidthChanged - Error occurs when changing the column width.", exception);

            }
        }

        /// <summary>
        /// Force Commit the Edit Information and Store the cell contained dataItem in the data source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            
            try
            {
                SetCellDataSource();
            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:DataGridView_CellEndEdit - Error occurs when ending the cell edit.", exception);
            }
            
        }

        /// <summary>
        /// Store the cell contained dataItem in the data source when cell begin edit.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The cell event arguments</param>
        private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            try
            {
                SetCellDataSource();
            }
            catch(Exception exception)
            {
                LogHelper.LogError("GridController:DataGridView_CellBeginEdit - Error occurs when beginning the cell edit.", exception);
            }
        }

        /// <summary>
        /// Store the cell contained dataItem in the data source.
        /// </summary>
        private void SetCellDataSource()
        {
            // Runs at both the start and the end of an edit. When the active model column is a
            // user-rate combo column and the current cell is a combo box cell, the cell's item
            // list is replaced with that column's filtered list. Any other column or cell returns
            // without a change.
            UserRateComboBoxColumn column = _worksheet.WorksheetGridViews.TimeEntryGrid.ActiveColumn as UserRateComboBoxColumn;
            if (column == null)
            {
                return;
            }

            DataGridViewComboBoxCell comboBoxCell = DataGridView.CurrentCell as DataGridViewComboBoxCell;
            if(comboBoxCell == null)
            {
                return;
            }

            comboBoxCell.DataSource = column.FilteredDataSource;
        }

        /// <summary>
        /// Handle selection changed to change the select row status.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void DataGridView_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // This is necessary due to the fact that DataGridView's BindingSource
                // doesn't currently resolve to the lowest-level INotifyListChanged source,
                // which in this case would be the native TimeEntryGrid.Rows object.
                if (!_isLoading)
                {
                    // The model's selected rows are rebuilt from scratch on every selection
                    // change, in grid row order. This step is skipped while loading, when the grid
                    // holds only part of the rows.
                    _worksheet.WorksheetGridViews.TimeEntryGrid.SelectedRows.Clear();
                    foreach (DataGridViewRow dgvRow in DataGridView.Rows)
                    {
                        if (dgvRow.Selected)
                        {
                            _worksheet.WorksheetGridViews.TimeEntryGrid.SelectedRows.Add(dgvRow.DataBoundItem as IRow);
                        }
                    }
                }

                if (DataGridView.CurrentRow == null || DataGridView.CurrentRow.Index == -1)
                {
                    return;
                }

                TimeEntry entry = (TimeEntry)DataGridView.CurrentRow.DataBoundItem;
                if (entry == null)
                {
                    return;
                }

                // A read-only entry locks its whole grid row once it becomes current. Nothing here
                // sets ReadOnly back to false for editable entries.
                if (entry.IsReadOnly)
                {
                    DataGridView.CurrentRow.ReadOnly = true;
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError("Error occurs when datagrid view selection changed", ex);
            }
        }

        /// <summary>
        /// Handle cell leave to refresh the status of auto text column
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void DataGridView_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // process any remaining AutoText that hasn't gotten
                // processed from Leave or LostFocus
                Column activeColumn = _worksheet.WorksheetGridViews.TimeEntryGrid.ActiveColumn;
                if(activeColumn != null && activeColumn.ColumnType == ColumnType.Memo)
                {
                    // Pending auto text in the memo box is processed, and then the box is detached
                    // so that the component no longer points at the old editing control.
                    _autoTextComponent.ProcessAutoTextLeave();
                    _autoTextComponent.TextComponent = null;
                }

                // this will ensure that EditingControlShowing is raised
                // again for subsequent cells.                 
            	_dataGridView.EndEdit();                                                             
			}
            catch (System.Exception ex)
            {
                LogHelper.LogWarning("Unable to handle cell leave event", ex);
            }
        }

        /// <summary>
        /// Handle the ColumnHeaderMouseClick event to sort all rows by column header text.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The column header mouse event arguments</param>
        private void DataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // The grid column index also serves as the index into _application.Columns. The
                // sort toggles: a column that shows an ascending glyph sorts descending, and any
                // other state, none or descending, sorts ascending, so the first click on a column
                // sorts ascending.
                DataGridViewColumn viewGridColumn = DataGridView.Columns[e.ColumnIndex];
                Column column = _application.Columns[e.ColumnIndex];

                SortOrder sortOrder;
                if (viewGridColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
                {
                    sortOrder = SortOrder.Descending;
                }
                else
                {
                    sortOrder = SortOrder.Ascending;
                }

                ViewGrid gridView = _worksheet.WorksheetGridViews.TimeEntryGrid;
                if (column.ColumnType == ColumnType.Date)
                {
                    // Dates are formatted as yyyy/MM/dd for sorting whatever the column's display
                    // format is; other columns sort on the text produced by their own Format
                    // string.
                    gridView.Rows.Sort(new RowComparer(sortOrder, column.PropertyName, "yyyy/MM/dd"));
                }
                else
                {
                    gridView.Rows.Sort(new RowComparer(sortOrder, column.PropertyName, column.Format));
                }
                
                // The model rows are sorted in place and then copied back into the grid. The glyph
                // is set only after the reload, so the header shows the order that is now
                // displayed.
                LoadRows();

                viewGridColumn.HeaderCell.SortGlyphDirection = sortOrder;
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError("GridController: DataGridView_ColumnHeaderMouseClick - Error occurs when mouse click on column header.", ex);
            }
        }

        private void ViewGrid_ColumnFocused(object sender, DataEventArgs<int> e)
        {
            try
            {
                if (DataGridView.CurrentCell == null) { return; }
                // Moves to column e.Data in the current row; nothing happens when there is no
                // current cell.
                SelectCell(e.Data, DataGridView.CurrentRow.Index);
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError("GridController:ViewGrid_ColumnFocused Error occurs in column focus event", ex);
            }
        }

        private void ViewGrid_Activated(object sender, EventArgs e)
        {            
            // Brings this grid in front of other grids and turns the edit menu off until an
            // editing control turns it back on.
            DataGridView.BringToFront();
            _application.ChangeEditMenuStatus(false);
        }

        private void ViewGrid_RowFocused(object sender, DataEventArgs<IRow> e)
        {
            try
            {
                // Moves to the focused entry's row and keeps the current column. An entry that is
                // not in the BindingSource gives index -1, which PerformSelectCell rejects.
                SelectCell(DataGridView.CurrentCellAddress.X, _bindingSource.IndexOf((TimeEntry)e.Data));
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError("GridController:ViewGrid_RowFocused Error occurs in row focus event", ex);
            }
        }


        /// <summary>
        /// Paint icon for the timer state on the DataGridViewRowHeaderCell.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The cell paint event arguments</param>
        private void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
			// Column header cells (row -1) are left to the default painting.
			if (e.RowIndex < 0) { return; }
			
            try
            {
                // Row header cell: the default background, border and selection are painted, and
                // e.Handled stops the grid drawing the cell again. When the entry's timer is not
                // stopped, a 16x16 icon is drawn 3 pixels in from the top-left corner, using the
                // active image for Play and the inactive one for any other non-Stop state.
                if (e.ColumnIndex == -1)
                {
					// timer running indicator
                    e.Handled = true;                    
                    e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground);

                    TimeEntry entry = (TimeEntry)DataGridView.Rows[e.RowIndex].DataBoundItem;
                    if (entry != null && entry.TimerState != TimeEntryTimerState.Stop)
                    {
                        Rectangle iconHolder = e.CellBounds;
                        iconHolder.Y += 3;
                        iconHolder.X += 3;
                        iconHolder.Height = 16;
                        iconHolder.Width = 16;

                        Image iconImage;
                        if (entry.TimerState == TimeEntryTimerState.Play)
                        {
                            iconImage = Resources.timer_active;
                        }
                        else
                        {
                            iconImage = Resources.timer_inactive;
                        }

                        e.Graphics.DrawImage(iconImage, iconHolder);
                    }
                }
                else if (DataGridView.Columns[e.ColumnIndex].Name == "Elapsed") // set correct color for the fixed fee time entry's elapsed time
                {
                    // For an editable fixed-fee entry, the Elapsed cell is locked and its text,
                    // selected text and selection background all use the entry color, the same
                    // color RowPrePaint gives the row, so the value blends into the row. A
                    // non-fixed-fee entry gets an unlocked cell with black text. The cell of a
                    // read-only entry is not changed.
                    DataGridViewCell cell = DataGridView[e.ColumnIndex, e.RowIndex];
                    TimeEntry entry = (TimeEntry)DataGridView.Rows[e.RowIndex].DataBoundItem;
                    if (!entry.IsReadOnly)
                    {
                        if (entry.IsFixedFee)
                        {
                            cell.ReadOnly = true;
                            cell.Style.ForeColor = entry.Color;
                            cell.Style.SelectionForeColor = entry.Color;
                            cell.Style.SelectionBackColor = entry.Color;
                        }
                        else
                        {
                            cell.ReadOnly = false;
                            cell.Style.ForeColor = Color.Black;
                            cell.Style.SelectionForeColor = Color.Black;
                            cell.Style.SelectionBackColor = entry.Color;
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:DataGridView_CellPainting Error occurs in mouse cell painting event", exception);
                
            }
        }

        /// <summary>
        /// Handle the event of mouse double click on the DataGridViewRowHeaderCell.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The mouse event arguments</param>
        private void DataGridView_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // Only rows within the model's row count start or stop a timer through the
                // application; double-clicks on any other row index do nothing.
                if (e.RowIndex >= 0 && e.RowIndex < _worksheet.WorksheetGridViews.TimeEntryGrid.Rows.Count)
                {                    
                    _application.StartStopTimeEntryTimer();                                      
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:DataGridView_RowHeaderMouseDoubleClick Error occurs in mouse double click event", exception);
            }
            
        }

        /// <summary>
        /// Paints each row's background in its entry's Color just before the row is drawn. This is
        /// skipped while loading and for negative row indexes, and it takes the same lock that
        /// loading holds.
        /// </summary>
        void _dataGridView_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (_isLoading) { return; }

            try
            {
                lock(this)
                {
                    if (e.RowIndex >= 0)                   
                    {
                         IRow dataBoundItem = (IRow)_dataGridView.Rows[e.RowIndex].DataBoundItem;
                         DataGridView.Rows[e.RowIndex].DefaultCellStyle.BackColor = dataBoundItem.Color;
                       
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("Error occurs in re-paint", exception);
            }
        }

		/// <summary>
		/// Cell entry is processed only when this grid model is selected, the grid has focus and
		/// its worksheet is the active one. If either bypass flag is set, on the grid model or on
		/// the worksheet, one entry is skipped and both flags are then cleared together.
		/// </summary>
		private void HandleDataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
		{
			// ignore if the grid is not active
			if(!_worksheet.WorksheetGridViews.TimeEntryGrid.IsSelected || !_isFocused) { return; }
            if (_application.Worksheets.ActiveWorksheet != _worksheet)
            {
                return;
            }

			// bypass current entry process once when worksheet is activated
            if ( (!_worksheet.WorksheetGridViews.TimeEntryGrid.ByPassCellEnter) &&
                (!_worksheet.ByPassCellEnter) )
			{
				ProcessDataGridView_CellEnter(sender, e);
                
			}
			else
			{
				_worksheet.WorksheetGridViews.TimeEntryGrid.ByPassCellEnter = false;
                _worksheet.ByPassCellEnter = false;
			}
		}
		
        /// <summary>
        /// Handle cell enter event which will update the action set and related column and row status.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
		private void ProcessDataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // The model Column comes from the grid column's Tag and may be null; the branch
                // below that handles a null column still opens the editor.
                Column column = (Column)DataGridView.Columns[e.ColumnIndex].Tag;
                DataGridViewRow currentRow = DataGridView.Rows[e.RowIndex];

				string message;
				try
				{
					message = string.Format(
						"GridController: Enter Cell - RowIndex: {0}, ColumnIndex: {1} and TotalRow: {2}",
						e.RowIndex, e.ColumnIndex, DataGridView.Rows.Count);
				}
				catch
				{
					message = "GridController: Enter Cell - Failed to build log";
				}
				LogHelper.LogInfo(message);
				
				// While the application reports that a user is adding a time entry
				// (UserAddingTimeEntry is not empty), the active row and column are left
				// unchanged; only the timer status update at the end runs.
				if (string.IsNullOrEmpty(_application.UserAddingTimeEntry))
				{
					if (currentRow.DataBoundItem != null)
					{
						IRow itemRow = currentRow.DataBoundItem as IRow;
						if (itemRow != null)
						{
                            // When the user leaves a dirty entry for a row with a different UUID,
                            // WaitingForResponse is set on the entry being left. Staying within
                            // the same entry, or leaving a clean one, changes nothing.
                            if (_worksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow != null)
                            {
                                TimeEntry previousEntry = _worksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
                                if (previousEntry != null)
                                {
                                    if (previousEntry.IsDirty)
                                    {
                                        TimeEntry thisEntry = itemRow as TimeEntry;
                                        string itemUUID;
                                        if (thisEntry != null)
                                        {
                                            itemUUID = thisEntry.UUIDString;
                                        }
                                        else
                                        {
                                            itemUUID = "";
                                        }

                                        if (previousEntry.UUIDString != itemUUID)
                                        {
                                            // if leave the previous row, let this entry know the // that the change is commited
                                            previousEntry.WaitingForResponse = true;
                                        }
                                    }
                                }
                            }
                            
							// The model's active row and column follow the entered cell.
							// CurrentCellDirtyStateChanged, SetCellDataSource, CellLeave,
							// PerformSelectCell's callers and cb_SelectedValueChanged read them
							// later.
							_worksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow = itemRow;
							_worksheet.WorksheetGridViews.TimeEntryGrid.ActiveColumn = column;
                            if (column != null)
                            {
                                _checkMatter = column.ColumnType == ColumnType.Matter;
                                // Editable columns that ask for highlighting open the editor with
                                // all its text selected. Other columns open it without selecting,
                                // and read-only columns also turn the edit menu off.
                                if (!column.IsReadOnly && column.HighlightWhenEntered)
                                {
                                    _dataGridView.BeginEdit(true);
                                }
                                else
                                {
                                    if (column.IsReadOnly)
                                    {	
										// disable all the edit menu such as cut / copy / paste 
										// when the column is readonly
										_application.ChangeEditMenuStatus(false);
                                    }
                                    _dataGridView.BeginEdit(false);
                                }
                            }
                            else
                            {
                                _dataGridView.BeginEdit(false);
                                _checkMatter = false;
                            }

                            TimeEntry ent = itemRow as TimeEntry;
                            // Entering the entry's first empty column marks its adding as
                            // completed; an entry already marked complete is not touched again.
                            if (e.ColumnIndex == ent.FirstEmptyColumnIndex && (!ent.IsAddingCompleted))
                            {
                                ent.IsAddingCompleted = true;
                            }
                        }
                        else
						{
							LogHelper.LogInfo(
                                "Bypassed Enter Cell - Empty Active Roll: " + e.RowIndex + " : " +
                                e.ColumnIndex + " : " + DataGridView.Rows.Count);
						}
					}					
				}
				else
				{
					LogHelper.LogInfo(
						"Bypassed Enter Cell - Adding Row: " + e.RowIndex + " : " +
						e.ColumnIndex + " : " + DataGridView.Rows.Count);
				}

                // The timer status update runs after the processed branch and after both logged
                // bypass branches.
                _application.UpdateTimerStatus();

            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:_dataGridView_CellEnter Error occurs in cell enter", exception);
            }
        }

		/// <summary>
		/// Handle row selected to select the related cell.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The row arguments</param>
		private void ViewGrid_RowSelected(object sender, DataEventArgs<IRow> e)
		{
            // Moves to the first column of the selected entry's row; an entry that is not bound
            // gives -1, which PerformSelectCell rejects.
            SelectCell(0, _bindingSource.IndexOf((TimeEntry)e.Data));
		}

		/// <summary>
		/// Handle the ItemChanged event of BindingSource to refresh the specific row.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The item changed event arguments</param>
		private void _bindingSource_ItemChanged(object sender, ItemChangedArgs e)
		{
			// The changed row's index comes from the event, and the repaint is passed to
			// VisitorUtilities.InvokeHandler with the UI context; RefreshRow ignores indexes
			// outside the grid.
			VisitorUtilities.InvokeHandler(new Action(() => RefreshRow(e.Index)), _syncContext);
		}

		private void OnRowRefreshed(object sender, DataEventArgs<IRow> e)
		{
            // The entry's index is looked up inside the action, so it reflects the BindingSource
            // as it is when the action runs.
            VisitorUtilities.InvokeHandler(new Action(() => RefreshRow(_bindingSource.IndexOf((TimeEntry)e.Data))), _syncContext);
		}

		#region Editing Box Events

        /// <summary>
        /// Performs all task required when showing an editing control (textbox, etc).
        /// This is a separate method from _dataGridView_EditingControlShowing, because
        /// _dataGridView_EditingControlShowing is called on a worker thread while
        /// this method is designed to be called from the UI thread.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void PerformDataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            try
            {
                // Editing controls are set up only for the time entries view. For other views the
                // tracked text box and the edit menu keep their previous state.
                if (!_application.SelectedViewBar.Equals("Time Entries"))
                {
                    return;
                }

                // Tracked state is reset first so that nothing from the previous editor carries
                // over to the control now being shown.
                _userRateCurrentRowIndex = -1;

            	_currentTextBox = null;

				DataGridViewColumn currentColumn = DataGridView.Columns[DataGridView.CurrentCellAddress.X];
            	FindTextBoxColumn findTextBoxColumn = currentColumn.Tag as FindTextBoxColumn;
				if (findTextBoxColumn != null)
				{
					FindTextBox findTextBox = (FindTextBox)e.Control;
					// Removing the handler before adding it keeps a single Find handler on an
					// editing control that is shown again; removing a handler that is not attached
					// has no effect.
					findTextBox.Find -= new EventHandler(findTextBox_Find);
					findTextBox.Find += new EventHandler(findTextBox_Find);

					TextBox textBox = (TextBox)e.Control;
					_currentTextBox = textBox;

					textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
					textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;

					// Suggest-append completion draws from the column's own string collection.
					textBox.AutoCompleteCustomSource = findTextBoxColumn.AutoCompleteStringCollection;
				}
				else if (e.Control is MemoTextBox)
				{
					// The memo box is handed to the auto text component and is also tracked for
					// the edit commands; CellLeave later processes the box and detaches it.
					_autoTextComponent.TextComponent = e.Control as TextBox;
					_currentTextBox = _autoTextComponent.TextComponent;
				}
				else if (e.Control is DataGridViewComboBoxEditingControl)
				{
					ComboBox cb = e.Control as ComboBox;

					DataGridViewComboBoxEditingControl control = cb as DataGridViewComboBoxEditingControl;
                    if (control != null)
                    {
                        // The row is recorded so that cb_SelectedValueChanged can tell a choice
                        // made for this row from value changes reported for another row.
                        _userRateCurrentRowIndex = control.EditingControlRowIndex;
                    }

					cb.SelectedValueChanged -= new EventHandler(cb_SelectedValueChanged);
					cb.SelectedValueChanged += new EventHandler(cb_SelectedValueChanged);

				}
				else if (e.Control is TextBox)
            	{
            		TextBox textBox = (TextBox)e.Control;
            		_currentTextBox = textBox;

            		// A plain text box has completion switched off and its custom source removed.
            		textBox.AutoCompleteMode = AutoCompleteMode.None;
            		textBox.AutoCompleteSource = AutoCompleteSource.None;
            		textBox.AutoCompleteCustomSource = null;
				}
				else if (e.Control is ComboBox)
				{
					ComboBox cb = e.Control as ComboBox;
					// Other combo boxes report their selected index to the model column; the
					// handler is removed before it is added, so a reused control keeps one
					// subscription.
					cb.SelectedValueChanged -= new EventHandler(comboBox_SelectedValueChanged);
					cb.SelectedValueChanged += new EventHandler(comboBox_SelectedValueChanged);
				}

				// Cut, copy and paste are enabled only while a writable text box is being edited.
				if (_currentTextBox != null)
				{
					_application.ChangeEditMenuStatus(!_currentTextBox.ReadOnly);
				}
				else
				{
					_application.ChangeEditMenuStatus(false);
				}
            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:PerformDataGridView_EditingControlShowing() - Error", exception);
                
            }
        }
		

		/// <summary>
		/// Handle BeginToEditGridCell to prepare the custom AutoCompleteStringCollection 
		/// to the related Column and also catch the event of FindTextBox.Find if the 
		/// column is FindTextBoxColumn and bypasses Editing Process if current cell is 
		/// a ReadOnly cell.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The Editing Control_Showing event arguments</param>
		private void _dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			// The work is wrapped so that it runs on the grid's thread, directly when already
			// there and otherwise through a blocking Invoke.
			Action action = delegate
			{
				PerformDataGridView_EditingControlShowing(sender, e);
			};

			if (_dataGridView.InvokeRequired)
			{
				_dataGridView.Invoke(action);
			}
			else
			{
				action();
			}
		}

		private void cb_SelectedValueChanged(object sender, EventArgs e)
		{
        	try
        	{
        		ComboBox cb = sender as ComboBox;
				TimeEntry timeEntry = _worksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
				Staff staff = timeEntry.Staff;
				// Applies a user rate choice to the active entry. Nothing happens without a
				// selected item or a staff member, or when the event comes from a row other than
				// the one recorded at show time. For example, with the control shown for row 3, a
				// change reported for row 3 whose SelectedValue differs from RateName is logged
				// and sets Rate from GetRate of the selected item's text; the same change reported
				// for row 5 is ignored.
				if (cb.SelectedItem == null || staff == null)
        		{
        			return;
        		}

				DataGridViewComboBoxEditingControl control = cb as DataGridViewComboBoxEditingControl;
				int currentRowIndex;
				if (control != null)
				{
					currentRowIndex = control.EditingControlRowIndex;
				}
				else
				{
					currentRowIndex = -1;
				}

				if (_userRateCurrentRowIndex >= 0 && currentRowIndex == _userRateCurrentRowIndex)
				{
					if (timeEntry.RateName != (string) cb.SelectedValue)
					{
						string msgRateChange = string.Format(
							"User is changing USER RATE from {0} to {1}. Time Slip ID: {2} CodeUnique: {3}.",
							timeEntry.RateName, cb.SelectedItem, timeEntry.Id, timeEntry.ExternalId);
						LogHelper.LogInfo(msgRateChange);

						timeEntry.Rate = timeEntry.GetRate(cb.SelectedItem.ToString());
					}
				}
			}
			catch (Exception ex)
        	{
				LogHelper.LogError("GridController:cb_SelectedValueChanged - Error", ex);
        	}
		}

		private void findTextBox_Find(object sender, EventArgs e)
		{
			try
			{
				TextBox findTextBox = sender as TextBox;
				// The text typed in a find box is passed to the grid model's find processing.
				_worksheet.WorksheetGridViews.TimeEntryGrid.ProcessFind(findTextBox.Text);
			}
			catch (Exception ex)
			{
				LogHelper.LogError("GridController:findTextBox_Find - Error", ex);
			}
		}

		private void comboBox_SelectedValueChanged(object sender, EventArgs e)
		{
			try
			{
				ComboBox comboBox = sender as ComboBox;
				DataGridViewColumn currentColumn = DataGridView.Columns[DataGridView.CurrentCellAddress.X];
				ComboBoxColumn column = currentColumn.Tag as ComboBoxColumn;

				// The chosen index goes to the model ComboBoxColumn tagged on the current grid
				// column.
				column.SelectIndex(comboBox.SelectedIndex);
			}
			catch (Exception exception)
			{
				LogHelper.LogError("GridController:comboBox_SelectedValueChanged - Error", exception);
			}
		}

		#endregion

        /// <summary>
        /// change the cell parsing to return Matter or Task object instead of using string.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void _dataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            try
            {
                // Matter and Task cells turn the typed text into model objects. A Task that parses
                // to null or empty is replaced with whatever the find provider returns for an
                // empty search.
                if (e.DesiredType.Equals(typeof(Matter)))
                {
                    e.Value = Matter.Parse((string)e.Value);
                    e.ParsingApplied = true;
                }
                else if (e.DesiredType.Equals(typeof(Task)))
                {
                    Task task = Task.Parse((string)e.Value);
                    if (Task.IsNullOrEmpty(task))
                    {
                        task = _application.FindProvider.FindTask(null, Task.Empty, "");
                    }
                    e.Value = task;
                    e.ParsingApplied = true;
                }
                else if (e.DesiredType.Equals(typeof(TimeSpan)))
                {
                    // Duration text is read as decimal hours in the current culture and converted
                    // to whole minutes with Convert.ToInt32 rounding. For example, "1.25" gives
                    // 1.25 * 60 = 75 minutes, a TimeSpan of 1:15, and "0.01" gives 0.6, which
                    // rounds to 1 minute. Empty text gives zero. Text that is not a number sets
                    // ParsingApplied to false, which leaves the value to the grid's own parsing.
                    try
                    {
                        if (!string.IsNullOrEmpty(e.Value.ToString()))
                        {
                            decimal totalTime = Convert.ToDecimal(e.Value);
                            int totalMinutes = Convert.ToInt32(totalTime * 60);
                            e.Value = new TimeSpan(0, totalMinutes, 0);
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
                else if (e.DesiredType.Equals(typeof(int)))
                {
                    // Empty text in an int column becomes 0; any other text is left to the grid's
                    // default parsing.
                    if (string.IsNullOrEmpty(e.Value.ToString()))
                    {
                        e.Value = 0;
                        e.ParsingApplied = true;
                    }
                }
                
            }
            catch(Exception exception)
            {
                LogHelper.LogError("GridController:comboBox_SelectedValueChanged - Error", exception);
            }
        }

        /// <summary>
		/// Handle ColumnsLoaded to refresh the DataGridView.
		/// </summary>
		/// <param name="columns">The columns to load</param>
		private void LoadColumns(List<Column> columns)
		{
			try
			{
				// Every grid column is replaced with one built by CreateColumn, added in list
				// order, so grid indexes match the list's indexes.
				DataGridView.Columns.Clear();

				foreach (Column column in columns)
				{
					DataGridView.Columns.Add(CreateColumn(column));
				}
			}
			catch(Exception exception)
			{
				LogHelper.LogError("GridController:LoadColumns - Error", exception);
			}
		
		}
	
		/// <summary>
		/// Handle ColumnAdded to add the column to the DataGridView.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The event arguments</param>
		private void ViewGrid_ColumnAdded(object sender, DataEventArgs<Column> e)
		{
			try
			{
				// The new column is appended after the existing ones.
				DataGridViewColumn column = CreateColumn(e.Data);
				DataGridView.Columns.Add(column);
			}
			catch (Exception exception)
			{
				LogHelper.LogError("GridController:ViewGrid_ColumnAdded - Error", exception);
			}
		}
		
		/// <summary>
		/// Handle ColumnsCleared to clear all column of the DataGridView.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The event arguments</param>
		private void ViewGrid_ColumnsCleared(object sender, EventArgs e)
		{
			try
			{
				_dataGridView.Columns.Clear();
			}
			catch(Exception exception)
			{
				LogHelper.LogError("GridController:ViewGrid_ColumnsCleared - Error", exception);
			}

		}

		/// <summary>
		/// Handle RowRemoved to remove the related row from the DataGridView.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The event arguments</param>
		private void GridView_RowRemoved(object sender, DataEventArgs<IRow> e)
		{
            // Invoke runs the removal on the grid's thread and waits for it to finish.
            DataGridView.Invoke(new Action(() => RowRemovedImpl((TimeEntry)e.Data)));
		}

        private void RowRemovedImpl(TimeEntry item)
		{
			try
			{
				// Ignored during a reload, because LoadRowsImpl re-reads the model's whole row
				// list anyway.
				if (_isLoading) { return; }

				lock (this)
				{
					_isLoading = true;
                    _bindingSource.Remove(item);
					_isLoading = false;
				}
			}
			catch(Exception exception)
			{
				LogHelper.LogError("GridController:GridView_RowRemoved - Error", exception);
			}
		}

		/// <summary>
		/// Handle RowAdded to add a row to the DataGridView.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The event arguments</param>
		private void GridView_RowAdded(object sender, DataEventArgs<IRow> e)
		{
            // Invoke runs the addition on the grid's thread and waits for it to finish.
            DataGridView.Invoke(new Action(() => RowAddedImpl((TimeEntry)e.Data)));
		}

		private void RowAddedImpl(TimeEntry entry)
		{
			try
			{
				if (_isLoading) { return; }

				lock (this)
				{
					_isLoading = true;

					// Contains keeps an entry that is already bound from appearing twice.
					if (!_bindingSource.Contains(entry))
					{
						_bindingSource.Add(entry);
					}

					_isLoading = false;
				}
			}
			catch(Exception exception)
			{
				LogHelper.LogError("GridController:GridView_RowAdded - Error", exception);
			}
		}

		/// <summary>
		/// Select cell in the UI thread by using Invoke method
		/// </summary>
		/// <param name="columnIndex">the Nth column</param>
		/// <param name="rowIndex">the Nth row</param>
		private void SelectCell(int columnIndex, int rowIndex)
		{
			// SelectCell has to be invoked in the DataGridView thread
			//  to make the selected blocky shown client side immediately.
			Action action = delegate
			{
				PerformSelectCell(columnIndex, rowIndex);
			};

			// The action runs at once on the UI thread and otherwise goes through a blocking
			// Invoke.
			if (_dataGridView.InvokeRequired)
			{
				_dataGridView.Invoke(action);				
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Does nothing for a row outside the grid, for a cell that is already current, or when
		/// CurrentGridView is a different grid. Otherwise it makes the cell current and opens its
		/// editor without selecting its text; setting CurrentCell raises CellEnter for the new
		/// cell.
		/// </summary>
		private void PerformSelectCell(int columnIndex, int rowIndex)
		{
			try
			{
                if (rowIndex >= DataGridView.Rows.Count || rowIndex < 0)
                {
                    return;
                }

				if (DataGridView.CurrentCellAddress.X == columnIndex)
				{
					if (DataGridView.CurrentCellAddress.Y == rowIndex)
					{
						return;
					}
				}

				if (TimesheetDataGridView.CurrentGridView != DataGridView)
				{
					return;
				}

				DataGridView.CurrentCell = DataGridView[columnIndex, rowIndex];                
                DataGridView.BeginEdit(false);
			}
			catch(Exception exception)
			{
				LogHelper.LogError("GridController:SelectCell() - Error occurs when selecting cell", exception);
			}

		}

		/// <summary>
		/// Refresh the specific row of the DataGridView.
		/// </summary>
		/// <param name="index">The Nth row</param>
		private void RefreshRow(int index)
		{
            // Invalidating the row makes it repaint, which runs RowPrePaint and CellPainting for
            // it. Indexes outside the grid, such as -1 for an entry that is not bound, are
            // ignored.
            try
            {
                if (index >= 0 && index < DataGridView.RowCount)
			    {
				    DataGridView.InvalidateRow(index);			        
			    }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:RefreshRow - Error", exception);
            }
		}
		
		/// <summary>
		/// Empty and re-load all data from the TimeEntryGrid to the DataGridView, 
		/// </summary>
		public void LoadRows()
		{
			// LoadRowsImpl runs on the grid's thread, and the caller waits for it to finish.
			DataGridView.Invoke(new Action(LoadRowsImpl));
		}

		/// <summary>
		/// Rebuilds the BindingSource from a copy of the model's rows, skipping anything that is
		/// not a TimeEntry, and then puts the current cell back at the saved UUID and column index.
		/// </summary>
		private void LoadRowsImpl()
		{
            try
            {
                lock (this)
                {
                    _isLoading = true;

                    int currentRowIndex = 0;
					try
					{
						_bindingSource.Clear();

						List<IRow> rows = new List<IRow>(_worksheet.WorksheetGridViews.TimeEntryGrid.Rows);

						int i = 0;
						foreach (IRow row in rows)
						{
							TimeEntry entry = row as TimeEntry;
							if (entry == null) { continue; }

							_bindingSource.Add(entry);

							// The counter i counts only added entries, so it matches the
							// BindingSource index. For example, model rows A, B (not a TimeEntry)
							// and C, with the saved UUID equal to C's, give index 1. No match
							// leaves index 0, the first row.
							if (entry.UUIDString == this._currentRowUUID)
							{
								currentRowIndex = i;
							}

							i++;
						}
					}
					finally
					{
						// The finally block clears the flag even when filling fails, so the paint
						// and row handlers are not left switched off.
						_isLoading = false;
					}

                    try
                    {
                        // ignore if CurrentRowIndex is out of range

                        if(DataGridView.Rows.Count > 0 && currentRowIndex < DataGridView.Rows.Count)
                        {
							// A saved column index beyond the current columns raises
							// ArgumentOutOfRangeException, which is swallowed, so in that case
							// this step does not move the current cell.
							DataGridView.CurrentCell = DataGridView[_currentColumnIndex, currentRowIndex];
                        }
                    }
                    catch(ArgumentOutOfRangeException) { }
                   
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError("GridController:LoadRows - Error", exception);
            }
			
		}

		private void OnRowsLoaded()
		{
		    // The read-only refresh is handed to VisitorUtilities.InvokeHandler with the captured
		    // UI context.
		    VisitorUtilities.InvokeHandler(new Action(RefreshRowsReadOnlyStatus), _syncContext);
		}

		private void RefreshRowsReadOnlyStatus()
		{
			try
			{
				if(_dataGridView.RowCount <= 0)
				{
					return;
				}
			
				for(int i = 0; i < _dataGridView.RowCount; i++)
				{
					TimeEntry entry = (TimeEntry)_dataGridView.Rows[i].DataBoundItem;
					// Each row's ReadOnly is set to match its entry, which also unlocks rows whose
					// entry is editable, whereas SelectionChanged only locks rows.
					DataGridView.Rows[i].ReadOnly = entry.IsReadOnly;
				}

			}
			catch(Exception exception)
			{
				LogHelper.LogError("GridController:RefreshRowsReadOnlyStatus - Error in refreshing the row read only status", exception);
			}
		}

        /// <summary>
        /// Create a specific DataGridViewColumn according to the column type.
        /// </summary>
        /// <param name="column">The column associated with this new DataGridViewColumn</param>
        /// <returns></returns>
        private DataGridViewColumn CreateColumn(Column column)
		{
			DataGridViewColumn viewGridColumn;
			try
			{
				// Picks the grid column class from the model column type, then copies the shared
				// settings onto it: the Tag, the name from Key, the width, header, read-only flag,
				// bound property and format. Null is returned when any step throws.
				switch (column.ColumnType)
				{
					case ColumnType.Memo:
						viewGridColumn = new MemoColumn();
						break;
					case ColumnType.Matter:
						// Matter and Task columns both use FindButtonTextBoxColumn; CellParsing
						// turns their text into Matter or Task objects.
						viewGridColumn = new FindButtonTextBoxColumn();
						break;
					case ColumnType.Task:
						viewGridColumn = new FindButtonTextBoxColumn();
						break;
                    case ColumnType.ComboBox:
                        viewGridColumn = new DataGridViewComboBoxColumn();
                        ComboBoxColumn labelPickListColumn = column as ComboBoxColumn;
                    
                        DataGridViewComboBoxColumn dgvColumn = viewGridColumn as DataGridViewComboBoxColumn;
                        // Combo cells show no drop-down button outside editing and take their
                        // items from the model ComboBoxColumn's DataSource.
                        dgvColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                        dgvColumn.DataPropertyName = column.PropertyName;
                        dgvColumn.DataSource = labelPickListColumn.DataSource;
                        break;
					case ColumnType.Boolean:
						DataGridViewCheckBoxColumn checkBoxColumn = new DataGridViewCheckBoxColumn();
						// Read-only check boxes are drawn flat and gray.
						if(column.IsReadOnly)
						{
							checkBoxColumn.FlatStyle = FlatStyle.Flat;
							checkBoxColumn.CellTemplate.Style.ForeColor = Color.Gray;
						}
						viewGridColumn = checkBoxColumn;
						break;
                    case ColumnType.Duration:
                    case ColumnType.Time:
                        viewGridColumn = new DataGridViewTextBoxColumn();
						// Duration and time values are right-aligned.
						viewGridColumn.CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                        break;
					default:
						viewGridColumn = new DataGridViewTextBoxColumn();
						break;
				}

				// The model Column in Tag is what the width, cell-enter, combo and find handlers
				// read back from the grid column.
				viewGridColumn.Tag = column;
                viewGridColumn.Name = column.Key;
				viewGridColumn.Width = column.Width;
				viewGridColumn.Resizable = DataGridViewTriState.True;
				viewGridColumn.HeaderText = column.HeaderText;
				// Programmatic sort mode stops the grid sorting itself on header clicks;
				// DataGridView_ColumnHeaderMouseClick sorts the model instead and sets the glyph.
				viewGridColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
				viewGridColumn.ReadOnly = column.IsReadOnly;
				viewGridColumn.DataPropertyName = column.PropertyName;
				
				// The format string is applied only when the model column reports that it has
				// formatting.
				if(column.HasFormatting)
				{
					viewGridColumn.CellTemplate.Style.Format = column.Format;
				}
			}
			catch (Exception exception)
			{
				LogHelper.LogError("GridController:CreateColumn - Error", exception);
				viewGridColumn = null;
			}

			return viewGridColumn;
		}
		
		/// <summary>
		/// customer row comparer implement for different column type such as date, hour and min and number data.
		/// </summary>
		class RowComparer: IComparer<IRow>
		{
			/// <summary>
			/// The field is static, so it is shared by every RowComparer. Each constructor
			/// overwrites it for Ascending or Descending, and a SortOrder of None keeps whatever
			/// value the last comparer set.
			/// </summary>
			static int sortOrderModifier = 1;
			string _propertyName;
			string _format;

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

			#region IComparer<IRow> Members

			public int Compare(IRow x, IRow y)
			{
				TimeEntry te1 = (TimeEntry)x;
				TimeEntry te2 = (TimeEntry)y;

				// The comparison is on the formatted strings; strings that both read as numbers
				// compare as numbers. Date columns use the "yyyy/MM/dd" format: zero-padded
				// year-first text orders the same way as the dates do.
				string s1 = te1.GetValue(_propertyName, _format);
				string s2 = te2.GetValue(_propertyName, _format);
				decimal d1;
				decimal d2;
				int result;
				// For example, "9" and "10" both parse, and 9 < 10 gives -1 before the sign is
				// applied. "abc" against "10" falls back to string.Compare with the current
				// culture's rules.
				if (decimal.TryParse(s1, out d1) && decimal.TryParse(s2, out d2))
				{
					result = d1.CompareTo(d2);
				}
				else
				{
					result = string.Compare(s1, s2);
				}
				// Multiplying by -1 reverses the result for descending order; an equal pair stays
				// 0.
				return result * sortOrderModifier;
			}

			#endregion
		}		
		#endregion
    }

    
}
