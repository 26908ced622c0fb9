/*
 * A WPF control that exposes a bindable ContentLabel string, empty by default, and serves as its
 * own data context so its markup can bind straight to that property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Views.PasswordInput
{
    public partial class ViewPasswordRequirements : UserControl
    {
        public static readonly DependencyProperty ContentLabelProperty =
            DependencyProperty.Register(nameof(ContentLabel), typeof(string), typeof(ViewPasswordRequirements), new PropertyMetadata(string.Empty));

        public string ContentLabel
        {
            get => (string)GetValue(ContentLabelProperty);
            set => SetValue(ContentLabelProperty, value);
        }

        public ViewPasswordRequirements()
        {
            InitializeComponent();
            // This replaces any inherited DataContext, so bindings inside the control resolve
            // against ContentLabel.
            DataContext = this;
        }
    }
}
