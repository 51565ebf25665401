// Stand-in for Plugin.Geolocator (package Plugin.Geolocator): the phone's location, which the
// phone stand-in sets.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Keeps the last position and a completion source under one lock; SetPosition stores the
    /// position and completes the source, which wakes every GetPositionAsync caller still waiting,
    /// and each caller gets its own Position copy.
    /// </summary>
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly GeolocatorImplementation implementation = new GeolocatorImplementation();

        public static IGeolocator Current => implementation;

        // Set by the phone stand-in: the phone's location. A waiting GetPositionAsync gets it.
        public static void SetPosition(double latitude, double longitude)
        {
            implementation.SetPosition(new Position(latitude, longitude));
        }

        // Set by the phone stand-in: whether location services are on.
        public static void SetGeolocationEnabled(bool enabled)
        {
            implementation.IsGeolocationEnabled = enabled;
        }
    }

    class GeolocatorImplementation : IGeolocator
    {
        readonly object sync = new object();
        Position position;
        TaskCompletionSource<Position> firstFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);

        public bool IsGeolocationEnabled { get; set; } = true;

        public double DesiredAccuracy { get; set; } = 100;

        public void SetPosition(Position value)
        {
            TaskCompletionSource<Position> waiting;
            lock (sync)
            {
                position = value;
                waiting = firstFix;
            }
            waiting.TrySetResult(value);
        }

        // With location services off this fails. Without a fix yet, it waits for one; past the
        // timeout or on cancellation the task is cancelled.
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!IsGeolocationEnabled)
                throw new InvalidOperationException("Location services are off.");
            Task<Position> fix;
            lock (sync)
            {
                // Unlike the library, which asks the device for a new fix, this hands back the
                // last set position at once and ignores DesiredAccuracy and includeHeading.
                if (position != null)
                    return new Position(position.Latitude, position.Longitude);
                fix = firstFix.Task;
            }
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token ?? CancellationToken.None))
            {
                if (timeout.HasValue)
                    cts.CancelAfter(timeout.Value);
                var cancelled = Task.Delay(Timeout.Infinite, cts.Token);
                if (await Task.WhenAny(fix, cancelled).ConfigureAwait(false) != fix)
                    throw new TaskCanceledException();
                var value = await fix.ConfigureAwait(false);
                return new Position(value.Latitude, value.Longitude);
            }
        }
    }
}
