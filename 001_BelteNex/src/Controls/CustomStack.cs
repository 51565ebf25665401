/*
 * A subclass of StackLayout that adds no members and acts as a plain StackLayout.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
	public class CustomStack:StackLayout
	{
		public CustomStack()
		{
		}
	}
}
