/*
 * Platform signing backend that loads a private key from a file or a hardware token. It signs and
 * verifies data, lists USB keys and manages a secure gateway connection. Results come back as
 * result objects, not exceptions.
 */
using System;
using System.Collections.Generic;
using Common.EUSign.Model;

namespace Common.EUSign
{
    public interface ISignatureRepository
    {
        event EventHandler<EventArgs> HardwareKeyPlugged;

        string GetStorageDirectory                  ();
        bool IsPrivateKeyReaded                     ();

        SignatureResult Sign(byte[] fileData, KeyBase key, string password);
        SignatureResult Verify(string signature, byte[] fileData);

        EUResultBase ReadPrivateKey(KeyBase key, string password);
        /// <summary>
        /// Clears the key loaded by ReadPrivateKey, so IsPrivateKeyReaded returns to false.
        /// </summary>
        void ResetPrivateKey();

        void InitUsb();
        List<HardwareKey> GetHardwareKeys();
        
        ConnectionResult SecureConnect(KeyBase key, string password, string gateName, string gatewayAddress, int gatewayPort);
        bool IsSecureClientRunning();
        void SecureDisconnect(int port);
    }
}
