using System;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using DAction360D.Properties;

namespace DAction360D.Models.Connection
{
    /// <summary>
    /// Fetches the latest program and firmware versions from the web.
    /// </summary>
    class VersionInfoApi
    {
        /// <summary>
        /// The program's version info URL; ApplicationType picks the product, as in FileLoader.
        /// </summary>
        public static string VersionInfoUrl =>
            Settings.Default.ApplicationType == 0 ? Resources.DActionVersionInfoAPIUrl : Resources.TZVersionInfoAPIUrl;

        public static string FirmwareVersionInfoUrl =>
            Settings.Default.ApplicationType == 0 ? Resources.DActionFirmwareVersionInfoAPIUrl : Resources.TZFirmwareVersionInfoAPIUrl;

        /// <summary>
        /// GETs the URL and reads its JSON into a VersionInfo (Data). A failed request, a status
        /// other than 2xx or an info that fails Validate is no success. Cancelling aborts the request.
        /// </summary>
        public static WebApiResponse GetVersionInfo(string url, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = new WebApiResponse();
            try
            {
                var request = WebRequest.CreateHttp(url);
                request.Timeout = 10000;
                using (cancellationToken.Register(request.Abort))
                using (var httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    response.StatusCode = (int)httpResponse.StatusCode;
                    var info = (VersionInfo)new DataContractJsonSerializer(typeof(VersionInfo)).ReadObject(httpResponse.GetResponseStream());
                    response.Data = info;
                    response.IsSuccess = response.StatusCode >= 200 && response.StatusCode < 300 && info != null && info.Validate();
                }
            }
            catch (Exception e)
            {
                if ((e as WebException)?.Response is HttpWebResponse errorResponse)
                {
                    response.StatusCode = (int)errorResponse.StatusCode;
                }
                response.Exception = e;
            }
            return response;
        }

        /// <summary>
        /// This program's version packed as VersionInfo packs it: major*10000 + minor*100 + build.
        /// </summary>
        public static int GetAppVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major * 10000 + version.Minor * 100 + version.Build;
        }

        /// <summary>
        /// True when the info names a newer program than this one.
        /// </summary>
        public static bool IsNewerAppVersion(VersionInfo info)
        {
            return info.version > GetAppVersion();
        }

        /// <summary>
        /// True while the firmware notice is still wanted, or when the info names a newer firmware
        /// than the one the user chose not to be told of again.
        /// </summary>
        public static bool IsNewerFirmwareVersion(VersionInfo info)
        {
            return Settings.Default.IsFirmwareVersionShow || info.version > Settings.Default.FirmwareVersion;
        }
    }
}
