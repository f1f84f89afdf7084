/*
 * Builds the program's model on the UI thread and keeps the SynchronizationContext of that thread,
 * so work done on worker threads can hand its results back to it. Startup repeats the server
 * settings panel until the server answers, then repeats the login panel until a login succeeds,
 * records the user in the local settings, and downloads their entries through ApplyDownload.
 * ApplyDownload replaces the shared lists and one staff member's time entries. OpenWorksheets then
 * builds each grid from the entries that worksheet holds, so it needs a successful Startup first.
 * Save writes a row, sends it through RunOnServer and Post, and then refreshes every view that
 * shows the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel.Interface;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The program's model: the settings, the downloaded lists, the worksheets with their rows,
    /// the bars, and the commands. Created on the UI thread; the server is called on worker
    /// threads and its answers are applied back on the UI thread.
    /// </summary>
    public partial class Application
    {
        /// <summary>
        /// Answers from worker threads are posted here so that they run on the thread that created
        /// the model; when no context is current, the plain SynchronizationContext queues them to
        /// the thread pool instead.
        /// </summary>
        readonly SynchronizationContext _context;
        readonly LacClient _client;
        /// <summary>
        /// Holds the entries of every staff member downloaded so far; ApplyDownload replaces only
        /// one staff member's share, and each worksheet picks its rows from this list.
        /// </summary>
        readonly List<TimeEntry> _timeEntries = new List<TimeEntry>();
        /// <summary>
        /// Replaced by each ApplyDownload; when an entry names a staff id missing from this list,
        /// the entry gets a bare Staff carrying only that id.
        /// </summary>
        List<Staff> _staff = new List<Staff>();

        public event EventHandler LeavingTimeEntryCell;
        public event EventHandler LeavingCostRecoveryCell;
        public event EventHandler MatterChanged;
        public event EventHandler RecentActivitiesChanged;
        public event EventHandler RefreshGrid;

        public Application()
        {
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            LaLocalSettings = LaLocalSettings.Load(Path.Combine(GeneralUtilities.UserDataDirectory, "settings.xml"));
            // The client and detector are built on these server settings, and the server settings
            // are built on the local settings, so these lines must keep this order.
            ServerSettings = new ServerSettings(LaLocalSettings);
            _client = new LacClient(ServerSettings);
            ServerDetector = new ServerDetector(_client);
            FindProvider = new FindProvider(ServerSettings);
            AutoTextCollection = new AutoTextCollection();
            Worksheets = new Worksheets();
            CostRecoveryGridView = new CostRecoveryGridView(this);
            Columns = new ColumnCollection();
            Columns.Load(CreateTimeEntryColumns());
            CostRecoveryColumns = new ColumnCollection();
            CostRecoveryColumns.Load(CreateCostRecoveryColumns());
            CreateBars();
        }

        public IStartupUIService StartupUI { get; set; }
        public LaLocalSettings LaLocalSettings { get; private set; }
        public ServerSettings ServerSettings { get; private set; }
        public ServerDetector ServerDetector { get; private set; }
        public FindProvider FindProvider { get; private set; }
        public AutoTextCollection AutoTextCollection { get; private set; }
        public Worksheets Worksheets { get; private set; }
        public ColumnCollection Columns { get; private set; }
        public ColumnCollection CostRecoveryColumns { get; private set; }
        public CostRecoveryGridView CostRecoveryGridView { get; private set; }

        /// <summary>
        /// The logged-in staff member.
        /// </summary>
        public Staff User { get; private set; }

        /// <summary>
        /// Set before a message after which the start-up cannot go on, so the message closes the
        /// progress window.
        /// </summary>
        public bool ForceCloseSplashScreen { get; set; }

        /// <summary>
        /// The id of the time entry being added, while it is added.
        /// </summary>
        public string UserAddingTimeEntry { get; private set; }

        public string UserAddingCostRecovery { get; private set; }

        public IRow CostRecoveryActiveRow
        {
            get { return CostRecoveryGridView.ActiveRow; }
        }

        public Column CostRecoveryActiveColumn
        {
            get { return CostRecoveryGridView.ActiveColumn; }
        }

        DateTime DownloadFrom
        {
            // A DownloadDays of 30 gives today minus 30 days and 0 gives today; this date is
            // passed to the download as its start.
            get { return DateTime.Today.AddDays(-LaLocalSettings.DownloadDays); }
        }

        /// <summary>
        /// Finds the server, logs the user in and downloads their entries. False when the user
        /// gave up, or the download failed.
        /// </summary>
        public bool Startup()
        {
            StartupUI.ShowProgressWindow();
            StartupUI.UpdateProgressBar(10, "Connecting to the server...");
            // On a first run with no settings, the unreachable message is skipped and the settings
            // panel is shown at once; the loop ends only when the settings are set and the
            // detector reports Online.
            while (!ServerSettings.IsSet || ServerDetector.Check() != ServerStatus.Online)
            {
                StartupUI.SetProgressWindowVisible(false);
                if (ServerSettings.IsSet)
                {
                    StartupUI.ShowMessagePanel("Server", string.Format("The server at {0}:{1} cannot be reached. Check the server settings.", ServerSettings.Address, ServerSettings.Port));
                }
                if (!StartupUI.ShowLacServerSettingPanel())
                {
                    return false;
                }
                // Saved before the next check, so the accepted settings are kept even when the
                // server still cannot be reached.
                LaLocalSettings.Save();
                StartupUI.SetProgressWindowVisible(true);
            }
            // The detector starts its repeated checks only after the server has answered, at a
            // five-second interval.
            ServerDetector.Start(TimeSpan.FromSeconds(5));

            StartupUI.UpdateProgressBar(30, "Logging in...");
            StartupUI.SetProgressWindowVisible(false);
            XElement staff = null;
            // A null answer means a wrong name or password, and a WebException means no
            // connection; both show the panel again, so only a good login or a cancel leaves the
            // loop.
            while (staff == null)
            {
                LoginResult login = StartupUI.ShowLogInPanel();
                if (login == null)
                {
                    return false;
                }
                try
                {
                    staff = _client.Login(login.UserName, login.Password);
                    if (staff == null)
                    {
                        StartupUI.ShowMessagePanel("Login", "The user name or password is not correct.");
                    }
                }
                catch (WebException ex)
                {
                    LogHelper.LogError("Application:Startup - Login failed.", ex);
                    StartupUI.ShowMessagePanel("Login", "The server cannot be reached: " + ex.Message);
                }
            }
            User = ServerData.ReadStaff(staff);
            LaLocalSettings.CurrentUser = User.Login;
            // A login not seen before is asked for its download days once, then added to Users so
            // that later start-ups skip the question.
            if (!LaLocalSettings.Users.Contains(User.Login))
            {
                LaLocalSettings.DownloadDays = StartupUI.ShowDownloadSettingPanel();
                LaLocalSettings.Users.Add(User.Login);
            }
            LaLocalSettings.Save();
            StartupUI.SetProgressWindowVisible(true);

            StartupUI.UpdateProgressBar(60, "Downloading entries...");
            try
            {
                XElement download = _client.Download(User.Id, DownloadFrom);
                // With an empty unsaved list, every downloaded entry is taken as it is.
                ApplyDownload(download, User.Id, new List<RowBase>());
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Application:Startup - Download failed.", ex);
                ForceCloseSplashScreen = true;
                StartupUI.ShowMessagePanel("Download", "The entries could not be downloaded: " + ex.Message);
                return false;
            }
            FillBars();
            return true;
        }

        /// <summary>
        /// Opens the user's own worksheet, then the worksheet of their incomplete entries.
        /// </summary>
        public void OpenWorksheets()
        {
            // Both worksheets are built for User, which only a successful Startup sets.
            OpenWorksheet(new WorksheetStaff(this, User));
            OpenWorksheet(new WorksheetIncomplete(this, User));
        }

        void OpenWorksheet(Worksheet worksheet)
        {
            // Each worksheet loads only the entries its Holds accepts at this moment.
            worksheet.WorksheetGridViews.TimeEntryGrid.LoadRows(_timeEntries.Where(worksheet.Holds));
            Worksheets.Add(worksheet);
        }

        /// <summary>
        /// Takes the lists and settings of a download, and a staff member's entries in place of
        /// the ones held; rows still unsaved are kept instead of the server's copies.
        /// </summary>
        void ApplyDownload(XElement download, int staffId, List<RowBase> unsaved)
        {
            XElement settings = download.Element("settings");
            // A missing attribute casts to null and so counts as false.
            ServerSettings.CostRecoveryEnabled = (bool?)settings.Attribute("costRecoveryEnabled") ?? false;
            ServerSettings.DefaultTaskCode = (string)settings.Attribute("defaultTask");
            _staff = download.Elements("staff").Select(ServerData.ReadStaff).ToList();
            // The fresh copy from the staff list replaces User when its id is there; otherwise the
            // old object stays.
            User = _staff.FirstOrDefault(s => s.Id == User.Id) ?? User;
            Matter.All = download.Elements("matter").Select(e => new Matter { Id = (int)e.Attribute("id"), Number = (string)e.Attribute("number"), Description = (string)e.Attribute("description"), Client = (string)e.Attribute("client") }).ToList();
            Task.All = download.Elements("task").Select(e => new Task { Code = (string)e.Attribute("code"), Description = (string)e.Attribute("description") }).ToList();
            Task.CostRecoveryTypes = download.Elements("costRecoveryType").Select(e => new Task { Code = (string)e.Attribute("code"), Description = (string)e.Attribute("description"), AllowsPersonal = (bool?)e.Attribute("allowPersonal") ?? false }).ToList();
            PaymentMethod.All = download.Elements("paymentMethod").Select(e => new PaymentMethod { Name = (string)e.Attribute("name") }).ToList();
            // Cleared and then refilled with the distinct rate names across all staff, so a name
            // shared by two staff appears once.
            TimeEntry.AllRates.Clear();
            TimeEntry.AllRates.AddRange(_staff.SelectMany(s => s.Rates).Select(r => r.Name).Distinct());
            // The collection compares shortcuts ignoring case, so "ty" and "TY" are one key, and
            // the later element in the download wins.
            AutoTextCollection.Clear();
            foreach (XElement autoText in download.Elements("autoText"))
            {
                AutoTextCollection[(string)autoText.Attribute("shortcut")] = (string)autoText.Attribute("text");
            }

            Func<int, Staff> staff = id => _staff.FirstOrDefault(s => s.Id == id) ?? new Staff { Id = id };
            // A downloaded row is dropped only when an unsaved row of the same type has the same
            // positive id; for example, an unsaved TimeEntry with id 12 hides a downloaded
            // timeEntry 12 but not a costRecovery 12, and unsaved rows with id 0 hide nothing.
            Func<RowBase, bool> kept = row => !unsaved.Any(u => u.Id > 0 && u.Id == row.Id && u.GetType() == row.GetType());
            // Only this staff member's entries are removed; those of other staff stay.
            _timeEntries.RemoveAll(e => e.Staff.Id == staffId);
            _timeEntries.AddRange(download.Elements("timeEntry").Select(e => ServerData.ReadTimeEntry(this, e, staff)).Where(e => kept(e)));
            _timeEntries.AddRange(unsaved.OfType<TimeEntry>().Where(e => e.Staff.Id == staffId));
            // Cost recoveries are loaded only for the logged-in user, and they replace the grid's
            // rows together with that user's unsaved cost recoveries.
            if (staffId == User.Id)
            {
                var costRecoveries = download.Elements("costRecovery").Select(e => ServerData.ReadCostRecovery(this, e, staff)).Where(c => kept(c));
                CostRecoveryGridView.LoadRows(costRecoveries.Concat(unsaved.OfType<CostRecovery>()).Cast<IRow>().ToList());
            }
        }

        /// <summary>
        /// Runs a call to the server on a worker thread and hands its answer, or its failure, to
        /// the UI thread.
        /// </summary>
        void RunOnServer<T>(Func<T> call, Action<T> done, Action<Exception> failed)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    T result = call();
                    // Both outcomes go through Post, so done and failed run on the captured
                    // context and never on the worker.
                    Post(() => done(result));
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Application - The server call failed.", ex);
                    Post(() => failed(ex));
                }
            });
        }

        void Post(Action action)
        {
            // Asynchronous: the action runs later on the captured context, and any exception it
            // throws is logged there instead of escaping into the message loop.
            _context.Post(state =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }, null);
        }

        /// <summary>
        /// Sends a dirty row to the server. The answer stores its id and clears its dirty state,
        /// unless it was changed again meanwhile; a row the server did not take stays dirty.
        /// </summary>
        internal void Save(RowBase row)
        {
            // The element is written on the UI thread before the worker starts, so the worker
            // never touches the row itself.
            XElement element = ServerData.Write(row);
            // Cleared before the call so that an edit made while the call runs marks the row dirty
            // again.
            row.IsDirty = false;
            RunOnServer(() => _client.Save(element), saved =>
            {
                row.Saved((int)saved.Attribute("id"), (string)saved.Attribute("code"));
                RefreshRow(row);
                Worksheet worksheet = Worksheets.ActiveWorksheet;
                // RecentActivitiesChanged is raised only when a view of the active worksheet shows
                // the same matter as the saved row.
                if (worksheet != null && worksheet.WorksheetGridViews.Any(v => ViewMatterInfo.SameMatter(((ViewMatterInfo)v).Matter, row.Matter)))
                {
                    Raise(RecentActivitiesChanged);
                }
            }, ex =>
            {
                row.NotSaved();
                RefreshRow(row);
            });
        }

        /// <summary>
        /// Raises RowRefreshed in every view that shows the row.
        /// </summary>
        void RefreshRow(RowBase row)
        {
            // A row can appear in several views at once, for example in the user's worksheet and
            // in the incomplete worksheet, so each of these views is refreshed.
            foreach (ViewMatterInfo view in Views.Where(v => v.Rows.Contains(row)))
            {
                view.RefreshRow(row);
            }
        }

        IEnumerable<ViewMatterInfo> Views
        {
            // Covers the time entry grid of each open worksheet plus the single cost recovery
            // grid.
            get { return Worksheets.Select(w => (ViewMatterInfo)w.WorksheetGridViews.TimeEntryGrid).Concat(new[] { CostRecoveryGridView }); }
        }

        internal void OnMatterChanged()
        {
            Raise(MatterChanged);
        }

        internal void OnRowMatterChanged(RowBase row)
        {
            Worksheet worksheet = Worksheets.ActiveWorksheet;
            // MatterChanged is raised only for the active row of the selected view in the active
            // worksheet; matter changes on other rows raise nothing.
            if (worksheet != null && worksheet.WorksheetGridViews.Selected.ActiveRow == row)
            {
                Raise(MatterChanged);
            }
        }

        void Raise(EventHandler handler)
        {
            // The handler is null when nothing subscribes, and it is passed in as a copy of the
            // delegate, so an unsubscribe during the call cannot make it null.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
