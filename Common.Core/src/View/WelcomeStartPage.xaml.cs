/*
 * Shows a welcome page that scales its label and button stacks into view. It then tries an
 * automatic login from the current session or secure storage, but only when the user isn't
 * authenticated, the network is reachable and remember-me is set. On success it moves to the main
 * page.
 */
using System;
using System.Threading.Tasks;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ResourceStrings = Common.Core.Properties.Resources;

namespace Common.Core.View
{
    public partial class WelcomeStartPage
    {
        public WelcomeStartPage()
        {
            InitializeComponent();

            BarTextColor = Color.White;
            BackgroundColor = BarBackgroundColor;

            AuthenticateButton.Clicked += async (sender, e) =>
            {
                if (!AuthenticateButton.IsEnabled) return;
                AuthenticateButton.IsEnabled = false;

                ApplicationBase.Current.GotoAuthenticationPage();

                // The button stays disabled for one second after navigating, so a quick double tap
                // can't open authentication twice.
                await Task.Delay(TimeSpan.FromSeconds(1.0));

                AuthenticateButton.IsEnabled = true;
            };
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();

            await Task.Delay(300);
            await LabelStack.ScaleTo(1.0, 250, Easing.SinIn);
            await ButtonStack.ScaleTo(1.0, 250, Easing.SinIn);

            if (Settings.IsAutenticated || !ApplicationBase.IsNetworkReachable) return;

            if (!Settings.RememberMe) return;

            await ViewModel.TryLoginFromCurrentSessionOrSecureStorage();

            // The login attempt can fail, leaving the user on this page.
            if (!Settings.IsAutenticated) return;

            try
            {
                ApplicationBase.Current.GotoMainPage();
            }
            catch { }
        }
    }

    public partial class WelcomeStartPageXaml : BaseContentPageDI<WelcomeViewModel>
    {
        public WelcomeStartPageXaml()
        {}
    }
}
