/*
 * Streams a URL into a file in a given folder and returns that file's path, or null on any failure
 * or cancellation; a separate method fetches a URL as a string. DownloadFile creates or replaces
 * the file, then downloadFileAsync copies the response body into it in 4096-byte chunks and
 * reports percentages to an optional Progress<double>, whose handler drives one shared progress
 * dialog. The dialog's cancel button cancels the token that both the request and the copy loop
 * watch, so a cancel ends in DownloadFile's catch block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PCLStorage;
using Common.Core.Properties;

namespace Common.Core.Helpers
{
    public static class FileDownloader
    {
        /// <summary>
        /// Created by the first progress report of a download and cleared once a report reaches
        /// 100 or the download fails, so the next download opens a new one.
        /// </summary>
        private static IProgressDialog _progressDialog { get; set; }

        /// <summary>
        /// Returns file.Path even when downloadFileAsync returned early on a non-success status, in
        /// which case the file exists but stays empty. A failure after CreateFileAsync leaves the
        /// replaced file in place, empty or partly written.
        /// </summary>
        public static async Task<string> DownloadFile(IFolder folder, string name, string url, bool showProgress, bool cancelable, Action onCancel, bool useFastHttpClient = false)
        {
            var cancellationToken = new System.Threading.CancellationTokenSource();
            Progress<double> progress = null;

            if (showProgress)
            {
                // Progress<T> raises ProgressChanged through the synchronization context current
                // at its construction when one exists, so the dialog is updated there rather than
                // on the download's thread.
                progress = new Progress<double>();
                progress.ProgressChanged += (sender, value) =>
                {
                    // The cast truncates, so a report of 99.9 shows 99, and only an exact 100
                    // closes the dialog.
                    var progressPercentage = (int)value;
                    // Opens a dialog only when none is shown and Extensions.IsBusy is false;
                    // reports arriving while busy are dropped until a later one finds it false.
                    if (!Extensions.IsBusy && _progressDialog == null)
                    {
                        _progressDialog = UserDialogs.Instance.Progress(new ProgressDialogConfig()
                        {
                            IsDeterministic = true,
                            Title = Resources.Loading,
                            CancelText = cancelable ? Environment.NewLine + Resources.Cancel : string.Empty,
                            OnCancel = cancelable ? () =>
                            {
                                if (onCancel != null)
                                    onCancel();
                                // Makes GetAsync, ReadAsync or the next
                                // ThrowIfCancellationRequested throw, which lands in
                                // DownloadFile's catch and yields null.
                                cancellationToken.Cancel(true);
                            } : (Action)null
                        });
                        _progressDialog.PercentComplete = progressPercentage;
                    }
                    if (_progressDialog != null)
                    {
                        _progressDialog.PercentComplete = progressPercentage;
                        if (progressPercentage == 100)
                        {
                            _progressDialog.Hide();
                            _progressDialog = null;
                        }
                    }
                };
            }

            LogHelper.WriteToLog("DownloadFile", "Loading started");

            IFile file;
            try
            {
                file = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
                using (var fileHandler = await file.OpenAsync(FileAccess.ReadAndWrite))
                {
                    await downloadFileAsync(url, fileHandler, progress, cancellationToken.Token, useFastHttpClient);
                }
                LogHelper.WriteToLog("DownloadFile", "Loading finished", "Success");
            }
            catch (Exception ex)
            {
                LogHelper.WriteToLog("DownloadFile", "Loading finished - Fail", ex.Message);
                // A failed or cancelled download closes its dialog, so the next one opens a new one.
                if (showProgress)
                {
                    _progressDialog?.Hide();
                    _progressDialog = null;
                }
                return null;
            }
            return file.Path;
        }


        public static async Task<string> DownloadFile(string folderPath, string name, string url, bool showProgress = false, bool cancelable = false, Action onCancel = null, bool useFastHttpClient = false)
        {
            var folder = await FileSystem.Current.GetFolderFromPathAsync(folderPath);
            return await DownloadFile(folder, name, url, showProgress, cancelable, onCancel, useFastHttpClient);
        }

        private static async Task downloadFileAsync(string url, System.IO.Stream fileHandler, IProgress<double> progress, System.Threading.CancellationToken token, bool useFastHttpClient)
        {
           
                    // Passing !useFastHttpClient picks the 600-second client by default and the
                    // 100-second one for fast requests; ResponseHeadersRead lets the body be read
                    // as a stream rather than buffered first.
                    using var response = await HttpClientHelper.GetHttpClient(!useFastHttpClient).GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
                        if (!response.IsSuccessStatusCode)
                            return;

                        // Without a Content-Length header, 100 is reported at once, which opens
                        // and closes the dialog in the same call, so the rest of such a download
                        // shows no progress.
                        var total = response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : -1L;
                        var canReportProgress = total != -1 && progress != null;
                        if (total == -1)
                            progress?.Report(100);

                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            var totalRead = 0L;
                            var buffer = new byte[4096];
                            var isMoreToRead = true;

                            do
                            {
                                token.ThrowIfCancellationRequested();

                                var read = await stream.ReadAsync(buffer, 0, buffer.Length, token);

                                if (read == 0)
                                {
                                    isMoreToRead = false;
                                }
                                else
                                {
                                    await fileHandler.WriteAsync(buffer, 0, read);

                                    totalRead += read;

                                    // For a 10000-byte body, the first chunk reports 4096 / 10000
                                    // * 100 = 40.96, shown as 40, the second 81.92, and the third
                                    // reaches exactly 100.
                                    if (canReportProgress)
                                        progress.Report(totalRead * 1d / (total * 1d) * 100);
                                }
                            } while (isMoreToRead);
                        }
           
        }

        public static async Task<string> DownloadString(string url)
        {
            var client = HttpClientHelper.GetHttpClient(true);
            LogHelper.WriteToLog("DownloadString", "Loading started");
            // GetStringAsync throws on a non-success status and nothing here catches it, so
            // callers get the exception; a null result is returned as an empty string.
            string responseStr = await client.GetStringAsync(url);
            LogHelper.WriteToLog("DownloadString", "Loading finished", string.IsNullOrEmpty(responseStr) ? "Result is null or empty" : "Success");
            return responseStr ?? string.Empty;
        }
    }
}
