// Stand-in for Outlook's message store: one folder on disk, named by the environment variable
// OUTLOOK_STUB_STORE (default: <LocalApplicationData>/OutlookStub). Each Outlook folder is a
// subfolder ("Inbox", "Drafts", "Sent Items", "Outbox", "Deleted Items", "Contacts"), each item a
// file "<EntryID>.xml" in it whose root names the item kind (MailItem, ContactItem, DistListItem)
// and whose child elements are the item's fields; attachment files lie in "<EntryID>.files/".
// "Account.xml" (<Account><SmtpAddress/><DisplayName/></Account>) names the profile's one account,
// "Categories.xml" holds the category list. Redemption's stand-in works on the same files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class Store
    {
        internal const string DraftsFolder = "Drafts";

        internal static readonly Dictionary<int, string> DefaultFolders = new Dictionary<int, string>
        {
            { 3, "Deleted Items" }, { 4, "Outbox" }, { 5, "Sent Items" }, { 6, "Inbox" }, { 10, "Contacts" }, { 16, DraftsFolder }
        };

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

        internal static string StoreID => BitConverter.ToString(Encoding.UTF8.GetBytes(Root)).Replace("-", "");

        internal static void Open()
        {
            foreach (var folder in DefaultFolders.Values)
                Directory.CreateDirectory(Path.Combine(Root, folder));
        }

        internal static string ItemPath(string folder, string entryId)
        {
            return Path.Combine(Root, folder, entryId + ".xml");
        }

        internal static string FilesDir(string folder, string entryId)
        {
            return Path.Combine(Root, folder, entryId + ".files");
        }

        internal static string NewEntryId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        internal static XElement NewItem(string kind, string messageClass)
        {
            return new XElement(kind, new XAttribute("EntryID", NewEntryId()), new XElement("MessageClass", messageClass));
        }

        internal static string EntryID(this XElement item) => (string)item.Attribute("EntryID");

        internal static void Save(string folder, XElement item)
        {
            Directory.CreateDirectory(Path.Combine(Root, folder));
            var files = FilesDir(folder, item.EntryID());
            if (Directory.Exists(files))
                foreach (var file in Directory.GetFiles(files).Where(f => !item.Elements("Attachment").Any(a => a.Get("File") == Path.GetFileName(f))))
                    File.Delete(file);
            item.Save(ItemPath(folder, item.EntryID()));
        }

        internal static void Delete(string folder, string entryId)
        {
            File.Delete(ItemPath(folder, entryId));
            if (Directory.Exists(FilesDir(folder, entryId)))
                Directory.Delete(FilesDir(folder, entryId), true);
        }

        internal static void Move(string from, string to, string entryId)
        {
            Directory.CreateDirectory(Path.Combine(Root, to));
            File.Move(ItemPath(from, entryId), ItemPath(to, entryId));
            if (Directory.Exists(FilesDir(from, entryId)))
                Directory.Move(FilesDir(from, entryId), FilesDir(to, entryId));
        }

        // The folder holding the item and the item, or a COMException as MAPI answers for an unknown EntryID.
        internal static Tuple<string, XElement> Load(string entryId)
        {
            foreach (var folder in Directory.GetDirectories(Root))
                if (File.Exists(ItemPath(Path.GetFileName(folder), entryId)))
                    return Tuple.Create(Path.GetFileName(folder), XElement.Load(ItemPath(Path.GetFileName(folder), entryId)));
            throw new COMException("The item with the EntryID " + entryId + " was not found in the store.", -2147221233);
        }

        internal static IEnumerable<XElement> Items(string folder)
        {
            var dir = Path.Combine(Root, folder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").Select(XElement.Load) : Enumerable.Empty<XElement>();
        }

        internal static object Wrap(string folder, XElement item)
        {
            if (item.Name == "MailItem")
                return new MailItem(folder, item);
            if (item.Name == "ContactItem")
                return new ContactItem(item);
            return null;
        }

        internal static XElement Account
        {
            get
            {
                var path = Path.Combine(Root, "Account.xml");
                return File.Exists(path)
                    ? XElement.Load(path)
                    : new XElement("Account", new XElement("SmtpAddress", Environment.UserName + "@localhost"), new XElement("DisplayName", Environment.UserName));
            }
        }

        // Address book: the contacts and distribution lists of the Contacts folder; any address with '@' resolves to itself.
        internal static AddressEntryObject ResolveName(string name)
        {
            foreach (var item in Items("Contacts"))
            {
                if (item.Name == "DistListItem" && Same(item.Get("DLName"), name))
                    return new AddressEntryObject(item.Get("DLName"), "", "MAPIPDL", item);
                var address = new[] { "Email1Address", "Email2Address", "Email3Address" }.Select(item.Get).FirstOrDefault(a => Same(a, name));
                if (item.Name == "ContactItem" && (address != null || Same(FullName(item), name)))
                    return new AddressEntryObject(FullName(item), address ?? item.Get("Email1Address"), "SMTP", item);
            }
            return name != null && name.Contains("@") ? new AddressEntryObject(name, name, "SMTP", null) : null;
        }

        private static bool Same(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        private static string FullName(XElement contact) => contact.Get("FullName") ?? (contact.Get("FirstName") + " " + contact.Get("LastName")).Trim();

        // Fields of an item element: a child element per field; "Property" elements hold other MAPI properties by name.
        internal static string Get(this XElement item, string field) => item.Element(field)?.Value;

        internal static void Set(this XElement item, string field, object value)
        {
            item.SetElementValue(field, value is DateTime time ? time.ToString("s") : value);
        }

        internal static DateTime Time(this XElement item, string field)
        {
            return item.Get(field) == null ? DateTime.MinValue : DateTime.Parse(item.Get(field));
        }

        // MIME headers as received ("Headers" field): one header's value, unfolded; null when missing.
        internal static string Header(string headers, string key)
        {
            var match = Regex.Match(headers ?? "", "^" + Regex.Escape(key) + @":[ \t]*(.*(\r?\n[ \t].*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return match.Success ? Regex.Replace(match.Groups[1].Value, @"\r?\n[ \t]+", " ").Trim() : null;
        }

        internal static string SetHeader(string headers, string key, string value)
        {
            var rest = Regex.Replace(headers ?? "", "^" + Regex.Escape(key) + @":.*(\r?\n[ \t].*)*\r?\n?", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return rest + key + ": " + value + "\r\n";
        }
    }
}
