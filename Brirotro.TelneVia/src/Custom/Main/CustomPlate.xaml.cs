/*
 * A themed user control that places its markup content inside an inner panel. The ContentProperty
 * attribute sends child elements written in XAML to Children, and Children holds the panel's own
 * collection, so those elements are added straight into PanelContent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Themes;

namespace Brirotro.TelneVia.Custom.Main
{
    [ContentProperty("Children")]
    public partial class CustomPlate : UserControl
    {
        public static readonly DependencyPropertyKey ChildrenProperty = DependencyProperty.RegisterAttachedReadOnly("Children", typeof(UIElementCollection), typeof(CustomPlate), new PropertyMetadata());

        public CustomPlate()
        {
            InitializeComponent();

            // Lets bindings in the control's XAML reach the control's own properties.
            DataContext = this;
            // This must follow InitializeComponent, which creates PanelContent. Children then
            // refers to the panel's live collection, so adding to Children adds to the panel.
            Children = PanelContent.Children;

            ThemeChanger.Instance.ChangeTheme(this);
        }

        public UIElementCollection Children
        {
            get { return (UIElementCollection)GetValue(ChildrenProperty.DependencyProperty); }
            // The setter writes through the read-only key and is private, so code outside this
            // class cannot replace the collection.
            private set { SetValue(ChildrenProperty, value); }
        }
    }
}
