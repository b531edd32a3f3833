/*
 * Turns a request result into a RequestHandlingResult and, as a side effect, shows a message
 * through Acr.UserDialogs. Failures show the result's error message or else the default one;
 * successes do the same with the success messages. Display runs in async void methods after a 400
 * ms pause, so HandleRequestResult returns before any message appears.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Tools.RequestHandling;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    public static class RequestHandler
    {
        public static RequestHandlingResult HandleRequestResult(RequestHandlingParameters requestHandlingParameters)
        {
            // A null result only sets IsNull and shows nothing.
            if (requestHandlingParameters.RequestResult == null)
                return new RequestHandlingResult { IsNull = true };

            if (!requestHandlingParameters.RequestResult.Success)
            {
                tryShowError(requestHandlingParameters);
                return new RequestHandlingResult { HasError = true };
            }

            tryShowSuccess(requestHandlingParameters);

            return new RequestHandlingResult();
        }

        private static void tryShowError(RequestHandlingParameters requestHandlingParameters)
        {
            // The result's own message takes priority, and the default is used only when it is
            // null or empty. When both are empty, nothing is shown.
            if (!string.IsNullOrEmpty(requestHandlingParameters.RequestResult?.ErrorMessage))
            {
                showErrorMessage(requestHandlingParameters.RequestResult.ErrorMessage, requestHandlingParameters.IsAwaitingClosureOnErrorMessage);
                return;
            }

            if (!string.IsNullOrEmpty(requestHandlingParameters.DefaultErrorMessage))
                showErrorMessage(requestHandlingParameters.DefaultErrorMessage, requestHandlingParameters.IsAwaitingClosureOnErrorMessage);
        }

        private static void tryShowSuccess(RequestHandlingParameters requestHandlingParameters)
        {
            if (!string.IsNullOrEmpty(requestHandlingParameters.RequestResult?.SuccessMessage))
            {
                showMessage(requestHandlingParameters.RequestResult.SuccessMessage, requestHandlingParameters.IsAwaitingClosureOnSuccessMessage);
                return;
            }

            if (!string.IsNullOrEmpty(requestHandlingParameters.DefaultSuccessMessage))
                showMessage(requestHandlingParameters.DefaultSuccessMessage, requestHandlingParameters.IsAwaitingClosureOnSuccessMessage);
        }

        /// <summary>
        /// The caller does not wait for this method and cannot catch its exceptions. With
        /// isAwaitingClosure an alert is shown and awaited here; otherwise a toast is shown.
        /// </summary>
        private static async void showMessage(string message, bool isAwaitingClosure)
        {
            await Task.Delay(400);

            if (isAwaitingClosure)
                await UserDialogs.Instance.AlertAsync(message);
            else
                UserDialogs.Instance.Toast(message);
        }

        private static async void showErrorMessage(string message, bool isAwaitingClosure)
        {
            await Task.Delay(400);

            if (isAwaitingClosure)
            {
                await UserDialogs.Instance.AlertAsync(message);
                return;
            }

            // An error that needs no closure still becomes an alert when it is long: an
            // 80-character message gives an alert on Android, where the limit is 50, and a toast
            // elsewhere, where it is 150.
            int messageSymbolCount = Device.RuntimePlatform == Device.Android ? 50 : 150;

            if (message.Length > messageSymbolCount)
                await UserDialogs.Instance.AlertAsync(message);
            else
                UserDialogs.Instance.Toast(message);
        }
    }
}
