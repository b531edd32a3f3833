// Stands in for Plugin.Permissions: every permission is granted, unless a status was set with
// PermissionsImplementation.SetStatus (then checks and requests answer that status).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission { Camera, Storage }

	public enum PermissionStatus { Denied, Granted }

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
		public static IPermissions Current { get; } = new PermissionsImplementation();
	}

	public class PermissionsImplementation : IPermissions
	{
		private static readonly Dictionary<Permission, PermissionStatus> _statuses = new Dictionary<Permission, PermissionStatus>();

		/// <summary>Sets the status a permission answers with; null returns it to Granted.</summary>
		public static void SetStatus(Permission permission, PermissionStatus? status)
		{
			lock (_statuses)
			{
				if (status == null)
					_statuses.Remove(permission);
				else
					_statuses[permission] = status.Value;
			}
		}

		private static PermissionStatus statusOf(Permission permission)
		{
			lock (_statuses)
				return _statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
		}

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(statusOf(permission));

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
			=> Task.FromResult(permissions.Distinct().ToDictionary(p => p, statusOf));
	}
}
