// Stand-in for Plugin.Permissions: CrossPermissions, the device's permission prompts. Every permission is granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        private static readonly PermissionsImplementation current = new PermissionsImplementation();

        public static PermissionsImplementation Current
        {
            get { return current; }
        }
    }

    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // Granted without any prompt here; the plugin asks the device and can report Denied.
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            // Grants every permission without asking, unlike the plugin, which shows the system
            // prompt.
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (Permission permission in permissions)
                results[permission] = PermissionStatus.Granted;
            return Task.FromResult(results);
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
