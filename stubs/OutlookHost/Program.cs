// Example of the Outlook host, standing in for Outlook: it loads the add-in module of 006 over the
// Outlook stand-in's store and raises start-up; delivers the mail given as .eml file (if any) to the
// inbox and reports it as new mail; opens a compose window for the draft with the given EntryID (or a
// new mail); then runs until a line is entered (the add-in serves its protocol pipe meanwhile) and
// shuts down, as Outlook does.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Brirotro.TelneVia;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Outlook's UI thread, which runs the add-ins, carries WinForms' synchronisation context (its windows install it)
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var outlook = new Application();
            var addinModule = new AddinModule();
            addinModule.OnConnection(outlook);
            addinModule.OnStartupComplete();
            var events = addinModule.GetContainer().Components.OfType<ADXOutlookAppEvents>().Single();

            var eml = args.FirstOrDefault(a => a.EndsWith(".eml", StringComparison.OrdinalIgnoreCase));
            if (eml != null)
            {
                var received = new RDOSession().GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Items.Add("IPM.Note");
                received.Import(eml);
                received.Save();
                Console.WriteLine("Outlook: new mail " + received.EntryID);
                events.OnNewMailEx(received.EntryID);
            }

            var draftId = args.FirstOrDefault(a => a != eml);
            var draft = draftId != null ? (MailItem)outlook.Session.GetItemFromID(draftId) : (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            // As Outlook: the new window is reported before it is shown, then shown and activated
            events.OnNewInspector(draft.GetInspector, "Drafts");
            draft.Display();
            Console.WriteLine("Outlook: compose window for " + draft.EntryID);
            events.OnInspectorActivate(outlook.ActiveInspector(), "Drafts");

            Console.WriteLine("Outlook: running; enter a line to close Outlook");
            new Thread(() => { Console.ReadLine(); System.Windows.Forms.Application.Exit(); }) { IsBackground = true }.Start();
            System.Windows.Forms.Application.Run();

            addinModule.OnBeginShutdown();
            Console.WriteLine("Outlook: closed");
        }
    }
}
