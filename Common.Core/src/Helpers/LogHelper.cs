/*
 * Writes timestamped lines through the SimpleLogger plugin and lets the user export the collected
 * log by clipboard, file or email. Init configures the logger, and WriteToLog does nothing while
 * Settings.IsLoggingEnabled is false. UploadLogActions offers the three exports; the file and
 * email routes both go through SaveInFile, which writes all log content to a text file in the
 * platform documents folder.
 */
using Acr.UserDialogs;
using PCLStorage;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.SimpleLogger;
using Plugin.SimpleLogger.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.Core.Properties;

namespace Common.Core.Helpers
{
    public static class LogHelper
    {
        public static void Init()
        {
            CrossSimpleLogger.Current.Configure("itlog", 1, 500);
        }

        public static void WriteToLog(string eventName, string parameters = "", string additional = "")
        {
            if (!Settings.IsLoggingEnabled)
                return;

            // WriteToLog("DownloadFile", "Loading finished", "Success") writes "(<timestamp>)
            // DownloadFile: Loading finished - Success"; an empty additional drops the dash part.
            var logMessage = string.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) {1}: {2}", DateTime.Now, eventName, parameters);
            if (!string.IsNullOrEmpty(additional))
                logMessage = logMessage + " - " + additional;

            CrossSimpleLogger.Current.Info(logMessage);
        }

        /// <summary>
        /// Being async void, it cannot be awaited and callers cannot catch its exceptions. Any
        /// chosen option that reports false, such as missing clipboard or email support, ends in an
        /// error toast.
        /// </summary>
        public static async void UploadLogActions()
        {
            var result = await UserDialogs.Instance.ActionSheetAsync(
                Resources.LogUpload, Resources.Cancel, null, null,
                new[] { Resources.CopyToClipboard, Resources.SaveInFile, Resources.SendByEmail });

            if (result == Resources.Cancel)
                return;

            bool success = false;
            if (result == Resources.CopyToClipboard)
                success = await copyToClipboard();
            else if (result == Resources.SaveInFile)
                success = await saveInFile();
            else if (result == Resources.SendByEmail)
                success = await sendByEmail();
            if (!success)
                UserDialogs.Instance.Toast(Resources.UploadLogError);
        }

        private static async Task<bool> copyToClipboard()
        {
            var supportsClipboard = CrossShare.Current.SupportsClipboard;

            if (!supportsClipboard)
                return false;

            return await CrossShare.Current.SetClipboardText(CrossSimpleLogger.Current.GetAllLogContent());
        }

        private static async Task<bool> saveInFile()
        {
            var filePath = await SaveInFile();
            if (string.IsNullOrEmpty(filePath))
                return false;

            // iOS shows a fixed folder label instead of the path; Android and other platforms show
            // the path itself.
            var deviceFolderName = Device.RuntimePlatform == Device.Android
                ? filePath
                : Device.RuntimePlatform == Device.iOS
                    ? "Documents (iTunes)"
                    : filePath;
            UserDialogs.Instance.Alert(Resources.FileSavedIn + " " + deviceFolderName);
            return true;
        }

        internal static async Task<string> SaveInFile()
        {
            // The exported file takes the name of the logger's first log file and holds all log
            // content; an earlier export with that name is replaced.
            var fileName = CrossSimpleLogger.Current.GetLogFiles()[0];
            var content = CrossSimpleLogger.Current.GetAllLogContent();
            var folder = DependencyService.Get<IFileSystemHelper>().GetDocumentsFolderPath();
            return await FileHelper.CreateTextFile(fileName, content, folder);
        }

        private static async Task<bool> sendByEmail()
        {
            var filePath = await SaveInFile();
            if (string.IsNullOrEmpty(filePath))
                return false;

            var emailMessenger = CrossMessaging.Current.EmailMessenger;
            if (!emailMessenger.CanSendEmail)
                return false;

            var email = new EmailMessageBuilder()
                .Subject(Resources.MobileEventsLog + " " + ApplicationBase.Current.AppName)
                .WithAttachment(filePath, "text/plain")
                .Build();

            // Returns true once the email is handed to the messenger, without knowing whether it
            // is actually sent.
            emailMessenger.SendEmail(email);
            return true;
        }
    }
}
