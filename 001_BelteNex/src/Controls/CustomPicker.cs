/*
 * A Picker that carries an extra bindable Image string and otherwise behaves as a plain Picker.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
    public class CustomPicker : Picker
    {
        /// <summary>
        /// The default is an empty string rather than null, and bindings default to two-way.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
              BindableProperty.Create("Image", typeof(string), typeof(CustomPicker), string.Empty, BindingMode.TwoWay);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public CustomPicker()
        {
        }
    }
}
