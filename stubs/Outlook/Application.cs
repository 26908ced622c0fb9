// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): called members only.
// Items are kept as files in the store folder (see Store), where other readers find them by EntryID.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public class Application
    {
        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem)
                throw new NotSupportedException("The Outlook stand-in creates mail items only.");
            return new MailItemObject(Store.DraftsFolder);
        }

        public NameSpace GetNamespace(string Type)
        {
            return new NameSpace();
        }
    }

    public class NameSpace
    {
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
        {
            Store.Open();
        }
    }
}
