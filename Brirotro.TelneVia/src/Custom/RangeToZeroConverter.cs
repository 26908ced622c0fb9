using System;
using System.Globalization;
using System.Windows.Data;

namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// Shows a switched-off size setting (-1) as 0 in the number field of the settings dialog.
    /// </summary>
    public class RangeToZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int number && number < 0 ? 0 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
