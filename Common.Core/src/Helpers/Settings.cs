using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Core.Tools;
using Common.Core.WebService;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using WebServiceURLViewModel = Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel;

namespace Common.Core.Helpers
{
    /// <summary>
    /// The app's settings, kept through Plugin.Settings so that they last between starts.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        private static string get(string key, string defaultValue = null) => AppSettings.GetValueOrDefault(key, defaultValue);
        private static bool get(string key, bool defaultValue) => AppSettings.GetValueOrDefault(key, defaultValue);
        private static void set(string key, string value) => AppSettings.AddOrUpdateValue(key, value);
        private static void set(string key, bool value) => AppSettings.AddOrUpdateValue(key, value);

        private static ObservableCollectionFast<WebServiceURLViewModel> _urls;

        // The session (ticket, login) lives in memory with the running application only: a new start is signed out.
        private static ApplicationBase _sessionApp;
        private static readonly Dictionary<string, string> _session = new Dictionary<string, string>();

        private static string session(string key)
        {
            if (_sessionApp != ApplicationBase.Current)
            {
                _session.Clear();
                _sessionApp = ApplicationBase.Current;
            }
            return _session.TryGetValue(key, out var value) ? value : string.Empty;
        }

        private static void session(string key, string value)
        {
            session(key);
            _session[key] = value;
        }

        /// <summary>
        /// The service address; until one is chosen, the application's default.
        /// </summary>
        public static string Url
        {
            get { return get(nameof(Url), ApplicationBase.Current?.DefaultUrl); }
            set { set(nameof(Url), value); }
        }

        /// <summary>
        /// The saved connections, kept as JSON of the fields that describe them; the collection last set or loaded is handed back.
        /// </summary>
        public static ObservableCollectionFast<WebServiceURLViewModel> Urls
        {
            get
            {
                if (_urls != null)
                    return _urls;
                var json = get(nameof(Urls));
                return _urls = string.IsNullOrEmpty(json) ? null : new ObservableCollectionFast<WebServiceURLViewModel>(JsonConvert.DeserializeObject<List<WebServiceURLViewModel>>(json));
            }
            set
            {
                _urls = value;
                set(nameof(Urls), value == null ? null : JsonConvert.SerializeObject(value.Select(u => new
                {
                    u.Title, u.WebServiceUrl, u.FullWebServiceUrl, u.IsSecure, u.GatewayAddress, u.GatewayPort,
                    u.LocalPort, u.CertificationCenter, u.FileKeyName, u.UseHardwareKey, u.HardwareKey
                })));
            }
        }

        public static bool CheckNetworkStatus
        {
            get { return get(nameof(CheckNetworkStatus), true); }
            set { set(nameof(CheckNetworkStatus), value); }
        }

        public static bool ReScan
        {
            get { return get(nameof(ReScan), true); }
            set { set(nameof(ReScan), value); }
        }

        public static bool RememberMe
        {
            get { return get(nameof(RememberMe), false); }
            set { set(nameof(RememberMe), value); }
        }

        public static string UserLogin
        {
            get { return session(nameof(UserLogin)); }
            set { session(nameof(UserLogin), value); }
        }

        /// <summary>
        /// The session ticket; signed in while it is set (this start only).
        /// </summary>
        public static string Ticket
        {
            get { return session(nameof(Ticket)); }
            set { session(nameof(Ticket), value); }
        }

        public static bool IsAutenticated => !string.IsNullOrEmpty(Ticket);

        /// <summary>
        /// The server the saved accounts and keys belong to: for a secure connection its service address, not the local port.
        /// </summary>
        public static string ServerId => FindSecureConnection(Urls, Url)?.WebServiceUrl ?? Url;

        public static string Culture => get(nameof(Culture), string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? "en-US" : CultureInfo.CurrentUICulture.Name);

        public static bool IsLoggingEnabled => get(nameof(IsLoggingEnabled), true);

        /// <summary>
        /// True when the current address is a saved secure connection.
        /// </summary>
        public static bool IsSecureConnection => FindSecureConnection(Urls, Url) != null;

        internal static WebServiceURLViewModel FindSecureConnection(IEnumerable<WebServiceURLViewModel> urls, string url) =>
            urls?.FirstOrDefault(u => u.IsSecure && (u.FullWebServiceUrl == url || u.WebServiceUrl == url));

        /// <summary>
        /// The saved accounts, one per login and server, their passwords encrypted.
        /// </summary>
        public static class Utility
        {
            private const string _accountsKey = "Accounts";

            private static List<Account> load() => JsonConvert.DeserializeObject<List<Account>>(get(_accountsKey, "[]"));

            private static void store(List<Account> accounts) => set(_accountsKey, JsonConvert.SerializeObject(accounts));

            private static bool isFor(Account account, string login, string serverId) =>
                string.Equals(account.Login, login, StringComparison.OrdinalIgnoreCase) && account.ServerUrl == serverId;

            private static string cryptKey(Account account) => account.Login.ToUpperInvariant() + account.ServerUrl;

            public static void Delete(string login, string serverId)
            {
                var accounts = load();
                accounts.RemoveAll(a => isFor(a, login, serverId));
                store(accounts);
            }

            public static void Save(Account account)
            {
                var accounts = load();
                accounts.RemoveAll(a => isFor(a, account.Login, account.ServerUrl));
                accounts.Add(new Account { Login = account.Login, ServerUrl = account.ServerUrl, Type = account.Type, Password = Crypt.Encrypt(account.Password ?? string.Empty, cryptKey(account)) });
                store(accounts);
            }

            /// <summary>
            /// The account saved last for the server, its password decrypted; null when none.
            /// A secure connection's local or service address finds the account saved under its service address.
            /// </summary>
            public static Account FindAccountForService(string url)
            {
                url = FindSecureConnection(Urls, url)?.WebServiceUrl ?? url;
                var account = load().LastOrDefault(a => a.ServerUrl == url);
                if (account != null)
                    account.Password = Crypt.Decrypt(account.Password, cryptKey(account));
                return account;
            }
        }
    }
}
