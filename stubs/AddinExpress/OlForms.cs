// Stand-in for Add-in Express (AddinExpress.OL): forms that Add-in Express embeds into Outlook windows.
// A forms collection item names its form class; ApplyTo creates that form once for an Outlook window
// (explorer or inspector) while the item is enabled, GetForm returns the form of a window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.OL
{
    [Flags]
    public enum ADXOlExplorerItemTypes
    {
        olMail = 1
    }

    public class ADXOlForm : Form
    {
    }

    public class ADXOlFormsManager : Component
    {
        public ADXOlFormsManager(IContainer container)
        {
            container.Add(this);
        }

        public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();
    }

    public class ADXOlFormsCollectionItem : Component
    {
        private readonly Dictionary<object, ADXOlForm> _forms = new Dictionary<object, ADXOlForm>();

        public ADXOlFormsCollectionItem(IContainer container)
        {
            container.Add(this);
        }

        public string FormClassName { get; set; }
        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }
        public bool Enabled { get; set; } = true;

        public void ApplyTo(object window)
        {
            if (Enabled && !_forms.ContainsKey(window))
                _forms[window] = (ADXOlForm)Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(FormClassName)).First(t => t != null));
        }

        public ADXOlForm GetForm(object window)
        {
            return _forms.TryGetValue(window, out var form) ? form : null;
        }
    }
}
