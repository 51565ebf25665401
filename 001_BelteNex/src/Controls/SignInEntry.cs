/*
 * An Entry that stores four appearance settings as bindable properties: corner radius, border
 * thickness, border color and padding. Because each value lives in a BindableProperty, it can be
 * set from a binding, a style or XAML. Each CLR property only reads or writes its backing
 * property.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
    public class SignInEntry : Entry
    {
        /// <summary>
        /// The default of default(int) gives a corner radius of 0, and bindings are two-way.
        /// </summary>
        public static BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(int),
            typeof(SignInEntry), default(int), BindingMode.TwoWay);

        /// <summary>
        /// The border thickness also defaults to 0.
        /// </summary>
        public static BindableProperty BorderThicknessProperty = BindableProperty.Create("BorderThickness", typeof(int),
            typeof(SignInEntry), default(int), BindingMode.TwoWay);

        /// <summary>
        /// The Thickness arguments are left, top, right and bottom, so the default is 5 on the
        /// left, 10 on top, 0 on the right and 10 at the bottom.
        /// </summary>
        public static BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness),
            typeof(SignInEntry), new Thickness(5, 10, 0, 10), BindingMode.TwoWay);

        /// <summary>
        /// The border color defaults to Transparent.
        /// </summary>
        public static BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color),
            typeof(SignInEntry), Color.Transparent, BindingMode.TwoWay);

        public int CornerRadius
        {
            get
            {
                return (int)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        public int BorderThickness
        {
            get
            {
                return (int)GetValue(BorderThicknessProperty);
            }

            set
            {
                SetValue(BorderThicknessProperty, value);
            }
        }

        public Color BorderColor
        {
            get
            {
                return (Color)GetValue(BorderColorProperty);
            }

            set
            {
                SetValue(BorderColorProperty, value);
            }
        }

        /// <summary>
        /// This property is backed by PaddingProperty, so it returns the 5, 10, 0, 10 default until
        /// it is set.
        /// </summary>
        public Thickness Padding
        {
            get
            {
                return (Thickness)GetValue(PaddingProperty);
            }

            set
            {
                SetValue(PaddingProperty, value);
            }
        }
    }
}
