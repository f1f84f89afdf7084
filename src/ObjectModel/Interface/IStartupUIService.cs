namespace Leap.Timesheet.ObjectModel.Interface
{
    /// <summary>
    /// The windows the start-up shows.
    /// </summary>
    public interface IStartupUIService
    {
        void ShowProgressWindow();
        void CloseProgressWindow();
        void UpdateProgressBar(int progress, string message);
        void SetProgressWindowVisible(bool visible);

        /// <summary>
        /// Asks for the server's address; false when cancelled.
        /// </summary>
        bool ShowLacServerSettingPanel();

        /// <summary>
        /// Asks for the user's name and password; null when cancelled.
        /// </summary>
        LoginResult ShowLogInPanel();

        /// <summary>
        /// Asks how many days of entries to download.
        /// </summary>
        int ShowDownloadSettingPanel();

        void ShowMessagePanel(string heading, string message);
    }

    /// <summary>
    /// What the user typed into the login dialog.
    /// </summary>
    public class LoginResult
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
