/*
 * Keeps Android private keys as one JSON list in keys.json under the Forms data folder. Every
 * operation reads the whole file, and a missing file counts as an empty list. Changes filter the
 * list in memory and rewrite the whole file, all under one static lock, so saves and deletes in
 * this process never overwrite each other's entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.CoreDroid;
using Common.EUSign.Interfaces;
using Common.EUSign.Model;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(EUStorage))]
namespace Common.CoreDroid
{
	/// <summary>
	/// The key storage behind IEUStorage: the keys are kept per login and server in a JSON file in the app's data folder.
	/// </summary>
	public class EUStorage : EUStorageBase
	{
		private static readonly object _sync = new object();

		private static string path => Path.Combine(Xamarin.Forms.Forms.DataFolder, "keys.json");

		public override void Save(PrivateKey privateKey)
		{
			lock (_sync)
			{
				// A key is identified by its name, ignoring case, plus exact login and server.
				// Saving therefore replaces any match, e.g. "Key1" replaces "key1" for the same
				// login and server.
				var keys = read().Where(k => !same(k, privateKey.Name, privateKey.Login, privateKey.ServerUrl)).ToList();
				keys.Add(privateKey);
				File.WriteAllText(path, JsonConvert.SerializeObject(keys));
			}
		}

		public override IEnumerable<PrivateKey> FindKeys(string login, string serverUrl)
		{
			lock (_sync)
				return read().Where(k => k.Login == login && k.ServerUrl == serverUrl).ToList();
		}

		public override void Delete(string name, string login, string serverUrl)
		{
			lock (_sync)
				File.WriteAllText(path, JsonConvert.SerializeObject(read().Where(k => !same(k, name, login, serverUrl))));
		}

		private static List<PrivateKey> read()
		{
			return File.Exists(path) ? JsonConvert.DeserializeObject<List<PrivateKey>>(File.ReadAllText(path)) : new List<PrivateKey>();
		}

		private static bool same(PrivateKey key, string name, string login, string serverUrl)
		{
			return string.Equals(key.Name, name, StringComparison.OrdinalIgnoreCase) && key.Login == login && key.ServerUrl == serverUrl;
		}
	}
}
