// Stand-in for Plugin.DeviceInfo (package Plugin.DeviceInfo): the phone's id, app version and
// OS version.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string AppVersion { get; }
        string VersionNumber { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        // The id stays the same on this machine: 16 hex digits from its name.
        public string Id { get; } = StableId(Environment.MachineName);
        public string AppVersion { get; } = "1.0";
        public string VersionNumber { get; } = "9";

        static string StableId(string name)
        {
            ulong hash = 14695981039346656037;
            foreach (char c in name)
            {
                hash ^= c;
                hash *= 1099511628211;
            }
            return hash.ToString("x16");
        }
    }
}
