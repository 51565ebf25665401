// Stand-in for Plugin.Vibrate (package Plugin.Vibrate): the phone stand-in has no vibration
// motor, so a vibration does nothing.
using System;

namespace Plugin.Vibrate
{
    public interface IVibrate
    {
        void Vibration(TimeSpan? duration = null);
    }

    public static class CrossVibrate
    {
        public static IVibrate Current { get; } = new VibrateImplementation();
    }

    class VibrateImplementation : IVibrate
    {
        public void Vibration(TimeSpan? duration = null)
        {
        }
    }
}
