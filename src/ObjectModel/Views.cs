using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Leap.Timesheet.ObjectModel.Events;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// One of the views of a worksheet. A view without a worksheet of its own belongs to whichever
    /// worksheet is active.
    /// </summary>
    public abstract class View
    {
        protected readonly Application _application;
        readonly Worksheet _worksheet;

        public event EventHandler Activated;
        public event EventHandler Leave;

        protected View(Application application, Worksheet worksheet)
        {
            _application = application;
            _worksheet = worksheet;
        }

        /// <summary>
        /// Set on activation, so the first cell enter after it is skipped.
        /// </summary>
        public bool ByPassCellEnter { get; set; }

        Worksheet Worksheet
        {
            get { return _worksheet ?? _application.Worksheets.ActiveWorksheet; }
        }

        public bool IsSelected
        {
            get { return Worksheet != null && Worksheet.WorksheetGridViews.ViewSelected == this; }
        }

        public void Activate()
        {
            WorksheetGridViews views = Worksheet.WorksheetGridViews;
            View left = views.ViewSelected;
            if (left != null && left != this && left.Leave != null)
            {
                left.Leave(left, EventArgs.Empty);
            }
            views.ViewSelected = this;
            ByPassCellEnter = true;
            if (Activated != null)
            {
                Activated(this, EventArgs.Empty);
            }
            _application.Worksheets.OnViewActivated(this);
        }
    }

    /// <summary>
    /// The rows of a view, the active one among them, and the matter of the active row with its
    /// most recent activities.
    /// </summary>
    public abstract class ViewMatterInfo : View
    {
        IRow _activeRow;

        public event EventHandler ColumnsCleared;
        public event EventHandler<DataEventArgs<Column>> ColumnAdded;
        public event EventHandler RowsLoaded;
        public event EventHandler<DataEventArgs<IRow>> RowRefreshed;
        public event EventHandler<DataEventArgs<IRow>> RowFocused;
        public event EventHandler<DataEventArgs<int>> ColumnFocused;
        public event EventHandler<DataEventArgs<IRow>> RowAdded;
        public event EventHandler<DataEventArgs<IRow>> RowRemoved;
        public event EventHandler EditSelectedCellText;

        protected ViewMatterInfo(Application application, Worksheet worksheet) : base(application, worksheet)
        {
            Rows = new List<IRow>();
            SelectedRows = new List<IRow>();
        }

        public List<IRow> Rows { get; private set; }
        public List<IRow> SelectedRows { get; private set; }
        public Column ActiveColumn { get; set; }

        /// <summary>
        /// Moving to a row on another matter raises the application's MatterChanged.
        /// </summary>
        public IRow ActiveRow
        {
            get { return _activeRow; }
            set
            {
                Matter before = Matter;
                _activeRow = value;
                if (!SameMatter(before, Matter))
                {
                    _application.OnMatterChanged();
                }
            }
        }

        public Matter Matter
        {
            get
            {
                var row = _activeRow as RowBase;
                return row == null ? null : row.Matter;
            }
        }

        /// <summary>
        /// The last five saved rows on the matter of the active row, newest first.
        /// </summary>
        public List<RowBase> RecentActivities
        {
            get
            {
                Matter matter = Matter;
                return Rows.OfType<RowBase>()
                           .Where(r => r.Id > 0 && matter != null && SameMatter(r.Matter, matter))
                           .OrderByDescending(r => r.Date).ThenByDescending(r => r.Id)
                           .Take(5).ToList();
            }
        }

        internal static bool SameMatter(Matter a, Matter b)
        {
            return a == b || (a != null && b != null && a.Number == b.Number);
        }

        /// <summary>
        /// Resolves the text typed in the active column: a matter by number, description or
        /// client, or a task through the find provider.
        /// </summary>
        public void ProcessFind(string text)
        {
            var row = ActiveRow as RowBase;
            if (row == null || row.IsReadOnly || ActiveColumn == null)
            {
                return;
            }
            switch (ActiveColumn.ColumnType)
            {
                case ColumnType.Matter:
                case ColumnType.Client:
                    Matter matter = _application.FindProvider.FindMatter(text);
                    if (matter != null)
                    {
                        row.Matter = matter;
                    }
                    break;
                case ColumnType.Task:
                    row.Task = FindTask(row, text);
                    break;
                default:
                    return;
            }
            RefreshRow(row);
        }

        protected abstract Task FindTask(RowBase row, string text);

        public void LoadRows(IEnumerable<IRow> rows)
        {
            Rows.Clear();
            Rows.AddRange(rows);
            if (_activeRow != null && !Rows.Contains(_activeRow))
            {
                ActiveRow = null;
            }
            Raise(RowsLoaded, EventArgs.Empty);
        }

        public void AddRow(IRow row)
        {
            Rows.Add(row);
            Raise(RowAdded, new DataEventArgs<IRow>(row));
        }

        public void RemoveRow(IRow row)
        {
            if (Rows.Remove(row))
            {
                SelectedRows.Remove(row);
                if (_activeRow == row)
                {
                    ActiveRow = null;
                }
                Raise(RowRemoved, new DataEventArgs<IRow>(row));
            }
        }

        public void RefreshRow(IRow row)
        {
            Raise(RowRefreshed, new DataEventArgs<IRow>(row));
        }

        public void FocusRow(IRow row)
        {
            Raise(RowFocused, new DataEventArgs<IRow>(row));
        }

        public void FocusColumn(int columnIndex)
        {
            Raise(ColumnFocused, new DataEventArgs<int>(columnIndex));
        }

        public void EditText(EditTextMethod method)
        {
            Raise(EditSelectedCellText, new EditTextArgs(method));
        }

        void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        void Raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The rows selected in the grid, in row order.
        /// </summary>
        public abstract List<IRow> GetSelectedRows();
    }

    /// <summary>
    /// The time entries of one worksheet.
    /// </summary>
    public class ViewGrid : ViewMatterInfo
    {
        public ViewGrid(Application application, Worksheet worksheet) : base(application, worksheet)
        {
        }

        public Func<List<IRow>> NotifyGetSelectedTimeEntries { get; set; }

        protected override Task FindTask(RowBase row, string text)
        {
            return _application.FindProvider.FindTask(row.Matter, row.Task, text);
        }

        public override List<IRow> GetSelectedRows()
        {
            return NotifyGetSelectedTimeEntries == null ? new List<IRow>() : NotifyGetSelectedTimeEntries();
        }
    }

    /// <summary>
    /// The matter info of the cost recovery view.
    /// </summary>
    public abstract class CostRecoveryViewMatterInfo : ViewMatterInfo
    {
        protected CostRecoveryViewMatterInfo(Application application) : base(application, null)
        {
        }
    }

    /// <summary>
    /// The logged-in user's cost recoveries; one for the application, shown on every worksheet.
    /// </summary>
    public class CostRecoveryGridView : CostRecoveryViewMatterInfo
    {
        readonly Dictionary<Worksheet, Func<List<IRow>>> _selections = new Dictionary<Worksheet, Func<List<IRow>>>();

        public CostRecoveryGridView(Application application) : base(application)
        {
        }

        /// <summary>
        /// Each worksheet's grid hands in its selection when the worksheet is added, so it is kept
        /// for the worksheet added last; reading it gives the active worksheet's.
        /// </summary>
        public Func<List<IRow>> NotifyGetSelectedCostRecoveries
        {
            get
            {
                Func<List<IRow>> selection;
                Worksheet worksheet = _application.Worksheets.ActiveWorksheet;
                return worksheet != null && _selections.TryGetValue(worksheet, out selection) ? selection : null;
            }
            set { _selections[_application.Worksheets.Last()] = value; }
        }

        protected override Task FindTask(RowBase row, string text)
        {
            return _application.FindProvider.Find(Task.CostRecoveryTypes, text) ?? row.Task;
        }

        public override List<IRow> GetSelectedRows()
        {
            return NotifyGetSelectedCostRecoveries == null ? new List<IRow>() : NotifyGetSelectedCostRecoveries();
        }
    }

    /// <summary>
    /// The views of one worksheet; enumerating gives the time entry view, then the cost recovery
    /// view.
    /// </summary>
    public class WorksheetGridViews : IEnumerable<View>
    {
        public WorksheetGridViews(Application application, Worksheet worksheet)
        {
            TimeEntryGrid = new ViewGrid(application, worksheet);
            CostRecoveryGrid = application.CostRecoveryGridView;
            ViewSelected = application.WorksheetViewBar.CurrentView == Types.CostRecovery
                               ? (View)CostRecoveryGrid
                               : TimeEntryGrid;
        }

        public ViewGrid TimeEntryGrid { get; private set; }
        public CostRecoveryGridView CostRecoveryGrid { get; private set; }
        public View ViewSelected { get; set; }

        public ViewMatterInfo Selected
        {
            get { return (ViewMatterInfo)ViewSelected; }
        }

        public IEnumerator<View> GetEnumerator()
        {
            yield return TimeEntryGrid;
            yield return CostRecoveryGrid;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
