/*
 * Builds a Windows Forms tool strip from a view bar model, with one tool strip button for each
 * model button, including buttons added to the bar later. Visit(ViewBar) creates the strip and
 * subscribes to the bar's events. Buttons then reach Visit(Button) through Accept. A view change
 * raised by the bar is posted to the captured synchronization context. There it activates the
 * matching grid on the active worksheet and selects that grid on every worksheet.
 */
using System.Windows.Forms;
using System.Threading;
using Leap.Timesheet.Common.Controls;
using Leap.Timesheet.ObjectModel;
using Control       = Leap.Timesheet.ObjectModel.Control;
using Button        = Leap.Timesheet.ObjectModel.Button;

namespace Leap.Timesheet.Shell
{
   /// <summary>
   /// A visitor for the matter info view bar.
   /// </summary>
   public class ViewBarVisitor : IWorksheetViewBarVisitor
   {
      private readonly Worksheets   _worksheets;
      private readonly ServerSettings _serverSettings;
      ToolStrip          _toolStrip;

      /// <summary>
      /// Captured when the visitor is constructed. Every Post goes to this context, so the visitor
      /// must be created on a thread that has one, normally the UI thread.
      /// </summary>
      private readonly SynchronizationContext _context = SynchronizationContext.Current;

      public ViewBarVisitor(Worksheets worksheets, ServerSettings serverSettings)
      {
         _worksheets = worksheets;
         _serverSettings = serverSettings;
      }

      /// <summary>
      /// Gets the tool strip.
      /// </summary>
      public ToolStrip ToolStrip
      {
         get { return _toolStrip; }
      }
      /// <summary>
      /// Visit the tool bar.
      /// </summary>
      /// <param name="bar">The tool bar to visit.</param>
      public void Visit(ViewBar bar)
      {
         // Visit(Button) adds items to this strip, so this method must run before any button is
         // visited.
         _toolStrip = new SheetViewToolStrip();

         _toolStrip.Dock = DockStyle.Fill;

         bar.Buttons.ControlAdded += Buttons_ControlAdded;
         bar.ViewChanged          += ViewChanged;

         // visit all the children buttons
         foreach (Button b in bar.Buttons)
         {
            b.Accept(this);
         }
      }

      private void ViewChanged(object sender, DataEventArgs<Types> args)
      {
         // Posted rather than run inline, so the grid switch runs on the captured context
         // whichever thread raised the event.
         _context.Post(delegate(object state) { ChangeView(args.Data); }, null);
      }

      private void ChangeView(Types view)
      {
         switch (view)
         {
            // ActiveWorksheet must not be null here. ViewSelected is set on every worksheet so
            // that sheets opened later show the same view.
            case Types.TimeEntry:

               // activate the time entry
               _worksheets.ActiveWorksheet.WorksheetGridViews.TimeEntryGrid.Activate();
               foreach (Worksheet worksheet in _worksheets)
               {
                  worksheet.WorksheetGridViews.ViewSelected = worksheet.WorksheetGridViews.TimeEntryGrid;
               }
               break;

            case Types.CostRecovery:
               // ServerSettings.CostRecoveryEnabled is not enabled, this view should not be available at all.
               if (!_serverSettings.CostRecoveryEnabled)
               {
                  // Returns before activating anything, so the current view stays as it is.
                  return;
               }

               // activate the cost recovery
               _worksheets.ActiveWorksheet.WorksheetGridViews.CostRecoveryGrid.Activate();
               foreach (Worksheet worksheet in _worksheets)
               {
                  worksheet.WorksheetGridViews.ViewSelected = worksheet.WorksheetGridViews.CostRecoveryGrid;
               }

               break;
         }
      }

      void Buttons_ControlAdded(object sender, DataEventArgs<Control> e)
      {
         e.Data.Accept(this);
      }

      /// <summary>
      /// Visit an individual button.
      /// </summary>
      /// <param name="b">The button to visit.</param>
      public void Visit(Button b)
      {
         ToolStripButton button = new ToolStripButton();
         button.Text = b.Text;
         button.Checked = b.Highlighted;
         button.Enabled = b.Enabled;
         button.Visible = b.Visible;

         // Execute is posted through VisitorUtilities, and any exception it throws is logged
         // rather than rethrown.
         button.Click += VisitorUtilities.ConstructHandler(b.Execute, _context);
         // Unlike the highlight and visibility handlers below, this update runs directly on the
         // thread that raises the event.
         b.EnableChanged += (sender, e) => button.Enabled = b.Enabled;
         b.HighlightChanged += VisitorUtilities.ConstructHandler(() => button.Checked = b.Highlighted, _context);
         b.VisibleChanged += VisitorUtilities.ConstructHandler(() => button.Visible = b.Visible, _context);

         _toolStrip.Items.Add(button);
      }
   }
}
