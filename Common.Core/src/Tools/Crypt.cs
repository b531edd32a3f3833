/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding. The key is derived from a
 * password and a fixed salt, and the ciphertext is carried as Base64 text.
 */
using System;
using System.Text;
using PCLCrypto;

namespace Common.Core.Tools
{
    public static class Crypt
    {
        private static string _salt = "SALT_PLACEHOLDER";

        public static string Encrypt(string data, string password)
        {
            var algorithmProvider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            // The same password always yields the same 32-byte key, because the salt and the 1000
            // iterations are fixed.
            var keyData = createDerivedKey(password);
            ICryptographicKey cryptographicKey = algorithmProvider.CreateSymmetricKey(keyData);
            // The text is encoded as UTF-16, and Decrypt decodes with the same encoding; the two
            // must stay in step or the round trip breaks.
            byte[] outBytes = WinRTCrypto.CryptographicEngine.Encrypt(cryptographicKey, Encoding.Unicode.GetBytes(data));
            return Convert.ToBase64String(outBytes);
        }

        public static string Decrypt(string data, string password)
        {
            var algorithmProvider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var keyData = createDerivedKey(password);
            var cryptographicKey = algorithmProvider.CreateSymmetricKey(keyData);
            // Input that is not valid Base64 throws here, before any decryption.
            byte[] encryptedData = Convert.FromBase64String(data);
            byte[] buf = WinRTCrypto.CryptographicEngine.Decrypt(cryptographicKey, encryptedData);
            return Encoding.Unicode.GetString(buf, 0, buf.Length);
        }

        private static byte[] createDerivedKey(string password, int keyLengthInBytes = 32, int iterations = 1000)
        {
            // Derives keyLengthInBytes bytes from the password. The salt is also UTF-16 encoded,
            // so changing either encoding changes every key.
            return PCLCrypto.NetFxCrypto.DeriveBytes.GetBytes(password, Encoding.Unicode.GetBytes(_salt), iterations, keyLengthInBytes);
        }
    }
}
