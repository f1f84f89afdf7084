/*
 * Builds the model's menu bar, status bar, tool bar, view bar and worksheet bar, defines the
 * columns of the two grid views, and holds the commands their items run. CreateBars makes what is
 * needed before login and hooks worksheet and server events. FillBars adds what depends on the
 * logged-in user and the server settings. Commands that add, delete, save or refresh rows first
 * raise the Leaving…Cell events, then change rows and views. Server work goes through RunOnServer
 * with a result callback and a failure callback. A single running timer is kept in _playing and
 * advanced by a one-second ticker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.Events;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The columns, the bars and the commands their items run.
    /// </summary>
    public partial class Application
    {
        /// <summary>
        /// View names shown on the view bar and returned by SelectedViewBar.
        /// </summary>
        const string TimeEntriesView = "Time Entries";
        const string CostRecoveriesView = "Cost Recoveries";

        DropDownButton _editMenu;
        ToolTipButton _timerButton;
        Label _serverLabel;
        Label _userLabel;
        ProgressBar _progressBar;
        /// <summary>
        /// _playing is the entry whose timer runs, or null when none runs. _playStarted and
        /// _playElapsed record when it started and its elapsed time at that moment.
        /// </summary>
        TimeEntry _playing;
        DateTime _playStarted;
        TimeSpan _playElapsed;
        /// <summary>
        /// Created on the first timer start and kept afterwards. It fires every second whether or
        /// not an entry is playing.
        /// </summary>
        System.Threading.Timer _ticker;

        public MenuBar MenuBar { get; private set; }
        public ToolBar ToolBar { get; private set; }
        public StatusBar StatusBar { get; private set; }
        public WorksheetBar WorksheetBar { get; private set; }
        public ViewBar WorksheetViewBar { get; private set; }

        /// <summary>
        /// The name of the current view, as the view bar shows it.
        /// </summary>
        public string SelectedViewBar
        {
            // Any view other than CostRecovery reads as the time entries view.
            get { return WorksheetViewBar.CurrentView == Types.CostRecovery ? CostRecoveriesView : TimeEntriesView; }
        }

        IEnumerable<Column> CreateTimeEntryColumns()
        {
            yield return new Column("Date", "Date", "Date", ColumnType.Date, 80) { IsReadOnly = true, Format = "dd/MM/yyyy" };
            // The matter and task columns take delegates, so the codes they offer are read when
            // the delegate is called, not fixed when the column is made.
            yield return new FindTextBoxColumn("Matter", "Matter", "Matter", ColumnType.Matter, () => Matter.All.Select(m => m.Number), 80);
            yield return new Column("Client", "Client", "ClientName", ColumnType.Matter, 160) { IsReadOnly = true };
            yield return new FindTextBoxColumn("Task", "Task", "Task", ColumnType.Task, () => Task.All.Select(t => t.Code), 60);
            yield return new Column("Memo", "Memo", "Memo", ColumnType.Memo, 300) { HighlightWhenEntered = false };
            yield return new Column("Elapsed", "Elapsed", "Elapsed", ColumnType.Duration, 60) { Format = @"hh\:mm" };
            // The rate column gets a delegate for the active time entry, so it reads whichever row
            // is active when it is called.
            yield return new UserRateComboBoxColumn("UseRate", "Rate", "RateName", () => ActiveTimeEntry, 90);
            yield return new Column("IsFixedFee", "Fixed Fee", "IsFixedFee", ColumnType.Boolean, 60);
        }

        IEnumerable<Column> CreateCostRecoveryColumns()
        {
            yield return new Column("Date", "Date", "Date", ColumnType.Date, 80) { IsReadOnly = true, Format = "dd/MM/yyyy" };
            yield return new CostRecoveryFindTextBoxColumn("Matter", "Matter", "Matter", ColumnType.Client, () => Matter.All.Select(m => m.Number), 80);
            yield return new Column("Client", "Client", "ClientName", ColumnType.Client, 160) { IsReadOnly = true };
            yield return new CostRecoveryFindTextBoxColumn("Task", "Type", "Task", ColumnType.Task, () => Task.CostRecoveryTypes.Select(t => t.Code), 60);
            yield return new Column("Memo", "Memo", "Memo", ColumnType.Memo, 220) { HighlightWhenEntered = false };
            yield return new Column("Quantity", "Quantity", "Quantity", ColumnType.Text, 60);
            yield return new Column("Amount", "Amount", "Amount", ColumnType.Currency, 80) { Format = "N2" };
            yield return new Column("PaymentMethod", "Payment Method", "PaymentMethod", ColumnType.Text, 100);
            // The expense type choices are the names of the ExpenseType members.
            yield return new CostRecoveryComboBoxColumn("ExpenseType", "Expense Type", "ExpenseTypeName", Enum.GetNames(typeof(ExpenseType)), 90);
        }

        TimeEntry ActiveTimeEntry
        {
            get
            {
                Worksheet worksheet = Worksheets.ActiveWorksheet;
                // Null when no worksheet is active or when the active row is not a TimeEntry.
                return worksheet == null ? null : worksheet.WorksheetGridViews.TimeEntryGrid.ActiveRow as TimeEntry;
            }
        }

        /// <summary>
        /// The bars that need nothing from the server.
        /// </summary>
        void CreateBars()
        {
            MenuBar = new MenuBar();
            var fileMenu = new DropDownButton("File", ImageKey.None);
            fileMenu.Items.Add(new Button("Refresh", ImageKey.None, Refresh) { Keys = Keys.F5 });
            fileMenu.Items.Add(new Separator());
            fileMenu.Items.Add(new Button("Exit", ImageKey.None, Exit));
            MenuBar.Items.Add(fileMenu);
            _editMenu = new DropDownButton("Edit", ImageKey.None);
            // The edit items start disabled. ChangeEditMenuStatus turns them on or off together.
            _editMenu.Items.Add(new Button("Undo", ImageKey.None, () => EditText(EditTextMethod.Undo)) { Enabled = false });
            _editMenu.Items.Add(new Separator());
            _editMenu.Items.Add(new Button("Cut", ImageKey.None, () => EditText(EditTextMethod.Cut)) { Enabled = false });
            _editMenu.Items.Add(new Button("Copy", ImageKey.None, () => EditText(EditTextMethod.Copy)) { Enabled = false });
            _editMenu.Items.Add(new Button("Paste", ImageKey.None, () => EditText(EditTextMethod.Paste)) { Enabled = false });
            _editMenu.Items.Add(new Separator());
            _editMenu.Items.Add(new Button("Select All", ImageKey.None, () => EditText(EditTextMethod.SelectAll)) { Enabled = false });
            MenuBar.Items.Add(_editMenu);

            StatusBar = new StatusBar();
            _serverLabel = new Label { DisplayStyle = DisplayStyle.ImageAndText };
            _userLabel = new Label { DisplayStyle = DisplayStyle.Text, Spring = true };
            _progressBar = new ProgressBar { Visible = false };
            // Called once here so the label shows the current status before the first status
            // change arrives.
            UpdateServerLabel();
            StatusBar.Items.Add(_serverLabel);
            StatusBar.Items.Add(new Separator());
            StatusBar.Items.Add(_userLabel);
            StatusBar.Items.Add(_progressBar);
            // Status changes update the label through Post rather than directly in the handler.
            ServerDetector.StatusChanged += (sender, e) => Post(UpdateServerLabel);

            ToolBar = new ToolBar();
            WorksheetViewBar = new ViewBar();
            WorksheetBar = new WorksheetBar();
            // Adding or removing a worksheet rebuilds the whole worksheet bar.
            Worksheets.WorksheetAdded += (sender, e) => UpdateWorksheetBar();
            Worksheets.WorksheetRemoved += (sender, e) => UpdateWorksheetBar();
            Worksheets.WorksheetActivated += (sender, e) =>
            {
                foreach (Button button in WorksheetBar.Buttons)
                {
                    // Only the button whose Tag is the activated worksheet is highlighted.
                    button.Highlighted = button.Tag == e.Data;
                }
                // The matter info and the timer button follow the newly active worksheet.
                OnMatterChanged();
                UpdateTimerStatus();
            };
            Worksheets.ViewActivated += (sender, e) => OnMatterChanged();
        }

        /// <summary>
        /// The bars that show what the server gave at login.
        /// </summary>
        void FillBars()
        {
            // Needs User, ServerSettings and _staff, so it runs after login, unlike CreateBars.
            _userLabel.Text = User.Name;
            var newButton = new SplitButton("New", ImageKey.NewDocumentHS, NewEntry) { IsToolTipShown = true, ToolTipText = "New entry" };
            newButton.Items.Add(new Button("Time Entry", ImageKey.None, NewTimeEntry));
            // The cost recovery item and view exist only when the server enables cost recovery.
            if (ServerSettings.CostRecoveryEnabled)
            {
                newButton.Items.Add(new Button("Cost Recovery", ImageKey.None, NewCostRecovery));
            }
            ToolBar.Items.Add(newButton);
            ToolBar.Items.Add(new Separator());
            ToolBar.Items.Add(new Button("Delete", ImageKey.DeleteHS, Delete));
            ToolBar.Items.Add(new Separator());
            // The button starts disabled. UpdateTimerStatus enables it when the active entry is
            // editable.
            _timerButton = new ToolTipButton("Start Timer", ImageKey.timer_inactive, StartStopTimeEntryTimer) { ToolTipText = "Start or pause the timer of the selected entry", Enabled = false };
            ToolBar.Items.Add(_timerButton);
            ToolBar.Items.Add(new Separator());
            var staffButton = new DropDownButton("Staff", ImageKey.None) { IsToolTipShown = true, ToolTipText = "Open a staff member's worksheet" };
            foreach (Staff staff in _staff)
            {
                // Each item's delegate opens the worksheet of its own staff member.
                Staff member = staff;
                staffButton.Items.Add(new Button(staff.Name, ImageKey.None, () => OpenStaffWorksheet(member)));
            }
            ToolBar.Items.Add(staffButton);
            ToolBar.Items.Add(new Button("Close Worksheet", ImageKey.ExpirationHS, CloseWorksheet));

            WorksheetViewBar.Add(TimeEntriesView, Types.TimeEntry);
            if (ServerSettings.CostRecoveryEnabled)
            {
                WorksheetViewBar.Add(CostRecoveriesView, Types.CostRecovery);
            }
        }

        void UpdateServerLabel()
        {
            // Any status other than Online shows as Disconnected.
            bool online = ServerDetector.ServerStatus == ServerStatus.Online;
            _serverLabel.Text = online ? "Connected" : "Disconnected";
            _serverLabel.Image = online ? ImageKey.InternetConnected : ImageKey.InternetDisconnected;
        }

        void UpdateWorksheetBar()
        {
            // Buttons are recreated for every worksheet, with the active one highlighted, and the
            // bar is then told they changed.
            WorksheetBar.Buttons.Clear();
            foreach (Worksheet worksheet in Worksheets)
            {
                Worksheet sheet = worksheet;
                WorksheetBar.Buttons.Add(new Button(sheet.Name, ImageKey.None, sheet.Activate) { Tag = sheet, Highlighted = sheet == Worksheets.ActiveWorksheet });
            }
            WorksheetBar.OnButtonsChanged();
        }

        public void ChangeEditMenuStatus(bool enabled)
        {
            // OfType skips the separators, so only the five command items change.
            foreach (Button button in _editMenu.Items.OfType<Button>())
            {
                button.Enabled = enabled;
            }
        }

        void EditText(EditTextMethod method)
        {
            Worksheet worksheet = Worksheets.ActiveWorksheet;
            if (worksheet != null)
            {
                // Forwards the command to the selected view of the active worksheet. Without an
                // active worksheet it does nothing.
                worksheet.WorksheetGridViews.Selected.EditText(method);
            }
        }

        void NewEntry()
        {
            if (WorksheetViewBar.CurrentView == Types.CostRecovery)
            {
                NewCostRecovery();
            }
            else
            {
                NewTimeEntry();
            }
        }

        /// <summary>
        /// Adds a time entry for the active worksheet's staff member, dated today, with the
        /// default task and their first rate, and puts the cursor in its first empty cell.
        /// </summary>
        public void NewTimeEntry()
        {
            // The current cell is left first, so its edit ends before the new row is added.
            Raise(LeavingTimeEntryCell);
            Worksheet worksheet = Worksheets.ActiveWorksheet;
            if (worksheet == null)
            {
                return;
            }
            // Rate is null when the staff member has no rates.
            var entry = new TimeEntry(this, worksheet.Staff)
            {
                Date = DateTime.Today,
                Task = FindProvider.FindTask(null, Task.Empty, string.Empty),
                Rate = worksheet.Staff.Rates.FirstOrDefault()
            };
            _timeEntries.Add(entry);
            // Holds the new entry's UUID only while Insert adds the entry. The finally block
            // clears it even when Insert throws.
            UserAddingTimeEntry = entry.UUIDString;
            try
            {
                // The entry is added to the grid of every worksheet that holds it. It becomes the
                // active row only in the active worksheet's grid.
                Insert(worksheet.WorksheetGridViews.TimeEntryGrid, entry, Worksheets.Where(w => w.Holds(entry)).Select(w => w.WorksheetGridViews.TimeEntryGrid));
            }
            finally
            {
                UserAddingTimeEntry = null;
            }
            worksheet.WorksheetGridViews.TimeEntryGrid.FocusColumn(entry.FirstEmptyColumnIndex);
        }

        /// <summary>
        /// Adds a cost recovery of the user's, dated today, with the default task.
        /// </summary>
        public void NewCostRecovery()
        {
            // Raised even when cost recovery is off, in which case the method then returns.
            Raise(LeavingCostRecoveryCell);
            if (!ServerSettings.CostRecoveryEnabled)
            {
                return;
            }
            var costRecovery = new CostRecovery(this, User)
            {
                Date = DateTime.Today,
                Task = FindProvider.FindTask(null, Task.Empty, string.Empty)
            };
            UserAddingCostRecovery = costRecovery.UUIDString;
            try
            {
                // There is one cost recovery grid, so the row goes only there.
                Insert(CostRecoveryGridView, costRecovery, new[] { CostRecoveryGridView });
            }
            finally
            {
                UserAddingCostRecovery = null;
            }
            CostRecoveryGridView.FocusColumn(costRecovery.FirstEmptyColumnIndex);
        }

        /// <summary>
        /// Adds a new row to the views that show it and makes it the active row of the given view;
        /// the row left is saved when it was changed. The caller then focuses the row's first empty
        /// column once the row is no longer being added, so entering that cell completes the adding.
        /// </summary>
        void Insert(ViewMatterInfo view, RowBase row, IEnumerable<ViewMatterInfo> views)
        {
            var previous = view.ActiveRow as RowBase;
            if (previous != null && previous.IsDirty)
            {
                // A row marked as waiting is left out of UnsavedRows.
                previous.WaitingForResponse = true;
            }
            foreach (ViewMatterInfo each in views)
            {
                each.AddRow(row);
            }
            // The new row becomes active only in the given view, even though it was added to all
            // of them.
            view.ActiveRow = row;
            view.FocusRow(row);
        }

        /// <summary>
        /// Deletes the rows selected in the current view, here and on the server; billed rows stay.
        /// The selection is taken before the grid commits its edit, as the time entry grid
        /// deselects the cell it validates.
        /// </summary>
        void Delete()
        {
            Worksheet worksheet = Worksheets.ActiveWorksheet;
            if (worksheet == null)
            {
                return;
            }
            bool costRecoveries = WorksheetViewBar.CurrentView == Types.CostRecovery;
            ViewMatterInfo current = costRecoveries ? (ViewMatterInfo)CostRecoveryGridView : worksheet.WorksheetGridViews.TimeEntryGrid;
            // Read-only rows are dropped from the selection before anything is deleted.
            List<RowBase> rows = current.GetSelectedRows().OfType<RowBase>().Where(r => !r.IsReadOnly).ToList();
            Raise(costRecoveries ? LeavingCostRecoveryCell : LeavingTimeEntryCell);
            foreach (RowBase row in rows)
            {
                // A row with an Id above zero exists on the server and is deleted there too. Any
                // other row is only removed locally.
                if (row.Id > 0)
                {
                    XElement element = ServerData.Write(row);
                    // The server's answer and any failure are ignored. The row is removed locally
                    // whatever happens.
                    RunOnServer(() => { _client.Delete(element); return element; }, deleted => { }, ex => { });
                }
                // Clearing _playing stops the ticker adding time to a deleted entry.
                if (row == _playing)
                {
                    _playing = null;
                }
                _timeEntries.Remove(row as TimeEntry);
                foreach (ViewMatterInfo view in Views.ToList())
                {
                    view.RemoveRow(row);
                }
            }
            // The active row may be gone, so the timer button is set again.
            UpdateTimerStatus();
        }

        /// <summary>
        /// Saves the unsaved rows, then downloads the active worksheet's staff member's entries
        /// again, with the status bar's progress bar showing. A running timer is paused, as its
        /// entry is replaced by the one downloaded.
        /// </summary>
        void Refresh()
        {
            Worksheet worksheet = Worksheets.ActiveWorksheet;
            // A visible progress bar means a refresh is already running, so a second call returns
            // at once.
            if (worksheet == null || _progressBar.Visible)
            {
                return;
            }
            Raise(LeavingTimeEntryCell);
            Raise(LeavingCostRecoveryCell);
            // Pausing adds the time run so far to the entry before it is saved and replaced.
            PauseTimer();
            _progressBar.Value = 0;
            _progressBar.Visible = true;
            List<RowBase> unsaved = UnsavedRows.ToList();
            // The rows are written before their dirty flags are cleared. A row edited while the
            // server work runs is then dirty again when the result arrives.
            List<XElement> elements = unsaved.Select(ServerData.Write).ToList();
            unsaved.ForEach(r => r.IsDirty = false);
            // Read now, so the work uses the worksheet that was active when Refresh began.
            int staffId = worksheet.Staff.Id;
            DateTime from = DownloadFrom;
            RunOnServer(() =>
            {
                var answers = new List<XElement>();
                for (int i = 0; i < elements.Count; i++)
                {
                    answers.Add(TrySave(elements[i]));
                    // Integer arithmetic moves the bar from 10 to 50 across the saves. With three
                    // rows it goes 23, 36, 50. With no rows the loop never divides.
                    Post(() => _progressBar.Value = 10 + 40 * answers.Count / elements.Count);
                }
                XElement download = _client.Download(staffId, from);
                return Tuple.Create(answers, download);
            }, result =>
            {
                // Answers line up with unsaved by index, because elements was built from unsaved
                // in the same order.
                for (int i = 0; i < unsaved.Count; i++)
                {
                    Answered(unsaved[i], result.Item1[i]);
                }
                _progressBar.Value = 75;
                // Only the rows that became dirty again during the work are passed on with the
                // download.
                ApplyDownload(result.Item2, staffId, unsaved.Where(r => r.IsDirty).ToList());
                foreach (Worksheet sheet in Worksheets)
                {
                    // Each worksheet's time entry grid is reloaded with the entries that worksheet
                    // holds.
                    sheet.WorksheetGridViews.TimeEntryGrid.LoadRows(_timeEntries.Where(sheet.Holds));
                }
                Raise(RefreshGrid);
                Raise(MatterChanged);
                _progressBar.Value = 100;
                _progressBar.Visible = false;
            }, ex =>
            {
                // On failure every row sent is marked not saved and nothing is downloaded.
                unsaved.ForEach(r => r.NotSaved());
                _progressBar.Visible = false;
            });
        }

        IEnumerable<RowBase> UnsavedRows
        {
            // Time entries and cost recovery rows that are dirty and not already waiting for a
            // server answer.
            get { return _timeEntries.Concat(CostRecoveryGridView.Rows.OfType<RowBase>()).Where(r => r.IsDirty && !r.WaitingForResponse); }
        }

        /// <summary>
        /// Any exception is logged and turned into a null answer, which Answered treats as not
        /// saved.
        /// </summary>
        XElement TrySave(XElement element)
        {
            try
            {
                return _client.Save(element);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Application:TrySave - The row was not saved.", ex);
                return null;
            }
        }

        /// <summary>
        /// Stores the server's answer to a save of the row; no answer leaves it unsaved.
        /// </summary>
        static void Answered(RowBase row, XElement saved)
        {
            if (saved != null)
            {
                // The saved row takes the id and code attributes of the server's answer.
                row.Saved((int)saved.Attribute("id"), (string)saved.Attribute("code"));
            }
            else
            {
                row.NotSaved();
            }
        }

        /// <summary>
        /// Saves the unsaved rows and quits.
        /// </summary>
        void Exit()
        {
            Raise(LeavingTimeEntryCell);
            Raise(LeavingCostRecoveryCell);
            // The rows are taken as a list first, so the set saved is fixed before their flags
            // change.
            foreach (RowBase row in UnsavedRows.ToList())
            {
                // Each row is saved one at a time, and only then does the program exit.
                XElement saved = TrySave(ServerData.Write(row));
                row.IsDirty = false;
                Answered(row, saved);
            }
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Opens a staff member's worksheet with their entries from the server, or activates it
        /// when it is open.
        /// </summary>
        void OpenStaffWorksheet(Staff staff)
        {
            // An open worksheet is found by staff Id, not by object.
            Worksheet open = Worksheets.OfType<WorksheetStaff>().FirstOrDefault(w => w.Staff.Id == staff.Id);
            if (open != null)
            {
                open.Activate();
                return;
            }
            DateTime from = DownloadFrom;
            RunOnServer(() => _client.Download(staff.Id, from), download =>
            {
                // Checked again when the download returns, so two requests for the same member
                // open only one worksheet.
                if (!Worksheets.OfType<WorksheetStaff>().Any(w => w.Staff.Id == staff.Id))
                {
                    ApplyDownload(download, staff.Id, new List<RowBase>());
                    // Uses the Staff object from _staff with the same Id when there is one,
                    // otherwise the one passed in.
                    OpenWorksheet(new WorksheetStaff(this, _staff.FirstOrDefault(s => s.Id == staff.Id) ?? staff));
                }
            }, ex => { });
        }

        /// <summary>
        /// Closes the active worksheet, unless it is the user's own.
        /// </summary>
        void CloseWorksheet()
        {
            Worksheet worksheet = Worksheets.ActiveWorksheet;
            // The user's own staff worksheet is never closed. Other worksheets are.
            if (worksheet == null || (worksheet is WorksheetStaff && worksheet.Staff.Id == User.Id))
            {
                return;
            }
            Worksheets.Remove(worksheet);
        }

        /// <summary>
        /// Starts the timer of the active time entry, pausing any other that runs, or pauses it
        /// when it runs.
        /// </summary>
        public void StartStopTimeEntryTimer()
        {
            TimeEntry entry = ActiveTimeEntry;
            if (entry == null || entry.IsReadOnly)
            {
                return;
            }
            // Read before PauseTimer, which sets the playing entry to Pause. Read afterwards,
            // pressing on the running entry would start it again instead of pausing it.
            bool start = entry.TimerState != TimeEntryTimerState.Play;
            PauseTimer();
            if (start)
            {
                _playing = entry;
                _playStarted = DateTime.Now;
                _playElapsed = entry.Elapsed;
                entry.TimerState = TimeEntryTimerState.Play;
                RefreshRow(entry);
                if (_ticker == null)
                {
                    // The ticker only posts Tick. Tick does nothing while no entry plays.
                    _ticker = new System.Threading.Timer(state => Post(Tick), null, 1000, 1000);
                }
            }
            UpdateTimerStatus();
        }

        void PauseTimer()
        {
            if (_playing != null)
            {
                // Tick first, so the time up to the pause is added before _playing is cleared.
                Tick();
                _playing.TimerState = TimeEntryTimerState.Pause;
                RefreshRow(_playing);
                _playing = null;
            }
        }

        /// <summary>
        /// Adds the time since the timer started to the running entry's elapsed time.
        /// </summary>
        void Tick()
        {
            if (_playing != null)
            {
                // Only whole seconds count. With 00:10:00 elapsed at start and 90.7 seconds
                // passed, Elapsed becomes 00:11:30.
                _playing.Elapsed = _playElapsed + TimeSpan.FromSeconds((int)(DateTime.Now - _playStarted).TotalSeconds);
                RefreshRow(_playing);
            }
        }

        /// <summary>
        /// Sets the timer button for the active time entry.
        /// </summary>
        public void UpdateTimerStatus()
        {
            // Null until FillBars runs, for example when a worksheet is activated before login
            // completes.
            if (_timerButton == null)
            {
                return;
            }
            TimeEntry entry = ActiveTimeEntry;
            bool playing = entry != null && entry.TimerState == TimeEntryTimerState.Play;
            // Enabled only for an editable active time entry. A playing entry shows the pause text
            // and the active image.
            _timerButton.Enabled = entry != null && !entry.IsReadOnly;
            _timerButton.Text = playing ? "Pause Timer" : "Start Timer";
            _timerButton.Image = playing ? ImageKey.timer_active : ImageKey.timer_inactive;
        }
    }
}
