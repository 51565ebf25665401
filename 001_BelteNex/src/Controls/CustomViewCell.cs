/*
 * A ViewCell that holds a bindable SelectedItemBackgroundColor and adds no layout or behavior of
 * its own.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
    public class CustomViewCell : ViewCell
    {
		/// <summary>
		/// Bindings to this property default to two-way, so a bound source can receive changes made
		/// on the cell.
		/// </summary>
		public static readonly BindableProperty SelectedItemBackgroundColorProperty =
			  BindableProperty.Create("SelectedItemBackgroundColor", typeof(Color), typeof(CustomViewCell), null, BindingMode.TwoWay);

		public Color SelectedItemBackgroundColor
		{
			get { return (Color)GetValue(SelectedItemBackgroundColorProperty); }
			set { SetValue(SelectedItemBackgroundColorProperty, value); }
		}


		public CustomViewCell()
        {
        }
    }
}
