// Stand-in for Add-in Express (AddinExpress.MSO): the backstage components with the properties that
// the add-ins' designer code sets (their base and buttons: see Ribbon.cs).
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

    public class ADXRibbonComponent : Component
    {
        public ADXRibbonComponent(IContainer container)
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

    public class ADXBackstageRegularButton : ADXRibbonButton
    {
        public ADXBackstageRegularButton(IContainer container) : base(container) { }
    }

    public class ADXBackstageTaskFormGroupTask : ADXRibbonComponent
    {
        public ADXBackstageTaskFormGroupTask(IContainer container) : base(container) { }
    }

    public class ADXBackstageGroup : ADXRibbonComponent
    {
        public ADXBackstageGroup(IContainer container) : base(container) { }

        public List<Component> PrimaryItem { get; } = new List<Component>();
        public List<Component> TopItems { get; } = new List<Component>();
        public bool ShowCaption { get; set; } = true;
    }

    public class ADXBackstageTaskFormGroupCategory : ADXRibbonComponent
    {
        public ADXBackstageTaskFormGroupCategory(IContainer container) : base(container) { }
    }

    public class ADXBackstageView : ADXRibbonComponent
    {
        public ADXBackstageView(IContainer container) : base(container) { }
    }

    public class ADXBackstageTab : ADXRibbonComponent
    {
        public ADXBackstageTab(IContainer container) : base(container) { }

        public List<Component> FirstColumn { get; } = new List<Component>();
    }

    public class ADXBackstageTaskFormGroup : ADXRibbonComponent
    {
        public ADXBackstageTaskFormGroup(IContainer container) : base(container) { }
    }

    public class ADXBackstageLayoutContainer : ADXRibbonComponent
    {
        public ADXBackstageLayoutContainer(IContainer container) : base(container) { }

        public ADXBackstageChildrenAlignmentStyle ChildrenLayout { get; set; }
        public ADXBackstageControlExpandStyle Expand { get; set; }
    }

    public class ADXBackstageImageControl : ADXRibbonComponent
    {
        public ADXBackstageImageControl(IContainer container) : base(container) { }
    }

    public class ADXBackstageLabelControl : ADXRibbonComponent
    {
        public ADXBackstageLabelControl(IContainer container) : base(container) { }
    }
}
