// Stand-in for Plugin.DeviceInfo (package Plugin.DeviceInfo): the phone's id, app version and
// OS version, set by the phone stand-in.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        // The setters are for the phone stand-in.
        string Id { get; set; }
        string AppVersion { get; set; }
        string VersionNumber { get; set; }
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
        public string Id { get; set; } = StableId(Environment.MachineName);
        public string AppVersion { get; set; } = "1.0";
        public string VersionNumber { get; set; } = "9";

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
