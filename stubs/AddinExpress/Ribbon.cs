// Stand-in for Add-in Express (AddinExpress.MSO): the ribbon components of an add-in (tab, group, menu,
// button). A click on a button reaches its OnClick through the module's OnAction, unless the button or
// a menu holding it is disabled.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public class ADXRibbonTab : ADXRibbonComponent
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
    }

    public class ADXRibbonGroup : ADXRibbonComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonMenu : ADXRibbonComponent
    {
        public ADXRibbonMenu(IContainer container) : base(container) { }

        public bool Enabled { get; set; } = true;
    }

    public class ADXRibbonButton : ADXRibbonComponent
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        public bool Enabled { get; set; } = true;

        public event ADXRibbonOnClick_EventHandler OnClick;

        internal void Click(IRibbonControl control)
        {
            if (Enabled)
                OnClick?.Invoke(this, control);
        }
    }
}
