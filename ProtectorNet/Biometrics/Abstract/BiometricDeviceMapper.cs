/*
 * Translates a device configuration between a settings dictionary and JSON wrapped in a top-level
 * "Device" object. ToDeviceJson writes id and name, then each setting under a camel-cased key.
 * MapFromJson reads the same wrapper back through dynamic member access, copying id, name and a
 * fixed set of snake_case sections into Settings under PascalCase keys.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ProtectorNet.Biometrics.Abstract
{
    public static class BiometricDeviceMapper
    {
        // Converts BiometricDeviceConfig.Settings → Protector Device JSON (flat format)
        public static string ToDeviceJson(BiometricDeviceConfig config)
        {
            var root = new JObject
            {
                ["id"] = config.DeviceId,
                ["name"] = config.Name
            };

            foreach (var kvp in config.Settings)
            {
                // DeviceType is the only setting not written flat: its value becomes the name
                // inside a nested device_type_id object, and a null value gives a null name.
                if (kvp.Key == "DeviceType")
                {
                    root["device_type_id"] = new JObject { ["name"] = kvp.Value?.ToString() };
                }
                else
                {
                    // Write keys as camelCase (e.g. MatchingThreshold → matchingThreshold)
                    var camelKey = ToCamelCase(kvp.Key);
                    // A JObject value is inserted directly, a null value becomes an explicit JSON
                    // null, and any other value is serialized by Newtonsoft, so an int 70 becomes
                    // the number 70.
                    var token = kvp.Value is JObject jo ? jo
                        : kvp.Value == null ? JValue.CreateNull()
                        : JToken.FromObject(kvp.Value);
                    // The indexer overwrites, so settings "Foo" and "foo" both map to "foo" and
                    // the later one in iteration order wins.
                    root[camelKey] = token;
                }
            }

            // The "Device" wrapper is the same shape MapFromJson expects under json.Device.
            var wrapper = new JObject { ["Device"] = root };
            return wrapper.ToString();
        }

        // Converts API JSON response → BiometricDeviceConfig (used when reading back)
        public static BiometricDeviceConfig MapFromJson(dynamic json)
        {
            var config = new BiometricDeviceConfig
            {
                DeviceId = (string)json.Device.id,
                Name = (string)json.Device.name,
                Settings = new Dictionary<string, object>()
            };

            // Add throws on a repeated key, so each key appears once here; values are stored as
            // the dynamic access returns them, without conversion.
            config.Settings.Add("DeviceType", json.Device.device_type_id.name);
            config.Settings.Add("Status", json.Device.status);
            config.Settings.Add("RS485", json.Device.rs485);
            config.Settings.Add("Version", json.Device.version);
            config.Settings.Add("LAN", json.Device.lan);
            config.Settings.Add("USB", json.Device.usb);
            config.Settings.Add("Authentication", json.Device.authentication);
            config.Settings.Add("Fingerprint", json.Device.fingerprint);
            config.Settings.Add("Face", json.Device.face);
            config.Settings.Add("Card", json.Device.card);
            config.Settings.Add("Display", json.Device.display);
            config.Settings.Add("System", json.Device.system);
            config.Settings.Add("TriggerActions", json.Device.trigger_actions);
            config.Settings.Add("Wiegand", json.Device.wiegand);
            config.Settings.Add("WLAN", json.Device.wlan);
            config.Settings.Add("TNA", json.Device.tna);
            config.Settings.Add("Input", json.Device.input);
            config.Settings.Add("EventFilter", json.Device.event_filter);
            config.Settings.Add("VOIP", json.Device.voip);
            config.Settings.Add("Barcode", json.Device.barcode);
            config.Settings.Add("ThermalConfig", json.Device.thermal_config);
            config.Settings.Add("RTSP", json.Device.rtsp);
            config.Settings.Add("AuthMode", json.Device.authmode);
            config.Settings.Add("CardSupportedFromDevice", json.Device.card_supported_from_device);
            config.Settings.Add("Capability", json.Device.capability);
            config.Settings.Add("LicenseConfig", json.Device.license_config);

            return config;
        }

        /// <summary>
        /// Only the first character is lowered, so "RS485" becomes "rS485" and "LAN" becomes "lAN";
        /// a null or empty input is returned unchanged.
        /// </summary>
        private static string ToCamelCase(string input)
            => string.IsNullOrEmpty(input) ? input
               : char.ToLowerInvariant(input[0]) + input.Substring(1);
    }
}
