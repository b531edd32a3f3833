/*
 * Drives a login screen: it holds the typed login and password, offers commands for password, QR
 * and OAuth2 sign-in and for password recovery, and sizes the logo and alternative-login columns
 * from app-wide flags. Each sign-in path first calls TryEstablishSecureConnect, then hands
 * credentials or a token to LoginHelper inside a Busy scope while AuthenticationStatus shows
 * progress. Setting Url fills UserLogin and Password from a stored account for that address.
 * Changing Orientation, IsKeyboardVisible or LogoImage recomputes logo height and alignment
 * through toggleLogo. Password sign-in reads Settings.IsAutenticated afterward and goes to the
 * main page unless IsAccountAdding is set.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Repository;
using Common.Core.WebService;
using Plugin.SimpleLogger;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Common.Core.ViewModel
{
	#region - Authentication -

	public class AuthenticationViewModel : UrlSettingsViewModel
	{
		private string _userLogin = string.Empty;
		private string _password = string.Empty;
		private Command _authenticate;
		private Command _authenticateQr;
		private Command _forgotPassword;
		private bool _isRememberUser;
		private Color _authButtonColor;
		private string _authenticationStatus;
		private DeviceOrientation _orientation;
		private bool _isKeyboardVisible;
		private LayoutOptions _verticalAlignment = LayoutOptions.Center;
		private string _logoImage;
		private GridLength _logoImageHeight;
		private bool _isAccountAdding;

		/// <summary>
		/// Widget id whose URL RecoverPassword opens when the server returns no recovery link.
		/// </summary>
		private const string _recoveryWidgetId = "LOGIN_REQUESTRECOVERPASSWORD";
		/// <summary>
		/// Logo row height in absolute units while the logo is shown; toggleLogo uses 0 otherwise.
		/// </summary>
		private const int _logoHeight = 120;



		#region - Properties -

		public Command Authenticate
		{
			get
			{
				// Created once on first read; its can-execute check reads IsNotBusy, so the
				// command reports itself unavailable while a sign-in is in progress.
				return _authenticate ?? (_authenticate = new Command(async () => await AttemptToAuthenticate(),
							() => IsNotBusy));
			}
		}

		public Command AuthenticateQr
		{
			get
			{
				return _authenticateQr ?? (_authenticateQr = new Command(LoginByQr, () => IsNotBusy));
			}
		}

		public Command ForgotPassword
		{
			get { return _forgotPassword ?? (_forgotPassword = new Command(RecoverPassword, () => IsNotBusy)); }
		}

		public override string Url
		{
			get
			{
				return base.Url;
			}
			set
			{
				base.Url = value;
				// After the base stores the address, a stored account for it, if found, overwrites
				// UserLogin and Password.
				trySetAccount(value);
			}
		}

		public string UserLogin
		{
			get
			{
				return _userLogin;
			}
			set
			{
				SetPropertyChanged(ref _userLogin, value);
			}
		}

		public bool IsRememberUser
		{
			get
			{
				return _isRememberUser;
			}
			set
			{
				SetPropertyChanged(ref _isRememberUser, value);
				// Written through to Settings so the choice persists; the constructor reads it
				// back from Settings, so that first assignment writes the same value again.
				Settings.RememberMe = value;
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				SetPropertyChanged(ref _password, value);
			}
		}

		public Color AuthButtonColor
		{
			get
			{
				return _authButtonColor;
			}
			set
			{
				SetPropertyChanged(ref _authButtonColor, value);
			}
		}

		public string AuthenticationStatus
		{
			get { return _authenticationStatus; }
			set
			{
				SetPropertyChanged(ref _authenticationStatus, value);
			}
		}

		public DeviceOrientation Orientation
		{
			get
			{
				return _orientation;
			}
			set
			{
				SetPropertyChanged(ref _orientation, value);
				// Orientation, keyboard visibility and LogoImage all feed toggleLogo, so each of
				// their setters recomputes the logo layout.
				toggleLogo();
			}
		}

		public bool IsKeyboardVisible
		{
			get
			{
				return _isKeyboardVisible;
			}
			set
			{
				SetPropertyChanged(ref _isKeyboardVisible, value);
				toggleLogo();
			}
		}

		public LayoutOptions VerticalAlignment
		{
			get
			{
				return _verticalAlignment;
			}
			set
			{
				SetPropertyChanged(ref _verticalAlignment, value);
			}
		}

		public string LogoImage
		{
			get
			{
				return _logoImage;
			}
			set
			{
				SetPropertyChanged(ref _logoImage, value);
				toggleLogo();
			}
		}

		public GridLength LogoImageHeight
		{
			get
			{
				return _logoImageHeight;
			}
			set
			{
				SetPropertyChanged(ref _logoImageHeight, value);
			}
		}

		public bool ForgotPasswordVisible
		{
			get { return ApplicationBase.Current.AllowForgotPassword; }
		}

		public GridLength ForgotPasswordHeight
		{
			get
			{
				// With recovery allowed, the row sizes to its content; otherwise a fixed 15-unit
				// gap remains.
				return ApplicationBase.Current.AllowForgotPassword ? new GridLength(1, GridUnitType.Auto) : new GridLength(15);
			}
		}

		public bool AlternativeAuthVisible
		{
			// Shown only when idle and when at least one of SMS, email or QR sign-in is enabled.
			get { return !IsBusy && (ApplicationBase.Current.AllowSmsAuth || ApplicationBase.Current.AllowEmailAuth || ApplicationBase.Current.AllowQrAuth); }
		}

		public override bool IsBusy
		{
			get
			{
				return base.IsBusy;
			}
			set
			{
				base.IsBusy = value;
				// AlternativeAuthVisible depends on IsBusy, so its change notice has to be raised
				// here by hand.
				SetPropertyChanged("AlternativeAuthVisible");
			}
		}

		/// <summary>
		/// Enabled methods share the row equally by star sizing, and disabled ones collapse to
		/// width 0; with only SMS and QR enabled, each takes half.
		/// </summary>
		public GridLength SmsAuthWidth { get { return ApplicationBase.Current.AllowSmsAuth ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); } }

		public GridLength EmailAuthWidth { get { return ApplicationBase.Current.AllowEmailAuth ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); } }

		/// <summary>
		/// Google sign-in, like signature sign-in below, stays hidden on UWP whatever its flag
		/// says.
		/// </summary>
		public GridLength GoogleAuthWidth { get { return ApplicationBase.Current.AllowGoogleAuth && Device.RuntimePlatform != Device.UWP ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); } }

		public GridLength FacebookAuthWidth { get { return ApplicationBase.Current.AllowFacebookAuth ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); } }

		public GridLength QrAuthWidth { get { return ApplicationBase.Current.AllowQrAuth ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); } }

		public GridLength SignatureAuthWidth { get { return ApplicationBase.Current.AllowSignatureAuth && Device.RuntimePlatform != Device.UWP ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); } }

		public bool IsAccountAdding
		{
			get { return _isAccountAdding; }
			set { SetPropertyChanged(ref _isAccountAdding, value); }
		} 
		#endregion



		public AuthenticationViewModel()
		{
			Title = Properties.Resources.Enter;
			AuthButtonColor = ApplicationBase.Current.MainAppColor;
			IsRememberUser = Settings.RememberMe;
			// Assigning LogoImage also runs toggleLogo, so LogoImageHeight starts at 0 until a
			// logo is set.
			LogoImage = string.Empty;
		}

		public async Task<LoginInfo> TryLoginFromCurrentSessionOrSecureStorage()
		{
			AuthenticationStatus = Properties.Resources.SigningIn;
			LoginInfo result;
			using (new Busy(this))
			{
				// When stored credentials come back, they are copied into the fields so the form
				// shows them.
				result = await LoginHelper.TryLoginFromCurrentSessionOrSecureStorage();
				if (result?.MemoryPassword != null)
				{
					UserLogin = result.MemoryPassword.Login;
					Password = result.MemoryPassword.Password;
				}
			}
			// Status is cleared whether or not a login came back; result may be null.
			AuthenticationStatus = string.Empty;
			return result;
		}

		public virtual async Task<bool> AttemptToAuthenticate()
		{
			// Checks run from cheapest to costliest: blank fields, then network reachability, then
			// the secure channel. Each early return skips the network login.
			if (string.IsNullOrWhiteSpace(UserLogin) || string.IsNullOrWhiteSpace(Password))
			{
				UserDialogs.Instance.ShowError(Properties.Resources.EnterLoginAndPassword);
				return false;
			}
			if (!ApplicationBase.IsNetworkReachable)
			{
				UserDialogs.Instance.ShowError(Properties.Resources.ConnectionErrorLongText);
				return false;
			}
			if (!await TryEstablishSecureConnect())
				return false;

			AuthenticationStatus = Properties.Resources.SigningIn;
			using (new Busy(this))
			{
				LoginInfo result = await LoginHelper.Login(UserLogin, Password, IsRememberUser, Url);

				// A failed login shows a toast only when a reason is given; otherwise it fails
				// without a message here.
				if (result == null || !result.Success)
				{
					if (!string.IsNullOrEmpty(result?.FailReason))
						UserDialogs.Instance.Toast(result.FailReason);
				}
			}

			// Done is shown even when the login failed.
			AuthenticationStatus = Properties.Resources.Done;
			// Success is judged by Settings.IsAutenticated rather than by the returned result.
			bool success = Settings.IsAutenticated;
			// While an extra account is being added, the page stays put and the caller acts on the
			// returned flag.
			if (success && !IsAccountAdding)
			{
				ApplicationBase.Current.GotoMainPage();
			}
			return success;
		}

		private void trySetAccount(string url)
		{
			// Nothing changes when the address is empty or no stored account matches it.
			if (string.IsNullOrEmpty(Url))
				return;

			Account account = Settings.Utility.FindAccountForService(url);
			if (account == null)
				return;

			UserLogin = account.Login;
			Password = account.Password;
		}

		public async void LoginByQr()
		{
			if (!await TryEstablishSecureConnect())
				return;

			// ReScan is switched off only while Send runs and is restored right after; the scan
			// result comes back through the callback.
			bool reScan = Settings.ReScan;
			Settings.ReScan = false;
			MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode", new Action<string>(result =>
			{
				// An empty scan leaves the form untouched; otherwise the scanned text becomes the
				// id for QR sign-in.
				if (string.IsNullOrEmpty(result))
					return;

				altAuthenticate(result, (int)AuthenticationType.Qr);
			}));

			Settings.ReScan = reScan;
		}

		public async void LoginByOAuth2(int authType)
		{
			if (!await TryEstablishSecureConnect())
				return;

			// Any authType other than Google gets the Facebook authenticator.
			OAuth2Authenticator authenticator = authType == (int)AuthenticationType.Google
				? createGoogleAuthenticator()
				: createFacebookAuthenticator();

			authenticator.Completed += (s, ea) =>
			{
				string token = string.Empty;
				// Without an account or its properties, the token stays empty and no sign-in is
				// attempted.
				if (ea.Account != null && ea.Account.Properties != null)
					token = ea.Account.Properties["access_token"];

				AuthenticationState.Authenticator = null;
				if (!string.IsNullOrEmpty(token))
					altAuthenticate(token, authType);
			};

			authenticator.Error += (s, ea) =>
			{
				var sb = new System.Text.StringBuilder();
				sb.Append("Error = ").AppendLine(ea.Message ?? "");
				ApplicationBase.Current.ShowToast(sb.ToString());
			};

			// Stored in AuthenticationState before the presenter starts; the Completed handler
			// clears it again.
			AuthenticationState.Authenticator = authenticator;

			new OAuthLoginPresenter().Login(authenticator);
		}

		private OAuth2Authenticator createGoogleAuthenticator()
		{
			// UWP uses a redirect built from the app id and passes false for the final native-UI
			// flag; other platforms use the reverse client-id scheme with native UI on.
			if (Device.RuntimePlatform == Device.UWP)
			{
				return new OAuth2Authenticator(
					"YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
					null,
					"https://www.googleapis.com/auth/userinfo.email",
					new Uri("https://accounts.google.com/o/oauth2/auth"),
					new Uri(ApplicationBase.Current.AppId + @":/oauth2redirect"),
					new Uri("https://accounts.google.com/o/oauth2/token"),
					null,
					false)
				{
					AllowCancel = true
				};
			}
			else
			{
				return new OAuth2Authenticator(
					"YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
					null,
					"https://www.googleapis.com/auth/userinfo.email",
					new Uri("https://accounts.google.com/o/oauth2/auth"),
					new Uri("com.googleusercontent.apps.YOUR-GOOGLE-CLIENT-ID:/oauth2redirect"),
					new Uri("https://accounts.google.com/o/oauth2/token"),
					null,
					true)
				{
					AllowCancel = true
				};
			}
		}

		private OAuth2Authenticator createFacebookAuthenticator()
		{
			// Uses the implicit-flow constructor, which has no token URL, so the access token
			// arrives in the redirect itself.
			var oauth = new OAuth2Authenticator(
				clientId: "YOUR_FACEBOOK_APP_ID", // your OAuth2 client id
				scope: "email", // the scopes for the particular API you're accessing, delimited by "+" symbols
				authorizeUrl: new Uri("https://m.facebook.com/dialog/oauth/"), // the auth URL for the service
				redirectUrl: new Uri("https://auth.example")); // the redirect URL for the service

			oauth.AllowCancel = true;
			return oauth;
		}

		/// <summary>
		/// Unlike AttemptToAuthenticate, this does not inspect the outcome or navigate; it only
		/// wraps the call in busy state and status text.
		/// </summary>
		private async void altAuthenticate(string id, int authType)
		{
			AuthenticationStatus = Properties.Resources.SigningIn;
			using (new Busy(this))
			{
				await LoginHelper.LoginAlternative(id, authType);
			}
			AuthenticationStatus = Properties.Resources.Done;
		}

		public async void RecoverPassword()
		{
			System.Collections.Generic.Dictionary<string, object> recovery = await AltLoginRepository.CheckPasswordRecovery();
			// Recovery needs a dictionary whose ALLOWED entry is true; a null result, a missing
			// key or a false value all show the forbidden toast.
			if (recovery == null || !recovery.ContainsKey("ALLOWED") || !(bool)recovery["ALLOWED"])
			{
				ApplicationBase.Current.ShowToast(Properties.Resources.PasswordRecoveryForbidden);
				return;
			}

			string link = string.Empty;
			if ((bool)recovery["ALLOWED"] && recovery.ContainsKey("LINK"))
				link = (string)recovery["LINK"];

			// A server-supplied LINK wins; otherwise the widget URL is built with an empty login
			// parameter.
			var url = !string.IsNullOrEmpty(link) ? link : _recoveryWidgetId.GetWidgetUrl(
				new System.Collections.Generic.Dictionary<string, string>
				{
					{ "login", string.Empty }
				});

			Device.OpenUri(new Uri(url));
		}

		private void toggleLogo()
		{
			bool isLandscapeMode;
			// Phones hide the logo when in landscape or when the keyboard is up, tablets only when
			// both hold, and other idioms never hide it.
			switch (Device.Idiom)
			{
				case TargetIdiom.Phone:
					isLandscapeMode = Orientation == DeviceOrientation.Landscape || IsKeyboardVisible;
					break;
				case TargetIdiom.Tablet:
					isLandscapeMode = Orientation == DeviceOrientation.Landscape && IsKeyboardVisible;
					break;
				default:
					isLandscapeMode = false;
					break;
			}
			// Traced on a phone: in portrait with the keyboard hidden and a logo set, height is
			// 120 and the form is centred. Once the keyboard appears, height drops to 0 and
			// alignment becomes Fill.
			LogoImageHeight = string.IsNullOrEmpty(LogoImage) || isLandscapeMode ? new GridLength(0, GridUnitType.Absolute) : new GridLength(_logoHeight, GridUnitType.Absolute);
			VerticalAlignment = isLandscapeMode ? LayoutOptions.Fill : LayoutOptions.Center;
		}


		
		/// <summary>
		/// Make secure connection to server, if needed!
		/// </summary>
		public async Task<bool> TryEstablishSecureConnect()
		{
			// Returns true at once when the secure connection is off or the secure client is
			// already running.
			if (!Settings.IsSecureConnection || EUSign.SignatureManager.IsSecureClientRunning())
				return true;

			AuthenticationStatus = Properties.Resources.EstablishingSecureConnection;
			string address;
			using (new Busy(this))
			{
				address = await ConnectionHelper.EstablishSecureConnection(Settings.Url);
			}

			AuthenticationStatus = string.Empty;
			// Success means EstablishSecureConnection returned a non-empty address.
			return !string.IsNullOrEmpty(address);
		}
	} 

	#endregion
}
