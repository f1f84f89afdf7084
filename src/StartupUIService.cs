using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Interface;
using Application = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// Provides mechanism to display startup related dialogs.
    /// </summary>
    internal class StartupUIService : IStartupUIService
    {
        #region Private

        private readonly Application _application;
        private readonly IWin32Window _owner;
        /// <summary>
        /// One progress window lives for the whole service lifetime; Show, CloseScreen and Visible
        /// all act on this same instance.
        /// </summary>
        private readonly ProgressDialog _progressDialog;

        #endregion
        #region Constructor

        public StartupUIService(Application application, IWin32Window owner)
        {
            _application = application;
            _owner = owner;
            _progressDialog = new ProgressDialog();
        }

        #endregion

        #region Method

        /// <summary>
        /// To Display the Progress Window.
        /// </summary>
        public void ShowProgressWindow()
        {
            _progressDialog.Show(_owner);
        }

        /// <summary>
        /// To Close the Progress Window.
        /// </summary>
        public void CloseProgressWindow()
        {
            _progressDialog.CloseScreen();
        }

        /// <summary>
        /// Show Lac Server Setting Dialog.
        /// </summary>
        /// <returns>Dialog Result.</returns>
        public bool ShowLacServerSettingPanel()
        {
            var serverSetting = _application.ServerSettings;
            using (var serverSettingsDialog = new ServerSettingsDialog(serverSetting))
            {
                // Only an OK result counts as accepted; closing or cancelling returns false.
                return serverSettingsDialog.ShowDialog(_owner) == System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// Show Login Dialog.
        /// </summary>
        /// <returns>Login Result instance.</returns>
        public LoginResult ShowLogInPanel()
        {
            // The dialog fills in this instance, so the caller receives the values entered,
            // prefilled with the current local user name.
            var loginResult = new LoginResult
                                  {
                                      UserName = _application.LaLocalSettings.CurrentUser
                                  };

            using (var loginDialog = new LoginDialog(loginResult, _application.ServerDetector.ServerStatus))
            {
                // Any result other than OK, including closing the dialog, counts as a cancelled
                // login and yields null, not a partly filled result.
                if (loginDialog.ShowDialog(_owner) != System.Windows.Forms.DialogResult.OK)
                {
                    return null;
                }
            }


            return loginResult;
        }

        /// <summary>
        /// Show "Download Setting" Dialog.
        /// </summary>
        /// <returns>To Days.</returns>
        public int ShowDownloadSettingPanel()
        {
            using (var downloadSettingsDialog = new DownloadSettingsDialog())
            {
                // The dialog result is ignored, so whatever DownloadDays holds when the dialog
                // closes is returned, even if it was cancelled.
                downloadSettingsDialog.ShowDialog(_owner);
                return downloadSettingsDialog.DownloadDays;
            }
        }

        /// <summary>
        /// Shows "Message" Dialog.
        /// </summary>
        /// <param name="heading">Heading text.</param>
        /// <param name="message">Message text.</param>
        public void ShowMessagePanel(string heading, string message)
        {
            using (var messageDialog = new StartupMessageDialog(heading, message))
            {
                messageDialog.ShowDialog(_owner);
            }
            // The message box is modal, so the progress window is only closed after the user
            // dismisses the message.
            if (_application.ForceCloseSplashScreen)
            {
                CloseProgressWindow();
            }
        }

        /// <summary>
        /// Updates the progress message and bar.
        /// </summary>
        /// <param name="progress">Progress value.</param>
        /// <param name="message">Progress text.</param>
        public void UpdateProgressBar(int progress, string message)
        {
            _progressDialog.UpdateProgressBar(progress, message);
        }

        /// <summary>
        /// Set progress window visibility.
        /// </summary>
        /// <param name="visible">Visibility value (true/false)</param>
        public void SetProgressWindowVisible(bool visible)
        {
            // Hides or reshows the window without closing it, so it can be shown again later,
            // unlike CloseProgressWindow.
            _progressDialog.Visible = visible;
        }
        #endregion
    }
}
