// Stand-in for Outlook's MailItem and its user properties: called members only.
// Save writes the item to the store; Display hands it to the host (writes it) and prints it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlUserPropertyType
    {
        olText = 1
    }

    public interface MailItem
    {
        string EntryID { get; }
        UserProperties UserProperties { get; }
        void Save();
        void Display(object Modal);
    }

    public interface UserProperties
    {
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat);
    }

    public interface UserProperty
    {
        string Name { get; }
        dynamic Value { get; set; }
    }

    internal class MailItemObject : MailItem, UserProperties
    {
        private readonly string _folder;
        private readonly List<UserPropertyObject> _userProperties = new List<UserPropertyObject>();

        internal MailItemObject(string folder)
        {
            _folder = folder;
            EntryID = "";
        }

        public string EntryID { get; private set; }

        public UserProperties UserProperties => this;

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            var property = new UserPropertyObject(Name, "");
            _userProperties.Add(property);
            return property;
        }

        public void Save()
        {
            if (EntryID == "")
                EntryID = Store.NewEntryId();
            var path = Store.ItemPath(_folder, EntryID);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("MailItem",
                new XAttribute("EntryID", EntryID),
                _userProperties.Select(p => new XElement("UserProperty", new XAttribute("Name", p.Name), (string)p.Value)))
                .Save(path);
        }

        public void Display(object Modal)
        {
            Save();
            Console.WriteLine("Outlook: mail {0} displayed in {1}", EntryID, _folder);
            foreach (var property in _userProperties)
                Console.WriteLine("  {0}: {1}", property.Name, property.Value);
        }
    }

    internal class UserPropertyObject : UserProperty
    {
        internal UserPropertyObject(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public dynamic Value { get; set; }
    }
}
