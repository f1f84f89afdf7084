using System;
using Leap.Timesheet.Grid;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Shell
{
   /// <summary>
   /// The enum representing the UI Grid View Type.
   /// </summary>
   internal enum UIGridType
   {
      /// <summary>
      /// The time entry view.
      /// </summary>
      TIME_ENTRY,
      /// <summary>
      /// The cost recovery view.
      /// </summary>
      COST_RECOVERY
   }

   /// <summary>
   /// Presentation class of a worksheet in the view.
   /// </summary>
   internal sealed class UIWorksheetView
   {
      readonly Worksheet _worksheet;
      readonly TimesheetDataGridView _timeEntryGrid;
      readonly GridController _timeEntryController;
      readonly CostRecoveryGridViewController _costRecoveryController;
      readonly TimesheetDataGridView _costRecoveryGrid;
      /// <summary>
      /// Which of the two grids is showing; set only by SetCurrentGrid and never null after the
      /// constructor.
      /// </summary>
      TimesheetDataGridView _currentGrid;

      /// <summary>
      /// Gets time entry data grid view.
      /// </summary>
      public TimesheetDataGridView TimeEntryGrid
      {
         get { return _timeEntryGrid; }
      }


      /// <summary>
      /// Gets Cost Recovery data grid view.
      /// </summary>
      public TimesheetDataGridView CostRecoveryGrid
      {
         get { return _costRecoveryGrid; }
      }

      /// <summary>
      /// Gets the current displayed grid.
      /// </summary>
      public TimesheetDataGridView CurrentGrid
      {
         get { return _currentGrid; }
      }

      /// <summary>
      /// Constructs a new View.
      /// </summary>
      /// <param name="application">The application being controlled.</param>
      /// <param name="worksheet">The worksheet being controlled.</param>
      public UIWorksheetView(Application application, Worksheet worksheet)
      {
         _worksheet = worksheet;
         _timeEntryController = new GridController(application, _worksheet);
         _timeEntryGrid = _timeEntryController.DataGridView;

         _costRecoveryController = new CostRecoveryGridViewController(application, _worksheet);
         _costRecoveryGrid = _costRecoveryController.DataGridView;

         // set the current grid to be the time entry grid
         SetCurrentGrid(UIGridType.TIME_ENTRY);
      }

      /// <summary>
      /// Commits any pending edit, then reloads rows only when the grid actually changes, so
      /// selecting the current type again does not reload.
      /// </summary>
      public void SetCurrentGrid(UIGridType gridType)
      {
         if (_currentGrid != null)
         {
            // Edits are committed before switching grids so they are not lost.
            _currentGrid.EndEdit();
         }

         switch (gridType)
         {
            case UIGridType.TIME_ENTRY:
               bool timeEntrySwitching = _currentGrid != _timeEntryGrid;
               _currentGrid = _timeEntryGrid;
               if (timeEntrySwitching)
               {
                  // now we reload the rows
                  _timeEntryController.LoadRows();
               }
               break;
            case UIGridType.COST_RECOVERY:
               bool costRecoverySwitching = _currentGrid != _costRecoveryGrid;
               _currentGrid = _costRecoveryGrid;
               if (costRecoverySwitching)
               {
                  //  now we reload the rows
                  _costRecoveryController.LoadRows();
               }
               break;
            default:
               throw new ArgumentException("Invalid Grid Type is specified.");
         }

         // Setting CurrentCell to null and then back re-selects the same cell, so the grid shown
         // again picks up its values.
         if (_currentGrid != null && _currentGrid.CurrentCell != null)
         {
            _currentGrid.Focus();

            // now fixing the problem where the current sheet in the other grid still do not remember the correct values.
            var temporaryHold = _currentGrid.CurrentCell;
            _currentGrid.CurrentCell = null;
            _currentGrid.CurrentCell = temporaryHold;
         }
      }
   }
}
