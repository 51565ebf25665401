// Stand-in for Plugin.InputKit's CheckBox (package Plugin.InputKit): a box that a tap checks
// and unchecks. The box is a Label showing "[x]" or "[ ]".
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    /// <summary>
    /// A horizontal layout holding one Label that shows the checked state as text; a tap on an
    /// enabled box flips IsChecked, and the property-changed callback rewrites the label.
    /// </summary>
    public class CheckBox : StackLayout
    {
        public enum CheckType
        {
            Box,
            Check,
            Cross,
            Star,
            Material
        }

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CheckBox)b).OnIsCheckedChanged());

        /// <summary>
        /// Type, BorderColor and CornerRadius are only stored here; nothing draws with them, unlike
        /// the library's drawn box.
        /// </summary>
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(CheckType), typeof(CheckBox), CheckType.Box);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CheckBox), Color.Default);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(CheckBox), 5f);

        readonly Label box = new Label { Text = "[ ]" };

        public CheckBox()
        {
            Orientation = StackOrientation.Horizontal;
            Children.Add(box);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (IsEnabled)
                    IsChecked = !IsChecked;
            };
            GestureRecognizers.Add(tap);
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public CheckType Type
        {
            get { return (CheckType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        void OnIsCheckedChanged()
        {
            box.Text = IsChecked ? "[x]" : "[ ]";
        }
    }
}
