/*
 * Returns whether a permission is granted, asking the user only when the current status is not
 * already Granted and then using the status returned for that permission.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Common.Core.Helpers {
    public static class PermissionsHelper {
        public static async Task<bool> CheckAndSetPermission(Permission permission) {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted) {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                status = results[permission];
            }
            return status == PermissionStatus.Granted;
        }
    }
}
