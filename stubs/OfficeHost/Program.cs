// Example of an Office host, standing in for Word: it opens the document given as argument (or
// none), loads the add-in module of 005, raises its start-up and clicks File > Share > "Send with
// Cryptshare" (the backstage button adxBackstageRegularButton1_sendWithCryptshare), as Word does.
using System;
using AddinExpress.MSO;
using Brirotro.CryptshareForOffice;

namespace OfficeHost
{
    internal static class Program
    {
        internal const string SendWithCryptshareButtonId = "adxBackstageRegularButton_eb3197409d2f431f84acda8399462856";

        private class RibbonControl : IRibbonControl
        {
            public string Id => SendWithCryptshareButtonId;
        }

        [STAThread]
        private static void Main(string[] args)
        {
            var word = new Microsoft.Office.Interop.Word.Application();
            if (args.Length > 0)
                word.Open(args[0]);

            var addinModule = new AddinModule();
            addinModule.OnConnection(word);
            addinModule.OnStartupComplete();
            Console.WriteLine("Word: clicking \"Send with Cryptshare\"");
            addinModule.OnAction(new RibbonControl());
            Console.WriteLine("Word: the add-in has returned");
        }
    }
}
