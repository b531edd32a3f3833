// Stands in for the signature library behind Common.EUSign.ISignatureRepository (keys, signing,
// USB tokens, the secure gateway client): keys are PKCS#12 files opened with their password,
// signatures are detached CMS (System.Security.Cryptography.Pkcs) checked against the CA
// certificates in the storage folder, no USB tokens exist here, and the secure client is a
// loopback port relayed to the gateway.
[assembly: Xamarin.Forms.Dependency(typeof(SignatureLibrary.SignatureRepository))]

namespace SignatureLibrary
{
	using Common.EUSign;
	using Common.EUSign.Model;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Pkcs;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;
	using System.Threading.Tasks;

	public class SignatureRepository : ISignatureRepository
	{
		private X509Certificate2 _certificate;
		private TcpListener _listener;
		// Ends the relayed connections when the client stops.
		private CancellationTokenSource _relays;

		// No USB device is attached here, so no token is ever plugged.
		public event EventHandler<EventArgs> HardwareKeyPlugged { add { } remove { } }

		public string GetStorageDirectory()
		{
			return Directory.CreateDirectory(Path.Combine(Plugins.Shared.DataFolder, "Signature")).FullName;
		}

		public bool IsPrivateKeyReaded() => _certificate != null;

		public EUResultBase ReadPrivateKey(KeyBase key, string password)
		{
			ResetPrivateKey();
			try
			{
				var certificate = X509CertificateLoader.LoadPkcs12(((PrivateKey)key).KeyData, password, X509KeyStorageFlags.EphemeralKeySet);
				if (!certificate.HasPrivateKey)
					return new EUResultBase(EUError.ReadKeyError);
				_certificate = certificate;
				return new EUResultBase { Success = true };
			}
			catch (Exception)
			{
				return new EUResultBase(EUError.ReadKeyError);
			}
		}

		public void ResetPrivateKey()
		{
			_certificate?.Dispose();
			_certificate = null;
		}

		public SignatureResult Sign(byte[] fileData, KeyBase key, string password)
		{
			if (key != null)
			{
				var read = ReadPrivateKey(key, password);
				if (!read.Success)
					return new SignatureResult(read.Error);
			}
			if (_certificate == null)
				return new SignatureResult(Common.EUSign.Properties.Resources.NeedSpecifyPrivateKeyInSettings);

			try
			{
				var time = DateTime.Now;
				var cms = new SignedCms(new ContentInfo(fileData), true);
				var signer = new CmsSigner(_certificate);
				signer.SignedAttributes.Add(new Pkcs9SigningTime(time));
				cms.ComputeSignature(signer);
				return new SignatureResult(Convert.ToBase64String(cms.Encode()), info(_certificate, time));
			}
			catch (CryptographicException)
			{
				return new SignatureResult(EUError.SignError);
			}
		}

		public SignatureResult Verify(string signature, byte[] fileData)
		{
			try
			{
				var cms = new SignedCms(new ContentInfo(fileData), true);
				cms.Decode(Convert.FromBase64String(signature));
				cms.CheckSignature(true);

				var signer = cms.SignerInfos[0];
				using (var chain = new X509Chain())
				{
					chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
					chain.ChainPolicy.CustomTrustStore.AddRange(authorities().ToArray());
					chain.ChainPolicy.ExtraStore.AddRange(cms.Certificates);
					if (!chain.Build(signer.Certificate))
						return new SignatureResult(EUError.VerifyError);
				}

				var time = signer.SignedAttributes.Cast<CryptographicAttributeObject>()
					.SelectMany(a => a.Values.OfType<Pkcs9SigningTime>()).FirstOrDefault()?.SigningTime.ToLocalTime() ?? DateTime.MinValue;
				return new SignatureResult(signature, info(signer.Certificate, time));
			}
			catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentException)
			{
				return new SignatureResult(EUError.VerifyError);
			}
		}

		public void InitUsb()
		{
		}

		public List<HardwareKey> GetHardwareKeys() => new List<HardwareKey>();

		public ConnectionResult SecureConnect(KeyBase key, string password, string gateName, string gatewayAddress, int gatewayPort)
		{
			// An empty password means that SignatureManager found the key already read.
			if (!string.IsNullOrEmpty(password) || !IsPrivateKeyReaded())
			{
				var read = ReadPrivateKey(key, password);
				if (!read.Success)
					return new ConnectionResult(read.Error);
			}

			if (_listener != null)
				SecureDisconnect(((IPEndPoint)_listener.LocalEndpoint).Port);
			try
			{
				// The client starts only when its gateway answers.
				using (new TcpClient(gatewayAddress, gatewayPort)) { }
				var listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				_listener = listener;
				_relays = new CancellationTokenSource();
				var relays = _relays.Token;
				Task.Run(() => accept(listener, gatewayAddress, gatewayPort, relays));
				return new ConnectionResult(((IPEndPoint)listener.LocalEndpoint).Port);
			}
			catch (SocketException)
			{
				return new ConnectionResult(EUError.CantStartSCClient);
			}
		}

		public bool IsSecureClientRunning() => _listener != null;

		public void SecureDisconnect(int port)
		{
			if (_listener == null || ((IPEndPoint)_listener.LocalEndpoint).Port != port)
				return;
			_listener.Stop();
			_listener = null;
			_relays.Cancel();
		}

		private static async Task accept(TcpListener listener, string gatewayAddress, int gatewayPort, CancellationToken relays)
		{
			try
			{
				while (true)
				{
					var client = await listener.AcceptTcpClientAsync();
					_ = relay(client, gatewayAddress, gatewayPort, relays);
				}
			}
			catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
			{
				// The listener was stopped.
			}
		}

		private static async Task relay(TcpClient client, string gatewayAddress, int gatewayPort, CancellationToken relays)
		{
			using (client)
			using (relays.Register(client.Dispose))
			using (var gateway = new TcpClient())
			{
				try
				{
					await gateway.ConnectAsync(gatewayAddress, gatewayPort);
					var local = client.GetStream();
					var remote = gateway.GetStream();
					await Task.WhenAny(local.CopyToAsync(remote), remote.CopyToAsync(local));
				}
				catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
				{
					// Either side closed the connection.
				}
			}
		}

		private IEnumerable<X509Certificate2> authorities()
		{
			foreach (var file in Directory.GetFiles(GetStorageDirectory()))
			{
				X509Certificate2 certificate = null;
				try
				{
					certificate = X509CertificateLoader.LoadCertificateFromFile(file);
				}
				catch (CryptographicException)
				{
				}
				if (certificate != null)
					yield return certificate;
			}
		}

		private static SignatureInfo info(X509Certificate2 certificate, DateTime time)
		{
			return new SignatureInfo
			{
				DateSign = time,
				UserSign = part(certificate.SubjectName, "2.5.4.3"),
				Email = part(certificate.SubjectName, "1.2.840.113549.1.9.1"),
				Post = part(certificate.SubjectName, "2.5.4.12"),
				Organization = part(certificate.SubjectName, "2.5.4.10"),
				City = part(certificate.SubjectName, "2.5.4.7"),
				KeyCertificationCenter = part(certificate.IssuerName, "2.5.4.3"),
				KeyNumber = certificate.SerialNumber
			};
		}

		private static string part(X500DistinguishedName name, string oid)
		{
			return name.EnumerateRelativeDistinguishedNames()
				.FirstOrDefault(n => n.GetSingleElementType().Value == oid)?.GetSingleElementValue();
		}
	}
}
