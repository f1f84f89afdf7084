using System;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.Shell
{
    internal static class Program
    {
        /// <summary>
        /// Starts the program: the main window, the model and its start-up, then the worksheets.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.ThreadException += (sender, e) => LogHelper.LogError(e.Exception);

            // The main window comes first: it installs the synchronization context that the model,
            // the controllers and the visitors capture.
            var mainForm = new MainForm();
            var application = new ObjectModel.Application();
            application.StartupUI = new StartupUIService(application, mainForm);
            var uiController = new UIController(mainForm, application);

            if (!application.Startup())
            {
                return;
            }
            uiController.Initialise();
            application.OpenWorksheets();
            application.StartupUI.CloseProgressWindow();
            System.Windows.Forms.Application.Run(mainForm);
        }
    }
}
