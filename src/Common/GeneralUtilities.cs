using System;
using System.IO;

namespace Leap.Timesheet.Common
{
    /// <summary>
    /// Where the program's files are.
    /// </summary>
    public static class GeneralUtilities
    {
        /// <summary>
        /// The program's folder, where the main dictionary ships.
        /// </summary>
        public static string DataDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// The user's own folder for the program's settings, log and dictionary.
        /// </summary>
        public static string UserDataDirectory
        {
            get
            {
                string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LEAP Timesheet");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// The user dictionary.
        /// </summary>
        public static string UserFilePath
        {
            get { return Path.Combine(UserDataDirectory, "user.txt"); }
        }
    }
}
