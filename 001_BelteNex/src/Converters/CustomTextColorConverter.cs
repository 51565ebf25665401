using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelteNex
{
    /// <summary>
    /// Turns a colour written as "#RRGGBB" into a Color; no text gives the default colour.
    /// </summary>
    public class CustomTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hex = value as string;
            return string.IsNullOrEmpty(hex) ? Color.Default : Color.FromHex(hex);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
