/*
 * Shows the matter of a view's active row and lists that view's recent rows, one text line each.
 * Populate fills the header labels and then the list. The virtual Amount gives the amount column
 * of each line: elapsed time for time entries, a money amount in the cost recovery subclass. The
 * two controllers only create or hold the control for their view.
 */
using System.Drawing;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Application = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.MatterInfo
{
    /// <summary>
    /// Shows the matter of the active row: its number, client and description, and its most
    /// recent activities.
    /// </summary>
    public class MatterInfoControl : UserControl
    {
        readonly System.Windows.Forms.Label _matter = new System.Windows.Forms.Label { Dock = DockStyle.Top, Height = 20, Font = new Font(DefaultFont, FontStyle.Bold) };
        readonly System.Windows.Forms.Label _description = new System.Windows.Forms.Label { Dock = DockStyle.Top, Height = 20 };
        readonly ListBox _recentActivities = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        /// <summary>
        /// Docked controls are laid out from the last one added, so _matter sits at the top, then
        /// _description, then the heading, and the list fills what is left.
        /// </summary>
        public MatterInfoControl(string heading)
        {
            Dock = DockStyle.Fill;
            Controls.Add(_recentActivities);
            Controls.Add(new System.Windows.Forms.Label { Dock = DockStyle.Top, Height = 18, Text = heading });
            Controls.Add(_description);
            Controls.Add(_matter);
        }

        public void Populate(ViewMatterInfo viewMatterInfo)
        {
            Matter matter = viewMatterInfo.Matter;
            // With no matter, both labels are cleared. Otherwise the first label reads number, two
            // spaces, client.
            _matter.Text = matter == null ? string.Empty : matter.Number + "  " + matter.Client;
            _description.Text = matter == null ? string.Empty : matter.Description;
            PopulateMostRecentActivities(viewMatterInfo);
        }

        public void PopulateMostRecentActivities(ViewMatterInfo viewMatterInfo)
        {
            // The list is rebuilt from scratch on every call, in the order RecentActivities gives.
            _recentActivities.Items.Clear();
            foreach (RowBase row in viewMatterInfo.RecentActivities)
            {
                _recentActivities.Items.Add(string.Format("{0:dd/MM/yyyy}  {1}  {2}  {3}", row.Date, row.Task, Amount(row), row.Memo));
            }
        }

        protected virtual string Amount(RowBase row)
        {
            // The cast assumes every row is a TimeEntry. 1 hour 30 minutes shows as "01:30".
            return ((TimeEntry)row).Elapsed.ToString(@"hh\:mm");
        }
    }

    /// <summary>
    /// The matter info of the cost recovery view.
    /// </summary>
    public class CostRecoveryMatterInfoControl : MatterInfoControl
    {
        public CostRecoveryMatterInfoControl() : base("Recent cost recoveries")
        {
        }

        protected override string Amount(RowBase row)
        {
            // The cast assumes every row is a CostRecovery. An amount of 1234.5 shows as
            // "1,234.50" where the culture groups thousands with commas.
            return ((CostRecovery)row).Amount.ToString("N2");
        }
    }

    public class MatterInfoController
    {
        public MatterInfoController(Application application)
        {
            // The control gets its heading here. The cost recovery controller is handed a control
            // already made.
            MatterInfoControl = new MatterInfoControl("Recent time entries");
        }

        public MatterInfoControl MatterInfoControl { get; private set; }
    }

    public class CostRecoveryMatterInfoController
    {
        public CostRecoveryMatterInfoController(Application application, CostRecoveryMatterInfoControl control)
        {
            MatterInfoControl = control;
        }

        public CostRecoveryMatterInfoControl MatterInfoControl { get; private set; }
    }
}
