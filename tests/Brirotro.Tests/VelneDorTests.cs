using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brirotro.VelneDor.Controllers;
using Xunit;

namespace Brirotro.Tests
{
    public class VelneDorTests
    {
        private static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string NewFile(string dir, string name)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void CreatesDraftCarryingTheFilesAndTheCleanUpMarker()
        {
            var dir = NewTempDir();
            var first = NewFile(dir, "a.txt");
            var second = NewFile(dir, "b.txt");
            var folder = Directory.CreateDirectory(Path.Combine(dir, "folder")).FullName;
            var inFolder = NewFile(folder, "c.txt");
            var store = NewTempDir();
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", store);
            var binDir = Path.GetDirectoryName(typeof(VelneDorTests).Assembly.Location);
            Environment.SetEnvironmentVariable("PATH", binDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            var before = StartedProcesses.Ids();
            try
            {
                var arguments = Controller.ProcessArguments(new[] { first, second, folder, "true" });
                var error = Record.Exception(() => Controller.CreateMail(arguments.Item2));
                // Mono refuses Marshal.ReleaseComObject on the stand-in's objects, which are no COM objects.
                Assert.True(error == null || error.StackTrace.Contains("ReleaseComObject"), error?.ToString());
            }
            finally
            {
                StartedProcesses.EndSince(before);
            }

            var mail = XElement.Load(Assert.Single(Directory.GetFiles(Path.Combine(store, "Drafts"))));
            var entryId = (string)mail.Attribute("EntryID");
            Assert.Equal(first + ";" + second + ";" + inFolder + ";",
                mail.Elements("UserProperty").Single(p => (string)p.Attribute("Name") == "CS4OPROPS").Value);
            Assert.True(File.Exists(Path.Combine(dir, Controller.ENTRYID_MAPPING_PREFIX + entryId)));
        }

        [Fact]
        public void ProcessArgumentsRules()
        {
            var dir = NewTempDir();
            var file = NewFile(dir, "a.txt");

            Assert.Throws<ArgumentException>(() => Controller.ProcessArguments(new string[0]));
            Assert.Throws<ArgumentException>(() => Controller.ProcessArguments(new[] { "true" }));
            Assert.Throws<ArgumentException>(() => Controller.ProcessArguments(new[] { "", "" }));

            var single = Controller.ProcessArguments(new[] { file });
            Assert.False(single.Item1);
            Assert.Equal(new[] { file }, single.Item2);

            var withFlag = Controller.ProcessArguments(new[] { "", dir, "false" });
            Assert.False(withFlag.Item1);
            Assert.Equal(new[] { file }, withFlag.Item2);
        }
    }
}
