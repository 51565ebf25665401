using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelteNex
{
    /// <summary>
    /// The header text of a group: the group's name (CriteriasGroup and NotificationsGroup give it
    /// through ToString).
    /// </summary>
    public class GroupHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
