/*
 * Sends service calls as JSON over HTTP and reads back JSON replies. Execute builds the Execute
 * address from the saved or a custom URL, wraps the method, its parameters and the session ticket
 * into one body, and tries send up to TryConnectCount times. send posts that body with a JSON
 * Accept header and the saved culture as Accept-Language, and throws on a non-success status. Post
 * sends data and discards the reply, while GetSafe awaits any task and turns its failure into a
 * tracked exception and default.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Properties;
using Newtonsoft.Json;

namespace Common.Core
{
    /// <summary>
    /// Calls the service's methods: the method name, its parameters and the session ticket are
    /// posted as JSON to "{service}/Execute?{query}&amp;pureJson=", and the JSON reply is read back.
    /// </summary>
    public static class WebServiceHelper
    {
        /// <summary>
        /// Returns the reply as T; default when cancelled, or after a toast when no try answers.
        /// An empty reply counts as no answer.
        /// </summary>
        public static async Task<T> Execute<T>(string method, object parameters, ExecuteParameters executeParameters = null)
        {
            executeParameters = executeParameters ?? new ExecuteParameters();
            var token = executeParameters.CancellationToken;
            var url = ExecuteUrl(string.IsNullOrEmpty(executeParameters.CustomUrl) ? Settings.Url : executeParameters.CustomUrl);
            // TICKET is null for anonymous calls, so they carry no session.
            var body = new { METHOD = method, PARAMS = parameters, TICKET = executeParameters.IsAnonymous ? null : Settings.Ticket };

            // With a TryConnectCount of zero or less the loop is skipped and the toast follows at
            // once; tries run back to back with no delay.
            for (int i = 0; i < executeParameters.TryConnectCount; i++)
            {
                try
                {
                    var reply = await send(url, body, token);
                    if (!string.IsNullOrEmpty(reply))
                        return JsonConvert.DeserializeObject<T>(reply);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    // Only a cancellation of this call's own token ends the tries quietly; any
                    // other cancellation falls to the next catch as a failed try.
                    return default(T);
                }
                catch (Exception ex)
                {
                    // The failure is tracked and the next try starts; only after the last one does
                    // the toast show.
                    ApplicationBase.TrackException(ex);
                }
            }

            UserDialogs.Instance.Toast(Resources.CannotConnectToServer);
            return default(T);
        }

        public static async Task Post(string url, object data)
        {
            await send(url, data, CancellationToken.None);
        }

        public static async Task<T> GetSafe<T>(Task<T> task)
        {
            try
            {
                return await task;
            }
            catch (Exception ex)
            {
                ApplicationBase.TrackException(ex);
                return default(T);
            }
        }

        /// <summary>
        /// The address of a service call: "{part before ?}/{call}?{query}&amp;pureJson=".
        /// </summary>
        internal static string ExecuteUrl(string serviceUrl, string call = "Execute")
        {
            var parts = serviceUrl.Split('?');
            return $"{parts[0]}/{call}?{(parts.Length > 1 ? parts[1] : string.Empty)}&pureJson=";
        }

        private static async Task<string> send(string url, object data, CancellationToken token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(Settings.Culture));
            var response = await HttpClientHelper.GetHttpClient().SendAsync(request, token);
            // A non-success status throws here, so Execute counts it as a failed try.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
