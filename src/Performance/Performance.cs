/*
 * Builds a user control holding a single label and starts a one-second WinForms timer whose every
 * tick recomputes the label from the active worksheet. Each tick reads the time entry rows of a
 * staff worksheet's grid, sums their elapsed time for today and for the week from Monday to today,
 * and writes the worksheet name with both totals. The timer is disposed together with the returned
 * control.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Application = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Performance
{
    /// <summary>
    /// Keeps the performance panel showing the time recorded today and this week in the active
    /// staff worksheet, checking every second so edits and running timers show.
    /// </summary>
    public class PerformanceController
    {
        readonly Application _application;
        readonly System.Windows.Forms.Label _label = new System.Windows.Forms.Label { Dock = DockStyle.Fill, Font = new Font(System.Windows.Forms.Control.DefaultFont.FontFamily, 11f) };

        public PerformanceController(Application application)
        {
            _application = application;
            PerformanceControl = new UserControl { Dock = DockStyle.Fill };
            PerformanceControl.Controls.Add(_label);
            var timer = new Timer { Interval = 1000 };
            timer.Tick += (sender, e) => UpdatePerformance();
            // Ties the timer's lifetime to the panel, so ticks stop once the control is disposed.
            PerformanceControl.Disposed += (sender, e) => timer.Dispose();
            timer.Start();
        }

        public UserControl PerformanceControl { get; private set; }

        void UpdatePerformance()
        {
            // Any other kind of worksheet, or none, clears the label instead of showing stale
            // totals.
            var worksheet = _application.Worksheets.ActiveWorksheet as WorksheetStaff;
            if (worksheet == null)
            {
                _label.Text = string.Empty;
                return;
            }
            DateTime today = DateTime.Today;
            // The week starts on Monday: Sunday (0) gives (0+6)%7 = 6 days back, and Wednesday (3)
            // gives 2 days back.
            DateTime weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var entries = worksheet.WorksheetGridViews.TimeEntryGrid.Rows.OfType<TimeEntry>().ToList();
            TimeSpan day = Sum(entries.Where(e => e.Date == today));
            TimeSpan week = Sum(entries.Where(e => e.Date >= weekStart && e.Date <= today));
            // (int)TotalHours keeps hours past a day from wrapping, so 26 h 30 min shows as 26:30.
            _label.Text = string.Format("{0}\r\nToday:  {1:00}:{2:00}\r\nThis week:  {3:00}:{4:00}", worksheet.Name, (int)day.TotalHours, day.Minutes, (int)week.TotalHours, week.Minutes);
        }

        static TimeSpan Sum(System.Collections.Generic.IEnumerable<TimeEntry> entries)
        {
            // Adds raw ticks, so an empty sequence gives TimeSpan.Zero.
            return new TimeSpan(entries.Sum(e => e.Elapsed.Ticks));
        }
    }
}
