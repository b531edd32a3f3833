/*
 * Code-behind of the password change page. The change handler returns early unless the view model
 * reports success, then shows a confirmation toast and closes the page.
 */
using System;
using System.Linq;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ChangePasswordPageXaml
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        async void onChangeClicked(object sender, EventArgs e)
        {
            if (!await ViewModel.AttemptToChangePass())
                return;

            ApplicationBase.Current.ShowToast(Properties.Resources.PasswordChanged);
            // The page may be opened modally or pushed, so it leaves whichever stack holds it.
            if (Navigation.ModalStack.Contains(this))
                await Navigation.PopModalAsync();
            else
                await Navigation.PopAsync();
        }
    }

    public class ChangePasswordPageXaml : BaseContentPage<ChangePasswordPageViewModel>
    {
    }
}
