using System;
using System.Net.NetworkInformation;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Properties;
using Common.Core.View;
using Common.Core.ViewModel;
using Xamarin.Forms;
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
        public virtual bool СheckNetworkStatusSwitch => false;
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
    }
}
