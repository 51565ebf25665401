using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelteNex
{
    /// <summary>
    /// The background of a group header: black, as the headers of every grouped list are.
    /// </summary>
    public class GroupHeaderBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
