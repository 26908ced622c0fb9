// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the application, its session
// (NameSpace), windows, accounts, categories and folders; called members only.
// Items are kept as files in the store folder (see Store), where other readers find them by EntryID.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderContacts = 10, olFolderDrafts = 16 }
    public enum OlExchangeConnectionMode { olNoExchange = 0, olCachedOffline = 200, olCachedDisconnected = 400 }
    public enum OlCategoryColor { olCategoryColorNone = 0 }

    public class _Application
    {
        // The windows of the one Outlook of this process: the main window and the item last displayed.
        internal static readonly Explorer MainWindow = new Explorer();
        internal static Inspector Shown;

        internal _Application()
        {
            Store.Open();
        }

        public string Version => "16.0.0.0";
        public _Application Application => this;
        public NameSpace Session => new NameSpace();
        public Core.LanguageSettings LanguageSettings => new Core.LanguageSettings();

        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(Store.DraftsFolder, Store.NewItem("MailItem", "IPM.Note"));
        }

        public NameSpace GetNamespace(string Type)
        {
            return new NameSpace();
        }

        public Explorer ActiveExplorer() => MainWindow;
        public Inspector ActiveInspector() => Shown;
        public object ActiveWindow() => (object)Shown ?? MainWindow;
    }

    public class Application : _Application
    {
    }

    public class NameSpace
    {
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
        {
            Store.Open();
        }

        public Recipient CurrentUser => new Recipient(new XElement("Recipient",
            new XElement("Name", Store.Account.Get("DisplayName")), new XElement("Address", Store.Account.Get("SmtpAddress"))));

        public OlExchangeConnectionMode ExchangeConnectionMode => OlExchangeConnectionMode.olNoExchange;
        public Accounts Accounts => new Accounts();
        public Folders Folders => new Folders();
        // The session's MAPI object, which Redemption's RDOSession takes over.
        public object MAPIOBJECT => this;
        public Categories Categories => new Categories();

        public Recipient CreateRecipient(string RecipientName)
        {
            return new Recipient(new XElement("Recipient", new XElement("Name", RecipientName)));
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return new Folder(Store.DefaultFolders[(int)FolderType]);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var found = Store.Load(EntryIDItem);
            return Store.Wrap(found.Item1, found.Item2);
        }

        // With no mail server, sending is done here: what waits in the Outbox is marked sent and goes to Sent Items.
        public void SendAndReceive(bool showProgressDialog)
        {
            foreach (var item in Store.Items("Outbox").ToList())
                new MailItem("Outbox", item).Submit();
        }
    }

    public class Folders
    {
        internal Folders() { }
    }

    public class MAPIFolder
    {
        internal readonly string Name;

        internal MAPIFolder(string name)
        {
            Name = name;
        }

        public string StoreID => Store.StoreID;
        public Items Items => new Items(Name);

        public void Display()
        {
            _Application.MainWindow.Folder = Name;
            Console.WriteLine("Outlook: folder {0} displayed", Name);
        }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(string name) : base(name) { }
    }

    public class Items
    {
        private readonly string _folder;

        internal Items(string folder)
        {
            _folder = folder;
        }

        // Filter as Outlook writes it: "[Field]='value'" terms joined by " Or "; the first item matching one of them.
        public dynamic Find(string Filter)
        {
            var terms = Regex.Matches(Filter, @"\[(\w+)\]\s*=\s*'((?:[^']|'')*)'").Cast<Match>()
                .Select(m => Tuple.Create(m.Groups[1].Value, m.Groups[2].Value.Replace("''", "'"))).ToList();
            var item = Store.Items(_folder).FirstOrDefault(x => terms.Any(t => string.Equals(x.Get(t.Item1), t.Item2, StringComparison.OrdinalIgnoreCase)));
            return item == null ? null : Store.Wrap(_folder, item);
        }
    }

    public class Explorer
    {
        internal string Folder = "Inbox";
        public string Caption => Folder + " - Outlook";
    }

    public class _Inspector
    {
        internal _Inspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; }
        public string Caption => ((MailItem)CurrentItem).Subject + " - Message";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 800;
        public int Height { get; set; } = 600;
    }

    public class Inspector : _Inspector
    {
        internal Inspector(object item) : base(item) { }
    }

    // The profile's accounts: its one account.
    public class Accounts : IEnumerable
    {
        internal Accounts() { }

        public IEnumerator GetEnumerator() => new[] { new Account() }.GetEnumerator();
    }

    public class Account
    {
        public string SmtpAddress => Store.Account.Get("SmtpAddress");
        public Recipient CurrentUser => new NameSpace().CurrentUser;
    }

    // The category list of the profile, kept in Categories.xml.
    public class Categories
    {
        private static string FilePath => Path.Combine(Store.Root, "Categories.xml");
        private static XElement List => File.Exists(FilePath) ? XElement.Load(FilePath) : new XElement("Categories");

        public Category this[object Index] =>
            List.Elements("Category").Where(c => (string)c.Attribute("Name") == (string)Index).Select(c => new Category((OlCategoryColor)(int)c.Attribute("Color"))).FirstOrDefault();

        public Category Add(string Name, object Color)
        {
            var list = List;
            list.Add(new XElement("Category", new XAttribute("Name", Name), new XAttribute("Color", Convert.ToInt32(Color))));
            list.Save(FilePath);
            return this[Name];
        }

        public void Remove(object Index)
        {
            var list = List;
            list.Elements("Category").Where(c => (string)c.Attribute("Name") == (string)Index).Remove();
            list.Save(FilePath);
        }
    }

    public class Category
    {
        internal Category(OlCategoryColor color)
        {
            Color = color;
        }

        public OlCategoryColor Color { get; }
    }

    // 006's joined declarations carry [TypeIdentifier], the mark of interop types embedded into a caller.
    // In this assembly they are the types themselves; this attribute takes that name in their namespace
    // so that compilers referencing the assembly use them as they are.
    [AttributeUsage(AttributeTargets.All)]
    internal class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }

    // The host's languages: its user interface speaks the language of the user's UI culture.
    public class LanguageSettings
    {
        internal LanguageSettings() { }

        public int get_LanguageID(MsoAppLanguageID Id)
        {
            return System.Globalization.CultureInfo.CurrentUICulture.LCID;
        }
    }
}
