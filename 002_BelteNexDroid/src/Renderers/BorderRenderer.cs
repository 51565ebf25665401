/*
 * Builds an Android GradientDrawable from Xamarin.Forms colors and sizes, giving a filled,
 * optionally rounded and stroked background. The instance holds at most one drawable: each
 * GetBorderBackground call disposes the previous one before creating a new one, and Dispose
 * releases the last.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BelteNex.Droid.Renderers
{
    public class BorderRenderer : IDisposable
    {
        private readonly Context context;
        private GradientDrawable _background;

        public BorderRenderer(Context context)
        {
            this.context = context;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only managed disposal releases the drawable; a repeated call finds the field null and
        /// returns.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || (this._background == null))
            {
                return;
            }
            this._background.Dispose();
            this._background = null;
        }

        /// <summary>
        /// The returned drawable stays owned here and is disposed on the next call or on Dispose,
        /// so callers should not hold it past that.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetBorderBackground(Color borderColor, Color backgroundColor, float borderWidth, float borderRadius)
        {
            if (this._background != null)
            {
                this._background.Dispose();
                this._background = null;
            }
            // Negative sizes clamp to zero, so -2 yields no corner radius and no stroke.
            borderWidth = borderWidth > 0 ? borderWidth : 0;
            borderRadius = borderRadius > 0 ? borderRadius : 0;
            borderColor = borderColor != Color.Default ? borderColor : Color.Transparent;
            backgroundColor = backgroundColor != Color.Default ? backgroundColor : Color.Transparent;
            // Sizes convert from device-independent units to pixels before use.
            var borderWidthPixels = this.context.ToPixels(borderWidth);
            var borderRadiusPixels = this.context.ToPixels(borderRadius);
            _background = new GradientDrawable();
            _background.SetColor(backgroundColor.ToAndroid());
            if (borderRadiusPixels > 0)
            {
                _background.SetCornerRadius(borderRadiusPixels);
            }
            // A Default or Transparent border color skips the stroke; the width check uses the
            // float, so 0.5 pixels passes but truncates to a zero-width stroke.
            if (borderColor != Color.Transparent && borderWidthPixels > 0)
            {
                _background.SetStroke((int)borderWidthPixels, borderColor.ToAndroid());
            }
            return _background;
        }
    }
}
