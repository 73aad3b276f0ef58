using System;
using System.IO;
using System.Windows;
using DAction360D.Properties;

namespace DAction360D.Common
{
    /// <summary>
    /// Helpers for the application folder, the screen size and the OS version.
    /// </summary>
    class CommonUtil
    {
        /// <summary>
        /// The per-user folder (%APPDATA%\DAction360D) that holds the database, with the tmp folder
        /// into which finished screen recordings are moved. Both are created when missing.
        /// </summary>
        public static string GetAppDirectoryPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DAction360D");
            Directory.CreateDirectory(Path.Combine(path, "tmp"));
            return path;
        }

        /// <summary>
        /// False when the primary screen is smaller than the main window's configured size.
        /// </summary>
        public static bool CheckScreenSize()
        {
            return SystemParameters.PrimaryScreenWidth >= Settings.Default.MainWindowWidthWide &&
                   SystemParameters.PrimaryScreenHeight >= Settings.Default.MainWindowHeight;
        }

        /// <summary>
        /// Windows 8 is version 6.2.
        /// </summary>
        public static bool IsWin8OrMore()
        {
            return Environment.OSVersion.Version >= new Version(6, 2);
        }
    }
}
