/*
 * Appends one timestamped line per message to timesheet.log in the user's data folder. Every
 * public method passes a level and a message to Write; the overloads that take an exception add
 * its text on a new line after the message.
 */
using System;
using System.IO;

namespace Leap.Timesheet.Common
{
    /// <summary>
    /// Appends messages to the log file in the user's folder.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Makes appends from different threads of this process write one at a time, so lines from
        /// two callers never mix.
        /// </summary>
        static readonly object Lock = new object();

        public static void LogError(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        public static void LogError(string message)
        {
            Write("ERROR", message);
        }

        public static void LogError(string message, Exception exception)
        {
            Write("ERROR", message + Environment.NewLine + exception);
        }

        public static void LogWarning(string message, Exception exception)
        {
            Write("WARNING", message + Environment.NewLine + exception);
        }

        public static void LogInfo(string message)
        {
            Write("INFO", message);
        }

        /// <summary>
        /// A line reads "yyyy-MM-dd HH:mm:ss LEVEL message" in local time. UserDataDirectory
        /// creates the folder when it is missing, so the first append can succeed.
        /// </summary>
        static void Write(string level, string message)
        {
            try
            {
                lock (Lock)
                {
                    File.AppendAllText(Path.Combine(GeneralUtilities.UserDataDirectory, "timesheet.log"),
                                       string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the program.
            }
        }
    }
}
