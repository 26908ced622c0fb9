// Stand-in for Outlook Redemption's RDOMail with its attachments, recipients and user properties: called
// members only. An RDOMail is the Outlook stand-in's item of the same EntryID (same store file); it adds
// what Redemption may write (sender, times, flags, any MAPI property), sending, and .eml/.msg files (MIME).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum rdoBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum rdoRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum rdoMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum rdoUserPropertyType { olText = 1, olYesNo = 6 }
    public enum redDeleteFlags { dfSoftDelete = 0, dfMoveToDeletedItems = 1 }

    public interface IRDOMail
    {
        string EntryID { get; }
        void CopyTo(RDOMail Destination);
    }

    public class RDOMail : IRDOMail
    {
        internal readonly MailItem Mail;

        internal RDOMail(MailItem item)
        {
            Mail = item;
        }

        private XElement X => Mail.X;

        public string EntryID => Mail.EntryID;
        public string Subject { get => Mail.Subject; set => Mail.Subject = value; }
        public string Body { get => Mail.Body; set => Mail.Body = value; }
        public string HTMLBody { get => Mail.HTMLBody; set => Mail.HTMLBody = value; }
        public string RTFBody { get => X.Get("RTFBody") ?? ""; set => X.Set("RTFBody", value); }
        public int BodyFormat { get => (int)Mail.BodyFormat; set => Mail.BodyFormat = (OlBodyFormat)value; }
        public string Categories { get => Mail.Categories; set => Mail.Categories = value; }
        public string SenderName { get => X.Get("SenderName"); set => X.Set("SenderName", value); }
        public string SenderEmailAddress { get => X.Get("SenderEmailAddress"); set => X.Set("SenderEmailAddress", value); }
        public string SentOnBehalfOfName { get => X.Get("SentOnBehalfOfName"); set => X.Set("SentOnBehalfOfName", value); }
        public string SentOnBehalfOfEmailAddress { get => X.Get("SentOnBehalfOfEmailAddress"); set => X.Set("SentOnBehalfOfEmailAddress", value); }
        public RDOAddressEntry SentOnBehalfOf => string.IsNullOrEmpty(SentOnBehalfOfEmailAddress) ? null : new RDOAddressEntry(Store.ResolveName(SentOnBehalfOfEmailAddress));
        public RDOAccount Account { get => new RDOAccount(); set => X.Set("Account", value?.Name); }
        public bool Sent { get => X.Get("Sent") == "true"; set => X.Set("Sent", value); }
        public bool UnRead { get => X.Get("UnRead") == "true"; set => X.Set("UnRead", value); }
        public bool DeleteAfterSubmit { get => X.Get("DeleteAfterSubmit") == "true"; set => X.Set("DeleteAfterSubmit", value); }
        public DateTime SentOn { get => X.Time("SentOn"); set => X.Set("SentOn", value); }
        public DateTime ReceivedTime { get => X.Time("ReceivedTime"); set => X.Set("ReceivedTime", value); }
        public RDOAttachments Attachments => new RDOAttachments(Mail);
        public RDORecipients Recipients => new RDORecipients(Mail);
        public RDOUserProperties UserProperties => new RDOUserProperties(Mail.UserProperties);

        // Any MAPI property by schema name, as the Outlook item's property accessor keeps it.
        public dynamic this[string PropTag]
        {
            get => Mail.PropertyAccessor.GetProperty(PropTag);
            set => Mail.PropertyAccessor.SetProperty(PropTag, value);
        }

        // The TO line: the names of the TO recipients, separated by ';'.
        public string To
        {
            get => string.Join("; ", Mail.Recipients.Cast<Recipient>().Where(r => r.Type == 1).Select(r => r.Name));
            set
            {
                X.Elements("Recipient").Where(r => r.Get("Type") == "1").Remove();
                foreach (var name in value.Split(';').Select(n => n.Trim()).Where(n => n != ""))
                    Mail.Recipients.Add(name);
            }
        }

        public void Save() => Mail.Save();
        public void Send() => Mail.Submit();
        public void Delete(redDeleteFlags DeleteFlags = redDeleteFlags.dfSoftDelete)
        {
            if (DeleteFlags == redDeleteFlags.dfMoveToDeletedItems)
                Mail.MoveTo(Store.DefaultFolders[(int)rdoDefaultFolders.olFolderDeletedItems]);
            else
                Store.Delete(Mail.Folder, EntryID);
        }
        public void Display(object Modal = null, object ParentWnd = null) => Mail.Display(Modal);
        public void Import(string Path, object Type = null) => Mime.Read(this, Path);
        public void SaveAs(string Path, object Type = null) => Mime.Write(this, Path);

        // Copies fields, recipients, properties and attachment files; the destination keeps its EntryID.
        public void CopyTo(RDOMail Destination)
        {
            Destination.X.ReplaceNodes(X.Nodes().Select(n => n is XElement e ? new XElement(e) : n));
            var files = Store.FilesDir(Mail.Folder, EntryID);
            if (Directory.Exists(files))
            {
                var target = Store.FilesDir(Destination.Mail.Folder, Destination.EntryID);
                Directory.CreateDirectory(target);
                foreach (var file in Directory.GetFiles(files))
                    File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)), true);
            }
        }
    }

    public class RDOAttachments : IEnumerable
    {
        private readonly MailItem _mail;

        internal RDOAttachments(MailItem mail)
        {
            _mail = mail;
        }

        public int Count => _mail.Attachments.Count;
        public IEnumerator GetEnumerator() => _mail.Attachments.Cast<AttachmentObject>().Select(a => new RDOAttachment(a)).GetEnumerator();

        public RDOAttachment Add(object Source)
        {
            return new RDOAttachment((AttachmentObject)_mail.Attachments.Add(Source, null, null, null));
        }

        public void Clear()
        {
            _mail.X.Elements("Attachment").Remove();
        }
    }

    public class RDOAttachment
    {
        private readonly AttachmentObject _attachment;

        internal RDOAttachment(AttachmentObject attachment)
        {
            _attachment = attachment;
        }

        public string FileName => _attachment.FileName;
        public string ContentID { get => _attachment.X.Get("ContentID"); set => _attachment.X.Set("ContentID", value); }
        public void SaveAsFile(string Path) => _attachment.SaveAsFile(Path);

        // The attachment is part of its message object already; the message's Save writes it.
        public void Save() { }
    }

    public class RDORecipients : IEnumerable
    {
        private readonly MailItem _mail;

        internal RDORecipients(MailItem mail)
        {
            _mail = mail;
        }

        public IEnumerator GetEnumerator() => _mail.Recipients.Cast<Recipient>().Select(r => new RDORecipient(r)).GetEnumerator();
        public RDORecipient GetFirst() => _mail.Recipients.Count == 0 ? null : new RDORecipient(_mail.Recipients[1]);
        public bool ResolveAll(bool ShowDialog) => _mail.Recipients.ResolveAll();

        public void Clear()
        {
            _mail.X.Elements("Recipient").Remove();
        }

        // A name or address, or a recipient of another message (copied with its type).
        public RDORecipient Add(object Name)
        {
            if (Name is RDORecipient other)
            {
                var copy = new XElement(other.Recipient.X);
                _mail.X.Add(copy);
                return new RDORecipient(_mail.Recipients[_mail.Recipients.Count]);
            }
            return new RDORecipient(_mail.Recipients.Add((string)Name));
        }
    }

    public class RDORecipient
    {
        internal readonly Recipient Recipient;

        internal RDORecipient(Recipient recipient)
        {
            Recipient = recipient;
        }

        public int Type { get => Recipient.Type; set => Recipient.Type = value; }
        public string SMTPAddress => Recipient.AddressEntry?.Address;
    }

    public class RDOUserProperties
    {
        private readonly UserProperties _properties;

        internal RDOUserProperties(UserProperties properties)
        {
            _properties = properties;
        }

        public RDOUserProperty Add(string Name, rdoUserPropertyType Type, bool AddToFolder, int DisplayFormat)
        {
            return new RDOUserProperty(_properties.Add(Name, (OlUserPropertyType)(int)Type, AddToFolder, DisplayFormat));
        }
    }

    public class RDOUserProperty
    {
        private readonly UserProperty _property;

        internal RDOUserProperty(UserProperty property)
        {
            _property = property;
        }

        public dynamic Value { get => _property.Value; set => _property.Value = value; }
    }
}
