/*
 * Wraps the cross-platform media plugin so a caller can pick or capture a photo or video with one
 * awaited call. Each public method first initializes CrossMedia, then checks permissions through
 * the two private helpers, which check access and request it if needed. It then reads the plugin's
 * capability flags before calling the plugin. Any failed step shows a localized toast and ends the
 * call with null, so callers must handle null from every method.
 */
namespace Common.Core.Tools
{
    using System.Threading.Tasks;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Acr.UserDialogs;

    public class CameraService
    {
        public static async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            // Initialize is awaited before anything else so the plugin is ready before its
            // capability flags are read below.
            await CrossMedia.Current.Initialize();
            // Picking from the gallery needs only storage access; the camera permission is never
            // requested on this path.
            if (!await checkStoragePermission())
            {
                UserDialogs.Instance.Toast(Properties.Resources.CheckStoragePermission);
                return null;
            }
            MediaFile file = null;
            // When picking is unsupported, the toast is shown and file stays null, so the result
            // is still null and no exception is thrown.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                file = await CrossMedia.Current.PickPhotoAsync(options);
            }
            else
            {
                UserDialogs.Instance.Toast(Properties.Resources.PickPhotoNotSupported);
            }
            return file;
        }

        public static async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            await CrossMedia.Current.Initialize();
            // Storage is checked before camera, so a user who refuses storage is never prompted
            // for the camera. The later steps then test the hardware and finally the plugin's
            // photo support.
            if (!await checkStoragePermission())
            {
                UserDialogs.Instance.Toast(Properties.Resources.CheckStoragePermission);
                return null;
            }
            if (!await checkCameraPermission())
            {
                UserDialogs.Instance.Toast(Properties.Resources.CheckCameraPermission);
                return null;
            }
            if (!CrossMedia.Current.IsCameraAvailable)
            {
                UserDialogs.Instance.Toast(Properties.Resources.CameraIsUnavailable);
                return null;
            }
            if (!CrossMedia.Current.IsTakePhotoSupported)
            {
                UserDialogs.Instance.Toast(Properties.Resources.TakePhotoNotSupported);
                return null;
            }
            // Every check has passed here, and the options are handed to the plugin unchanged.
            return await CrossMedia.Current.TakePhotoAsync(options);
        }

        public static async Task<MediaFile> PickVideoAsync()
        {
            await CrossMedia.Current.Initialize();
            // As with photos, picking a video from the gallery asks only for storage access.
            if (!await checkStoragePermission())
            {
                UserDialogs.Instance.Toast(Properties.Resources.CheckStoragePermission);
                return null;
            }
            MediaFile file = null;
            if (CrossMedia.Current.IsPickVideoSupported)
            {
                file = await CrossMedia.Current.PickVideoAsync();
            }
            else
            {
                UserDialogs.Instance.Toast(Properties.Resources.PickVideoNotSupported);
            }
            return file;
        }

        public static async Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            // Follows the same order as TakePhotoAsync: storage, camera, device availability, then
            // the video-specific support flag.
            await CrossMedia.Current.Initialize();
            if (!await checkStoragePermission())
            {
                UserDialogs.Instance.Toast(Properties.Resources.CheckStoragePermission);
                return null;
            }
            if (!await checkCameraPermission())
            {
                UserDialogs.Instance.Toast(Properties.Resources.CheckCameraPermission);
                return null;
            }
            if (!CrossMedia.Current.IsCameraAvailable)
            {
                UserDialogs.Instance.Toast(Properties.Resources.CameraIsUnavailable);
                return null;
            }
            if (!CrossMedia.Current.IsTakeVideoSupported)
            {
                UserDialogs.Instance.Toast(Properties.Resources.TakeVideoNotSupported);
                return null;
            }
            return await CrossMedia.Current.TakeVideoAsync(options);
        }


        #region Права доступа

        /// <summary>
        /// Returns true at once if storage access is already granted. Otherwise it prompts once and
        /// reads the Storage entry from the returned dictionary, so any status other than Granted
        /// gives false.
        /// </summary>
        private static async Task<bool> checkStoragePermission()
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Storage });
                status = results[Plugin.Permissions.Abstractions.Permission.Storage];
            }
            return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
        }

        /// <summary>
        /// Same check-then-request pattern as the storage helper, applied to the Camera permission.
        /// </summary>
        private static async Task<bool> checkCameraPermission()
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Camera });
                status = results[Plugin.Permissions.Abstractions.Permission.Camera];
            }
            return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
        }

        #endregion

    }
}
