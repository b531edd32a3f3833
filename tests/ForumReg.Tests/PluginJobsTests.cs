/*
 * Exercises the app's plugin-backed helpers: the Crypt round trip, FileHelper on a folder of its
 * own, the permission helper and CameraService against statuses forced on
 * PermissionsImplementation, and LogHelper's upload sheet through a started AppHost. Tests that
 * force a permission status or turn off clipboard support leave the resetting to Dispose, so
 * nothing carries over to the next test of the shared "App" collection, and the temporary folder
 * goes there too. The log tests work the action sheet through uploadLog, which waits for the
 * sheet, answers it and pumps until the app settles or shows another dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidHost;
using Common.Core.Helpers;
using Common.Core.Properties;
using Common.Core.Tools;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Share;
using Plugin.SimpleLogger;
using Xunit;

namespace ForumReg.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so these tests take turns over the
    /// app's static state: Settings, UserDialogs.Messages and the plugin singletons.
    /// </summary>
    [Collection("App")]
    public class PluginJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder name: the
        /// GUID in "N" format is 32 hex digits with no dashes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "plugin-jobs-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Setting null drops the forced status, so the next test sees the default again;
            // PermissionIsAskedForOnlyWhenNotGranted shows that the default counts as granted.
            PermissionsImplementation.SetStatus(Permission.Storage, null);
            PermissionsImplementation.SetStatus(Permission.Camera, null);
            ((ShareImplementation)CrossShare.Current).SupportsClipboard = true;
            // Only tests that wrote files made the folder, so it is deleted only when present,
            // recursively.
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void CryptGivesTheTextBackOnlyWithTheSamePassword()
        {
            var secret = Crypt.Encrypt("ticket: Ключ 42", "pass123");

            // The result is Base64, and decoding it as UTF-16 must not give the plain text back,
            // so Encrypt does more than encode the text.
            Assert.NotEqual("ticket: Ключ 42", Encoding.Unicode.GetString(Convert.FromBase64String(secret)));
            Assert.Equal("ticket: Ключ 42", Crypt.Decrypt(secret, "pass123"));
            // A different password makes Decrypt throw CryptographicException rather than return
            // other text.
            Assert.Throws<CryptographicException>(() => Crypt.Decrypt(secret, "admin123"));
        }

        [Fact]
        public async Task FileHelperWorksOnRealFolders()
        {
            var source = Path.Combine(_dir, "in");
            var target = Path.Combine(_dir, "out");

            // The source folder was never created by the test, so these calls rely on Create to
            // make it.
            var bytesPath = await FileHelper.Create("a.bin", new byte[] { 1, 2, 3 }, source);
            var streamPath = await FileHelper.Create("b.bin", new BufferedStream(new MemoryStream(new byte[] { 4, 5 })), source);
            var textPath = await FileHelper.CreateTextFile("c.txt", "log", source);
            // Writing the same name again replaces the content; the check on textPath below
            // expects the second text.
            await FileHelper.CreateTextFile("c.txt", "new", source);
            var copyPath = await FileHelper.Copy(bytesPath, target);

            Assert.Equal(Path.Combine(source, "a.bin"), bytesPath);
            Assert.Equal(new byte[] { 4, 5 }, await FileHelper.GetFileData(streamPath));
            Assert.Equal("new", File.ReadAllText(textPath));
            Assert.Equal(Path.Combine(target, "a.bin"), copyPath);
            Assert.Equal(new byte[] { 1, 2, 3 }, await FileHelper.GetFileData(copyPath));
            Assert.True(await FileHelper.IsExist(copyPath));
            // b.bin was only written to the source folder, so the copy's folder lacks it: IsExist
            // gives false and GetFileData gives null rather than throwing.
            Assert.False(await FileHelper.IsExist(Path.Combine(target, "b.bin")));
            Assert.Null(await FileHelper.GetFileData(Path.Combine(target, "b.bin")));
        }

        [Fact]
        public async Task PermissionIsAskedForOnlyWhenNotGranted()
        {
            // No status is forced here, so the default lets the camera through.
            Assert.True(await PermissionsHelper.CheckAndSetPermission(Permission.Camera));

            PermissionsImplementation.SetStatus(Permission.Camera, PermissionStatus.Denied);
            // Once the camera is denied, the helper reports false, and storage, whose status is
            // still the default, is unaffected.
            Assert.False(await PermissionsHelper.CheckAndSetPermission(Permission.Camera));
            Assert.True(await PermissionsHelper.CheckAndSetPermission(Permission.Storage));
        }

        [Fact]
        public async Task CameraServiceToastsARefusedPermission()
        {
            // With storage denied, both picking a photo and taking a video give null and toast the
            // storage message.
            PermissionsImplementation.SetStatus(Permission.Storage, PermissionStatus.Denied);
            Assert.Null(await CameraService.PickPhotoAsync());
            Assert.Equal(Resources.CheckStoragePermission, UserDialogs.Messages.Last());
            Assert.Null(await CameraService.TakeVideoAsync(new StoreVideoOptions()));
            Assert.Equal(Resources.CheckStoragePermission, UserDialogs.Messages.Last());

            // Storage goes back to its default so that only the camera denial stops
            // TakePhotoAsync, which then toasts the camera message.
            PermissionsImplementation.SetStatus(Permission.Storage, null);
            PermissionsImplementation.SetStatus(Permission.Camera, PermissionStatus.Denied);
            Assert.Null(await CameraService.TakePhotoAsync(new StoreCameraMediaOptions()));
            Assert.Equal(Resources.CheckCameraPermission, UserDialogs.Messages.Last());
        }

        [Fact]
        public void LogGoesToTheClipboardAFileAndTheOutbox()
        {
            using (var server = new ServerFixture())
            using (var host = AppHost.Start())
            {
                // The log line is written as "tag: message", which is what the Contains check
                // looks for.
                LogHelper.WriteToLog("PluginJobs", "exported");
                var log = CrossSimpleLogger.Current.GetAllLogContent();
                Assert.Contains("PluginJobs: exported", log);

                uploadLog(host, Resources.CopyToClipboard);
                // Copying puts the whole log, not only the latest line, on the clipboard.
                Assert.Equal(log, ((ShareImplementation)CrossShare.Current).ClipboardText);

                uploadLog(host, Resources.SaveInFile);
                var alert = host.Platform.Dialogs.Single();
                Assert.StartsWith(Resources.FileSavedIn + " ", alert.Message);
                // The alert reads FileSavedIn, a space, then the path: with a prefix of n
                // characters the path starts at index n + 1.
                Assert.Equal(log, File.ReadAllText(alert.Message.Substring(Resources.FileSavedIn.Length + 1)));
                // The alert must be closed, or the next uploadLog would see a dialog at once and
                // answer the wrong one.
                host.Answer("OK");

                var outbox = Path.Combine(Environment.GetEnvironmentVariable("APP_DATA_DIR"), "outbox");
                // Each sent mail is a new subfolder of the outbox, so the count is taken before
                // sending; the outbox may not exist yet.
                var sent = Directory.Exists(outbox) ? Directory.GetDirectories(outbox).Length : 0;
                uploadLog(host, Resources.SendByEmail);
                // The last folder by name is taken as the message just sent.
                var message = Directory.GetDirectories(outbox).OrderBy(d => d).Last();
                Assert.Equal(sent + 1, Directory.GetDirectories(outbox).Length);
                Assert.Contains("Subject: " + Resources.MobileEventsLog + " ForumReg", File.ReadAllText(Path.Combine(message, "message.txt")));
                // The attachment is stored under the name of the logger's first log file and holds
                // the same content.
                Assert.Equal(log, File.ReadAllText(Path.Combine(message, CrossSimpleLogger.Current.GetLogFiles()[0])));
                Assert.Empty(host.Looper.Crashes);
            }
        }

        [Fact]
        public void LogUploadCancelDoesNothingAndAFailedExportToasts()
        {
            using (var server = new ServerFixture())
            using (var host = AppHost.Start())
            {
                // Cancel must add no toast and open no dialog.
                var shown = UserDialogs.Messages.Count;
                uploadLog(host, Resources.Cancel);
                Assert.Equal(shown, UserDialogs.Messages.Count);
                Assert.Empty(host.Platform.Dialogs);

                ((ShareImplementation)CrossShare.Current).SupportsClipboard = false;
                // With clipboard support off, copying fails and the UploadLogError toast is shown;
                // Dispose turns support back on.
                uploadLog(host, Resources.CopyToClipboard);
                Assert.Equal(Resources.UploadLogError, UserDialogs.Messages.Last());
            }
        }

        [Fact]
        public async Task CameraServiceTakesTheFileTheUserNames()
        {
            // The folder is created here because no FileHelper call makes it in this test.
            var photo = Path.Combine(Directory.CreateDirectory(_dir).FullName, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8 });
            using (var server = new ServerFixture())
            using (var host = AppHost.Start())
            {
                // Each entry point opens a dialog that asks for a file path, and the answered path
                // becomes the returned MediaFile's Path.
                foreach (var pick in new Func<Task<MediaFile>>[] { () => CameraService.PickPhotoAsync(), () => CameraService.TakePhotoAsync(new StoreCameraMediaOptions()),
                    CameraService.PickVideoAsync, () => CameraService.TakeVideoAsync(new StoreVideoOptions()) })
                {
                    // The task is only started; its dialog appears as the host pumps the loop.
                    var file = pick();
                    Assert.True(host.Pump(() => host.Platform.Dialogs.Count > 0), host.Screen());
                    host.Answer(photo);
                    Assert.True(host.Pump(() => file.IsCompleted), host.Screen());
                    Assert.Equal(photo, (await file).Path);
                }

                var cancelled = CameraService.PickPhotoAsync();
                Assert.True(host.Pump(() => host.Platform.Dialogs.Count > 0), host.Screen());
                // An empty answer counts as cancelling, so the pick completes with null.
                host.Answer("");
                Assert.True(host.Pump(() => cancelled.IsCompleted), host.Screen());
                Assert.Null(await cancelled);
            }
        }

        /// <summary>Opens the log's action sheet, picks the option and lets the app settle.</summary>
        private static void uploadLog(AppHost host, string option)
        {
            // Opens the sheet, which only shows once the loop has been pumped.
            LogHelper.UploadLogActions();
            Assert.True(host.Pump(() => host.Platform.Dialogs.Count > 0), host.Screen());
            host.Answer(option);
            // The result is not asserted: an option may open a further dialog, such as the
            // saved-file alert, or none.
            host.Pump(() => host.Platform.Dialogs.Count > 0 || host.IsSettled);
        }
    }
}
