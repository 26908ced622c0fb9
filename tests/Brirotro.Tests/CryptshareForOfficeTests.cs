using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AddinExpress.MSO;
using Brirotro.CryptshareForOffice;
using Xunit;

namespace Brirotro.Tests
{
    public class CryptshareForOfficeTests
    {
        private class SendWithCryptshareButton : IRibbonControl
        {
            public string Id => "adxBackstageRegularButton_eb3197409d2f431f84acda8399462856";
        }

        private readonly string _store;
        private readonly string _dataHome;

        public CryptshareForOfficeTests()
        {
            _store = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
            _dataHome = _store + "-data";
            var binDir = Path.GetDirectoryName(typeof(CryptshareForOfficeTests).Assembly.Location);
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", _store);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            // Mono takes the folder of "<dir>\Brirotro.VelneDor.exe" wrongly; MONO_PATH lets VelneDor find its libraries.
            Environment.SetEnvironmentVariable("MONO_PATH", binDir);
            Environment.SetEnvironmentVariable("PATH", binDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        private static AddinModule StartInWord(Microsoft.Office.Interop.Word.Application word)
        {
            var addinModule = new AddinModule();
            addinModule.OnConnection(word);
            addinModule.OnStartupComplete();
            return addinModule;
        }

        [Fact]
        public void SendWithCryptshareHandsACopyOfTheOpenDocumentToVelneDor()
        {
            var document = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N") + "-Report.docx");
            File.WriteAllText(document, "report");
            var word = new Microsoft.Office.Interop.Word.Application();
            word.Open(document);
            var addinModule = StartInWord(word);
            var before = StartedProcesses.Ids();

            var click = new Thread(() => addinModule.OnAction(new SendWithCryptshareButton()));
            click.Start();
            var drafts = Path.Combine(_store, "Drafts");
            var waited = Stopwatch.StartNew();
            while (!(Directory.Exists(drafts) && Directory.GetFiles(drafts).Any(f => File.ReadAllText(f).Contains("CS4OPROPS"))) && waited.Elapsed.TotalSeconds < 60)
                Thread.Sleep(200);
            Assert.False(addinModule.adxBackstageRegularButton1_sendWithCryptshare.Enabled);
            // VelneDor ends in Mono's refusal of Marshal.ReleaseComObject (its message box): end it here.
            Thread.Sleep(1000);
            StartedProcesses.EndSince(before);
            Assert.True(click.Join(TimeSpan.FromSeconds(30)));

            var mail = XElement.Load(Assert.Single(Directory.GetFiles(drafts)));
            var copy = mail.Elements("UserProperty").Single(p => (string)p.Attribute("Name") == "CS4OPROPS").Value.TrimEnd(';');
            Assert.StartsWith(Path.Combine(_dataHome, "Temp", "CS4O-Temp"), copy);
            Assert.Equal(Path.GetFileName(document), Path.GetFileName(copy));
            Assert.Equal("report", File.ReadAllText(copy));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(copy), "#CS4O#" + (string)mail.Attribute("EntryID"))));
            Assert.True(addinModule.adxBackstageRegularButton1_sendWithCryptshare.Enabled);
        }

        [Fact]
        public void SendWithCryptshareWithoutAnOpenDocumentStartsNothing()
        {
            var addinModule = StartInWord(new Microsoft.Office.Interop.Word.Application());

            addinModule.OnAction(new SendWithCryptshareButton());

            Assert.False(Directory.Exists(_store));
            Assert.True(Directory.Exists(Path.Combine(_dataHome, "Temp", "CS4O-Temp")));
            Assert.True(addinModule.adxBackstageRegularButton2_sendWithCryptshare.Enabled);
        }
    }
}
