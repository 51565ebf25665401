using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelteNex
{
    /// <summary>
    /// Converts between a DateTime and a DateTimeOffset at the same local time.
    /// </summary>
    public class DateTimeToDateTimeOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
                return new DateTimeOffset(date);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTimeOffset offset)
                return offset.DateTime;
            return value;
        }
    }
}
