// Stands in for PCLCrypto: hands AES-CBC with PKCS7 padding and PBKDF2 on to System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
	public enum SymmetricAlgorithm { AesCbcPkcs7 }

	public interface ICryptographicKey
	{
	}

	public interface ISymmetricKeyAlgorithmProvider
	{
		ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
	}

	public interface ISymmetricKeyAlgorithmProviderFactory
	{
		ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
	}

	/// <summary>
	/// Unlike PCLCrypto, whose Encrypt and Decrypt also take an optional IV, no IV can be passed
	/// here.
	/// </summary>
	public interface ICryptographicEngine
	{
		byte[] Encrypt(ICryptographicKey key, byte[] data);
		byte[] Decrypt(ICryptographicKey key, byte[] data);
	}

	public interface IDeriveBytes
	{
		byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes);
	}

	public static class WinRTCrypto
	{
		public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new AesProvider();
		public static ICryptographicEngine CryptographicEngine { get; } = new AesProvider();
	}

	public static class NetFxCrypto
	{
		public static IDeriveBytes DeriveBytes { get; } = new Pbkdf2();
	}

	internal class AesKey : ICryptographicKey
	{
		public byte[] Key;
	}

	/// <summary>AES-CBC with PKCS7 padding and an all-zero IV.</summary>
	internal class AesProvider : ISymmetricKeyAlgorithmProviderFactory, ISymmetricKeyAlgorithmProvider, ICryptographicEngine
	{
		public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => this;

		public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new AesKey { Key = (byte[])keyMaterial.Clone() };

		public byte[] Encrypt(ICryptographicKey key, byte[] data)
		{
			using (var aes = create(key))
			using (var encryptor = aes.CreateEncryptor())
				return encryptor.TransformFinalBlock(data, 0, data.Length);
		}

		public byte[] Decrypt(ICryptographicKey key, byte[] data)
		{
			using (var aes = create(key))
			using (var decryptor = aes.CreateDecryptor())
				return decryptor.TransformFinalBlock(data, 0, data.Length);
		}

		private static Aes create(ICryptographicKey key)
		{
			var aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = ((AesKey)key).Key;
			aes.IV = new byte[16];
			return aes;
		}
	}

	/// <summary>PBKDF2 with HMAC-SHA1 (Rfc2898DeriveBytes).</summary>
	internal class Pbkdf2 : IDeriveBytes
	{
		public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
		{
			using (var derive = new Rfc2898DeriveBytes(password, salt, iterations))
				return derive.GetBytes(countBytes);
		}
	}
}
