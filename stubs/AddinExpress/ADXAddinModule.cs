// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module that an Office host loads.
// The host calls OnConnection, OnStartupComplete and OnBeginShutdown as Office does through IDTExtensibility2, and
// OnAction for a click on a ribbon or backstage button, which the module hands to the button with
// that Id unless a disabled menu holds it.
using System;
using System.ComponentModel;
using System.Linq;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaExcel = 1,
        ohaWord = 2,
        ohaOutlook = 4,
        ohaPowerPoint = 8
    }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }
        public int HostMajorVersion => int.Parse(((string)((dynamic)HostApplication).Version).Split('.')[0]);
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        protected static void ADXRegister(Type t)
        {
        }

        protected static void ADXUnregister(Type t)
        {
        }

        public void OnConnection(object application)
        {
            HostApplication = application;
        }

        public void OnStartupComplete()
        {
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public void OnBeginShutdown()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
        }

        public void OnAction(IRibbonControl control)
        {
            var components = GetContainer().Components.OfType<ADXRibbonComponent>().ToList();
            foreach (var button in components.OfType<ADXRibbonButton>().Where(b => b.Id == control.Id).ToList())
                if (!components.OfType<ADXRibbonMenu>().Any(m => !m.Enabled && m.Controls.Contains(button)))
                    button.Click(control);
        }
    }
}
