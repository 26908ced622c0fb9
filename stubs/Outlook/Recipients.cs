// Stand-in for Outlook's recipients, address entries and contacts: called members only. A recipient is a
// "Recipient" element of its item (Name, Address, Type); it resolves against the address book of the
// store (see Store.ResolveName): contacts, distribution lists (expanded through Members), SMTP addresses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olExchangeRemoteUserAddressEntry = 5, olOutlookDistributionListAddressEntry = 11, olSmtpAddressEntry = 30 }

    public class Recipients : IEnumerable
    {
        private readonly XElement _item;

        internal Recipients(XElement item)
        {
            _item = item;
        }

        private List<Recipient> All => _item.Elements("Recipient").Select(r => new Recipient(r)).ToList();

        public int Count => All.Count;
        public Recipient this[object Index] => All[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => All.GetEnumerator();

        public Recipient Add(string Name)
        {
            var recipient = new XElement("Recipient", new XElement("Name", Name), new XElement("Type", (int)OlMailRecipientType.olTo));
            _item.Add(recipient);
            return new Recipient(recipient);
        }

        public bool ResolveAll()
        {
            return All.Select(r => r.Resolve()).ToList().All(resolved => resolved);
        }
    }

    public class Recipient
    {
        internal readonly XElement X;

        internal Recipient(XElement recipient)
        {
            X = recipient;
        }

        public string Name => X.Get("Name");
        public string Address => X.Get("Address");
        public int Type { get => int.Parse(X.Get("Type") ?? "1"); set => X.Set("Type", value); }
        public bool Resolved => AddressEntry != null;

        public AddressEntry AddressEntry =>
            string.IsNullOrEmpty(Address) ? Store.ResolveName(Name) : Store.ResolveName(Address) ?? new AddressEntryObject(Name ?? Address, Address, "SMTP", null);

        // Resolving takes the name and address the address book gives.
        public bool Resolve()
        {
            var entry = Store.ResolveName(string.IsNullOrEmpty(Address) ? Name : Address);
            if (entry == null)
                return false;
            X.Set("Name", entry.Name);
            X.Set("Address", entry.Address);
            return true;
        }

        public void Delete()
        {
            X.Remove();
        }
    }

    internal class AddressEntryObject : AddressEntry
    {
        internal readonly XElement Contact;

        internal AddressEntryObject(string name, string address, string type, XElement contact)
        {
            Name = name;
            Address = address;
            Type = type;
            Contact = contact;
        }

        public string Name { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }

        // The members of a distribution list: a member names a contact, a list or an address.
        public AddressEntries Members => Type != "MAPIPDL" ? null : new AddressEntries(Contact.Elements("Member").Select(m =>
            Store.ResolveName(string.IsNullOrEmpty(m.Get("Address")) ? m.Get("Name") : m.Get("Address"))
            ?? new AddressEntryObject(m.Get("Name"), m.Get("Address"), "SMTP", null)));

        public OlAddressEntryUserType AddressEntryUserType =>
            Type == "MAPIPDL" ? OlAddressEntryUserType.olOutlookDistributionListAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry;

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(new XElement("AddressEntry", new XElement("Address", Address)));

        // The store has no Exchange server, so no entry is an Exchange user.
        public ExchangeUser GetExchangeUser() => null;
    }

    public class AddressEntries : IEnumerable
    {
        internal readonly List<AddressEntryObject> Entries;

        internal AddressEntries(IEnumerable<AddressEntryObject> entries)
        {
            Entries = entries.ToList();
        }

        public IEnumerator GetEnumerator() => Entries.GetEnumerator();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
        string FirstName { get; }
        string LastName { get; }
        string MobileTelephoneNumber { get; }
        string BusinessTelephoneNumber { get; }
    }

    public class ContactItem
    {
        private readonly XElement _contact;

        internal ContactItem(XElement contact)
        {
            _contact = contact;
        }

        public string FirstName => _contact.Get("FirstName");
        public string LastName => _contact.Get("LastName");
        public string MobileTelephoneNumber => _contact.Get("MobileTelephoneNumber");
        public string BusinessTelephoneNumber => _contact.Get("BusinessTelephoneNumber");
        public string Business2TelephoneNumber => _contact.Get("Business2TelephoneNumber");
        public string TelexNumber => _contact.Get("TelexNumber");
        public string HomeTelephoneNumber => _contact.Get("HomeTelephoneNumber");
        public string Home2TelephoneNumber => _contact.Get("Home2TelephoneNumber");
        public string CarTelephoneNumber => _contact.Get("CarTelephoneNumber");
        public string PrimaryTelephoneNumber => _contact.Get("PrimaryTelephoneNumber");
        public string OtherTelephoneNumber => _contact.Get("OtherTelephoneNumber");
        public string RadioTelephoneNumber => _contact.Get("RadioTelephoneNumber");
        public string TTYTDDTelephoneNumber => _contact.Get("TTYTDDTelephoneNumber");
    }
}
