using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Common.Core.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// True while a task runs under ExecuteWithLoading.
        /// </summary>
        public static bool IsBusy { get; private set; }

        /// <summary>
        /// Shows the text in a progress dialog until the task ends.
        /// </summary>
        public static async Task<T> ExecuteWithLoading<T>(this Task<T> task, string text)
        {
            IsBusy = true;
            var progress = UserDialogs.Instance.Progress(new ProgressDialogConfig { Title = text });
            try
            {
                return await task;
            }
            finally
            {
                progress.Hide();
                IsBusy = false;
            }
        }

        /// <summary>
        /// The widget's address on the server of Settings.Url, with the parameters as its query.
        /// </summary>
        public static string GetWidgetUrl(this string widgetId, Dictionary<string, string> parameters)
        {
            var query = string.Concat(parameters.Select(p => $"&{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));
            return new Uri(new Uri(Settings.Url), $"widget.aspx?id={Uri.EscapeDataString(widgetId)}{query}").ToString();
        }
    }
}
