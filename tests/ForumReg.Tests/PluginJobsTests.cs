using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Properties;
using Common.Core.Tools;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xunit;

namespace ForumReg.Tests
{
    [Collection("App")]
    public class PluginJobsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "plugin-jobs-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            PermissionsImplementation.SetStatus(Permission.Storage, null);
            PermissionsImplementation.SetStatus(Permission.Camera, null);
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void CryptGivesTheTextBackOnlyWithTheSamePassword()
        {
            var secret = Crypt.Encrypt("ticket: Ключ 42", "pass123");

            Assert.NotEqual("ticket: Ключ 42", Encoding.Unicode.GetString(Convert.FromBase64String(secret)));
            Assert.Equal("ticket: Ключ 42", Crypt.Decrypt(secret, "pass123"));
            Assert.Throws<CryptographicException>(() => Crypt.Decrypt(secret, "admin123"));
        }

        [Fact]
        public async Task FileHelperWorksOnRealFolders()
        {
            var source = Path.Combine(_dir, "in");
            var target = Path.Combine(_dir, "out");

            var bytesPath = await FileHelper.Create("a.bin", new byte[] { 1, 2, 3 }, source);
            var streamPath = await FileHelper.Create("b.bin", new BufferedStream(new MemoryStream(new byte[] { 4, 5 })), source);
            var textPath = await FileHelper.CreateTextFile("c.txt", "log", source);
            await FileHelper.CreateTextFile("c.txt", "new", source);
            var copyPath = await FileHelper.Copy(bytesPath, target);

            Assert.Equal(Path.Combine(source, "a.bin"), bytesPath);
            Assert.Equal(new byte[] { 4, 5 }, await FileHelper.GetFileData(streamPath));
            Assert.Equal("new", File.ReadAllText(textPath));
            Assert.Equal(Path.Combine(target, "a.bin"), copyPath);
            Assert.Equal(new byte[] { 1, 2, 3 }, await FileHelper.GetFileData(copyPath));
            Assert.True(await FileHelper.IsExist(copyPath));
            Assert.False(await FileHelper.IsExist(Path.Combine(target, "b.bin")));
            Assert.Null(await FileHelper.GetFileData(Path.Combine(target, "b.bin")));
        }

        [Fact]
        public async Task PermissionIsAskedForOnlyWhenNotGranted()
        {
            Assert.True(await PermissionsHelper.CheckAndSetPermission(Permission.Camera));

            PermissionsImplementation.SetStatus(Permission.Camera, PermissionStatus.Denied);
            Assert.False(await PermissionsHelper.CheckAndSetPermission(Permission.Camera));
            Assert.True(await PermissionsHelper.CheckAndSetPermission(Permission.Storage));
        }

        [Fact]
        public async Task CameraServiceToastsARefusedPermission()
        {
            PermissionsImplementation.SetStatus(Permission.Storage, PermissionStatus.Denied);
            Assert.Null(await CameraService.PickPhotoAsync());
            Assert.Equal(Resources.CheckStoragePermission, UserDialogs.Messages.Last());
            Assert.Null(await CameraService.TakeVideoAsync(new StoreVideoOptions()));
            Assert.Equal(Resources.CheckStoragePermission, UserDialogs.Messages.Last());

            PermissionsImplementation.SetStatus(Permission.Storage, null);
            PermissionsImplementation.SetStatus(Permission.Camera, PermissionStatus.Denied);
            Assert.Null(await CameraService.TakePhotoAsync(new StoreCameraMediaOptions()));
            Assert.Equal(Resources.CheckCameraPermission, UserDialogs.Messages.Last());
        }
    }
}
