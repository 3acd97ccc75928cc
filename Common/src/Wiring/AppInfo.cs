/*
 * Each path is built afresh on every read, in a Mars folder under the application-data folder;
 * nothing here creates the folders, so Log and CoreSettingsProvider create them before writing.
 */
using System;
using System.IO;

namespace Mars.Common.Wiring
{
    /// <summary>
    /// Folders of the program, all under the user's application-data folder.
    /// </summary>
    public static class AppInfo
    {
        private static string DataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mars"); }
        }

        public static string TempDir
        {
            get { return Path.Combine(DataDir, "Temp"); }
        }

        public static string SettingsDir
        {
            get { return Path.Combine(DataDir, "Settings"); }
        }

        public static string LogsDir
        {
            get { return Path.Combine(DataDir, "Logs"); }
        }
    }
}
