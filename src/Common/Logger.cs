/*
 * Writes one line per call to a file in the local application-data folder. InitUserLog must run
 * first, because Write appends to the path it sets.
 */
using System;
using System.IO;

namespace BrilaLix.hyperDroid.Common
{
    /// <summary>
    /// Appends timestamped lines to the user's log, BrilaLix\HD-RuntimeUninstaller.log in the
    /// local application-data folder.
    /// </summary>
    public static class Logger
    {
        private static string logFile;

        public static void InitUserLog()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrilaLix");
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(dir);
            logFile = Path.Combine(dir, "HD-RuntimeUninstaller.log");
        }

        public static void Info(string fmt, params object[] args)
        {
            // fmt goes through string.Format, so literal braces must be doubled. Error writes its
            // message as given.
            Write("INFO", string.Format(fmt, args));
        }

        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        private static void Write(string level, string msg)
        {
            // Each line holds the local time to milliseconds, the level and the message.
            File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, msg, Environment.NewLine));
        }
    }
}
