/*
 * A subclass of Entry that adds no members and acts as a plain Entry.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
	public class CustomNotificationDetailsEntry : Entry
	{
		public CustomNotificationDetailsEntry()
		{
		}
	}
}
