/*
 * Keeps the signing preferences in the platform settings store through static properties:
 * certification center, private key name, hardware-key flag, selected hardware key and offline
 * mode. KCC and HardwareKey values are saved as JSON strings and deserialized on every read.
 * Changing a returned object therefore saves nothing until it is assigned back. The class keeps no
 * state of its own; every property reads and writes CrossSettings.Current.
 */
using Common.EUSign.Model;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;

namespace Common.EUSign.Helpers
{
    public class EUSettings
    {
        #region Constants

        private const string _kccKey = "KEY_CERTIFICATION_CENTER";
        private const string _keyNameKey = "KEY_PRIVATE_KEY_NAME";
        private const string _useHardwareKey = "KEY_USE_HARDWARE_KEY";
        private const string _hardwareKey = "KEY_HARDWARE_KEY";
        private const string _offlineModeKey = "KEY_EDS_OFFLINE";
        #endregion

        #region Values

        public static KCC CertificationCenter
        {
            get
            {
                // A null default means a missing entry and a blank stored string both lead to the
                // fallback below.
                var value = AppSettings.GetValueOrDefault(_kccKey, null);

                if (!string.IsNullOrWhiteSpace(value))
                {                    
                    return JsonConvert.DeserializeObject<KCC>(value);
                }
                else
                {
                    // The fallback is not written back, so the store stays empty until the setter
                    // runs.
                    return SignatureManager.GetKCCs()[0];
                }
            }
            set
            {
                // Assigning null stores the JSON text "null", which the getter then deserializes
                // to null instead of using the fallback.
                AppSettings.AddOrUpdateValue(_kccKey, JsonConvert.SerializeObject(value));
            }
        }

        public static string PrivateKeyName
        {
            get
            {
                // A blank stored name is reported as null, the same as a name that was never set.
                string value = AppSettings.GetValueOrDefault(_keyNameKey, null);

                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }

                return null;
            }
            set
            {
                AppSettings.AddOrUpdateValue(_keyNameKey, value);
            }
        }

        public static bool UseHardwareKey
        {
            // Returns false until a value has been stored.
            get { return AppSettings.GetValueOrDefault(_useHardwareKey, false); }
            set { AppSettings.AddOrUpdateValue(_useHardwareKey, value); }
        }

        public static HardwareKey HardwareKey
        {
            get
            {
                var value = AppSettings.GetValueOrDefault(_hardwareKey, null);

                if (!string.IsNullOrWhiteSpace(value))
                {                    
                    return JsonConvert.DeserializeObject<HardwareKey>(value);
                }

                // Null means no hardware key has been chosen.
                return null;
                
            }
            set
            {
                AppSettings.AddOrUpdateValue(_hardwareKey, JsonConvert.SerializeObject(value));
            }
        }

        public static bool IsOfflineMode
        {
            get
            {
                return AppSettings.GetValueOrDefault(_offlineModeKey, false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(_offlineModeKey, value);
            }
        }
        #endregion

        /// <summary>
        /// Each access fetches CrossSettings.Current, and subclasses share the same store.
        /// </summary>
        protected static ISettings AppSettings
        {
            get
            {
                return Plugin.Settings.CrossSettings.Current;
            }
        }
    }
}
