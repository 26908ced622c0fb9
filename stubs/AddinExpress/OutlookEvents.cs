// Stand-in for Add-in Express (AddinExpress.MSO): the Outlook events of an add-in. The host (Outlook)
// reports them: application events through the On... calls of ADXOutlookAppEvents, item events by calling
// the Process... methods of the events object connected to that item.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public delegate void ADXOlNewMailEx_EventHandler(object sender, string entryIDCollection);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    public class ADXCancelEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ADXOlItemSendEventArgs : ADXCancelEventArgs
    {
        public ADXOlItemSendEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlNewMailEx_EventHandler NewMailEx;
        public event ADXOlInspector_EventHandler NewInspector;
        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlItemSend_EventHandler ItemSend;

        public void OnNewMailEx(string entryIDCollection) => NewMailEx?.Invoke(this, entryIDCollection);
        public void OnNewInspector(object inspector, string folderName) => NewInspector?.Invoke(this, inspector, folderName);
        public void OnInspectorActivate(object inspector, string folderName) => InspectorActivate?.Invoke(this, inspector, folderName);

        // Returns whether a handler cancelled the sending.
        public bool OnItemSend(object item)
        {
            var e = new ADXOlItemSendEventArgs(item);
            ItemSend?.Invoke(this, e);
            return e.Cancel;
        }
    }

    // The events of one Outlook item, once connected to it.
    public class ADXOutlookItemEvents
    {
        protected ADXOutlookItemEvents(ADXAddinModule module)
        {
        }

        public object ItemObj { get; private set; }

        public void ConnectTo(object anObject, bool eventClassReleasesComObject)
        {
            ItemObj = anObject;
        }

        public void RemoveConnection()
        {
            ItemObj = null;
        }

        public virtual void ProcessReply(object response, ADXCancelEventArgs e) { }
        public virtual void ProcessReplyAll(object response, ADXCancelEventArgs e) { }
        public virtual void ProcessForward(object forward, ADXCancelEventArgs e) { }
    }
}
