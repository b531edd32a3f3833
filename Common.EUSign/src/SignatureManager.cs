/*
 * Static entry point for electronic signing, verification, key storage and secure connections; the
 * cryptographic work is forwarded to a platform ISignatureRepository fetched once through
 * DependencyService. Before signing, verifying, reading a key or connecting, embedded certificate
 * resources are copied into the repository's storage directory if they are missing. Keys come from
 * IEUStorage by name, login and server id, or from the hardware key in EUSettings when
 * UseHardwareKey is set. A missing password is asked for through PasswordPopupPage and saved only
 * after success with remember chosen. EUSettings is shared static state that some calls switch
 * temporarily and then restore.
 */
namespace Common.EUSign
{
	using Acr.UserDialogs;
	using Helpers;
	using Interfaces;
	using Model;
	using Newtonsoft.Json;
	using PCLStorage;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using View;
	using Xamarin.Forms;

	public class SignatureManager
	{
		/// <summary>
		/// Raised each time the repository reports a hardware key plugged, once InitUsb has
		/// subscribed; the repository's sender is passed through.
		/// </summary>
		public static event EventHandler<EventArgs> HardwareKeysChanged;

		private static readonly ISignatureRepository _repository = DependencyService.Get<ISignatureRepository>();
		/// <summary>
		/// Embedded resource name prefixes: CAs.json lives under the centers folder, certificate
		/// files under the certificates folder.
		/// </summary>
		private const string _centersFolderId = "Common.EUSign.Assets.eds_centers";
		private const string _certficatesFolderId = "Common.EUSign.Assets.eds_certificates";
		private static bool _isUsbInited = false;

		#region USB
		public static void InitUsb()
		{
			// Guard so repeated calls neither initialise the repository again nor attach a second
			// forwarder, which would raise HardwareKeysChanged twice per plug.
			if (_isUsbInited)
			{
				return;
			}

			_isUsbInited = true;
			_repository.InitUsb();

			_repository.HardwareKeyPlugged += (sender, args) =>
			{
				HardwareKeysChanged?.Invoke(sender, new EventArgs());
			};
		}

		/// <summary>
		/// Runs the device query on the thread pool so the calling UI thread is not blocked.
		/// </summary>
		public static async Task<List<HardwareKey>> GetHardwareKeys() => await Task.Run(() => _repository.GetHardwareKeys());
		#endregion

		#region Signature
		/// <summary>
		/// Signs with an explicit key and center whatever the current settings are: offline mode is
		/// forced off and the given center installed for the call.
		/// </summary>
		public static async Task<SignatureResult> SignOnce(byte[] fileBytes, KeyBase key, string password, KCC certificateCenter)
		{
			if (fileBytes == null)
				return new SignatureResult(Properties.Resources.CantAccessToSigningFile);

			var offline = EUSettings.IsOfflineMode;
			var currentCertificateCenter = EUSettings.CertificationCenter;

			EUSettings.IsOfflineMode = false;
			EUSettings.CertificationCenter = certificateCenter;

			// sign copies certificates and runs on the thread pool; the settings are restored only
			// after it completes, and the loaded key is reset so later operations must read a key
			// again.
			var result = await sign(fileBytes, key, password);
			EUSettings.IsOfflineMode = offline;
			EUSettings.CertificationCenter = currentCertificateCenter;
			_repository.ResetPrivateKey();

			return result;
		}

		/// <summary>
		/// Signs with the key chosen by settings. A key already read into the repository wins;
		/// otherwise a stored key found by EUSettings.PrivateKeyName, user id and service URL is
		/// used, or the settings hardware key.
		/// </summary>
		public static async Task<SignatureResult> Sign(byte[] fileBytes, IProgressDialog loading, string storageUserId, string webServiceUrl)
		{
			if (fileBytes == null)
				return new SignatureResult(Properties.Resources.CantAccessToSigningFile);

			// sign with no key or password makes the repository use the key it already holds.
			if (_repository.IsPrivateKeyReaded())
				return await sign(fileBytes);

			if (!EUSettings.UseHardwareKey)
			{
				IEUStorage storage = DependencyService.Get<IEUStorage>();
				var key = storage.FindKey(EUSettings.PrivateKeyName, storageUserId, webServiceUrl);
				if (key == null)
					return new SignatureResult(Properties.Resources.NeedSpecifyPrivateKeyInSettings);

				bool remember = false;
				// An empty stored password means the user must type it; keys saved through
				// SavePrivateKey with no password end up here.
				if (string.IsNullOrEmpty(key.Password))
				{
					var passwordResult = await setPassword(loading);
					if (!passwordResult.IsSet)
						return passwordResult.ErrorResult;

					key.Password = passwordResult.Password;
					remember = passwordResult.Remember;
				}

				var result = await sign(fileBytes, key, key.Password);

				// The typed password is persisted only after a successful signature and only when
				// the user chose remember.
				if (result.Success && remember)
					storage.Save(key);

				return result;
			}
			else
			{
				// Hardware mode needs a device chosen in settings; none yields
				// HardwareKeyNotConnected.
				var hardwareKey = EUSettings.HardwareKey;
				if (hardwareKey == null)
					return new SignatureResult(Properties.Resources.HardwareKeyNotConnected);

				// Hardware passwords are never stored: the prompt is shown without the remember
				// option on each call.
				var passwordResult = await setPassword(loading, false);
				if (!passwordResult.IsSet)
					return passwordResult.ErrorResult;

				return await sign(fileBytes, hardwareKey, passwordResult.Password);
			}
		}
		#endregion

		#region Verification
		/// <summary>
		/// Certificates are copied first so the files are present in the storage directory before
		/// verification runs on the thread pool.
		/// </summary>
		public static async Task<SignatureResult> Verify(string signature, byte[] fileBytes)
		{
			await copyAssetsCertificates();
			return await Task.Run(() => _repository.Verify(signature, fileBytes));
		}
		#endregion

		#region Certificates
		public static string GetStorageDirectory()
		{
			return _repository.GetStorageDirectory();
		}

		/// <summary>
		/// Reads the embedded CAs.json resource and deserializes it into the list of certification
		/// centers; the resource is read again on every call.
		/// </summary>
		public static List<KCC> GetKCCs()
		{
			List<KCC> res;

			var assembly = typeof(SignatureManager).GetTypeInfo().Assembly;
			using (var stream = new StreamReader(assembly.GetManifestResourceStream(_centersFolderId + ".CAs.json")))
			{
				string content = stream.ReadToEnd();
				res = JsonConvert.DeserializeObject<List<KCC>>(content);
			}

			return res;
		}
		#endregion

		#region Keys import
		#region Private keys
		/// <summary>
		/// Resolves the key by name, or takes the settings hardware key, then reads it; a missing
		/// key yields a failed result with the lookup message and no prompt.
		/// </summary>
		public static async Task<EUResultBase> ReadPrivateKey(string keyName, string storageUserId, string serverId, IProgressDialog loading)
		{
			var keyAndError = getKey(keyName, storageUserId, serverId);

			var privateKey = keyAndError.Key;
			if (privateKey == null)
				return new EUResultBase(keyAndError.Value);

			return await ReadPrivateKey(privateKey, loading);
		}

		/// <summary>
		/// Loads the key into the repository so later Sign calls use it without asking again. The
		/// remember option is offered only for stored private keys.
		/// </summary>
		public static async Task<EUResultBase> ReadPrivateKey(KeyBase key, IProgressDialog loading)
		{
			await copyAssetsCertificates();

			bool remember = false;
			if (string.IsNullOrEmpty(key.Password))
			{
				var passwordResult = await setPassword(loading, key is PrivateKey);
				if (!passwordResult.IsSet)
					return new EUResultBase(passwordResult.ErrorResult.Error);

				key.Password = passwordResult.Password;
				remember = passwordResult.Remember;
			}
			// The entered password was written onto the passed key object even if not remembered;
			// on success with remember it is saved back to storage along with the key.
			var result = await Task.Run(() => _repository.ReadPrivateKey(key, key.Password));
			if (result.Success && remember)
				DependencyService.Get<IEUStorage>().Save((PrivateKey)key);

			return result;
		}

		public static void ResetPrivateKey()
		{
			_repository.ResetPrivateKey();
		}

		/// <summary>
		/// Stores key bytes under name, user id and service URL. An empty name shows an error toast
		/// and returns false; a key with the same name asks for replacement unless askForReplace is
		/// false, and declining returns false.
		/// </summary>
		public static async Task<bool> SavePrivateKey(string name, byte[] data, string password, string storageUserId, string webServiceUrl, bool askForReplace = true)
		{
			if (string.IsNullOrEmpty(name))
			{
				UserDialogs.Instance.Toast(Properties.Resources.ErrorWhileFileOpening);
				return false;
			}

			IEUStorage storage = DependencyService.Get<IEUStorage>();
			if (askForReplace && storage.FindKey(name, storageUserId, webServiceUrl) != null)
			{
				var isOk = await UserDialogs.Instance.ConfirmAsync(Properties.Resources.KeyWithTheSameNameAlreadyExists, Properties.Resources.ReplaceQuestion, Properties.Resources.Yes, Properties.Resources.No);
				if (!isOk)
					return false;
			}

			// A null password is stored as empty, which later makes Sign and ReadPrivateKey prompt
			// for it.
			var key = new PrivateKey
			{
				Name = name,
				Login = storageUserId,
				Password = password ?? string.Empty,
				KeyData = data,
				ServerUrl = webServiceUrl
			};

			storage.Save(key);
			UserDialogs.Instance.Toast(Properties.Resources.KeyCopiedToSecureStorage);
			return true;
		}

		/// <summary>
		/// Names of the stored keys for a user and server; a null lookup gives an empty list rather
		/// than null.
		/// </summary>
		public static List<string> GetPrivateKeysNames(string storageUserId, string serverId)
		{
			List<string> keyNames = new List<string>();

			var keys = DependencyService.Get<IEUStorage>().FindKeys(storageUserId, serverId);
			if (keys == null)
				return keyNames;

			foreach (var privateKey in keys)
			{
				keyNames.Add(privateKey.Name);
			}

			return keyNames;
		}
		#endregion
		#endregion

		#region Secure connection
		/// <summary>
		/// Gateway keys are filed under the gate name as login and the address with the port
		/// appended as server id, so address gw with port 8080 gives gw8080.
		/// </summary>
		public static async Task<ConnectionResult> SecurityConnect(string keyName, KCC certificateCenter,
			string gateName, string gatewayAddress, int gatewayPort, IProgressDialog loading)
		{
			var keyAndError = getKey(keyName, gateName, $"{gatewayAddress}{gatewayPort}");

			var privateKey = keyAndError.Key;
			if (privateKey == null)
				return new ConnectionResult(keyAndError.Value);

			return await SecurityConnect(privateKey, certificateCenter, gateName, gatewayAddress, gatewayPort, loading);
		}

		/// <summary>
		/// Opens a secure connection with the given center installed for the call. On success the
		/// center stays in settings and the key becomes the configured one; on failure the previous
		/// center is restored, and offline mode is put back in both cases.
		/// </summary>
		public static async Task<ConnectionResult> SecurityConnect(KeyBase key, KCC certificateCenter,
			string gateName, string gatewayAddress, int gatewayPort, IProgressDialog loading, bool saveKey = false)
		{
			await copyAssetsCertificates();

			var offline = EUSettings.IsOfflineMode;
			var currentCertificateCenter = EUSettings.CertificationCenter;

			EUSettings.IsOfflineMode = false;
			EUSettings.CertificationCenter = certificateCenter;

			bool remember = false;
			string password = string.Empty;

			// If a key is already read into the repository, no password is needed and an empty
			// string is passed.
			if (!_repository.IsPrivateKeyReaded())
			{
				if (string.IsNullOrEmpty(key.Password))
				{
					var passwordResult = await setPassword(loading, key is PrivateKey);
					if (!passwordResult.IsSet)
					{
						// Cancelling the prompt must undo both settings changes above before
						// returning.
						EUSettings.IsOfflineMode = offline;
						EUSettings.CertificationCenter = currentCertificateCenter;
						return new ConnectionResult(passwordResult.ErrorResult.Error);
					}

					password = passwordResult.Password;
					remember = passwordResult.Remember;
				}
				else
				{
					password = key.Password;
				}
			}

			// The repository call runs on the thread pool.
			var result = await Task.Run(() => _repository.SecureConnect(key, password, gateName, gatewayAddress, gatewayPort));
			EUSettings.IsOfflineMode = offline;
			if (result.Success)
			{
				if (key is PrivateKey privateKey)
				{
					// saveKey stores the key even without remember, but with an empty password, so
					// the next connection prompts again; askForReplace is false, so no dialog
					// appears.
					if (saveKey || remember)
					{
						await SavePrivateKey(privateKey.Name, privateKey.KeyData,
							remember ? password : string.Empty, gateName, $"{gatewayAddress}{gatewayPort}", false);
					}

					// Makes this stored key the default that Sign looks up.
					EUSettings.PrivateKeyName = key.Name;
				}
				else if (key is HardwareKey hardwareKey)
				{
					// Switches settings to hardware mode so Sign and getKey use this device key.
					EUSettings.UseHardwareKey = true;
					EUSettings.HardwareKey = hardwareKey;
				}
			}
			else
			{
				EUSettings.CertificationCenter = currentCertificateCenter;
			}

			return result;
		}

		public static bool IsSecureClientRunning()
		{
			return _repository.IsSecureClientRunning();
		}

		public static void SecurityDisconnect(int port)
		{
			_repository.SecureDisconnect(port);
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Turns the popup into an awaitable result: the TaskCompletionSource is completed by the
		/// page's PasswordSet event. The loading dialog is hidden during the prompt and shown again
		/// afterwards.
		/// </summary>
		private static async Task<PasswordResult> setPassword(IProgressDialog loading, bool withRemember = true)
		{
			loading?.Hide();

			var tcs = new TaskCompletionSource<PasswordResult>();
			var pageResult = new PasswordPopupPage(withRemember);
			// TrySetResult ignores a later event from the same page instead of throwing.
			pageResult.PasswordSet += (s, e) => { tcs.TrySetResult(new PasswordResult { IsSet = e.IsSet, Password = e.Password, Remember = e.Remember }); };

			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageResult);
			var result = await tcs.Task;

			loading?.Show();

			// Cancel yields OperationCanceled; a confirmed but blank or whitespace-only password
			// also becomes a failure, so callers only need to check IsSet.
			if (!result.IsSet)
			{
				result.ErrorResult = new SignatureResult(Properties.Resources.OperationCanceled);
			}
			else if (string.IsNullOrWhiteSpace(result.Password))
			{
				result.IsSet = false;
				result.ErrorResult = new SignatureResult(Properties.Resources.PasswordCantBeEmpty);
			}

			return result;
		}

		/// <summary>
		/// With a null key and password the repository signs with its already-read key, which is
		/// how Sign's first branch uses it.
		/// </summary>
		private static async Task<SignatureResult> sign(byte[] fileData, KeyBase key = null, string password = null)
		{
			await copyAssetsCertificates();
			return await Task.Run(() => _repository.Sign(fileData, key, password));
		}

		/// <summary>
		/// Returns the key with a null message, or a null key with the message to show. In hardware
		/// mode the name, user and server arguments are ignored.
		/// </summary>
		private static KeyValuePair<KeyBase, string> getKey(string name, string storageUserId, string serverId)
		{
			KeyBase privateKey;
			if (EUSettings.UseHardwareKey)
			{
				privateKey = EUSettings.HardwareKey;
				if (privateKey == null)
					return new KeyValuePair<KeyBase, string>(null, Properties.Resources.HardwareKeyNotConnected);
			}
			else
			{
				privateKey = DependencyService.Get<IEUStorage>().FindKey(name, storageUserId, serverId);
				if (privateKey == null)
					return new KeyValuePair<KeyBase, string>(null, Properties.Resources.NeedSpecifyPrivateKeyInSettings);
			}

			return new KeyValuePair<KeyBase, string>(privateKey, null);
		}

		private static async Task copyAssetsCertificates()
		{
			var assembly = typeof(SignatureManager).GetTypeInfo().Assembly;

			var ids = assembly.GetManifestResourceNames();
			// Nothing to copy when the assembly has no embedded resources.
			if (ids == null || ids.Length == 0) return;

			var filesIds = ids.Where(x => x.Contains(_certficatesFolderId));
			foreach (string assetsFileId in filesIds)
			{
				// Strips the folder prefix to get the file name, so
				// Common.EUSign.Assets.eds_certificates.ca.cer becomes ca.cer.
				var certificateName = assetsFileId.Replace("Common.EUSign.Assets.eds_certificates.", string.Empty);

				var storageDir = _repository.GetStorageDirectory();
				// UWP paths use a backslash, other platforms a slash.
				var separator = Device.RuntimePlatform == "UWP" ? "\\" : "/";
				var file = await FileSystem.Current.GetFileFromPathAsync(storageDir + separator + certificateName);

				// Existing files are left untouched, so each file is copied once and later calls
				// only check that it is present.
				if (file != null) continue;

				using Stream certificateStream = assembly.GetManifestResourceStream(assetsFileId);
				await createFile(certificateName, certificateStream, storageDir);
			}
		}

		/// <summary>
		/// Buffers the whole resource in memory, writes it to a new file that replaces any file of
		/// the same name, and returns the file's path.
		/// </summary>
		private static async Task<string> createFile(string name, Stream fileStream, string destinationFolder)
		{
			byte[] bytes;
			using (MemoryStream memstream = new MemoryStream())
			{
				fileStream.CopyTo(memstream);
				bytes = memstream.ToArray();
			}

			var folder = await FileSystem.Current.GetFolderFromPathAsync(destinationFolder);
			var keyFile = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
			using (Stream fileHandler = await keyFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
			{
				await fileHandler.WriteAsync(bytes, 0, bytes.Length);
			}

			return keyFile.Path;
		}
		#endregion
	}
}
