/*
 * Renders CustomPicker on Android. When the element has an image name, the picker's native
 * background is replaced with a layered drawable: a black stroked border, with the named drawable
 * resource drawn over it after being scaled to 25 by 25 pixels and placed at the right edge.
 */
using System;

using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using BelteNex.Droid.Renderers;
using BelteNex.Controls;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]

namespace BelteNex.Droid.Renderers
{
    [System.Obsolete]
    public class CustomPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            var controlElement = (Element as CustomPicker);

            // With no image name, the default picker background stays.
            if (Control != null && Element != null && !string.IsNullOrEmpty(controlElement.Image))
            {

                Control.Background = AddPickerStyles(controlElement.Image);
            }
        }

        public LayerDrawable AddPickerStyles(String imagePath)
        {

            var border = new ShapeDrawable();
            border.Paint.Color = Android.Graphics.Color.Black;
            border.Paint.SetStyle(Paint.Style.Stroke);
            // Layer order is drawing order, so the border at index 0 is drawn first and the image
            // on top.
            Android.Graphics.Drawables.Drawable[] layers = { border, GetDrawable(imagePath) };



            LayerDrawable drawable = new LayerDrawable(layers);

            // Zero insets make the border layer fill the whole picker.
            drawable.SetLayerInset(0, 0, 0, 0, 0);
            return drawable;
        }

        BitmapDrawable GetDrawable(String imagePath)
        {

            // The name is looked up among the app's drawable resources, so "arrow" would resolve
            // to the resource named arrow.
            int resourceId = this.Resources.GetIdentifier(imagePath, "drawable", this.Context.PackageName);

            var img = AndroidX.Core.Content.ContextCompat.GetDrawable(this.Context, resourceId);

            Android.Graphics.Bitmap bitmap = ((BitmapDrawable)img).Bitmap;
            // The size is 25 by 25 pixels with filtering, whatever the screen density.
            var drawable = new BitmapDrawable(this.Resources, Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, 25, 25, true));

            // Right gravity keeps the bitmap at its own size against the right edge instead of
            // stretching it.
            drawable.Gravity = GravityFlags.Right;

            return drawable;
        }
    }
}
