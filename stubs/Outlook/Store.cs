// Stand-in for Outlook's message store: one folder on disk, named by the environment variable
// OUTLOOK_STUB_STORE (default: <LocalApplicationData>/OutlookStub). Each Outlook folder is a
// subfolder, each item a file "<EntryID>.xml" in it.
using System;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class Store
    {
        internal const string DraftsFolder = "Drafts";

        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("OUTLOOK_STUB_STORE");
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OutlookStub")
                    : root;
            }
        }

        internal static void Open()
        {
            Directory.CreateDirectory(Path.Combine(Root, DraftsFolder));
        }

        internal static string ItemPath(string folder, string entryId)
        {
            return Path.Combine(Root, folder, entryId + ".xml");
        }

        internal static string NewEntryId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }
}
