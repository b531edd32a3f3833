using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ForumReg.Tests
{
	/// <summary>
	/// Makes a PKCS#12 key issued by the test CA (Common.EUSign's eds_certificates/ForumRegTestCA.cer,
	/// its private key beside this file), as the README's openssl commands do.
	/// </summary>
	public static class SignatureTestKey
	{
		/// <param name="selfSigned">A key for "admin" that signs its own certificate, issued by no CA.</param>
		public static byte[] Make(string password, bool selfSigned = false)
		{
			using (var ca = X509Certificate2.CreateFromPemFile(Path.Combine(ServerFixture.RepoRoot, "Common.EUSign/Assets/eds_certificates/ForumRegTestCA.cer"),
				Path.Combine(ServerFixture.RepoRoot, "tests/ForumReg.Tests/SignatureTestCA.key")))
			using (var rsa = RSA.Create(2048))
			{
				var request = new CertificateRequest(selfSigned ? "CN=admin" : "CN=user", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var serial = new byte[8];
				RandomNumberGenerator.Fill(serial);
				using (var certificate = selfSigned ? request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(1))
					: request.Create(ca, DateTimeOffset.Now, DateTimeOffset.Now.AddYears(1), serial).CopyWithPrivateKey(rsa))
					return certificate.Export(X509ContentType.Pkcs12, password);
			}
		}

		/// <summary>Writes a new key into a temporary file and returns its path.</summary>
		public static string MakeFile(string password, bool selfSigned = false)
		{
			var path = Path.Combine(Path.GetTempPath(), $"user-{Guid.NewGuid():N}.p12");
			File.WriteAllBytes(path, Make(password, selfSigned));
			return path;
		}
	}
}
