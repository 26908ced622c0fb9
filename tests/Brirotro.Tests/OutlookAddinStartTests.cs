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
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewTempDir());
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", NewTempDir());
            var settings = PersistentDataModelUserSettings.Instance;
            settings.UserAccounts.Clear();
            settings.UserAccounts.Add(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = "http://localhost:1" });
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

                // The URL-scheme handler (002) hands a rerouted download link to the add-in.
                typeof(Brirotro.UrlSchemeServer.Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "cryptshare:reroute:ENTRYID42" } });
                var errorLog = Path.Combine(config, "Brirotro", "TelneVia", "TelneVia_Error.log");
                var waited = Stopwatch.StartNew();
                while (!(File.Exists(errorLog) && File.ReadAllText(errorLog).Contains("ENTRYID42")) && waited.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(200);
                // Under Mono the download start reaches the transfer manager pane, which is WPF.
                Assert.Contains("Failed to start the download of ENTRYID42! System.TypeLoadException", File.ReadAllText(errorLog));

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
