using System;
using System.Windows.Forms;
using Leap.Timesheet.Grid;
using Leap.Timesheet.MatterInfo;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Common;
using Leap.Timesheet.Performance;
using Application   = Leap.Timesheet.ObjectModel.Application;
using View          = Leap.Timesheet.ObjectModel.View;

namespace Leap.Timesheet.Shell
{
   /// <summary>
   /// Hooks together the main user interface with the worksheet model.
   /// </summary>
   internal sealed class UIController
   {
      /// <summary>
      /// The window that receives the menu, tool strips, info panels and grids built by Initialise.
      /// </summary>
      readonly MainForm              _mainForm;
      readonly Application           _application;

      /// <summary>
      /// Constructs a new UI Controller.
      /// </summary>
      /// <param name="mainForm">The main application window.</param>
      /// <param name="application">The application being controlled.</param>
      public UIController (MainForm mainForm, Application application)
      {
         _mainForm = mainForm;
         _application = application;

         // create event handlers on application events
         _application.Worksheets.WorksheetAdded         += OnWorksheetAdded;
         _application.Worksheets.WorksheetRemoved       += OnWorksheetRemoved;
         _application.Worksheets.WorksheetActivated     += OnWorksheetActivated;
         _application.Worksheets.ViewActivated          += OnViewActivated;
         _application.LeavingTimeEntryCell               += OnLeavingTimeEntryCell;
         _application.LeavingCostRecoveryCell            += OnLeavingCostRecoveryCell;
         _application.MatterChanged                      += OnMatterChanged;
         _application.RecentActivitiesChanged            += OnRecentActivitiesChanged;
      }

      /// <summary>
      /// Passes the cell-leave notice on only when the cost recovery grid is showing, so the hidden
      /// time entry grid never acts on it.
      /// </summary>
      void OnLeavingCostRecoveryCell(object sender, EventArgs e)
      {
         var activeWorksheetView = ActiveWorksheetView;
         if (activeWorksheetView == null ||
             activeWorksheetView.CurrentGrid != activeWorksheetView.CostRecoveryGrid)
         {
            return;
         }

         activeWorksheetView.CurrentGrid.PerformOnCellLeave();
      }

      /// <summary>
      /// Passes the cell-leave notice on only when the time entry grid is showing, so the hidden
      /// cost recovery grid never acts on it.
      /// </summary>
      void OnLeavingTimeEntryCell(object sender, EventArgs e)
      {
         var activeWorksheetView = ActiveWorksheetView;
         if (activeWorksheetView == null ||
             activeWorksheetView.CurrentGrid != activeWorksheetView.TimeEntryGrid)
         {
            return;
         }

         activeWorksheetView.CurrentGrid.PerformOnCellLeave();

      }

      /// <summary>
      /// Builds and caches the grids for a new worksheet, then activates it unless it is a
      /// WorksheetIncomplete; failures are logged rather than thrown.
      /// </summary>
      void OnWorksheetAdded (object sender, DataEventArgs<Worksheet> e)
      {
         Worksheet worksheet = e.Data;

         try
         {
            if (worksheet == null)
            {
               LogHelper.LogError("GridController:Instance_WorksheetAdded() - Unable to handle the worksheet added event as null reference is returned.");
               return;
            }


            // Each worksheet owns its own pair of grids, which live only as long as its entry in
            // _views.
            UIWorksheetView gridView = new UIWorksheetView(_application, worksheet);

            // cache the grid view
            _views.Add(worksheet, gridView);
            // Matches the new sheet to the view already chosen, so switching tabs keeps the cost
            // recovery view if that was selected.
            gridView.SetCurrentGrid(GetCurrentUIGridType());

            // Activation raises WorksheetActivated, which reads _views, so it must come after the
            // Add above.
            if (!(worksheet is WorksheetIncomplete))
            {
               // activate the worksheet
               worksheet.Activate();
            }
         }
         catch (Exception ex)
         {
            LogHelper.LogError("UIController:Instance_WorksheetAdded() - Error in handling worksheet added.", ex);
         }
      }

      /// <summary>
      /// Any view other than CostRecovery maps to the time entry grid.
      /// </summary>
      UIGridType GetCurrentUIGridType()
      {
         if (_application.WorksheetViewBar.CurrentView != Types.CostRecovery)
         {
            return UIGridType.TIME_ENTRY;
         }
         else
         {
            return UIGridType.COST_RECOVERY;
         }

      }

      /// <summary>
      /// Only the panel matching each item's type is refreshed; the cost recovery test comes first,
      /// so a CostRecoveryViewMatterInfo is never sent to the time entry panel.
      /// </summary>
      void OnRecentActivitiesChanged (object sender, EventArgs e)
      {
         var activeWorksheet = _application.Worksheets.ActiveWorksheet;
         if (activeWorksheet == null || activeWorksheet.WorksheetGridViews == null)
         {
            return;
         }

         // Both info controllers are created in Initialise, so this handler relies on Initialise
         // having run before the event fires.
         foreach (var viewMatterInfo in activeWorksheet.WorksheetGridViews)
         {
            if (viewMatterInfo is CostRecoveryViewMatterInfo)
            {
               var costRecoveryViewMatterInfo = viewMatterInfo as CostRecoveryViewMatterInfo;
               _costRecoveryMatterInfoController.MatterInfoControl.PopulateMostRecentActivities(costRecoveryViewMatterInfo);
            }
            else if (viewMatterInfo is ViewMatterInfo)
            {
               var timeEntryViewMatterInfo = viewMatterInfo as ViewMatterInfo;
               _matterInfoController.MatterInfoControl.PopulateMostRecentActivities(timeEntryViewMatterInfo);
            }
         }
      }

      /// <summary>
      /// Uses the same type dispatch as OnRecentActivitiesChanged, but repopulates the whole panel
      /// rather than only the recent activities.
      /// </summary>
      void OnMatterChanged(object sender, EventArgs e)
      {
         var activeWorksheet = _application.Worksheets.ActiveWorksheet;
         if (activeWorksheet == null || activeWorksheet.WorksheetGridViews == null)
         {
            return;
         }

         foreach (var viewMatterInfo in activeWorksheet.WorksheetGridViews)
         {
            if (viewMatterInfo is CostRecoveryViewMatterInfo)
            {
               var costRecoveryViewMatterInfo = viewMatterInfo as CostRecoveryViewMatterInfo;
               _costRecoveryMatterInfoController.MatterInfoControl.Populate(costRecoveryViewMatterInfo);
            }
            else if (viewMatterInfo is ViewMatterInfo)
            {
               var timeEntryViewMatterInfo = viewMatterInfo as ViewMatterInfo;
               _matterInfoController.MatterInfoControl.Populate(timeEntryViewMatterInfo);
            }
         }
      }

      /// <summary>
      /// Initialises the user interface.
      /// </summary>
      public void Initialise()
      {
         // Update the progress bar a bit
         _application.StartupUI.UpdateProgressBar(96, "Customising Display 1 of 3...");

         // create the main menu
         MenuBarVisitor mainMenu = new MenuBarVisitor(_application);
         mainMenu.Visit(_application.MenuBar);

         // spit out concrete class
         _mainForm.Controls.Add(mainMenu.MenuStrip);

          // initialise the sts bar
         StatusBarVisitor  statusBar   = new StatusBarVisitor();
         statusBar.Visit(_application.StatusBar);

         // spit out concrete class
         _mainForm.Controls.Add(statusBar.StatusStrip);

         // initialise the tool bar, just one tool bar component
         WorksheetBarVisitor worksheetBar = new WorksheetBarVisitor();

         // visit the worksheet bar
         worksheetBar.Visit(_application.WorksheetBar);

         // add the ui
         _mainForm.WorksheetBarPanel.Controls.Add(worksheetBar.HeaderToolStrip);

         // initialise the viewbar
         ViewBarVisitor viewBar = new ViewBarVisitor(_application.Worksheets, _application.ServerSettings);
         viewBar.Visit(_application.WorksheetViewBar);

         _mainForm.ViewToolBarPanel.Controls.Add(viewBar.ToolStrip);

         // initialise the tool bar
         ToolBarVisitor toolBar = new ToolBarVisitor();
         toolBar.Visit(_application.ToolBar);

         _mainForm.ToolBarPanel.Controls.Add(toolBar.ToolStrip);

         // Update the progress bar a bit
         _application.StartupUI.UpdateProgressBar(96, "Customising Display 2 of 3...");

         // Create a matter info panel
         _matterInfoController = new MatterInfoController(_application);
         // Both info panels share BottomPanel; the one in front is the one visible, and
         // OnViewActivated switches which one that is.
         _mainForm.BottomPanel.Controls.Add(_matterInfoController.MatterInfoControl);
         // Starts with the time entry panel in front, matching the time entry grid each new
         // worksheet view shows first.
         _matterInfoController.MatterInfoControl.BringToFront();

         // Create the cost recovery information panel.
         _costRecoveryMatterInfoController = new CostRecoveryMatterInfoController(_application, new CostRecoveryMatterInfoControl());
         _mainForm.BottomPanel.Controls.Add(_costRecoveryMatterInfoController.MatterInfoControl);
         
         _application.StartupUI.UpdateProgressBar(96, "Customising Display 3 of 3");
         // Create a performance information panel
         var performanceController = new PerformanceController(_application);
         // The controller is not kept in a field, so only the control added here holds it.
         _mainForm.BottomRightPanel.Controls.Add(performanceController.PerformanceControl);
      }

      /// <summary>
      /// Occurs when the worksheet is removed from the application.
      /// </summary>
      /// <param name="sender">Event sender.</param>
      /// <param name="e">The worksheet being removed.</param>
      void OnWorksheetRemoved(object sender, DataEventArgs<Worksheet> e)
      {
         // The indexer throws KeyNotFoundException if the worksheet was never cached, and nothing
         // here catches it.
         Worksheet worksheet = e.Data;

         // find the grid view, for the sake of this method, we assume
         // no sanity checks need to be performed, there should always be a gridview
         UIWorksheetView worksheetView = _views[worksheet];

         // remove the grids
         RemoveDataGridViewFromPanel(worksheetView.TimeEntryGrid);
         // Both grids are taken off the panel, not only the visible one, because
         // AddUIWorksheetViewControlToPanel adds both.
         RemoveDataGridViewFromPanel(worksheetView.CostRecoveryGrid);

         // remove the grids from the view
         _views.Remove(worksheet);
      }

      /// <summary>
      /// Occurs when the active worksheet has changed.
      /// </summary>
      /// <param name="sender">Event sender.</param>
      /// <param name="e">The worksheet being displayed.</param>
      void OnWorksheetActivated(object sender, DataEventArgs<Worksheet> e)
      {
         // Any failure, including a worksheet missing from _views, is logged and the panel is left
         // unchanged.
         try
         {
            Worksheet worksheet = e.Data;

            UIWorksheetView view = _views[worksheet];

            AddUIWorksheetViewControlToPanel(view);
         }
         catch (Exception ex)
         {
            LogHelper.LogError(ex);
         }
      }

      /// <summary>
      /// Null when no worksheet is active; throws if the active worksheet has no cached view.
      /// </summary>
      private UIWorksheetView ActiveWorksheetView
      {
         get
         {
            var activeWorksheet = _application.Worksheets.ActiveWorksheet;
            if (activeWorksheet == null)
            {
               return null;
            }

            return _views[activeWorksheet];
         }
      }
      private MatterInfoController _matterInfoController;
      private CostRecoveryMatterInfoController _costRecoveryMatterInfoController;

      /// <summary>
      /// Occurs when view is activated.
      /// </summary>
      /// <param name="sender">Event sender.</param>
      /// <param name="e">The view being activated.</param>
      void OnViewActivated(object sender, DataEventArgs<View> e)
      {
         // Every cached worksheet view is switched, not only the active one, so changing tabs
         // later shows the same grid type.
         try
         {
            var activeWorksheetView = ActiveWorksheetView;
            if (activeWorksheetView == null)
            {
               return;
            }

            // activate grids
            if (e.Data is ViewGrid)
            {
               // update the previous worksheet view to display time entry instead
               foreach (UIWorksheetView worksheetView in _views.Values)
               {
                  worksheetView.SetCurrentGrid(UIGridType.TIME_ENTRY);
               }

               // bring the matter info panel to the front
               _matterInfoController.MatterInfoControl.BringToFront();
            }
            else if (e.Data is CostRecoveryGridView)
            {
               // update all previous sheet view to the new cost recovery view ui
               foreach (UIWorksheetView worksheetView in _views.Values)
               {
                  worksheetView.SetCurrentGrid(UIGridType.COST_RECOVERY);
               }

               // bring the cost recovery info panel to the front
               _costRecoveryMatterInfoController.MatterInfoControl.BringToFront();
            }

            // Stores the grid statically so the status bar can show column headers for the
            // selected cell, then brings it to the front.
            if (activeWorksheetView != null)
            {
               // Store the current grid as this allows the status bar to show the
               // column headers for the selected cell.
               TimesheetDataGridView.CurrentGridView = activeWorksheetView.CurrentGrid;

               // bring this view to the front
               activeWorksheetView.CurrentGrid.BringToFront();
               activeWorksheetView.CurrentGrid.Focus();
            }
         }
         catch (Exception ex)
         {
            LogHelper.LogError("GridController:Instance_ViewActivated() - Error occurs in switching views.", ex);
         }
      }

      /// <summary>
      /// Adds the active data grid view to the panel for display.
      /// </summary>
      /// <param name="view">The UI items being displayed.</param>
      void AddUIWorksheetViewControlToPanel(UIWorksheetView view)
      {
         // Both grids go on the shared panel and their order on it decides which one shows, so
         // CurrentGrid is brought to the front last.
         AddDataGridViewToPanel(view.TimeEntryGrid);
         AddDataGridViewToPanel(view.CostRecoveryGrid);

         // Store the current grid as this allows the status bar to show the
         // column headers for the selected cell.
         TimesheetDataGridView.CurrentGridView = view.CurrentGrid;

         // bring the current grid to the front
         view.CurrentGrid.BringToFront();
         view.CurrentGrid.Focus();
      }

      /// <summary>
      /// Adds a grid view to the main panel.
      /// </summary>
      /// <param name="grid">The grid to add.</param>
      void AddDataGridViewToPanel(TimesheetDataGridView grid)
      {
         if (grid == null) return;

         // Marshalled through InvokeIfRequired, so it can be called from threads other than the UI
         // thread.
         Action add = delegate
         {
            _mainForm.GridViewPanel.Controls.Add(grid);
         };
         _mainForm.InvokeIfRequired(add);
      }

      /// <summary>
      /// Removes the active data grid view to the panel for display.
      /// </summary>
      /// <param name="grid">The grid to remove.</param>
      void RemoveDataGridViewFromPanel(TimesheetDataGridView grid)
      {
         if (grid == null) return;

         Action remove = delegate
         {
            // The Contains test lets a grid that was never added be removed without error.
            if (_mainForm.GridViewPanel.Controls.Contains(grid))
            {
               _mainForm.GridViewPanel.Controls.Remove(grid);
            }
         };
         _mainForm.InvokeIfRequired(remove);

      }

      /// <summary>
      /// Stores the grid for each worksheet.
      /// </summary>
      readonly System.Collections.Generic.Dictionary<Worksheet, UIWorksheetView> _views = new System.Collections.Generic.Dictionary<Worksheet, UIWorksheetView>();
   }
}
