/*
 * Restyles the native text field behind SignInEntry with a white background, black text and fixed
 * padding.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BelteNex.Droid.DependencySevices;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BelteNex.Controls.SignInEntry), typeof(BelteNex.Droid.Renderers.customSignInEntryRenderer))]

namespace BelteNex.Droid.Renderers
{
    public class customSignInEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is null while no native view exists, so styling waits until one does.
            if (Control != null)
            {
                this.Control.SetBackgroundColor(Android.Graphics.Color.White);
                this.Control.SetTextColor(Android.Graphics.Color.Black);
                // Padding is in pixels: left 30, top 20, right 50, bottom 15.
                this.Control.SetPadding(30, 20, 50, 15);
            }
        }
    }
}
