/*
 * Shows a newer version found by the version check next to the running one. The parameterless
 * constructor copies the static LatestVersionInfo, so that field must be set before the model is
 * created. Both versions are formatted by VersionInfo.GetParsedVersion. The download command opens
 * the latest version's url.
 */
using System.Diagnostics;
using DAction360D.Common.Commands;
using DAction360D.Models.Connection;

namespace DAction360D.ViewModels
{
    /// <summary>
    /// The newer program version that the version check found.
    /// </summary>
    class VersionupWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the version check before the window opens.
        /// </summary>
        public static VersionInfo LatestVersionInfo;

        protected readonly VersionInfo _VersionInfo;

        /// <summary>
        /// Copies LatestVersionInfo once, when the model is built, so setting the static field
        /// later does not change this model.
        /// </summary>
        public VersionupWindowViewModel() : this(LatestVersionInfo)
        {
        }

        /// <summary>
        /// Lets a subclass pass its own VersionInfo instead of the static one.
        /// </summary>
        protected VersionupWindowViewModel(VersionInfo versionInfo)
        {
            _VersionInfo = versionInfo;
        }

        public static string CurrentVersion
        {
            get
            {
                // Wraps the running app's version in a VersionInfo so that it is formatted the
                // same way as LatestVersion.
                return new VersionInfo() { version = VersionInfoApi.GetAppVersion() }.GetParsedVersion();
            }
        }

        /// <summary>
        /// When no VersionInfo was given, this and the next two properties are null, so their
        /// bindings show nothing.
        /// </summary>
        public string LatestVersion => _VersionInfo?.GetParsedVersion();

        public string ReleaseNote => _VersionInfo?.GetParsedDetail();

        public string Url => _VersionInfo?.url;

        private DelegateCommand _OnDownloadSiteClicked;
        public DelegateCommand OnDownloadSiteClicked
        {
            get
            {
                // Built on first read and reused afterwards, so every binding gets the same
                // command.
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
        /// Called when the window closes; nothing is pending.
        /// </summary>
        public virtual void Cancel()
        {
        }
    }
}
