using System;
using System.Windows.Forms;
using System.Threading;
using Leap.Timesheet.Common.Controls;
using Leap.Timesheet.ObjectModel;
using Button        = Leap.Timesheet.ObjectModel.Button;

namespace Leap.Timesheet.Shell
{
   /// <summary>
   /// A visitor for the worksheet tool bar.
   /// </summary>
   public class WorksheetBarVisitor : IWorksheetBarVisitor
   {
      HeaderToolStrip _headerToolStrip;

      /// <summary>
      /// Gets the tool strip.
      /// </summary>
      public HeaderToolStrip HeaderToolStrip
      {
         get { return _headerToolStrip; }
      }

      /// <summary>
      /// Captured at construction, so the visitor must be created on the UI thread; if Current is
      /// null there, posting throws.
      /// </summary>
      private readonly SynchronizationContext _context = SynchronizationContext.Current;

      /// <summary>
      /// Visit an individual button.
      /// </summary>
      /// <param name="b">The button to visit.</param>
      public void Visit(Button b)
      {
         ToolStripButton button = new ToolStripButton();
         button.Text      = b.Text;
         button.Checked   = b.Highlighted;

         button.Click += VisitorUtilities.ConstructHandler(b.Execute, _context);

         // Unlike the other updates, a text change is applied directly on the raising thread and
         // not posted.
         b.TextChanged += (sender, e) => button.Text = b.Text;
         b.HighlightChanged += VisitorUtilities.ConstructHandler(() => button.Checked = b.Highlighted, _context);

         _headerToolStrip.Items.Add(button);
      }

      /// <summary>
      /// Visit the tool bar.
      /// </summary>
      /// <param name="bar">The tool bar to visit.</param>
      public void Visit(WorksheetBar bar)
      {
         // Visit(WorksheetBar) must run before any button visit, because buttons are added to this
         // strip.
         _headerToolStrip = new HeaderToolStrip();

         _headerToolStrip.Dock = DockStyle.Fill;

         // visit all the children buttons
         foreach (Button b in bar.Buttons)
         {
            b.Accept(this);
         }

         // start listening to changes
         bar.ButtonsChanged += this.bar_ButtonsChanged;
      }

      private void bar_ButtonsChanged(object sender, EventArgs e)
      {
         WorksheetBar bar = sender as WorksheetBar;

         // clear the items as well as the event handlers
         _headerToolStrip.Items.Clear();

         // visit all the children buttons
         foreach (Button b in bar.Buttons)
         {
            b.Accept(this);
         }
      }
   }
}
