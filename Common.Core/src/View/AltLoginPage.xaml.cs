/*
 * Runs a login page for temporary passwords, with an SMS flag passed to its view model. Completing
 * the ID field asks for a temporary password and completing the password field checks it. While
 * the page is visible it waits for the "AuthenticatedByTempPass" message, then closes itself,
 * broadcasts "AuthenticationComplete" and opens the main page.
 */
using System;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltLoginPage : AltLoginPageXaml
    {
        public AltLoginPage(bool isSms)
        {
            InitializeComponent();
            ViewModel.IsSms = isSms;
            // The title is copied once, so later view model changes to Title do not update the
            // page.
            Title = ViewModel.Title;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticatedByTempPass", page =>
            {
                Navigation.PopAsync();
                MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
                ApplicationBase.Current.GotoMainPage();
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The handler is only registered while the page is visible, so a hidden page cannot
            // react to the message.
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "AuthenticatedByTempPass");
        }
        void OnIdCompleted(object sender, EventArgs e)
        {
            ViewModel.SendTempPass();
        }
        void OnPasswordCompleted(object sender, EventArgs e)
        {
            ViewModel.CheckTempPass();
        }
    }

    public class AltLoginPageXaml : BaseContentPage<AltLoginViewModel>
    {
    }
}
