using System;
using System.Collections;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The open worksheets and the active one.
    /// </summary>
    public class Worksheets : IEnumerable<Worksheet>
    {
        readonly List<Worksheet> _worksheets = new List<Worksheet>();

        public event EventHandler<DataEventArgs<Worksheet>> WorksheetAdded;
        public event EventHandler<DataEventArgs<Worksheet>> WorksheetRemoved;
        public event EventHandler<DataEventArgs<Worksheet>> WorksheetActivated;
        public event EventHandler<DataEventArgs<Worksheet>> WorksheetLeave;
        public event EventHandler<DataEventArgs<View>> ViewActivated;

        public Worksheet ActiveWorksheet { get; private set; }

        public void Add(Worksheet worksheet)
        {
            _worksheets.Add(worksheet);
            Raise(WorksheetAdded, worksheet);
        }

        /// <summary>
        /// Removes a worksheet; when it was the active one, the first of the others is activated.
        /// </summary>
        public void Remove(Worksheet worksheet)
        {
            if (!_worksheets.Remove(worksheet))
            {
                return;
            }
            bool wasActive = worksheet == ActiveWorksheet;
            if (wasActive)
            {
                ActiveWorksheet = null;
            }
            Raise(WorksheetRemoved, worksheet);
            if (wasActive && _worksheets.Count > 0)
            {
                _worksheets[0].Activate();
            }
        }

        internal void Activate(Worksheet worksheet)
        {
            if (ActiveWorksheet == worksheet)
            {
                return;
            }
            if (ActiveWorksheet != null)
            {
                Raise(WorksheetLeave, ActiveWorksheet);
            }
            ActiveWorksheet = worksheet;
            Raise(WorksheetActivated, worksheet);
        }

        internal void OnViewActivated(View view)
        {
            if (ViewActivated != null)
            {
                ViewActivated(this, new DataEventArgs<View>(view));
            }
        }

        void Raise(EventHandler<DataEventArgs<Worksheet>> handler, Worksheet worksheet)
        {
            if (handler != null)
            {
                handler(this, new DataEventArgs<Worksheet>(worksheet));
            }
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A sheet of time entries, with the application's cost recoveries beside them.
    /// </summary>
    public abstract class Worksheet
    {
        readonly Application _application;

        protected Worksheet(Application application, Staff staff)
        {
            _application = application;
            Staff = staff;
            WorksheetGridViews = new WorksheetGridViews(application, this);
        }

        public WorksheetGridViews WorksheetGridViews { get; private set; }

        /// <summary>
        /// Set on activation, so the first cell enter after it is skipped.
        /// </summary>
        public bool ByPassCellEnter { get; set; }

        /// <summary>
        /// The staff member whose entries the sheet holds; new entries are recorded for them.
        /// </summary>
        public Staff Staff { get; private set; }

        public abstract string Name { get; }

        /// <summary>
        /// Whether the entry belongs on this sheet.
        /// </summary>
        public abstract bool Holds(TimeEntry entry);

        public void Activate()
        {
            ByPassCellEnter = true;
            _application.Worksheets.Activate(this);
        }
    }

    /// <summary>
    /// A staff member's entries.
    /// </summary>
    public class WorksheetStaff : Worksheet
    {
        public WorksheetStaff(Application application, Staff staff) : base(application, staff)
        {
        }

        public override string Name
        {
            get { return Staff.Name; }
        }

        public override bool Holds(TimeEntry entry)
        {
            return entry.Staff.Id == Staff.Id;
        }
    }

    /// <summary>
    /// The logged-in user's entries that have no resolved matter or no task.
    /// </summary>
    public class WorksheetIncomplete : Worksheet
    {
        public WorksheetIncomplete(Application application, Staff user) : base(application, user)
        {
        }

        public override string Name
        {
            get { return "Incomplete"; }
        }

        public override bool Holds(TimeEntry entry)
        {
            return entry.Staff.Id == Staff.Id && entry.IsIncomplete;
        }
    }
}
