/*
 * Stores one free-form string under a fixed settings key and returns an empty string while nothing
 * has been saved.
 */
using Plugin.Settings.Abstractions;

namespace Common.EUSign.Helpers {
	public static class Settings
	{
		private const string SettingsKey = "settings_key";
		private static readonly string SettingsDefault = string.Empty;

		static ISettings AppSettings {
			get {
				return Plugin.Settings.CrossSettings.Current;
			}
		}

		public static string GeneralSettings {
			get {
				return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault, null);
			}
			set {
				AppSettings.AddOrUpdateValue(SettingsKey, value, null);
			}
		}
	}
}
