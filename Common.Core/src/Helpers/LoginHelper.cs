using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Properties;
using Common.Core.Repository;
using Common.Core.View;
using Common.Core.WebService;
using Xamarin.Forms;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Signs in at the server and keeps the session in Settings.
    /// </summary>
    public static class LoginHelper
    {
        /// <summary>
        /// Signs in with the account saved for Settings.ServerId, once the start's secure connection is open; null when none is saved.
        /// </summary>
        public static async Task<LoginInfo> TryLoginFromCurrentSessionOrSecureStorage()
        {
            await ApplicationBase.StartingConnection;
            Account account = Settings.Utility.FindAccountForService(Settings.ServerId);
            if (account == null)
                return null;

            LoginInfo result = await Login(account.Login, account.Password, true, Settings.Url);
            if (result != null)
                result.MemoryPassword = new PasswordCredential { Login = account.Login, Password = account.Password };
            return result;
        }

        public static async Task<LoginInfo> Login(string login, string password, bool remember, string url)
        {
            LoginInfo result = await WebServiceHelper.Execute<LoginInfo>(LOGIN, new { LOGIN = login, PASSWORD = password },
                new ExecuteParameters { IsAnonymous = true, CustomUrl = url });
            if (result == null || !result.Success)
                return result;

            SetSession(result.Ticket, login);
            // The ticket of a reply that asks for a temporary password becomes a session once the code is right.
            if (result.TempPasswordRequired && !await checkTempPassword(result.TempPasswordMessage))
            {
                Settings.Ticket = null;
                result.Success = false;
                result.FailReason = Resources.TempPasswordIsIncorrect;
                return result;
            }

            Settings.Utility.Delete(login, Settings.ServerId);
            if (remember)
                Settings.Utility.Save(new Account { Login = login, Password = password, ServerUrl = Settings.ServerId });

            if (result.NeedChangePassword || result.TempPasswordRequired)
                gotoChangePassword();
            return result;
        }

        /// <summary>
        /// Signs in by a QR code, an OAuth token or a signature; on success opens the main page.
        /// </summary>
        public static async Task LoginAlternative(string id, int authType)
        {
            Dictionary<string, object> result = await AltLoginRepository.LoginAlternative(id, authType);
            if (result == null)
                return;

            if (!IsSuccess(result))
            {
                ApplicationBase.Current.ShowToast(GetString(result, "MESSAGE") ?? Resources.CannotLogin);
                return;
            }

            SetSession(GetString(result, "TICKET"), GetString(result, "LOGIN"));
            MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
            ApplicationBase.Current.GotoMainPage();
        }

        internal static bool IsSuccess(Dictionary<string, object> result)
        {
            return result.TryGetValue("SUCCESS", out object success) && success is bool b && b;
        }

        internal static string GetString(Dictionary<string, object> result, string key)
        {
            return result.TryGetValue(key, out object value) && value != null ? Convert.ToString(value) : null;
        }

        /// <summary>
        /// Signed in while the ticket is set; the server id follows Settings.Url.
        /// </summary>
        internal static void SetSession(string ticket, string login)
        {
            Settings.Ticket = ticket;
            Settings.UserLogin = login;
        }

        private static async Task<bool> checkTempPassword(string message)
        {
            string code = await Application.Current.MainPage.DisplayPromptAsync(Resources.PasswordVerification, message,
                keyboard: Keyboard.Numeric);
            if (string.IsNullOrWhiteSpace(code))
                return false;
            Dictionary<string, object> check = await AltLoginRepository.CheckTempPassword(code.Trim());
            return check != null && IsSuccess(check);
        }

        /// <summary>
        /// Queued, so that it lands on the main page that the caller opens after sign-in.
        /// </summary>
        private static void gotoChangePassword()
        {
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushModalAsync(new ChangePasswordPage()));
        }

        private const string LOGIN = "LOGIN";
    }
}
