/*
 * Changes the signed-in user's password on the server and, when asked, updates the stored
 * credentials. ChangePasssword checks its inputs and the connection, then runs changePassword
 * through WebServiceHelper.GetSafe. changePassword gets the raw reply from
 * changePassWithReconnect, deserializes it and shows a toast on failure. Stored credentials change
 * only after the server reports success.
 */
using Acr.UserDialogs;
using Common.Core.Helpers;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Common.Core.Properties;

namespace Common.Core.WebService
{
    public static class ChangePasswordHelper
    {
        public static async Task<ChangePasswordInfo> ChangePasssword(string oldPassword, string newPassword, bool remember)
        {
            if (string.IsNullOrEmpty(oldPassword) || string.IsNullOrEmpty(newPassword))
                return null;

            // A null or empty result from the connection check means the server can't be reached,
            // so no request is sent.
            if (String.IsNullOrEmpty(await ConnectionHelper.CheckConnection(Settings.Url)))
                return null;

            ChangePasswordInfo res = await WebServiceHelper.GetSafe(changePassword(oldPassword, newPassword));

            if (res == null)
                return null;

            // A refused change is returned before the stored account is touched, so the saved
            // credentials keep the old password.
            if (!res.Success)
                return res;

            //change password in settings
            if (remember)
            {
                // The old entry is removed first; the replacement stores the login in upper case
                // and puts the server id in ServerUrl.
                Settings.Utility.Delete(Settings.UserLogin, Settings.ServerId);
                Settings.Utility.Save(new Account { Login = Settings.UserLogin.ToUpper(), Password = newPassword, ServerUrl = Settings.ServerId });
            }

            return res;
        }

        static async Task<ChangePasswordInfo> changePassword(string oldPassword, string newPassword)
        {
            string response = await WebServiceHelper.GetSafe(changePassWithReconnect(oldPassword, newPassword));

            // If every attempt failed, the reply is an empty string, which deserializes to null
            // and leads to the generic failure toast.
            ChangePasswordInfo info = JsonConvert.DeserializeObject<ChangePasswordInfo>(response);

            if (info == null)
            {
                UserDialogs.Instance.Toast(Resources.CannotChangePassword);
            }
            else if (!info.Success)
            {
                UserDialogs.Instance.Toast(String.IsNullOrEmpty(info.FailReason)
                    ? Resources.CannotChangePassword : info.FailReason);
            }

            return info;
        }

        private static async Task<string> changePassWithReconnect(string oldPassword, string newPassword, int trys = 0)
        {
            // Tries up to three times, counting from the given starting value; a thrown exception
            // and an empty reply each count as a failed attempt.
            while (trys < 3)
            {
                bool success = true;
                string responseStr = null;

                try
                {
                    var content = new { login = Settings.UserLogin, oldPassword, newPassword, Settings.Ticket };

                    var serverUrl = Settings.Url.Split('?');
                    // The path is inserted before any query string, so svc?a=1 becomes
                    // svc/ChangePassword?a=1&pureJson=, and with no query the address ends in
                    // ?&pureJson=.
                    var fullUrl = new Uri($"{serverUrl[0]}/ChangePassword?{(serverUrl.Length > 1 ? serverUrl[1] : string.Empty)}&pureJson=");

                    var httpClient = HttpClientHelper.GetHttpClient(false);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var body = JsonConvert.SerializeObject(content);
                    var request = new HttpRequestMessage(HttpMethod.Post, fullUrl) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                    request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(Settings.Culture));
                    var response = await httpClient.SendAsync(request);

                    responseStr = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    success = false;
                    UserDialogs.Instance.Toast(Resources.CannotConnectToServer);
                    ApplicationBase.TrackException(ex);
                }

                if (success && String.IsNullOrEmpty(responseStr))
                    success = false;

                if (success)
                    return responseStr;

                trys++;
            }

            return String.Empty;
        }
    }
}
