/*
 * Backs a change-password form with three bindable password fields, a command that starts the
 * attempt, and a read-only login and colour taken from settings and the application.
 * AttemptToChangePass checks the input locally and returns false with a toast on the first
 * problem. Otherwise it marks the view model busy while ChangePasswordHelper performs the change,
 * then reports whether it succeeded.
 */
using Common.Core;
using Common.Core.WebService;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class ChangePasswordPageViewModel : BaseViewModel
	{
		string _oldPassword;
		string _newPassword;
		string _confirmPassword;
		Command _changePassword;

		public string OldPassword
		{
			set { SetPropertyChanged(ref _oldPassword, value); }
			get { return _oldPassword; }
		}

		public string NewPassword
		{
			get { return _newPassword; }
			set { SetPropertyChanged(ref _newPassword, value); }
		}

		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set { SetPropertyChanged(ref _confirmPassword, value); }
		}

		public string Login => Helpers.Settings.UserLogin;

		public Color MainColor => ApplicationBase.Current.MainAppColor;

		/// <summary>
		/// Gets the change password.
		/// </summary>
		/// <value>The change password.</value>
		public Command ChangePassword
        {
            get
            {
                return _changePassword ?? (_changePassword = new Command(() =>
                {
                    AttemptToChangePass();
                }, () => IsNotBusy));
            }

        }

        /// <summary>
        /// Checks to make sure all parameters are valid
        /// And then attempts a password change
        /// </summary>
        public async Task<bool> AttemptToChangePass()
        {
            // Any blank or whitespace-only field stops the attempt before the match check, so the
            // empty-fields toast takes priority over the mismatch toast.
            if (string.IsNullOrWhiteSpace(OldPassword) || string.IsNullOrWhiteSpace(NewPassword) || string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.YouMustFillAllFields);
                return false;
            }

            if (NewPassword != ConfirmPassword)
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.PasswordsDoNotMatch);
                return false;
            }
            ChangePasswordInfo changeInfo = null;

            // Busy sets IsBusy on the main thread when created and clears it when the using block
            // ends, even if the awaited call throws.
            using (new Busy(this))
            {
                changeInfo = await ChangePasswordHelper.ChangePasssword(OldPassword, NewPassword, Helpers.Settings.RememberMe);
            }

            // A null result from the helper counts as failure.
            return (changeInfo != null && changeInfo.Success);
        }
	}
}
