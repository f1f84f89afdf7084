using System;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.Shell
{
    internal static class Program
    {
        /// <summary>
        /// Starts the program: the main window, then the model and its worksheets.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.ThreadException += (sender, e) => LogHelper.LogError(e.Exception);

            // The main window comes first: it installs the synchronization context that the model,
            // the controllers and the visitors capture.
            var mainForm = new MainForm();
            if (Start(mainForm) != null)
            {
                System.Windows.Forms.Application.Run(mainForm);
            }
        }

        /// <summary>
        /// Joins the model, its start-up dialogs and the controllers to the main window, starts up
        /// and opens the worksheets; null when the start-up was cancelled.
        /// </summary>
        internal static ObjectModel.Application Start(MainForm mainForm)
        {
            var application = new ObjectModel.Application();
            application.StartupUI = new StartupUIService(application, mainForm);
            var uiController = new UIController(mainForm, application);

            if (!application.Startup())
            {
                return null;
            }
            uiController.Initialise();
            application.OpenWorksheets();
            application.StartupUI.CloseProgressWindow();
            return application;
        }
    }
}
