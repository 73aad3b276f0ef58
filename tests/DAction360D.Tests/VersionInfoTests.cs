/*
 * Tests VersionInfoApi and VersionInfo against a local HttpListener that answers one request with
 * a chosen status and JSON body. Fetch results are checked for success, status code, parsed data
 * and exception. The remaining tests cover version comparison against the running program, a
 * declined firmware setting, and the parsing and validation helpers of VersionInfo. The firmware
 * test changes stored settings and resets them afterwards.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DAction360D.Models.Connection;
using DAction360D.Properties;
using DAction360D.ViewModels;
using Xunit;

namespace DAction360D.Tests
{
    public class VersionInfoTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port, which is then freed so the
        /// caller can use that number.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Serves one answer on 127.0.0.1 while fetch runs, then stops the listener.
        /// </summary>
        private static WebApiResponse FetchFrom(int status, string json)
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            try
            {
                // The answer is served on a worker thread because GetVersionInfo runs
                // synchronously on the test thread until it has a response.
                Task serve = Task.Run(() =>
                {
                    // GetContext blocks until the single request arrives; no second request is
                    // served.
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                WebApiResponse response = VersionInfoApi.GetVersionInfo(prefix + "version.json");
                // Waits up to ten seconds for the serve task, so a request that never arrived
                // fails the test instead of hanging it.
                Assert.True(serve.Wait(10000));
                return response;
            }
            finally
            {
                // Closing the listener also ends a GetContext still waiting, so the serve task
                // never outlives the test.
                listener.Close();
            }
        }

        [Fact]
        public void FetchesNewerVersion()
        {
            WebApiResponse response = FetchFrom(200, "{\"version\":10203,\"detail\":\"a<br>b\",\"url\":\"http://127.0.0.1/x\"}");

            Assert.True(response.IsSuccess);
            Assert.Equal(200, response.StatusCode);
            var info = Assert.IsType<VersionInfo>(response.Data);
            Assert.Equal(10203, info.version);
            // 10203 is above the program's own 1.0.0, which counts as 10000 in the test further
            // down.
            Assert.True(VersionInfoApi.IsNewerAppVersion(info));
        }

        [Fact]
        public void AnswerFailingValidateIsNoSuccess()
        {
            // The empty url fails Validate, so a 200 answer still gives no success and, unlike
            // transport errors, no exception.
            WebApiResponse response = FetchFrom(200, "{\"version\":10203,\"detail\":\"a\",\"url\":\"\"}");

            Assert.False(response.IsSuccess);
            Assert.Equal(200, response.StatusCode);
            Assert.Null(response.Exception);
        }

        [Theory]
        [InlineData(0)]    // nobody listening
        [InlineData(500)]  // the server answers with an error
        public void FailedRequestIsNoSuccessWithException(int status)
        {
            // Status 0 means nothing listens on the freshly freed port. The request fails before
            // any HTTP status, and StatusCode is expected to stay 0.
            WebApiResponse response = status == 0
                ? VersionInfoApi.GetVersionInfo("http://127.0.0.1:" + FreePort() + "/version.json")
                : FetchFrom(status, "{}");

            Assert.False(response.IsSuccess);
            Assert.Equal(status, response.StatusCode);
            Assert.IsAssignableFrom<WebException>(response.Exception);
        }

        [Theory]
        [InlineData(10001, true)]
        [InlineData(10000, false)] // the program itself is 1.0.0
        public void NewerAppVersionOnlyAboveProgramVersion(int version, bool expected)
        {
            Assert.Equal(expected, VersionInfoApi.IsNewerAppVersion(new VersionInfo { version = version }));
        }

        [Fact]
        public void DeclinedFirmwareIsNotAnnouncedAgainButANewerOneIs()
        {
            // Cancel with IsNotShowAgain is expected to record this version as declined. After
            // that the same version is not newer, but 10201 is.
            FirmwareVersionupWindowViewModel.LatestVersionInfo = new VersionInfo { version = 10200 };
            try
            {
                new FirmwareVersionupWindowViewModel { IsNotShowAgain = true }.Cancel();
                Assert.False(VersionInfoApi.IsNewerFirmwareVersion(new VersionInfo { version = 10200 }));
                Assert.True(VersionInfoApi.IsNewerFirmwareVersion(new VersionInfo { version = 10201 }));
            }
            finally
            {
                // Resets the stored user settings so the declined version doesn't carry into other
                // tests.
                Settings.Default.Reset();
            }
        }

        [Fact]
        public void ParsedVersionUnpacksDigitGroups()
        {
            // Two decimal digits per group: 10203 splits into 1, 02 and 03, printed without
            // leading zeros.
            Assert.Equal("1.2.3", new VersionInfo { version = 10203 }.GetParsedVersion());
        }

        [Theory]
        [InlineData("a<br>b<br>c", "a\nb\nc")]
        [InlineData(null, null)]
        public void ParsedDetailTurnsBrIntoNewlines(string detail, string expected)
        {
            // The expected text is written with \n and converted to Environment.NewLine; a null
            // detail gives null.
            Assert.Equal(expected?.Replace("\n", Environment.NewLine), new VersionInfo { detail = detail }.GetParsedDetail());
        }

        [Theory]
        [InlineData(1, "d", "u", true)]
        [InlineData(1, "", "u", true)]   // an empty detail is accepted
        [InlineData(0, "d", "u", false)]
        [InlineData(1, null, "u", false)]
        [InlineData(1, "d", null, false)]
        [InlineData(1, "d", "", false)]
        public void ValidateRules(int version, string detail, string url, bool expected)
        {
            // Version 0 is rejected. Detail may be empty but not null, and url must be neither
            // null nor empty.
            Assert.Equal(expected, new VersionInfo { version = version, detail = detail, url = url }.Validate());
        }
    }
}
