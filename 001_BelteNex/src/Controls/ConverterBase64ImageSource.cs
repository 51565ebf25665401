using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace BelteNex.Controls
{
    /// <summary>
    /// Shows a picture held as a base64 string. An empty string gives no image.
    /// </summary>
    public class ConverterBase64ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var base64 = value as string;
            if (string.IsNullOrEmpty(base64))
                return null;
            var bytes = System.Convert.FromBase64String(base64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The same conversion, under the name the code-built pages use.
    /// </summary>
    public class Base64ToImageConverter : ConverterBase64ImageSource
    {
    }
}
