/*
 * Routes taps on the authentication page to login flows. SMS, email and signature each open a new
 * page, but only after the view model reports a secure connection. Google and Facebook pass an
 * integer-cast authentication type to the view model's OAuth2 login instead. Tapping a server row
 * sets the view model's URL and then recolors.
 */
using System;
using Common.Core.Interfaces;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationPage : AuthenticationPageXaml
    {
        public AuthenticationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AltLoginPage gets true for SMS here and false for email below.
        /// </summary>
        void onSmsClicked(object sender, EventArgs e) => pushIfConnected(() => new AltLoginPage(true));

        void onEmailClicked(object sender, EventArgs e) => pushIfConnected(() => new AltLoginPage(false));

        void onSignatureClicked(object sender, EventArgs e) => pushIfConnected(() => new SignatureLoginPage());

        void onGoogleClicked(object sender, EventArgs e) => ViewModel.LoginByOAuth2((int)AuthenticationType.Google);

        void onFacebookClicked(object sender, EventArgs e) => ViewModel.LoginByOAuth2((int)AuthenticationType.Facebook);

        void onUrlTapped(object sender, ItemTappedEventArgs e)
        {
            // Tapping a row makes that server the current one.
            ViewModel.Url = ((UrlSettingsViewModel.WebServiceURLViewModel)e.Item).FullWebServiceUrl;
            ViewModel.AdjustColoring();
        }

        /// <summary>
        /// The page arrives as a factory, so it is constructed only after the connection check
        /// succeeds.
        /// </summary>
        async void pushIfConnected(Func<Page> page)
        {
            // When the check returns false, nothing is pushed and the tap ends here.
            if (await ViewModel.TryEstablishSecureConnect())
                await Navigation.PushAsync(page());
        }
    }

    /// <summary>
    /// XAML roots cannot be generic types, so this class closes BaseTabbedPage over
    /// AuthenticationViewModel.
    /// </summary>
    public class AuthenticationPageXaml : BaseTabbedPage<AuthenticationViewModel>
    {}
}
