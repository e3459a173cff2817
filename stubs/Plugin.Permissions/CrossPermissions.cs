// Stand-in for the Plugin.Permissions package, which NuGet doesn't serve: the device's permission
// dialog. Every permission starts Unknown; a request gets Answer (Granted unless the host or a
// test sets it otherwise), and a granted permission stays granted until Reset().
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsDialog Current { get; } = new PermissionsDialog();
    }

    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera) { }
    }

    public class PermissionsDialog
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        /// <summary>What the user answers to the next requests (Granted by default).</summary>
        public PermissionStatus Answer { get; set; } = PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(StatusOf(new T().Permission));

        /// <summary>True once the user has denied the permission, as Android reports it.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(StatusOf(permission) == PermissionStatus.Denied);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var permission = new T().Permission;
            lock (statuses)
            {
                if (StatusOf(permission) != PermissionStatus.Granted)
                    statuses[permission] = Answer;
                return Task.FromResult(statuses[permission]);
            }
        }

        /// <summary>Forgets every answer (all permissions Unknown again) and sets Answer back to Granted.</summary>
        public void Reset()
        {
            lock (statuses)
                statuses.Clear();
            Answer = PermissionStatus.Granted;
        }

        PermissionStatus StatusOf(Permission permission)
        {
            lock (statuses)
                return statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }

    public enum Permission
    {
        Camera,
    }
}
