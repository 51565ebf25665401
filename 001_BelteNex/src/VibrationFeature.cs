/*
 * Vibrates the device for the value of a new slider with range 0 to 10 and value 10, which is 10
 * milliseconds.
 */
using System;
using Plugin.Vibrate;
using Xamarin.Forms;

namespace BelteNex
{
    public static class VibrationFeature
    {
        public static void Vibrate()
        {
            Slider slider = new Slider(0, 10, 10);
            CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds((int)slider.Value));
        }
    }
}
