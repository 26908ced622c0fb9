// Stand-in for Outlook's MailItem with its user properties, property accessor and attachments: called
// members only. The item is its store element (see Store); Save writes it, Display shows it in an
// inspector (writes it and prints it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlUserPropertyType { olText = 1, olYesNo = 6 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }

    public class _MailItem
    {
        internal string Folder;
        internal readonly XElement X;

        internal _MailItem(string folder, XElement item)
        {
            Folder = folder;
            X = item;
        }

        public string EntryID => X.EntryID();
        public MAPIFolder Parent => new Folder(Folder);
        public string Subject { get => X.Get("Subject") ?? ""; set => X.Set("Subject", value); }
        public string Body { get => X.Get("Body") ?? ""; set => X.Set("Body", value); }
        public string HTMLBody { get => X.Get("HTMLBody") ?? ""; set { X.Set("HTMLBody", value); BodyFormat = OlBodyFormat.olFormatHTML; } }
        public OlBodyFormat BodyFormat { get => (OlBodyFormat)int.Parse(X.Get("BodyFormat") ?? "2"); set => X.Set("BodyFormat", (int)value); }
        public string Categories { get => X.Get("Categories"); set => X.Set("Categories", value); }
        public DateTime ReceivedTime => X.Time("ReceivedTime");
        public string SenderName => X.Get("SenderName");
        public string SenderEmailAddress => X.Get("SenderEmailAddress");
        public string SentOnBehalfOfName => X.Get("SentOnBehalfOfName");
        public AddressEntry Sender => SenderEmailAddress == null ? null : new AddressEntryObject(SenderName ?? SenderEmailAddress, SenderEmailAddress, "SMTP", null);
        public Account SendUsingAccount => new Account();
        public UserProperties UserProperties => new UserProperties(X);
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(X);
        public Recipients Recipients => new Recipients(X);
        public Attachments Attachments => new AttachmentsObject(this);

        public void Save()
        {
            Store.Save(Folder, X);
        }

        // The item's window: Outlook makes it (and reports it as new inspector) before Display shows it.
        private Inspector _inspector;
        internal Inspector GetInspector => _inspector ?? (_inspector = new Inspector(this));

        public void Display(object Modal = null)
        {
            Save();
            _Application.Shown = GetInspector;
            Console.WriteLine("Outlook: mail {0} displayed in {1}", EntryID, Folder);
            foreach (var property in X.Elements("UserProperty"))
                Console.WriteLine("  {0}: {1}", (string)property.Attribute("Name"), property.Value);
        }

        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave)
                Save();
            if (_Application.Shown?.CurrentItem == this)
                _Application.Shown = null;
        }

        // Submitting with no mail server: the item is sent, then kept in Sent Items (or deleted when asked so).
        internal void Submit()
        {
            X.Set("Sent", true);
            X.Set("SentOn", DateTime.Now);
            X.Set("UnRead", false);
            Save();
            if (X.Get("DeleteAfterSubmit") == "true")
                Store.Delete(Folder, EntryID);
            else
                MoveTo(Store.DefaultFolders[(int)OlDefaultFolders.olFolderSentMail]);
        }

        internal void MoveTo(string folder)
        {
            Store.Move(Folder, folder, EntryID);
            Folder = folder;
        }
    }

    public class MailItem : _MailItem
    {
        internal MailItem(string folder, XElement item) : base(folder, item) { }
    }

    public class UserProperties
    {
        private readonly XElement _item;

        internal UserProperties(XElement item)
        {
            _item = item;
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = new XElement("UserProperty", new XAttribute("Name", Name), new XAttribute("Type", (int)Type));
            _item.Add(property);
            return new UserProperty(property);
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            var property = _item.Elements("UserProperty").FirstOrDefault(p => (string)p.Attribute("Name") == Name);
            return property == null ? null : new UserProperty(property);
        }
    }

    public class UserProperty
    {
        private readonly XElement _property;

        internal UserProperty(XElement property)
        {
            _property = property;
        }

        public dynamic Value
        {
            get => (int?)_property.Attribute("Type") == (int)OlUserPropertyType.olYesNo ? (object)bool.Parse(_property.Value) : _property.Value;
            set => _property.Value = value is bool yes ? (yes ? "true" : "false") : Convert.ToString(value);
        }

        public void Delete()
        {
            _property.Remove();
        }
    }

    // MAPI properties by schema name: the transport headers and the few tags 006 uses map to fields,
    // a name of the internet-headers namespace to one header, anything else to a "Property" element.
    public class PropertyAccessor
    {
        private const string InternetHeaders = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        private static readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "0x007D001E", "Headers" }, { "0x007D001F", "Headers" }, { "0x0042001F", "SentOnBehalfOfName" },
            { "0x0065001F", "SentOnBehalfOfEmailAddress" }, { "0x3712001E", "ContentID" }, { "0x39FE001E", "Address" }
        };

        private readonly XElement _item;

        internal PropertyAccessor(XElement item)
        {
            _item = item;
        }

        private static string Field(string name) => Fields.TryGetValue(name.Substring(name.LastIndexOf('/') + 1), out var field) ? field : null;
        private XElement Other(string name) => _item.Elements("Property").FirstOrDefault(p => (string)p.Attribute("Name") == name);

        public dynamic GetProperty(string SchemaName)
        {
            var value = SchemaName.StartsWith(InternetHeaders)
                ? Store.Header(_item.Get("Headers"), SchemaName.Substring(InternetHeaders.Length))
                : Field(SchemaName) != null ? _item.Get(Field(SchemaName)) : Other(SchemaName)?.Value;
            return value ?? throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", -2147221233);
        }

        public void SetProperty(string SchemaName, object Value)
        {
            var text = Value is bool yes ? (yes ? "true" : "false") : Convert.ToString(Value);
            if (SchemaName.StartsWith(InternetHeaders))
                _item.Set("Headers", Store.SetHeader(_item.Get("Headers"), SchemaName.Substring(InternetHeaders.Length), text));
            else if (Field(SchemaName) != null)
                _item.Set(Field(SchemaName), text);
            else
            {
                Other(SchemaName)?.Remove();
                _item.Add(new XElement("Property", new XAttribute("Name", SchemaName), text));
            }
        }
    }

    // Attachments: one "Attachment" element each (FileName, File, ContentID), the file beside the item.
    internal class AttachmentsObject : Attachments
    {
        private readonly _MailItem _mail;

        internal AttachmentsObject(_MailItem mail)
        {
            _mail = mail;
        }

        private List<Attachment> All => _mail.X.Elements("Attachment").Select(a => (Attachment)new AttachmentObject(_mail, a)).ToList();

        public int Count => All.Count;
        public Attachment this[object Index] => All[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => All.GetEnumerator();

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            var dir = Store.FilesDir(_mail.Folder, _mail.EntryID);
            Directory.CreateDirectory(dir);
            var name = Path.GetFileName((string)Source);
            var file = Guid.NewGuid().ToString("N") + Path.GetExtension(name);
            File.Copy((string)Source, Path.Combine(dir, file));
            var attachment = new XElement("Attachment", new XElement("FileName", name), new XElement("File", file));
            _mail.X.Add(attachment);
            return new AttachmentObject(_mail, attachment);
        }
    }

    internal class AttachmentObject : Attachment
    {
        private readonly _MailItem _mail;
        internal readonly XElement X;

        internal AttachmentObject(_MailItem mail, XElement attachment)
        {
            _mail = mail;
            X = attachment;
        }

        internal string FilePath => Path.Combine(Store.FilesDir(_mail.Folder, _mail.EntryID), X.Get("File"));

        public string DisplayName { get => X.Get("DisplayName") ?? FileName; set => X.Set("DisplayName", value); }
        public string FileName => X.Get("FileName");
        public OlAttachmentType Type => OlAttachmentType.olByValue;
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(X);
        public int Size => (int)new FileInfo(FilePath).Length;

        public void Delete()
        {
            X.Remove();
        }

        public void SaveAsFile(string Path)
        {
            File.Copy(FilePath, Path, true);
        }
    }
}
