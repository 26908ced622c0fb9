// Stand-in for Xceed's WPF toolkit: IntegerUpDown as a text box holding a whole number between
// Minimum and Maximum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class UpDownBase : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(UpDownBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase)d).Text = e.NewValue?.ToString() ?? "",
                (d, v) => ((UpDownBase)d).Clamp((int?)v)));

        public int Minimum { get; set; } = int.MinValue;
        public int Maximum { get; set; } = int.MaxValue;

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int number;
            if (int.TryParse(Text, out number))
                Value = number;
        }

        private int? Clamp(int? value)
        {
            if (value == null)
                return null;
            return value < Minimum ? Minimum : value > Maximum ? Maximum : value;
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase
    {
    }
}
