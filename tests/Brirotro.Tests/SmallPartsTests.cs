using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Web;
using MethodTimeLogger;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brirotro.Tests
{
    public class SmallPartsTests
    {
        private static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void RunMain(Type programType, params string[] args)
            => programType.Assembly.EntryPoint.Invoke(null, new object[] { args });

        [Fact]
        public void SendToShortcutPointsAtVelneDorBesideTheProgram()
        {
            var config = NewTempDir();
            var sendTo = Directory.CreateDirectory(Path.Combine(config, "Microsoft", "Windows", "SendTo"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);

            RunMain(typeof(CreateSendToContextEntry.Program));

            var link = Assert.Single(sendTo.GetFiles("*.lnk"));
            var exeDir = Path.GetDirectoryName(typeof(CreateSendToContextEntry.Program).Assembly.Location);
            var lines = File.ReadAllLines(link.FullName);
            Assert.Contains("TargetPath=" + exeDir + @"\Brirotro.VelneDor.exe", lines);
            foreach (var line in new[] { "TargetPath=", "IconLocation=" })
                Assert.True(File.Exists(Array.Find(lines, l => l.StartsWith(line)).Substring(line.Length)), line);
        }

        [Fact]
        public void UrlSchemeForwardsPlainAndRerouteValuesToThePipe()
        {
            foreach (var url in new[] { "cryptshare:ABC", "cryptshare:reroute:ABC" })
            {
                using (var server = new NamedPipeServerStream("TelneViaProtocolPipe"))
                {
                    var received = Task.Run(() =>
                    {
                        server.WaitForConnection();
                        return new StreamReader(server).ReadLine();
                    });
                    RunMain(typeof(Brirotro.UrlSchemeServer.Program), url);
                    Assert.Equal("ABC", received.Result);
                }
            }
        }

        [Fact]
        public void UrlSchemeOpensAnUrlEncodedPath()
        {
            var dir = Path.Combine(NewTempDir(), "with space");
            Directory.CreateDirectory(dir);
            var script = Path.Combine(dir, "open.sh");
            var marker = script + ".opened";
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();

            RunMain(typeof(Brirotro.UrlSchemeServer.Program), "cryptshare:path:" + HttpUtility.UrlEncode(script));

            var waited = Stopwatch.StartNew();
            while (!File.Exists(marker) && waited.ElapsedMilliseconds < 10000)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void UrlSchemeWithoutArgumentsSaysSo()
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(Brirotro.UrlSchemeServer.Program).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("No arguments were passed...", output);
            }
        }

        [Fact]
        public void TimeLoggerTimesRegisteredMethodsAndPrintsOnce()
        {
            TimeLogger.RegisterMethod("Named");
            TimeLogger.UnRegisterMethod("Named");
            TimeLogger.RegisterMethod("NotStopped");
            TimedByCaller();

            var table = TimeLogger.PrintResult();
            Assert.Matches(@"Named\s+-\s+\d+ ms", table);
            Assert.Matches(@"NotStopped\s+-\s+not stopped", table);
            Assert.Contains("SmallPartsTests.TimedByCaller | ", table);

            TimeLogger.RegisterMethod("AfterPrint");
            Assert.DoesNotContain("AfterPrint", TimeLogger.PrintResult());
        }

        private static void TimedByCaller()
        {
            TimeLogger.RegisterMethod();
            TimeLogger.UnRegisterMethod();
        }
    }
}
