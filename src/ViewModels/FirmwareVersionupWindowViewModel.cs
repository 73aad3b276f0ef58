using DAction360D.Models.Connection;
using DAction360D.Properties;

namespace DAction360D.ViewModels
{
    /// <summary>
    /// The newer firmware that the version check found, with the choice not to be told again.
    /// </summary>
    class FirmwareVersionupWindowViewModel : VersionupWindowViewModel
    {
        /// <summary>
        /// Set by the firmware version check before the window opens.
        /// </summary>
        public static new VersionInfo LatestVersionInfo;

        public FirmwareVersionupWindowViewModel() : base(LatestVersionInfo)
        {
        }

        /// <summary>
        /// "Do not show again": kept when the window closes.
        /// </summary>
        public bool IsNotShowAgain { get; set; }

        /// <summary>
        /// Called when the window closes: with "do not show again" checked, this firmware version
        /// is noted and the firmware notice is no longer shown.
        /// </summary>
        public override void Cancel()
        {
            if (IsNotShowAgain && _VersionInfo != null)
            {
                Settings.Default.IsFirmwareVersionShow = false;
                Settings.Default.FirmwareVersion = _VersionInfo.version;
                Settings.Default.Save();
            }
        }
    }
}
