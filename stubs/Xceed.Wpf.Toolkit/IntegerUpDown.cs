// Stand-in for Xceed's WPF toolkit: IntegerUpDown as a text box holding a whole number between
// Minimum and Maximum; ValueChanged reports each new value.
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
                (d, e) => ((UpDownBase)d).OnValueChanged(e),
                (d, v) => ((UpDownBase)d).Clamp((int?)v)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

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

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            Text = e.NewValue?.ToString() ?? "";
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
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
