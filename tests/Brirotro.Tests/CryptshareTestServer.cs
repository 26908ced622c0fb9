using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Brirotro.Tests
{
    /// <summary>
    /// The Cryptshare server stand-in, started for a test on a free port of this machine and ended with it.
    /// </summary>
    internal sealed class CryptshareTestServer : IDisposable
    {
        private readonly Process _process;

        internal CryptshareTestServer(string dataFolder, string settingsJson = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var arguments = $"--port {port} --data \"{dataFolder}\"";
            if (settingsJson != null)
            {
                Directory.CreateDirectory(dataFolder);
                var settingsFile = Path.Combine(dataFolder, "settings.json");
                File.WriteAllText(settingsFile, settingsJson);
                arguments += $" --settings \"{settingsFile}\"";
            }

            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Cryptshare/CryptshareServer/bin/Debug/net48/CryptshareServer.exe"));
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("The Cryptshare server stand-in did not start.");
            _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            Url = "http://127.0.0.1:" + port;
        }

        internal string Url { get; }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
        }
    }
}
