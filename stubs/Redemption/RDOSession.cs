// Stand-in for Outlook Redemption: RDOSession and the stores, folders, items, accounts and address book
// reached from it; called members only. It works on the Outlook stand-in's store (one store with its
// default folders, the profile's one account, the address book of its Contacts folder).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum rdoDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderContacts = 10, olFolderDrafts = 16 }
    public enum TxStoreKind { skUnknown = 0, skPstAnsi = 1, skPstUnicode = 2, skPrimaryExchangeMailbox = 3, skDelegateExchangeMailbox = 4, skPublicFolders = 5 }
    public enum rdoAccountType { atPOP3 = 1, atExchange = 4 }

    public class RDOSession
    {
        public RDOSession()
        {
            Store.Open();
        }

        // Outlook's MAPI session to share; the stand-in works on the one store either way.
        public object MAPIOBJECT { get; set; }
        public RDOStores Stores => new RDOStores();
        public RDOAccounts Accounts => new RDOAccounts();
        public RDOAddressBook AddressBook => new RDOAddressBook();

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOFolder(Store.DefaultFolders[(int)FolderType]);
        }

        public RDOStore GetStoreFromID(string StoreID)
        {
            if (StoreID != Store.StoreID)
                throw new COMException("The store with the StoreID " + StoreID + " was not found.", -2147221233);
            return new RDOStore();
        }

        public RDOMail GetMessageFromID(string EntryID)
        {
            var found = Store.Load(EntryID);
            return new RDOMail(new MailItem(found.Item1, found.Item2));
        }
    }

    public class RDOStores
    {
        internal RDOStores() { }

        public int Count => 1;
        public RDOStore this[int Index] => new RDOStore();
        public RDOStore DefaultStore => new RDOStore();
    }

    // The store on disk: a local (PST-like) store of a POP3/SMTP account.
    public class RDOStore
    {
        internal RDOStore() { }

        public TxStoreKind StoreKind => TxStoreKind.skPstUnicode;
        public RDOAccount StoreAccount => new RDOAccount();
        // The root of the folder tree: the store folder, whose subfolders are the Outlook folders.
        public RDOFolder IPMRootFolder => new RDOFolder("");

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOFolder(Store.DefaultFolders[(int)FolderType]);
        }
    }

    // An Exchange mailbox; the stand-in's store is none, so there is never one.
    public class RDOExchangeMailboxStore : RDOStore
    {
        private RDOExchangeMailboxStore() { }

        public RDOAddressEntry Owner { get; }
        public bool IsCached { get; }
    }

    public class RDOAccount
    {
        internal RDOAccount() { }

        public string Name => Store.Account.Get("SmtpAddress");
        public bool IsExchange => AccountType == rdoAccountType.atExchange;
        public rdoAccountType AccountType => rdoAccountType.atPOP3;
    }

    public class RDOAccounts : IEnumerable
    {
        internal RDOAccounts() { }

        public IEnumerator GetEnumerator() => new[] { new RDOAccount() }.GetEnumerator();
    }

    public class RDOFolder
    {
        private readonly string _name;

        internal RDOFolder(string name)
        {
            _name = name;
        }

        public RDOItems Items => new RDOItems(_name);
        public IEnumerable Folders => Directory.GetDirectories(Path.Combine(Store.Root, _name)).Where(d => !d.EndsWith(".files"))
            .Select(d => new RDOFolder(Path.Combine(_name, Path.GetFileName(d)))).ToList();
    }

    public class RDOItems
    {
        private readonly string _folder;
        private List<RDOMail> _items;

        internal RDOItems(string folder)
        {
            _folder = folder;
            _items = Store.Items(folder).Select(x => new RDOMail(new MailItem(folder, x))).ToList();
        }

        public int Count => _items.Count;
        public RDOMail this[int Index] => _items[Index - 1];

        public RDOMail Add(object Type)
        {
            var mail = new RDOMail(new MailItem(_folder, Store.NewItem("MailItem", (string)Type)));
            _items.Add(mail);
            return mail;
        }

        // Sorted by one field; dates are kept sortable ("s" format).
        public void Sort(string Columns, bool Descending)
        {
            _items = (Descending ? _items.OrderByDescending(m => m.Mail.X.Get(Columns)) : _items.OrderBy(m => m.Mail.X.Get(Columns))).ToList();
        }
    }

    public class RDOAddressBook
    {
        internal RDOAddressBook() { }

        public RDOAddressEntry ResolveName(string Name, bool ShowDialog)
        {
            var entry = Store.ResolveName(Name);
            if (entry == null)
                throw new COMException("The name \"" + Name + "\" could not be resolved.", -2147221233);
            return new RDOAddressEntry(entry);
        }
    }

    public class RDOAddressEntry
    {
        private readonly AddressEntryObject _entry;

        internal RDOAddressEntry(AddressEntryObject entry)
        {
            _entry = entry;
        }

        public string Name => _entry.Name;
        public string Type => _entry.Type;
        public string SMTPAddress => _entry.Address;
        public string Address => _entry.Address;
        public RDOAddressEntries Members => _entry.Members == null ? null : new RDOAddressEntries(_entry.Members.Entries);
        public string FirstName => _entry.Contact?.Get("FirstName");
        public string LastName => _entry.Contact?.Get("LastName");
        public string BusinessTelephoneNumber => _entry.Contact?.Get("BusinessTelephoneNumber");
    }

    public class RDOAddressEntries
    {
        private readonly List<AddressEntryObject> _entries;

        internal RDOAddressEntries(List<AddressEntryObject> entries)
        {
            _entries = entries;
        }

        public int Count => _entries.Count;

        public RDOAddressEntry Item(int Index)
        {
            return new RDOAddressEntry(_entries[Index - 1]);
        }
    }
}
