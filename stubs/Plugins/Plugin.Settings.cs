// Stands in for Plugin.Settings (Xam.Plugins.Settings): a key-value store kept as JSON in a file in the
// app's data folder, so the values last between starts.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Plugins;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue, string fileName = null);
		bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
		bool AddOrUpdateValue(string key, string value, string fileName = null);
		bool AddOrUpdateValue(string key, bool value, string fileName = null);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		public static ISettings Current { get; } = new FileSettings();
	}

	internal class FileSettings : ISettings
	{
		private static readonly object _lock = new object();

		public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
		{
			lock (_lock)
				return read(fileName).TryGetValue(key, out var value) ? value : defaultValue;
		}

		public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
			=> bool.TryParse(GetValueOrDefault(key, null, fileName), out var value) ? value : defaultValue;

		public bool AddOrUpdateValue(string key, string value, string fileName = null)
		{
			lock (_lock)
			{
				var values = read(fileName);
				values[key] = value;
				File.WriteAllText(path(fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
				return true;
			}
		}

		public bool AddOrUpdateValue(string key, bool value, string fileName = null)
			=> AddOrUpdateValue(key, value.ToString(), fileName);

		/// <summary>
		/// Each fileName maps to its own JSON file in the data folder, settings.json when null,
		/// where the library keeps values in the platform's preferences store.
		/// </summary>
		private static string path(string fileName) => Path.Combine(Shared.DataFolder, (fileName ?? "settings") + ".json");

		private static Dictionary<string, string> read(string fileName)
		{
			var file = path(fileName);
			return File.Exists(file)
				? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
				: new Dictionary<string, string>();
		}
	}
}
