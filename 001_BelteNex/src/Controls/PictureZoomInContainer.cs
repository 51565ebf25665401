/*
 * Wraps one child view, letting a pinch scale it between 1x and 4x and a pan move it while zoomed,
 * held within its own edges. The pinch and pan handlers share xOffset and yOffset: each gesture's
 * end stores the current translation there, and the next pan starts from it. A pinch that ends at
 * 1x recentres the content first.
 */
using System;
using Xamarin.Forms;

namespace BelteNex.Controls
{
    /// <summary>
    /// Lets the user pinch to zoom its content about its centre (from 1x to 4x) and pan it while
    /// zoomed.
    /// </summary>
    public class PictureZoomInContainer : ContentView
    {
        const double MinScale = 1;
        const double MaxScale = 4;
        /// <summary>
        /// Scale when the pinch began; it makes each step larger the more the content is already
        /// zoomed.
        /// </summary>
        double startScale = 1;
        double xOffset;
        double yOffset;

        public PictureZoomInContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;
            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    break;
                case GestureStatus.Running:
                    // e.Scale is the change since the last update, so with startScale 2 a step of
                    // 1.1 adds 0.2 (2 becomes 2.2), and the result is clamped to 1..4.
                    Content.Scale = Math.Max(MinScale, Math.Min(MaxScale, Content.Scale + (e.Scale - 1) * startScale));
                    break;
                case GestureStatus.Completed:
                    if (Content.Scale <= MinScale)
                    {
                        Content.TranslationX = 0;
                        Content.TranslationY = 0;
                    }
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // At 1x panning is ignored, so the unzoomed content stays put.
            if (Content == null || Content.Scale <= MinScale)
                return;
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    // Keeps the zoomed content from being dragged past its own edges.
                    var maxX = Content.Width * (Content.Scale - 1) / 2;
                    var maxY = Content.Height * (Content.Scale - 1) / 2;
                    // Example: a width of 300 at scale 2 gives maxX 150, so X stays within
                    // -150..150 however far the finger moves.
                    Content.TranslationX = Math.Max(-maxX, Math.Min(maxX, xOffset + e.TotalX));
                    Content.TranslationY = Math.Max(-maxY, Math.Min(maxY, yOffset + e.TotalY));
                    break;
                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }
    }
}
