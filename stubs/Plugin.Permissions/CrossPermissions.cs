// Stand-in for Plugin.Permissions (package Plugin.Permissions): the phone's permission state,
// which the phone stand-in sets; a request is answered as if the user taps Allow.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly PermissionsImplementation implementation = new PermissionsImplementation();

        public static IPermissions Current => implementation;

        // Set by the phone stand-in: a permission's state (Unknown until asked).
        public static void SetPermissionStatus(Permission permission, PermissionStatus status)
        {
            implementation.Statuses[permission] = status;
        }
    }

    class PermissionsImplementation : IPermissions
    {
        public readonly Dictionary<Permission, PermissionStatus> Statuses = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        // Only permissions not yet granted are asked; the user taps Allow, and the answer is kept.
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (!Statuses.TryGetValue(permission, out var status) || status != PermissionStatus.Granted)
                {
                    status = PermissionStatus.Granted;
                    Statuses[permission] = status;
                }
                results[permission] = status;
            }
            return Task.FromResult(results);
        }
    }
}
