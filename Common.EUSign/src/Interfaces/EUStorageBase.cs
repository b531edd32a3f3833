/*
 * Base class for key storage. Derived classes implement saving, listing and deleting keys, and
 * both FindKey lookups are built on FindKeys for a login and server.
 */
namespace Common.EUSign.Interfaces
{
	using Model;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public abstract class EUStorageBase : IEUStorage
	{
		public abstract void Save(PrivateKey privateKey);

		/// <summary>
		/// Matches the name with an ordinal, case-insensitive comparison; a null list or no match
		/// gives null.
		/// </summary>
		public PrivateKey FindKey(string name, string login, string serverUrl)
		{
			var keys = FindKeys(login, serverUrl);
			if (keys == null)
				return null;

			return keys.FirstOrDefault(key => String.Equals(key.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Returns the first key for the login and server, or null when there is none.
		/// </summary>
		public PrivateKey FindKey(string login, string serverUrl)
		{
			var keys = FindKeys(login, serverUrl);
			if (keys == null)
				return null;

			return keys.FirstOrDefault();
		}

		public abstract IEnumerable<PrivateKey> FindKeys(string login, string serverUrl);

		public abstract void Delete(string name, string login, string serverUrl);
	}
}
