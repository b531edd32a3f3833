using Common.EUSign;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// Sign-in with a key: the server's challenge signed with the chosen key and its password.
	/// </summary>
	public class SignatureLoginViewModel : SecureConnectionViewModel
	{
		private string _password;
		private Command _signIn;

		public string Password
		{
			get { return _password; }
			set { SetPropertyChanged(ref _password, value); }
		}

		public Command SignIn => _signIn ?? (_signIn = new Command(async () =>
			await signIn(data => SignatureManager.SignOnce(data, Key, Password, CertificationCenter))));
	}
}
