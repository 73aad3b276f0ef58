using DAction360D.Player;
using DAction360D.Properties;

namespace DAction360D.Common
{
    /// <summary>
    /// The user's settings, saved after each change.
    /// </summary>
    class UserSettings
    {
        public static string GetLastSelectedFolderPath()
        {
            return Settings.Default.LastSelectedFolderPath;
        }

        /// <summary>
        /// Null clears the remembered folder.
        /// </summary>
        public static void SetLastSelectedFolderPath(string path)
        {
            Settings.Default.LastSelectedFolderPath = path ?? string.Empty;
            Settings.Default.Save();
        }

        /// <summary>
        /// An unset (Unknown) format reads as Y/M/D, so one menu item is always checked.
        /// </summary>
        public static DisplayDateFormatType GetDisplayDateFormat()
        {
            var type = (DisplayDateFormatType)Settings.Default.DisplayDateFormatType;
            return type == DisplayDateFormatType.Unknown ? DisplayDateFormatType.DisplayDateFormatYmd : type;
        }

        public static void SetDisplayDateFormat(DisplayDateFormatType type)
        {
            Settings.Default.DisplayDateFormatType = (int)type;
            Settings.Default.Save();
        }

        /// <summary>
        /// An unset (Unknown) unit reads as km/h.
        /// </summary>
        public static DisplaySpeedFormatType GetDisplaySpeedFormat()
        {
            var type = (DisplaySpeedFormatType)Settings.Default.DisplaySpeedFormatType;
            return type == DisplaySpeedFormatType.Unknown ? DisplaySpeedFormatType.DisplaySpeedFormatKph : type;
        }

        public static void SetDisplaySpeedFormat(DisplaySpeedFormatType type)
        {
            Settings.Default.DisplaySpeedFormatType = (int)type;
            Settings.Default.Save();
        }

        /// <summary>
        /// The folder dialog's root: 0 Desktop, 1 My Computer.
        /// </summary>
        public static int GetRootFolderShowFlg()
        {
            return Settings.Default.DisplayRootFolder;
        }

        public static void SetRootFolderShowFlg(int flag)
        {
            Settings.Default.DisplayRootFolder = flag;
            Settings.Default.Save();
        }

        /// <summary>
        /// On the first start of a new version the previous version's settings are taken over.
        /// </summary>
        public static void SetAppVersionChangedFlg()
        {
            if (Settings.Default.IsAppVersionChanged == 0)
            {
                Settings.Default.Upgrade();
                Settings.Default.IsAppVersionChanged = 1;
                Settings.Default.Save();
            }
        }
    }
}
