// Stand-in for Add-in Express (AddinExpress.MSO): the ribbon and backstage components with the
// properties that the add-ins' designer code sets.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public enum ADXRibbons : long
    {
    }

    public enum ADXBackstageChildrenAlignmentStyle
    {
    }

    public enum ADXBackstageControlExpandStyle
    {
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public delegate void ADXRibbonOnClick_EventHandler(object sender, IRibbonControl control);

    public class ADXBackstageComponent : Component
    {
        public ADXBackstageComponent(IContainer container)
        {
            container.Add(this);
        }

        public string Id { get; set; }
        public string IdMso { get; set; }
        public string Caption { get; set; }
        public string InsertBeforeIdMso { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public List<Component> Controls { get; } = new List<Component>();
    }

    public class ADXBackstageRegularButton : ADXBackstageComponent
    {
        public ADXBackstageRegularButton(IContainer container) : base(container) { }

        public bool Enabled { get; set; } = true;

        public event ADXRibbonOnClick_EventHandler OnClick;

        internal void Click(IRibbonControl control)
        {
            if (Enabled)
                OnClick?.Invoke(this, control);
        }
    }

    public class ADXBackstageTaskFormGroupTask : ADXBackstageComponent
    {
        public ADXBackstageTaskFormGroupTask(IContainer container) : base(container) { }
    }

    public class ADXBackstageGroup : ADXBackstageComponent
    {
        public ADXBackstageGroup(IContainer container) : base(container) { }

        public List<Component> PrimaryItem { get; } = new List<Component>();
        public List<Component> TopItems { get; } = new List<Component>();
        public bool ShowCaption { get; set; } = true;
    }

    public class ADXBackstageTaskFormGroupCategory : ADXBackstageComponent
    {
        public ADXBackstageTaskFormGroupCategory(IContainer container) : base(container) { }
    }

    public class ADXBackstageView : ADXBackstageComponent
    {
        public ADXBackstageView(IContainer container) : base(container) { }
    }

    public class ADXBackstageTab : ADXBackstageComponent
    {
        public ADXBackstageTab(IContainer container) : base(container) { }

        public List<Component> FirstColumn { get; } = new List<Component>();
    }

    public class ADXBackstageTaskFormGroup : ADXBackstageComponent
    {
        public ADXBackstageTaskFormGroup(IContainer container) : base(container) { }
    }

    public class ADXBackstageLayoutContainer : ADXBackstageComponent
    {
        public ADXBackstageLayoutContainer(IContainer container) : base(container) { }

        public ADXBackstageChildrenAlignmentStyle ChildrenLayout { get; set; }
        public ADXBackstageControlExpandStyle Expand { get; set; }
    }

    public class ADXBackstageImageControl : ADXBackstageComponent
    {
        public ADXBackstageImageControl(IContainer container) : base(container) { }
    }

    public class ADXBackstageLabelControl : ADXBackstageComponent
    {
        public ADXBackstageLabelControl(IContainer container) : base(container) { }
    }
}
