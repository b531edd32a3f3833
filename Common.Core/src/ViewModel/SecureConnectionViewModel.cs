/*
 * Edits and opens one secure connection entry. FillData loads a saved entry into the form. Connect
 * validates the fields, opens the gateway through SignatureManager.SecurityConnect with the chosen
 * key and certification center, stores the entry in Settings.Urls, makes its local URL the current
 * Settings.Url and sends UrlAdded. It then signs the server's GUID with the key still loaded and
 * raises SignedIn only when Settings reports the user authenticated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Repository;
using Common.Core.Tools;
using Common.EUSign;
using Common.EUSign.Model;
using Newtonsoft.Json;
using PCLStorage;
using Xamarin.Forms;
using WebServiceURLViewModel = Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// A secure connection: the service reached through a gateway that the key opens. After the
	/// connection is made the user is signed in with the same key, when the server knows it.
	/// </summary>
	public class SecureConnectionViewModel : BaseViewModel
	{
		private WebServiceURLViewModel _connection;
		private bool _isNew = true;
		private string _gatewayAddress;
		private string _gatewayPort;
		private string _webServiceUrl;
		private bool _useHardwareKey;
		/// <summary>
		/// This is the text shown before any key is chosen. When Key is null, Connect passes
		/// KeyName to SecurityConnect exactly as it stands.
		/// </summary>
		private string _keyName = Properties.Resources.Key + " " + Properties.Resources.NotSpecifiedLower;
		private List<IFile> _keysFiles = new List<IFile>();
		private IFile _keyFile;

		public event EventHandler SignedIn;

		/// <summary>
		/// Evaluated once when the view model is built. KCCsNames keeps the same order, so a picker
		/// index maps straight back into this list.
		/// </summary>
		public List<KCC> KCCs { get; } = SignatureManager.GetKCCs();

		public List<string> KCCsNames => KCCs.Select(k => k.Names.FirstOrDefault()).ToList();

		/// <summary>
		/// Starts from the global EUSign setting; FillData replaces it only when the saved entry
		/// has a center of its own.
		/// </summary>
		public KCC CertificationCenter { get; set; } = EUSign.Helpers.EUSettings.CertificationCenter;

		public GridLength HardwareKeyHeight => Device.RuntimePlatform == Device.Android ? GridLength.Auto : new GridLength(0);

		public Color ButtonColor => ApplicationBase.Current.MainAppColor;

		public KeyBase Key { get; set; }

		public bool IsNew
		{
			get { return _isNew; }
			set { SetPropertyChanged(ref _isNew, value); }
		}

		public string GatewayAddress
		{
			get { return _gatewayAddress; }
			set { SetPropertyChanged(ref _gatewayAddress, value); }
		}

		public string GatewayPort
		{
			get { return _gatewayPort; }
			set { SetPropertyChanged(ref _gatewayPort, value); }
		}

		public string WebServiceUrl
		{
			get { return _webServiceUrl; }
			set { SetPropertyChanged(ref _webServiceUrl, value); }
		}

		public bool UseHardwareKey
		{
			get { return _useHardwareKey; }
			set { SetPropertyChanged(ref _useHardwareKey, value); }
		}

		public string KeyName
		{
			get { return _keyName; }
			set { SetPropertyChanged(ref _keyName, value); }
		}

		public List<IFile> KeysFiles
		{
			get { return _keysFiles; }
			set
			{
				SetPropertyChanged(ref _keysFiles, value);
				SetPropertyChanged(nameof(KeysNames));
			}
		}

		public List<string> KeysNames => KeysFiles.Select(f => f.Name).ToList();

		/// <summary>
		/// A key file from the signature storage folder, chosen by name.
		/// </summary>
		public IFile KeyFile
		{
			get { return _keyFile; }
			set
			{
				// The value must not be null. The whole file is read into memory here and becomes
				// Key, replacing any hardware key.
				_keyFile = value;
				KeyName = value.Name;
				Key = new PrivateKey { Name = value.Name, KeyData = File.ReadAllBytes(value.Path) };
			}
		}

		public void FillData(WebServiceURLViewModel connection)
		{
			_connection = connection;
			IsNew = false;
			Title = connection.Title;
			GatewayAddress = connection.GatewayAddress;
			GatewayPort = connection.GatewayPort.ToString();
			WebServiceUrl = connection.WebServiceUrl;
			CertificationCenter = connection.CertificationCenter ?? CertificationCenter;
			UseHardwareKey = connection.UseHardwareKey;
			// For a file key only the name is restored and Key stays null, so Connect later passes
			// that name to SecurityConnect.
			Key = connection.UseHardwareKey ? connection.HardwareKey : null;
			KeyName = connection.UseHardwareKey ? connection.HardwareKey?.Name : connection.FileKeyName;
		}

		/// <summary>
		/// Compares the whole Names list in order and gives -1 when no center in KCCs matches.
		/// </summary>
		public int GetCurrentCenterIndex() => KCCs.FindIndex(k => k.Names.SequenceEqual(CertificationCenter.Names));

		/// <summary>
		/// Connects through the gateway (the key's password is asked for), keeps the connection and
		/// makes it current, then signs in with the key. False when no connection was made.
		/// </summary>
		public async Task<bool> Connect()
		{
			int port;
			// Every field is required: a non-blank title and gateway address, a port that parses
			// as an int ("443" passes, "443a" fails) and an absolute URL.
			if (string.IsNullOrWhiteSpace(Title) || string.IsNullOrWhiteSpace(GatewayAddress) || !int.TryParse(GatewayPort, out port)
				|| !Uri.TryCreate(WebServiceUrl, UriKind.Absolute, out _))
			{
				UserDialogs.Instance.Toast(Properties.Resources.YouMustFillAllFields);
				return false;
			}

			var loading = UserDialogs.Instance.Progress(new ProgressDialogConfig { Title = Properties.Resources.EstablishingSecureConnection });
			// A loaded key object goes to the overload that takes the key and an extra true
			// argument; otherwise only the name is passed.
			var result = Key != null
				? await SignatureManager.SecurityConnect(Key, CertificationCenter, Title, GatewayAddress, port, loading, true)
				: await SignatureManager.SecurityConnect(KeyName, CertificationCenter, Title, GatewayAddress, port, loading);
			loading.Hide();
			if (!result.Success)
			{
				UserDialogs.Instance.Toast(result.Error);
				return false;
			}

			var connection = _connection ?? new WebServiceURLViewModel { IsSecure = true };
			connection.Title = Title;
			connection.GatewayAddress = GatewayAddress;
			connection.GatewayPort = port;
			connection.WebServiceUrl = WebServiceUrl;
			connection.LocalPort = result.LocalPort;
			// The full URL is built by ConnectionHelper from WebServiceUrl and the local port the
			// gateway returned. It is this address that becomes current below.
			connection.FullWebServiceUrl = ConnectionHelper.LocalServiceUrl(WebServiceUrl, result.LocalPort);
			connection.CertificationCenter = CertificationCenter;
			connection.UseHardwareKey = Key is HardwareKey;
			connection.HardwareKey = Key as HardwareKey;
			// A hardware key is stored whole with no file name. For a file key the name comes from
			// Key, or from KeyName when Key is null.
			connection.FileKeyName = Key is HardwareKey ? null : Key?.Name ?? KeyName;

			var urls = Settings.Urls ?? new ObservableCollectionFast<WebServiceURLViewModel>();
			// Secure entries are matched by title: an entry with the same title is replaced,
			// otherwise this one is appended.
			var index = urls.ToList().FindIndex(u => u.IsSecure && u.Title == Title);
			if (index < 0)
				urls.Add(connection);
			else
				urls[index] = connection;
			Settings.Urls = urls;
			Settings.Url = connection.FullWebServiceUrl;
			MessagingCenter.Send(ApplicationBase.Current, "UrlAdded", connection);
			UserDialogs.Instance.Toast(Properties.Resources.SuccessfullyConnected);

			// The key stays read after the connection, so it signs without asking again.
			await signIn(data => SignatureManager.Sign(data, null, null, null));
			return true;
		}

		/// <summary>
		/// Signs the server's challenge and signs in with the signature; SignedIn when it succeeds.
		/// </summary>
		protected async Task signIn(Func<byte[], Task<SignatureResult>> sign)
		{
			using (new Busy(this))
			{
				var data = await AltLoginRepository.GetAuthDataForSign();
				// With no GUID in the server's answer there is nothing to sign, so sign-in stops
				// with a toast.
				if (data == null || !data.ContainsKey("GUID"))
				{
					UserDialogs.Instance.Toast(Properties.Resources.NoDataForSign);
					return;
				}

				var guid = data["GUID"].ToString();
				// The GUID string is signed as UTF-8 bytes, and the same string is sent beside the
				// signature in the JSON body.
				var signature = await sign(Encoding.UTF8.GetBytes(guid));
				if (!signature.Success)
				{
					UserDialogs.Instance.Toast(signature.Error);
					return;
				}

				// The result of the login call is not read here; success is judged afterwards from
				// Settings.IsAutenticated.
				await LoginHelper.LoginAlternative(JsonConvert.SerializeObject(new { GUID = guid, SIGNATURE = signature.Signature }),
					(int)AuthenticationType.Signature);
			}

			if (Settings.IsAutenticated)
				SignedIn?.Invoke(this, EventArgs.Empty);
		}
	}
}
