using System.Diagnostics;
using DAction360D.Common.Commands;
using DAction360D.Models.Connection;
using DAction360D.Properties;

namespace DAction360D.ViewModels
{
    /// <summary>
    /// The newer firmware that the version check found, with the choice not to be told again.
    /// </summary>
    class FirmwareVersionupWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the firmware version check before the window opens.
        /// </summary>
        public static VersionInfo LatestVersionInfo;

        private readonly VersionInfo _VersionInfo = LatestVersionInfo;

        public string LatestVersion => _VersionInfo?.GetParsedVersion();

        public string ReleaseNote => _VersionInfo?.GetParsedDetail();

        public string Url => _VersionInfo?.url;

        /// <summary>
        /// "Do not show again": kept when the window closes.
        /// </summary>
        public bool IsNotShowAgain { get; set; }

        private DelegateCommand _OnDownloadSiteClicked;
        public DelegateCommand OnDownloadSiteClicked
        {
            get
            {
                if (_OnDownloadSiteClicked == null)
                {
                    _OnDownloadSiteClicked = new DelegateCommand(() =>
                    {
                        Process.Start(Url);
                    });
                }

                return _OnDownloadSiteClicked;
            }
        }

        /// <summary>
        /// Called when the window closes: with "do not show again" checked, this firmware version
        /// is noted and the firmware notice is no longer shown.
        /// </summary>
        public void Cancel()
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
