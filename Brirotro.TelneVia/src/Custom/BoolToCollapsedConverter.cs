using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// Shows an element for true and collapses it for false.
    /// </summary>
    public class BoolToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool visible && visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
