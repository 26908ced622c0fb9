using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Xunit;

namespace Brirotro.Tests
{
    public class OutlookAddinStartTests
    {
        private static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void OutlookStartsTheAddinWhichLoadsTheSettingsServesTheProtocolPipeAndSavesOnShutdown()
        {
            var config = NewTempDir();
            var store = NewTempDir();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewTempDir());
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", store);
            File.WriteAllText(Path.Combine(store, "Account.xml"), "<Account><SmtpAddress>jane.doe@example.com</SmtpAddress><DisplayName>Jane Doe</DisplayName></Account>");
            // The server asks its clients to log at level 1 (Trace).
            using (var server = new CryptshareTestServer(NewTempDir(), "{\"clientSettings\": {\"logLevel\": {\"value\": \"1\", \"restriction\": \"Enforced\", \"type\": \"Integer\"}}}"))
            {
                var settings = PersistentDataModelUserSettings.Instance;
                settings.UserAccounts.Clear();
                settings.UserAccounts.Add(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = server.Url });
                settings.DateOfLastOutlookShutdown = DateTime.MinValue;
                ControllerSystemIOStatic.SaveSettings();
                var started = DateTime.Now;

                var binDir = Path.GetDirectoryName(typeof(OutlookAddinStartTests).Assembly.Location);
                var outlook = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(binDir, "OutlookHost.exe") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                });
                try
                {
                    string line;
                    while ((line = outlook.StandardOutput.ReadLine()) != null && !line.StartsWith("Outlook: running"))
                    {
                    }

                    var traceLog = Path.Combine(config, "Brirotro", "TelneVia", "TelneVia_Trace.log");
                    void WaitForLogLine(string text)
                    {
                        var waited = Stopwatch.StartNew();
                        while (!(File.Exists(traceLog) && File.ReadAllText(traceLog).Contains(text)) && waited.Elapsed.TotalSeconds < 30)
                            Thread.Sleep(200);
                        Assert.Contains(text, File.ReadAllText(traceLog));
                    }

                    // The account's server settings are loaded at start-up and their log level applied.
                    WaitForLogLine("Finish to check gloable log-level by each account.");
                    // The URL-scheme handler (002) hands a rerouted download link to the add-in.
                    typeof(Brirotro.UrlSchemeServer.Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "cryptshare:reroute:ENTRYID42" } });
                    WaitForLogLine("Download requested through the protocol pipe: ENTRYID42");

                    outlook.StandardInput.WriteLine();
                    Assert.True(outlook.WaitForExit(30000));
                }
                finally
                {
                    if (!outlook.HasExited)
                        outlook.Kill();
                }

                settings.UserAccounts.Clear();
                ControllerSystemIOStatic.LoadSettings();
                Assert.Equal("jane.doe@example.com", Assert.Single(settings.UserAccounts).EMailAddress);
                Assert.True(settings.DateOfLastOutlookShutdown >= started);
            }
        }
    }
}
