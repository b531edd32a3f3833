/*
 * Saves private keys per login and server URL; inside that scope a key is identified by its name.
 */
using Common.EUSign.Model;
using System.Collections.Generic;

namespace Common.EUSign.Interfaces
{
    public interface IEUStorage
    {
        void Save(PrivateKey privateKey);
        PrivateKey FindKey(string name, string login, string serverUrl);
        /// <summary>
        /// The nameless lookup leaves it to the implementation which key is returned when several
        /// match.
        /// </summary>
        PrivateKey FindKey(string login, string serverUrl);
        IEnumerable<PrivateKey> FindKeys(string login, string serverUrl);
        void Delete(string name, string login, string serverUrl);
    }
}
