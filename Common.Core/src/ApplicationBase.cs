using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.View;
using Common.Core.ViewModel;
using Xamarin.Forms;
using ResourceStrings = Common.Core.Properties.Resources;
using WebServiceURLViewModel = Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel;

namespace Common.Core
{
    /// <summary>
    /// The application: its values, the start through the welcome page and the pages that only it
    /// can open.
    /// </summary>
    public abstract class ApplicationBase : Application
    {
        public new static ApplicationBase Current => (ApplicationBase)Application.Current;

        /// <summary>
        /// True when the network is up, or when the user has turned the network check off.
        /// </summary>
        public static bool IsNetworkReachable => !Settings.CheckNetworkStatus || NetworkInterface.GetIsNetworkAvailable();

        public abstract string SystemModule { get; }
        public abstract string CurrentObject { get; }
        public abstract string AppId { get; }
        public abstract string AppName { get; }
        public abstract string DefaultUrl { get; }
        public abstract Color MainAppColor { get; }

        public virtual bool UseNativeHttpClient => false;
        public virtual bool IgnoreGlobalVersionCheck => false;
        public virtual bool ShowAddUrlButton => false;
        public virtual bool CheckNetworkStatusSwitch => false;
        public virtual bool AllowForgotPassword => false;
        public virtual bool AllowSmsAuth => false;
        public virtual bool AllowEmailAuth => false;
        public virtual bool AllowQrAuth => false;
        public virtual bool AllowGoogleAuth => false;
        public virtual bool AllowFacebookAuth => false;
        public virtual bool AllowSignatureAuth => false;

        protected ApplicationBase()
        {
            MainPage = new NavigationPage(new WelcomeStartPage());

            MessagingCenter.Subscribe<ApplicationBase>(this, "UrlEdit", app => editUrl(null), this);
            MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(this, "UrlEdit", (app, url) => editUrl(url), this);
            MessagingCenter.Subscribe<ApplicationBase>(this, "AddSecureConnection",
                app => MainPage.Navigation.PushAsync(new SecureConnectionPage()), this);
            MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(this, "EditSecureConnection",
                (app, url) => MainPage.Navigation.PushAsync(new SecureConnectionPage(url)), this);
            MessagingCenter.Subscribe<ApplicationBase, Action<string>>(this, "ScanBarcode", (app, callback) => scanBarcode(callback), this);
        }

        /// <summary>
        /// The secure connection the start is opening; the silent sign-in waits for it.
        /// </summary>
        internal static Task StartingConnection { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// A saved secure connection as the current address is opened first, so that INIT goes through it.
        /// </summary>
        protected override async void OnStart()
        {
            if (Settings.IsSecureConnection)
                await (StartingConnection = ConnectionHelper.EstablishSecureConnection(Settings.Url));
            await InitHelper.Init();
        }

        /// <summary>
        /// The page shown after sign-in.
        /// </summary>
        protected abstract Page CreateMainPage();

        public static void TrackException(Exception ex)
        {
            LogHelper.WriteToLog("Exception", ex.ToString());
        }

        public void ShowToast(string text)
        {
            UserDialogs.Instance.Toast(text);
        }

        public void GotoMainPage()
        {
            MainPage = CreateMainPage();
        }

        public void GotoAuthenticationPage()
        {
            MainPage.Navigation.PushAsync(new AuthenticationPage());
        }

        /// <summary>
        /// Asks for a new address (url is null) or a change of the given one.
        /// </summary>
        private async void editUrl(WebServiceURLViewModel url)
        {
            var text = await MainPage.DisplayPromptAsync(url == null ? ResourceStrings.AddUrl : ResourceStrings.Edit, ResourceStrings.WebServiceUrl,
                ResourceStrings.Save, ResourceStrings.Cancel, keyboard: Keyboard.Url, initialValue: url?.WebServiceUrl ?? "");
            if (string.IsNullOrWhiteSpace(text))
                return;
            text = text.Trim();
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri))
            {
                ShowToast(ResourceStrings.WrongUrl);
                return;
            }

            if (url == null)
            {
                MessagingCenter.Send<ApplicationBase, WebServiceURLViewModel>(this, "UrlAdded",
                    new WebServiceURLViewModel { Title = uri.Host, WebServiceUrl = text, FullWebServiceUrl = text });
                return;
            }
            if (url.IsCurrent)
                Settings.Url = text;
            url.FullWebServiceUrl = text;
            url.WebServiceUrl = text;
        }

        /// <summary>
        /// The scanner's first result goes to the callback and closes the scanner.
        /// </summary>
        private void scanBarcode(Action<string> callback)
        {
            var scanner = new CustomZXingScannerPage();
            var scanned = false;
            scanner.OnScanResult += result => Device.BeginInvokeOnMainThread(async () =>
            {
                if (scanned)
                    return;
                scanned = true;
                await MainPage.Navigation.PopAsync();
                callback(result?.Text);
            });
            MainPage.Navigation.PushAsync(scanner);
        }
    }
}
